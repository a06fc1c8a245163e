/*
 * Registers the VIP product, and the current offer when there is one, with the billing wrapper on
 * Start, then forwards purchases and restores to it; InitDone holds the setup result.
 */
using System;
using UnityEngine;

public class IAPManager : BetterMonoBehaviour<IAPManager>
{
    public VelteVioInApp IAPinstance;
    public bool InitDone;

    void Start()
    {
        // An empty offer or "free_sku" leaves only the VIP product in the list.
        string[] skus = string.IsNullOrEmpty(StorieNatale.offerSKU) || StorieNatale.offerSKU == "free_sku"
            ? new string[] { AppLoader.DefaultVIPsku }
            : new string[] { AppLoader.DefaultVIPsku, StorieNatale.offerSKU };
        IAPinstance = new VelteVioInApp();
        IAPinstance.Init(this, skus, skus, null, (success) => InitDone = success);
    }

    public void buyProduct(string sku, Action<bool> callback)
    {
        StartCoroutine(IAPinstance.buyProduct(sku, true, (valid, item, transactionId) => callback(valid)));
    }

    public void RestorePurchases(Action<string> callback)
    {
        IAPinstance.RestorePurchases(callback);
    }
}
