/*
 * Posts a purchase receipt and its signature to a validation server from a coroutine and reports a
 * yes/no result. It also reads the order id out of Android purchase JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public static class IAPHelper
{
    // The receipt-validation server: answers "true" for a purchase it verified with the store
    public static string ValidationURL = "https://iap-backend.example/ValidateReceipt.php";

    /// <summary>
    /// The caller runs this as a coroutine; the callback fires once after the request finishes.
    /// </summary>
    public static IEnumerator ValidateReceiptRemote(MonoBehaviour mono, string receiptData, string signature, Action<bool> callback, bool debug = false)
    {
        WWWForm form = new WWWForm();
        form.AddField("data", receiptData);
        form.AddField("signature", signature);
        WWW w = new WWW(ValidationURL, form);
        yield return w;
        // A network error, or any reply other than "true" after trimming, counts as invalid.
        bool valid = string.IsNullOrEmpty(w.error) && w.text.Trim() == "true";
        if (debug)
            Debug.Log("ValidateReceiptRemote " + valid + " " + w.error);
        callback(valid);
    }

    public static string GetTransactionIDAndroid(string purchaseData)
    {
        var purchase = Json.Deserialize(purchaseData) as Dictionary<string, object>;
        // Returns an empty string when the data is not a JSON object or has no "orderId".
        return purchase != null && purchase.ContainsKey("orderId") ? Convert.ToString(purchase["orderId"]) : string.Empty;
    }
}
