/*
 * Shows one sprite in one of three modes, tiled across the control, drawn through a clip
 * rectangle, or drawn with rotation and scale, with an optional caption centred on top. The
 * control takes its size from the sprite's natural size at construction, and the caption uses the
 * shared font manager and the UI text colour.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelneLor.Misc;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Misc;
using Tanks2WP8.Core.Sprites;

namespace MelneLor.Controls
{
    public sealed class SpriteControl : Control, IScalable
    {
        readonly Sprite _sprite;
        /// <summary>
        /// Holds the caption after FontManager normalization, so the getter returns the normalized
        /// form.
        /// </summary>
        string _text;

        public SpriteControl(ControlBasedScreen screen, Control parent, Sprite sprite) : base(screen, parent)
        {
            _sprite = sprite;
            // Size follows the sprite's natural size; Scale and Angle do not change it.
            WidthInVixels = ResolutionProvider.PixelToVixel(_sprite.WidthInPixels);
            HeightInVixels = ResolutionProvider.PixelToVixel(_sprite.HeightInPixels);
            Color = Color.White;
            Scale = 1f;
        }

        public override string ToString()
        {
            return "SpriteControl: " + _sprite.Name;
        }

        public bool TileImage { get; set; }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = FontManager.NormalizeString(value);
            }
        }

        public FontSize TextSize { get; set; }

        /// <summary>
        /// When set, replaces the centred X with this offset from the control's left edge; Y stays
        /// centred.
        /// </summary>
        public float? TextHorizontalPositionInVixels { get; set; }

        /// <summary>
        /// Rectangle in sprite pixels, used both as the source region and as the offset of the
        /// drawn part within the control.
        /// </summary>
        public Rectangle? Clip { get; set; }

        public float Angle { get; set; }

        public float Scale { get; set; }

        protected override void Draw(GameTime gameTime)
        {
            SpriteBatch batch = GameScreen.ScreenManager.SpriteBatch;
            if (TileImage)
            {
                var width = (int)Math.Ceiling(ResolutionProvider.VixelToPixel(WidthInVixels));
                var height = (int)Math.Ceiling(ResolutionProvider.VixelToPixel(HeightInVixels));
                // Whole tiles start at the top-left and are not cut: width 100 with a 30 px sprite
                // places tiles at 0, 30, 60 and 90, and the last ends at 120.
                for (int x = 0; x < width; x += _sprite.WidthInPixels)
                {
                    for (int y = 0; y < height; y += _sprite.HeightInPixels)
                    {
                        _sprite.Draw(batch, gameTime, new Rectangle((int)AbsolutePositionInPixels.X + x, (int)AbsolutePositionInPixels.Y + y, _sprite.WidthInPixels, _sprite.HeightInPixels), Color * Opacity);
                    }
                }
            }
            else
            {
                if (Clip != null)
                {
                    // Angle and Scale are only applied in the plain, unclipped mode.
                    _sprite.Draw(batch, gameTime,
                                 new Rectangle((int)AbsolutePositionInPixels.X + Clip.Value.X, (int)AbsolutePositionInPixels.Y + Clip.Value.Y, Clip.Value.Width, Clip.Value.Height), Clip.Value,
                                 Color * Opacity);
                }
                else
                    _sprite.Draw(batch, gameTime, new Vector2((int)AbsolutePositionInPixels.X, (int)AbsolutePositionInPixels.Y), Angle, Color * Opacity, Scale);
            }

            if (!String.IsNullOrEmpty(Text))
            {
                var fontSprite = FontManager.Instance.GetFont(TextSize);
                var x = fontSprite.MeasureString(Text);

                var spriteXOffset = 2f;
                var textYOffset = 4f;
                // Centred in the control, then shifted 2 pixels right and down by 4 vixels
                // converted to pixels, and floored to whole pixels.
                var textPosition = new Vector2(spriteXOffset + AbsolutePositionInPixels.X + (ResolutionProvider.VixelToPixel(WidthInVixels) - x.X) / 2f,
                                                ResolutionProvider.VixelToPixel(textYOffset) + AbsolutePositionInPixels.Y + (ResolutionProvider.VixelToPixel(HeightInVixels) - x.Y) / 2f);
                textPosition = Utilities.Floor(textPosition);

                if (TextHorizontalPositionInVixels != null)
                    textPosition.X = ResolutionProvider.VixelToPixel(TextHorizontalPositionInVixels.Value) + AbsoluteBoundsInPixels.X;

                batch.DrawString(fontSprite, Text, textPosition, UIConstants.TextColor * Opacity);
            }

            base.Draw(gameTime);
        }
    }
}
