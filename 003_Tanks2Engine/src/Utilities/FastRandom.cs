namespace Tanks2Engine.Utilities
{
    using System;

    /// <summary>
    /// A small xorshift generator with the surface of System.Random. The same seed gives the same
    /// numbers on every device, so a move replays alike on both sides.
    /// </summary>
    public class FastRandom
    {
        private static int _seedCounter = Environment.TickCount;

        private uint _x, _y, _z, _w;

        public FastRandom()
            : this(System.Threading.Interlocked.Increment(ref _seedCounter) * 397 ^ Environment.TickCount)
        {
        }

        public FastRandom(int seed)
        {
            // Spread the seed over all the bits, so that near seeds give different first draws.
            _x = (uint)seed * 2654435769u;
            _y = 842502087;
            _z = 3579807591;
            _w = 273326509;
        }

        private uint NextUInt()
        {
            uint t = _x ^ (_x << 11);
            _x = _y;
            _y = _z;
            _z = _w;
            return _w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
        }

        /// <summary>
        /// A non-negative int.
        /// </summary>
        public int NextInt()
        {
            return (int)(NextUInt() & 0x7FFFFFFF);
        }

        public int Next(int maxExclusive)
        {
            return (int)(NextDouble() * maxExclusive);
        }

        public int Next(int min, int maxExclusive)
        {
            return min + (int)(NextDouble() * (maxExclusive - min));
        }

        /// <summary>
        /// In [0, 1).
        /// </summary>
        public double NextDouble()
        {
            return NextUInt() * (1.0 / 4294967296.0);
        }

        public bool NextBool()
        {
            return (NextUInt() & 1) == 1;
        }

        public byte NextByte()
        {
            return (byte)(NextUInt() >> 24);
        }
    }
}
