namespace Tanks2Engine.Actions
{
    using Tanks2Engine.Perks;

    /// <summary>
    /// The DoubleDamage perk: the current player's attacks do double damage for the rest of the
    /// turn.
    /// </summary>
    public class WeaponsFreePerkAction : TurnPerkAction
    {
        public WeaponsFreePerkAction()
            : base(ActivePerk.DoubleDamage)
        {
        }
    }
}
