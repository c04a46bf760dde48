/*
 * Game action that pairs one unit's Guid with a single map position.
 */
using System;

namespace NetworkTypes.Actions
{
    public class DeepStrikePerkAction : GameAction
    {
        public DeepStrikePerkAction() { }
        public Guid UnitId { get; set; }
        public MapPosition Position { get; set; }
    }
}
