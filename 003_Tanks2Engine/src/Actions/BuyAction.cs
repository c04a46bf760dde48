namespace Tanks2Engine.Actions
{
    using System;
    using Tanks2Engine.Config;
    using Tanks2Engine.Game;
    using Tanks2Engine.Maps;
    using Tanks2Engine.Units;

    /// <summary>
    /// Buys a unit on a barracks. The new unit's id is made here, so the UI can show the unit
    /// before the action is applied.
    /// </summary>
    public class BuyAction : GameAction
    {
        public BuyAction()
        {
            UnitId = Guid.NewGuid();
        }

        public Guid UnitId { get; set; }

        public UnitType UnitType { get; set; }

        public MapPosition Position { get; set; }

        /// <summary>
        /// Heroes (Mech to Commando) earn more power when they spawn.
        /// </summary>
        public int GetPowerEarned(TurnBuilder turnBuilder)
        {
            return UnitType >= UnitType.Mech && UnitType <= UnitType.Commando
                ? GameConfig.Instance.PowerForSpawningAHeroUnit
                : GameConfig.Instance.PowerForSpawningAUnit;
        }

        protected override void Apply(TurnBuilder turnBuilder)
        {
            var stats = turnBuilder.Game.PlayerStats[turnBuilder.CurrentPlayer];
            stats.Money -= UnitInfo.GetUnitInfo(UnitType).Cost;
            stats.Power += GetPowerEarned(turnBuilder);
            turnBuilder.Game.Units.Add(new Unit(UnitType, turnBuilder.CurrentPlayer) { Id = UnitId, Position = Position });
        }
    }
}
