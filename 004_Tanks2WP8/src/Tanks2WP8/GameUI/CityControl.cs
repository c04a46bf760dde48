/*
 * Draws a city tile whose sprite shows ownership, recomputed on every draw from the game's
 * captured positions. A city held by the current player uses the blue variant, one held by another
 * player uses red, and an uncaptured city uses the default. The sprite is centered horizontally
 * and aligned to the bottom of the control's bounds.
 */
namespace Tanks2WP8.GameUI
{
    using Microsoft.Xna.Framework;
    using MelneLor.Controls;
    using Tanks2Engine.Game;
    using Tanks2Engine.Maps;
    using Tanks2WP8.Core.Misc;
    using Tanks2WP8.Core.Sprites;

    public class CityControl : Control
    {
        private readonly GameData _game;
        private readonly MapPosition _position;
        private readonly int _currentPlayer;

        public CityControl(Control parentControl, GameData game, MapPosition position, int currentPlayer)
            : base(parentControl.Screen, parentControl)
        {
            _currentPlayer = currentPlayer;
            _position = position;
            _game = game;

            this.IsButton = true;
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            var spriteName = "City.Default";

            int? player = null;

            // Only players 0 and 1 are scanned, and the loop stops at the first owner found, so
            // player 0 wins if a position appears in both lists.
            for (int i = 0; player == null && i < 2; i++)
            {
                foreach (MapPosition capturedPosition in _game.CapturedPositions[i])
                {
                    if (capturedPosition == _position)
                    {
                        player = i;
                        break;
                    }
                }
            }

            if (player.HasValue)
            {
                if (player == _currentPlayer && player != null)
                {
                    spriteName += "_blue";
                }
                else
                {
                    spriteName += "_red";
                }
            }

            var absoultePositions = this.AbsoluteBoundsInPixels;
            var sprite = SpriteSheet.GetSheet("Terrain").GetSprite(spriteName);
            // With bounds X 100, width 80 and a 64-wide sprite, x is 100 + 8 = 108, and the cast
            // drops any fraction. y puts the sprite's bottom on the bottom of the bounds, so a
            // taller sprite rises above the control.
            var cityX = (int)(absoultePositions.X + (absoultePositions.Width - sprite.WidthInPixels) / 2f);
            var cityY = absoultePositions.Y + absoultePositions.Height - sprite.HeightInPixels;
            sprite.Draw(this.Screen.ScreenManager.SpriteBatch, gameTime, new Vector2 { X = cityX, Y = cityY });
        }
    }
}
