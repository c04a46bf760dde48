/*
 * Four display modes for a unit's UI: Still, Walk, Outline and Unlock.
 */
namespace Tanks2WP8.GameUI
{
    public enum UnitUIMode
    {
        Still,
        Walk,
        Outline,
        Unlock
    }
}
