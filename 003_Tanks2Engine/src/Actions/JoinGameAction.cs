namespace Tanks2Engine.Actions
{
    using Tanks2Engine.Game;
    using Tanks2Engine.Perks;
    using Tanks2Engine.Units;

    /// <summary>
    /// The invited player's choices, set on that player's stats when they join.
    /// </summary>
    public class JoinGameAction : GameAction
    {
        public UnitType HeroType { get; set; }

        public ActivePerk ActivePerk { get; set; }

        public PassivePerk PassivePerk { get; set; }

        public Skin Skin { get; set; }

        protected override void Apply(TurnBuilder turnBuilder)
        {
            var stats = turnBuilder.Game.PlayerStats[turnBuilder.CurrentPlayer];
            stats.HeroUnit = HeroType;
            stats.ActivePerk = ActivePerk;
            stats.PassivePerk = PassivePerk;
            stats.Skin = Skin;
        }
    }
}
