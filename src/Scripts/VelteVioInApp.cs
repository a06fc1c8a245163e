/*
 * Wraps the Prime31 IAP and Google IAB plugins; the class is not a MonoBehaviour, so it runs its
 * coroutines on the MonoBehaviour passed to Init. On a device, Init_ starts IAP and subscribes to
 * billing events. When billing is supported, LateInit fills productList, sets InitDone and reports
 * to initCallback. buyProduct waits for InitDone and buys the item. ValidatePurchase then waits
 * for the receipt that ExposePrime31PurchaseReceipt stores and checks it remotely before calling
 * back. Inventory results go through FixUnconsumedProducts, which checks owned products and
 * consumes the valid ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Prime31;

public class VelteVioInApp
{
	/// <summary>
	/// Asks the store to consume every sku, then polls once a second until the success handler has
	/// removed each one from the list (which it changes in place). Only then does it unsubscribe
	/// and report a restore.
	/// </summary>
	IEnumerator consumeProducts(List<string> skus, Action<bool,VelteVioItem,string> restoreCallback)
	{
		Action<GooglePurchase> onSuccess = delegate(GooglePurchase purch) {
			if(debug) 
				Debug.Log ("CONSUMED PRODUCT: " + purch);
			if(purch.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
			{
				// Goes backwards so RemoveAt does not shift entries not yet checked; the break
				// makes one event remove just one matching entry.
				for(int i = skus.Count-1;i >= 0; i--)
				{
					if(purch.productId == skus[i])
					{
						skus.RemoveAt(i);
						// Each consumed sku records an "n15" purchase with
						// AppLoader.DefaultVIPdays; the spinner stays open until that call's
						// callback closes it and hides the banners in both orientations.
						UIManager.OpenSpinner(UIManager.SFIDE_SPINNER_ID);
						Daltebex.Dynamo.IAPDBManager.AddPurchase ("n15", AppLoader.DefaultVIPdays,
							(s) => {
								if(debug)
									Debug.Log("addpurchase " + s);
								UIManager.CloseSpinner(UIManager.SFIDE_SPINNER_ID);
								UIManager.HideBanners(ScreenHelper.ScreenOrientation.Portrait);
								UIManager.HideBanners(ScreenHelper.ScreenOrientation.Landscape);
							});
						break;
					}
				}
			}
		};
		if(debug)
			Debug.Log("consumeProducts " + skus.Count);
		GoogleIABManager.consumePurchaseSucceededEvent += onSuccess;
		GoogleIAB.consumeProducts(skus.ToArray());
		while(skus.Count>0)
		{
			yield return new WaitForSeconds(1);
		}
		GoogleIABManager.consumePurchaseSucceededEvent -= onSuccess;
		if(restoreCallback != null)
		{
			restoreCallback(true,null,"restore");
		}
	}
	const string due =
		"YOUR_GOOGLE_PLAY_LICENSE_KEY_PART2";
	const string uno =
		"YOUR_GOOGLE_PLAY_LICENSE_KEY_PART1";
	const string tre = 
		"YOUR_GOOGLE_PLAY_LICENSE_KEY_PART3";
	public static string _k
	{
		// Joins the constants in the order uno, due, tre, not in the order they are declared;
		// Init_ passes the result to IAP.init.
		get { return uno + due + tre; }
	}
	Action<bool> initCallback;
	Action<bool,VelteVioInApp.VelteVioItem,string> restoreCallback;

	public void Init(MonoBehaviour mono,string[] androidSkus, string [] iosSkus, Action<bool,VelteVioInApp.VelteVioItem,string> restoreCallback,Action<bool> initCallback = null, bool debug = false)
	{
		this.mono = mono;
		this.restoreCallback = restoreCallback;
		this.initCallback = initCallback; 
		// In the editor the store is skipped: the class is ready at once, productList stays empty,
		// and GetProductFromSku returns null.
		if (Application.isEditor)
		{
			InitDone = true;
			if(initCallback != null)
				initCallback(true);
		}
		else
			mono.StartCoroutine(Init_(androidSkus,iosSkus,debug));
	}
	/// <summary>
	/// After this step, readiness depends on billingSupportedEvent, which leads to LateInit; the
	/// final yield only makes this a coroutine.
	/// </summary>
	IEnumerator Init_(string[] androidSkus, string [] iosSkus, bool debug = false)
	{
		InitDone = false;
		this.debug = debug;
		this.androidSkus = androidSkus;
		this.iosSkus = iosSkus;
		IAP.init (_k);
		GoogleIABManager.billingSupportedEvent += BillingSupported;
		GoogleIABManager.billingNotSupportedEvent += BillingNotSupported;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += ExposePrime31PurchaseReceipt;
		GoogleIABManager.queryInventorySucceededEvent += FixUnconsumedProducts;
		yield return 0;
	}

	string[] androidSkus;
	string [] iosSkus;
	bool debug;
	bool InitDone;

	public List<VelteVioItem> productList = new List<VelteVioItem>();

	public class VelteVioItem
	{
		public float price;
		public string name = string.Empty;
		public string sku = string.Empty;
		public string priceString = string.Empty;
		public string currency = string.Empty;

		public override string ToString ()
		{
			return string.Format ("[VelteVioItem] sku: {0} name: {1} price: {2} currency: {3} priceString: {4}",sku,name,price,currency,priceString);
		}
	}

	MonoBehaviour mono;

	/// <summary>
	/// Keeps digits and punctuation and turns every punctuation mark, comma and period included,
	/// into '.': "€1,99" becomes "1.99". Returns -1 when the result does not parse, for example
	/// when it is empty or the input is null.
	/// </summary>
	float ParsePrice(string stringPrice)
	{
		Debug.Log("ParsePrice: " + stringPrice);
		string sPrice = string.Empty;
		float returnValue;
		try
		{
			for(int i = 0; i < stringPrice.Length; i++)
			{
				if(Char.IsDigit(stringPrice[i]) || stringPrice[i] == ',' || stringPrice[i] == '.' || Char.IsPunctuation(stringPrice[i]))
				{
					if(Char.IsPunctuation(stringPrice[i]))
					{
						sPrice += '.';
					}
					else
					{
						sPrice += stringPrice[i];
					}
				}
			}
			sPrice = sPrice.Replace(",", ".");
			returnValue = float.Parse(sPrice);
		}
		catch
		{
			returnValue = -1;
		}
		return returnValue;
	}

	public void LateInit()
	{
		// The lambda's productList parameter hides the field, so results are appended to
		// this.productList. InitDone is set and initCallback gets true even when the list is null.
		IAP.requestProductData(iosSkus,androidSkus, productList =>  {
			if(debug) Debug.Log("Product list received");
			if(productList != null)
			{
				Utils.logObject( productList );
				for(int i = 0; i < productList.Count;i++)
				{
					var item = new VelteVioItem();
					item.name = productList[i].title;
					item.sku = productList[i].productId;
					item.priceString = productList[i].price;
					item.currency = productList[i].currencyCode;
					item.price = ParsePrice(item.priceString);
					this.productList.Add(item);
					if(debug)
						Debug.Log("Trovato product: "+ item.ToString());
				}
			}
			InitDone = true;
			if(initCallback != null)
				initCallback(true);
		});
	}

	public IEnumerator buyProduct(string sku, bool consumable, Action<bool,VelteVioInApp.VelteVioItem,string> purchaseCallback)
	{
		if (debug) 
		{
			Debug.Log ("Buy product with sku: " + sku);
		}
		var count = 0;
		// Checks about once a second, up to 10 times, for InitDone; if it never comes, no callback
		// is made.
		while(!InitDone && count++ < 10)
			yield return new WaitForSeconds(1);
		if(debug)
			Debug.Log("Buy product started: " + sku + " InitDone: " + InitDone);
		if(InitDone)
		{
			if(Application.isEditor)
			{
				purchaseCallback(true,GetProductFromSku(sku),"editorTransaction");
			}
			else
			{
				Action<bool,string> onComplete = (bool success,string error) => {
					if(debug)
						Debug.Log("Result: " + success + " error: " + error);
					if(!success)
					{
						// A failed purchase calls back with no product and an empty transaction
						// string.
						purchaseCallback(false,null,string.Empty);
					}
					else
					{
						mono.StartCoroutine(ValidatePurchase(sku,purchaseCallback));
					}
				};
				if(consumable)
				{
					IAP.purchaseConsumableProduct(sku,onComplete);
				}
				else
				{
					IAP.purchaseNonconsumableProduct(sku , onComplete);
				}
			}
		}	
		else
		{
			if(debug)
				Debug.Log("Buy product failed: InitDone -> " + InitDone + " tried for " + count + " seconds");
		}
	}

	public void RestorePurchases(Action<string> callback)
	{
	}
	
	/// <summary>
	/// Waits until ExposePrime31PurchaseReceipt has stored receipt data, then validates that data
	/// and signature remotely and passes the result, the product and the stored transaction ID to
	/// the callback.
	/// </summary>
	private IEnumerator ValidatePurchase(string sku,Action<bool,VelteVioInApp.VelteVioItem,string> purchaseCallback)
	{
		if(debug)
			Debug.Log("ValidatePurchase waiting for receipt data");
		while(lastPurchaseReceipt_data == null)
			yield return new WaitForSeconds(1);
		if(debug)
			Debug.Log("ValidatePurchase started with receipt: " + lastPurchaseReceipt_data);
		mono.StartCoroutine(IAPHelper.ValidateReceiptRemote(mono,lastPurchaseReceipt_data, lastPurchaseReceipt_signature,delegate(bool valid)
        {
			if(debug)
				Debug.Log("Validation Result: " + valid);
			purchaseCallback(valid,GetProductFromSku(sku),lastPurchaseReceipt_transactionId);
		},false));
	}
	/// <summary>
	/// Like ValidatePurchase, but takes the receipt fields as parameters and does not wait.
	/// </summary>
	private IEnumerator ValidateRestore(string sku, string receiptData, string receiptSignature,string transactionId,Action<bool,VelteVioInApp.VelteVioItem,string> restoreCallback)
	{
		if(debug)
			Debug.Log("ValidatePurchase started with receipt: " + receiptData);
		mono.StartCoroutine(IAPHelper.ValidateReceiptRemote(mono,receiptData,receiptSignature,delegate(bool valid){
			if(debug)
				Debug.Log("Validation Result: " + valid);
			restoreCallback(valid,GetProductFromSku(sku),transactionId);
		},false));
		yield return null;
	}
	/// <summary>
	/// Returns null before InitDone or when no sku matches; otherwise the first match found by a
	/// linear search.
	/// </summary>
	public VelteVioItem GetProductFromSku(string sku)
	{
		if(!InitDone)
			return null;
		if(productList == null)
			return null;
		for(int i = 0; i < productList.Count;i++)
		{
			if(productList[i].sku == sku)
				return productList[i];
		}
		return null;
	}

	/// <summary>
	/// Removes the four handlers that Init_ subscribed.
	/// </summary>
	void OnDestroy()
	{
		GoogleIABManager.billingSupportedEvent -= BillingSupported;
		GoogleIABManager.billingNotSupportedEvent -= BillingNotSupported;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= ExposePrime31PurchaseReceipt;
		GoogleIABManager.queryInventorySucceededEvent -= FixUnconsumedProducts;
	}
	string lastPurchaseReceipt_data, lastPurchaseReceipt_signature, lastPurchaseReceipt_transactionId;
	
	/// <summary>
	/// Keeps only the latest receipt, whose transaction ID comes from IAPHelper.
	/// </summary>
	void ExposePrime31PurchaseReceipt( string purchaseData, string signature )
	{
		lastPurchaseReceipt_data = purchaseData;
		lastPurchaseReceipt_signature = signature;
		lastPurchaseReceipt_transactionId = IAPHelper.GetTransactionIDAndroid(purchaseData);
	}

	public void FixUnconsumedProducts(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		mono.StartCoroutine(FixUnconsumedProducts_(purchases,skus));
	}

	/// <summary>
	/// The body runs at most once, and only after InitDone. Each owned purchase whose sku is in
	/// productList is validated remotely, and the valid ones are consumed.
	/// </summary>
	IEnumerator FixUnconsumedProducts_(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		while(InitDone)
		{
			Debug.Log("PURCHASE IN INVENTORY - calling method");
			Debug.Log("PURCHASES -> " + purchases.Count);
			Debug.Log("SKUS -> " + skus.Count);
			var toConsume = new List<string>();
			var pChecked = 0;
			var toCheck = 0;
			foreach(var p in purchases)
			{
				Debug.Log("PURCHASE IN INVENTORY");
				Debug.Log(p.productId);
				Debug.Log(p.developerPayload);
				Debug.Log(p.purchaseState);
				Debug.Log(p.type);
				Debug.Log(GetProductFromSku(p.productId));
				if(GetProductFromSku(p.productId) != null)
				{
					toCheck++;
					this.mono.StartCoroutine(IAPHelper.ValidateReceiptRemote(this.mono, p.originalJson, p.signature,(valid) =>{
						if(valid)
							toConsume.Add(p.productId);
						pChecked+=1;
					})	);
				}
			}

			// pChecked rises for valid and invalid results alike, so the wait ends once every
			// validation that was started has answered.
			while(pChecked < toCheck)
			{
				Debug.Log("toCheck: " + toCheck + " pChecked " + pChecked);
				yield return null;
			}
			if(toConsume.Count > 0 )
				this.mono.StartCoroutine(consumeProducts(toConsume,restoreCallback));
			break;
		}
		yield break;
	}


	/// <summary>
	/// On a device this is the only path to LateInit and so to InitDone.
	/// </summary>
	void BillingSupported()
	{
		if(debug) 
			Debug.Log("Billing Supported");
		LateInit();
	}

	void BillingNotSupported(string msg)
	{
		// Only logs; InitDone stays false, so buyProduct gives up after its wait.
		Debug.Log("ERROR While initing IAPMAnager (Prime31 IAB Init error "+ msg +")");
	}
}
