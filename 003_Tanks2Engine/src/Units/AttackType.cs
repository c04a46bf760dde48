namespace Tanks2Engine.Units
{
    /// <summary>
    /// Kinds of attack a unit can make.
    /// </summary>
    public enum AttackType
    {
        Melee,
        Ranged,
        Heal,
        Magnet,

        // The name CombatLogic uses for melee: attacks that get return fire, Berserk and Shield.
        Normal = Melee
    }
}
