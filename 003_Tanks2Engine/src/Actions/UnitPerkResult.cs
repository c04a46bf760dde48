namespace Tanks2Engine.Actions
{
    using System;

    /// <summary>
    /// A unit a perk acts on.
    /// </summary>
    public class UnitPerkResult
    {
        public Guid UnitId { get; set; }
    }
}
