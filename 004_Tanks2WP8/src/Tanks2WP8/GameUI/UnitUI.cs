/*
 * Maps a unit to its sprite, and for some types to an overlay factory, using sprite sheets
 * registered once through Initialize. That call must come first, because every lookup indexes the
 * static dictionary. Each skin holds two sheets: index 0 for the viewing player's own units and
 * index 1 for others. Walls skip the skin and type table and always use the default skin's first
 * sheet. Their sprite name is worked out from which neighbouring map cells are also walls. Other
 * types build a sprite name from the type name plus a suffix picked from the UI mode.
 */
using System;
using System.Collections.Generic;
using MelneLor.Controls;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;
using Tanks2WP8.Core.Sprites;

namespace Tanks2WP8.GameUI
{
    public class UnitUI
    {
        public UnitUI()
        {
            
        }

        public static void Initialize(Dictionary<Skin, SpriteSheet[]> spriteSheets)
        {
            _spriteSheets = spriteSheets;
        }

        public Sprite Sprite { get; private set; }
        /// <summary>
        /// A factory for an extra child control drawn over the unit. It is null for most types;
        /// UnitControl invokes it once at construction when it is set.
        /// </summary>
        public Func<ControlBasedScreen, Control, Control> Overlay { get; private set; }


        private static Dictionary<Skin, SpriteSheet[]> _spriteSheets;

        /// <summary>
        /// Walls are handled before the owner's skin is looked up. The owner index of a wall is
        /// therefore never used.
        /// </summary>
        public static UnitUI GetUI(GameData game, Unit unit, UnitUIMode mode, bool isOwner)
        {
            if (unit.Type == UnitType.Wall)
            {
                return new UnitUI
                {
                    Sprite = _spriteSheets[Skin.Default][0].GetSprite(DetermineWallSprite(unit.Position.X, unit.Position.Y, game.Map.Width, game.Map.Height, game.Map))
                };
            }

            // Picks the skin recorded for the unit's owner in the game's player stats.
            return GetUI(unit.Type, mode, game.PlayerStats[unit.Owner].Skin, isOwner);
        }

        /// <summary>
        /// Uses the default skin. UnitInfoControl relies on this, since it has no game to look up
        /// an owner's skin.
        /// </summary>
        public static UnitUI GetUI(UnitType type, UnitUIMode mode, bool isOwner)
        {
            return GetUI(type, mode, Skin.Default, isOwner);
        }

        public static UnitUI GetUI(UnitType type, UnitUIMode mode, Skin skin, bool isOwner)
        {
            var spriteSheet = _spriteSheets[skin][isOwner ? 0 : 1];

            // Still gives "Still", Outline gives "Still_outline" and Unlock gives "Still_unlock".
            // Any other mode falls back to "Still".
            var suffix = mode == UnitUIMode.Still ? "Still" :
                mode == UnitUIMode.Outline ? "Still_outline" :
                mode == UnitUIMode.Unlock ? "Still_unlock" : "Still";

            switch (type)
            {
                case UnitType.Bomber:
                    return new UnitUI()
                    {
                        Sprite = spriteSheet.GetSprite("Bomber." + suffix)
                    };
                case UnitType.Commando:
                    return new UnitUI()
                    {
                        Sprite = spriteSheet.GetSprite("Commando." + suffix)
                    };
                case UnitType.DroneSwarm:
                    return new UnitUI()
                    {
                        Sprite = spriteSheet.GetSprite("DroneSwarm." + suffix),
                        Overlay = (parentScreen, parent) => new DroneSwarmOverlay(parentScreen, parent, spriteSheet.GetSprite("DroneSwarm." + suffix.Replace("Still", "StillMini")))
                    };
                case UnitType.FlakCannon:
                    return new UnitUI()
                    {
                        Sprite = spriteSheet.GetSprite("FlakCannon." + suffix)
                    };
                case UnitType.Javelin:
                    return new UnitUI()
                    {
                        Sprite = spriteSheet.GetSprite("Javelin." + suffix)
                    };
                case UnitType.MDV:
                    return new UnitUI()
                    {
                        Sprite = spriteSheet.GetSprite("MDV." + suffix)
                    };
                case UnitType.Mech:
                    return new UnitUI()
                    {
                        Sprite = spriteSheet.GetSprite("Mech." + suffix)
                    };
                case UnitType.Medic:
                    return new UnitUI()
                    {
                        Sprite = spriteSheet.GetSprite("Medic." + suffix)
                    };
                case UnitType.Scout:
                    return new UnitUI()
                    {
                        Sprite = spriteSheet.GetSprite("Scout." + suffix)
                    };
                case UnitType.Tank:
                    return new UnitUI()
                    {
                        Sprite = spriteSheet.GetSprite("Tank." + suffix)
                    };
                case UnitType.ThunderArtillery:
                    return new UnitUI()
                    {
                        Sprite = spriteSheet.GetSprite("ThunderArtillery." + suffix)
                    };
            }

            // Reached for types with no case, including Wall when this overload is called
            // directly.
            return null;
        }

        /// <summary>
        /// Indexed by the neighbour bitmask built in DetermineWallSprite: right = 1, up = 2, left =
        /// 4, down = 8. Index 0 is never read, because a value of 0 returns earlier.
        /// </summary>
        private static readonly string[] WallSprites = new[] { "LeftRightUpDown", "LeftRight", "UpDownConnected", "RightUp", "LeftRight", "LeftRight", "LeftUp", "LeftRightUp", "UpDown", "RightDown", "UpDownConnected", "RightUpDown", "LeftDown", "LeftRightDown", "LeftUpDown", "LeftRightUpDown" }; 

        /// <summary>
        /// Row 0 is the top, so the row above is row - 1. Each bounds check keeps map cells at the
        /// edges from being indexed outside the grid.
        /// </summary>
        private static string DetermineWallSprite(int column, int row, int width, int height, Map map)
        {
            int value = 0;

            if (column < width - 1)
                if (map[column + 1, row] == TerrainType.Wall)
                    value += 1;

            if (column > 0)
                if (map[column - 1, row] == TerrainType.Wall)
                    value += 4;

            if (row > 0)
                if (map[column, row - 1] == TerrainType.Wall)
                    value += 2;

            if (row < height - 1)
                if (map[column, row + 1] == TerrainType.Wall)
                    value += 8;

            // For an isolated wall, the surrounding water cells and plains cells vote for
            // a direction. Water to the sides, or plains above and below, push the count
            // up and favour "LeftRight". The opposite pattern favours "UpDownConnected". A tie
            // also gives "LeftRight".
            if (value == 0)
            {
                var count = 0;

                if (column > 0)
                    if (map[column - 1, row] == TerrainType.Water)
                        count += 1;
                    else if (map[column - 1, row] == TerrainType.Plains)
                        count -= 1;

                if (column < width - 1)
                    if (map[column + 1, row] == TerrainType.Water)
                        count += 1;
                    else if (map[column + 1, row] == TerrainType.Plains)
                        count -= 1;

                if (row > 0)
                    if (map[column, row - 1] == TerrainType.Water)
                        count -= 1;
                    else if (map[column, row - 1] == TerrainType.Plains)
                        count += 1;

                if (row < height - 1)
                    if (map[column, row + 1] == TerrainType.Water)
                        count -= 1;
                    else if (map[column, row + 1] == TerrainType.Plains)
                        count += 1;

                if (count >= 0)
                    return "Walls.LeftRight";

                return "Walls.UpDownConnected";
            }

            // Worked example: walls to the left and right give 4 + 1 = 5, which is
            // "Walls.LeftRight". Walls on all four sides give 15, which is
            // "Walls.LeftRightUpDown". A wall only above gives 2, which is
            // "Walls.UpDownConnected".
            return "Walls." + WallSprites[value];
        }
    }
}
