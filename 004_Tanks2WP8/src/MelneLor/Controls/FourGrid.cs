/*
 * Draws a horizontal bar from four sprites named by one prefix: a left cap, a right cap pinned to
 * the control's right edge, and a middle span split by MiddleRatio between two fill sprites.
 * Height comes from the left cap, while the width is left to the caller.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Tanks2WP8.Core.Sprites;

namespace MelneLor.Controls
{
    public class FourGrid : Control
    {
        public FourGrid(ControlBasedScreen parentScreen, SpriteSheet sheet, string spriteName)
            : this (parentScreen, null, sheet, spriteName)
        {
        }

        public FourGrid(ControlBasedScreen parentScreen, Control parentControl, SpriteSheet sheet, string spriteName)
            : base(parentScreen, parentControl)
        {
            _left = sheet.GetSprite(spriteName + "a");
            // The first portion of the middle uses the "c" sprite and the rest uses the "b"
            // sprite.
            _middle1 = sheet.GetSprite(spriteName + "c");
            _middle2 = sheet.GetSprite(spriteName + "b");
            _right = sheet.GetSprite(spriteName + "d");

            HeightInVixels = ResolutionProvider.PixelToVixel(_left.HeightInPixels);
        }

        readonly Sprite _left;
        readonly Sprite _middle1;
        readonly Sprite _middle2;
        readonly Sprite _right;

        /// <summary>
        /// Fraction of the middle span drawn with the first fill sprite; left at its default of 0,
        /// the whole span uses the second.
        /// </summary>
        public float MiddleRatio { get; set; }

        protected override void Draw(GameTime gameTime)
        {
            SpriteBatch batch = GameScreen.ScreenManager.SpriteBatch;

            var measuredLeft = (int)AbsolutePositionInPixels.X;
            // Positions are truncated to whole pixels, and the right cap's right edge meets the
            // control's right edge.
            var measuredRight = (int)(AbsolutePositionInPixels.X + ResolutionProvider.VixelToPixel(WidthInVixels) - _right.WidthInPixels);
            _left.Draw(batch, gameTime, new Vector2(measuredLeft, (int)AbsolutePositionInPixels.Y), Color.White * Opacity);
            _right.Draw(batch, gameTime, new Vector2(measuredRight, (int)AbsolutePositionInPixels.Y), Color.White * Opacity);

            // Example: left 100, width 300 px, caps 20 px wide gives right 380 and a span of 260;
            // MiddleRatio 0.25 draws 65 px from x 120 and the remaining 195 px from x 185.
            var measuredWidth = (int)(measuredRight - measuredLeft - _left.WidthInPixels);
            // When the caps meet or overlap, only the caps are drawn.
            if (measuredWidth > 0)
            {
                var measuredRect = new Rectangle((int)(measuredLeft + _left.WidthInPixels), (int)AbsolutePositionInPixels.Y, (int)(measuredWidth * MiddleRatio), _middle1.HeightInPixels);
                _middle1.Draw(batch, gameTime, measuredRect, Color.White * Opacity);

                var remainder = new Rectangle(measuredRect.Left + measuredRect.Width, measuredRect.Top, measuredWidth - measuredRect.Width, measuredRect.Height);
                // A ratio of 1 leaves no remainder, so the second fill sprite is skipped.
                if (remainder.Width > 0)
                {
                    _middle2.Draw(batch, gameTime, remainder, Color.White * Opacity);
                }
            }
            base.Draw(gameTime);
        }
    }
}
