namespace Tanks2Engine.Actions
{
    using System.Collections.Generic;
    using Tanks2Engine.Game;
    using Tanks2Engine.Maps;
    using Tanks2Engine.Perks;
    using Tanks2Engine.Units;

    /// <summary>
    /// Strikes every unit under the air strike pattern around Target.
    /// </summary>
    public class AirStrikePerkAction : GameAction
    {
        public MapPosition Target { get; set; }

        public IEnumerable<CombatResult> GetCombatResults(TurnBuilder turnBuilder)
        {
            return CombatLogic.GetAirStrikeResults(turnBuilder, Target);
        }

        protected override void Apply(TurnBuilder turnBuilder)
        {
            var results = GetCombatResults(turnBuilder);
            SpendPower(turnBuilder, ActivePerk.AirStrike);
            ApplyCombatResults(turnBuilder, null, results);
        }
    }
}
