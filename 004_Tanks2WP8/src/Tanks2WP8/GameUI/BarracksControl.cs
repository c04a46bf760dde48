/*
 * Draws a barracks on the map, picking its terrain sprite by who has captured this position:
 * "Barracks.Default" if nobody has, "_blue" appended if the current player has, and "_red"
 * appended for the other player. The owner is found on every draw by scanning the
 * captured-position lists of players 0 and 1. The sprite is centred horizontally in the control's
 * bounds and aligned to their bottom edge.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelneLor.Controls;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;
using Tanks2WP8.Core.Sprites;
using Tanks2Engine.Utilities;

namespace Tanks2WP8.GameUI
{
    public class BarracksControl : Control
    {
        #region Fields

        readonly GameData _game;
        readonly int _currentPlayer;
        #endregion
        #region Constructors
        public BarracksControl(Control parentControl, GameData game, MapPosition position, int currentPlayer)
            : base(parentControl.Screen, parentControl)
        {
            _currentPlayer = currentPlayer;
            Position = position;
            _game = game;
            IsButton = true;
        }
        #endregion
        #region Properties
        public MapPosition Position
        {
            get;
            private set;
        }
        #endregion
        #region Drawing
        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            string spriteName = "Barracks.Default";

            int? owner = null;
            // The loop stops at the first player whose list contains this position. Player 0 is
            // checked first, and only players 0 and 1 are checked.
            for (int i = 0; owner == null && i < 2; i++)
            {
                foreach (MapPosition captured in _game.CapturedPositions[i])
                {
                    if (captured == Position)
                    {
                        owner = i;
                        break;
                    }
                }
            }

            if (owner != null)
            {
                if (owner == _currentPlayer && owner != null)
                {
                    spriteName += "_blue";
                }
                else
                {
                    spriteName += "_red";
                }
            }

            Rectangle drawBounds = AbsoluteBoundsInPixels;

            Sprite sprite = SpriteSheet.GetSheet("Terrain").GetSprite(spriteName);

            // Centres the sprite horizontally. For example, bounds 64 pixels wide and a sprite 48
            // wide give an x offset of 8.
            int x = (int)(drawBounds.X + (drawBounds.Width - sprite.WidthInPixels) / 2.0f);

            // Bottom-aligned, so a sprite taller than its cell extends upward.
            int y = drawBounds.Y + drawBounds.Height - sprite.HeightInPixels;

            sprite.Draw(Screen.ScreenManager.SpriteBatch, gameTime, new Vector2() { X = x, Y = y });
        }
        #endregion
    }
}
