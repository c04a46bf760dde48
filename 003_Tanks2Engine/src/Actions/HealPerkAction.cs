namespace Tanks2Engine.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tanks2Engine.Config;
    using Tanks2Engine.Game;
    using Tanks2Engine.Perks;

    /// <summary>
    /// Gives each of the current player's units up to MedicHealHp back, never above full health.
    /// </summary>
    public class HealPerkAction : GameAction
    {
        public IEnumerable<HealPerkResult> GetResults(TurnBuilder turnBuilder)
        {
            var config = GameConfig.Instance;
            return turnBuilder.Game.Units
                .Where(u => u.Owner == turnBuilder.CurrentPlayer)
                .Select(u => new HealPerkResult { UnitId = u.Id, Amount = Math.Min(config.MedicHealHp, config.InitialUnitHp - u.Hp) })
                .ToList();
        }

        protected override void Apply(TurnBuilder turnBuilder)
        {
            foreach (var result in GetResults(turnBuilder))
            {
                turnBuilder.GetUnitById(result.UnitId).Hp += result.Amount;
            }

            SpendPower(turnBuilder, ActivePerk.Heal);
        }
    }
}
