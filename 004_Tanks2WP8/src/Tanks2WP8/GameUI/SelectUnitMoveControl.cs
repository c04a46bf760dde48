/*
 * Position picker for moving a unit. It reuses SelectMapPositionControl without an area pattern
 * and adds the unit's info panel to the top bar.
 */
using MelneLor.Controls;
using Microsoft.Xna.Framework;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;

namespace Tanks2WP8.GameUI
{
    /// <summary>
    /// Control to select a location on the map to move the selected tank.
    /// </summary>
    public class SelectUnitMoveControl : SelectMapPositionControl
    {
        #region Member variables
        private readonly UnitInfoControl _unitInfoControl;
        #endregion

        public SelectUnitMoveControl(string title, Unit unit, MapControl map, GameData game, MapPositionSet selectablePositions)
            : base (title, map, game, selectablePositions)
        {
            // The info panel sits at (120, 25) vixels inside the top container.
            _unitInfoControl = new UnitInfoControl(Screen, TopContainer, unit, false) { RelativePositionInVixels = new Vector2(120, 25) };

            ModeControl.Alignment = TextAlignment.Left;
            // Places the mode label so that its right edge sits 110 vixels from the top
            // container's right edge.
            ModeControl.RelativePositionInVixels = new Vector2(TopContainer.WidthInVixels - ModeControl.WidthInVixels - 110, ModeControl.RelativePositionInVixels.Y);
        }
    }
}
