/*
 * Wraps an ad connector as an interstitial provider that only runs when its configured CPM is
 * positive. The constructor subscribes to the connector's auth and ad events and, through a
 * coroutine on adsManager, requests auth after a short delay. LoadInterstitial clears the
 * readiness flags and starts a coroutine that waits for a successful auth before requesting an ad.
 * The connector's ready event then enables showing. Showing consumes that readiness and schedules
 * the next load. Certain load failures schedule a delayed retry. Every coroutine runs on
 * adsManager, so with a null manager no auth, load or reload ever starts.
 */
using UnityEngine;
using System;
using System.Collections;

public class ArenaInterstitial :  global::InterstitialInterface
{
	
	/// <summary>
	/// Host used to run every coroutine in this class; when it is null, auth, loading and delayed
	/// reloads are skipped.
	/// </summary>
	AdsManager adsManager           	= null;
	bool debugEnabled                       = false;

	/// <summary>
	/// Read once in the constructor; zero or below skips auth and keeps isReady false.
	/// </summary>
	float ArenaCPM;
    /// <summary>
    /// Set and cleared by the auth events; _LoadInterstitial waits on it before requesting an ad.
    /// </summary>
    bool isArenaReady								= false;
	bool isArenaInterstitialReady           = false;
	/// <summary>
	/// Reported by isInited; cleared on each load and set when the connector answers with ready,
	/// failure or playback start.
	/// </summary>
	bool inited					            = false;
    string tag					            = string.Empty;
    
	/// <summary>
	/// Retry budget for failed loads, decremented on each retryable failure and never reset.
	/// </summary>
	int maxTries = 6;

    /***********************PUBLIC MOTHODS*************************/
    public ArenaInterstitial(AdsManager adsManager, string tag = "ArenaInterstitial", bool debugEnabled = false)
    {
        this.adsManager = adsManager;
        this.debugEnabled = debugEnabled;
        this.tag = tag;

		BDArenaConnectorManager.ArenaConnectorAuthReceivedForLocalPlayerEvent += ArenaAuth;
		BDArenaConnectorManager.ArenaConnectorAuthFailedForLocalPlayerEvent += ArenaAuthFailed;
		BDArenaConnectorManager.ArenaAdvConnectorGhostOverDidFailToReceiveAdEvent += ArenaAdvGhostOverDidFailToReceiveAd;
		BDArenaConnectorManager.ArenaAdvConnectorGhostOverReadyToPlayEvent += ArenaAdvGhostOverReadyToPlay;
		BDArenaConnectorManager.ArenaAdvConnectorGhostOverDidStartPlaybackAdEvent += ArenaAdvGhostOverDidStart;
		BDArenaConnectorManager.ArenaAdvConnectorGhostOverDidReachCompletionEvent += ArenaAdvGhostOverDidEnd;

		ArenaCPM = CPMmanager.ArenaCPM;

		if (debugEnabled) {
			Debug.Log (AdsManager.TAG + tag + " ArenaCPM: " + ArenaCPM);
		}



		if (ArenaCPM > 0) {
			if (adsManager != null) {
				adsManager.StartCoroutine(DoAuth());

			}
		}
        
    }

	IEnumerator DoAuth() {

		yield return new WaitForSeconds (0.2f);
		BDArenaConnectorCore.RequestAuth ();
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
		// Needs both a loaded ad and a positive CPM.
		return isArenaInterstitialReady && ArenaCPM > 0;
	}




	public void ShowInterstitial(Action Callback = null)
	{
		if (isReady()) {
			// Readiness is cleared first, so a second call before the next load does nothing.
			isArenaInterstitialReady = false;
            if (Callback != null) {
				// The callback runs before the ad is asked to play, not after it closes.
				Callback();
			}

			CallAdShown();
		
			if (adsManager != null) {
				// Queues the next load after the default 60 seconds of WaitForLoad, so another ad
				// is ready later.
				adsManager.StartCoroutine(WaitForLoad());
			}

            Anal.LogEvent("Adv", "InterstitialShown", "Arena", 1);

			BDArenaConnectorCore.PlayGhostOverAd ();
		}
	}

    public void ShowInterstitialWithFallback(global::InterstitialInterface iInterface, Action Callback = null)
    {
        // The fallback argument is not used; this behaves exactly like ShowInterstitial.
        ShowInterstitial(Callback);     
    }

    public void LoadInterstitial()
	{
        // Both flags are reset, so isInited and isReady report false until the connector answers
        // this request.
        inited = false;
		isArenaInterstitialReady          = false;

		if (adsManager != null) {
			adsManager.StartCoroutine (_LoadInterstitial ());
		}
	}

	public IEnumerator _LoadInterstitial() {
		// Polls once per frame with no timeout; if auth never succeeds, no ad is requested.
		while (!isArenaReady) {
			yield return null;
		}

		yield return new WaitForSeconds (0.5f);


		if (debugEnabled)
		{
			Debug.Log(AdsManager.TAG + tag + " Requesting GhostOverAd");	
		}
		BDArenaConnectorCore.RequestGhostOverAd();
	}

	#region Events

	void ArenaAuth(BDArenaPlayerData player, bool alreadyMet, bool isOffline)
	{
		if (debugEnabled) {
			Debug.Log (AdsManager.TAG + tag + " Arena Auth: " + player.nickname + " - alreadyMet: " + alreadyMet + " - offline: " + isOffline);
		}

		isArenaReady = true;
	}
	void ArenaAuthFailed(BDArenaError error) {
		if (debugEnabled) {
			Debug.Log (AdsManager.TAG + tag + " Arena Auth Failed: " + error.description);
		}

		isArenaReady = false;
	}
	void ArenaAdvGhostOverDidFailToReceiveAd(BDArenaError error) {
		if (debugEnabled) {
			Debug.Log (AdsManager.TAG + tag + " Arena Adv GhostOver Did Fail To Receive Ad: " + error.description + " - " + error.details);
		}

		isArenaInterstitialReady = false;
		// A failure still marks the provider as inited, so isInited reports the attempt as
		// finished.
		inited = true;

		// Only these two codes schedule a retry; any other failure leaves the ad unloaded until
		// LoadInterstitial is called again.
		if (error.code == 801 || error.code == 802) {
			if (adsManager != null) {
				// The post-decrement compares the old value: starting at 6, retries run for 6 down
				// to 0, seven in all, then the counter is negative and no more are scheduled.
				if (maxTries-- >= 0) {
					adsManager.StartCoroutine(WaitForLoad(20));
				}
			}
		}
	}
	void ArenaAdvGhostOverReadyToPlay() {
		if (debugEnabled) {
			Debug.Log (AdsManager.TAG + tag + " Arena Adv GhostOver Ready To Play!!");
		}

		isArenaInterstitialReady = true;
		inited = true;
	}
	void ArenaAdvGhostOverDidStart(int duration) {
		if (debugEnabled) {
			Debug.Log (tag + " Arena Adv GhostOver Did Start");
		}
		inited = true;
	}
	void ArenaAdvGhostOverDidEnd(int eventData) {
		if (debugEnabled) {
			Debug.Log (tag + " Arena Adv GhostOver Did End " + eventData);
		}
	}

	#endregion
	/// <summary>
	/// After the delay, a full reload runs, which resets both flags again.
	/// </summary>
	IEnumerator WaitForLoad(int seconds = 60) {

		yield return new WaitForSeconds (seconds);
		LoadInterstitial ();
	}
	public float GetArenaCPM ()
	{
		return ArenaCPM;
	}

	private void CallAdShown()
	{
		if (adsManager != null) {
			adsManager.InterstitialShown();
		}
	}

    public string GetTag()
    {
        return tag;
    }
}
