/*
 * Builds a menu button: a three-part background sized to fit its text, plus a coin icon and price
 * label when the price is non-zero. Every constructor passes through the four-argument one, which
 * stores the fields and builds the children with GenerateControl. Setting IsEnabled or Type
 * removes and rebuilds the children, while IsHighlighted is only passed on to the current
 * background. Update animates the colour of the Insane variant on every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Misc;
using Tanks2WP8.Core.Sprites;
using Tanks2Engine.Earnables;
using Tanks2WP8.GameUI;

namespace Tanks2WP8.Menus
{
	public class MenuButton : Control
	{
		/// <summary>
		/// Each value selects a background sprite name in GenerateControl.
		/// </summary>
		public enum ButtonType
		{
			Normal,
			Pressed,
			Insane,
		}

		#region Constructor

		/// <summary>
		/// A price of zero means no coin icon or price label is built.
		/// </summary>
		public MenuButton(ControlBasedScreen parentScreen, Control parentControl, String text)
			: this(parentScreen, parentControl, text, 0)
		{
		}

		public MenuButton(ControlBasedScreen parentScreen, Control parentControl, PurchasableInfo info)
			: this(parentScreen, parentControl, info.Name.ToUpper(), info.Cost)
		{  
		}

		public MenuButton(ControlBasedScreen parentScreen, Control parentControl, PurchasableInfo info, string text)
			: this(parentScreen, parentControl, text, info.Cost)
		{
		}

		public MenuButton(ControlBasedScreen parentScreen, Control parentControl, String text, int price)
			: base(parentScreen, parentControl)
		{
			_text = text;
			_price = price;
			_type = ButtonType.Normal;
			GenerateControl();
			// Set only after the first build, so the IsEnabled setter stores the value without
			// rebuilding until construction has finished.
			_initialized = true;
			IsButton = true;
		}

	    public override string ToString()
	    {
	        return "MenuButton: " + _text;
	    }

	    #endregion

		readonly String _text;
		readonly int _price;
		ButtonType _type;
		readonly bool _initialized;
		ThreeGrid _button;

		public override bool IsEnabled
		{
			get { return base.IsEnabled; }
			set
			{
				base.IsEnabled = value;
				if (_initialized)
					GenerateControl();
			}
		}

		public override bool IsHighlighted
		{
			get
			{
				return base.IsHighlighted;
			}
			set
			{
				base.IsHighlighted = value;
				// _button stays null until GenerateControl has run once.
				if (_button != null)
					_button.IsHighlighted = value;
			}
		}

		public ButtonType Type 
		{ 
			get { return _type; }
			set
			{
				_type = value;
				GenerateControl();
			}
		}

		void GenerateControl()
		{
			// Loops over a copy of the children, so removing them cannot disturb the enumeration.
			foreach (var childControl in Children.ToList())
				childControl.RemoveFromVisualTree();

			const float padding = 30;
			var textWidth = GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Medium), _text, ResolutionProvider).X;
			// Pads 30 vixels on each side; for example, text 100 vixels wide gives 160 before any
			// price.
			var width = padding + textWidth + padding;
		    float priceWidth = 0;
			if (_price != 0)
			{
				var spriteWidth = -10 + ResolutionProvider.PixelToVixel(SpriteSheet.GetSheet("Store").GetSprite("CoinIcon").WidthInPixels) + 2;
				var priceTextWidth = GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Small), _price.ToUIString(),
				                                                             ResolutionProvider).X;
				// For example, an icon 40 vixels wide and price text 20 wide give 32 + 20 + 26 =
				// 78.
				priceWidth = spriteWidth + priceTextWidth + padding - 4;
			}
			width += priceWidth;

			var sheet = SpriteSheet.GetSheet("Menus");
			var spriteDictionary = new Dictionary<ButtonType,String>
			{
				{ButtonType.Normal, "Button"},
				{ButtonType.Pressed, "ButtonPressed"},
				{ButtonType.Insane, "ButtonInsane"},
			};

            // Rebuilt on every call with the sprite for _type; a value missing from the dictionary
            // would throw KeyNotFoundException.
            _button = new ThreeGrid(Screen, this, sheet, spriteDictionary[_type], false) { WidthInVixels = width, IsButton = true};

			var textBlock = new TextBlock(Screen, _button, _text, FontSize.Medium, UIConstants.TextColor)
			{
				Opacity = IsEnabled ? 1 : 0.5f,
			};
			// The text sits 32 vixels in and is centred vertically, then moved 5 vixels down.
			textBlock.RelativePositionInVixels = new Vector2(32, 5 +  _button.HeightInVixels / 2 - textBlock.HeightInVixels / 2);
			// Disabled buttons draw at half opacity, and the same rule is applied to each child.
			_button.Opacity = IsEnabled ? 1 : 0.5f;
			if (_price != 0)
			{
				var priceIcon = new SpriteControl(Screen, this, SpriteSheet.GetSheet("Store").GetSprite("CoinIcon"));
				// The icon is placed 14 vixels after the end of the text and centred 2 vixels
				// above the middle.
				priceIcon.RelativePositionInVixels = new Vector2(textBlock.RelativePositionInVixels.X + textBlock.WidthInVixels + 14, -2 + (_button.HeightInVixels / 2 - priceIcon.HeightInVixels / 2));
				var priceBlock = new TextBlock(Screen, _button, _price.ToUIString(), FontSize.Small, UIConstants.TextColor);
				priceBlock.RelativePositionInVixels = new Vector2(priceIcon.RelativePositionInVixels.X + priceIcon.WidthInVixels + 2,
				                                                  textBlock.RelativePositionInVixels.Y +
				                                                  textBlock.HeightInVixels/2 -
				                                                  priceBlock.HeightInVixels/2);
				priceIcon.Opacity = priceBlock.Opacity = IsEnabled ? 1 : 0.5f;
			}

			// The control takes the background's size, so the price width only counts through the
			// width given to the background.
			WidthInVixels = _button.WidthInVixels;
			HeightInVixels = _button.HeightInVixels;
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

            // Saturation swings between 0.6 and 1.0 at 7 radians per second, a period of about 0.9
            // seconds.
            if (_type == ButtonType.Insane)
			    _button.Color = ColorHelper.SetSaturation(Color.Yellow, 0.8f + 0.2f * Math.Sin(7 * gameTime.TotalGameTime.TotalSeconds));
		}
	}
}
