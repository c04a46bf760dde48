// Stands in for Xamarin.InAppBilling (Google Play in-app billing) and its Utilities.Security. It answers
// unpaid: the store lists products and prices, nothing is owned, and a purchase request ends cancelled.
// Only a test's own call (CompletePurchaseForTest) completes a purchase. Security.Unify decodes nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.InAppBilling.Utilities
{
    public static class Security
    {
        /// <summary>
        /// Decodes nothing: the stand-in never checks the key.
        /// </summary>
        public static string Unify(string[] element, int[] segment)
        {
            return string.Empty;
        }
    }
}

namespace Xamarin.InAppBilling
{
    public enum InAppBillingErrorType
    {
    }

    public static class ItemType
    {
        public const string Product = "inapp";
    }

    public enum PurchaseState
    {
        Purchased = 0
    }

    public class Product
    {
        public string ProductId { get; set; }
        public string Price { get; set; }
    }

    public class Purchase
    {
        public string ProductId { get; set; }
        public PurchaseState PurchaseState { get; set; }
    }

    public class InAppBillingServiceConnection
    {
        private readonly Activity _activity;

        public InAppBillingServiceConnection(Activity activity, string publicKey)
        {
            _activity = activity;
        }

        public event Action OnConnected;
        public event Action<InAppBillingErrorType, string> OnInAppBillingError;

        public BillingHandler BillingHandler { get; private set; }

        public void Connect()
        {
            BillingHandler = new BillingHandler(_activity);
            BillingHandler.Connected = BillingHandler;
            if (OnConnected != null)
            {
                OnConnected();
            }
        }

        public void Disconnect()
        {
        }
    }

    public class BillingHandler
    {
        private const int PurchaseRequestCode = 1001;

        /// <summary>
        /// The store's listing: product id and price.
        /// </summary>
        private static readonly Dictionary<string, string> Prices = new Dictionary<string, string>
        {
            { "coins", "$0.99" },
            { "mboxa", "$1.99" },
            { "gobar", "$2.99" },
            { "chest", "$6.99" },
            { "treasure", "$89.99" }
        };

        private readonly Activity _activity;

        /// <summary>
        /// Paid and not yet consumed; empty until a test completes a purchase.
        /// </summary>
        private readonly List<Purchase> _owned = new List<Purchase>();

        internal BillingHandler(Activity activity)
        {
            _activity = activity;
        }

        /// <summary>
        /// The handler of the connection made last; a test completes a purchase through it.
        /// </summary>
        public static BillingHandler Connected { get; internal set; }

        public event Action<int, Bundle> OnGetProductsError;
        public event Action<Purchase> OnPurchaseFailedValidation;
        public event Action<Bundle> OnInvalidOwnedItemsBundleReturned;
        public event Action<int, string> OnProductPurchasedError;
        public event Action<int, string> OnPurchaseConsumedError;
        public event Action<string> InAppBillingProcesingError;
        public event Action<int, Purchase> OnProductPurchaseCompleted;

        public Task<IList<Product>> QueryInventoryAsync(IList<string> skuList, string itemType)
        {
            IList<Product> products = skuList.Where(Prices.ContainsKey)
                .Select(sku => new Product { ProductId = sku, Price = Prices[sku] })
                .ToList();
            return Task.FromResult(products);
        }

        public IList<Purchase> GetPurchases(string itemType)
        {
            lock (_owned)
            {
                return _owned.ToList();
            }
        }

        /// <summary>
        /// The purchase screen closes unpaid: the activity gets a cancelled result.
        /// </summary>
        public void BuyProduct(Product product)
        {
            _activity.DeliverActivityResult(PurchaseRequestCode, Result.Canceled, null);
        }

        /// <summary>
        /// A cancelled purchase is all that comes back here, and nothing listens for it.
        /// </summary>
        public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>
        /// True once for each owned purchase, which is then used up.
        /// </summary>
        public bool ConsumePurchase(Purchase purchase)
        {
            lock (_owned)
            {
                return _owned.Remove(purchase);
            }
        }

        /// <summary>
        /// Only a test calls this: the store answers a purchase of the product as paid.
        /// </summary>
        public void CompletePurchaseForTest(string productId)
        {
            var purchase = new Purchase { ProductId = productId, PurchaseState = PurchaseState.Purchased };
            lock (_owned)
            {
                _owned.Add(purchase);
            }

            if (OnProductPurchaseCompleted != null)
            {
                OnProductPurchaseCompleted(0, purchase);
            }
        }
    }
}
