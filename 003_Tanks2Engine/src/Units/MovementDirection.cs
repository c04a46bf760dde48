/*
 * Lists the directions a unit can move, plus None and Origin.
 */
namespace Tanks2Engine.Units
{
    public enum MovementDirection
    {
        None,
        Origin,
        Left,
        Right,
        Up,
        Down
    }
}
