using UnityEngine;
using System;

public class OguryInterstitial :  global::InterstitialInterface
{
    string tag						        = string.Empty;
    bool debugEnabled                       = false;
    AdsManager adsManager                   = null;
    float OguryCPM;

    System.Action Callback = null;


    /***********************PUBLIC MOTHODS*************************/
    public OguryInterstitial(AdsManager adsManager, string tag = "OguryInterstitial", bool debugEnabled = false)
    {
        this.debugEnabled = debugEnabled;
        this.adsManager = adsManager;
        this.tag = tag;

        OguryCPM = CPMmanager.OguryCPM;

    }


    public bool isReady() {
		return OguryCPM > 0;
	}

    /// <summary>
    /// We init or not
    /// </summary>
    /// <returns>True if we are inited else otherwise.</returns>
    public bool isInited(){
        return true;
	}

	/// <summary>
    /// Shows the interstitial if inited. Otherwise nothing will happen.
    /// </summary>
    public void ShowInterstitial(Action Callback = null){
        this.Callback = Callback;
        PresageHandler handler = new PresageHandler(this, null, tag, debugEnabled);
        Anal.LogEvent("Adv", "InterstitialShown", tag, 1);
		WPresage.AdToServe("interstitial", handler);
	}

    public void ShowInterstitialWithFallback(global::InterstitialInterface iInterface, Action Callback = null)
    {
        this.Callback = Callback;
        PresageHandler handler = new PresageHandler(this, iInterface, tag, debugEnabled);
        WPresage.AdToServe("interstitial", handler);
    }

	/// <summary>
	/// Loads the interstitial.
	/// </summary>
	public void LoadInterstitial(){
        if (debugEnabled)
        {
            Debug.Log(tag + " [PRESAGE] LoadInterstitial, doing nothing");
        }
	}


    public string GetTag()
    {
        return tag;
    }

    private void CallAdShown()
    {
        if (adsManager != null)
        {
            adsManager.InterstitialShown();
        }
    }

	public  class PresageHandler : WPresage.IADHandler {

        bool debugEnabled = false;
        OguryInterstitial oguryInterstitial;

        InterstitialInterface iInterface = null;

        string tag = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="OguryInterstitial.PresageHandler"/> class.
        /// </summary>
        public PresageHandler(OguryInterstitial oguryInterstitial, InterstitialInterface iInterface, string tag = "", bool debugEnabled = false){
            this.debugEnabled = debugEnabled;
			this.tag = tag;
            this.iInterface = iInterface;
			this.oguryInterstitial = oguryInterstitial;
		}

		/// <summary>
		/// Raises the ad not found event.
		/// </summary>
		public void OnAdNotFound(){
			if (debugEnabled) {
				Debug.Log (tag + " [PRESAGE] OnAdNotFound");
			}

            if (iInterface != null)
            {
                if (debugEnabled)
                {
                    Debug.Log(tag + " [PRESAGE] Trying with fallback, isInited? " + iInterface.isInited());
                }
                if (iInterface.isInited())
                {
                    iInterface.ShowInterstitial(oguryInterstitial.Callback);
                }
                else if (debugEnabled)
                {
                    Debug.Log(tag + " [PRESAGE] Not showing fallback because not inted");
                }
            }

		}

		/// <summary>
		/// Raises the ad found event.
		/// </summary>
		public void OnAdFound(){
			if (debugEnabled) {
				Debug.Log (tag + " [PRESAGE] OnAdFound");
			}

            oguryInterstitial.CallAdShown();

            if (oguryInterstitial.Callback != null)
            {
                oguryInterstitial.Callback();
            }

            oguryInterstitial.Callback = null;

		}

		/// <summary>
		/// Raises the ad closed event.
		/// </summary>
		public void OnAdClosed(){
			if (debugEnabled) {
				Debug.Log (tag + " [PRESAGE] OnAdClosed");
			}

		}

		/// <summary>
		/// Raises the ad error event.
		/// </summary>
		/// <param name="code">Code.</param>
		public void OnAdError(int code){
			if (debugEnabled) {
				Debug.Log (tag + " [PRESAGE] OnAdError");
			}

		}

		/// <summary>
		/// Raises the ad displayed event.
		/// </summary>
		public void OnAdDisplayed(){
			if (debugEnabled) {
				Debug.Log (tag + " [PRESAGE] OnAdDisplayed");
			}

		}
	}

}
