using Microsoft.Xna.Framework;

using MelneLor.Controls;
using MelneLor.Misc;

using Tanks2Engine.Earnables;
using Tanks2Engine.Utilities;

using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Constants;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI;
using Tanks2WP8.Platform;



namespace Tanks2WP8.Menus
{
    /// <summary>
    /// A control that allows users to purchase more coins.
    /// </summary>
    public class StoreCoinRefillPopup : PopoverControl
    {
        #region Private Fields

        /// <summary>
        /// The root control that the popover will display.
        /// </summary>
        private readonly Control _rootControl;

        #endregion



        #region Public Methods

        /// <summary>
        /// Constructs a new <see cref="StoreCoinRefillPopup"/> instance.
        /// </summary>
        /// <param name="screen">
        /// The control screen that contains <see cref="StoreCoinRefillPopup"/>.
        /// </param>
        public StoreCoinRefillPopup(ControlBasedScreen screen) : base(screen)
        {
            // track the action
            Logger.Instance.LogEvent(InstrumentationConstants.CoinRefillAction);

            // load the store sprite sheet
            SpriteSheet storeSheet = SpriteSheet.GetSheet("Store");

            // create the title text
            TextBlock title = new TextBlock(
                screen,
                this,
                "ADD COINS",
                FontSize.Large,
                UIConstants.TextColor)
            {
                RelativePositionInVixels = new Vector2(90.0f, 55.0f)
            };

            // create the coin refill container
            Control coinLayout = new SpriteControl(
                screen,
                this,
                SpriteSheet.GetSheet("NewGame").GetSprite("FriendContainer"))
            {
                RelativePositionInVixels = new Vector2(90.0f, 184.0f)
            };

            // create the scrollable content container
            Control scrollLayout = new Control(
                screen,
                coinLayout)
            {
                RelativePositionInVixels = new Vector2(0.0f, 6.0f),
                WidthInVixels = coinLayout.WidthInVixels + 2.0f,
                HeightInVixels = coinLayout.HeightInVixels - 12.0f,
                ClipChildren = true,
                IsVerticalScrollEnabled = true
            };
            // Tiles are added to the scroll area, not to the popup, so they clip and scroll
            // together.
            this._rootControl = scrollLayout;

            // create all of the coin refill controls
            float height = 9.0f;
            Color lightYellow = new Color(188, 161, 0);

            // Each call returns the next free Y, so the order of these calls sets the order of the
            // tiles from top to bottom.
            height = this.CreateStoreItemControl(Purchasable.GoldCoins, height, lightYellow);
            height = this.CreateStoreItemControl(Purchasable.MysteryBox, height, lightYellow);
            height = this.CreateStoreItemControl(Purchasable.GoldBar, height, lightYellow);
            height = this.CreateStoreItemControl(Purchasable.GoldChest, height, lightYellow);
            height = this.CreateStoreItemControl(Purchasable.GoldTreasure, height, lightYellow);
            // This trims part of the spacing after the last tile so the scroll range ends close to
            // its bottom edge.
            height -= 4.0f;

            // finalize the scrollable size
            this._rootControl.ScrollableSizeInVixels = new Vector2(this._rootControl.WidthInVixels, height);
        }

        #endregion



        #region Private Methods

        /// <summary>
        /// Creates a store item control.
        /// </summary>
        /// <param name="purchasable">
        /// The purchasable item that the control will display.
        /// </param>
        /// <param name="height">
        /// The height within the root control that the control will reside at.
        /// </param>
        /// <param name="color">
        /// The element color.
        /// </param>
        /// <returns>
        /// The next available height within the container control that can be used to add additional controls.
        /// </returns>
        private float CreateStoreItemControl(Purchasable purchasable, float height, Color color)
        {
            const string CoinRefillTileSpriteName = "StoreItemTileSmall";

            PurchasableInfo info = PurchasableInfo.GetInfo(purchasable);
            PurchasableUiInfo uiInfo = PurchasableUiInfo.GetInfo(purchasable);
            SpriteSheet storeSheet = SpriteSheet.GetSheet("Store");

            Control tile = new SpriteControl(
                this.Screen,
                this._rootControl,
                storeSheet.GetSprite(CoinRefillTileSpriteName))
            {
                RelativePositionInVixels = new Vector2(15.0f, height),
                Color = color,
                IsButton = true
            };

            // A tap starts the platform purchase right away without a coin check, because refill
            // tiers are paid through the platform. Coins are not credited here.
            tile.Clicked += (s, e) =>
            {
                Logger.Instance.LogEvent(InstrumentationConstants.InitiateRefillActionPrefix + purchasable);
                // This has no null check, although the price lookup below allows InAppPurchase to
                // be null.
                PlatformDependencies.InAppPurchase.DoPurchase(purchasable);
            };

            string price = null;
            IInAppPurchase inAppPurchase = PlatformDependencies.InAppPurchase;

            if (inAppPurchase != null)
            {
                price = inAppPurchase.GetPrice(purchasable);
            }
            // A missing platform or an unknown price shows "?" instead of failing. An empty string
            // is not replaced here, unlike in StoreItemControl.
            if (price == null)
            {
                price = "?";
            }

            Control text = new TextBlock(
                this.Screen,
                tile,
                info.Name.ToUpper() + System.Environment.NewLine + price,
                FontSize.Small,
                UIConstants.TextColor);
            // The text is centred vertically on the tile, plus a 3-vixel nudge downward.
            text.RelativePositionInVixels = new Vector2(115.0f, 3.0f + tile.HeightInVixels / 2.0f - text.HeightInVixels / 2.0f);

            Control icon = new SpriteControl(
                this.Screen,
                tile,
                uiInfo.SmallSprite)
            {
                RelativePositionInVixels = new Vector2(23.0f, 23.0f)
            };

            // Spacing is tile height plus 14. For example, a 100-vixel tile starting at 9 gives
            // 123 for the next one.
            height += tile.HeightInVixels + 14.0f;
            return height;
        }

        #endregion
    }
}
