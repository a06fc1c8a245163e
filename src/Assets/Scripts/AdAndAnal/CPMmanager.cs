/*
 * Holds ad-revenue and ad-timing settings in static fields that the rest of the program reads, and
 * fills them from a JSON configuration. The constructor first replays the last configuration
 * cached in BetterPrefs, so values from an earlier session apply before any network call. Until
 * then, the field initializers below act as defaults. getCPMs then starts LoadCPMs as a coroutine
 * on the AdsManager; it downloads the JSON from cpmURL, applies it the same way, and caches the
 * text only after every field has been read. Because all settings are static, every instance and
 * caller share one copy, and the latest successful load wins.
 */
using UnityEngine;
using System.Collections;

using SimpleJSON;
using System.Collections.Generic;
using System;

public class CPMmanager : MonoBehaviour {
    /// <summary>
    /// Remote JSON source read by LoadCPMs. Because it is public static, it can be pointed
    /// elsewhere before getCPMs is called.
    /// </summary>
    public static string cpmURL = "https://config.example/Parametrization/ads/dynamic_cpm_config.json";
    static string OGURY_CPM							= "OguryCPM";
    static string ARENA_CPM							= "ArenaCPM";
	static string ADMOB_HIGHCPM						= "AdmobHighCPM";
	static string ADMOB_LOWCPM						= "AdmobLowCPM";
	static string ADMOB_MEDIUMCPM					= "AdmobMediumCPM";

	/// <summary>
	/// BetterPrefs key holding the raw text of the last fully parsed downloaded config, which the
	/// constructor replays on the next run.
	/// </summary>
	static string LAST_CONFIG							= "l_c";

    /// <summary>
    /// Defaults used until a cached or downloaded config overwrites them. Each load replaces every
    /// one of these values from the matching JSON key.
    /// </summary>
    public static float OguryCPM						= 5;
    public static float ArenaCPM						= 3.5f;
	public static float AdmobHighCPM					= 4;
	public static float AdmobMediumCPM					= 3;
	public static float AdmobLowCPM					    = 1;

	public static float HoursBetweenOpenApps          = 16;
	public static float SecondsBetweenInterstitials   = 180;
	public static float HoursBetweenStartMatches      = 192; //8 dias

	/// <summary>
	/// One list per JSON array key. Each load clears all six lists and refills them with the string
	/// values of the matching array, in array order and keeping duplicates.
	/// </summary>
	public static List<String> OpenAppConfig   =	new List<String>();
	public static List<String> LeftMatchConfig   =	new List<String>();
	public static List<String> ContinueMatchConfig = new List<String>();
	public static List<String> ReMatchSingleConfig   = new List<String>();
	public static List<String> ReMatchMultiConfig   = new List<String>();
	public static List<String> StartMatchConfig   =	new List<String>();

    /// <summary>
    /// Needed only as the MonoBehaviour that hosts the download coroutine. debugEnabled gates every
    /// Debug.Log below except the exception log.
    /// </summary>
    AdsManager adsManager;
    bool debugEnabled;
    string tag = string.Empty;

    public CPMmanager(AdsManager adsManager, string tag = "CPMmanager", bool debugEnabled = false)
    {
        this.adsManager = adsManager;
        this.debugEnabled = debugEnabled;
        this.tag = tag;

		// An empty result means no config was ever cached, so the defaults are left as they are.
		String lastConfig = BetterPrefs.GetString (LAST_CONFIG, string.Empty);

		if (lastConfig != string.Empty) {
			BetterPrefs.SetString (LAST_CONFIG, lastConfig, true);

			// The lists are static, so clearing them first stops entries from piling up when the
			// constructor runs more than once.
			OpenAppConfig.Clear ();
			StartMatchConfig.Clear ();
			LeftMatchConfig.Clear ();
			ContinueMatchConfig.Clear ();
			ReMatchSingleConfig.Clear ();
			ReMatchMultiConfig.Clear ();

			JSONNode j = JSON.Parse (lastConfig);

			ArenaCPM = j ["arenaCPM"].AsFloat;
			if (debugEnabled) {
				Debug.Log (tag + " Read ARENA_CPM: " + ArenaCPM);
			}

			OguryCPM = j ["oguryCPM"].AsFloat;
			if (debugEnabled) {
				Debug.Log (tag + " Read OGURY_CPM: " + OguryCPM);
			}
			AdmobHighCPM = j ["admobHighCPM"].AsFloat;
			if (debugEnabled) {
				Debug.Log (tag + " Read ADMOB_HIGHCPM: " + AdmobHighCPM);
			}
			AdmobLowCPM = j ["admobLowCPM"].AsFloat;
			if (debugEnabled) {
				Debug.Log (tag + " Read ADMOB_LOWCPM: " + AdmobLowCPM);
			}
			AdmobMediumCPM = j ["admobMediumCPM"].AsFloat;
			if (debugEnabled) {
				Debug.Log (tag + " Read ADMOB_MEDIUMCPM: " + AdmobMediumCPM);
			}

			HoursBetweenOpenApps = j ["HoursBetweenOpenApps"].AsFloat;
			if (debugEnabled) {
				Debug.Log (tag + " Read HoursBetweenOpenApps: " + HoursBetweenOpenApps);
			}
			SecondsBetweenInterstitials = j ["SecondsBetweenInterstitials"].AsFloat;
			if (debugEnabled) {
				Debug.Log (tag + " Read SecondsBetweenInterstitials: " + SecondsBetweenInterstitials);
			}

			HoursBetweenStartMatches = j ["HoursBetweenStartMatches"].AsFloat;
			if (debugEnabled) {
				Debug.Log (tag + " Read HoursBetweenStartMatches: " + HoursBetweenStartMatches);
			}

			JSONArray oac = j ["OpenApp"].AsArray;
			foreach (JSONNode i in oac) {
				OpenAppConfig.Add (i.Value);
				if (debugEnabled) {
					Debug.Log (tag + " OpenApp Reading " + i.Value);
				}
			}

			JSONArray lm = j ["LeftMatch"].AsArray;
			foreach (JSONNode i in lm) {
				LeftMatchConfig.Add(i.Value);
				if (debugEnabled) {
					Debug.Log (tag + " LeftMatch Reading " + i.Value);
				}
			}

			JSONArray cm = j ["ContinueMatch"].AsArray;
			foreach (JSONNode i in cm) {              
				ContinueMatchConfig.Add (i.Value);
				if (debugEnabled) {
					Debug.Log (tag + " ContinueMatch Reading " + i.Value);
				}
			}

			JSONArray rmm = j ["ReMatchMulti"].AsArray;
			foreach (JSONNode i in rmm) {              
				ReMatchMultiConfig.Add (i.Value);
				if (debugEnabled) {
					Debug.Log (tag + " ReMatchMulti Reading " + i.Value);
				}
			}

			JSONArray rm = j ["ReMatchSingle"].AsArray;
			foreach (JSONNode i in rm) {              
				ReMatchSingleConfig.Add (i.Value);
				if (debugEnabled) {
					Debug.Log (tag + " ReMatchSingle Reading " + i.Value);
				}
			}

			JSONArray sm = j ["StartMatch"].AsArray;
			foreach (JSONNode i in sm) {
				StartMatchConfig.Add (i.Value);
				if (debugEnabled) {
					Debug.Log (tag + " StartMatch Reading " + i.Value);
				}
			}
		}

    }

    public void getCPMs()
    {

        // With no AdsManager there is nothing to host the coroutine, so the call silently does
        // nothing.
        if (adsManager != null)
        {
            adsManager.StartCoroutine(LoadCPMs());
        }
    }

    IEnumerator LoadCPMs()
    {

        WWW w = new WWW(cpmURL);
        yield return w;

        // A request error or an empty body leaves all current values untouched.
        if (string.IsNullOrEmpty(w.error)) {
			if (!string.IsNullOrEmpty (w.text)) {
				try {
				
					if (debugEnabled) {
						Debug.Log (tag + " LoadCPMs: " + w.text);
					}

					// The lists are cleared before parsing. If reading throws partway, the catch
					// below leaves them empty or partly refilled, and some floats may already be
					// replaced.
					OpenAppConfig.Clear ();
					StartMatchConfig.Clear ();
					LeftMatchConfig.Clear ();
					ContinueMatchConfig.Clear ();
					ReMatchSingleConfig.Clear ();
					ReMatchMultiConfig.Clear ();

					JSONNode j = JSON.Parse (w.text);

					ArenaCPM = j ["arenaCPM"].AsFloat;
					if (debugEnabled) {
						Debug.Log (tag + " Read ARENA_CPM: " + ArenaCPM);
					}

					OguryCPM = j ["oguryCPM"].AsFloat;
					if (debugEnabled) {
						Debug.Log (tag + " Read OGURY_CPM: " + OguryCPM);
					}
					AdmobHighCPM = j ["admobHighCPM"].AsFloat;
					if (debugEnabled) {
						Debug.Log (tag + " Read ADMOB_HIGHCPM: " + AdmobHighCPM);
					}
					AdmobLowCPM = j ["admobLowCPM"].AsFloat;
					if (debugEnabled) {
						Debug.Log (tag + " Read ADMOB_LOWCPM: " + AdmobLowCPM);
					}
					AdmobMediumCPM = j ["admobMediumCPM"].AsFloat;
					if (debugEnabled) {
						Debug.Log (tag + " Read ADMOB_MEDIUMCPM: " + AdmobMediumCPM);
					}

					HoursBetweenOpenApps = j ["HoursBetweenOpenApps"].AsFloat;
					if (debugEnabled) {
						Debug.Log (tag + " Read HoursBetweenOpenApps: " + HoursBetweenOpenApps);
					}
					SecondsBetweenInterstitials = j ["SecondsBetweenInterstitials"].AsFloat;
					if (debugEnabled) {
						Debug.Log (tag + " Read SecondsBetweenInterstitials: " + SecondsBetweenInterstitials);
					}

					HoursBetweenStartMatches = j ["HoursBetweenStartMatches"].AsFloat;
					if (debugEnabled) {
						Debug.Log (tag + " Read HoursBetweenStartMatches: " + HoursBetweenStartMatches);
					}

					JSONArray oac = j ["OpenApp"].AsArray;
					foreach (JSONNode i in oac) {
						OpenAppConfig.Add (i.Value);
						if (debugEnabled) {
							Debug.Log (tag + " OpenApp Reading " + i.Value);
						}
					}

					JSONArray lm = j ["LeftMatch"].AsArray;
					foreach (JSONNode i in lm) {
						LeftMatchConfig.Add (i.Value);
						if (debugEnabled) {
							Debug.Log (tag + " LeftMatch Reading " + i.Value);
						}
					}

					JSONArray cm = j ["ContinueMatch"].AsArray;
					foreach (JSONNode i in cm) { 
						ContinueMatchConfig.Add (i.Value);
						if (debugEnabled) {
							Debug.Log (tag + " ContinueMatch Reading " + i.Value);
						}
					}

					JSONArray rmm = j ["ReMatchMulti"].AsArray;
					foreach (JSONNode i in rmm) { 
						ReMatchMultiConfig.Add (i.Value);
						if (debugEnabled) {
							Debug.Log (tag + " ReMatchMulti Reading " + i.Value);
						}
					}

					JSONArray rm = j ["ReMatchSingle"].AsArray;
					foreach (JSONNode i in rm) { 
						ReMatchSingleConfig.Add (i.Value);
						if (debugEnabled) {
							Debug.Log (tag + " ReMatchSingle Reading " + i.Value);
						}
					}

					JSONArray sm = j ["StartMatch"].AsArray;
					foreach (JSONNode i in sm) {
						StartMatchConfig.Add (i.Value);
						if (debugEnabled) {
							Debug.Log (tag + " StartMatch Reading " + i.Value);
						}
					}

					// Written last, so only a config whose every step succeeded is cached for the
					// next constructor run.
					BetterPrefs.SetString (LAST_CONFIG, w.text, true);
				} catch (Exception e) {
					// Exceptions are only logged, whatever debugEnabled is set to, and the
					// coroutine then ends without a retry.
					Debug.Log (tag + " Exception: " + e.Message);

				}
			}
		}
	}
}
