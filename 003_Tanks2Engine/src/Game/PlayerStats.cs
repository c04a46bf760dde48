/*
 * Holds one player's money, chosen perks, hero unit, skin, city points, power and earned
 * objectives, and copies them all with Clone.
 */
using System.Collections.Generic;
using Tanks2Engine.Objectives;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;

namespace Tanks2Engine.Game
{
    // Persistent state kept per user (across games)
    public class PlayerStats
    {
        public int Money { get; set; }

        public PassivePerk PassivePerk { get; set; }

        public ActivePerk ActivePerk { get; set; }

        public UnitType HeroUnit { get; set; }

        public int CityPoints { get; set; }

        public int Power { get; set; }

        public Skin Skin { get; set; }

        public List<GameObjective> ObjectivesEarned { get; set; }

        public PlayerStats()
        {
        }

        /// <summary>
        /// The copy takes each value and the perk, unit and skin references as they stand, but gets
        /// its own objectives list (or null), so adding or removing objectives on either side
        /// leaves the other unchanged; the objective objects themselves are shared.
        /// </summary>
        public PlayerStats Clone()
        {
            var clone = new PlayerStats
            {
                Money = Money,
                PassivePerk = PassivePerk,
                ActivePerk = ActivePerk,
                CityPoints = CityPoints,
                HeroUnit = HeroUnit,
                Skin = Skin,
                Power = Power,
                ObjectivesEarned = ObjectivesEarned == null ? null : new List<GameObjective>(ObjectivesEarned)
            };

            return clone;
        }
    }
}
