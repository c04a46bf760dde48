namespace Tanks2Engine.Actions
{
    using System.Collections.Generic;
    using System.Linq;
    using Tanks2Engine.Game;
    using Tanks2Engine.Perks;
    using Tanks2Engine.Units;

    /// <summary>
    /// Magnetizes every enemy unit: none of them can move, attack or return fire until the end of
    /// their owner's next turn.
    /// </summary>
    public class MagnetPerkAction : GameAction
    {
        public IEnumerable<UnitPerkResult> GetResults(TurnBuilder turnBuilder)
        {
            return turnBuilder.GetEnemyUnits(false)
                .Select(u => new UnitPerkResult { UnitId = u.Id })
                .ToList();
        }

        protected override void Apply(TurnBuilder turnBuilder)
        {
            foreach (var result in GetResults(turnBuilder))
            {
                turnBuilder.GetUnitById(result.UnitId).Flags |= UnitFlags.Magnetized;
            }

            SpendPower(turnBuilder, ActivePerk.Magnet);
        }
    }
}
