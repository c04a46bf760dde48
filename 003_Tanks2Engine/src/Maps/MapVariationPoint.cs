/*
 * Gives one map position a terrain type and flags for the two start points.
 */
namespace Tanks2Engine.Maps
{
    public class MapVariationPoint
    {
        public MapPosition Position { get; set; }

        public TerrainType Terrain { get; set; }

        public bool IsStartPoint1 { get; set; }

        public bool IsStartPoint2 { get; set; }
    }
}
