namespace Tanks2Engine.Actions
{
    using System;
    using Tanks2Engine.Game;
    using Tanks2Engine.Perks;

    /// <summary>
    /// Bought with coins: charges the current player's active perk, raising power to its cost.
    /// </summary>
    public class BoostPowerAction : GameAction
    {
        protected override void Apply(TurnBuilder turnBuilder)
        {
            var stats = turnBuilder.Game.PlayerStats[turnBuilder.CurrentPlayer];
            stats.Power = Math.Max(stats.Power, ActivePerkInfo.GetCost(stats.ActivePerk));
        }
    }
}
