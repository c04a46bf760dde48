/*
 * Builds one buy slot: a background button holding the unit's outline sprite, plus a text area
 * with the unit name, price and an info icon. Affordability is fixed at construction. It sets the
 * unit art to half opacity, disables the background button and colours the price. Clicks on the
 * background raise UnitClicked and clicks on the text area raise InfoClicked, so the owner decides
 * what each click means.
 */
namespace Tanks2WP8.GameUI
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using MelneLor.Controls;
    using MelneLor.Misc;
    using Tanks2Engine.Units;
    using Tanks2WP8.Constants;
    using Tanks2WP8.Core.Sprites;

    public class BuyUnitControl : Control
    {
        private readonly bool _canAfford;
        private readonly SpriteControl _unitSprite;
        private readonly SpriteControl _backgroundSprite;
        private readonly TextBlock _name;
        private readonly TextBlock _price;
        private readonly SpriteFont _nameFont;
        private readonly SpriteFont _priceFont;

        public BuyUnitControl(Control parentControl, UnitType unitType, bool canAfford, Skin skin)
            : base(parentControl.Screen, parentControl)
        {
            _canAfford = canAfford;

            var sprite = new SpriteControl(
                parentControl.Screen,
                this,
                SpriteSheet.GetSheet("Popover").GetSprite("Buy_Button"));

            sprite.RelativePositionInVixels = new Vector2(7, 5);
            sprite.IsButton = true;
            sprite.IsEnabled = _canAfford;
            // Unaffordable slots are drawn at half opacity, and the same value is later copied to
            // the unit sprite and the name.
            sprite.Opacity = !this._canAfford ? .5f : 1f;
            _backgroundSprite = sprite;
           
            // Raised whenever the background reports a click; BuyControl subscribes only when the
            // unit is affordable.
            _backgroundSprite.Clicked += (s, e) => 
            {
                if (this.UnitClicked != null)
                {
                    this.UnitClicked(this, EventArgs.Empty);
                }
            };

            sprite = new SpriteControl(
                parentControl.Screen, 
                _backgroundSprite,
                UnitUI.GetUI(unitType, UnitUIMode.Outline, skin, true).Sprite);
            // Scales the outline art by 250/320, about 0.78.
            sprite.Scale = 250f / 320f;
            sprite.Opacity = !this._canAfford ? .5f : 1f;
            _unitSprite = sprite;

            // Centers the unit art in the background: each axis is half the background size minus
            // half the sprite size. A 300-wide background and a 250-wide sprite give x 25.
            _unitSprite.RelativePositionInVixels = new Vector2(_backgroundSprite.WidthInVixels, _backgroundSprite.HeightInVixels) / 2f - new Vector2(_unitSprite.WidthInVixels, _unitSprite.HeightInVixels) / 2f;
            
            // Text area that also serves as the info click target, placed to the right of the
            // background.
            var called = new Control(parentControl.Screen, this);
            called.RelativePositionInVixels = new Vector2(150, 18);

            var info = UnitInfo.GetUnitInfo(unitType);
            _name = new TextBlock(parentControl.Screen, called, info.Name.ToUpper(), FontSize.Medium, UIConstants.TextColor);

            _name.Opacity = _unitSprite.Opacity;

            // Keeps only what follows the first space, so a name such as "FLAK CANNON" shows as
            // "CANNON", and a name with two spaces keeps its last two words.
            if (_name.Text.Contains(" "))
            {
                _name.Text = _name.Text.Substring(_name.Text.IndexOf(" ") + 1);
            }

            _price = new TextBlock(parentControl.Screen, called, "$" + info.Cost, FontSize.Small, UIConstants.TextColor);
            _price.RelativePositionInVixels = new Vector2(-1, 66);
            // On the price, affordability is shown by colour rather than by opacity.
            _price.Color = !this._canAfford ? Color.PaleVioletRed : Color.LightGreen;

            sprite = new SpriteControl(
                parentControl.Screen,
                called,
                SpriteSheet.GetSheet("Popover").GetSprite("InfoIcon"));
            sprite.IsButton = true;
            // The info icon sits just past the end of the price text, shifted 4 vixels left and
            // up.
            sprite.RelativePositionInVixels = new Vector2(_price.WidthInVixels - 4, _price.RelativePositionInVixels.Y - 4);

            WidthInVixels = 375f;
            HeightInVixels = 150;

            // The text area fills what remains of the 375-wide slot after the background's offset
            // and width. With a background width of 250, that is 375 - 7 - 250 = 118.
            called.WidthInVixels = WidthInVixels - _backgroundSprite.RelativePositionInVixels.X - _backgroundSprite.WidthInVixels;
            called.HeightInVixels = HeightInVixels;

            called.Clicked += (s, e) =>
            {
                if (this.InfoClicked != null)
                {
                    this.InfoClicked(this, EventArgs.Empty);
                }
            };

            _nameFont = FontManager.Instance.GetFont(FontSize.Medium);
            _priceFont = FontManager.Instance.GetFont(FontSize.Small);
        }
        /// <summary>
        /// Exposes the background button so the owner can highlight it, as tutorial mode does.
        /// </summary>
        public SpriteControl Button
        {
            get
            {
                return this._backgroundSprite;
            }
        }

        //- event -------------------------------------
        public event EventHandler UnitClicked;
        public event EventHandler InfoClicked;
    }
}
