/*
 * Converts experience points to a player level from 0 to MaxLevel using cumulative thresholds. It
 * also gives the level at which each unit type, passive perk and active perk unlocks; anything not
 * listed unlocks at level 0.
 */
using Tanks2Engine.Perks;
using Tanks2Engine.Units;
using Tanks2Engine.Utilities;

namespace Tanks2Engine.Earnables
{
    public static class LevelInfo
    {
        public static readonly int MaxLevel = 20;
        /// <summary>
        /// Indexed by level, each entry holding the total XP needed to reach that level. The values
        /// must rise with level for the downward scan in GetLevelBasedOnXp to return the right
        /// level.
        /// </summary>
        private static readonly int[] LevelThresholds = new[]
        {
	        0,       // level  0
            250,     // level  1
            2000,    // level  2
            4000,    // level  3
            6250,    // level  4
            8750,    // level  5
            11500,   // level  6
            14500,   // level  7
            17750,   // level  8
            21250,   // level  9
            25000,   // level 10
            29000,   // level 11
            33250,   // level 12
            37750,   // level 13
            42500,   // level 14
            47500,   // level 15
            52750,   // level 16
            58250,   // level 17
            64000,   // level 18
            70000,   // level 19
            77000    // level 20
        };

        /// <summary>
        /// Scans from MaxLevel down and returns the first level whose threshold the XP reaches. For
        /// example, 5000 XP passes 6250 and stops at 4000, giving level 3. XP below 250, including
        /// negative values, gives level 0.
        /// </summary>
        public static int GetLevelBasedOnXp(int xp)
        {
            for (int i = MaxLevel; i > 0; --i)
            {
                if (xp >= GetXpForLevel(i))
                {
                    return i;
                }
            }
            return 0;
        }

        public static int GetXpForLevel(int level)
        {
            // After the assertion the array is still indexed, so a level outside 0..20 throws
            // IndexOutOfRangeException.
            Logger.Instance.Assert(level >= 0 && level <= MaxLevel, "LevelInfo.GetXpForLevel called with level out of bounds");
            return LevelThresholds[level];
        }

        /// <summary>
        /// Unit types not named here unlock at level 0.
        /// </summary>
        public static int GetLevelUnlocked(UnitType unitType)
        {
            switch (unitType)
            {
                case UnitType.DroneSwarm:
                    return 3;
                case UnitType.Medic:
                    return 7;
                case UnitType.Commando:
                    return 13;
                case UnitType.MDV:
                    return 17;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Berserk is listed explicitly at 0, the same level the default case gives unlisted
        /// passive perks.
        /// </summary>
        public static int GetLevelUnlocked(PassivePerk perk)
        {
            switch (perk)
            {
                case PassivePerk.Berserk:
                    return 0;
                case PassivePerk.Shield:
                    return 1;
                case PassivePerk.DoubleDown:
                    return 5;
                case PassivePerk.PowerBoost:
                    return 9;
                case PassivePerk.Critical:
                    return 11;
                case PassivePerk.Banker:
                    return 15;
                case PassivePerk.SpeedBoost:
                    return 19;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Heal is available from the start, and AirStrike needs MaxLevel, 20.
        /// </summary>
        public static int GetLevelUnlocked(ActivePerk perk)
        {
            switch (perk)
            {
                case ActivePerk.Heal:
                    return 0;
                case ActivePerk.Magnet:
                    return 2;
                case ActivePerk.Hover:
                    return 6;
                case ActivePerk.Charge:
                    return 10;
                case ActivePerk.DoubleDamage:
                    return 12;
                case ActivePerk.DeepStrike:
                    return 16;
                case ActivePerk.AirStrike:
                    return 20;
                default:
                    return 0;
            }
        }
    }
}
