/*
 * Shows a thank-you popover after a purchase, using the same layout as the confirmation popup:
 * title, item name, splitter, and an item box with a centered picture. The description beside the
 * box is the item's confirmation format string filled with the coin count, and there is no button.
 * The popover's height follows the description.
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


namespace Tanks2WP8.Menus
{
    public class StoreReceiptPopup : PopoverControl
    {
        /// <summary>
        /// The coins value is used only as the first format argument of the confirmation text.
        /// </summary>
        public StoreReceiptPopup(ControlBasedScreen screen, Purchasable purchasable, int coins)
            : base(screen, false)
        {
            // The refill-complete event is logged for every receipt, whatever kind of item was
            // bought.
            Logger.Instance.LogEvent(InstrumentationConstants.RefillCompleteActionPrefix + purchasable.ToString());
            
            PurchasableInfo info = PurchasableInfo.GetInfo(purchasable);
            PurchasableUiInfo uiInfo = PurchasableUiInfo.GetInfo(purchasable);
            SpriteSheet sheet = SpriteSheet.GetSheet("NewGame");

            TextBlock title = new TextBlock(screen, this, "THANK YOU", FontSize.Medium, UIConstants.TextColor)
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

            // The splitter stays on the popover; the item box is placed 26 vixels below the
            // splitter's bottom edge.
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
                image.RelativePositionInVixels = new Vector2(
                    container.WidthInVixels / 2.0f - image.WidthInVixels / 2.0f,
                    container.HeightInVixels / 2.0f - image.HeightInVixels / 2.0f);
            }

            // string.Format replaces "{0}" in PurchaseConfirmation with the coin count, so with
            // 200 coins "{0}" becomes "200". The text is then wrapped to the space up to x = 910,
            // less 20.
            TextBlock description = new TextBlock(
                screen,
                this,
                GameOptionHelpers.WrapText(
                    string.Format(info.PurchaseConfirmation, coins),
                    FontSize.Small,
                    this.ResolutionProvider.VixelToPixel(910.0f - container.RelativePositionInVixels.X - container.WidthInVixels - 20.0f)),
                FontSize.Small,
                UIConstants.TextColor);
            // The description is top-aligned 3 vixels below the box when it is taller than the
            // box; otherwise it is vertically centered on the box plus 1.
            description.RelativePositionInVixels = new Vector2(
                container.RelativePositionInVixels.X + container.WidthInVixels + 21.0f,
                (description.HeightInVixels > container.HeightInVixels ? container.RelativePositionInVixels.Y + 3.0f : 1.0f + container.RelativePositionInVixels.Y + container.HeightInVixels / 2.0f - description.HeightInVixels / 2.0f));

            // With no button, the popover ends 100 vixels below the bottom of the description.
            this._container.HeightInVixels = description.RelativePositionInVixels.Y + description.HeightInVixels + 100.0f;
        }
    }
}
