using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Tanks2WP8.Core.Sprites;

namespace MelneLor.Controls
{
    /// <summary>
    /// Horizontal bar of three sprites named with suffixes a, b, c: fixed left and right caps and a
    /// middle stretched to the control's width. The height is the left cap's.
    /// </summary>
    public class ThreeGrid : Control
    {
        readonly Sprite _left;
        readonly Sprite _middle;
        readonly Sprite _right;

        /// <param name="flag">False at every call site; nothing shows what true would change, so
        /// it changes nothing.</param>
        public ThreeGrid(ControlBasedScreen parentScreen, Control parentControl, SpriteSheet sheet, string spriteName, bool flag = false)
            : base(parentScreen, parentControl)
        {
            _left = sheet.GetSprite(spriteName + "a");
            _middle = sheet.GetSprite(spriteName + "b");
            _right = sheet.GetSprite(spriteName + "c");

            HeightInVixels = ResolutionProvider.PixelToVixel(_left.HeightInPixels);
            Color = Color.White;
        }

        public virtual string Text { get; set; }

        protected override void Draw(GameTime gameTime)
        {
            SpriteBatch batch = GameScreen.ScreenManager.SpriteBatch;
            Color color = Color * Opacity;

            var left = (int)AbsolutePositionInPixels.X;
            var top = (int)AbsolutePositionInPixels.Y;
            // The right cap's right edge meets the control's right edge.
            var right = (int)(AbsolutePositionInPixels.X + ResolutionProvider.VixelToPixel(WidthInVixels) - _right.WidthInPixels);
            _left.Draw(batch, gameTime, new Vector2(left, top), color);
            _right.Draw(batch, gameTime, new Vector2(right, top), color);

            // A control narrower than both caps draws only the caps.
            var middleWidth = right - left - _left.WidthInPixels;
            if (middleWidth > 0)
            {
                _middle.Draw(batch, gameTime, new Rectangle(left + _left.WidthInPixels, top, middleWidth, _middle.HeightInPixels), color);
            }

            DrawText(batch);
            base.Draw(gameTime);
        }

        /// <summary>
        /// A plain ThreeGrid has no text of its own; subclasses draw theirs over the bar.
        /// </summary>
        protected virtual void DrawText(SpriteBatch spriteBatch)
        {
        }
    }
}
