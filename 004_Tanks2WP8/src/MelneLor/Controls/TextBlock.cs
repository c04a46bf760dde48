using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelneLor.Misc;
using Tanks2WP8.Core.Misc;

namespace MelneLor.Controls
{
    /// <summary>
    /// A line (or lines) of text sized to its measured text. With Center alignment the X position
    /// is the centre of the text; rotation and scale turn about the text's centre.
    /// </summary>
    public class TextBlock : Control, IScalable
    {
        readonly SpriteFont _font;
        string _text;
        Vector2 _textSizeInPixels;

        public TextBlock(ControlBasedScreen screen, string text, FontSize size, Color color)
            : this(screen, null, text, size, color)
        {
        }

        public TextBlock(ControlBasedScreen screen, Control parent, string text, FontSize size, Color color)
            : base(screen, parent)
        {
            _font = FontManager.Instance.GetFont(size);
            Color = color;
            Scale = 1f;
            Text = text;
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = FontManager.NormalizeString(value);
                // Null (no text) measures and draws as empty but reads back as null.
                _textSizeInPixels = _font.MeasureString(_text ?? string.Empty);
                WidthInVixels = ResolutionProvider.PixelToVixel(_textSizeInPixels.X);
                HeightInVixels = ResolutionProvider.PixelToVixel(_textSizeInPixels.Y);
            }
        }

        public TextAlignment Alignment { get; set; }

        public float Angle { get; set; }

        public float Scale { get; set; }

        protected override void Draw(GameTime gameTime)
        {
            Vector2 topLeft = AbsolutePositionInPixels;
            if (Alignment == TextAlignment.Center)
            {
                topLeft.X -= _textSizeInPixels.X / 2;
            }

            Vector2 origin = _textSizeInPixels / 2;
            GameScreen.ScreenManager.SpriteBatch.DrawString(_font, _text ?? string.Empty, Utilities.Floor(topLeft) + origin,
                Color * Opacity, Angle, origin, Scale, SpriteEffects.None, 0);

            base.Draw(gameTime);
        }
    }
}
