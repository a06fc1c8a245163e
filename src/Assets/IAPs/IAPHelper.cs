using System;
using System.Collections;
using UnityEngine;

public static class IAPHelper
{
    public static IEnumerator ValidateReceiptRemote(MonoBehaviour mono, string receiptData, string signature, Action<bool> callback, bool debug = false) { throw new NotImplementedException(); }
    public static string GetTransactionIDAndroid(string purchaseData) { throw new NotImplementedException(); }
}
