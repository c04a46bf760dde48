/*
 * Lists the three ways a unit moves: walking, driving or flying.
 */
namespace Tanks2Engine.Units
{
    public enum UnitMoveType
    {
        Walking,
        Driving,
        Flying
    }
}
