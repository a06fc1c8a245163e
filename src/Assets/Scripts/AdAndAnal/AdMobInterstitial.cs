/*
 * Wraps one Google Mobile Ads interstitial behind InterstitialInterface. LoadInterstitial creates
 * the ad once, wires its load, fail, open and close events, and requests an ad. The event handlers
 * update the inited flag, and a close starts the next load. Failed loads are retried after a delay
 * through a coroutine run on the AdsManager, a limited number of times. ShowInterstitial shows
 * only when the SDK reports the ad loaded, and runs the caller's callback and notifies AdsManager
 * first.
 */
using UnityEngine;
using System;
using System.Collections;

public class AdMobInterstitial :  global::InterstitialInterface
{
	string adUnitId               = string.Empty;
	AdsManager adsManager           = null;
	GoogleMobileAds.Api.InterstitialAd interstitial = null;
	bool debugEnabled               = false;
	/// <summary>
	/// True once a load attempt has finished, whether it succeeded or failed, or once the ad
	/// opened; LoadInterstitial clears it at the start of each attempt.
	/// </summary>
	bool inited					    = false;
    string tag					    = string.Empty;

	Action Callback				 = null;

	/// <summary>
	/// Retry budget for failed loads that is never reset. A retry happens while the value before
	/// the decrement is at least 0, so 6 allows seven delayed reloads (6, 5, ..., 0), and the
	/// eighth failure stops at -1.
	/// </summary>
	int maxTries = 6;

    /***********************PUBLIC MOTHODS*************************/
    public AdMobInterstitial(string adUnitId, AdsManager adsManager, string tag = "AdMobInterstitial", bool debugEnabled = false)
    {
        this.adUnitId = adUnitId;
        this.adsManager = adsManager;
        this.debugEnabled = debugEnabled;
        this.tag = tag;
    }


    void Start()
    {

    }
    void Update()
    {
    }

    /// <summary>
    /// We init or not
    /// </summary>
    /// <returns>True if we are inited else otherwise.</returns>
    public bool isInited()
    {
        return inited;
    }

	public bool isReady() {
		// Readiness comes from the SDK's own IsLoaded, unlike isInited, which is also true after a
		// failed load.
		if (interstitial != null) {
			return interstitial.IsLoaded();
		} else {
			return false;
		}
	}




	public void ShowInterstitial(Action Callback = null)
	{
		// Nothing happens when no ad is loaded. Otherwise the callback runs, and the show is
		// reported to AdsManager and analytics, before Show is called.
		if (interstitial != null && interstitial.IsLoaded()) {
			if (Callback != null) {
				Callback();
			}
			CallAdShown();
            Anal.LogEvent("Adv", "InterstitialShown", tag, 1);
			interstitial.Show ();
		}
	}

    public void ShowInterstitialWithFallback(global::InterstitialInterface iInterface, Action Callback = null)
    {
        ShowInterstitial(Callback);
    }

	public void LoadInterstitial()
	{
        inited = false;
		// Only the first call builds the ad and subscribes the handlers, so reloads after a close
		// or a failure reuse the same object without duplicate subscriptions.
		if (interstitial == null) {
			interstitial = new GoogleMobileAds.Api.InterstitialAd (adUnitId);
			interstitial.OnAdOpening += InterstitialOpened;
			interstitial.OnAdClosed += InterstitialClosed;
			interstitial.OnAdLoaded += InterstitialLoaded;
			interstitial.OnAdFailedToLoad += InterstitialFailed;
		}
		GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder().Build();
		interstitial.LoadAd (request);

	}

	/// <summary>
	/// Run through adsManager.StartCoroutine because this class is not a MonoBehaviour; by default
	/// it waits 60 seconds before loading again.
	/// </summary>
	IEnumerator WaitForLoad(int seconds = 60) {

		yield return new WaitForSeconds (seconds);
		LoadInterstitial ();
	}

    public string GetTag()
    {
        return tag;
    }

	void InterstitialLoaded (object sender, EventArgs args) {
        if (debugEnabled)
        { 
            Debug.Log(AdsManager.TAG + tag + ": InterstitialLoaded");
        }
        inited = true;
	}

	void InterstitialFailed (object sender, EventArgs args) {
        if (debugEnabled)
        {
            Debug.Log(AdsManager.TAG + tag + ": InterstitialFailed");
        }

        inited = true;

		if (adsManager != null) {
			if (maxTries-- >= 0) {
				adsManager.StartCoroutine(WaitForLoad ());
			}
		}
	}

	void InterstitialOpened (object sender, EventArgs args) {
		if (debugEnabled) 
		{
			Debug.Log(AdsManager.TAG + tag + ": InterstitialOpened");
		}
        inited = true;
	}

	void InterstitialClosed(object sender, EventArgs args) {

        if (debugEnabled)
		{
            Debug.Log(AdsManager.TAG + tag + ": InterstitialClosed, reloading it");	
		}
        // Closing immediately requests the next ad, so the caller never has to call
        // LoadInterstitial again after a show.
        LoadInterstitial();
	}

	private void CallAdShown()
	{
		if (adsManager != null) {
			adsManager.InterstitialShown();
		}
	}
}
