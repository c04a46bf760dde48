/*
 * Button drawn from the HUD sheet's three-part button sprites, using the highlighted variant when
 * requested, with its text centred on it. Its width follows its text, disabling dims it to half
 * opacity, and Enter clicks it only while it is enabled and highlighted.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MelneLor.Misc;
using MelneLor.Controls;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Misc;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Menus;

namespace Tanks2WP8.GameUI
{
    public class StyledButton : ThreeGrid
    {
        #region Member variables
        private readonly SpriteFont _font;
        private string _text;
        private Vector2 _textSize;
        #endregion

        public StyledButton(ControlBasedScreen screen, Control parentControl, string text, bool highlighted) :
            base (
            screen, 
            parentControl, 
            SpriteSheet.GetSheet("HUD"), 
            !highlighted ? "Button" : "ButtonHighlighted",
            false)
        {
            // The font must be set before Text, because the Text setter measures with it.
            _font = FontManager.Instance.GetFont(FontSize.Medium);
            Text = text;
            IsHighlighted = highlighted;
            IsButton = true;
        }

        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
                // Example: text measuring 80 vixels gives a 180-vixel button, which leaves about
                // 50 vixels of padding on each side.
                WidthInVixels = 100 + GameOptionHelpers.MeasureStringInVixels(_font, base.Text, ResolutionProvider).X;
            }
        }

        public override bool IsEnabled
        {
            get { return base.IsEnabled; }
            set 
            { 
                base.IsEnabled = value;
                Opacity = !IsEnabled ? 0.5f : 1.0f;
            }
        }

        public override void HandleKeyDown(Keys keys, GameTime gameTime)
        {
            // Other keys, and Enter on a dimmed or unhighlighted button, are ignored.
            if (keys == Keys.Enter && IsEnabled && IsHighlighted)
            {
                OnClick(this, new TimedEventArgs() { GameTime = gameTime });
            }
        }

        protected override void DrawText(SpriteBatch spriteBatch)
        {
            // Re-measures only when the text has changed since the last draw; this size is in
            // pixels.
            if (Text != _text)
            {
                _text = Text;
                _textSize = _font.MeasureString(_text); 
            }

            // Centres the text within the button's pixel area, then shifts it 5 vixels right and
            // down.
            var textX = new Vector2(ResolutionProvider.VixelToPixel(5f),
                ResolutionProvider.VixelToPixel(5f)) + Utilities.Floor(new Vector2(AbsolutePositionInPixels.X + (ResolutionProvider.VixelToPixel(WidthInVixels) - _textSize.X) / 2f,
                    AbsolutePositionInPixels.Y + (ResolutionProvider.VixelToPixel(HeightInVixels) - _textSize.Y) / 2f));

            spriteBatch.DrawString(_font, _text, textX, UIConstants.TextColor);
        }
    }
}
