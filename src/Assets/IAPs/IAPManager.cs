using System;
using UnityEngine;

public class IAPManager : BetterMonoBehaviour<IAPManager>
{
    public VelteVioInApp IAPinstance;
    public bool InitDone;

    public void buyProduct(string sku, Action<bool> callback) { throw new NotImplementedException(); }
    public void RestorePurchases(Action<string> callback) { throw new NotImplementedException(); }
}
