using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

using MelneLor.Controls;
using MelneLor.Misc;

using Tanks2Engine.Earnables;
using Tanks2Engine.Utilities;

using Tanks2WP8.Constants;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI;
using Tanks2WP8.Platform;

using System.Collections.Generic;

namespace Tanks2WP8.Menus.Store
{
    /// <summary>
    /// A <see cref="MenuScreen"/> that allows a player to purchase in-game items.
    /// </summary>
    public class StoreScreen : MenuScreen
    {
        #region Private Fields

        /// <summary>
        /// The root control that the screen displays.
        /// </summary>
        private readonly Control _rootControl;

        /// <summary>
        /// The durable purchases that are available for purchase.
        /// </summary>
        private readonly List<Purchasable> _durables;

        #endregion



        #region Public Methods

        /// <summary>
        /// Constructs a new <see cref="StoreScreen"/> instance.
        /// </summary>
        /// <param name="background">
        /// The background screen that will display behind the popup screen.
        /// </param>
        public StoreScreen(MenuBackgroundScreen background)
            : base(background)
        {
            Logger.Instance.LogEvent("GoToStore");

            // The drag and flick gestures drive the scrolling item list. Tap is used for buttons.
            this.EnabledGestures = GestureType.FreeDrag | GestureType.DragComplete | GestureType.Tap | GestureType.Flick;
            SpriteSheet storeSheet = SpriteSheet.GetSheet("Store");
            SpriteSheet menuSheet = SpriteSheet.GetSheet("Menus");

            var container = new NineGrid(
                this,
                this.RootControl,
                storeSheet.GetSprite("StoreContainer"));
            // The nine-grid stretches taller than its sprite to fit the scroll area placed at Y
            // 198.
            container.HeightInVixels += 300.0f;
            container.RelativePositionInVixels = new Vector2((this.ResolutionProvider.SizeInVixels.X - container.WidthInVixels) / 2.0f, 250.0f);

            Control backButton = new SpriteControl(
                this,
                container,
                menuSheet.GetSprite("BackButton"))
            {
                RelativePositionInVixels = new Vector2(94.0f, 42.0f),
                IsButton = true
            };
            Control button = backButton;
            button.Clicked +=
                (s, e) =>
                {
                    this.HandleBack(false);
                };

            TextBlock storeLabel = new TextBlock(
                this,
                container,
                "STORE",
                FontSize.Large,
                UIConstants.TextColor)
            {
                RelativePositionInVixels = new Vector2(235.0f, 60.0f)
            };

            // This clipped, scrolling area is the parent of all store items, and
            // GenerateStoreItems clears it.
            this._rootControl = new Control(
                this,
                container)
            {
                WidthInVixels = 814.0f,
                HeightInVixels = 1076.0f,
                RelativePositionInVixels = new Vector2(110.0f, 198.0f),
                ClipChildren = true,
                IsVerticalScrollEnabled = true
            };

            // The scroll bar is linked to the root control and placed just to the right of it.
            Control scrollBar = new ScrollBar(
                container,
                this._rootControl)
            {
                RelativePositionInVixels = new Vector2(940.0f, 198.0f)
            };

            this._durables = new List<Purchasable>
                {
                    Purchasable.TurnOffAds,
                    Purchasable.CamoUnits,
                    Purchasable.EarnXpFaster,
                };
            // Packages already owned are filtered out before the first layout.
            this.RemovePurchasedItems(this._durables);

            this.GenerateStoreItems();
        }

        /// <summary>
        /// Regenerates all of the store items that are visible on the popup screen.
        /// </summary>
        private void GenerateStoreItems()
        {
            // remove any existing children
            List<Control> children = new List<Control>(this._rootControl.Children);
            // The children are copied first because removing from the visual tree changes the live
            // collection.
            foreach (Control child in children)
            {
                child.RemoveFromVisualTree();
            }

            float height = 4.0f;
            Color lightGreen = new Color(43, 162, 0);
            Color lightYellow = new Color(188, 161, 0);

            // create all of the durable package controls
            foreach (Purchasable purchasable in this._durables)
            {
                height = this.CreateStoreItemControl(purchasable, height, lightGreen);
            }

            // create all of the coin refill controls
            height = this.CreateStoreItemControl(Purchasable.GoldCoins, height, lightYellow);
            height = this.CreateStoreItemControl(Purchasable.MysteryBox, height, lightYellow);
            height = this.CreateStoreItemControl(Purchasable.GoldBar, height, lightYellow);
            height = this.CreateStoreItemControl(Purchasable.GoldChest, height, lightYellow);
            height = this.CreateStoreItemControl(Purchasable.GoldTreasure, height, lightYellow);
            // This removes the trailing 14-vixel gap added after the last item.
            height -= 14.0f;

            // finalize the scrollable size
            this._rootControl.ScrollableSizeInVixels = new Vector2(this._rootControl.WidthInVixels, height);
        }

        /// <summary>
        /// Removes purchasable items that the user already owns.
        /// </summary>
        /// <param name="purchasables">
        /// A list of possible items that the user can purchase.
        /// </param>
        /// <returns>
        /// True, if items were removed.  Otherwise, false.
        /// </returns>
        private bool RemovePurchasedItems(List<Purchasable> purchasables)
        {
            if (purchasables == null || purchasables.Count == 0)
            {
                return false;
            }

            int oldItemCount = purchasables.Count;
            // The loop steps back after RemoveAt so the element that shifts into slot i is still
            // checked.
            for (int i = 0; i < purchasables.Count; i++)
            {
                if (EarnableManager.Instance.HasDurable(PurchasableInfo.GetInfo(purchasables[i]).Durable))
                {
                    purchasables.RemoveAt(i);
                    --i;
                    continue;
                }
            }
            // The method returns true only when something was removed, so the caller rebuilds only
            // then.
            return oldItemCount != purchasables.Count;
        }

        /// <summary>
        /// Creates a store item control.
        /// </summary>
        /// <param name="purchasable">
        /// The purchasable item that the control will display.
        /// </param>
        /// <param name="height">
        /// The height within the root control that <see cref="StoreItemControl"/> will reside at.
        /// </param>
        /// <param name="color">
        /// The element color.
        /// </param>
        /// <returns>
        /// The next available height within the container control that can be used to add additional controls.
        /// </returns>
        private float CreateStoreItemControl(Purchasable purchasable, float height, Color color)
        {
            // A sale of 0.0 is always passed, so no discount badge is shown on this screen.
            StoreItemControl storeItemControl = new StoreItemControl(
                this,
                this._rootControl,
                purchasable,
                color,
                0.0)
            {
                RelativePositionInVixels = new Vector2(6.0f, height)
            };

            var info = PurchasableInfo.GetInfo(purchasable);
            if (info.Currency == PurchasableCurrency.Coins)
            {
                // Coin-priced items open a confirmation popup that fills the whole screen.
                storeItemControl.Clicked += (s, e) =>
                {
                    StoreItemPopup popup = new StoreItemPopup(this, purchasable)
                    {
                        WidthInVixels = this.ResolutionProvider.SizeInVixels.X,
                        HeightInVixels = this.ResolutionProvider.SizeInVixels.Y
                    };
                    popup.Buy += (sender, args) =>
                    {
                        // After a successful buy the item is dropped and the list is rebuilt right
                        // away, without waiting for Update.
                        this._durables.Remove(purchasable);
                        this.GenerateStoreItems();
                    };
                };
            }
            else
            {
                storeItemControl.Clicked += (s, e) =>
                {
                    IInAppPurchase inAppPurchase = PlatformDependencies.InAppPurchase;
                    // This has no null check, unlike the price lookup in StoreItemControl.
                    inAppPurchase.DoPurchase(purchasable);
                };
            }

            height += storeItemControl.HeightInVixels + 14.0f;
            return height;
        }

        /// <see cref="ControlScreen.BaseUpdate(GameTime)"/>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Ownership is checked every frame, so durables bought through the platform disappear
            // once recorded.
            if (this.RemovePurchasedItems(this._durables))
            {
                this.GenerateStoreItems();
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        #endregion
    }
}
