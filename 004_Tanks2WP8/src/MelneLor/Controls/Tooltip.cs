using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelneLor.Misc;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Misc;

namespace MelneLor.Controls
{
    /// <summary>
    /// A small text bubble centred above its owner (below it at the top of the screen). It is a child of the owner, so it goes when
    /// the owner is removed; Control.Tooltip replaces or removes it.
    /// </summary>
    public class Tooltip : Control
    {
        private const float PaddingInVixels = 12;
        readonly SpriteFont _font;

        public Tooltip(Control owner, string text)
            : base(owner.Screen, owner)
        {
            Text = text;
            _font = FontManager.Instance.GetFont(FontSize.Small);
            Vector2 textSize = ResolutionProvider.PixelToVixel(_font.MeasureString(text));
            WidthInVixels = textSize.X + 2 * PaddingInVixels;
            HeightInVixels = textSize.Y + 2 * PaddingInVixels;
            // One that would leave the top of the screen (on a top bar) goes below its owner.
            float above = -HeightInVixels - PaddingInVixels;
            RelativePositionInVixels = new Vector2((owner.WidthInVixels - WidthInVixels) / 2,
                ResolutionProvider.PixelToVixel(owner.AbsolutePositionInPixels.Y) + above < 0 ? owner.HeightInVixels + PaddingInVixels : above);
        }

        public string Text { get; private set; }

        protected override void Draw(GameTime gameTime)
        {
            SpriteBatch batch = GameScreen.ScreenManager.SpriteBatch;
            batch.Draw(GameScreen.ScreenManager.BlankTexture, AbsoluteBoundsInPixels, Color.Black * 0.7f);
            Vector2 textPosition = AbsolutePositionInPixels + ResolutionProvider.VixelToPixel(new Vector2(PaddingInVixels));
            batch.DrawString(_font, Text, Utilities.Floor(textPosition), UIConstants.TextColor);

            base.Draw(gameTime);
        }
    }
}
