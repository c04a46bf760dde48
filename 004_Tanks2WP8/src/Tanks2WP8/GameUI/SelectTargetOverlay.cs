/*
 * Base for map overlays that let the player pick a target cell by tapping. It hooks the map's
 * overlay delegate to a per-cell colour grid that subclasses fill in ComputeAoE. It keeps the
 * chosen cell in AttackTarget, raises TargetConfirmed on a quick second tap of that cell, and
 * draws a pulsing reticle over it. HideOverlay unhooks the grid from the map.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Misc;
using Tanks2WP8.Core.Sprites;

namespace Tanks2WP8.GameUI
{
    public abstract class SelectTargetOverlay : Control
    {
        #region Member variables
        /// <summary>
        /// True only at construction, so the first Update fills the grid once; later recomputes
        /// happen directly on taps.
        /// </summary>
        private bool _isAoEDirty = true;
        #endregion

        #region Event handlers
        public event EventHandler TargetConfirmed;
        #endregion

        #region Attack-relavant collections
        private readonly MapPositionSet _possibleAttackPositions;
        private readonly MapControl _map;
        /// <summary>
        /// Game time of the last tap on a selectable cell, used to time the second tap of a
        /// double-tap.
        /// </summary>
        private TimeSpan? _lastTapTime = null;
        private readonly OverlayColor[,] _attackStates;
        private readonly MapPositionSet _attacksThatDoDamage;

        #endregion

        #region Abstract methods
        protected abstract void ComputeAoE(OverlayColor[,] attackState);
        #endregion

        protected SelectTargetOverlay(MapControl map, GameData game, MapPositionSet possibleAttackPositions, MapPositionSet attacksThatDoDamage, MapPosition? attackTarget = null)
            : base (map.Screen, map)
        {
            _attacksThatDoDamage = attacksThatDoDamage;
            _map = map;

            _possibleAttackPositions = possibleAttackPositions;
            AttackTarget = attackTarget;
            // Spans the whole scrollable map and is at least as wide as the visible map, so taps
            // anywhere on the map reach this control.
            WidthInVixels = Math.Max(map.ScrollableSizeInVixels.X, map.WidthInVixels);
            HeightInVixels = map.ScrollableSizeInVixels.Y;

            var sheet = SpriteSheet.GetSheet("HUD");
            ReticleSprite = sheet.GetSprite("Attack_Reticle");
            ReticleNoDamageSprite = sheet.GetSprite("Attack_ReticleBlocked");
            // Indexed [x, y] over map cells; the map reads it through the delegate below.
            _attackStates = new OverlayColor[game.Map.Width, game.Map.Height];


            _map.OverlayDelegate = (x, y) => _attackStates[x, y];
        }

        public void HideOverlay()
        {
            _map.OverlayDelegate = null;
        }


        public MapPosition? AttackTarget { get; private set; }

        public Sprite ReticleSprite { get; set; }
        public Sprite ReticleNoDamageSprite { get; set; }


        public override bool HandleTap(GameTime gameTime, Vector2 posInPixels, bool isDoubleTap)
        {
            MapPosition position;
            if (_map.TryConvertVixelToPosition(ResolutionProvider.PixelToVixel(posInPixels), out position))
            {
                if (_possibleAttackPositions.Contains(position))
                {
                    // A tap on a new cell only moves the selection; confirming needs a second tap
                    // on the same cell.
                    if (AttackTarget == null || AttackTarget.Value != position)
                    {
                        AttackTarget = position;
                        ComputeAoE(_attackStates);
                        OnAttackTargetChanged(); 
                    }
                    else if (_lastTapTime != null)
                    {
                        var timeBetween = gameTime.TotalGameTime.Subtract(_lastTapTime.Value).TotalMilliseconds;
                        // Example: if the limit were 300 ms, taps at 10.00 s and 10.20 s are 200
                        // ms apart and confirm the target; a slower second tap only refreshes the
                        // timestamp.
                        if (timeBetween < UIConstants.DoubleTapMilleseconds)
                        {
                            if (TargetConfirmed != null)
                            {
                                TargetConfirmed.Invoke(this, new EventArgs());    
                            }
                        }
                    }
                    // Recorded after the check so the next tap is measured from this one; taps on
                    // non-selectable cells leave it unchanged.
                    _lastTapTime = gameTime.TotalGameTime;
                }
                // Taps inside the map are consumed even when the cell is not selectable; only taps
                // outside the map return false.
                return true;
            }
            return false;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_isAoEDirty)
            {
                ComputeAoE(_attackStates);
                _isAoEDirty = false;
            }
        }



        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            var spriteBatch = GameScreen.ScreenManager.SpriteBatch;

            // Draw the attack reticle
            if (AttackTarget != null)
            {
                var rect = _map.GetCellRectangleInPixels(AttackTarget.Value.X, AttackTarget.Value.Y);
                var center = rect.Center;

                // Cells outside the damage set get the blocked reticle.
                var sprite = (_attacksThatDoDamage.Contains(AttackTarget.Value) ? ReticleSprite : ReticleNoDamageSprite);
                // Centred on the cell, with scale 1 + 0.04·sin(4t), which pulses between 0.96 and
                // 1.04 about every 1.57 seconds.
                sprite.Draw(spriteBatch, gameTime,
                    Utilities.Floor(new Vector2(center.X - ReticleSprite.WidthInPixels / 2.0f,
                        center.Y - ReticleSprite.HeightInPixels / 2.0f)), 0,
                    Color.White,
                    1 + 0.04f * (float)Math.Sin(4 * gameTime.TotalGameTime.TotalSeconds));
            }
        }

        protected virtual void OnAttackTargetChanged() { }
    }
}
