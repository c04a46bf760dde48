/*
 * Framed box from the Popover sheet, red or blue, showing either centred body text or a scaled
 * sprite, with an optional small title just above the frame. The width is recomputed whenever
 * BodyText is set. The Total and Overhang properties report how far a wider or taller title
 * reaches past the frame, so callers can lay the block out around it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelneLor.Misc;
using MelneLor.Controls;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Misc;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Menus;

namespace Tanks2WP8.GameUI
{
    public class StyledTextBlock : ThreeGrid
    {
        #region Member variables
        private readonly float _spriteScale;
        private readonly Sprite _sprite;
        private readonly SpriteFont _font;
        private readonly SpriteFont _fontTitle;
        private string _bodyText;
        private string _title;
        private Vector2 _textSize;
        private Vector2 _titleSize;
        #endregion

        /// <summary>
        /// Text-only form: there is no sprite, so the width follows the measured text.
        /// </summary>
        public StyledTextBlock(ControlBasedScreen screen, Control parentControl, string text, string title, bool blue) 
            : this(screen, parentControl, null, 0, text, title, blue)
        {
        }

        /// <summary>
        /// Sprite-only form: the body text is empty and the width follows the scaled sprite.
        /// </summary>
        public StyledTextBlock(ControlBasedScreen screen, Control parentControl, Sprite sprite, float spriteScale, string title, bool blue)
            : this(screen, parentControl, sprite, spriteScale, string.Empty, title, blue)
        { }

        public StyledTextBlock(ControlBasedScreen screen, Control parentControl,
            Sprite sprite, float spriteScale, string text, string title, bool blue) 
            : base (
            screen, 
            parentControl, 
            SpriteSheet.GetSheet("Popover"),
            !blue ? "Settings_ContainerRed" : "Settings_ContainerBlue",
            false)
        {
            // Title, fonts, sprite and scale are assigned before BodyText because its setter calls
            // Initalize, which reads all of them.
            _title = FontManager.NormalizeString(title);
            _sprite = sprite;
            _font = FontManager.Instance.GetFont(FontSize.Medium);
            _fontTitle = FontManager.Instance.GetFont(FontSize.Small);
            _spriteScale = spriteScale;
            BodyText = text;
        }

        public string BodyText
        {
            get
            {
                return _bodyText;
            }
            set
            {
                _bodyText = FontManager.NormalizeString(value);
                Initalize();
            }
        }

        protected void Initalize()
        {
            // Both sizes are kept in vixels and reused by Draw for centring.
            _textSize = GameOptionHelpers.MeasureStringInVixels(_font, BodyText, ResolutionProvider);
            _titleSize = GameOptionHelpers.MeasureStringInVixels(_fontTitle, _title, ResolutionProvider);

            var myWidth = 28f;

            // Adds 28 vixels of padding to the content width; for example, text 120 vixels wide
            // gives a 148-vixel frame. With a sprite, the text width is ignored.
            WidthInVixels = (_sprite != null ? (_sprite.WidthInPixels * _spriteScale) : _textSize.X) + myWidth;
        }

        public float TotalWidthInVixels
        {
            get
            {
                var titleWidth = GameOptionHelpers
                    .MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Small), _title, ResolutionProvider).X;

                // Example: a 148 frame with a 180 title gives 180; a null, empty or narrower title
                // gives the frame width.
                return (string.IsNullOrEmpty(_title) || titleWidth <= WidthInVixels) ? WidthInVixels : titleWidth;
            }
        }

        public float TotalHeightInVixels
        {
            get
            {
                // Adds the title height because the title is drawn above the frame, not inside it.
                return string.IsNullOrEmpty(_title) ? HeightInVixels : _titleSize.Y + HeightInVixels;
            }
        }

        public float TitleWidthOverhang
        {
            get
            {
                if (TotalWidthInVixels <= WidthInVixels)
                {
                    return 0;
                }
                // Half the excess, since the title is centred: a total of 180 over a 148 frame
                // gives 16 on each side.
                return (TotalWidthInVixels - WidthInVixels) / 2.0f;
            }
        }

        public float TitleHeightOverhang
        {
            get
            {
                if (TotalHeightInVixels <= HeightInVixels)
                {
                    return 0;
                }
                // Equals the measured title height whenever a non-empty title has a positive
                // height.
                return (TotalHeightInVixels - HeightInVixels);
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            var spriteBatch = GameScreen.ScreenManager.SpriteBatch;

            // Centres the body text in the frame, then nudges it 3 vixels right and 5 vixels down.
            var textX = new Vector2(ResolutionProvider.VixelToPixel(3f),
                ResolutionProvider.VixelToPixel(5f)) + new Vector2(AbsolutePositionInPixels.X + ResolutionProvider.VixelToPixel(WidthInVixels - _textSize.X) / 2.0f,
                    AbsolutePositionInPixels.Y + ResolutionProvider.VixelToPixel(HeightInVixels - _textSize.Y) / 2.0f);

            // Colours are multiplied by Opacity, so fading the control also fades its contents.
            spriteBatch.DrawString(_font, BodyText, textX, UIConstants.TextColor * Opacity);

            if (_sprite != null)
            {
                // Centres the sprite in the frame, shifts it 2 vixels right, and draws it at its
                // pixel size times the scale.
                _sprite.Draw(
                    spriteBatch, 
                    gameTime, 
                    new Rectangle(
                        (int)ResolutionProvider.VixelToPixel(2f)
                        + (int)AbsolutePositionInPixels.X
                        + (int)((ResolutionProvider.VixelToPixel(WidthInVixels) - _sprite.WidthInPixels * _spriteScale) / 2.0f), 
                        (int)AbsolutePositionInPixels.Y
                        + (int)((ResolutionProvider.VixelToPixel(HeightInVixels) - _sprite.HeightInPixels * _spriteScale) / 2.0f),
                        (int)(_sprite.WidthInPixels * _spriteScale),
                        (int)(_sprite.HeightInPixels * _spriteScale)), 
                    Color * Opacity);
            }

            if (!string.IsNullOrEmpty(_title))
            {
                // Centres the title over the frame and shifts it 5 vixels right, with its bottom
                // edge on the frame's top.
                var titleX = new Vector2(ResolutionProvider.VixelToPixel(5f), 0) + 
                    new Vector2( 
                        AbsolutePositionInPixels.X + ResolutionProvider.VixelToPixel(WidthInVixels - _titleSize.X) / 2.0f,
                        AbsolutePositionInPixels.Y - ResolutionProvider.VixelToPixel(_titleSize.Y)); 
                
                spriteBatch.DrawString(_fontTitle, _title, titleX, UIConstants.TextColor * Opacity);
            }
        }
    }
}
