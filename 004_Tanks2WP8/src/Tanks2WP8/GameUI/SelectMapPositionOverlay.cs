/*
 * Colours the map cells for a position pick. Cells hit by the area-of-effect pattern around the
 * current target are red, other selectable cells are green, and the rest are left uncoloured. The
 * base overlay calls ComputeAoE on its first Update and after each new target, and it writes into
 * the grid that the map reads.
 */
using System.Linq;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Utilities;

namespace Tanks2WP8.GameUI
{
    public class SelectMapPositionOverlay : SelectTargetOverlay
    {
        #region Member variables

        private readonly GameData _game;
        private readonly MapPositionSet _selectablePositions;
        private readonly string[] _aoePattern;
        #endregion
        public SelectMapPositionOverlay(MapControl map, GameData game, MapPositionSet selectablePositions, MapPosition? initialPosition, string[] aoePattern)
            : base(map, game, selectablePositions, selectablePositions, initialPosition)
        {
            _aoePattern = aoePattern;
            _selectablePositions = selectablePositions;
            _game = game;
        }

        protected override void ComputeAoE(OverlayColor[,] attackStates)
        {
            var aoePositions = _game.Map.GetPositionSet();
            if (AttackTarget != null && _aoePattern != null)
            {
                aoePositions = AoEUtilities.ApplyAoE(_aoePattern, AttackTarget.Value, _game.Map.Width, _game.Map.Height);
            }
            else
            {
                // With no target or no pattern the set is emptied, so no cell is red.
                aoePositions.Clear();
            }

            for (var x = 0; x < _game.Map.Width; x++)
                for (var y = 0; y < _game.Map.Height; y++)
                    if (aoePositions.Contains(new MapPosition(x, y)))
                    {
                        // Red wins over green where the area covers a selectable cell.
                        attackStates[x, y] = OverlayColor.Red;
                    }
                    else if (_selectablePositions.Contains(new MapPosition(x, y)))
                    {
                        attackStates[x, y] = OverlayColor.Green;
                    }
                    else
                    {
                        attackStates[x, y] = OverlayColor.None;
                    }
        }
    }


}
