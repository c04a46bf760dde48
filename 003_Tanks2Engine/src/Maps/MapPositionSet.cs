/*
 * Tracks a set of distinct map positions on a grid of fixed width and height. While the set holds
 * only one position it keeps that position in _pos and allocates no grid. A second Add moves it
 * into a width×height bool grid, which Contains and Positions then read. Clear drops both forms.
 */
using System.Collections.Generic;

namespace Tanks2Engine.Maps
{
	public class MapPositionSet
	{
		private bool[,] _set;
		private MapPosition? _pos;
		private readonly int _width;
		private readonly int _height;

		public MapPositionSet(int width, int height)
		{
			_width = width;
			_height = height;
		}

		public int Count
		{
			get;
			private set;
		}

		public void Clear()
		{
			_set = null;
			_pos = null;
			Count = 0;
		}

		public void Add(MapPosition pos)
		{
			if (Count == 0)
			{
				Count = 1;
				_pos = pos;
				return;
			}

			if (_pos.HasValue)
			{
				_set = new bool[_width, _height];
				_set[_pos.Value.X, _pos.Value.Y] = true;
				_pos = null;
			}

			// Adding a position that is already present, including the first one, leaves Count
			// unchanged.
			if (!_set[pos.X, pos.Y])
			{
				_set[pos.X, pos.Y] = true;
				Count++;
			}
		}

		public void UnionWith(MapPositionSet otherSet)
		{
			foreach (var pos in otherSet.Positions())
				Add(pos);
		}

		public bool Contains(MapPosition pos)
		{
			if (Count == 0)
				return false;

			if (_pos.HasValue)
				return _pos.Value == pos;

			return _set[pos.X, pos.Y];
		}

		public IEnumerable<MapPosition> Positions()
		{
			if (Count > 0)
			{
				if (_pos.HasValue)
					yield return _pos.Value;
				else
				{
					for (var i = 0; i < _set.GetLength(0); i++)
					{
						for (var j = 0; j < _set.GetLength(1); j++)
						{
							if (_set[i, j])
								yield return new MapPosition(i, j);
						}
					}
				}
			}
		}
	}
}
