// Stand-in for OpenIAB's billing API (OnePF.OpenIAB): billing is supported, the inventory lists the
// mapped products with a price and holds no purchase, and a purchase fails (unpaid). Only a test's
// own call may mark a product owned. Answers come at once through OpenIABEventManager's events.
using System;
using System.Collections.Generic;

namespace OnePF {
    public static class OpenIAB {
        const string Price = "$0.99";
        static readonly Dictionary<string, string> _mapped = new Dictionary<string, string>();
        static readonly HashSet<string> _owned = new HashSet<string>();

        public static void mapSku(string sku, string storeName, string storeSku) {
            _mapped[sku] = storeName + ":" + storeSku;
        }

        /// <summary>
        /// The options are ignored and no store is contacted, whereas OpenIAB's init uses them to
        /// pick and set up a store and reports the result later.
        /// </summary>
        public static void init(Options options) {
            Console.WriteLine("[OpenIAB] init");
            OpenIABEventManager.RaiseBillingSupported();
        }

        public static void queryInventory(string[] skus) {
            var inventory = new Inventory();
            var all = new List<string>(_mapped.Keys);
            foreach (string sku in skus) {
                if (!all.Contains(sku)) all.Add(sku);
            }
            foreach (string sku in all) {
                inventory.AddSkuDetails(new SkuDetails(sku, Price));
                if (_owned.Contains(sku)) inventory.AddPurchase(new Purchase(sku, ""));
            }
            Console.WriteLine("[OpenIAB] query inventory: " + inventory);
            OpenIABEventManager.RaiseQueryInventorySucceeded(inventory);
        }

        /// <summary>
        /// No store purchase screen opens, whereas OpenIAB hands the purchase to the store and
        /// answers when the user finishes or cancels; the payload comes back only in the purchase
        /// of an owned product.
        /// </summary>
        public static void purchaseProduct(string sku, string developerPayload = "") {
            if (_owned.Contains(sku)) {
                Console.WriteLine("[OpenIAB] purchase " + sku + " succeeded");
                OpenIABEventManager.RaisePurchaseSucceeded(new Purchase(sku, developerPayload));
                return;
            }
            Console.WriteLine("[OpenIAB] purchase " + sku + " failed: not paid");
            OpenIABEventManager.RaisePurchaseFailed(6, "purchase not available in this build");
        }

        // Test hook: the product counts as bought from now on.
        public static void MarkOwnedForTest(string sku) {
            _owned.Add(sku);
        }

        // Test hook: forgets owned products and sku mappings.
        public static void ResetForTest() {
            _owned.Clear();
            _mapped.Clear();
        }
    }

    public static class OpenIAB_Android {
        public const string STORE_GOOGLE = "com.google.play";
    }

    public enum OptionsVerifyMode {
        VERIFY_EVERYTHING
    }

    public enum SearchStrategy {
        INSTALLER_THEN_BEST_FIT
    }

    public class Options {
        public bool checkInventory = true;
        public string[] prefferedStoreNames = new string[0];
        public OptionsVerifyMode verifyMode = OptionsVerifyMode.VERIFY_EVERYTHING;
        public SearchStrategy storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
        public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
    }

    public class SkuDetails {
        internal string Sku { get; private set; }
        public string Price { get; private set; }

        internal SkuDetails(string sku, string price) {
            Sku = sku;
            Price = price;
        }

        public override string ToString() {
            return "SkuDetails: sku=" + Sku + "; price=" + Price;
        }
    }

    public class Purchase {
        public string Sku { get; private set; }
        public string DeveloperPayload { get; private set; }

        internal Purchase(string sku, string developerPayload) {
            Sku = sku;
            DeveloperPayload = developerPayload;
        }

        public override string ToString() {
            return "Purchase: sku=" + Sku + "; payload=" + DeveloperPayload;
        }
    }

    public class Inventory {
        readonly Dictionary<string, SkuDetails> _details = new Dictionary<string, SkuDetails>();
        readonly Dictionary<string, Purchase> _purchases = new Dictionary<string, Purchase>();

        internal void AddSkuDetails(SkuDetails details) {
            _details[details.Sku] = details;
        }

        internal void AddPurchase(Purchase purchase) {
            _purchases[purchase.Sku] = purchase;
        }

        public SkuDetails GetSkuDetails(string sku) {
            SkuDetails details;
            return _details.TryGetValue(sku, out details) ? details : null;
        }

        public bool HasPurchase(string sku) {
            return _purchases.ContainsKey(sku);
        }

        public override string ToString() {
            return "{details: [" + string.Join(", ", _details.Values) + "], purchases: [" + string.Join(", ", _purchases.Values) + "]}";
        }
    }
}
