/*
 * Game snapshot holding an array of per-player stats, a list of units and an array of position
 * lists. Each slot of CapturedPositions is a separate list that must be created on its own. In a
 * new GameState all three properties are null.
 */
using System.Collections.Generic;

namespace NetworkTypes
{
    public class GameState
    {
        public GameState() { }
        public PlayerStats[] PlayerStats { get; set; }
        public List<Unit> Units { get; set; }
        public List<MapPosition>[] CapturedPositions { get; set; }
    }
}
