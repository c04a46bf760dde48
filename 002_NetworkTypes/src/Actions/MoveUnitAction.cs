/*
 * Game action for one unit, given by Guid, that holds a destination, an attack target and an int
 * seed.
 */
using System;

namespace NetworkTypes.Actions
{
    public class MoveUnitAction : GameAction
    {
        public MoveUnitAction() { }
        public Guid UnitId { get; set; }
        public MapPosition Destination { get; set; }
        public MapPosition AttackTarget { get; set; }
        public int Seed { get; set; }
    }
}
