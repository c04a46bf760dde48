/*
 * Shows a confirmation popover for a coin-priced item and performs the purchase when BUY is
 * tapped. Each element is placed below the bottom of the one before it: title, item name, a
 * splitter, and then an item box with the picture centered in it. The wrapped description sits to
 * the right of the box, and the BUY button goes under whichever of the two ends lower. A tap calls
 * PurchaseHandler.HandlePurchase; on success it raises Buy, logs the event and opens a receipt
 * popup. The popover closes whether or not the purchase succeeded.
 */
using MelneLor.Controls;
using MelneLor.Misc;

using Microsoft.Xna.Framework;

using Tanks2Engine.Earnables;
using Tanks2Engine.Utilities;

using Tanks2WP8.Constants;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI;
using Tanks2WP8.Menus.Store;

using System;


namespace Tanks2WP8.Menus
{
    public class StoreItemPopup : PopoverControl
    {
        #region Public Methods

        /// <summary>
        /// Raised only after a successful purchase. StoreScreen uses it to drop the item from its
        /// durables list and rebuild the store.
        /// </summary>
        public event EventHandler Buy;

        public StoreItemPopup(ControlBasedScreen screen, Purchasable purchasable)
            : base(screen, false)
        {
            Logger.Instance.LogEvent(InstrumentationConstants.ConfirmPurchaseActionPrefix + purchasable.ToString());

            PurchasableInfo info = PurchasableInfo.GetInfo(purchasable);
            PurchasableUiInfo uiInfo = PurchasableUiInfo.GetInfo(purchasable);
            SpriteSheet sheet = SpriteSheet.GetSheet("NewGame");

            TextBlock title = new TextBlock(screen, this, "CONFIRM PURCHASE", FontSize.Medium, UIConstants.TextColor)
            {
                RelativePositionInVixels = new Vector2(90.0f, 55.0f)
            };

            TextBlock subTitle = new TextBlock(
                screen,
                this,
                info.Name.ToUpper(),
                FontSize.Small,
                UIConstants.TextColor)
            {
                RelativePositionInVixels = new Vector2(90.0f, title.RelativePositionInVixels.Y + title.HeightInVixels + 5.0f)
            };

            SpriteControl container = new SpriteControl(
                screen,
                this,
                SpriteSheet.GetSheet("Popover").GetSprite("HSplitter"))
            {
                RelativePositionInVixels = new Vector2(90.0f, subTitle.RelativePositionInVixels.Y + subTitle.HeightInVixels + 16.0f)
            };

            // The local now points at the item box; the splitter created above stays on the
            // popover, and its bottom edge plus 26 sets the box's y.
            container = new SpriteControl(
                screen,
                this,
                sheet.GetSprite("ItemContainer"))
            {
                RelativePositionInVixels = new Vector2(90.0f, container.RelativePositionInVixels.Y + container.HeightInVixels + 26.0f)
            };

            SpriteControl image;
            if (uiInfo.Sprite != null)
            {
                image = new SpriteControl(screen, container, uiInfo.Sprite);
                // Centers the picture in the box. For example, a 200-vixel box with a 120-vixel
                // image puts the image at x = 40.
                image.RelativePositionInVixels = new Vector2(
                    container.WidthInVixels / 2.0f - image.WidthInVixels / 2.0f,
                    container.HeightInVixels / 2.0f - image.HeightInVixels / 2.0f);
            }

            // The wrap width is whatever remains up to x = 910, less 20, converted to pixels. A
            // box at x 90 that is 200 wide leaves 910 - 90 - 200 - 20 = 600 vixels.
            TextBlock description = new TextBlock(
                screen,
                this,
                GameOptionHelpers.WrapText(
                    info.Description,
                    FontSize.Small,
                    this.ResolutionProvider.VixelToPixel(910.0f - container.RelativePositionInVixels.X - container.WidthInVixels - 20.0f)),
                FontSize.Small,
                UIConstants.TextColor);
            // A description taller than the box is top-aligned 3 vixels below the box's top.
            // Otherwise it is centered vertically on the box, shifted down by 1.
            description.RelativePositionInVixels = new Vector2(
                container.RelativePositionInVixels.X + container.WidthInVixels + 21.0f,
                (description.HeightInVixels > container.HeightInVixels ? container.RelativePositionInVixels.Y + 3.0f : 1.0f + container.RelativePositionInVixels.Y + container.HeightInVixels / 2.0f - description.HeightInVixels / 2.0f));

            // The button sits 26 vixels below the lower of the description bottom and the box
            // bottom, so it never overlaps either.
            MenuButton button = new MenuButton(screen, this, info, "BUY")
            {
                RelativePositionInVixels = new Vector2(82.0f, Math.Max(description.RelativePositionInVixels.Y + description.HeightInVixels, container.RelativePositionInVixels.Y + container.HeightInVixels) + 26.0f)
            };

            button.Clicked += (sx, e) =>
            {
                // Buy is raised before the receipt is created, so subscribers see the purchase
                // before the thank-you popup appears.
                bool purchased = PurchaseHandler.HandlePurchase(this.Screen, purchasable);
                if (purchased)
                {
                    EventHandler buy = this.Buy;
                    if (buy != null)
                    {
                        buy(this, new EventArgs());
                    }
                    Logger.Instance.LogEvent(InstrumentationConstants.PurchaseCompleteActionPrefix + purchasable.ToString());
                    // The receipt receives the item's CoinsEarned value, which fills the
                    // placeholder in its confirmation text.
                    StoreReceiptPopup popup = new StoreReceiptPopup(screen, info.Purchasable, info.CoinsEarned);
                }
                this.Close();
            };

            // The popover's height stretches to 80 vixels below the button's bottom edge.
            this._container.HeightInVixels = button.RelativePositionInVixels.Y + button.HeightInVixels + 80.0f;
        }

        #endregion
    }
}
