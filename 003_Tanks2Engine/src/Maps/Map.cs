/*
 * Holds a grid of terrain types indexed by column then row, together with two start positions and
 * groups of alternative variations that overwrite chosen cells. A map is either built empty at a
 * given size or parsed from an XML document, whose MapData rows and VariationGroup elements
 * GetSerializedMap writes back out in the same layout. Loading applies the first variation of
 * every group through SetVariations, which also moves start positions and drops the cached list of
 * capturable cells. Clone copies the grid and start positions so a stored map can be altered per
 * copy, and the enumerators walk the grid within its bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Tanks2Engine.Utilities;

namespace Tanks2Engine.Maps
{
    // The raw structure of a map, including UI name, representation of terrain, and variations
    public class Map
    {
        // Basic information about the map
        public string UiName { get; set; }
        /// <summary>
        /// Lookup key for the map; a copy handed out by MapManager carries the full requested name,
        /// including any '*' suffix of variation digits.
        /// </summary>
        public string CanonicalName { get; set; }

        // The raw map
        private readonly TerrainType[,] _terrain;

        // Cached list of the positions that can be captured
        private List<MapPosition> _capturablePositions;

        // The variations for the map
        public List<MapVariationGroup> VariationGroups { get; set; }

        // The start positions
        public MapPosition[] StartPositions { get; private set; }

        // For internal use by the MapManager - construct an empty map with the specified dimensions
        public Map(string uiName, string canonicalName, int width, int height)
        {
            // Every cell starts at the enum's default value and both start positions are left
            // unset; the caller fills them through the indexers.
            UiName = uiName;
            CanonicalName = canonicalName;
            VariationGroups = new List<MapVariationGroup>();

            _terrain = new TerrainType[width, height];
            StartPositions = new MapPosition[2];
        }

        // For internal use by the MapManager - construct a map from a serialized version of the map
        public Map(string canonicalName, XDocument xmlDocument)
        {
            CanonicalName = canonicalName;
            // Only the first MapName and the first MapData element found anywhere in the document
            // are read.
            UiName = xmlDocument.Descendants("MapName").First().Value;

            var mapData = xmlDocument.Descendants("MapData").First().Value;
            StartPositions = new MapPosition[2];
            VariationGroups = new List<MapVariationGroup>();

            // width stays -1 until the first row with at least two cells, which fixes the column
            // count and allocates the grid.
            int width = -1;
            int currentRow = 0;
            // Rows are split on newlines and cells on tabs; a line with fewer than two cells, such
            // as a blank line around the data, is skipped both here and in the height count, so
            // currentRow ends equal to height.
            var mapRows = mapData.Split('\n');
            var height = mapRows.Count(r => r.Split('\t').Length >= 2);
            foreach (var mapRow in mapRows)
            {
                var mapColumns = mapRow.Split('\t');
                if (mapColumns.Length < 2) continue;
                if (width == -1)
                {
                    width = mapColumns.Length;
                    // Height is the number of rows with at least two cells that MapData holds.
                    _terrain = new TerrainType[width, height];
                }
                // Every kept row must have as many cells as the first one.
                Logger.Instance.Assert(width == mapColumns.Length, "All rows must have the same number of columns");
                var currentColumn = 0;
                foreach (var terrain in mapColumns)
                {
                    // Trim drops spaces and any carriage return around a cell. The first character
                    // is the terrain letter, and an optional second character '1' or '2' marks the
                    // cell as start position 1 or 2; for example the cell "r1" in column 3 of the
                    // first kept row gives Roads and sets StartPositions[0] to (3, 0).
                    var trimmedTerrain = terrain.Trim();
                    _terrain[currentColumn, currentRow] = ParseTerrainType(trimmedTerrain[0]);
                    if (trimmedTerrain.Length > 1 && trimmedTerrain[1] == '1')
                    {
                        StartPositions[0] = new MapPosition(currentColumn, currentRow);
                    }
                    if (trimmedTerrain.Length > 1 && trimmedTerrain[1] == '2')
                    {
                        StartPositions[1] = new MapPosition(currentColumn, currentRow);
                    }
                    currentColumn++;
                }
                currentRow++;
            }

            // Load the variation groups and default the variations to the first one of each
            var selection = new List<int>();
            foreach (var variationGroup in xmlDocument.Descendants("VariationGroup"))
            {
                var newVariationGroup = new MapVariationGroup();
                newVariationGroup.Variations = new List<MapVariation>();

                foreach (var variation in variationGroup.Descendants("Variation"))
                {
                    var newVariation = new MapVariation();
                    newVariation.Weight = int.Parse(variation.Attribute("Weight").Value);
                    newVariation.VariationPoints = new List<MapVariationPoint>();

                    foreach (var variationPoint in variation.Descendants("VariationPoint"))
                    {
                        var newVariationPoint = new MapVariationPoint();

                        // Position text has the form "x,y"; for example "4,7" gives X 4 and Y 7,
                        // the same form GetSerializedMap writes.
                        var position = variationPoint.Descendants("Position").First().Value.Split(',');
                        newVariationPoint.Position = new MapPosition {X = int.Parse(position[0]), Y = int.Parse(position[1])};
                        
                        newVariationPoint.Terrain = ParseTerrainType(variationPoint.Descendants("Terrain").First().Value[0]);

                        // A start flag counts only when the element text is exactly "1".
                        newVariationPoint.IsStartPoint1 = variationPoint.Descendants("IsStart1").First().Value == "1";
                        newVariationPoint.IsStartPoint2 = variationPoint.Descendants("IsStart2").First().Value == "1";

                        newVariation.VariationPoints.Add(newVariationPoint);
                    }

                    newVariationGroup.Variations.Add(newVariation);
                }

                VariationGroups.Add(newVariationGroup);
                selection.Add(0);
            }

            SetVariations(selection);
        }

        /// <summary>
        /// The terrain grid and the start position array are copied, so changing cells or applying
        /// variations on the clone leaves this map as it was, but the VariationGroups list and its
        /// variations are shared with the source.
        /// </summary>
        public Map Clone()
        {
            var clone = new Map(UiName, CanonicalName, Width, Height);
            // Array.Copy treats both two-dimensional arrays as flat, so Width*Height elements
            // cover every cell.
            Array.Copy(_terrain, clone._terrain, Width*Height);
            Array.Copy(StartPositions, clone.StartPositions, 2);
            clone.VariationGroups = VariationGroups;
            // A cached capturable list is copied rather than shared; a null cache stays null and
            // is rebuilt on demand.
            if (_capturablePositions != null)
            {
                clone._capturablePositions = new List<MapPosition>(_capturablePositions);
            }

            return clone;
        }

        /// <summary>
        /// Builds XML in the layout the XDocument constructor reads: the map name, each variation
        /// group with its weighted variations and points, then one tab-separated line per row with
        /// lowercase terrain letters (Wall as 'I') and a trailing '1' or '2' on start cells.
        /// MapData is written from the current grid, so terrain and start positions set by applied
        /// variations end up in it.
        /// </summary>
        public string GetSerializedMap()
        {
            var sb = new StringBuilder();

            sb.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8"" ?>");
            sb.AppendLine(@"<XnaContent>");
            sb.AppendLine(@"  <Asset Type=""MapPipeline.MapDef"">");
            sb.AppendLine(@"    <MapName>" + UiName + @"</MapName>");
            foreach (var variationGroup in VariationGroups)
            {
                sb.AppendLine(@"    <VariationGroup>");

                foreach (var variation in variationGroup.Variations)
                {
                    sb.AppendLine(@"        <Variation Weight=""" + variation.Weight + @""">");
                    foreach (var point in variation.VariationPoints)
                    {
                        sb.AppendLine(@"            <VariationPoint>");
                        sb.AppendLine(@"                <Position>" + point.Position.X + "," + point.Position.Y +
                                      @"</Position>");
                        sb.AppendLine(@"                <Terrain>" + ConvertTerrain(point.Terrain) + @"</Terrain>");
                        sb.AppendLine(@"                <IsStart1>" + (point.IsStartPoint1 ? "1" : "0") +
                                      @"</IsStart1>");
                        sb.AppendLine(@"                <IsStart2>" + (point.IsStartPoint2 ? "1" : "0") +
                                      @"</IsStart2>");
                        sb.AppendLine(@"            </VariationPoint>");
                    }
                    sb.AppendLine(@"        </Variation>");
                }

                sb.AppendLine(@"    </VariationGroup>");
            }
            sb.AppendLine(@"    <MapData>");
            // Rows are written by y and cells by x, matching how the parser fills _terrain[column,
            // row].
            for (var i = 0; i < Height; i++)
            {
                var row = "      ";
                for (var j = 0; j < Width; j++)
                {
                    if (j != 0)
                    {
                        row += '\t';
                    }
                    row += ConvertTerrain(this[j, i]);
                    if (StartPositions[0].X == j && StartPositions[0].Y == i)
                    {
                        row += '1';
                    }
                    if (StartPositions[1].X == j && StartPositions[1].Y == i)
                    {
                        row += '2';
                    }
                }
                sb.AppendLine(row);
            }
            sb.AppendLine(@"    </MapData>");
            sb.AppendLine(@"  </Asset>");
            sb.AppendLine(@"</XnaContent>");

            return sb.ToString();
        }

        public MapPositionSet GetPositionSet()
        {
            return new MapPositionSet(Width, Height);
        }

        /// <summary>
        /// Letters are matched without regard to case, so the lowercase output of ConvertTerrain
        /// reads back; an unknown letter is reported through Logger and treated as Plains.
        /// </summary>
        private static TerrainType ParseTerrainType(char c)
        {
            switch (Char.ToUpperInvariant(c))
            {
                case 'F': return TerrainType.Forest;
                case 'R': return TerrainType.Roads;
                case 'P': return TerrainType.Plains;
                case 'M': return TerrainType.Mountains;
                case 'W': return TerrainType.Water;
                case 'D': return TerrainType.Desert;
                case 'C': return TerrainType.City;
                case 'L': return TerrainType.Barracks;
                case 'I': return TerrainType.Wall;
                default:
                    Logger.Instance.Assert(false, "Unknown terrain type : " + c);
                    return TerrainType.Plains;
            }
        }
        /// <summary>
        /// Gives the letter ParseTerrainType accepts for each listed type; any other value is
        /// written as '.'.
        /// </summary>
        private static char ConvertTerrain(TerrainType t)
        {
            switch (t)
            {
                case TerrainType.Barracks: return 'l';
                case TerrainType.City: return 'c';
                case TerrainType.Desert: return 'd';
                case TerrainType.Forest: return 'f';
                case TerrainType.Mountains: return 'm';
                case TerrainType.Plains: return 'p';
                case TerrainType.Roads: return 'r';
                case TerrainType.Wall: return 'I';
                case TerrainType.Water: return 'w';
                default: return '.';
            }
        }

        /// <summary>
        /// x is the column (0 to Width-1) and y the row (0 to Height-1); setting a cell here does
        /// not clear the capturable-position cache.
        /// </summary>
        public TerrainType this[int x, int y]
        {
            get { return _terrain[x, y]; }
            set { _terrain[x, y] = value; }
        }
        public TerrainType this[MapPosition pos]
        {
            get { return _terrain[pos.X, pos.Y]; }
            set { _terrain[pos.X, pos.Y] = value; }
        }
        /// <summary>
        /// Width is the first array dimension and Height the second.
        /// </summary>
        public int Width
        {
            get { return _terrain.GetLength(0); }
        }
        public int Height
        {
            get { return _terrain.GetLength(1); }
        }

        /// <summary>
        /// Applies, in group order, the chosen variation of each group: every point overwrites its
        /// cell and may move a start position, so a later group wins where two touch the same cell.
        /// For example, with two groups the list [1, 0] applies the second variation of group 0 and
        /// the first of group 1. A point flagged as both starts moves only start 1. Cells changed
        /// by an earlier call stay changed unless the new selection overwrites them.
        /// </summary>
        public void SetVariations(List<int> variationSelection) 
        {
            Logger.Instance.Assert(variationSelection.Count == VariationGroups.Count, "Selection count doesn't match: " + CanonicalName + " " + variationSelection.Count);
            for (var i = 0; i < variationSelection.Count; i++)
            {
                Logger.Instance.Assert(variationSelection[i] < VariationGroups[i].Variations.Count, "Bad selection for variation: " + CanonicalName + " " + i + " / " + variationSelection[i]);
                foreach (var variationPoint in VariationGroups[i].Variations[variationSelection[i]].VariationPoints)
                {
                    _terrain[variationPoint.Position.X, variationPoint.Position.Y] = variationPoint.Terrain;
                    if (variationPoint.IsStartPoint1)
                    {
                        StartPositions[0] = variationPoint.Position;
                    }
                    else if (variationPoint.IsStartPoint2)
                    {
                        StartPositions[1] = variationPoint.Position;
                    }
                }
            }

            // Cities and barracks may have changed, so the capturable list is rebuilt on next
            // request.
            _capturablePositions = null;
        }

        /// <summary>
        /// Yields every cell column by column: (0,0), (0,1) up to (0,Height-1), then (1,0), and so
        /// on.
        /// </summary>
        public IEnumerable<MapPosition> Positions()
        {
            for (var i = 0; i < Width; i++)
            {
                for (var j = 0; j < Height; j++)
                {
                    yield return new MapPosition(i, j);
                }
            }
        }

        /// <summary>
        /// Scans the block of up to 3x3 cells around pos, clamped to the grid, and skips pos
        /// itself; without diagonals only cells sharing its row or column remain. For pos (0,0)
        /// this yields (0,1) then (1,0), and with diagonals also (1,1).
        /// </summary>
        public IEnumerable<MapPosition> GetNeighbors(MapPosition pos, bool includeDiagonals)
        {
            for (var i = Math.Max(0, pos.X - 1); i <= Math.Min(Width - 1, pos.X + 1); i++)
            {
                for (var j = Math.Max(0, pos.Y - 1); j <= Math.Min(Height - 1, pos.Y + 1); j++)
                {
                    if (i == pos.X && j == pos.Y) { continue; }
                    if (includeDiagonals || (i == pos.X || j == pos.Y))
                    {
                        yield return new MapPosition(i, j);
                    }
                }
            }
        }

        /// <summary>
        /// Cities and barracks are found in one pass over Positions and kept until SetVariations
        /// clears them; every caller receives the same list object.
        /// </summary>
        public IEnumerable<MapPosition> GetCapturablePositions()
        {
            if (_capturablePositions == null)
            {
                _capturablePositions = Positions().Where(p => this[p] == TerrainType.Barracks || this[p] == TerrainType.City).ToList();
            }
            return _capturablePositions;
        }
    }
}
