/*
 * Lists the two looks a unit can take; Default is zero.
 */
namespace Tanks2Engine.Units
{
    public enum Skin
    {
        Default,
        Camouflage
    }
}
