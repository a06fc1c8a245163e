// Stands in for Prime31's Google billing (IAP, GoogleIAB): answers unpaid; only a test's own TestPurchase lets a purchase through. Records what it was asked.
using System;
using System.Collections.Generic;

namespace Prime31
{
    public class GooglePurchase
    {
        /// <summary>
        /// This enum has only Purchased, while Prime31's GooglePurchaseState also has Canceled and
        /// Refunded.
        /// </summary>
        public enum GooglePurchaseState { Purchased }

        public string developerPayload { get; set; }
        public string originalJson { get; set; }
        public string productId { get; set; }
        public GooglePurchaseState purchaseState { get; set; }
        public string signature { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// Empty in this stub, unlike Prime31's GoogleSkuInfo, which carries fields such as title,
    /// price, description and productId.
    /// </summary>
    public class GoogleSkuInfo { }

    public class IAPProduct
    {
        public string currencyCode { get; set; }
        public string price { get; set; }
        public string productId { get; set; }
        public string title { get; set; }
    }

    public class GoogleIABManager
    {
        static Action supported;
        static bool supportedPending;

        // The plugin reports this after init returns: to its subscribers, and once to one that comes after init.
        public static event Action billingSupportedEvent
        {
            add
            {
                supported += value;
                if (supportedPending)
                {
                    supportedPending = false;
                    value();
                }
            }
            remove { supported -= value; }
        }

        public static Action<string> billingNotSupportedEvent;
        public static Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static Action<string, string> purchaseCompleteAwaitingVerificationEvent;
        public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;

        internal static void BillingSupported()
        {
            supportedPending = true;
            if (supported != null) supported();
        }
    }

    public class GoogleIAB
    {
        public static void consumeProducts(string[] skus)
        {
            IAP.Calls.Add("consumeProducts " + string.Join(",", skus));
            foreach (string sku in skus)
            {
                var p = IAP.Owned.Find(o => o.productId == sku);
                if (p == null) continue;
                IAP.Owned.Remove(p);
                GoogleIABManager.consumePurchaseSucceededEvent?.Invoke(p);
            }
        }
    }

    public static class IAP
    {
        // Control: the store's catalogue (what requestProductData answers), and TestPurchase.
        public static readonly List<IAPProduct> Products = new List<IAPProduct>();
        public static readonly List<string> Calls = new List<string>();
        internal static readonly List<GooglePurchase> Owned = new List<GooglePurchase>();
        static readonly Dictionary<string, GooglePurchase> granted = new Dictionary<string, GooglePurchase>();

        // The next purchase of sku succeeds with this receipt (raised through purchaseCompleteAwaitingVerificationEvent) and is owned until consumed.
        public static void TestPurchase(string sku, string originalJson, string signature)
        {
            granted[sku] = new GooglePurchase
            {
                productId = sku, originalJson = originalJson, signature = signature,
                purchaseState = GooglePurchase.GooglePurchaseState.Purchased, type = "inapp", developerPayload = ""
            };
        }

        public static void init(string androidPublicKey)
        {
            Calls.Add("init");
            GoogleIABManager.BillingSupported();
        }

        public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
        {
            androidSkus = androidSkus ?? new string[0];
            Calls.Add("requestProductData " + string.Join(",", androidSkus));
            var found = Products.FindAll(p => Array.IndexOf(androidSkus, p.productId) >= 0);
            GoogleIABManager.queryInventorySucceededEvent?.Invoke(new List<GooglePurchase>(Owned), found.ConvertAll(p => new GoogleSkuInfo()));
            completionHandler(found);
        }

        public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
        {
            Purchase("purchaseConsumableProduct " + productId, productId, completionHandler);
        }

        public static void purchaseNonconsumableProduct(string productId, Action<bool, string> completionHandler)
        {
            Purchase("purchaseNonconsumableProduct " + productId, productId, completionHandler);
        }

        static void Purchase(string call, string productId, Action<bool, string> completionHandler)
        {
            Calls.Add(call);
            GooglePurchase p;
            if (!granted.TryGetValue(productId, out p))
            {
                completionHandler(false, "Purchase not completed");
                return;
            }
            granted.Remove(productId);
            Owned.Add(p);
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent?.Invoke(p.originalJson, p.signature);
            completionHandler(true, null);
        }
    }
}
