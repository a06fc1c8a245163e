/*
 * Runs the game's ads: AdMob banners for each screen orientation, one native express ad, a single
 * AdMob interstitial and a set of interstitial network wrappers, all reached through the static
 * Instance that Awake sets. Banners are created hidden and start loading; their static load
 * callbacks then show or destroy them depending on the orientation current at that moment, and
 * failed loads are retried. Game events (AppLaunch, MatchStarted, Continue, ReMatch, LeftMatch)
 * compare elapsed time against CPMmanager thresholds, then build a network-to-value table from a
 * configured name list and pass it to PerformMediation, which shows the highest-valued ready
 * network. The banner, native, interstitial and mediation paths check IAPDBManager.AdsDisabled and
 * stop early when it is set.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GoogleMobileAds.Api;
using static WPresage;
using Daltebex.Dynamo;

public class AdsManager : MonoBehaviour {
	/// <summary>
	/// Static so the static load callbacks can reach them; null means no banner exists, and the
	/// next show request for that orientation creates and loads a new one.
	/// </summary>
	static BannerView pBanner;
	static BannerView lBanner;

	/// <summary>
	/// Created once in Awake and reused; only its Show/Hide state and load flags change afterwards.
	/// </summary>
	NativeExpressAdView nativeExpressAdView;

	public static AdsManager Instance;

	/// <summary>
	/// Set by HandleOnAdLoaded and HandleOnAdFailedToLoad; _ShowBanner reads it to choose the
	/// native ad over the portrait banner.
	/// </summary>
	public bool isNativeLoaded;
	public bool isNativeShowing;
	/// <summary>
	/// Handle of the running _ShowBanner coroutine, stopped before a new one starts so two banner
	/// requests do not overlap.
	/// </summary>
	Coroutine showBanner = null;

	public bool EnableBanners = true;

	/// <summary>
	/// Consecutive load failures per orientation, shared by all callers; a success resets the
	/// counter to 0, and retries stop once it reaches 10.
	/// </summary>
	static int landscapeFails = 0;
	static int portraitFails = 0;

	// Interstitial
	InterstitialAd interstitial;

	/// <summary>
	/// Lifecycle of the single AdMob interstitial in `interstitial`: requesting is true while a
	/// load is pending, Got is true from load until _ShowInterstitial consumes it, and open is true
	/// between the opening and closed events.
	/// </summary>
	static bool GotInterstitial = false;
	static bool requestingInterstitial = false;
	static bool _IsInterstitialOpen = false;

	//Presage
	public static bool gotPresageAtStart = false;

	// Mediation
	CPMmanager cpmManager;
	/// <summary>
	/// Network wrappers built in Awake; GetInterstitialFromName maps config names onto these five
	/// objects.
	/// </summary>
	InterstitialInterface AdMobHighCPM;
	InterstitialInterface AdMobLowCPM;
	InterstitialInterface AdMobMediumCPM;
	InterstitialInterface ArenaGhostOver;
	InterstitialInterface OguryInterstitial;

	public static string TAG = "[ADV]";
	public static bool debug = false;

	public static string APP_LAUNCH_TAG = "app_launch_int";
	public static string GAME_START_TAG = "game_start_int";

	/// <summary>
	/// Fallback for missing BetterPrefs dates, so a first-ever check sees a gap of decades and
	/// passes any hour threshold.
	/// </summary>
	private DateTime OldDate = new DateTime(2000, 01, 01); //YYYY, MM, DD

	/// <summary>
	/// Kept in memory only and updated by InterstitialShown, so each new component starts at year
	/// 2000 and its first seconds check always passes.
	/// </summary>
	private DateTime LastInterstitial = new DateTime(2000, 01, 01); //YYYY, MM, DD

	/// <summary>
	/// Cancels any pending banner coroutine before starting a new one for the requested
	/// orientation; does nothing when EnableBanners is false.
	/// </summary>
	public void ShowBanner(ScreenHelper.ScreenOrientation orientation) {
		if (EnableBanners) {
			if (Instance.showBanner != null) {
				Instance.StopCoroutine(Instance.showBanner);
			}
			Instance.showBanner = Instance.StartCoroutine(_ShowBanner(orientation));
		}
	}

	/// <summary>
	/// Shows the banner for one orientation, creating and loading it when none exists. A newly
	/// created banner is shown later by its success callback, not here.
	/// </summary>
	static IEnumerator _ShowBanner(ScreenHelper.ScreenOrientation orientation) {
		if (IAPDBManager.AdsDisabled) {
			yield break;
		}
		if(debug){ Debug.Log("[ADS] Show Banner " + orientation.ToString());}

		AdSize adsize = AdSize.Banner;
		// Landscape, and any orientation on an "xlarge" device, use SmartBanner; other cases keep
		// the fixed Banner size.
		if(orientation == ScreenHelper.ScreenOrientation.Landscape || OrientationManager.DeviceSize.Equals("xlarge")){
			adsize = AdSize.SmartBanner;
		}

		if (orientation == ScreenHelper.ScreenOrientation.Portrait) {
			//use instance isNativeLoaded because the loaded ad is shown in the static one
			if (AdsManager.Instance != null && AdsManager.Instance.isNativeLoaded && UIManager.Instance.isInResult()) {
				// In portrait on the result screen, a loaded native ad takes the bottom slot
				// instead of the portrait banner; ShowNative also hides the banner.
				AdsManager.Instance.ShowNative ();
			}
			else if (pBanner == null) {
				// Hidden before loading so nothing appears until PortraitSucceded checks that the
				// orientation is still portrait.
				pBanner = new BannerView("ca-app-pub-0000000000000000/BANNER_UNIT_ID", adsize, AdPosition.Bottom );
				pBanner.OnAdLoaded += PortraitSucceded;
				pBanner.OnAdFailedToLoad += PortraitFailed;
				AdRequest r = new AdRequest.Builder().Build();
				pBanner.Hide();
				pBanner.LoadAd(r);
			} else {
				if (debug) {
					Debug.Log(TAG + " pBanner.Show() in _ShowBanner");
				}
				pBanner.Show ();
			}
		}
		else {
			if (lBanner == null) {
				lBanner = new BannerView("ca-app-pub-0000000000000000/BANNER_UNIT_ID", adsize, AdPosition.Bottom );
				lBanner.OnAdLoaded += LandscapeSucceded;
				lBanner.OnAdFailedToLoad += LandscapeFailed;
				AdRequest r = new AdRequest.Builder().Build();
				lBanner.Hide();
				lBanner.LoadAd(r);
			} else 
				lBanner.Show ();
		}
		AdsManager.Instance.showBanner = null;
	}

	/// <summary>
	/// Hides the banner that does not belong to the given orientation: Portrait hides the landscape
	/// banner, Landscape hides the portrait banner and the native ad, and any other value hides all
	/// three. Banners are hidden, not destroyed, so a later ShowBanner shows the existing view
	/// again.
	/// </summary>
	public void HideBanners(ScreenHelper.ScreenOrientation or) {
		if (Instance.showBanner != null) {
			Instance.StopCoroutine(Instance.showBanner);
		}
		Instance.showBanner = null;

		if (or == ScreenHelper.ScreenOrientation.Portrait) {
			if (lBanner != null)
				lBanner.Hide ();
		}
		else if (or == ScreenHelper.ScreenOrientation.Landscape) {
			if (pBanner != null)
				pBanner.Hide(); 
			if (nativeExpressAdView != null && isNativeShowing){
				HideNative();
			}
		}
		else {
			if (pBanner != null)
				pBanner.Hide(); 
			if (lBanner != null)
				lBanner.Hide ();
			if (nativeExpressAdView != null && isNativeShowing){
				HideNative();
			}
		}
	}

	/// <summary>
	/// Load callback for the portrait banner. It destroys the banner if ads were disabled during
	/// the load, or if the device left portrait meanwhile, so the next ShowBanner builds a fresh
	/// one; otherwise it shows it.
	/// </summary>
	static void PortraitSucceded(object sender, EventArgs e) {
		if (IAPDBManager.AdsDisabled && pBanner != null) {
			pBanner.Destroy ();
			pBanner = null;
			return;
		}
		// A success ends the failure streak, giving the next failure run a full 10 tries again.
		portraitFails = 0;
		if (OrientationManager.CurrentOrientation != ScreenHelper.ScreenOrientation.Portrait) {
			if (pBanner != null) {
				pBanner.Destroy ();
				pBanner = null;
			}
		}
		else if (pBanner != null) {
			if (debug) {
				Debug.Log(TAG + " pBanner.Show() in PortraitSucceded");
			}
			pBanner.Show ();
		}
	}

	static void LandscapeSucceded(object sender, EventArgs e) {
		if (IAPDBManager.AdsDisabled && lBanner != null) {
			lBanner.Destroy ();
			lBanner = null;
			return;
		}
		landscapeFails = 0;
		if (OrientationManager.CurrentOrientation != ScreenHelper.ScreenOrientation.Landscape) {
			if (lBanner != null) {
				lBanner.Destroy ();
				lBanner = null;
			}
		}
		else if (lBanner != null) {
			lBanner.Show ();
		}
	}

	/// <summary>
	/// Drops the failed landscape banner and retries through ShowBanner while still in landscape.
	/// Trace: failures 1 through 9 each trigger a retry; the 10th makes the counter 10 and stops,
	/// so one call gives at most 10 load attempts.
	/// </summary>
	static void LandscapeFailed(object sender, AdFailedToLoadEventArgs e) {
		if (lBanner != null)
			lBanner.Destroy ();
		
		lBanner = null;
		
		if ((++landscapeFails < 10) && OrientationManager.CurrentOrientation == ScreenHelper.ScreenOrientation.Landscape) {
			AdsManager.Instance.ShowBanner (ScreenHelper.ScreenOrientation.Landscape);
		}
	}

	/// <summary>
	/// Portrait counterpart of LandscapeFailed, with the same 10-attempt limit on portraitFails.
	/// </summary>
	static void PortraitFailed(object sender, AdFailedToLoadEventArgs e) {
		if (pBanner != null)
			pBanner.Destroy ();
		pBanner = null;
		
		if ((++portraitFails < 10) && OrientationManager.CurrentOrientation == ScreenHelper.ScreenOrientation.Portrait) {
			AdsManager.Instance.ShowBanner (ScreenHelper.ScreenOrientation.Portrait);
		}
	}

	/// <summary>
	/// Starts at most one load at a time: it returns while a load is pending or an ad is already
	/// held. The requesting flag is set before the coroutine starts, so a second call in the same
	/// frame also returns.
	/// </summary>
	public void RequestInterstitial(string forceAdUnit = null) {
		if(GotInterstitial || requestingInterstitial) {
			return;
		} 
		GotInterstitial = false;
		requestingInterstitial = true;
		Instance.StartCoroutine(_RequestInterstitial(forceAdUnit));
	}

	/// <summary>
	/// Builds a new InterstitialAd on each request, using forceAdUnit when given and the default
	/// unit otherwise, and wires its four events to the static state handlers below. If ads are
	/// disabled, it clears all three flags instead.
	/// </summary>
	static IEnumerator _RequestInterstitial(string forceAdUnit) {
		if (IAPDBManager.AdsDisabled) {
			GotInterstitial = false;
			requestingInterstitial = false;
			_IsInterstitialOpen = false;
			yield break;
		}
		if(debug){ Debug.Log("[ADS] Request Interstitial"); }
		Instance.interstitial = new InterstitialAd(forceAdUnit == null ? "ca-app-pub-0000000000000000/INTERSTITIAL_UNIT_ID" : forceAdUnit);
		Instance.interstitial.OnAdOpening += InterstitialOpened;
		Instance.interstitial.OnAdClosed += InterstitialClosed;
		Instance.interstitial.OnAdLoaded += InterstitialLoaded;
		Instance.interstitial.OnAdFailedToLoad += InterstitialFailed;
		AdRequest request = new AdRequest.Builder().Build();
		Instance.interstitial.LoadAd(request);
	}

	public static bool IsInterstitialOpen {
		get {
			return _IsInterstitialOpen;
		}
	}

	/// <summary>
	/// Load callbacks clear the pending flag either way; only success sets GotInterstitial, which
	/// _ShowInterstitial waits on.
	/// </summary>
	static void InterstitialLoaded(object sender, EventArgs args) {
		requestingInterstitial = false;
		GotInterstitial = true;
	}

	static void InterstitialFailed(object sender, EventArgs args) {
		requestingInterstitial = false;
		GotInterstitial = false;
	}

	/// <summary>
	/// Opening and closing events drive IsInterstitialOpen; _ShowInterstitial also sets the flag
	/// itself right before calling Show.
	/// </summary>
	static void InterstitialOpened(object sender, EventArgs args) {
		_IsInterstitialOpen = true;
	}

	static void InterstitialClosed(object sender, EventArgs args) {
		_IsInterstitialOpen = false;
	}

	public void ShowInterstitial(bool canPresage = false) {
	}

	/// <summary>
	/// Forwards an "interstitial" placement request to WPresage; the result arrives on the
	/// handler's methods, so the handler type decides what happens next.
	/// </summary>
	public static void ShowPresage(IADHandler handler) {
		if(debug){ Debug.Log("[PRESAGE] ShowPresage " + handler.GetType().ToString());}
		WPresage.AdToServe ("interstitial", handler);
	}

	/**
	 * this class do the calls to the presage
	 */
	public class PresageHandlerStartApp : IADHandler {
		
		/// <summary>
		/// Start-of-app handler: it records in gotPresageAtStart whether a Presage ad was found;
		/// the closed, error and displayed callbacks do nothing.
		/// </summary>
		public void OnAdNotFound() {
			if (debug) {
				Debug.Log ("[PRESAGE] OnAdNotFound");
			}
			gotPresageAtStart = false;
		}

		public void OnAdFound() {
			if (debug) {
				Debug.Log("[PRESAGE] OnAdFound");
			}
			gotPresageAtStart = true;
			//disable future home iterstitial
			BetterPrefs.SetInt("LastHomeInterstitial", 0);
		}

		public void OnAdClosed() {
		}

		public void OnAdError(int code) {
		}

		public void OnAdDisplayed() {
		}
	}
	
	/// <summary>
	/// End-of-match handler: when no Presage ad is found it calls ShowInterstitial(false); the
	/// other callbacks only log or do nothing.
	/// </summary>
	public class PresageHandlerEndMatch : IADHandler {
		
		public void OnAdNotFound() {
			AdsManager.Instance.ShowInterstitial (false);
			if (debug) {
				Debug.Log ("[PRESAGE] OnAdNotFound");
			}
		}

		public void OnAdFound() {
			if (debug) {
				Debug.Log("[PRESAGE] OnAdFound");
			}
		}

		public void OnAdClosed() {
		}

		public void OnAdError(int code) {
		}
		
		public void OnAdDisplayed() {
		}
	}

	/// <summary>
	/// Chooses between Presage and the AdMob interstitial. With canPresage set, a persisted counter
	/// decides when Presage gets its turn; otherwise the coroutine requests an AdMob ad if none is
	/// held or pending, waits for it, and shows it.
	/// </summary>
	static IEnumerator _ShowInterstitial(bool canPresage) {
		if (IAPDBManager.AdsDisabled) {
			requestingInterstitial = false;
			GotInterstitial = false;
			_IsInterstitialOpen = false;
			yield break;
		}
		if(debug){ Debug.Log(string.Format("[ADS] Show Interstitial (Presage {0})",canPresage));}

		//Presage
		int interstitialCount = PlayerPrefs.GetInt("InterstitialCountPresage", 0) + 1;
		// The incremented count is saved only when Presage is allowed. Example with MatchEndTimes
		// = 3: calls store 1, then 2, and the third reaches 3, resets the counter to 0 and shows
		// Presage.
		if (canPresage) {
				PlayerPrefs.SetInt("InterstitialCountPresage", interstitialCount);
		}
		if (debug) {
			Debug.Log("[PRESAGE]" + canPresage + " " + interstitialCount + " " + PresageConfig.MatchEndTimes);
		}
		if (canPresage && PresageConfig.PresageEnabled && (interstitialCount >= PresageConfig.MatchEndTimes)) {
			PlayerPrefs.SetInt("InterstitialCountPresage", 0);
			ShowPresage (new PresageHandlerEndMatch());
		} else {
			if (!GotInterstitial && !requestingInterstitial) {
				Instance.RequestInterstitial();
			}
			
			// Polls once per frame until InterstitialLoaded sets the flag.
			while (!GotInterstitial) {
				yield return 0;
			}

			if (GotInterstitial) {
				if (Instance.interstitial != null && Instance.interstitial.IsLoaded ()) {
					_IsInterstitialOpen = true;
					Anal.LogScreen("Interstitial Ad");
					Instance.interstitial.Show ();
				}
				// The reference is dropped after a show attempt, so the next RequestInterstitial
				// builds a new ad object.
				Instance.interstitial = null;
			}
			GotInterstitial = false;
		}
	}

	/// <summary>
	/// True only when an AdMob interstitial object exists and reports itself loaded; the mediation
	/// network wrappers are not consulted.
	/// </summary>
	public bool isInterstitialReady() {
		if (interstitial == null || !interstitial.IsLoaded()) {
			return false;
		} else {
			return true;
		}
	}

	/// <summary>
	/// Destroys the banner and native views it finds; any exception is swallowed and its stack
	/// trace is logged only in debug mode.
	/// </summary>
	public void DestroyAds() {
		try {
			if(pBanner != null)
				pBanner.Destroy();
			if(lBanner != null)
				lBanner.Destroy();
			if (nativeExpressAdView != null)
				nativeExpressAdView.Destroy ();
		} catch (Exception e) {
			if (debug) {
				string er = e.StackTrace;
				Debug.LogError (er);
			}
		}
	}

	#region Native

	/// <summary>
	/// Starts a native ad load on the view built in Awake, except on "xlarge" devices, which never
	/// load it. The result arrives through HandleOnAdLoaded or HandleOnAdFailedToLoad.
	/// </summary>
	public void LoadNative() {
		if (IAPDBManager.AdsDisabled) {
			if (debug) {
				Debug.Log (TAG + " AdsManager LoadNative called: ADS Disabled, returning");
			}
			return;
		}
		
		if (!OrientationManager.DeviceSize.Equals("xlarge")) {
			AdRequest request = new AdRequest.Builder()
				.AddTestDevice("SIMULATOR")
				.AddTestDevice("TEST_DEVICE_ID")
				.Build();
			nativeExpressAdView.LoadAd(request);
		}
	}

	/// <summary>
	/// Shows the native ad only in portrait, hiding the portrait banner first because both sit at
	/// AdPosition.Bottom.
	/// </summary>
	public void ShowNative() {
		if (IAPDBManager.AdsDisabled) {
			if (debug) {
				Debug.Log (TAG + " AdsManager ShowNative called: ADS Disabled, returning");
			}
			return;
		}
		
		if (debug) {
			Debug.Log ("ShowNative called");
		}
		
		if (OrientationManager.CurrentOrientation == ScreenHelper.ScreenOrientation.Portrait) {
			if (debug) {
				Debug.Log ("ShowNative in Portrait");
			}
			//hide pbanner too, if it is loaded
			if (pBanner != null) {
				pBanner.Hide ();
			}
			if (nativeExpressAdView != null) {
				if (debug) {
					Debug.Log (TAG + " nativeExpressAdView.Show() in ShowNative");
				}
				nativeExpressAdView.Show ();
				isNativeShowing = true;
			}
		}
	}

	/// <summary>
	/// Hides the native ad and clears isNativeShowing; with toShowDefault in portrait, it brings
	/// the portrait banner back into the bottom slot.
	/// </summary>
	public void HideNative(bool toShowDefault = false) {
		if (debug) {
			Debug.Log(TAG + " HideNative");
		}
		if (nativeExpressAdView != null) {
			nativeExpressAdView.Hide ();
		}
		isNativeShowing = false;
		if (OrientationManager.CurrentOrientation == ScreenHelper.ScreenOrientation.Portrait && toShowDefault) {
			if (debug) {
				Debug.Log(TAG + " pBanner.Show() in HideNative");
			}
			if (pBanner != null) {
				pBanner.Show ();
			}
		}
	}

	/// <summary>
	/// Native load callbacks only flip isNativeLoaded; showing is left to _ShowBanner and
	/// ShowNative.
	/// </summary>
	public void HandleOnAdLoaded(object sender, EventArgs args)
	{
		if (debug) {
			Debug.Log ("Ad loaded");
		}
		isNativeLoaded = true;
	}
	
	public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		if (debug) {
			Debug.Log("Ad failed to load: " + args.Message);
		}
		isNativeLoaded = false;
	}
	#endregion

	#region cpm_admob

	/// <summary>
	/// Must run before any other member is used, because most methods go through Instance or the
	/// objects created here.
	/// </summary>
	void Awake() {
		Instance = this;

		nativeExpressAdView = new NativeExpressAdView("ca-app-pub-0000000000000000/NATIVE_UNIT_ID", new AdSize(320,80), AdPosition.Bottom);
		nativeExpressAdView.OnAdLoaded += HandleOnAdLoaded;
		nativeExpressAdView.OnAdFailedToLoad += HandleOnAdFailedToLoad;
		// Called with the default argument, so it only hides the new native view and clears
		// isNativeShowing.
		HideNative();
		
		// CPMmanager is constructed and asked for its values here; the thresholds, configs and
		// network values read below are static members of CPMmanager.
		cpmManager = new CPMmanager(this, TAG + " CPMmanager", true);
		cpmManager.getCPMs();
		AdMobHighCPM = new AdMobInterstitial("ca-app-pub-0000000000000000/HIGH_CPM_UNIT_ID", this, "AdMobHighCPM", debug);
		AdMobMediumCPM = new AdMobInterstitial("ca-app-pub-0000000000000000/MEDIUM_CPM_UNIT_ID", this, "AdMobMediumCPM", debug);
		AdMobLowCPM = new AdMobInterstitial("ca-app-pub-0000000000000000/INTERSTITIAL_UNIT_ID", this, "AdMobLowCPM", debug);
		ArenaGhostOver = new ArenaInterstitial(this, "ArenaInterstitial", debug);
		OguryInterstitial = new OguryInterstitial(this, "OguryInterstitial", debug);

		// All wrappers except AdMobLowCPM are preloaded; MatchStarted loads the low one when it is
		// not ready.
		if (!IAPDBManager.AdsDisabled) {
			AdMobHighCPM.LoadInterstitial();
			AdMobMediumCPM.LoadInterstitial();
			ArenaGhostOver.LoadInterstitial();
			OguryInterstitial.LoadInterstitial();
		}

	}
	/// <summary>
	/// Shows an app-launch interstitial when more than HoursBetweenOpenApps have passed since the
	/// stored APP_LAUNCH_TAG time. With no stored time, OldDate makes the gap decades, so the check
	/// passes.
	/// </summary>
	public void AppLaunch() {
		if (IAPDBManager.AdsDisabled) {
			if (debug) {
				Debug.Log (TAG + " AdsManager AppLaunch ADS DISABLED, returning");
			}
			return;
		}

		Anal.LogEvent ("Adv", "AppEvent", "AppLaunch", 1);
		double hoursBetweenDates = getHoursBetweenDates (System.DateTime.Now, BetterPrefs.GetDateTime (APP_LAUNCH_TAG, OldDate));
		if (debug) {
			Debug.Log(TAG + " AppLaunch diff: " + hoursBetweenDates + " needed: " + CPMmanager.HoursBetweenOpenApps);
		}
		
		bool showInterstitial = hoursBetweenDates > CPMmanager.HoursBetweenOpenApps;
		
		if (showInterstitial) {
			StartCoroutine(DelayedAppLaunch());
		}
	}

	/// <summary>
	/// Runs its whole body as soon as StartCoroutine is called, because its only yield comes after
	/// the mediation call.
	/// </summary>
	IEnumerator DelayedAppLaunch() {
		Dictionary<InterstitialInterface, float> availables = new Dictionary<InterstitialInterface, float>();

		for (int i = 0; i < CPMmanager.OpenAppConfig.Count; i++) {
			// Each config name must map to a different wrapper: Dictionary.Add throws
			// ArgumentException on a repeated key, and all unknown names map to AdMobLowCPM.
			availables.Add (GetInterstitialFromName(CPMmanager.OpenAppConfig [i]), GetValueFromName(CPMmanager.OpenAppConfig [i]));
		}

		if(debug){ Debug.Log(TAG + " Entrambi AdMobHighCPM e OguryInterstitial inizializzati, availables count: " + availables.Count); }

		// The launch time is stored only through this callback, which the chosen network receives,
		// so the hour gap restarts when that network runs it.
		PerformMediation ("OpenAppInterstitial", availables, () => {
			BetterPrefs.SetDateTime (APP_LAUNCH_TAG, System.DateTime.Now);
		});
		yield return 0;
	}

	/// <summary>
	/// Sorts the candidates by value from highest to lowest and shows the first ready one, passing
	/// it a fallback. With no ready entry, it shows nothing and isInterstitialShowing stays
	/// unchanged.
	/// </summary>
	public void PerformMediation(string action, Dictionary<InterstitialInterface, float> availables, Action Callback = null) {
		if (IAPDBManager.AdsDisabled) {
			if (debug) {
				Debug.Log(TAG + " AdsManager ShowHighCPMInterstitial ADS DISABLED, returning");
			}
			return;
		}

		// OrderByDescending is stable, so networks with equal values keep their config order.
		List<KeyValuePair<InterstitialInterface, float>> myList = availables.OrderByDescending(kv => kv.Value).ToList();

		for (int i = 0; i < myList.Count; i++) {
			//check if the ad is loaded or state is fail: if so -> show it, else go further
			if (myList[i].Key.isReady()) {
				isInterstitialShowing = true;
				Anal.LogEvent("Adv", action, myList[i].Key.GetTag(), 1);
				//used to know how often a network is shown
				Anal.LogEvent("Adv", "Mediation", myList[i].Key.GetTag(), 1);
				// The inner loop keeps overwriting the fallback, so it ends as the last ready
				// entry after i, which is the lowest-valued one. Example: values 5, 3, 1 with all
				// ready and i = 0 give the 1-valued network as the fallback.
				if (i < (myList.Count - 1)) {
					InterstitialInterface fallback = null;
					for (int j = i + 1; j < myList.Count; j++) {
						if (myList[j].Key.isReady()) {
							fallback = myList[j].Key;
						}
					}
					myList[i].Key.ShowInterstitialWithFallback (fallback, Callback);
				} else {
					myList[i].Key.ShowInterstitialWithFallback (null, Callback);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Case-insensitive lookup; any unrecognised name, including "AdmobLow", resolves to
	/// AdMobLowCPM.
	/// </summary>
	public InterstitialInterface GetInterstitialFromName(string name) {
		if (name.ToLowerInvariant () == "Ogury".ToLowerInvariant()) {
			return OguryInterstitial;
		} else if (name.ToLowerInvariant () == "Arena".ToLowerInvariant()) {
			return ArenaGhostOver;
		} else if (name.ToLowerInvariant () == "AdmobHigh".ToLowerInvariant()) {
			return AdMobHighCPM;
		} else if (name.ToLowerInvariant () == "AdmobMedium".ToLowerInvariant()) {
			return AdMobMediumCPM;
		} else {
			return AdMobLowCPM;
		}
	}

	/// <summary>
	/// Mirrors GetInterstitialFromName, but an unknown name yields 0, so it pairs AdMobLowCPM with
	/// value 0 and sorts last.
	/// </summary>
	public float GetValueFromName(string name) {
		if (name.ToLowerInvariant () == "Ogury".ToLowerInvariant()) {
			return CPMmanager.OguryCPM;
		} else if (name.ToLowerInvariant () == "Arena".ToLowerInvariant()) {
			return CPMmanager.ArenaCPM;
		} else if (name.ToLowerInvariant () == "AdmobHigh".ToLowerInvariant()) {
			return CPMmanager.AdmobHighCPM;
		} else if (name.ToLowerInvariant () == "AdmobMedium".ToLowerInvariant()) {
			return CPMmanager.AdmobMediumCPM;
		} else if (name.ToLowerInvariant () == "AdmobLow".ToLowerInvariant()) {
			return CPMmanager.AdmobLowCPM;
		} else {
			return 0f;
		}
	}

	/// <summary>
	/// Shows a ContinueMatchConfig interstitial only if more than SecondsBetweenInterstitials have
	/// passed since InterstitialShown last ran. No completion callback is passed.
	/// </summary>
	public void Continue() {
		if (IAPDBManager.AdsDisabled) {
			if (debug) {
				Debug.Log(TAG + " AdsManager Continue ADS DISABLED, returning");
			}
			return;
		}

		Anal.LogEvent ("Adv", "AppEvent", "ContinueRematch", 1);
		double differenceInSeconds = getSecondsSinceLastInterstitial ();
		if (debug) {
			Debug.Log(TAG + " Continue dif: " + differenceInSeconds + " needed: " + CPMmanager.SecondsBetweenInterstitials);
		}

		bool showInterstitial = differenceInSeconds > CPMmanager.SecondsBetweenInterstitials;

		if (showInterstitial) {
			Dictionary<InterstitialInterface, float> availables = new Dictionary<InterstitialInterface, float>();

			for (int i = 0; i < CPMmanager.ContinueMatchConfig.Count; i++) {
				availables.Add (GetInterstitialFromName(CPMmanager.ContinueMatchConfig [i]), GetValueFromName(CPMmanager.ContinueMatchConfig [i]));
			}

			if(debug){ Debug.Log(TAG + " Continue, availables count: " + availables.Count); }

			PerformMediation ("ContinueInterstitial", availables);
		}
	}

	/// <summary>
	/// Same gap check as Continue; isMulti selects ReMatchMultiConfig instead of
	/// ReMatchSingleConfig and is folded into the analytics action name.
	/// </summary>
	public void ReMatch(bool isMulti) {
		if (IAPDBManager.AdsDisabled) {
			if (debug) {
				Debug.Log(TAG + " AdsManager Rematch" + (isMulti? "Multi" : "Single") + " ADS DISABLED, returning");
			}
			return;
		}

		Anal.LogEvent ("Adv", "AppEvent", "ContinueRematch", 1);
		double differenceInSeconds = getSecondsSinceLastInterstitial ();
		if (debug) {
			Debug.Log(TAG + " Rematch" + (isMulti? "Multi" : "Single") + " diff: " + differenceInSeconds + " needed: " + CPMmanager.SecondsBetweenInterstitials);
		}

		bool showInterstitial = differenceInSeconds > CPMmanager.SecondsBetweenInterstitials;

		if (showInterstitial && getSecondsSinceLastInterstitial() > CPMmanager.SecondsBetweenInterstitials) {
			Dictionary<InterstitialInterface, float> availables = new Dictionary<InterstitialInterface, float>();
			List<string> reMatchConfig = CPMmanager.ReMatchSingleConfig;
			if (isMulti) {
				reMatchConfig = CPMmanager.ReMatchMultiConfig;
			}
			for (int i = 0; i < reMatchConfig.Count; i++) {
				availables.Add (GetInterstitialFromName(reMatchConfig [i]), GetValueFromName(reMatchConfig [i]));
			}
			
			if(debug){ Debug.Log(TAG + " ReMatchConfig " + isMulti + ", availables count: " + availables.Count); }
			
			PerformMediation ("ReMatch" + (isMulti? "Multi" : "Single") + "Interstitial", availables);
		}
	}

	/// <summary>
	/// Uses a quarter of the usual gap. Example: SecondsBetweenInterstitials = 120 lets a LeftMatch
	/// interstitial show after more than 30 seconds.
	/// </summary>
	public void LeftMatch() {
		if (IAPDBManager.AdsDisabled) {
			if (debug) {
				Debug.Log(TAG + " AdsManager LeftMatch ADS DISABLED, returning");
			}
			return;
		}

		Anal.LogEvent ("Adv", "AppEvent", "LeftMatch", 1);
		double differenceInSeconds = getSecondsSinceLastInterstitial ();
		if (debug) {
			Debug.Log(TAG + " LeftMatch diff: " + differenceInSeconds + " secondsNeeded: " + CPMmanager.SecondsBetweenInterstitials);
		}

		bool showInterstitial = differenceInSeconds > CPMmanager.SecondsBetweenInterstitials/4f;

		if (showInterstitial) {
			Dictionary<InterstitialInterface, float> availables = new Dictionary<InterstitialInterface, float>();

			for (int i = 0; i < CPMmanager.LeftMatchConfig.Count; i++) {
				if(debug){ Debug.Log("Fetching: " + CPMmanager.LeftMatchConfig [i]); }
				availables.Add (GetInterstitialFromName(CPMmanager.LeftMatchConfig [i]), GetValueFromName(CPMmanager.LeftMatchConfig [i]));
			}
			
			if(debug){ Debug.Log(TAG + " LeftMatchConfig, availables count: " + availables.Count); }
			
			PerformMediation ("LeftMatchInterstitial", availables);
		}
	}

	/// <summary>
	/// Preloads the low interstitial, then shows a StartMatchConfig interstitial only when both the
	/// seconds gap since the last interstitial and the hours gap since the stored GAME_START_TAG
	/// time exceed their thresholds.
	/// </summary>
	public void MatchStarted() {
		if (IAPDBManager.AdsDisabled) {
			if (debug) {
				Debug.Log(TAG + " AdsManager MatchStarted ADS DISABLED, returning");
			}
			return;
		}
		
		Anal.LogEvent ("Adv", "AppEvent", "MatchStarted", 1);

		if (debug) {
			Debug.Log(TAG + " MatchStarted (carico Low per fine partita)");
		}
		if (!AdMobLowCPM.isReady()) {
			AdMobLowCPM.LoadInterstitial();
		}

		bool showInterstitial = true;

		showInterstitial = showInterstitial && (getSecondsSinceLastInterstitial () > CPMmanager.SecondsBetweenInterstitials) &&
			(getHoursBetweenDates (System.DateTime.Now, BetterPrefs.GetDateTime (GAME_START_TAG, OldDate)) > CPMmanager.HoursBetweenStartMatches);

		if (showInterstitial) {
			Dictionary<InterstitialInterface, float> availables = new Dictionary<InterstitialInterface, float>();

			for (int i = 0; i < CPMmanager.StartMatchConfig.Count; i++) {
				if(debug){ Debug.Log("Fetching " + CPMmanager.StartMatchConfig [i]); }
				availables.Add (GetInterstitialFromName(CPMmanager.StartMatchConfig [i]), GetValueFromName(CPMmanager.StartMatchConfig [i]));
			}

			if(debug){ Debug.Log(TAG + " StartMatchConfig, availables count: " + availables.Count); }

			PerformMediation ("MatchStartedInterstitial", availables, () => {
				BetterPrefs.SetDateTime (GAME_START_TAG, System.DateTime.Now);
			});
		}
	}

	/// <summary>
	/// Backing flag and timer for isInterstitialShowing below.
	/// </summary>
	bool isInterstitialShowingHidden = false;
	Coroutine delayedCoroutine;

	/// <summary>
	/// Setting true starts a 30-second timer that clears the flag again; setting false stops that
	/// timer. Assigning the current value does nothing, so repeated true assignments do not restart
	/// the timer.
	/// </summary>
	bool isInterstitialShowing {
		get {
			return isInterstitialShowingHidden;
		}
		set {
			if(isInterstitialShowingHidden != value){
				isInterstitialShowingHidden = value;
				if(value){
					delayedCoroutine = StartCoroutine(SetDelayedShown());
				}else if(delayedCoroutine!= null){
					StopCoroutine(delayedCoroutine);
				}
			}
		}
	}

	/// <summary>
	/// Tries Ogury first whatever the CPM values say, with AdMobHighCPM as its fallback when ready.
	/// Without high, fullMediation picks the best other ready network via GetFullMediation.
	/// Otherwise it shows high alone, or the mediation pick, or nothing.
	/// </summary>
	public void ShowHighCPMInterstitial(bool fullMediation = false, Action Callback = null) {
		if (IAPDBManager.AdsDisabled) {
			if (debug) {
				Debug.Log(TAG + " AdsManager ShowHighCPMInterstitial ADS DISABLED, returning");
			}
			return;
		}
		isInterstitialShowing = true;
		Anal.LogEvent ("Adv", "AppEvent", "ShowHighCPMInterstitial", 1);
		if (debug) {
			Debug.Log(TAG + " AdsManager ShowHighCPMInterstitial called");
		}

		if (OguryInterstitial.isReady()) {
			if (AdMobHighCPM.isReady()) {
				OguryInterstitial.ShowInterstitialWithFallback(AdMobHighCPM, Callback);
			} else if(fullMediation) {
				OguryInterstitial.ShowInterstitialWithFallback (GetFullMediation(), Callback);
			}
			else {
				OguryInterstitial.ShowInterstitialWithFallback (null, Callback);
			}
		} else if (AdMobHighCPM.isReady()) {
			AdMobHighCPM.ShowInterstitial (Callback);
		} else if(fullMediation) {
			InterstitialInterface mediation = GetFullMediation();
			if (mediation != null) {
				mediation.ShowInterstitial (Callback);
			}
		}
	}

	/// <summary>
	/// Returns the highest-valued ready network among high, medium, Arena and low, or null when
	/// none is ready; Ogury is not a candidate.
	/// </summary>
	public InterstitialInterface GetFullMediation() {
		Dictionary<object, float> availables = new Dictionary<object, float>();
		availables.Add(AdMobHighCPM, CPMmanager.AdmobHighCPM);
		availables.Add(AdMobMediumCPM, CPMmanager.AdmobMediumCPM);
		availables.Add(ArenaGhostOver, CPMmanager.ArenaCPM);
		availables.Add(AdMobLowCPM, CPMmanager.AdmobLowCPM);
		List<KeyValuePair<object, float>> myList = availables.OrderByDescending(kv => kv.Value).ToList();
		
		foreach (KeyValuePair<object, float> pair in myList) {
			if(debug){ Debug.Log(TAG + " ShowHighCPMInterstitial " + pair); }
		}
		foreach (KeyValuePair<object, float> pair in myList) {
			if (((InterstitialInterface)pair.Key).isReady()) {
				if(debug){ Debug.Log(TAG + " ShowMediumCPMInterstitial " + pair.Value); }
				return ((InterstitialInterface)pair.Key);
			}
		}
		return null;
	}

	/// <summary>
	/// When Ogury is ready it shows Ogury with one fallback: Arena if its own GetArenaCPM exceeds 3
	/// and it is ready, else medium, else any ready Arena. Without Ogury it shows the best ready
	/// network among high, medium and Arena.
	/// </summary>
	public void ShowMediumCPMInterstitial(Action Callback = null) {
		if (IAPDBManager.AdsDisabled) {
			if (debug) {
				Debug.Log(TAG + " AdsManager ShowMediumCPMInterstitial ADS DISABLED, returning");
			}
			return;
		}
		isInterstitialShowing = true;
		Anal.LogEvent ("Adv", "AppEvent", "ShowMediumCPMInterstitial", 1);
		if (debug) {
			Debug.Log(TAG + " AdsManager ShowMediumCPMInterstitial called");
		}
		
		if (OguryInterstitial.isReady()) {
			InterstitialInterface fallback = null;
			if (((ArenaInterstitial)ArenaGhostOver).GetArenaCPM() > 3 && ArenaGhostOver.isReady()) {
				fallback = ArenaGhostOver;
			} else if (AdMobMediumCPM.isReady()) {
				fallback = AdMobMediumCPM;
			} else if (ArenaGhostOver.isReady()) {
				fallback = ArenaGhostOver;
			}
			OguryInterstitial.ShowInterstitialWithFallback (fallback, Callback);
		} else {
			Dictionary<object, float> availables = new Dictionary<object, float>();
			availables.Add(AdMobHighCPM, CPMmanager.AdmobHighCPM);
			availables.Add(AdMobMediumCPM, CPMmanager.AdmobMediumCPM);
			availables.Add(ArenaGhostOver, CPMmanager.ArenaCPM);
			List<KeyValuePair<object, float>> myList = availables.OrderByDescending(kv => kv.Value).ToList();
			
			foreach (KeyValuePair<object, float> pair in myList) {
				if(debug){ Debug.Log(TAG + " ShowMediumCPMInterstitial " + pair); }
			}
			foreach (KeyValuePair<object, float> pair in myList) {
				//check if the ad is loaded or state is fail: if so -> show it, else go further
				if (((InterstitialInterface)pair.Key).isReady()) {
					if(debug){ Debug.Log(TAG + " ShowMediumCPMInterstitial " + pair.Value); }
					((InterstitialInterface)pair.Key).ShowInterstitial (Callback);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Same ordering as GetFullMediation, but it shows the first ready network directly and passes
	/// no callback.
	/// </summary>
	public void ShowLowCPMInterstitial() {
		if (IAPDBManager.AdsDisabled) {
			if (debug) {
				Debug.Log(TAG + " AdsManager ShowLowCPMInterstitial ADS DISABLED, returning");
			}
			return;
		}
		isInterstitialShowing = true;
		Anal.LogEvent ("Adv", "AppEvent", "ShowLowCPMInterstitial", 1);
		if (debug) {
			Debug.Log(TAG + " AdsManager ShowLowCPMInterstitial called");
		}
		
		Dictionary<object, float> availables = new Dictionary<object, float>();
		availables.Add(AdMobHighCPM, CPMmanager.AdmobHighCPM);
		availables.Add(AdMobMediumCPM, CPMmanager.AdmobMediumCPM);
		availables.Add(ArenaGhostOver, CPMmanager.ArenaCPM);
		availables.Add(AdMobLowCPM, CPMmanager.AdmobLowCPM);
		List<KeyValuePair<object, float>> myList = availables.OrderByDescending(kv => kv.Value).ToList();

		foreach (KeyValuePair<object, float> pair in myList) {
			if(debug){ Debug.Log(TAG + " ShowLowCPMInterstitial " + pair); }
		}
		foreach (KeyValuePair<object, float> pair in myList) {
			//check if the ad is loaded or state is fail: if so -> show it, else go further
			if (((InterstitialInterface)pair.Key).isReady()) {
				if(debug){ Debug.Log(TAG + " ShowLowCPMInterstitial " + pair.Value); }
				((InterstitialInterface)pair.Key).ShowInterstitial ();
				break;
			}
		}
	}

	/// <summary>
	/// Positive seconds since InterstitialShown last ran, or since year 2000 before that. It turns
	/// negative only if the clock moves back past LastInterstitial.
	/// </summary>
	public double getSecondsSinceLastInterstitial() {
		if (debug) {
			Debug.Log(TAG + " Seconds: " + (System.DateTime.Now - LastInterstitial).TotalSeconds);
		}
		return (System.DateTime.Now - LastInterstitial).TotalSeconds;
	}

	/// <summary>
	/// The date helpers all compute d1 - d2, positive when d1 is later; callers pass Now first.
	/// </summary>
	public double getSecondsBetweenDates(DateTime d1, DateTime d2) {
		if (debug) {
			Debug.Log(TAG + " Seconds: " + (d1 - d2).TotalSeconds);
		}
		return (d1 - d2).TotalSeconds;
	}

	public double getMinutesBetweenDates(DateTime d1, DateTime d2) {
		if (debug) {
			Debug.Log(TAG + " Minutes: " + (d1 - d2).TotalMinutes);
		}
		return (d1 - d2).TotalMinutes;
	}

	public double getHoursBetweenDates(DateTime d1, DateTime d2) {
		if (debug) {
			Debug.Log(TAG + " Hours: " + (d1 - d2).TotalHours);
		}
		return (d1 - d2).TotalHours;
	}

	/// <summary>
	/// Records the show time that the gap checks read, clears isInterstitialShowing and stops its
	/// 30-second timer.
	/// </summary>
	public void InterstitialShown() {
		Anal.LogScreen ("Interstitial Screen");
		isInterstitialShowing = false;
		LastInterstitial = System.DateTime.Now;
		if (debug) {
			Debug.Log(TAG + " setting LastInterstitial to " + LastInterstitial.ToString());
		}
	}

	/// <summary>
	/// Clears the handle before resetting the flag, so the setter does not try to stop this same
	/// coroutine.
	/// </summary>
	private IEnumerator SetDelayedShown() {
		yield return new WaitForSeconds(30f);
		delayedCoroutine = null;
		isInterstitialShowing = false;
	}

	#endregion
}
