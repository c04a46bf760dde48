/*
 * Grid coordinate as a value type, equal when X and Y match, hashed so it can key dictionaries and
 * sets.
 */
namespace Tanks2Engine.Maps
{
	public struct MapPosition
	{
		public MapPosition(int x, int y)
			: this()
		{
			this.X = x;
			this.Y = y;
		}

		public int X { get; set; }
		public int Y { get; set; }

		public static bool operator==(MapPosition a, MapPosition b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool  operator !=(MapPosition a, MapPosition b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is MapPosition && this == (MapPosition)obj;
		}

		public override int GetHashCode ()
		{
			// For example, (3, 7) hashes as 3 * 100 + 7 = 307.
			return (this.X * 100 + this.Y).GetHashCode ();
		}

	    public override string ToString()
	    {
            return this.X + ", " + this.Y;
        }
	}
}
