/*
 * Draws a HUD button in two layers: a background taken from the "HUD" sprite sheet, which switches
 * between a normal and a pressed image, and the sprite passed in, drawn on top of it. Both layers
 * take the foreground sprite's size. Setting Pressed fetches the matching background at once, so
 * the next Draw shows the new state.
 */
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using Tanks2WP8.Core.Sprites;
using Microsoft.Xna.Framework.Graphics;

namespace Tanks2WP8.GameUI
{
    public class ActionButton : Control
    {
        #region Fields
        Sprite _sprite;
        Sprite _backgroundSprite;
        bool _pressed;
        #endregion
        #region Constructors
        public ActionButton(ControlBasedScreen screen, Control parent, Sprite sprite)
            : base(screen, parent)
        {
            _sprite = sprite;
            // The control's size comes from the foreground sprite, converted from pixels to
            // vixels, so the clickable area matches the drawn image.
            WidthInVixels = ResolutionProvider.PixelToVixel(_sprite.WidthInPixels);
            HeightInVixels = ResolutionProvider.PixelToVixel(_sprite.HeightInPixels);
            SetBackgroundSprite();

            IsButton = true;

            Opacity = 1.0f;
            Color = Color.White;
        }
        #endregion
        #region Properties

        public bool Pressed
        {
            // The setter re-picks the background right away. Assigning _pressed directly would
            // leave the previous image in place.
            set { _pressed = value; SetBackgroundSprite(); }
            get { return _pressed; }
        }
        #endregion
        #region Helpers
        void SetBackgroundSprite()
        {
            _backgroundSprite = SpriteSheet.GetSheet("HUD").GetSprite(Pressed ? "Attack_PressedButton" : "Attack_Button");
        }
        #endregion
        #region Drawing
        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            SpriteBatch spriteBatch = GameScreen.ScreenManager.SpriteBatch;

            // The background is drawn first so the foreground covers it. Both layers use the
            // foreground sprite's rectangle and are tinted by Color multiplied by Opacity.
            _backgroundSprite.Draw(spriteBatch, gameTime, new Rectangle((int)AbsolutePositionInPixels.X, (int)AbsolutePositionInPixels.Y, _sprite.WidthInPixels, _sprite.HeightInPixels), Color * Opacity);
            _sprite.Draw(spriteBatch, gameTime, new Rectangle((int)AbsolutePositionInPixels.X, (int)AbsolutePositionInPixels.Y, _sprite.WidthInPixels, _sprite.HeightInPixels), Color * Opacity);
        }
        #endregion
    }
}
