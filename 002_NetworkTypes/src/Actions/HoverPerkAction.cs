/*
 * Game action that carries just the Guid of a single unit.
 */
using System;

namespace NetworkTypes.Actions
{
    public class HoverPerkAction : GameAction
    {
        public HoverPerkAction() { }
        public Guid UnitId { get; set; }
    }
}
