/*
 * Builds one clickable store tile for a purchasable item. The tile sprite sets the control's size.
 * On top of it the code places the item name, then a price that depends on the item's currency,
 * then an optional sale badge, and finally the item picture. The caller positions the tile and
 * attaches its click handler.
 */
using Microsoft.Xna.Framework;

using MelneLor.Controls;
using MelneLor.Misc;

using Tanks2Engine.Earnables;

using Tanks2WP8.Constants;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Menus.Store
{
    /// <summary>
    /// A UI element that allows a user to purchase one or more items.
    /// </summary>
    public class StoreItemControl : Control
    {
        #region Public Methods

        /// <summary>
        /// Constructs a new <see cref="StoreItemControl"/> instance.
        /// </summary>
        /// <param name="parentScreen">
        /// The control-based screen that owns the control.
        /// </param>
        /// <param name="parentControl">
        /// The parent control in the live visual tree.
        /// </param>
        /// <param name="purchasable">
        /// The type of the purchasable the control should display.
        /// </param>
        /// <param name="color">
        /// The element color.
        /// </param>
        /// <param name="sale">
        /// The monetary sale for the purchasable.
        /// </param>
        public StoreItemControl(
            ControlBasedScreen parentScreen,
            Control parentControl,
            Purchasable purchasable,
            Color color,
            double sale)
            : base(parentScreen, parentControl)
        {
            PurchasableInfo info = PurchasableInfo.GetInfo(purchasable);
            PurchasableUiInfo uiInfo = PurchasableUiInfo.GetInfo(purchasable);
            SpriteSheet storeSheet = SpriteSheet.GetSheet("Store");

            // The tinted tile sprite is the button surface, and its size becomes the size of the
            // whole control.
            SpriteControl container = new SpriteControl(parentScreen, this, storeSheet.GetSprite("StoreItemTile"))
            {
                Color = color,
                IsButton = true
            };
            this.WidthInVixels = container.WidthInVixels;
            this.HeightInVixels = container.HeightInVixels;

            // Each TextBlock is a separate child of this control; reusing the local variable later
            // does not remove earlier labels.
            TextBlock text = new TextBlock(
                parentScreen,
                this,
                info.Name.ToUpper(),
                FontSize.Medium,
                UIConstants.TextColor)
            {
                RelativePositionInVixels = new Vector2(190.0f, 35.0f)
            };

            switch (info.Currency)
            {
                case PurchasableCurrency.Coins:
                    {
                        // A coin-priced item shows a coin icon, with the cost placed 2 vixels to
                        // the right of the icon's right edge.
                        SpriteControl coinIcon = new SpriteControl(
                            parentScreen,
                            this,
                            storeSheet.GetSprite("CoinIcon"))
                        {
                            RelativePositionInVixels = new Vector2(184.0f, 96.0f)
                        };

                        text = new TextBlock(
                            parentScreen,
                            this,
                            GameOptionHelpers.ToUIString(info.Cost),
                            FontSize.Small,
                            UIConstants.TextColor)
                        {
                            RelativePositionInVixels = new Vector2(coinIcon.RelativePositionInVixels.X + coinIcon.WidthInVixels + 2.0f, 110.0f)
                        };
                    }
                    break;
                // A real-money item shows the platform's price string. It falls back to "?" when
                // there is no in-app purchase service or the price comes back null or empty.
                case PurchasableCurrency.Cents:
                    {
                        string price = null;
                        IInAppPurchase inAppPurchase = PlatformDependencies.InAppPurchase;
                        if (inAppPurchase != null)
                        {
                            price = inAppPurchase.GetPrice(purchasable);
                        }
                        if (string.IsNullOrEmpty(price))
                        {
                            price = "?";
                        }

                        text = new TextBlock(
                            parentScreen,
                            this,
                            price,
                            FontSize.Small,
                            UIConstants.TextColor)
                        {
                            RelativePositionInVixels = new Vector2(189.0f, 110.0f)
                        };
                    }
                    break;
            }

            // The sale is a fraction that is truncated to a whole percent: 0.25 gives "25% OFF",
            // and 0.333 gives "33% OFF".
            if (sale > 0.0)
            {
                int percent = (int)(sale * 100.0);
                string saleText = percent.ToString() + "% OFF";
                Vector2 textSize = GameOptionHelpers.MeasureStringInVixels(
                    FontManager.Instance.GetFont(FontSize.Small),
                    saleText,
                    this.ResolutionProvider);

                // The badge is right-aligned 25 vixels from the tile's right edge, with 10 vixels
                // of padding on each side of the text. For example, on a 700-vixel tile with
                // 80-vixel text, x is 700 - 25 - 10 - 80 - 10 = 575 and the width is 100. Its
                // height is the height of one small-font line plus 11.
                RectangleControl rect = new RectangleControl(this.Screen, container)
                {
                    Color = Color.DarkGreen,
                    RelativePositionInVixels = new Vector2(container.WidthInVixels - 25.0f - 10.0f - textSize.X - 10.0f, 100.0f),
                    WidthInVixels = 10.0f + textSize.X + 10.0f,
                    HeightInVixels = 10.0f + GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Small), "D", this.ResolutionProvider).Y + 1.0f
                };

                // The sale text is offset 14 vixels right and 10 down from the badge's position so
                // that it sits inside the padded rectangle.
                text = new TextBlock(
                    this.Screen,
                    this,
                    saleText,
                    FontSize.Small,
                    UIConstants.TextColor)
                {
                    RelativePositionInVixels = rect.RelativePositionInVixels + new Vector2(14.0f, 10.0f)
                };
            }

            // The picture is added only when the UI info supplies one. Reassigning the local does
            // not detach the tile sprite that was created first.
            if (uiInfo.Sprite != null)
            {
                container = new SpriteControl(parentScreen, this, uiInfo.Sprite)
                {
                    RelativePositionInVixels = new Vector2(33.0f, 30.0f)
                };
            }
        }

        #endregion
    }
}
