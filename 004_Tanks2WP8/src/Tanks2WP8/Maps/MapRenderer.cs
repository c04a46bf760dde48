/*
 * Turns a Map's terrain grid into a MapUI of layered sprites for each tile, plus a 16-tile pattern
 * used outside the map. RenderMapUi runs ordered passes over the whole grid. The first gives every
 * tile ground and detail sprites. The second marks which roads and walls get road graphics, and
 * the third draws connected road pieces over the detail sprite. The fourth places forest, mountain
 * and destroyed-wall top sprites. Neighbour lookups encode the four adjacent tiles as a 4-bit mask
 * (right 1, up 2, left 4, down 8) that indexes the sprite-name tables. Where neighbours tie on
 * ground, the map's more common of plains and desert decides.
 */
using System;
using System.Collections.Generic;
using Tanks2WP8.Core.Misc;
using Tanks2WP8.Core.Sprites;
using Tanks2Engine.Maps;
using Tanks2Engine.Utilities;

namespace Tanks2WP8.Maps
{
    public static class MapRenderer
    {
        /// <summary>
        /// Road piece names indexed by a mask of connected neighbours: 1 right, 2 up (row - 1), 4
        /// left, 8 down (row + 1). For example, connections left and right give 1 + 4 = 5,
        /// LeftRight, and connections above and below give 2 + 8 = 10, UpDown.
        /// </summary>
        private static readonly string[] RoadSprites =
        {
            @"UpDownLeftRight", //0000
            @"LeftEndRight", //0001
            @"UpDownEnd", //0010
            @"DownRight", //0011
            @"LeftRightEnd", //0100
            @"LeftRight", //0101
            @"DownLeft", //0110
            @"DownLeftRight", //0111
            @"UpEndDown", //1000
            @"UpRight", //1001
            @"UpDown", //1010
            @"LeftUpDown", //1011
            @"UpLeft", //1100
            @"UpLeftRight", //1101
            @"RightUpDown", //1110
            @"UpDownLeftRight", //1111
        };

        /// <summary>
        /// Same 4-bit mask layout as RoadSprites, counting wall neighbours; index 0 is
        /// never read because an isolated wall takes the heuristic path instead.
        /// </summary>
        private static readonly string[] DestroyedWallSprites =
        {
            @"LeftRightUpDown",
            @"LeftRight",
            @"UpDownConnected",
            @"RightUp",
            @"LeftRight",
            @"LeftRight",
            @"LeftUp",
            @"LeftRightUp",
            @"UpDown",
            @"RightDown",
            @"UpDownConnected",
            @"RightUpDown",
            @"LeftDown",
            @"LeftRightDown",
            @"LeftUpDown",
            @"LeftRightUpDown",
        };

        /// <summary>
        /// Uses the same bit layout, but a bit marks a neighbour that is not water, and sides off
        /// the map edge leave their bit clear. One index can add two pieces: land left and right
        /// gives 5, which adds both Left and Right. Index 0 adds nothing.
        /// </summary>
        private static readonly string[][] CliffSprites =
        {
            new string[0],
            new[] { @"Right" },
            new[] { @"Top" },
            new[] { @"TopRightCorner" },
            new[] { @"Left" },
            new[] { @"Left", @"Right" },
            new[] { @"TopLeftCorner" },
            new[] { @"TopCap" },
            new[] { @"Bottom" },
            new[] { @"BottomRightCorner" },
            new[] { @"Top", @"Bottom" },
            new[] { @"RightCap" },
            new[] { @"BottomLeftCorner" },
            new[] { @"BottomCap" },
            new[] { @"LeftCap" },
            new[] { @"Single" }
        };

        /// <summary>
        /// Each name appears twice, so the four names share the eight slots evenly. The desert list
        /// below replaces this one when desert is the map's more common ground.
        /// </summary>
        private static readonly string[] ForestSpritesPlains =
        {
            @"Default", @"Default", @"VariationOne", @"VariationOne", @"VariationTwo", @"VariationTwo", @"VariationThree", @"VariationThree"
        };

        private static readonly string[] ForestSpritesDesert =
        {
            @"VariationFour", @"VariationFour", @"VariationFive", @"VariationFive", @"VariationSix", @"VariationSix", @"VariationSeven", @"VariationSeven"
        };

        public static MapUI RenderMapUi(Map mapData, SpriteSheet spriteSheet)
        {
            int height = mapData.Height;
            int width = mapData.Width;
            var mapUi = new MapUI(width, height);

            int numPlains = 0;
            int numDesert = 0;
            int i;
            int j;
            for (i = 0; i < width; i++)
            {
                for (j = 0; j < height; j++)
                {
                    if (mapData[i, j] == TerrainType.Plains)
                    {
                        numPlains++;
                    }
                    if (mapData[i, j] == TerrainType.Desert)
                    {
                        numDesert++;
                    }
                }
            }
            // Only plains and desert tiles are counted, and a tie (including a map with neither)
            // resolves to plains. This value breaks neighbour ties in ChooseBestTerrain, picks the
            // forest variant set and fills the offscreen tiles.
            TerrainType mostCommon = numPlains < numDesert
                                         ? TerrainType.Desert
                                         : TerrainType.Plains;

            int column;
            int row;
            MapTileData tileData;
            TerrainType tileType;
            /* First pass, create the background sprite */
            for (column = 0; column < width; column++)
            {
                for (row = 0; row < height; row++)
                {
                    // Each tile gets a fresh MapTileData. Only water tiles get a CliffSprites
                    // list; every other tile leaves it null.
                    tileData = new MapTileData();
                    tileType = mapData[column, row];
                    switch (tileType)
                    {
                        case TerrainType.Desert:
                            CreateDesertTile(spriteSheet, column, row, tileData);
                            break;
                        case TerrainType.Plains:
                            CreatePlainsTile(spriteSheet, column, row, tileData);
                            break;
                        case TerrainType.Water:
                            CreateWaterTile(spriteSheet, column, row, tileData);
                            // Water also gets cliff edges wherever it borders non-water
                            // neighbours.
                            AddCliffs(column, row, width, height, mapData, tileData, mostCommon, spriteSheet);
                            break;
                        // Forest, mountains, roads, walls, cities and barracks get a plains or desert
                        // ground that follows their neighbours, so the top sprite sits on matching
                        // ground.
                        default:
                            ChooseBestBackground(column, row, width, height, mapData, tileData, mostCommon, spriteSheet);
                            break;
                    }
                    mapUi[column, row] = tileData;
                }
            }

            /*
             * Second pass, go through all road segments. If they're only 1 tile wide, add appropriately
             * connected images on top of them. Otherwise, leave them as is.
             */

            var readyForFinalPass = new bool[width, height];
            // readyForFinalPass is filled for the whole map before pass three reads neighbours
            // from it, so a road piece can connect to tiles later in the scan order.
            for (column = 0; column < width; column++)
            {
                for (row = 0; row < height; row++)
                {
                    tileType = mapData[column, row];
                    switch (tileType)
                    {
                        case TerrainType.Wall:
                            // Only walls that continue a road in a single-tile line
                            // get road graphics; the rest keep their plain background.
                            readyForFinalPass[column, row] = ShouldTreatAsRoad(column, row, width, height, mapData);
                            break;
                        case TerrainType.City:
                        case TerrainType.Barracks:
                        case TerrainType.Desert:
                        case TerrainType.Forest:
                        case TerrainType.Mountains:
                        case TerrainType.Plains:
                        case TerrainType.Water:
                            // do nothing
                            break;
                        case TerrainType.Roads:
                            readyForFinalPass[column, row] = true;
                            break;
                        default:
                            // A terrain value not listed here hits the assert and gets no road
                            // graphics.
                            Logger.Instance.Assert(false, @"MapRenderer.RenderMapUi - Missing case in 2nd pass");
                            break;
                    }
                }
            }
            
            /* Pass three, actually put those roads in */
            for (column = 0; column < width; column++)
            {
                for (row = 0; row < height; row++)
                {
                    if (readyForFinalPass[column, row])
                    {
                        // This overwrites the ground detail sprite set in the first pass; the mask
                        // is built from readyForFinalPass, so road pieces also join up with
                        // qualifying walls.
                        mapUi[column, row].DetailSprite = spriteSheet.GetSprite(DetermineRoadSprite(column, row, width, height, readyForFinalPass));
                    }
                }
            }

            /* Now that all roads are in, fourth pass should put forests, destroyed walls, and mountains on top of roads */
            for (column = 0; column < width; column++)
            {
                for (row = 0; row < height; row++)
                {
                    // Walls always get a destroyed-wall top sprite here, including those that got
                    // a road piece in pass three.
                    switch (mapData[column, row])
                    {
                        case TerrainType.Forest:
                            mapUi[column, row].TopSprite = GenerateForestTile(spriteSheet, column, row, mostCommon);
                            break;
                        case TerrainType.Mountains:
                            mapUi[column, row].TopSprite = spriteSheet.GetSprite(@"Mountains.Default");
                            break;
                        case TerrainType.Wall:
                            mapUi[column, row].TopSprite = spriteSheet.GetSprite(DetermineDestroyedWallSprite(column, row, width, height, mapData));
                            break;
                    }
                }
            }

            // If any tile in the top or bottom row is water, all offscreen tiles are water.
            // Otherwise they use the map's more common ground.
            bool isFirstLastRowWater = false;
            for (int column1 = 0; column1 < width; column1++)
            {
                if (mapData[column1, 0] == TerrainType.Water || mapData[column1, height - 1] == TerrainType.Water)
                {
                    isFirstLastRowWater = true;
                    break;
                }
            }
            mapUi.OffscreenTiles = new MapTileData[16];
            for (int i1 = 0; i1 < 16; i1++)
            {
                var newTile = new MapTileData();
                if (isFirstLastRowWater)
                {
                    // Tile i1 is built as column i1 / 4, row i1 % 4, the inverse of the x * 4 + y
                    // layout in GetOffscreenIndex. An offscreen tile's detail letter therefore
                    // matches what CalculateDetailNumber gives for coordinates with the same
                    // remainders.
                    CreateWaterTile(spriteSheet, i1 / 4, i1 % 4, newTile);
                }
                else if (mostCommon == TerrainType.Plains)
                {
                    CreatePlainsTile(spriteSheet, i1 / 4, i1 % 4, newTile);
                }
                else
                {
                    CreateDesertTile(spriteSheet, i1 / 4, i1 % 4, newTile);
                }
                mapUi.OffscreenTiles[i1] = newTile;
            }

            return mapUi;
        }

        /// <summary>
        /// The generator is seeded only from the position (column * 1000 + row), so tile (2, 3)
        /// uses seed 2003. The pick depends on that seed and on which list the map's more common
        /// ground selects.
        /// </summary>
        private static Sprite GenerateForestTile(SpriteSheet spriteSheet, int i, int j, TerrainType mostCommon)
        {
            var rand = new FastRandom(i*1000 + j);
            string[] options = mostCommon == TerrainType.Desert
                                   ? ForestSpritesDesert
                                   : ForestSpritesPlains;
            return spriteSheet.GetSprite(@"Forest." + options[rand.Next(0, options.Length)]);
        }

        /// <summary>
        /// Reads neighbours from the pass-two flags rather than the terrain, so a road joins
        /// flagged walls but not unflagged ones. The bounds checks leave edge bits clear.
        /// </summary>
        private static string DetermineRoadSprite(int column, int row, int width, int height, bool[,] treatAsRoad)
        {
            int sprite = 0;
            if (column < width - 1 && treatAsRoad[column + 1, row])
            {
                sprite += 1;
            }
            if (column > 0 && treatAsRoad[column - 1, row])
            {
                sprite += 4;
            }
            if (row > 0 && treatAsRoad[column, row - 1])
            {
                sprite += 2;
            }
            if (row < height - 1 && treatAsRoad[column, row + 1])
            {
                sprite += 8;
            }
            return @"Road." + RoadSprites[sprite];
        }

        /// <summary>
        /// Builds the same mask from neighbouring walls; for example, walls left and above give 4 +
        /// 2 = 6, LeftUp. A wall with no wall neighbours falls through to the score below instead
        /// of the table.
        /// </summary>
        private static string DetermineDestroyedWallSprite(int column, int row, int width, int height, Map map)
        {
            int sprite = 0;
            if (column < width - 1 && map[column + 1, row] == TerrainType.Wall)
            {
                sprite += 1;
            }
            if (column > 0 && map[column - 1, row] == TerrainType.Wall)
            {
                sprite += 4;
            }
            if (row > 0 && map[column, row - 1] == TerrainType.Wall)
            {
                sprite += 2;
            }
            if (row < height - 1 && map[column, row + 1] == TerrainType.Wall)
            {
                sprite += 8;
            }

            if (sprite == 0)
            {
                // Heuristic: water or mountains to the left or right, or road above or below,
                // point towards a LeftRight. Road to the sides or water or mountains above or below
                // point towards an UpDown.
                int score = 0;
                if (column > 0 && (map[column - 1, row] == TerrainType.Water || map[column - 1, row] == TerrainType.Mountains))
                {
                    score++;
                }
                else if (column > 0 && map[column - 1, row] == TerrainType.Roads)
                {
                    score--;
                }
                if (column < width - 1 && (map[column + 1, row] == TerrainType.Water || map[column + 1, row] == TerrainType.Mountains))
                {
                    score++;
                }
                else if (column < width - 1 && map[column + 1, row] == TerrainType.Roads)
                {
                    score--;
                }
                if (row > 0 && (map[column, row - 1] == TerrainType.Water || map[column, row - 1] == TerrainType.Mountains))
                {
                    score--;
                }
                else if (row > 0 && map[column, row - 1] == TerrainType.Roads)
                {
                    score++;
                }
                if (row < height - 1 && (map[column, row + 1] == TerrainType.Water || map[column, row + 1] == TerrainType.Mountains))
                {
                    score--;
                }
                else if (row < height - 1 && map[column, row + 1] == TerrainType.Roads)
                {
                    score++;
                }

                // Each side counts once, either as water or mountains or as road. A score of 0,
                // including a wall with none of those around it, picks LeftRight. For example,
                // water left and right scores 2 and gives LeftRight, while mountains above and
                // below score -2 and give UpDownConnected.
                return score >= 0 ? @"DestroyedWalls.LeftRight" : @"DestroyedWalls.UpDownConnected";
            }

            return @"DestroyedWalls." + DestroyedWallSprites[sprite];
        }

        // Determines whether a wall adjacent to a road should be
        // treated like a road. In other words, we only want to show straight roads
        // going over eg a river one tile at a time.
        private static bool ShouldTreatAsRoad(int column, int row, int width, int height, Map map)
        {
            // Any neighbouring wall rules the tile out at once, so runs of two or more walls never
            // get road graphics.
            int neighbours = 0;
            if (column > 0 && IsPotentialRoad(map[column - 1, row]))
            {
                return false;
            }
            if (column < width - 1 && IsPotentialRoad(map[column + 1, row]))
            {
                return false;
            }
            if (row > 0 && IsPotentialRoad(map[column, row - 1]))
            {
                return false;
            }
            if (row < height - 1 && IsPotentialRoad(map[column, row + 1]))
            {
                return false;
            }
            bool isThereRoadLeft = false;
            bool isThereRoadRight = false;
            if (column > 0 && map[column - 1, row] == TerrainType.Roads)
            {
                isThereRoadLeft = true;
                neighbours++;
            }
            if (column < width - 1 && map[column + 1, row] == TerrainType.Roads)
            {
                isThereRoadRight = true;
                neighbours++;
            }
            // A road above, a road beside, and the road on the diagonal between them form a 2x2
            // road block. That means the road is wider than one tile, so the wall is not drawn as
            // road.
            if (row > 0 && map[column, row - 1] == TerrainType.Roads)
            {
                if ((isThereRoadLeft && map[column - 1, row - 1] == TerrainType.Roads)
                    || isThereRoadRight && map[column + 1, row - 1] == TerrainType.Roads)
                {
                    return false;
                }
                neighbours++;
            }

            if (row < height - 1 && map[column, row + 1] == TerrainType.Roads)
            {
                if ((isThereRoadLeft && map[column - 1, row + 1] == TerrainType.Roads)
               || (isThereRoadRight && map[column + 1, row + 1] == TerrainType.Roads))
                {
                    return false;
                }
                neighbours++;
            }
            // One or two road neighbours qualify. For example, roads left and right give 2 and
            // true, while three or four give false.
            return neighbours > 0 && neighbours < 3;
        }

        private static bool IsPotentialRoad(TerrainType type)
        {
            return type == TerrainType.Wall;
        }

        private static void CreatePlainsTile(SpriteSheet spriteSheet, int i, int j, MapTileData tileData)
        {
            tileData.Sprite = spriteSheet.GetSprite(@"Plains.Default");
            tileData.DetailSprite = spriteSheet.GetSprite(@"Plains.Detail" + CalculateDetailNumber(i, j));
        }

        private static void CreateWaterTile(SpriteSheet spriteSheet, int i, int j, MapTileData tileData)
        {
            tileData.Sprite = spriteSheet.GetSprite(@"Water.Default");
            tileData.DetailSprite = spriteSheet.GetSprite(@"Water.Detail" + CalculateDetailNumber(i, j));
        }

        private static void CreateDesertTile(SpriteSheet spriteSheet, int i, int j, MapTileData tileData)
        {
            tileData.Sprite = spriteSheet.GetSprite(@"Desert.Default");
            tileData.DetailSprite = spriteSheet.GetSprite(@"Desert.Detail" + CalculateDetailNumber(i, j));
        }

        /// <summary>
        /// Picks plains or desert cliff art from the neighbours. It then adds straight edges from
        /// the CliffSprites mask, and rounded pieces where two adjacent sides are water but the
        /// diagonal between them is not. Names join terrain and piece, e.g. Cliffs.PlainsTop.
        /// </summary>
        private static void AddCliffs(int column, int row, int width, int height, Map map, MapTileData tileData, TerrainType defaultType, SpriteSheet spriteSheet)
        {
            string terrain;
            if (ChooseBestTerrain(column, row, width, height, map, defaultType) == TerrainType.Plains)
            {
                terrain = @"Plains";
            }
            else
            {
                terrain = @"Desert";
            }

            // Step 1. Calculate any non-weird-corner sprites
            tileData.CliffSprites = new List<Sprite>();
            int sprite = 0;
            if (column < width - 1 && map[column + 1, row] != TerrainType.Water)
            {
                sprite += 1;
            }
            if (column > 0 && map[column - 1, row] != TerrainType.Water)
            {
                sprite += 4;
            }
            if (row > 0 && map[column, row - 1] != TerrainType.Water)
            {
                sprite += 2;
            }
            if (row < height - 1 && map[column, row + 1] != TerrainType.Water)
            {
                sprite += 8;
            }
            foreach (var item in CliffSprites[sprite])
            {
                tileData.CliffSprites.Add(spriteSheet.GetSprite(@"Cliffs." + terrain + item));
            }

            // Step 2. Do weird corner sprites
            if (row > 0 && column < width - 1 && map[column, row - 1] == TerrainType.Water && map[column + 1, row] == TerrainType.Water && map[column + 1, row - 1] != TerrainType.Water) // bottom left
            {
                tileData.CliffSprites.Add(spriteSheet.GetSprite(@"Cliffs." + terrain + @"BottomLeftRound"));
            }

            if (row > 0 && column > 0 && map[column, row - 1] == TerrainType.Water && map[column - 1, row] == TerrainType.Water && map[column - 1, row - 1] != TerrainType.Water) // bottom right
            {
                tileData.CliffSprites.Add(spriteSheet.GetSprite(@"Cliffs." + terrain + @"BottomRightRound"));
            }

            if (row < height - 1 && column < width - 1 && map[column, row + 1] == TerrainType.Water && map[column + 1, row] == TerrainType.Water && map[column + 1, row + 1] != TerrainType.Water) // top left
            {
                tileData.CliffSprites.Add(spriteSheet.GetSprite(@"Cliffs." + terrain + @"TopLeftRound"));
            }

            if (row < height - 1 && column > 0 && map[column, row + 1] == TerrainType.Water && map[column - 1, row] == TerrainType.Water && map[column - 1, row + 1] != TerrainType.Water) // top right
            {
                tileData.CliffSprites.Add(spriteSheet.GetSprite(@"Cliffs." + terrain + @"TopRightRound"));
            }
        }

        /// <summary>
        /// Used for tiles that are not plains, desert or water, so they sit on whichever ground
        /// their neighbours mostly show.
        /// </summary>
        private static void ChooseBestBackground(int column, int row, int width, int height, Map mapContent, MapTileData tileData, TerrainType defaultType, SpriteSheet spriteSheet)
        {
            if (ChooseBestTerrain(column, row, width, height, mapContent, defaultType) == TerrainType.Plains)
            {
                CreatePlainsTile(spriteSheet, column, row, tileData);
            }
            else
            {
                CreateDesertTile(spriteSheet, column, row, tileData);
            }
        }

        /// <summary>
        /// Counts plains and desert among the four neighbours, ignoring other types and off-map
        /// sides. For example, plains left, desert above and water right is a 1 to 1 tie. A tie
        /// returns plains only when defaultType is plains, and desert otherwise.
        /// </summary>
        private static TerrainType ChooseBestTerrain(int column, int row, int width, int height, Map map, TerrainType defaultType)
        {
            int numPlains = 0;
            int numDesert = 0;
            if (column > 0)
            {
                if (map[column - 1, row] == TerrainType.Plains)
                {
                    numPlains++;
                }
                else if (map[column - 1, row] == TerrainType.Desert)
                {
                    numDesert++;
                }
            }
            if (column < width - 1)
            {
                if (map[column + 1, row] == TerrainType.Plains)
                {
                    numPlains++;
                }
                else if (map[column + 1, row] == TerrainType.Desert)
                {
                    numDesert++;
                }
            }
            if (row > 0)
            {
                if (map[column, row - 1] == TerrainType.Plains)
                {
                    numPlains++;
                }
                else if (map[column, row - 1] == TerrainType.Desert)
                {
                    numDesert++;
                }
            }
            if (row < height - 1)
            {
                if (map[column, row + 1] == TerrainType.Plains)
                {
                    numPlains++;
                }
                else if (map[column, row + 1] == TerrainType.Desert)
                {
                    numDesert++;
                }
            }

            return numPlains > numDesert || (numPlains == numDesert && defaultType == TerrainType.Plains) ? TerrainType.Plains : TerrainType.Desert;
        }

        /// <summary>
        /// MapUI calls this for coordinates outside the map, negative ones included. x picks the
        /// group of four and y the slot within it. With ordinary remainders, x = 5, y = 6 gives 20
        /// mod 16 = 4 plus 6 mod 4 = 2, so index 6.
        /// </summary>
        public static int GetOffscreenIndex(int x, int y)
        {
            return Utilities.ModWithNegative(x * 4, 16) + Utilities.ModWithNegative(y, 4);
        }

        /// <summary>
        /// For non-negative inputs this gives 4 * (row mod 4) + column mod 4, a letter from a to p,
        /// so details repeat every four tiles in each direction. For example, column 5, row 2 gives
        /// 8 + 1 = 9, the letter j.
        /// </summary>
        private static string CalculateDetailNumber(int col, int row)
        {
            return new string((char)('a' + (row*4 % 16 + col % 4)), 1);
        }
    }
}
