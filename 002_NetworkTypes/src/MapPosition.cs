namespace NetworkTypes
{
    /// <summary>
    /// A cell of the map as it travels; a null position means "no target".
    /// </summary>
    public class MapPosition
    {
        public MapPosition() { }

        public MapPosition(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }
    }
}
