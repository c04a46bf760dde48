/*
 * Colours the map for an enemy unit's reach. Each cell in the attack set is red, each cell in the
 * move set is green, and every other cell is cleared. The base overlay receives two position sets
 * freshly taken from the map, and this class keeps its own two sets, which it reads when the base
 * asks it to compute the area.
 */
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;

namespace Tanks2WP8.GameUI
{
	public class EnemyMovesOverlay : SelectTargetOverlay
	{
		private readonly MapPositionSet _possibleMoves;
		private readonly MapPositionSet _possibleAttacks;
		private readonly GameData _game;

		public EnemyMovesOverlay(MapControl map, GameData game, MapPositionSet possibleMoves, MapPositionSet possibleAttacks)
			: base(map, game, game.Map.GetPositionSet(), game.Map.GetPositionSet())
		{
			_game = game;
			_possibleAttacks = possibleAttacks;
			_possibleMoves = possibleMoves;
		}

		/// <summary>
		/// Visits every cell of the map, so the whole attackStates array is rewritten on each call.
		/// </summary>
		protected override void ComputeAoE(OverlayColor[,] attackStates)
		{
			for (int w = 0; w < _game.Map.Width; ++w)
				for (int h = 0; h < _game.Map.Height; ++h)
				{
					// The attack check comes first, so a cell found in both sets is shown red
					// rather than green.
					if (_possibleAttacks.Contains(new MapPosition(w, h)))
						attackStates[w, h] = OverlayColor.Red;
					else if (_possibleMoves.Contains(new MapPosition(w, h)))
						attackStates[w, h] = OverlayColor.Green;
					else
						attackStates[w, h] = OverlayColor.None;
				}
		}
	}
}
