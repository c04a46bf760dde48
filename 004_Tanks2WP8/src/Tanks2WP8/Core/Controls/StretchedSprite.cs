/*
 * Stretches one sprite horizontally to the control's width at its natural height. Drawing starts
 * at x = 0 of the batch rather than the control's X, so only the vertical position follows the
 * control.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelneLor.Controls;
using Tanks2WP8.Core.Sprites;

namespace Tanks2WP8.Core.Controls
{
    public class StretchedSprite : Control
    {
        readonly Sprite _middle;
        public StretchedSprite(ControlBasedScreen parentScreen, SpriteSheet sheet, string spriteName)
            : this (parentScreen, null, sheet, spriteName)
        {
        }

        public StretchedSprite(ControlBasedScreen parentScreen, Control parentControl, SpriteSheet sheet, string spriteName)
            : base(parentScreen, parentControl)
        {
            _middle = sheet.GetSprite(spriteName);
            // Height comes from the sprite; the width must be set by the caller, and a width under
            // one pixel draws nothing.
            HeightInVixels = ResolutionProvider.PixelToVixel(_middle.HeightInPixels);
        }

        protected override void Draw(GameTime gameTime)
        {
            SpriteBatch batch = GameScreen.ScreenManager.SpriteBatch;

            var measuredWidth = (int)ResolutionProvider.VixelToPixel(WidthInVixels);
            if (measuredWidth > 0)
            {
                _middle.Draw(batch, gameTime,
                             new Rectangle(0, (int)AbsolutePositionInPixels.Y, measuredWidth, _middle.HeightInPixels),
                             Color.White * Opacity);
            }

            base.Draw(gameTime);
        }
    }
}
