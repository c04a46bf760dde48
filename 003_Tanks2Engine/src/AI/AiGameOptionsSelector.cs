using Tanks2Engine.Earnables;
using Tanks2Engine.Game;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;
using Tanks2Engine.Utilities;

namespace Tanks2Engine.AI
{
    /// <summary>
    /// Insane gets every option, Easy none, and other levels a random choice limited to what
    /// playerLevel has unlocked.
    /// </summary>
    public static class AiGameOptionsSelector
    {
        public static void SelectOptions(PlayerStats stats, int playerLevel, AiSkillLevel skillLevel)
        {
            if (skillLevel == AiSkillLevel.Insane)
            {
                stats.ActivePerk = ActivePerk.All;
                stats.PassivePerk = PassivePerk.All;
                stats.HeroUnit = UnitType.All;
            }
            else if(skillLevel == AiSkillLevel.Easy)
            {
                stats.ActivePerk = ActivePerk.None;
                stats.PassivePerk = PassivePerk.None;
                stats.HeroUnit = UnitType.None;
            }
            else
            {
                var rand = new FastRandom();
                stats.ActivePerk = ActivePerk.Heal;
                // Redraws until an unlocked value comes up; this never ends if nothing in the
                // range is unlocked at playerLevel.
                do //if they can't unlock this option yet, loop until they can
                {
                    stats.ActivePerk = (ActivePerk)rand.Next(1,8);
                } while (LevelInfo.GetLevelUnlocked(stats.ActivePerk) > playerLevel);

                do //if they can't unlock this option yet, loop until they can
                {
                    // DoubleDown is never picked for the computer player, even when unlocked.
                    stats.PassivePerk = (PassivePerk)rand.Next(1, 8);
                } while ((stats.PassivePerk == PassivePerk.DoubleDown) || (LevelInfo.GetLevelUnlocked(stats.PassivePerk) > playerLevel));

                do //if they can't unlock this option yet, loop until they can
                {
                    // Only unit types 6 to 10 are drawn as heroes, matching the range
                    // BuyUnitEvaluator tries when the hero is All.
                    stats.HeroUnit = (UnitType)rand.Next(6, 11);
                } while (LevelInfo.GetLevelUnlocked(stats.HeroUnit) > playerLevel);
            }
        }
    }
}
