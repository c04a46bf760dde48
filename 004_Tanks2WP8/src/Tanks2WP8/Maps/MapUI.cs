/*
 * Holds render data for each map tile and answers reads outside the bounds from a 16-entry
 * OffscreenTiles pattern.
 */
namespace Tanks2WP8.Maps
{
    public class MapUI
    {
        private readonly MapTileData[,] _tiles;

        public MapUI(int width, int height)
        {
            _tiles = new MapTileData[width, height];
        }

        public MapTileData this[int x, int y]
        {
            get
            {
                // OffscreenTiles must be assigned before any out-of-range read. The setter has no
                // such fallback and writes straight to the array.
                if (x < 0 || x >= Width || y < 0 || y >= Height)
                {
                    return OffscreenTiles[MapRenderer.GetOffscreenIndex(x, y)];
                }
                return _tiles[x, y];
            }
            set { _tiles[x, y] = value; }
        }

        public MapTileData[] OffscreenTiles { get; set; }

        public int Width
        {
            get { return _tiles.GetLength(0); }
        }

        public int Height
        {
            get { return _tiles.GetLength(1); }
        }
    }
}
