/*
 * Bundles a turn's end results: the city positions occupied, plus the money and power earned.
 */
namespace Tanks2Engine.Game
{
    using System.Collections.Generic;
    using Tanks2Engine.Maps;

    public class EndTurnData
    {
        public List<MapPosition> CitiesOccupied { get; set; }
        public int MoneyEarned { get; set; }
        public int PowerEarned { get; set; }
    }
}
