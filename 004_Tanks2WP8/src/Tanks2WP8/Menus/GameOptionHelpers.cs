/*
 * Static helpers used when setting up a game and drawing menus. One group turns fixed lists of
 * maps, heroes, passive perks and active perks into SelectorItem lists, swapping in a locked
 * sprite for any hero or perk the player's XP level has not yet unlocked. The rest are formatting
 * extensions: thousands-separated numbers guarded by a one-time culture check, truncation and word
 * wrapping against a font's measured width, a compact play-time format, and relative dates. Maps
 * are handled by their UI name and their position in MapNames, and are converted to canonical and
 * base names only when a sprite is needed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelneLor.Controls;
using MelneLor.Misc;
using Sprite = Tanks2WP8.Core.Sprites.Sprite;
using SpriteSheet = Tanks2WP8.Core.Sprites.SpriteSheet;
using Tanks2Engine.Config;
using Tanks2Engine.Earnables;
using Tanks2Engine.Maps;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;
using Tanks2Engine.Utilities;
using UnitType = Tanks2Engine.Units.UnitType;
using Microsoft.Xna.Framework.Input.Touch;
using NetworkTypes;
using Microsoft.Xna.Framework.Input;
using SerializationTypes;
using Tanks2WP8.Earnables;
using Tanks2WP8.Perks;

namespace Tanks2WP8.Menus
{
    /// <summary>
    /// Collection of static methods that help facilitate game creation
    /// </summary>
    public static class GameOptionHelpers
    {
        #region filling out options
        #region maps
        /// <summary>
        /// Returns one item per MapNames entry in array order, so an item's position in the list
        /// matches GetMapIndex and GetMapName.
        /// </summary>
        public static List<SelectorItem> GetMapOptions()
        {
            var options = new List<SelectorItem>();
            foreach (string mapName in MapNames)
            {
                options.Add(GetMapSelectorItem(mapName));
            }
            return options;
        }

        private static SelectorItem GetMapSelectorItem(string mapUiName)
        {
            var selectorItem = new SelectorItem();
            selectorItem.Name = mapUiName;
            // The UI name is first converted to a canonical name for the current rule set version,
            // and GetMapSprite then reduces that to the base name the Maps sheet is keyed by.
            selectorItem.Sprite = GetMapSprite(MapManager.Instance.ConvertToCanonicalName(mapUiName, GameConfig.Instance.CurrentRuleSetVersion));
            return selectorItem;
        }

        public static string GetMapName(int index)
        {
            // Out-of-range indexes, negative or too large, return null instead of throwing.
            return (index >= 0 && index < MapNames.Length) ? MapNames[index] : null;
        }

        public static string GetRandomMap()
        {
            FastRandom rng = new FastRandom();
            return MapNames[rng.Next(0, MapNames.Length)];
        }
        
        /// <summary>
        /// Exact, case-sensitive match against the UI names; a name that is not found gives 1, the
        /// Coarse entry, not -1.
        /// </summary>
        public static int GetMapIndex(string mapName)
        {
            for (int i = 0; i < MapNames.Length; i++)
            {
                if (MapNames[i] == mapName)
                {
                    return i;
                }
            }
            return 1;
        }

        /// <summary>
        /// Positions in this array are the map indexes used by GetMapName, GetMapIndex and
        /// GetMapOptions, so reordering or inserting entries changes which map each index refers
        /// to.
        /// </summary>
        private static readonly string[] MapNames = new string[]
            {
                "Boom Town",
                "Coarse",
                "Less Traveled",
                "Mt. Doom",
                "Oasis",
                "Port of Call",
                "The Wind"
            };
        #endregion //maps

        #region hero
        /// <summary>
        /// Heroes are listed in this fixed order, and locked heroes are still included, only with
        /// the locked sprite.
        /// </summary>
        public static List<SelectorItem> GetHeroes()
        {
            SpriteSheet spriteSheet = SpriteSheet.GetSheet("NewGame");

            var options = new List<SelectorItem>();

            options.Add(CreateSelectorItem(UnitType.Mech));
            options.Add(CreateSelectorItem(UnitType.DroneSwarm));
            options.Add(CreateSelectorItem(UnitType.Medic));
            options.Add(CreateSelectorItem(UnitType.Commando));
            options.Add(CreateSelectorItem(UnitType.MDV));

            return options;
        }

        private static SelectorItem CreateSelectorItem(UnitType type)
        {
            var info = PerkUiInfo.GetPerkUiInfo(type);
            var selectorItem = new SelectorItem();
            selectorItem.Value = type;
            selectorItem.Name = info.Name;
            // A locked hero keeps its Value, Name and UiInfo; only the sprite changes to
            // ItemLocked.
            selectorItem.Sprite = IsHeroEnabled(type) ? info.Sprite : SpriteSheet.GetSheet("NewGame").GetSprite("ItemLocked");
            selectorItem.UiInfo = info;
            return selectorItem;
        }

        public static bool IsHeroEnabled(UnitType unitType)
        {
            // Unlocked when the level derived from current XP is at least the hero's unlock level,
            // so reaching the exact level is enough.
            int playerLevel = LevelInfo.GetLevelBasedOnXp(EarnableManager.Instance.Xp);
            int levelRequired = LevelInfo.GetLevelUnlocked(unitType);
            return levelRequired <= playerLevel;
        }
        #endregion //hero

        #region passives
        public static List<SelectorItem> GetPassivePerkOptions()
        {
            SpriteSheet spriteSheet = SpriteSheet.GetSheet("NewGame");

            var options = new List<SelectorItem>();

            options.Add(CreateSelectorItem(PassivePerk.Berserk));
            options.Add(CreateSelectorItem(PassivePerk.Shield));
            options.Add(CreateSelectorItem(PassivePerk.DoubleDown));
            options.Add(CreateSelectorItem(PassivePerk.PowerBoost));
            options.Add(CreateSelectorItem(PassivePerk.Critical));
            options.Add(CreateSelectorItem(PassivePerk.Banker));
            options.Add(CreateSelectorItem(PassivePerk.SpeedBoost));

            return options;
        }

        /// <summary>
        /// Same shape as the hero overload: a locked perk keeps its data and only shows the
        /// ItemLocked sprite.
        /// </summary>
        private static SelectorItem CreateSelectorItem(PassivePerk perk)
        {
            var info = PerkUiInfo.GetPerkUiInfo(perk);
            var selectorItem = new SelectorItem();
            selectorItem.Value = perk;
            selectorItem.Name = info.Name;
            selectorItem.Sprite = IsPassivePerkEnabled(perk) ? info.Sprite : SpriteSheet.GetSheet("NewGame").GetSprite("ItemLocked");
            selectorItem.UiInfo = info;
            return selectorItem;
        }

        /// <summary>
        /// Same level test as IsHeroEnabled, checked against the passive perk's unlock level.
        /// </summary>
        public static bool IsPassivePerkEnabled(PassivePerk perk)
        {
            int playerLevel = LevelInfo.GetLevelBasedOnXp(EarnableManager.Instance.Xp);
            int levelRequired = LevelInfo.GetLevelUnlocked(perk);
            return levelRequired <= playerLevel;
        }
        #endregion //passives

        #region time played
        /// <summary>
        /// Splits minutes into whole days, hours and minutes by flooring and taking remainders:
        /// 1500.7 gives 1 day with 60.7 left, so 1 hour and 0 minutes, printed as 1D 1H. Minutes
        /// show only when there are no days and hours only when nonzero, so 45 gives 45M and 1440
        /// gives 1D.
        /// </summary>
        public static string FriendlyTimePlayed(double minutes)
        {
            double workingMinutes = minutes;
            int days = (int)Math.Floor(workingMinutes / (60 * 24));
            workingMinutes = workingMinutes % (60 * 24);
            int hours = (int)Math.Floor(workingMinutes / (60));
            workingMinutes = workingMinutes % (60);
            int leftoverMinutes = (int)Math.Floor(workingMinutes);

            StringBuilder sb = new StringBuilder();

            if (days > 0)
            {
                // Days use ToUIString, so a large count gets a thousands separator when the
                // culture check allows it; hours and minutes use plain ToString.
                sb.Append(days.ToUIString() +  "D");
            }
            if (hours > 0)
            {
                sb.Append(" " + hours.ToString() + "H");
            }
            if (days == 0)
            {
                sb.Append(" " + leftoverMinutes.ToString() + "M");
            }

            // Trim removes the leading space left when the days part is empty, turning " 1H 1M"
            // into "1H 1M".
            return sb.ToString().Trim();
        }
        #endregion //time played
        #region maps
        /// <summary>
        /// Takes a canonical map name and looks up the sprite named by its base name in the Maps
        /// sheet.
        /// </summary>
        public static Sprite GetMapSprite(string mapCanonicalName)
        {
            SpriteSheet spriteSheetMaps = SpriteSheet.GetSheet("Maps");
            return spriteSheetMaps.GetSprite(MapManager.Instance.GetBaseName(mapCanonicalName));
        }
        #endregion //maps
        #region active perks
        /// <summary>
        /// Active perks in fixed display order, built by the ActivePerk overload of
        /// CreateSelectorItem, which locks them the same way as heroes.
        /// </summary>
        public static List<SelectorItem> GetActivePerkOptions()
        {
            SpriteSheet spriteSheet = SpriteSheet.GetSheet("NewGame");

            var options = new List<SelectorItem>();

            options.Add(CreateSelectorItem(ActivePerk.Heal));
            options.Add(CreateSelectorItem(ActivePerk.Magnet));
            options.Add(CreateSelectorItem(ActivePerk.Hover));
            options.Add(CreateSelectorItem(ActivePerk.Charge));
            options.Add(CreateSelectorItem(ActivePerk.DoubleDamage));
            options.Add(CreateSelectorItem(ActivePerk.DeepStrike));
            options.Add(CreateSelectorItem(ActivePerk.AirStrike));

            return options;
        }

        private static SelectorItem CreateSelectorItem(ActivePerk perk)
        {
            var info = PerkUiInfo.GetPerkUiInfo(perk);
            var selectorItem = new SelectorItem();
            selectorItem.Value = perk;
            selectorItem.Name = info.Name;
            selectorItem.Sprite = IsActivePerkEnabled(perk) ? info.Sprite : SpriteSheet.GetSheet("NewGame").GetSprite("ItemLocked");
            selectorItem.UiInfo = info;
            return selectorItem;
        }

        /// <summary>
        /// Same level test as IsHeroEnabled, checked against the active perk's unlock level.
        /// </summary>
        public static bool IsActivePerkEnabled(ActivePerk perk)
        {
            int playerLevel = LevelInfo.GetLevelBasedOnXp(EarnableManager.Instance.Xp);
            int levelRequired = LevelInfo.GetLevelUnlocked(perk);
            return levelRequired <= playerLevel;
        }
        #endregion
        #endregion
        #region fill out options

        #region string jockeying
        /// <summary>
        /// Evaluated once, when the class is first used, so the culture current at that moment
        /// decides ToUIString's format for the rest of the run.
        /// </summary>
        private static bool HasUnsupportedIntChars = CheckForUnsupportedIntChars();

        /// <summary>
        /// Formats 1000500 with the N0 pattern in the current culture and reports true if any
        /// character falls below 0x20 or above 0x7F, such as a non-ASCII group separator; plain
        /// ASCII output like 1,000,500 gives false.
        /// </summary>
        private static bool CheckForUnsupportedIntChars()
        {
            string numberSample;
            double sampleVal = 1000500.0;
            numberSample = sampleVal.ToString("N0");

            bool supportsNoSpecials = true;
            foreach (var c in numberSample)
            {
                if (c < 0x20 || c > 0x7f)
                {
                    supportsNoSpecials = false;
                    break;
                }
            }

            return !supportsNoSpecials;
        }

        /// <summary>
        /// Converts int into a string with thousands seperator
        /// </summary>
        /// <param name="n">integer</param>
        /// <returns>string</returns>
        public static string ToUIString(this int n)
        {
            // When the culture produces such characters, the digits come back with no separator at
            // all, so 1000500 stays 1000500 instead of taking a grouped form.
            if (HasUnsupportedIntChars)
            {
                return n.ToString();
            }

            return n.ToString("N0");
        }

        /// <summary>
        /// Measure the size of a string using a font, but instead of returning pixels, return vixels.
        /// </summary>
        /// <param name="font">The font to use for measumrent</param>
        /// <param name="str">The string for which to measure</param>
        /// <returns>The size of rendering a string in Vixels</returns>
        public static Vector2 MeasureStringInVixels(this SpriteFont font, string str, ResolutionProvider res)
        {
            // Measure the string using the font
            Vector2 tn = font.MeasureString(str);
            // In place conversion to vixels
            return res.PixelToVixel(tn);
        }


        /// <summary>
        /// Component-wise average: (0,0) and (4,2) give (2,1).
        /// </summary>
        public static Vector2 MidPoint(this Vector2 vector, Vector2 anotherVector)
        {
            return new Vector2((vector.X + anotherVector.X) / 2, (vector.Y + anotherVector.Y) / 2);
        }

        /// <summary>
        /// Repeatedly drops the last real character and re-appends an ellipsis until the measured
        /// width fits. Each pass first removes every "..." in the string, including any already in
        /// the input, so the ellipsis is never counted as text: an ABCDEF that is too wide becomes
        /// ABCDE..., then ABCD..., and so on. If even a bare ellipsis is too wide, the result is an
        /// empty string.
        /// </summary>
        public static string TruncateToFit(this string str, SpriteFont font, float widthInVixels, ResolutionProvider res)
        {
            string truncatedString = str;
            while (MeasureStringInVixels(font, truncatedString, res).X > widthInVixels)
            {
                truncatedString = truncatedString.Replace("...", string.Empty);
                if (truncatedString == string.Empty)
                {
                    return truncatedString;
                }
                else
                {
                    truncatedString = truncatedString.Substring(0, truncatedString.Length - 1) + "...";
                }
            }
            return truncatedString;
        }

        /// <summary>
        /// Greedy word wrap against maxLineWidth, measured in the font's own pixel units, so a
        /// width in vixels must be converted first.
        /// </summary>
        public static string WrapText(this string text, FontSize fontSize, float maxLineWidth)
        {
            // Padding each newline with spaces makes it a separate token after splitting on
            // spaces, so "Hello\nWorld" becomes Hello, \n and World.
            List<string> enumeratedWords = new List<string>(text.Replace("\n", " \n ").Split(' '));
            StringBuilder returnString = new StringBuilder();
            float currentLineWidth = 0;
            float spaceWidth = FontManager.Instance.GetFont(fontSize).MeasureString(" ").X;

            for (int i = 0; i < enumeratedWords.Count; i++)
            {
                Vector2 wordSize = FontManager.Instance.GetFont(fontSize).MeasureString(enumeratedWords[i]);
                // A newline token starts a new line and resets the running width; the token itself
                // is never measured against the limit.
                if (enumeratedWords[i].Contains("\n"))//splits
                {
                    returnString.Append("\n");
                    currentLineWidth = 0;
                }
                else if (currentLineWidth + wordSize.X < maxLineWidth) //fits
                {
                    // A word fits only when the running width plus the word stays strictly below
                    // the limit, and each placed word adds its width plus one space.
                    returnString.Append(enumeratedWords[i] + " ");
                    currentLineWidth += wordSize.X + spaceWidth;
                }
                else if (wordSize.X > maxLineWidth) //doesn't fit (hack on hack on hack)
                {
                    // A word wider than a whole line is hyphenated: j counts the characters moved
                    // to a second piece, trying the longest prefix first, and the prefix always
                    // keeps at least two characters.
                    bool placed = false;
                    for (int j = 1; j < enumeratedWords[i].Length - 1; j++)
                    {
                        string word1 = enumeratedWords[i].Substring(0, enumeratedWords[i].Length - j) + "-";
                        string word2 = enumeratedWords[i].Substring(enumeratedWords[i].Length - j, j);

                        Vector2 wordSize1 = FontManager.Instance.GetFont(fontSize).MeasureString(word1);

                        if (currentLineWidth + wordSize1.X < maxLineWidth)
                        {
                            // The word is replaced by its hyphenated prefix and the rest is
                            // inserted after it. i-- reprocesses the prefix, which now passes the
                            // fits test, and the remainder is then handled as its own word, split
                            // again if still too wide.
                            enumeratedWords[i] = word1;
                            enumeratedWords.Insert(i + 1, word2);
                            i--;
                            placed = true;
                            break;
                        }
                    }

                    // If no prefix fits on the current line, the whole word starts a new line
                    // unsplit and may overflow it.
                    if (!placed)
                    {
                        returnString.Append("\n" + enumeratedWords[i] + " ");
                        currentLineWidth = wordSize.X + spaceWidth;
                    }
                }
                else  //doesn't fit
                {
                    // A word that fits a line but not the rest of this one moves to a new line,
                    // and the running width restarts at that word plus a space.
                    returnString.Append("\n" + enumeratedWords[i] + " ");
                    currentLineWidth = wordSize.X + spaceWidth;
                }
            }
            // Trim drops the trailing space and any newline emitted before the first word.
            return returnString.ToString().Trim();
        }
        #endregion
        #endregion
        #region date stuff
        /// <summary>
        /// Converts UTC DateTime from the NetworkPlatform to a relative time. If approximate is true it will only show the largest interval.
        /// This works with past and future dates
        /// </summary>
        /// <param name="value">A UTC date received from the network platform</param>
        /// <param name="approximate">True if the conversion should only display the largest unit</param>
        /// <returns>A string with the relative time between now and the given date</returns>
        public static string ToRelativeDateString(this DateTime value, bool approximate)
        {
            StringBuilder sb = new StringBuilder();
            // Future dates get " from now" and past or equal dates get " ago"; the span is made
            // positive so both directions format the same way.
            string suffix = value > DateTime.UtcNow ? " from now" : " ago";
            TimeSpan timeSpan = new TimeSpan(Math.Abs(DateTime.UtcNow.Subtract(value).Ticks));

            // Units are checked largest first and zero units are skipped. A span of 1 day and 5
            // seconds in the past gives "1 day, 5 seconds ago", or "1 day ago" when approximate
            // returns after the first nonzero unit.
            if (timeSpan.Days > 0)
            {
                // Days are not rolled into larger units, so a span of 400 days shows as 400 days.
                sb.AppendFormat("{0} {1}", timeSpan.Days, timeSpan.Days <= 1 ? "day" : "days");
                if (approximate)
                {
                    return sb + suffix;
                }
            }
            if (timeSpan.Hours > 0)
            {
                // The comma is added only when an earlier unit has already been written.
                sb.AppendFormat("{0}{1} {2}", sb.Length <= 0 ? string.Empty : ", ", timeSpan.Hours, timeSpan.Hours <= 1 ? "hour" : "hours");
                if (approximate)
                {
                    return sb + suffix;
                }
            }
            if (timeSpan.Minutes > 0)
            {
                sb.AppendFormat("{0}{1} {2}", sb.Length <= 0 ? string.Empty : ", ", timeSpan.Minutes, timeSpan.Minutes <= 1 ? "minute" : "minutes");
                if (approximate)
                {
                    return sb + suffix;
                }
            }
            if (timeSpan.Seconds > 0)
            {
                sb.AppendFormat("{0}{1} {2}", sb.Length <= 0 ? string.Empty : ", ", timeSpan.Seconds, timeSpan.Seconds <= 1 ? "second" : "seconds");
                if (approximate)
                {
                    return sb + suffix;
                }
            }
            // Any span under one second, past or future, reads "just now" with no suffix.
            if (sb.Length == 0)
            {
                return "just now";
            }
            sb.Append(suffix);
            return sb.ToString();
        }
        #endregion
    }
}
