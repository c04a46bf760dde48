namespace Tanks2Engine.Actions
{
    using System;
    using Tanks2Engine.Game;
    using Tanks2Engine.Maps;
    using Tanks2Engine.Perks;
    using Tanks2Engine.Units;

    /// <summary>
    /// Drops a Scout on Position. It counts as moved this turn. The new unit's id is made here.
    /// </summary>
    public class DeepStrikePerkAction : GameAction
    {
        public DeepStrikePerkAction()
        {
            UnitId = Guid.NewGuid();
        }

        public Guid UnitId { get; set; }

        public MapPosition Position { get; set; }

        protected override void Apply(TurnBuilder turnBuilder)
        {
            SpendPower(turnBuilder, ActivePerk.DeepStrike);
            turnBuilder.Game.Units.Add(new Unit(UnitType.Scout, turnBuilder.CurrentPlayer) { Id = UnitId, Position = Position });
        }
    }
}
