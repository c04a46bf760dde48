/*
 * Wraps a SelectMapPositionOverlay in a title bar with Cancel and Submit buttons, and reports the
 * outcome through PositionSelected. The overlay tracks the tapped cell. Submitting, or
 * double-tapping the chosen cell, raises the event with that cell, while cancelling raises it with
 * a null position. Update keeps Submit disabled until a cell is chosen, and
 * RemoveSupplementaryControls detaches the overlay's colouring from the map.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using Tanks2WP8.Constants;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Core.Misc;

namespace Tanks2WP8.GameUI
{
    /// <summary>
    /// Control to select a position on the map.
    /// </summary>
    public class SelectMapPositionControl : SelectActionControlBase
    {

        #region Member variables
        private readonly SelectMapPositionOverlay _overlay;
        #endregion

        #region Event Handlers
        /// <summary>
        /// Raised with a null Position on cancel and with the chosen cell on submit or
        /// confirmation, so listeners must handle both.
        /// </summary>
        public event EventHandler<SelectMapPositionEventArgs> PositionSelected;
        #endregion

        /// <summary>
        /// Passes a null pattern, so no area of effect is painted red and only selectable cells
        /// turn green.
        /// </summary>
        public SelectMapPositionControl(string title, MapControl map, GameData game, MapPositionSet selectablePositions)
            : this (title, map, game, selectablePositions, null) { }

        public SelectMapPositionControl(string title, MapControl map, GameData game, MapPositionSet selectablePositions, string[] aoePattern) : base (map)
        {
            SetTitle(title);

            // No initial position is passed, so nothing is selected and Submit stays disabled
            // until the first valid tap.
            _overlay = new SelectMapPositionOverlay(map, game, selectablePositions, null, aoePattern);
            _overlay.TargetConfirmed += (s, e) => FireHandler(_overlay.AttackTarget);

            CancelButton.Clicked += (s, e) => HandleCancel();
            SubmitButton.Clicked += (s, e) => FireHandler(_overlay.AttackTarget);
        }

        public override void HandleCancel()
        {
            FireHandler(null);
        }

        /// <summary>
        /// The sprite to use to display the cell selection reticle
        /// </summary>
        public Sprite SelectionSprite 
        { 
            get
            {
                return _overlay.ReticleSprite;
            } 
            set
            {
                _overlay.ReticleSprite = value;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Re-checked every frame because the overlay changes its target on taps without going
            // through this control.
            SubmitButton.IsEnabled = (_overlay.AttackTarget != null);
        }

        protected override void RemoveSupplementaryControls()
        {
            base.RemoveSupplementaryControls();
            _overlay.HideOverlay();
            _overlay.RemoveFromVisualTree();
        }

        private void FireHandler(MapPosition? position)
        {
            if (PositionSelected != null)
            {
                PositionSelected(this, new SelectMapPositionEventArgs { Position = position });
            }
        }
    }

    public class SelectMapPositionEventArgs : EventArgs
    {
        public MapPosition? Position { get; set; }
    }
}
