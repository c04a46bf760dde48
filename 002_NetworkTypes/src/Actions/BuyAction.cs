/*
 * Game action that names a unit by Guid and gives its UnitType and a map position.
 */
using System;

namespace NetworkTypes.Actions
{
    public class BuyAction : GameAction
    {
        public BuyAction() { }
        public Guid UnitId { get; set; }
        public UnitType UnitType { get; set; }
        public MapPosition Position { get; set; }
    }
}
