/*
 * Runs the screen for a pack of sixteen ordered challenges, numbered 0 to 15. OnEnable shows
 * either the challenge card or a purchase offer, depending on whether the user owns PACK_ID. The
 * challenge card is drawn from the stored progress count taken modulo 17, where 16 means every
 * challenge is done. Play starts only the current challenge: it saves the player's game settings,
 * replaces them with the challenge rules and opens a single-player game. CheckObjective then
 * judges hands and matches through shared static state (currentProgress, the counters, lastStart,
 * lastResult). ResetData puts the saved settings back when the screen is enabled again.
 */
using GameAnalyticsSDK.GA_Progression;
using System;
using System.Collections;
using System.Collections.Generic;
using Daltebex.Dynamo;
using UnityEngine;
using static VelteVioInApp;

public class StorieNatale : MonoBehaviour
{
	/// <summary>
	/// Pack key used for the ownership check, the purchase, restart reports and progress reports.
	/// </summary>
	public const string PACK_ID = "n15";

	/// <summary>
	/// Sprite names for a row's icon: locked (a later group), unlocked (the current group) and
	/// done.
	/// </summary>
	private const string CHALLENGE_LOCKED="bloccato";
	private const string CHALLENGE_UNLOCKED = "sfondo_arancio_personaggio";
	private const string CHALLENGE_DONE = "sfondo_blu_personaggio";

	/// <summary>
	/// Set once the start of challenge 0 has been reported. Restart clears it so that the next
	/// Play(0) reports the start again.
	/// </summary>
	private const string PREF_KEY_REPORTED_START = "pref_rep_start_n15";

	/// <summary>
	/// Keys holding the player's own settings while a challenge overrides them. A missing key reads
	/// as -1, meaning nothing is saved.
	/// </summary>
	private const string PREF_KEY_OLD_AI = "pref_old_ai";
	private const string PREF_KEY_OLD_NAPOLA = "pref_old_napola";
	private const string PREF_KEY_OLD_REBELLO = "pref_old_rebello";
	private const string PREF_KEY_OLD_ASSOPIGLIA = "pref_old_asso";

	/// <summary>
	/// Default of 30 ad-free days. SetOffer replaces it, and Buy passes it to AddPurchase.
	/// </summary>
	private int adsDays = 30;
	/// <summary>
	/// Read by SetOffer: a non-empty offerSKU picks a store product or the special "free_sku" item.
	/// Otherwise the default VIP SKU is used. An offerDays above 0 overrides the default day count.
	/// </summary>
	public static string offerSKU = null;
	public static int offerDays = -1;

	/// <summary>
	/// Maps the running challenge to one of six sprites, three challenges per group. For example,
	/// progress 7 gives floor(7/3) = 2, so "3_befana". Group 5 only holds challenge 15. Returns
	/// null when no challenge is running (-1) or the value is above 15.
	/// </summary>
	public static string GetObjectiveSprite()
	{
		if (currentProgress <0 || currentProgress>15)
		{
			return null;
		}
		int chall = Mathf.Clamp(Mathf.FloorToInt(currentProgress / 3f), 0, 5);
		switch (chall)
		{
			case 0:
				{
					return "1_pinguino";
				}
			case 1:
				{
					return "2_folletto";
				}
			case 2:
				{
					return "3_befana";
				}
			case 3:
				{
					return "4_orso";
				}
			case 4:
				{
					return "5_pupazzo";
				}
			case 5:
				{
					return "6_grinch";
				}
		}
		return null;
	}

	/// <summary>
	/// Saved AI level in the range 0..2. Assigning any out-of-range value, such as -1, deletes the
	/// key, so the getter then returns -1.
	/// </summary>
	private static int oldAILevel
	{
		get
		{
			return BetterPrefs.GetInt(PREF_KEY_OLD_AI, -1);
		}

		set
		{
			if (value < 0 || value >2)
			{
				if (BetterPrefs.HasKey(PREF_KEY_OLD_AI))
				{
					BetterPrefs.DeleteKey(PREF_KEY_OLD_AI);
				}
			}else
			{ BetterPrefs.SetInt(PREF_KEY_OLD_AI, value, false); }
		}
	}

	/// <summary>
	/// Saved flag stored as 0 or 1. Any other assigned value deletes the key, and the getter then
	/// returns -1. The next two properties follow the same rule.
	/// </summary>
	private static int oldNapola
	{
		get
		{
			return BetterPrefs.GetInt(PREF_KEY_OLD_NAPOLA, -1);
		}

		set
		{
			if (value < 0 || value > 1)
			{
				if (BetterPrefs.HasKey(PREF_KEY_OLD_NAPOLA))
				{
					BetterPrefs.DeleteKey(PREF_KEY_OLD_NAPOLA);
				}
			}
			else
			{ BetterPrefs.SetInt(PREF_KEY_OLD_NAPOLA, value, false); }
		}
	}

	private static int oldReBello
	{
		get
		{
			return BetterPrefs.GetInt(PREF_KEY_OLD_REBELLO, -1);
		}

		set
		{
			if (value < 0 || value > 1)
			{
				if (BetterPrefs.HasKey(PREF_KEY_OLD_REBELLO))
				{
					BetterPrefs.DeleteKey(PREF_KEY_OLD_REBELLO);
				}
			}
			else
			{ BetterPrefs.SetInt(PREF_KEY_OLD_REBELLO, value, false); }
		}
	}

	private static int oldAssoPigliatutto
	{
		get
		{
			return BetterPrefs.GetInt(PREF_KEY_OLD_ASSOPIGLIA, -1);
		}

		set
		{
			if (value < 0 || value > 1)
			{
				if (BetterPrefs.HasKey(PREF_KEY_OLD_ASSOPIGLIA))
				{
					BetterPrefs.DeleteKey(PREF_KEY_OLD_ASSOPIGLIA);
				}
			}
			else
			{ BetterPrefs.SetInt(PREF_KEY_OLD_ASSOPIGLIA, value, false); }
		}
	}

	/// <summary>
	/// Writes back only the saved values that are in range, then clears the saved copies. Clearing
	/// them stops a later call from overwriting settings the player has changed since. It also
	/// clears the challenge counters and sets currentProgress to -1, meaning no challenge is
	/// running. OnEnable calls it, so returning to this screen undoes the overrides made by Play.
	/// </summary>
	public static void ResetData()
	{
		StorieNatale.lastStart = DateTime.Now;
		if (oldAILevel>=0 && oldAILevel<=2)
		{
			BetterPrefs.SetInt("AILevel", oldAILevel, true);
		}

		if (oldNapola >= 0 && oldNapola <= 1)
		{
			BetterPrefs.SetBool("Napola", oldNapola ==1, true);
		}

		if (oldReBello >= 0 && oldReBello <= 1)
		{
			BetterPrefs.SetBool("ReBello", oldReBello == 1, true);
		}

		if (oldAssoPigliatutto >= 0 && oldAssoPigliatutto <= 1)
		{
			BetterPrefs.SetBool("AssoPigliatutto", oldAssoPigliatutto == 1, true);
		}
		oldAILevel = -1;
		oldNapola = -1;
		oldReBello = -1;
		oldAssoPigliatutto = -1;

		currentSubProgressMatchesWon = 0;
		currentSubprogressScope = 0;
		currentObjectiveMatchesWon = 0;
		currentObjectiveScope = 0;
		currentProgress = -1;
	}

	/// <summary>
	/// Hides the Retry object, then after the delay shows it only if progress is 16, the highest
	/// value after the modulo 17 in OnEnable.
	/// </summary>
	IEnumerator ActivateRetry(GameObject obj, int progress, float delay)
	{
		obj.SetActive(false);
		yield return new WaitForSeconds(delay);
		obj.SetActive(progress >= 16);
	}

	/// <summary>
	/// Drops the user-loaded subscription so a disabled screen is not redrawn.
	/// </summary>
	private void OnDisable()
	{
		IAPDBManager.OnUserLoaded -= OnEnable;
	}

	/// <summary>
	/// Removing the handler before adding it keeps a single subscription however often this runs.
	/// Buy, Restore and Restart also call it directly to redraw.
	/// </summary>
	void OnEnable() {
		IAPDBManager.OnUserLoaded -= OnEnable;
		IAPDBManager.OnUserLoaded += OnEnable;
		ResetData();
		lastResult = null;


		// "Y" is the owned-pack view and "N" is the purchase view. Exactly one of the two is
		// shown.
		GameObject active = transform.Find("Container/Y").gameObject;
		GameObject deactive = transform.Find("Container/N").gameObject;
		bool valid = IAPDBManager.UserHasPack(PACK_ID);
		active.SetActive(valid);
		deactive.SetActive(!valid);

		if (valid)
		{
			UIProgressBar completionBar = active.transform.Find("Card/Completion/Bar").GetComponent<UIProgressBar>();
			Transform scrollView = active.transform.Find("Card/Scroll View");
			Transform complete = active.transform.Find("Card/Complete");
			UIScrollView scroll = scrollView.GetComponent<UIScrollView>();
			scroll.ResetPosition();
			// Modulo 17 keeps the value between 0 and 16, so a stored 20 reads as 3. A value of 16
			// means all challenges are complete.
			int progress = IAPDBManager.thisDevice.progressN15 % 17;
			// Dividing by 15 puts challenge 15 at a full bar.
			completionBar.value = progress / 15f;
			int chall = Mathf.Clamp(Mathf.FloorToInt(progress / 3f), 0, 5);
			UITexture pic = active.transform.Find("Card/Completion/Bar/Thumb/Pointer/Pic").GetComponent<UITexture>();

			StartCoroutine(ActivateRetry(active.transform.Find("Retry").gameObject, progress, 2f));

			// Without a local social profile, "-" is passed as the picture source.
			SocialProfile sp = UsersManager.PreferredLocalSocialData();
			string pAS = "-";
			if (sp != null)
			{
				pAS = StorageUser.SafeGet(sp.pic);
			}
			StartCoroutine(UIManager.Instance.FillTexture(pic, pAS));

			// Only 16 passes this test. The list is replaced by the completion panel with the
			// player's picture and best time.
			if (progress > 15)
			{
				scrollView.gameObject.SetActive(false);
				complete.gameObject.SetActive(true);

				StartCoroutine(UIManager.Instance.FillTexture(complete.Find("Winner/Pic/Image").GetComponent<UITexture>(), pAS));
				complete.Find("Winner/Time").GetComponent<UILabel>().text = string.Format("{0}:\n{1}", LocalizationManager.GetString("tempoImpiegato"), LeaderboardPanel.FormatVIPLeaderboardScore(IAPDBManager.thisDevice.bestScoreN15));
			}
			else
			{
				scrollView.gameObject.SetActive(true);
				if (complete!=null)
				{
					complete.gameObject.SetActive(false);
				}
				// Each row is named by its challenge index t, and rows whose names aren't integers
				// are skipped. Rows in the current group are shown as done, current or upcoming.
				// Rows in earlier groups are shown as done, and rows in later groups as locked.
				// For example, at progress 7 (group 2): rows 0 to 6 are done, row 7 is playable
				// and scrolled into view, row 8 is unlocked but disabled, and rows 9 to 15 are
				// locked.
				for (int i = 0; i < scrollView.childCount; i++)
				{
					Transform ch = scrollView.GetChild(i);
					int t;
					if (int.TryParse(ch.name, out t) == false)
					{
						continue;
					}
					int pointchall = Mathf.FloorToInt(t / 3f);
					if (pointchall == chall)
					{
						if (t == progress)
						{
							ch.Find("Icon").GetComponent<UISprite>().spriteName = CHALLENGE_UNLOCKED;
							ch.Find("Icon/Sprite").gameObject.SetActive(true);
							UIPanel panel = scrollView.GetComponent<UIPanel>();
							// The offset brings the current row's Back widget to the top of the
							// clip region, using half the clip height and half the row height.
							// RestrictWithinBounds then pulls the view back if that overshoots the
							// content.
							Vector3 moverel = new Vector3(0, -ch.transform.localPosition.y - panel.baseClipRegion.w / 2f + ch.Find("Back").GetComponent<UIWidget>().localSize.y / 2f, 0);
							scroll.MoveRelative(moverel);
							scroll.RestrictWithinBounds(true);

							ch.Find("Progress/Button").gameObject.SetActive(true);
							ch.Find("Progress/Button").GetComponent<UIButton>().isEnabled = true;
						}
						else if (t > progress)
						{
							ch.Find("Icon").GetComponent<UISprite>().spriteName = CHALLENGE_UNLOCKED;
							ch.Find("Icon/Sprite").gameObject.SetActive(true);
							ch.Find("Progress/Button").gameObject.SetActive(true);
							ch.Find("Progress/Back").GetComponent<UISprite>().fillAmount = 0;
							ch.Find("Progress/Button").GetComponent<UIButton>().isEnabled = false;
						}
						else
						{
							ch.Find("Icon").GetComponent<UISprite>().spriteName = CHALLENGE_DONE;
							ch.Find("Icon/Sprite").gameObject.SetActive(true);
							ch.Find("Progress/Back").GetComponent<UISprite>().fillAmount = 1;
							ch.Find("Progress/Button").gameObject.SetActive(false);
						}
					}
					else if (pointchall < chall)
					{
						ch.Find("Icon").GetComponent<UISprite>().spriteName = CHALLENGE_DONE;
						ch.Find("Icon/Sprite").gameObject.SetActive(true);
						ch.Find("Progress/Back").GetComponent<UISprite>().fillAmount = 1;
						ch.Find("Progress/Button").gameObject.SetActive(false);
					}
					else
					{
						ch.Find("Icon").GetComponent<UISprite>().spriteName = CHALLENGE_LOCKED;
						ch.Find("Icon/Sprite").gameObject.SetActive(false);
						ch.Find("Progress/Back").GetComponent<UISprite>().fillAmount = 0;
						ch.Find("Progress/Button").gameObject.SetActive(true);
						ch.Find("Progress/Button").GetComponent<UIButton>().isEnabled = false;
					
					}

					// Picks the default description by challenge kind, then replaces it with a
					// locked text for later groups or with the row's own "obj" text (newlines
					// flattened) for finished rows.
					string descText = string.Empty;
					switch (t)
					{
						case 0:
							{
								descText = LocalizationManager.GetString("sfidaD1");
								break;
							}
						case 2:
						case 3:
						case 4:
						case 6:
						case 7:
						case 9:
						case 10:
						case 12:
						case 13:
							{
								descText = LocalizationManager.GetString("sfidaDobj");
								break;
							}
						case 1:
						case 5:
						case 8:
						case 11:
						case 14:
						case 15:
							{
								descText = LocalizationManager.GetString("sfidaDsuper");
								break;
							}
					}
					
					if (pointchall > chall)
					{
						descText = LocalizationManager.GetString("sfidaDlocked");
					}
					else if (t<progress)
					{
						descText = LocalizationManager.GetString("obj" + t).Replace("\n", " ");

					}
					ch.Find("Description").GetComponent<UILabel>().text = descText;
				}

			}

		}
		else
		{
			// The Restore button is shown only on iPhone, matching the early return in Restore.
			deactive.transform.Find("Restore").gameObject.SetActive(Application.platform == RuntimePlatform.IPhonePlayer);

			StartCoroutine(SetOffer(deactive.transform.Find("Card")));
		}
	}

	/// <summary>
	/// Disables the buy button and shows a spinner while it polls each frame until the IAP manager
	/// is initialised and has a non-empty product list. If neither the requested offer nor the
	/// default SKU is found, the button stays disabled with the spinner showing.
	/// </summary>
	IEnumerator SetOffer(Transform card)
	{

		UIButton btn = card.Find("Button").GetComponent<UIButton>();
		GameObject spn = card.Find("Button/Spinner").gameObject;
		UILabel lbl = card.Find("Button/Label").GetComponent<UILabel>();
		btn.isEnabled = false;
		lbl.text = string.Empty;
		spn.SetActive(true);
		Debug.Log("Wait IAP Manager");
		while (IAPManager.Instance == null || IAPManager.Instance.InitDone == false || IAPManager.Instance.IAPinstance == null || IAPManager.Instance.IAPinstance.productList == null || IAPManager.Instance.IAPinstance.productList.Count == 0)
		{
			yield return null;
		}
		selectedOffer = null;
		Debug.Log("Got IAP, offer "+offerSKU);
		if (string.IsNullOrEmpty(offerSKU) == false)
		{
			// "free_sku" builds a zero-priced item locally instead of looking it up in the store
			// list.
			if (offerSKU == "free_sku")
			{
				selectedOffer = new VelteVioItem();
				selectedOffer.currency = string.Empty;
				selectedOffer.price = 0;
				selectedOffer.priceString = "GRATIS";
				selectedOffer.name = "off";
				selectedOffer.sku = "free_sku";
			}
			else
			{
				foreach (var v in IAPManager.Instance.IAPinstance.productList)
				{
					if (v.sku == offerSKU)
					{
						selectedOffer = v;
						Debug.Log("Offer data found");
						break;
					}
				}
			}
		}

		// Falls back to the default VIP product when offerSKU was empty or not found in the store
		// list.
		if (selectedOffer == null)
		{
			Debug.Log("Offer data not found, searching default");
			foreach (var v in IAPManager.Instance.IAPinstance.productList)
			{
				if (v.sku == AppLoader.DefaultVIPsku)
				{
					selectedOffer = v;
					Debug.Log("Default data found");
					break;
				}
			}
		}


		if (selectedOffer != null)
		{

			Debug.Log("Set data and enable " + selectedOffer);
			// For example, offerDays 0 or -1 gives AppLoader.DefaultVIPdays, and offerDays 60
			// gives 60.
			adsDays = offerDays > 0 ? offerDays : AppLoader.DefaultVIPdays;
			if (selectedOffer.sku == "free_sku")
			{
				lbl.text = selectedOffer.priceString;
			}
			else
			{
				lbl.text = string.Format("{0} {1}", LocalizationManager.GetString("aSoli"), selectedOffer.priceString);
			}
			card.Find("Extra").GetComponent<UILabel>().text = string.Format("{0} [i]{1} {2}[/i] {3}", LocalizationManager.GetString("eInPiu"), adsDays, LocalizationManager.GetString("giorni"), LocalizationManager.GetString("senzaPubblicita"));
			btn.isEnabled = true;
			spn.SetActive(false);
		}
	}

	/// <summary>
	/// Parameterless entry points, one per challenge row, each passing its index to Play.
	/// </summary>
	public void Play0()
	{
		Play(0);
	}

	public void Play1()
	{
		Play(1);
	}

	public void Play2()
	{
		Play(2);
	}

	public void Play3()
	{
		Play(3);
	}
	public void Play4()
	{
		Play(4);
	}
	public void Play5()
	{
		Play(5);
	}
	public void Play6()
	{
		Play(6);
	}
	public void Play7()
	{
		Play(7);
	}
	public void Play8()
	{
		Play(8);
	}
	public void Play9()
	{
		Play(9);
	}
	public void Play10()
	{
		Play(10);
	}
	public void Play11()
	{
		Play(11);
	}
	public void Play12()
	{
		Play(12);
	}
	public void Play13()
	{
		Play(13);
	}
	public void Play14()
	{
		Play(14);
	}
	public void Play15()
	{
		Play(15);
	}

	/// <summary>
	/// Buys selectedOffer. After a successful purchase, AddPurchase records the pack with adsDays,
	/// and its callback redraws every StorieNatale in UIElements.Storie and hides banners in both
	/// orientations. That callback only logs its own result. A failed purchase just closes the
	/// spinner.
	/// </summary>
	public void Buy()
	{
		UIManager.OpenSpinner(UIManager.SFIDE_SPINNER_ID, null, null);

		IAPManager.Instance.buyProduct(selectedOffer.sku, new Action<bool>((s1) =>
		{
			Debug.Log("purchase " + s1);
			if (s1)
			{
				IAPDBManager.AddPurchase(PACK_ID,adsDays,new Action<bool>((s)=> {
					Debug.Log("addpurchase " + s);

					UIManager.CloseSpinner(UIManager.SFIDE_SPINNER_ID);
					foreach (var v in UIElements.Storie)
					{
						if (v != null && v.GetComponent<StorieNatale>()!=null)
						{
							v.GetComponent<StorieNatale>().OnEnable();
						}
					}
					UIManager.HideBanners(ScreenHelper.ScreenOrientation.Portrait);
					UIManager.HideBanners(ScreenHelper.ScreenOrientation.Landscape);
				}));
			}
			else
			{
				UIManager.CloseSpinner(UIManager.SFIDE_SPINNER_ID);
			}
		}));
	}

	/// <summary>
	/// For each non-empty SKU reported by the restore callback, the pack is recorded with 0 ad days
	/// and every StorieNatale screen is redrawn.
	/// </summary>
	public void Restore()
	{
		if (Application.platform != RuntimePlatform.IPhonePlayer)
		{
			return;
		}

		UIManager.OpenSpinner(UIManager.SFIDE_SPINNER_ID, null, null);
		// Closes the spinner after 7 seconds even if the restore callback never reports a SKU.
		StartCoroutine(CloseSpinner(7));

		IAPManager.Instance.RestorePurchases(new Action<string>((sku) =>
		{
			if (string.IsNullOrEmpty(sku)==false)
			{
				IAPDBManager.AddPurchase(PACK_ID, 0, new Action<bool>((s) => {
					Debug.Log("addpurchase " + s);

					UIManager.CloseSpinner(UIManager.SFIDE_SPINNER_ID);
					foreach (var v in UIElements.Storie)
					{
						if (v != null && v.GetComponent<StorieNatale>() != null)
						{
							v.GetComponent<StorieNatale>().OnEnable();
						}
					}
				}));
			}
		}));
	}

	/// <summary>
	/// Closes the shared challenge spinner after the given delay. Restore uses it as a timeout.
	/// </summary>
	IEnumerator CloseSpinner(float delay)
	{
		yield return new WaitForSeconds(delay);
		UIManager.CloseSpinner(UIManager.SFIDE_SPINNER_ID);


	}

	public void Leaderboard()
	{
		UIManager.Instance.LeaderboardsAbbandoni();
	}

	/// <summary>
	/// The restart report's result is ignored. Clearing the start flag before OnEnable lets the
	/// next Play(0) report a start again.
	/// </summary>
	public void Restart()
	{
		IAPDBManager.ReportRestart(PACK_ID, new Action<bool>((s) =>
		{

		}));
		BetterPrefs.SetBool( PREF_KEY_REPORTED_START, false, true );
		OnEnable();
	}

	/// <summary>
	/// Chosen by SetOffer and read by Buy for the SKU to purchase.
	/// </summary>
	private VelteVioInApp.VelteVioItem selectedOffer
	{
		get; set;
	}

	/// <summary>
	/// Start time of the current challenge. CheckObjective uses it for the elapsed seconds sent to
	/// analytics.
	/// </summary>
	private static DateTime lastStart = DateTime.Now;
	/// <summary>
	/// Win streak for challenges 2, 7 and 12. CheckObjective increments it on a win and zeroes it
	/// on a loss.
	/// </summary>
	public static int currentSubProgressMatchesWon = 0;
	/// <summary>
	/// Compared against a threshold in CheckObjective. Within this class it is only reset to 0.
	/// </summary>
	public static int currentSubprogressScope = 0;
	/// <summary>
	/// Target values written by Play for each challenge and cleared by ResetData. This class never
	/// reads them.
	/// </summary>
	public static int currentObjectiveMatchesWon = 0;
	public static int currentObjectiveScope = 0;

	/// <summary>
	/// Returns at once unless progress equals the stored progress, so only the current challenge
	/// can start. The current settings are saved before they are overwritten. Reversing that order
	/// would save the challenge rules as the player's own.
	/// </summary>
	void Play(int progress)
	{
		if (IAPDBManager.thisDevice.progressN15 % 17 != progress)
		{
			return;
		}
		lastStart = DateTime.Now;
		Anal.LogEvent("Sfida Natale", (progress + 1).ToString(), "Inizio", (long)0);
		Anal.LogGAProgress(GA_ProgressionStatus.GAProgressionStatusStart, string.Format("Natale {0}", progress + 1));
		lastResult = null;
		currentSubProgressMatchesWon = 0;
		currentSubprogressScope = 0;
		currentProgress = progress;

		
		// Targets per challenge: 2 takes 2 wins, 4 takes scope 1, 7 takes 3 wins, 9 takes scope 2,
		// 12 takes 2 wins and scope 1, 15 takes scope 3. Every other challenge gets zeros.
		switch (currentProgress)
		{
			case 2:
				{
					currentObjectiveMatchesWon = 2;
					currentObjectiveScope = 0;
					break;
				}
			case 4:
				{
					currentObjectiveMatchesWon = 0;
					currentObjectiveScope = 1;
					break;
				}
			case 7:
				{
					currentObjectiveMatchesWon = 3;
					currentObjectiveScope = 0;
					break;
				}
			case 9:
				{
					currentObjectiveMatchesWon = 0;
					currentObjectiveScope = 2;
					break;
				}
			case 12:
				{
					currentObjectiveMatchesWon = 2;
					currentObjectiveScope = 1;
					break;
				}
			case 15:
				{
					currentObjectiveMatchesWon = 0;
					currentObjectiveScope = 3;
					break;
				}
			default:
				{
					currentObjectiveMatchesWon = 0;
					currentObjectiveScope = 0;
					break;
				}
		}
		

		// A missing "AILevel" is saved as 1.
		oldAILevel = BetterPrefs.GetInt("AILevel", 1);
		oldNapola = BetterPrefs.GetBool("Napola") ? 1 : 0;
		oldReBello = BetterPrefs.GetBool("ReBello") ? 1 : 0;
		oldAssoPigliatutto = BetterPrefs.GetBool("AssoPigliatutto") ? 1 : 0;

		// Set rules for chall
		int ia = 0;
		// AI level by challenge: 0 to 5 use level 0, 6 to 11 use level 1, and 12 to 15 use level
		// 2. The three rule flags below are turned off for every challenge.
		if (progress <= 5)
		{
			ia = 0;
		}
		else if (progress <= 11)
		{
			ia = 1;
		}
		else
		{
			ia = 2;
		}
		BetterPrefs.SetInt("AILevel", ia);
		BetterPrefs.SetBool("Napola", false);
		BetterPrefs.SetBool("ReBello", false);
		BetterPrefs.SetBool("AssoPigliatutto", false);
		UIManager.Instance.SinglePlayer2();

		// The start is reported only for challenge 0, and only until the flag is set. The callback
		// sets the flag whatever the report's result.
		if (progress == 0 && !BetterPrefs.GetBool( PREF_KEY_REPORTED_START, false ))
		{
			IAPDBManager.ReportStart("s_n15",AppLoader.SafeNow.Ticks,new Action<bool>((res)=>{
				BetterPrefs.SetBool( PREF_KEY_REPORTED_START, true, true );
			}));
		}
	}

	/// <summary>
	/// Non-negative values are read modulo 17, so a stored 20 reads as 3. Negative values, such as
	/// -1 for "no challenge", pass through unchanged.
	/// </summary>
	public static int currentProgress
	{
		get
		{
			if (_currentProgress < 0)
			{
				return _currentProgress;
			}
			return _currentProgress % 17;
		}

		set { _currentProgress = value; }
	}

	static int _currentProgress = -1;
	/// <summary>
	/// Outcome of the last CheckObjective call: true for passed, false for failed, null for
	/// undecided. OnEnable and Play clear it.
	/// </summary>
	public static bool? lastResult = null;

	/// <summary>
	/// Decides the running challenge from one hand or match result, where a null wonMatch means the
	/// match is undecided. Challenges 0, 1, 5, 8, 11 and 14 return wonMatch. Challenges 3, 6, 10
	/// and 13 need the hand won with a card of the given ID among the team's taken cards, so any
	/// other hand returns false. Challenges 4, 9 and 15 need a won match and the scope counter at a
	/// threshold. Challenges 2, 7 and 12 count consecutive wins. For challenge 7, three wins give
	/// null, null and then true, while a loss gives false and zeroes the streak. Any other value of
	/// currentProgress gives false.
	/// </summary>
	public static void CheckObjective(bool wonHand, bool? wonMatch, Team myTeam)
	{

		bool? ret = false;
		switch (StorieNatale.currentProgress)
		{
			case 0:
				{
					ret = wonMatch;
					break;
				}
			case 1:
				{
					ret = wonMatch;
					break;
				}
			case 2:
				{
					if (wonMatch == null)
					{
						ret = null;
					}
					else
					{
						if (wonMatch == false)
						{
							currentSubProgressMatchesWon = 0;
							ret = false;
						}
						else
						{
							currentSubProgressMatchesWon++;
							if (currentSubProgressMatchesWon >= 2)
							{
								ret = true;
							}
							else
							{
								ret = null;
							}
						}
					}
					break;
				}
			case 3:
				{
					ret = wonHand && Card.ListContainsID(myTeam.Taken, 0);
					break;
				}
			case 4:
				{
					if (wonMatch == null)
					{
						ret = null;
					}
					else
					{
						ret = wonMatch == true && currentSubprogressScope > 0;
					}
					break;
				}
			case 5:
				{
					ret = wonMatch;
					break;
				}
			case 6:
				{
					ret = wonHand && Card.ListContainsID(myTeam.Taken, 10);
					break;
				}
			case 7:
				{
					if (wonMatch == null)
					{
						ret = null;
					}
					else
					{
						if (wonMatch == false)
						{
							currentSubProgressMatchesWon = 0;
							ret = false;
						}
						else
						{
							currentSubProgressMatchesWon++;
							if (currentSubProgressMatchesWon >= 3)
							{
								ret = true;
							}
							else
							{
								ret = null;
							}
						}
					}
					break;
				}
			case 8:
				{
					ret = wonMatch;
					break;
				}
			case 9:
				{
					if (wonMatch == null)
					{
						ret = null;
					}
					else
					{
						ret = wonMatch == true && currentSubprogressScope > 1;
					}
					break;
				}
			case 10:
				{
					ret = wonHand && Card.ListContainsID(myTeam.Taken, 20);

					break;
				}
			case 11:
				{
					ret = wonMatch;
					break;
				}
			case 12:
				{
					if (wonMatch == null)
					{
						ret = null;
					}
					else
					{
						if (wonMatch == false)
						{
							currentSubProgressMatchesWon = 0;
							ret = false;
						}
						else
						{
							currentSubProgressMatchesWon++;
							if (currentSubProgressMatchesWon >= 2)
							{
								// The two-win streak alone is not enough: the scope counter must
								// also be at least 2.
								ret = currentSubprogressScope > 1;
							}
							else
							{
								ret = null;
							}
						}
					}
					break;
				}
			case 13:
				{
					ret = wonHand && Card.ListContainsID(myTeam.Taken, 30);
					break;
				}
			case 14:
				{
					ret = wonMatch;
					break;
				}
			case 15:
				{
					if (wonMatch == null)
					{
						ret = null;
					}
					else
					{
						ret = wonMatch == true && !(currentSubprogressScope < 3);
					}
					break;
				}
			default:
				{
					ret = false;
					break;
				}

		}


		// A null result logs nothing and only updates lastResult. A true result reports completion
		// with the elapsed seconds and stores the device progress plus one. A false result reports
		// failure and zeroes both counters.
		if (ret != null)
		{
			if (ret == true)
			{
				Anal.LogEvent("Sfida Natale", (StorieNatale.currentProgress + 1).ToString(), "Fine", (long)Mathf.RoundToInt((float)(DateTime.Now - lastStart).TotalSeconds));
				Anal.LogGAProgress(GA_ProgressionStatus.GAProgressionStatusComplete, string.Format("Natale {0}", StorieNatale.currentProgress + 1));
				// The new value comes from the device progress, not from currentProgress. Once it
				// reaches 16 modulo 17, meaning the last challenge is done, the score is also
				// sent.
				IAPDBManager.ReportProgress(PACK_ID, IAPDBManager.thisDevice.progressN15 + 1, delegate (bool res)
				{
					if (IAPDBManager.thisDevice != null && IAPDBManager.thisDevice.progressN15 % 17 > 15)
					{
						IAPDBManager.SendScore("b_n15");
					}
				});
			}
			else
			{
				Anal.LogEvent("Sfida Natale", (StorieNatale.currentProgress + 1).ToString(), "Fallita", (long)Mathf.RoundToInt((float)(DateTime.Now - lastStart).TotalSeconds));
				Anal.LogGAProgress(GA_ProgressionStatus.GAProgressionStatusFail, string.Format("Natale {0}", StorieNatale.currentProgress + 1));
				StorieNatale.currentSubProgressMatchesWon = 0;
				StorieNatale.currentSubprogressScope = 0;
			}
		}
		// Stored on every call, including null, for code that reads the outcome after the hand or
		// match.
		StorieNatale.lastResult = ret;

	}

	/// <summary>
	/// Opens the share window with the localized "sfideShare" text.
	/// </summary>
	public void Share()
	{
		UIManager.ForceShareText = LocalizationManager.GetString("sfideShare");
		UIManager.Instance.OpenShareWindow();
	}
}
