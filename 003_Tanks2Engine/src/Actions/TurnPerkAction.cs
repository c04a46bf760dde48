namespace Tanks2Engine.Actions
{
    using System.Collections.Generic;
    using System.Linq;
    using Tanks2Engine.Game;
    using Tanks2Engine.Perks;

    /// <summary>
    /// A perk that stays in effect for the current player's units until the turn ends (the
    /// TurnBuilder's ActivePerkInEffect).
    /// </summary>
    public abstract class TurnPerkAction : GameAction
    {
        private readonly ActivePerk _perk;

        protected TurnPerkAction(ActivePerk perk)
        {
            _perk = perk;
        }

        /// <summary>
        /// The units that can still move and attack this turn.
        /// </summary>
        public IEnumerable<UnitPerkResult> GetResults(TurnBuilder turnBuilder)
        {
            return turnBuilder.GetUnitsThatCanMove().Select(u => new UnitPerkResult { UnitId = u.Id }).ToList();
        }

        protected override void Apply(TurnBuilder turnBuilder)
        {
            SpendPower(turnBuilder, _perk);
            turnBuilder.ActivePerkInEffect = _perk;
        }
    }
}
