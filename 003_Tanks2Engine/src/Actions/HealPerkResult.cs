namespace Tanks2Engine.Actions
{
    using System;

    /// <summary>
    /// A unit the heal perk reaches and the hit points it gets back.
    /// </summary>
    public class HealPerkResult
    {
        public Guid UnitId { get; set; }

        public int Amount { get; set; }
    }
}
