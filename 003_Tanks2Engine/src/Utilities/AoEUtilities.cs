namespace Tanks2Engine.Utilities
{
    using Tanks2Engine.Maps;

    /// <summary>
    /// Lays an area pattern over the map. A pattern is a set of rows of equal, odd length whose
    /// middle cell sits on the target; every 'X' marks a covered tile. Tiles off the map are left
    /// out.
    /// </summary>
    public static class AoEUtilities
    {
        public static MapPositionSet ApplyAoE(string[] pattern, MapPosition target, int width, int height)
        {
            var positions = new MapPositionSet(width, height);
            ApplyAoE(pattern, target, width, height, positions);
            return positions;
        }

        public static void ApplyAoE(string[] pattern, MapPosition target, int width, int height, MapPositionSet positions)
        {
            int top = target.Y - pattern.Length / 2;
            for (int row = 0; row < pattern.Length; row++)
            {
                int left = target.X - pattern[row].Length / 2;
                for (int column = 0; column < pattern[row].Length; column++)
                {
                    int x = left + column;
                    int y = top + row;
                    if (pattern[row][column] == 'X' && x >= 0 && y >= 0 && x < width && y < height)
                    {
                        positions.Add(new MapPosition(x, y));
                    }
                }
            }
        }
    }
}
