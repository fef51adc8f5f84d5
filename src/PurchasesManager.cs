/*
 * Wraps the OpenIAB billing library behind static state for one remove-ads product. Init rewires
 * every billing event handler, maps the SKU for the Google store and starts the library. The
 * billing-supported callback requests inventory and sets Initialized. The inventory callback
 * stores the inventory and disables ads if the SKU is already owned. BuyProduct stores a callback
 * that the purchase-success handler invokes. GetPrice returns null until both Initialized and the
 * inventory are present.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Security;


public class PurchasesManager : MonoBehaviour
{
    public delegate void PurchasesAction();
    /// <summary>
    /// Holds only the most recent BuyProduct callback; each new purchase overwrites it, and it is
    /// not cleared after it runs.
    /// </summary>
    static PurchasesAction purchases_action;
	
	public static string REMOVE_ADS_SKU = "no_ads"; 


    /// <summary>
    /// Returns null in two cases: before billing support is reported, and after support is reported
    /// but before the inventory query succeeds.
    /// </summary>
    public static string GetPrice(string sku)
    {
     
        if (Initialized)
        {
            // Initialized becomes true as soon as the inventory query is sent, so this null check
            // covers the gap before the inventory arrives.
            if (_inventory != null)
            {
                OnePF.SkuDetails detail = _inventory.GetSkuDetails(sku);
                Debug.Log(detail.ToString());
                return detail.Price;
            }
            return null;

        }
        else
            return null;
    }

    /// <summary>
    /// Stores the action before starting the purchase, so the asynchronous success event can find
    /// it.
    /// </summary>
    public static void BuyProduct(string sku, PurchasesAction action)
    {
        Debug.Log("Buy product:" + sku);
        purchases_action = action;
        OnePF.OpenIAB.purchaseProduct(sku);
    }

    public static void RestorePurchases()
    {
     
    }

    static OnePF.Inventory _inventory;

    static bool Restored;
    static bool Initialized;
    public static void Init()
    {
        // Each handler is removed before it is added; removing a delegate that was never attached
        // does nothing, so repeated Init calls still leave exactly one subscription per event.
        OpenIABEventManager.billingSupportedEvent -= OnBillingSupported;
        OpenIABEventManager.billingNotSupportedEvent -= OnBillingNotSupported;

        OpenIABEventManager.queryInventorySucceededEvent -= OnQueryInventorySucceeded;
        OpenIABEventManager.queryInventoryFailedEvent -= OnQueryInventoryFailed;

        OpenIABEventManager.purchaseSucceededEvent -= OnPurchaseSucceded;
        OpenIABEventManager.purchaseFailedEvent -= OnPurchaseFailed;

        OpenIABEventManager.consumePurchaseSucceededEvent -= OnConsumePurchaseSucceeded;
        OpenIABEventManager.consumePurchaseFailedEvent -= OnConsumePurchaseFailed;

        OpenIABEventManager.transactionRestoredEvent -= OnTransactionRestored;
        OpenIABEventManager.restoreSucceededEvent -= OnRestoreSucceeded;
        OpenIABEventManager.restoreFailedEvent -= OnRestoreFailed;

        OpenIABEventManager.billingSupportedEvent += OnBillingSupported;
        OpenIABEventManager.billingNotSupportedEvent += OnBillingNotSupported;

        OpenIABEventManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
        OpenIABEventManager.queryInventoryFailedEvent += OnQueryInventoryFailed;

        OpenIABEventManager.purchaseSucceededEvent += OnPurchaseSucceded;
        OpenIABEventManager.purchaseFailedEvent += OnPurchaseFailed;

        OpenIABEventManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceeded;
        OpenIABEventManager.consumePurchaseFailedEvent += OnConsumePurchaseFailed;

        OpenIABEventManager.transactionRestoredEvent += OnTransactionRestored;
        OpenIABEventManager.restoreSucceededEvent += OnRestoreSucceeded;
        OpenIABEventManager.restoreFailedEvent += OnRestoreFailed;

        // Maps the SKU to the same identifier on the Google store, so the game can use one SKU
        // name.
        OnePF.OpenIAB.mapSku(REMOVE_ADS_SKU, OnePF.OpenIAB_Android.STORE_GOOGLE, REMOVE_ADS_SKU);

        OnePF.Options options = new OnePF.Options();
        options.checkInventory = false;
        options.prefferedStoreNames = new string[] { OnePF.OpenIAB_Android.STORE_GOOGLE };
        options.verifyMode = OnePF.OptionsVerifyMode.VERIFY_EVERYTHING;
        options.storeSearchStrategy = OnePF.SearchStrategy.INSTALLER_THEN_BEST_FIT;
        options.storeKeys.Add(OnePF.OpenIAB_Android.STORE_GOOGLE, "YOUR_GOOGLE_PLAY_PUBLIC_KEY");

        // The outcome arrives through the billing-supported or billing-not-supported handlers
        // attached above.
        OnePF.OpenIAB.init(options);
    }


    bool VerifyDeveloperPayload(string developerPayload)
    {
        return true;
    }

   

    static void OnBillingSupported()
    {
        Debug.Log("Billing is supported");
        // Only the remove-ads SKU is queried, so the stored inventory holds details for that
        // product alone.
        OnePF.OpenIAB.queryInventory(new string[] { REMOVE_ADS_SKU });
        Initialized = true;
    }

    static void OnBillingNotSupported(string error)
    {
        Debug.Log("Billing not supported: " + error);
    }

    //Product List
    static void OnQueryInventorySucceeded(OnePF.Inventory inventory)
    {
        Debug.Log("Query inventory succeeded: " + inventory);
        // A null inventory leaves any earlier _inventory in place.
        if (inventory != null)
        {
            _inventory = inventory;

            // Runs on every successful query, so an earlier remove-ads purchase disables ads again
            // on each start.
            if (_inventory.HasPurchase(REMOVE_ADS_SKU))
            {
                AdsManager.Instance.IsDisabled = true;
            }

        }
    }
    static void OnQueryInventoryFailed(string error)
    {
        Debug.Log("Query inventory failed: " + error);
    }

    /// <summary>
    /// Invokes the stored action whatever SKU was bought; _inventory is not updated here.
    /// </summary>
    static void OnPurchaseSucceded(OnePF.Purchase purchase)
    {
        Debug.Log("Purchase succeded: " + purchase.Sku + "; Payload: " + purchase.DeveloperPayload);

        if (purchases_action != null)
            purchases_action();
    }

    /// <summary>
    /// The stored action is kept, so a later success for any purchase still triggers it.
    /// </summary>
    static void OnPurchaseFailed(int errorCode, string error)
    {
        Debug.Log("Purchase failed: " + error);
    }

    static void OnConsumePurchaseSucceeded(OnePF.Purchase purchase)
    {
        Debug.Log("Consume purchase succeded: " + purchase.ToString());
    }

    static void OnConsumePurchaseFailed(string error)
    {
        Debug.Log("Consume purchase failed: " + error);
    }

    //Restore Transactions
    public static void OnTransactionRestored(string sku)
    {
        Debug.Log("Transaction restored: " + sku);
    }

    static void OnRestoreSucceeded()
    {
        Debug.Log("Transactions restored successfully");
    }

    static void OnRestoreFailed(string error)
    {
        Debug.Log("Transaction restore failed: " + error);
    }
}
