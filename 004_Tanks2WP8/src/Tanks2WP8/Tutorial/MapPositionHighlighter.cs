/*
 * A map control that marks one cell for the tutorial and carries a tooltip. Without a sprite, it
 * is itself a highlighted 108-vixel square filled with a half-opacity blank texture. With a
 * sprite, it hosts a highlighted SpriteControl instead and draws no fill.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelneLor.Controls;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.GameUI;

namespace Tanks2WP8.Tutorial
{
    public class MapPositionHighlighter : Control
    {
        private readonly Sprite _sprite;

        public MapPositionHighlighter(MapControl parentControl, Sprite sprite, string tooltip)
            : base(parentControl.Screen, parentControl)
        {
            _sprite = sprite;

            if (_sprite == null)
            {
                WidthInVixels = 108f;
                HeightInVixels = 108f;
                IsHighlighted = true;
                Tooltip = tooltip;
            }
            else
            {
                var spriteControl = new SpriteControl(parentControl.Screen, this, sprite)
                {
                    IsHighlighted = true,
                    Tooltip = tooltip,
                };
                // A sprite taller than 108 vixels is shifted up by the excess, so the extra height
                // sits above the cell. For example, a sprite that converts to 150 vixels moves up
                // 42.
                if (_sprite.HeightInPixels > ResolutionProvider.VixelToPixel(108f))
                    spriteControl.RelativePositionInVixels -= new Vector2(0, ResolutionProvider.PixelToVixel(_sprite.HeightInPixels) - 108f);
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            if (_sprite == null)
            {
                var spriteBatch = GameScreen.ScreenManager.SpriteBatch;
                var blankTexture = GameScreen.ScreenManager.BlankTexture;

                // Multiplying the color by half the opacity fades the whole fill, alpha included.
                // The fill is drawn before base.Draw runs.
                spriteBatch.Draw(blankTexture, AbsoluteBoundsInPixels, Color*(Opacity*.5f));
            }

            base.Draw(gameTime);
        }
    }
}
