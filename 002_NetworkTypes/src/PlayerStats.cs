/*
 * Numbers for one player: money, city points, power, the perk, hero and skin selections as ints,
 * and a list of earned objective ints. ObjectivesEarned stays null until it is assigned.
 */
using System.Collections.Generic;

namespace NetworkTypes
{
    public class PlayerStats
    {
        public PlayerStats() { }
        public int Money { get; set; }
        public int CityPoints { get; set; }
        public int Power { get; set; }
        public int ActivePerk { get; set; }
        public int PassivePerk { get; set; }
        public int HeroUnit { get; set; }
        public List<int> ObjectivesEarned { get; set; }
        public int Skin { get; set; }
    }
}
