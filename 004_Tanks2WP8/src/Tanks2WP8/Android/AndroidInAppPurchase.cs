/*
 * Connects the game's IInAppPurchase interface to Google Play billing through
 * Xamarin.InAppBilling. Connected must run first: it stores the service connection, sends billing
 * errors to the logger and starts a background load of the product listing, which GetPrice and
 * DoPurchase read to find a Product. Completed purchases go through HandlePurchase, which consumes
 * each one and only then credits coins and raises PurchaseComplete; these include new ones and
 * owned ones found during that load. Two switch methods map Purchasable values to store product
 * ids and back, and both must stay in step with the id list queried in GetInventory.
 */
using System;
using MelneLor;
using Xamarin.InAppBilling;
using Tanks2WP8.Droid;
using Tanks2WP8.Platform;
using Microsoft.Xna.Framework;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views.InputMethods;
using Android.Webkit;
using Tanks2WP8;
using Tanks2Engine.Earnables;
using Tanks2Engine;
using Tanks2WP8.Earnables;
using Tanks2Engine.Utilities;
using System.Threading.Tasks;
using System.Collections.Generic;
using Android.OS;
using System.Linq;
using Android.Util;

namespace Tanks2WP8.Android
{
    public class AndroidInAppPurchase : IInAppPurchase
    {
        public event EventHandler<PurchaseCompleteEventArgs> PurchaseComplete;
        /// <summary>
        /// Product listing from the store; null until GetInventory finishes a query, and it stays
        /// null if that query throws.
        /// </summary>
        IList<Product> _listingInformation;
        /// <summary>
        /// Set by Connected; DoPurchase only asserts that it is set, and HandlePurchase uses its
        /// BillingHandler without a check.
        /// </summary>
        InAppBillingServiceConnection _serviceConnection;

        public void OnStartedUp()
        {
        }

        /// <summary>
        /// Returns the store's price string, or null before the listing has loaded or when no
        /// listed product matches the item.
        /// </summary>
        public string GetPrice(Purchasable purchaseable)
        {
            var product = GetProduct(purchaseable);
            if (product != null)
            {
                return product.Price;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the item by its mapped product id; returns null while the listing is not loaded or
        /// when no listed product has that id.
        /// </summary>
        private Product GetProduct(Purchasable purchaseable)
        {
            if (_listingInformation != null)
            {
                var productId = GetProductId(purchaseable);
                return _listingInformation.FirstOrDefault(p => p.ProductId == productId);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Starts the store purchase flow and does nothing if the product is not in the listing.
        /// The outcome arrives later through OnProductPurchaseCompleted, not as a return value.
        /// </summary>
        public void DoPurchase(Purchasable purchasable)
        {
            Logger.Instance.Assert(_serviceConnection != null, "DoPurchase called with no _serviceConnection");

            var product = GetProduct(purchasable);

            if (product != null)
            {
                try
                {
                    _serviceConnection.BillingHandler.BuyProduct(product);
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogUnexpectedException("AndroidInAppPurchase.DoPurchase", ex);
                }
            }
        }

        public void Connected(InAppBillingServiceConnection serviceConnection)
        {
            _serviceConnection = serviceConnection;

            // Billing failures are only logged; none of these handlers retries or tells the
            // caller.
            serviceConnection.BillingHandler.OnGetProductsError += (responseCode, ownedItems) => Logger.Instance.LogUnexpected("Error getting products: " + responseCode);
            serviceConnection.BillingHandler.OnPurchaseFailedValidation += purchase => Logger.Instance.LogUnexpected("Purcase failed validation: " + purchase.ProductId);
            serviceConnection.BillingHandler.OnInvalidOwnedItemsBundleReturned += ownedItems => Logger.Instance.LogUnexpected("Invalid owned items bundle returned");
            serviceConnection.BillingHandler.OnProductPurchasedError += (responseCode, sku) => Logger.Instance.LogUnexpected("Error purchasing item " + sku + " response code " + responseCode);
            serviceConnection.BillingHandler.OnPurchaseConsumedError += (responseCode, token) => Logger.Instance.LogUnexpected("Error consuming previous purchase " + responseCode);
            serviceConnection.BillingHandler.InAppBillingProcesingError += message => Logger.Instance.LogUnexpected("In app billing processing error " + message);
            serviceConnection.BillingHandler.OnProductPurchaseCompleted += OnProductPurchaseCompleted;
           
            // Runs the inventory load on the thread pool so Connected returns at once; GetPrice
            // gives null until the load completes.
            Task.Run(async () =>
            {
                await GetInventory();
            });
        }

        private void OnProductPurchaseCompleted(int response, Purchase purchase)
        {
            HandlePurchase(purchase);
        }

        private void HandlePurchase(Purchase purchase)
        {
            // Only purchases in the Purchased state are processed; null purchases and other states
            // are ignored.
            if(purchase != null && purchase.PurchaseState == PurchaseState.Purchased)
            {
                try
                {
                    // The purchase is consumed before coins are credited, so coins are granted
                    // only for a purchase the store reports as consumed; a false result credits
                    // nothing.
                    var result = _serviceConnection.BillingHandler.ConsumePurchase(purchase);
                    if(result)
                    {
                        var purchasable = GetPurchaseable(purchase.ProductId);

                        int coins = PurchasableInfo.GetInfo(purchasable).CoinsEarned;
                        // For mystery boxes, the fixed CoinsEarned value is replaced by the amount
                        // from the store purchase handler.
                        if (purchasable == Purchasable.MysteryBox)
                        {
                            coins = Menus.Store.PurchaseHandler.GetMysteryBoxAmount();
                        }

                        // Each credit is recorded under a fresh Guid and labelled with the product
                        // id.
                        EarnableManager.Instance.RecordTransaction(Guid.NewGuid(), "Google Play purchase " + purchase.ProductId, 0, coins);

                        if(PurchaseComplete != null)
                        {
                            PurchaseComplete?.Invoke(this, new PurchaseCompleteEventArgs { Purchaseable = purchasable, CoinsGained = coins });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogUnexpectedException("AndroidInAppPurchase.HandlePurchase", ex);
                }
            }
        }

        /// <summary>
        /// Loads the listing for the five known product ids and then processes owned purchases, so
        /// any purchase left unconsumed earlier is consumed and credited here.
        /// </summary>
        private async Task GetInventory()
        {
            if (_serviceConnection != null && _serviceConnection.BillingHandler != null)
            {
                try
                {
                    _listingInformation = await _serviceConnection.BillingHandler.QueryInventoryAsync(new List<string> { "coins", "mboxa", "gobar", "chest", "treasure" }, ItemType.Product);
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogUnexpectedException("AndroidInAppPurchase.GetInventory", ex);
                }

                // This runs even when the listing query threw, because it sits outside that try
                // block.
                var purchases = _serviceConnection.BillingHandler.GetPurchases(ItemType.Product);
                foreach (var purchase in purchases)
                {
                    HandlePurchase(purchase);
                }
            }
        }

        /// <summary>
        /// Maps a Purchasable to its store id; these ids must match GetPurchaseable and the query
        /// list in GetInventory. Any other value gives null.
        /// </summary>
        private string GetProductId(Purchasable purchasable)
        {
            switch(purchasable)
            {
                case Purchasable.GoldCoins: return "coins";
                case Purchasable.MysteryBox: return "mboxa";
                case Purchasable.GoldBar: return "gobar";
                case Purchasable.GoldChest: return "chest";
                case Purchasable.GoldTreasure: return "treasure";
                default: return null;
            }
        }

        private Purchasable GetPurchaseable(string productId)
        {
            switch (productId)
            {
                case "coins" : return Purchasable.GoldCoins;
                case "mboxa" : return Purchasable.MysteryBox;
                case "gobar" : return Purchasable.GoldBar;
                case "chest" : return Purchasable.GoldChest;
                case "treasure" : return Purchasable.GoldTreasure;
            }

            // An unrecognised product id falls back to GoldCoins.
            return Purchasable.GoldCoins;
        }
    }
}
