namespace Tanks2Engine.Actions
{
    using System;
    using Tanks2Engine.Game;
    using Tanks2Engine.Perks;
    using Tanks2Engine.Units;

    /// <summary>
    /// Lets one unit move over any terrain and past other units until its turn ends.
    /// </summary>
    public class HoverPerkAction : GameAction
    {
        public Guid UnitId { get; set; }

        protected override void Apply(TurnBuilder turnBuilder)
        {
            SpendPower(turnBuilder, ActivePerk.Hover);
            turnBuilder.GetUnitById(UnitId).Flags |= UnitFlags.Hover;
        }
    }
}
