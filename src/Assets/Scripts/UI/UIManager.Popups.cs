/*
 * Drives the menu's popups, overlays and page changes for the UIManager singleton: match and
 * multiplayer setup, social network link and unlink, invites, toasts, errors, confirmations, info
 * and link popups, spinners, tournaments, in-game settings and the share window. Most UI is held
 * as several copies in UIElements, and each method writes the same text or state to every copy.
 * Transitions are started by setting a tween group number on a shared tween and playing it. Static
 * flags such as ShowingInvitePopup, ShowingToast, stopShowT and shareOpen carry state between the
 * coroutines and button handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using UnityEngine;
using Facebook.Unity;

public partial class UIManager : BetterMonoBehaviour<UIManager>
{
	/// <summary>
	/// Shows the start-match spinner, updates the home interstitial counter, fills in slot 1 of the
	/// multi-match data when it is still zero, then starts a single-player match with n players.
	/// </summary>
	private IEnumerator GoToSinglePlayerMatch(int n)
	{
		OpenSpinner(START_MATCH_SPINNER_ID);

		// A stored value below zero, including the default of -1, skips the whole interstitial
		// check. For example, a threshold of 3 and a counter of 3 with an interstitial ready
		// resets the counter to 0.
		int hIval = BetterPrefs.GetInt("HomeInterstitial", -1);

		if (hIval >= 0)
		{
			if (BetterPrefs.GetInt("LastHomeInterstitial", 0) >= hIval && AdsManager.Instance.isInterstitialReady())
			{
				BetterPrefs.SetInt("LastHomeInterstitial", 0);

				if (!AdsManager.gotPresageAtStart)
				{
					// Waits about one second of level time, one frame at a time, before the match
					// setup continues.
					float t = Time.timeSinceLevelLoad;
					while (Time.timeSinceLevelLoad - t < 1f)
					{
						yield return null;
					}
				}
			}
		}

		MatchManager.ResetMultiMatchData(n);

		// Only fills the slot when ResetMultiMatchData left it at zero. For example, progress 5
		// sets it to 3, and progress values not listed leave it at 0.
		if (MatchManager.MultiMatchData[1] == 0)
		{
			switch (StorieNatale.currentProgress)
			{
			case 1:
				MatchManager.MultiMatchData[1] = 2;
				break;

			case 5:
				MatchManager.MultiMatchData[1] = 3;
				break;

			case 8:
				MatchManager.MultiMatchData[1] = 4;
				break;

			case 11:
				MatchManager.MultiMatchData[1] = 5;
				break;

			case 14:
				MatchManager.MultiMatchData[1] = 6;
				break;

			case 15:
				MatchManager.MultiMatchData[1] = 8;
				break;
			}
		}

		StartMatch(n, MatchManager.Type.SinglePlayer, true);
		yield break;
	}

	/// <summary>
	/// Each of these four handlers sets the scopone flag, resets the match data and
	/// MultiplayerNumber to the same player count, then opens the details page; scopone always uses
	/// 4.
	/// </summary>
	public void MultiScopone()
	{
		MatchManager.IsScopone = true;
		MatchManager.ResetMultiMatchData(4);
		MultiplayerNumber = 4;
		MultiplayerDetails();
	}

	public void Multiplayer2()
	{
		MatchManager.IsScopone = false;
		MatchManager.ResetMultiMatchData(2);
		MultiplayerNumber = 2;
		MultiplayerDetails();
	}

	public void Multiplayer3()
	{
		MatchManager.IsScopone = false;
		MatchManager.ResetMultiMatchData(3);
		MultiplayerNumber = 3;
		MultiplayerDetails();
	}

	public void Multiplayer4()
	{
		MatchManager.IsScopone = false;
		MatchManager.ResetMultiMatchData(4);
		MultiplayerNumber = 4;
		MultiplayerDetails();
	}

	/// <summary>
	/// Works as a toggle: if the network is not yet on the device it shows a spinner and logs in
	/// with a data callback, otherwise it asks to unlink. The Twitter and Google+ handlers below
	/// follow the same pattern.
	/// </summary>
	public void FacebookLogin()
	{
		if (!SyncManager.SocialNetworksOnDevice.Contains(SocialNetwork.Facebook))
		{
			OpenSpinner(SN_LOGIN_SPINNER_ID);
			SocialCommon.FacebookLogin(SocialManager.Instance.GetAndStoreFacebookData);
		}
		else
		{
			RemoveSNConfirm(SocialNetwork.Facebook);
		}
	}

	public void TwitterLogin()
	{
		if (!SyncManager.SocialNetworksOnDevice.Contains(SocialNetwork.Twitter))
		{
			OpenSpinner(SN_LOGIN_SPINNER_ID);
			SocialCommon.TwitterLogin(SocialManager.Instance.GetAndStoreTwitterData);
		}
		else
		{
			RemoveSNConfirm(SocialNetwork.Twitter);
		}
	}

	public void GooglePlusLogin()
	{
		if (!SyncManager.SocialNetworksOnDevice.Contains(SocialNetwork.GooglePlus))
		{
			OpenSpinner(SN_LOGIN_SPINNER_ID);
			SocialCommon.GplusLogin(SocialManager.Instance.GotMyGoogleData);
		}
		else
		{
			RemoveSNConfirm(SocialNetwork.GooglePlus);
		}
	}


	public static void ShowInvite(string name, string picURL, int number, bool friends, bool scopone)
	{
		Instance.StartCoroutine(_ShowInvite(name, picURL, number, friends, scopone));
	}
	/// <summary>
	/// Polls every 0.1 seconds until no other invite is shown, so invites queue up instead of
	/// overwriting each other.
	/// </summary>
	private static IEnumerator _ShowInvite(string name, string picURL, int number, bool friends, bool scopone)
	{
		while (ShowingInvitePopup)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		ShowingInvitePopup = true;

		string title = LocalizationManager.GetString("got_invite") + "\n" + name;
		// The friend or opponent suffix is added only for 4 players; for example, 3 players gives
		// the count followed by the localized players string alone. A scopone invite replaces the
		// whole details line.
		string details = number.ToString() + LocalizationManager.GetString("giocatori") + (number == 4 ? (friends ? " - " + LocalizationManager.GetString("friend") : " - " + LocalizationManager.GetString("opponent")) : string.Empty);
		if (scopone)
		{
			details = LocalizationManager.GetString("scopone") + (friends ? " - " + LocalizationManager.GetString("friend") : " - " + LocalizationManager.GetString("opponent"));
		}

		foreach (Transform t in UIElements.InvitePopups)
		{
			t.Find("Title").GetComponent<UILabel>().text = title;
			t.Find("Details").GetComponent<UILabel>().text = details;
			t.Find("Yes").gameObject.SetActive(true);
		}

		// The sender's picture is loaded only into the second invite popup copy.
		Instance.StartCoroutine(_InvitePic(picURL, UIElements.InvitePopups[1].Find("Texture").GetComponent<UITexture>()));

		UIElements.PopupsTween.tweenGroup = 9005;
		UIElements.PopupsTween.Play(true);
	}

	/// <summary>
	/// Falls back to defaultPic when the URL is null, empty or "-", when the download reports an
	/// error, or when it returns no texture. An error text equal to "null" in any case counts as
	/// success.
	/// </summary>
	private static IEnumerator _InvitePic(string picURL, UITexture txt)
	{
		if (picURL == null || picURL.Equals(string.Empty) || picURL.Equals("-"))
		{
			txt.mainTexture = Instance.defaultPic;
		}
		else
		{
			WWW w = new WWW(picURL);
			yield return w;

			if (w.error == null || w.error.ToLowerInvariant().Equals("null"))
			{
				if (w.texture != null)
				{
					txt.mainTexture = w.texture;
					yield break;
				}
			}

			txt.mainTexture = Instance.defaultPic;
		}
	}

	public void HideInvitePopup()
	{
		if (ShowingInvitePopup)
		{
			// The flag is cleared only when the hide tween finishes, as a one-shot delegate, so a
			// queued _ShowInvite resumes after the popup has gone. The hide group is 100 above the
			// show group used in _ShowInvite.
			EventDelegate.Add(UIElements.PopupsTween.onFinished, new EventDelegate(() =>
				                 {
				ShowingInvitePopup = false;
			}), true);

			UIElements.PopupsTween.tweenGroup = 9105;
			UIElements.PopupsTween.Play(true);
		}
	}

	public void AcceptInvite()
	{
		MultiplayerManager.Instance.AcceptInvite();
		HideInvitePopup();
	}

	public void RefuseInvite()
	{
		MultiplayerManager.Instance.RefuseInvite();
		HideInvitePopup();
	}

	/// <summary>
	/// Sets the shared invite flag at once without waiting, and stores the id and type that
	/// AcceptPushInvite reads later.
	/// </summary>
	public static void ShowPushInvitePopup(string name, string id, int type)
	{
		ShowingInvitePopup = true;
		
		string title = LocalizationManager.GetString("got_invite") + "\n" + name;
		PushInviteID = id;
		PushInviteType = type;

		foreach (Transform t1 in UIElements.UIRoot.Find("Popups"))
		{
			if (t1 == null)
			{
				continue;
			}
			
			Transform t = t1.Find("PushInvite");

			if (t != null)
			{
				t.Find("Title").GetComponent<UILabel>().text = title;
			}
		}

		UIElements.PopupsTween.tweenGroup = 9006;
		UIElements.PopupsTween.Play(true);
	}

	public static void HidePushInvitePopup()
	{
		// Unlike HideInvitePopup, this clears the flag and stored invite data immediately instead
		// of on tween finish.
		if (ShowingInvitePopup)
		{
			PushInviteID = string.Empty;
			PushInviteType = -1;
			
			ShowingInvitePopup = false;
			
			UIElements.PopupsTween.tweenGroup = 9106;
			UIElements.PopupsTween.Play(true);
		}
	}

	public void AcceptPushInvite()
	{
		// The id and type are read as coroutine arguments before HidePushInvitePopup resets them,
		// so this call must stay first.
		SyncManager.Instance.StartCoroutine(SyncManager.Instance.ReceivedPushInvite(PushInviteID, PushInviteType));
		HidePushInvitePopup();
	}

	public void RefusePushInvite()
	{
		CloseSpinner(PUSH_INVITE_R_SPINNER_ID);
		HidePushInvitePopup();
	}

	public void HostGame()
	{
		MatchManager.ResetMultiMatchData(4);
		LocalMultiplayerManager.Host(4);
	}

	public void JoinGame()
	{
		MatchManager.ResetMultiMatchData(4);
		LocalMultiplayerManager.Join(4);
	}

	public void StartBTGame()
	{
		LocalMultiplayerManager.SendInitialize();
	}

	private void RemoveSNConfirm(SocialNetwork toRemove)
	{
		// The confirmation text is a fixed string with the network's name appended, and it is not
		// taken from LocalizationManager.
		string text = "SEI SICURO DI VOLER\nSCOLLEGARE ";
		switch (toRemove)
		{
		case SocialNetwork.Facebook:
			text += "FACEBOOK?"; break;
		case SocialNetwork.Twitter:
			text += "TWITTER?"; break;
		case SocialNetwork.GooglePlus:
			text += "GOOGLE+?"; break;
		}

		// Runs only when the user confirms; no handler is given for the negative answer.
		EventDelegate yes = new EventDelegate(() =>
		                                      {
			OpenSpinner(REMOVE_SOCIAL_SPINNER_ID);

			if (toRemove == SocialNetwork.GooglePlus)
			{
				BetterPrefs.SetBool("LinkedToGPG", false, true);
			}
			
			SyncManager.RemoveSocialNetwork(toRemove, r =>
			{
				CloseSpinner(REMOVE_SOCIAL_SPINNER_ID);

				// A result of -25 skips the logout steps, but the refresh below runs for every
				// result. Each SDK logout happens only if that SDK still reports a session.
				if (r != -25)
				{
					AfterLogout();

					switch (toRemove)
					{
					case SocialNetwork.Facebook:
						if (SocialCommon.IsFacebookLoggedIn)
						{
							FB.LogOut();
						}
						break;

					case SocialNetwork.Twitter:
						if (SocialCommon.IsTwitterLoggedIn)
						{
							TwitterCombo.logout();
						}
						break;

					case SocialNetwork.GooglePlus:
						if (GooglePlayGames.IsLoggedIn)
						{
							GooglePlayGames.Logout();
						}
						break;
					}
				}

				// A result of 2 is passed on as 0, so PostLoginRefresh's leaderboard reload is not
				// skipped after an unlink.
				PostLoginRefresh(r == 2 ? 0 : r);
			});
		});

		ShowConfirm(text, yes, null);
	}
	/// <summary>
	/// Unlocks the Socialize achievement and rebuilds the statistics and achievements on each main
	/// menu copy that has them.
	/// </summary>
	public static void PostLoginRefresh(int resultCode)
	{
		AchievementsManager.UnlockAchievement(Achievement.Socialize, true);

		foreach (Transform t in UIElements.MainMenu)
		{
			if (t.Find("Statistics") != null)
			{
				StatisticsUI s = t.Find("Statistics").GetComponent<StatisticsUI>();

				if (s != null)
				{
					s.Reset();
					s.Fill();
				}
			}

			if (t.Find("Achievements") != null)
			{
				AchievementsScrollView a = t.Find("Achievements").GetComponent<AchievementsScrollView>();

				if (a != null)
				{
					a.Enable();
				}
			}
		}

		// Reloads only the first enabled LeaderboardPanel on the first main menu copy, and only
		// while the leaderboard page is open and the result code is not 2.
		if (resultCode != 2 && UIElements.MainMenu[0].Find("Leaderboards") != null && CurrentSubPage == SubPage.Leaderboard)
		{
			var l = UIElements.MainMenu[0].Find("Leaderboards").Find("Leaderboard");
			LeaderboardPanel[] panels = l.Find("Scroll View").GetComponents<LeaderboardPanel>();

			foreach (LeaderboardPanel leaderboard in panels)
			{
				if (leaderboard.enabled)
				{
					leaderboard.GetDataOnce(string.Empty, null);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Refreshes connections and reloads buddies after a social network is removed.
	/// </summary>
	private void AfterLogout()
	{
		SyncManager.RefreshConnectionsOnChangeUsername();
		SocialManager.Instance.LoadBuddies(true, true, null);
	}

	public void HideError()
	{
		foreach (GameObject g in UIElements.Errors)
		{
			g.SetActive(false);
		}
	}

	public static void ShowError(string text)
	{
		foreach (GameObject g in UIElements.Errors)
		{
			g.transform.Find("Text").GetComponent<UILabel>().text = text;
			g.SetActive(true);
		}
	}

	/// <summary>
	/// A toast whose text matches the one on screen is dropped; any other text is queued.
	/// </summary>
	public static void ShowToast(string text)
	{
		if (string.IsNullOrEmpty(ShowingToast) || !ShowingToast.Equals(text))
		{
			Instance.StartCoroutine(_ShowToast(text));
		}
	}

	private static IEnumerator _ShowToast(string text)
	{
		// Waits until ToastDone clears ShowingToast, so only one toast plays at a time.
		while (ShowingToast != null)
		{
			yield return 0;
		}

		ShowingToast = text;
		
		foreach (UILabel l in UIElements.Toasts)
		{
			l.text = text;
		}
		
		// The child widget's anchors are reset only after two frame ends have passed since the
		// label text changed.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		foreach (UILabel l in UIElements.Toasts)
		{
			l.transform.GetChild(0).GetComponent<UIWidget>().ResetAndUpdateAnchors();
		}

		yield return new WaitForEndOfFrame();

		// ToastDone is added as a one-shot on the popup tween, so the next queued toast can start
		// once this one finishes.
		EventDelegate.Add(UIElements.PopupsTween.onFinished, new EventDelegate(ToastDone), true);

		UIElements.PopupsTween.tweenGroup = 8500;
		UIElements.PopupsTween.Play(true);
	}
	private static void ToastDone()
	{
		ShowingToast = null;
	}

	/// <summary>
	/// Hides or shows every ConfirmationPopup copy with the same text and callbacks.
	/// </summary>
	public static void HideConfirm()
	{
		foreach (ConfirmationPopup c in UIElements.Confirmations)
		{
			c.Hide();
		}
	}

	public static void ShowConfirm (string text, EventDelegate onYes, EventDelegate onNo)
	{
		foreach (ConfirmationPopup c in UIElements.Confirmations)
		{
			c.Show(text, onYes, onNo);
		}
	}

	/// <summary>
	/// Searches each child of the Popups root for a "Link" child and fills it with LinkPopupText;
	/// CloseLinkPopup below walks the same tree to hide it.
	/// </summary>
	public static void OpenLinkPopup()
	{
		foreach (Transform t1 in UIElements.UIRoot.Find("Popups"))
		{
			if (t1 == null)
			{
				continue;
			}
			
			Transform t = t1.Find("Link");

			if (t != null)
			{
				t.Find("Text").GetComponent<UILabel>().text = LinkPopupText;
                t.gameObject.SetActive(true);
            }
		}
	}

    public static void CloseLinkPopup()
    {
        foreach (Transform t1 in UIElements.UIRoot.Find("Popups"))
        {
            if (t1 == null)
            {
                continue;
            }

            Transform t = t1.Find("Link");

            if (t != null)
            {
				t.gameObject.SetActive(false);
            }
        }
    }

    public void LinkClose()
	{
		CloseLinkPopup();
	}

	/// <summary>
	/// Opens LinkPopupURL before closing the popup.
	/// </summary>
	public void LinkOK()
	{
        Application.OpenURL(LinkPopupURL);
		CloseLinkPopup();
	}

	public void GraphicSettings()
	{
		CurrentSubPage = SubPage.GraphicSettings;
		// The deck buttons appear only after the main menu tween finishes; the delegate just added
		// is the last in the list and is marked one-shot so it fires once.
		UIElements.MainMenuTween.onFinished.Add(new EventDelegate(ShowDeckButtons));
		UIElements.MainMenuTween.onFinished[UIElements.MainMenuTween.onFinished.Count - 1].oneShot = true;
		UIElements.MainMenuTween.tweenGroup = GetSubpageIndex(CurrentSubPage);
		UIElements.MainMenuTween.Play(true);
	}

	private void ShowDeckButtons()
	{
		DeckSelection.ShowButtons();
	}

	public void GeneralSettings()
	{
		CurrentSubPage = SubPage.GeneralSettings;
		UIElements.MainMenuTween.tweenGroup = GetSubpageIndex(CurrentSubPage);
		UIElements.MainMenuTween.Play(true);
	}

	public void GameSettings()
	{
		CurrentSubPage = SubPage.GameSettings;
		UIElements.MainMenuTween.tweenGroup = GetSubpageIndex(CurrentSubPage);
		UIElements.MainMenuTween.Play(true);
	}

	/// <summary>
	/// Chooses the back action from the current subpage; any page not listed resets to the main
	/// menu.
	/// </summary>
	public void BackSubPage()
	{
		if (CurrentSubPage == SubPage.MultiDetails)
		{
			MultiplayerMain();
		}
		else if (CurrentSubPage == SubPage.GeneralSettings || CurrentSubPage == SubPage.GraphicSettings || CurrentSubPage == SubPage.GameSettings)
		{
			// Settings subpages close with their subpage index plus 100, then return to the
			// Settings page and hide the deck buttons.
			UIElements.MainMenuTween.tweenGroup = GetSubpageIndex(CurrentSubPage) + 100;
			UIElements.MainMenuTween.Play(true);
			CurrentSubPage = SubPage.Settings;
			DeckSelection.HideButtons();
		}
		else if (CurrentSubPage == SubPage.Local)
		{
			LocalMultiplayerUI.ShowMain();
		}
		else if (CurrentSubPage == SubPage.Singleplayer)
		{
			// Setting stopShowT makes a running _ShowTournament stop at its next check before it
			// swaps the panels.
			stopShowT = true;
			StartCoroutine(BackFromTournament(TournamentType.SinglePlayer));
		}
		else if (CurrentSubPage == SubPage.MultiPlayer)
		{
			stopShowT = true;
			StartCoroutine(BackFromTournament(TournamentType.Multiplayer));
		}
		else
		{
			ResetMainMenu();
			GoToMainMenu(false, false);
		}
	}
	
	/// <summary>
	/// Plays the leave tween, hides the next-start labels, waits 0.2 seconds, then shows the main
	/// panel and logo again on each TournamentUI of this type.
	/// </summary>
	IEnumerator BackFromTournament(TournamentType type)
	{
		UIElements.MainMenuTween.tweenGroup = type == TournamentType.SinglePlayer ? 7701 : 7801;

		UIElements.MainMenuTween.Play(true);

		foreach (TournamentUI u in TournamentUI.Instances)
		{
			u.nextStart.gameObject.SetActive(false);
		}

		float time = Time.timeSinceLevelLoad;
		
		while (Time.timeSinceLevelLoad - time < 0.2f)
		{
			yield return 0;
		}
		
		foreach (TournamentUI u in TournamentUI.Instances)
		{
			if (u.type == type)
			{
				u.Main.SetActive(true);
				u.Tournament.SetActive(false);
				u.SetLogoActive(true);
			}
		}
	}

	/// <summary>
	/// Plays the enter tween, swaps to the tournament panel after 0.2 seconds, then requests
	/// leaderboard data after another 0.2 seconds. stopShowT is checked between steps so
	/// BackSubPage can abort it partway.
	/// </summary>
	IEnumerator _ShowTournament(Tournament t)
	{
		stopShowT = false;

		UIElements.MainMenuTween.tweenGroup = t.type == TournamentType.SinglePlayer ? 7700 : 7800;

		UIElements.MainMenuTween.Play(true);
		
		if (stopShowT)
		{
			yield break;
		}

		float time = Time.timeSinceLevelLoad;

		while (Time.timeSinceLevelLoad - time < 0.2f)
		{
			yield return 0;
		}

		if (stopShowT)
		{
			yield break;
		}
		
		foreach (TournamentUI u in TournamentUI.Instances)
		{
			if (u.type == t.type)
			{
				u.Main.SetActive(false);
				u.Tournament.SetActive(true);
				u.SetLogoActive();
			}
		}

		if (stopShowT)
		{
			yield break;
		}

		time = Time.timeSinceLevelLoad;
		
		while (Time.timeSinceLevelLoad - time < 0.2f)
		{
			yield return 0;
		}

		if (stopShowT)
		{
			yield break;
		}

		foreach (TournamentUI u in TournamentUI.Instances)
		{
			// Only the first matching TournamentUI with a non-empty AlsoFill list asks for data.
			if (u.type == t.type && u.leaderboard.AlsoFill != null && u.leaderboard.AlsoFill.Count > 0)
			{
				u.leaderboard.GetDataOnce(t.leaderboardID, u.GotDataCallback);
				break;
			}
		}
	}

	/// <summary>
	/// Linear search of openSpinners by id; returns null if none matches.
	/// </summary>
	public static Spinner GetSpinner(int id)
	{
		foreach (Spinner s in openSpinners)
		{
			if (s.id == id)
			{
				return s;
			}
		}

		return null;
	}
	public static bool IsSpinnerOpen(int id)
	{
		return GetSpinner(id) != null;
	}
	/// <summary>
	/// Opening an id that is already open does nothing. All spinner copies share one display, which
	/// shows only the first spinner in openSpinners, so cancel and text are set up only when this
	/// is the only open spinner.
	/// </summary>
	public static void OpenSpinner(int id, EventDelegate canCancel = null, string text = null)
	{
		if (GetSpinner(id) == null)
		{
			Spinner s = new Spinner(id, canCancel, text);
			
			openSpinners.Add(s);

			for (int i = 0 ; i < UIElements.Spinners.Length ; i++)
			{
				GameObject sp = UIElements.Spinners[i];
				
				// Background anchors are attached to the camera once, on the first open, and
				// setSpinnersAnchor then stays true.
				if (!setSpinnersAnchor)
				{
					UISprite back = sp.transform.Find("Background").GetComponent<UISprite>();
					back.leftAnchor.Set(UIElements.UIRoot.Find("Camera"), 0, 0);
					back.rightAnchor.Set(UIElements.UIRoot.Find("Camera"), 1, 0);
					back.bottomAnchor.Set(UIElements.UIRoot.Find("Camera"), 0, 0);
					back.topAnchor.Set(UIElements.UIRoot.Find("Camera"), 1, 0);
					back.ResetAndUpdateAnchors();
				}

				if (openSpinners.Count == 1)
				{
					if (s.cancel != null)
					{
						UIElements.SpinnersCancel[i].gameObject.SetActive(true);
						UIElements.SpinnersCancel[i].onClick.Add(s.cancel);
					}

					if (s.text != null)
					{
						UIElements.SpinnersText[i].text = s.text;
						UIElements.SpinnersText[i].gameObject.SetActive(true);
					}
					else
					{
						UIElements.SpinnersText[i].text = string.Empty;
						UIElements.SpinnersText[i].gameObject.SetActive(false);
					}
				}
				
				sp.SetActive(true);
			}

			setSpinnersAnchor = true;
		}
	}

	/// <summary>
	/// Closing an unknown id does nothing, and closing the last one hides everything through
	/// ForceCloseSpinner.
	/// </summary>
	public static void CloseSpinner(int id)
	{
		Spinner s = GetSpinner(id);

		if (s != null)
		{
			if (openSpinners.Count > 1)
			{
				// If the displayed first spinner is closed while others remain, the second one's
				// cancel button and text are moved onto the shared display before removal.
				if (openSpinners[0].id == id)
				{
					Spinner newS = openSpinners[1];

					for (int i = 0 ; i < UIElements.Spinners.Length ; i++)
					{
						if (newS.cancel != null)
						{
							UIElements.SpinnersCancel[i].gameObject.SetActive(true);
							UIElements.SpinnersCancel[i].onClick.Add(newS.cancel);
						}

						if (newS.text != null)
						{
							UIElements.SpinnersText[i].text = newS.text;
							UIElements.SpinnersText[i].gameObject.SetActive(true);
						}
						else
						{
							UIElements.SpinnersText[i].text = string.Empty;
							UIElements.SpinnersText[i].gameObject.SetActive(false);
						}
					}
				}

				openSpinners.Remove(s);
			}
			else
			{
				ForceCloseSpinner();
			}
		}
	}

	/// <summary>
	/// Empties openSpinners and hides every spinner copy, clearing its text and cancel listeners.
	/// </summary>
	public static void ForceCloseSpinner()
	{
		openSpinners.Clear();

		for (int i = 0 ; i < UIElements.Spinners.Length ; i++)
		{
			GameObject sp = UIElements.Spinners[i];
			sp.SetActive(false);
			UIElements.Spinners[i].SetActive(false);

			UIElements.SpinnersText[i].text = string.Empty;
			UIElements.SpinnersText[i].gameObject.SetActive(false);
			
			UIElements.SpinnersCancel[i].onClick.Clear();
			UIElements.SpinnersCancel[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the tournament info once, then runs _TournamentButton when the info closes or right
	/// away if it was already seen.
	/// </summary>
	public void TournamentButton()
	{
		string md = CurrentSubPage == SubPage.Singleplayer ? " SINGLE PLAYER" : " MULTIPLAYER";

		ShowInfo(LocalizationManager.GetString("infoTtitle") + md, LocalizationManager.GetString("infoTtext"), "TournamentInfo",
		         () => Instance.StartCoroutine(_TournamentButton()));
	}
	/// <summary>
	/// The id doubles as a BetterPrefs key; when it is already true, the popup is skipped and
	/// CloseInfo(true) runs onClose at once.
	/// </summary>
	public static void ShowInfo(string title, string text, string id, Action onClose)
	{
		openInfo = id;
		onCloseInfo = onClose;

		if (!BetterPrefs.GetBool(id, false))
		{
			foreach (Transform t in UIElements.Popups)
			{
				foreach (Transform c in t)
				{
					if (c.name.Equals("Info"))
					{
						c.Find("Title").GetComponent<UILabel>().text = title;
						c.Find("Text").GetComponent<UILabel>().text = text;
						c.gameObject.SetActive(true);
					}
				}
			}
		}
		else
		{
			CloseInfo(true);
		}
	}
	/// <summary>
	/// The preference is saved only when understood is true, so InfoAgain closes without saving and
	/// the info shows again next time. The callback is called, then cleared.
	/// </summary>
	public static void CloseInfo(bool understood)
	{
		foreach (Transform t in UIElements.Popups)
		{
			foreach (Transform c in t)
			{
				if (c.name.Equals("Info"))
				{
					c.gameObject.SetActive(false);
				}
			}
		}

		if (understood && openInfo != null)
		{
			BetterPrefs.SetBool(openInfo, true, false);
		}

		openInfo = null;

		if (onCloseInfo != null)
		{
			onCloseInfo();
		}

		onCloseInfo = null;
	}

	public void InfoAgain()
	{
		CloseInfo(false);
	}
	public void InfoOK()
	{
		CloseInfo(true);
	}

	/// <summary>
	/// Starts a match only for an active, unexpired tournament within its time window; player
	/// counts other than 2 or 4 do nothing.
	/// </summary>
	public void PlayTournament()
	{
		if (CurrentSubPage == SubPage.Singleplayer)
		{
			Tournament t = TournamentsManager.GetActiveTournament(TournamentType.SinglePlayer);
			
			if (t != null && !TournamentsManager.IsExpired(t) && TournamentsManager.IsRightTime(t))
			{
				if (t.number == 2)
				{
					SinglePlayer2();
				}
				else if (t.number == 4)
				{
					SinglePlayer4();
				}
			}
		}
		else if (CurrentSubPage == SubPage.MultiPlayer)
		{
			Tournament t = TournamentsManager.GetActiveTournament(TournamentType.Multiplayer);
			
			if (t != null && !TournamentsManager.IsExpired(t) && TournamentsManager.IsRightTime(t))
			{
				if (t.number == 2)
				{
					Multiplayer2();
				}
				else if (t.number == 4)
				{
					Multiplayer4();
				}
			}
		}
	}

	/// <summary>
	/// Waits a frame at a time for tournament data, then picks what to show for the current mode.
	/// </summary>
	private IEnumerator _TournamentButton()
	{
		while (!TournamentsManager.GotTournamentData)
		{
			yield return new WaitForEndOfFrame();
		}

		TournamentType type = CurrentSubPage == SubPage.Singleplayer ? TournamentType.SinglePlayer : TournamentType.Multiplayer;
		Tournament t = TournamentsManager.GetActiveTournament(type);

		// With no active tournament, it shows the active-or-last one; failing that, it toasts the
		// next start date as dd/MM/yyyy or a no-tournaments message.
		if (t == null)
		{
			t = TournamentsManager.GetActiveOrLastTournament(type);

			if (t == null)
			{
				Tournament nextT = TournamentsManager.GetNextTournament(type);

				if (nextT == null)
				{
					string text = LocalizationManager.GetString("toast_notornei") + (type == TournamentType.SinglePlayer ? "single player" : "multiplayer");
					ShowToast(text);
				}
				else
				{
					string text = LocalizationManager.GetString("nextStartL") + "\n" + nextT.start.ToString("dd/MM/yyyy");
					ShowToast(text);
				}
			}
			else
			{
				TournamentUI.FillUI(t);
				StartCoroutine(_ShowTournament(t));
			}
		}
		else if (TournamentsManager.myTournamentsData.ContainsKey(t.leaderboardID))
		{
			TournamentUI.FillUI(t);
			StartCoroutine(_ShowTournament(t));
		}
		else
		{
			foreach (Transform p in UIElements.TournamentPopups)
			{
				Transform b = p.Find("Background");

				b.Find("Description").GetComponent<UILabel>().text = t.title + "\n\n" + t.description +
					"\n\n" + LocalizationManager.GetString("torneo_giocatori") + " " + t.number;
			}
			
			UIElements.PopupsTween.tweenGroup = 7750;

			UIElements.PopupsTween.Play(true);
		}
	}

	public void BackTournamentPopup()
	{
		tournamentTime = -1;

		UIElements.PopupsTween.tweenGroup = 7751;
		UIElements.PopupsTween.Play(true);
	}

	/// <summary>
	/// Registers for the current mode's active tournament, shows it and closes the join popup with
	/// the same group as BackTournamentPopup.
	/// </summary>
	public void Participate()
	{
		Tournament t = TournamentsManager.GetActiveTournament(CurrentSubPage == SubPage.Singleplayer ? TournamentType.SinglePlayer : TournamentType.Multiplayer);
		TournamentsManager.Participate(t);
		TournamentUI.FillUI(t);
		tournamentTime = -1;

		StartCoroutine(_ShowTournament(t));

		UIElements.PopupsTween.tweenGroup = 7751;
		UIElements.PopupsTween.Play(true);
	}

	public void SetTournamentTime(Transform time)
	{
	}

	/// <summary>
	/// Requests an interstitial for a fixed ad unit, logs the screen and opens the in-game settings
	/// with tween group 300; InGameResume closes it with 350.
	/// </summary>
	public void InGameSettings()
	{
		string adUnit = null;

		adUnit = "ca-app-pub-0000000000000000/0000000000";

		RequestInterstitial(adUnit);

		Anal.LogScreen("Game Settings");
		inGameSettingsOpen = true;
		UIElements.GameUITween.tweenGroup = 300;
		UIElements.GameUITween.Play(true);
	}

	public void InGameResume()
	{
		// Logs the match type as the screen name, or "ERROR" when there is no current match.
		Anal.LogScreen((MatchManager.CurrentMatch != null ? MatchManager.CurrentMatch.Type.ToString() : "ERROR") + " Game");
		inGameSettingsOpen = false;
		UIElements.GameUITween.tweenGroup = 350;
		UIElements.GameUITween.Play(true);
	}

	/// <summary>
	/// Hides a native ad if one is showing, resets the win streak and returns to the main menu.
	/// </summary>
	public void InGameHome()
	{
		if (AdsManager.Instance.isNativeShowing)
		{
			AdsManager.Instance.HideNative(true);
		}

		MatchManager.WinsInARow = 0;
		inGameSettingsOpen = false;
		GoToMainMenu(true, true);
	}

	public void OpenShareWindow()
	{
		if (!shareOpen)
		{
			foreach (UIInput i in UIElements.ShareInputs)
			{
				if (i == null)
				{
					continue;
				}

				// The limit is 140 minus the length of a fixed string literal, plus one.
				i.characterLimit = 140 - "https://goo.gl/QBy7oQ".Length + 1;
			}

			Anal.LogScreen("Share Result");
			shareOpen = true;

			// OnShareOpen fills the inputs once the open tween finishes; the delegate is one-shot
			// so it does not run again on later popup tweens.
			EventDelegate d = new EventDelegate(OnShareOpen);
			d.oneShot = true;

			UIElements.PopupsTween.onFinished.Add(d);
			UIElements.PopupsTween.tweenGroup = 9002;
			UIElements.PopupsTween.Play(true);
		}
	}

	/// <summary>
	/// Deselects and empties every share input before playing the close tween, 100 above the open
	/// group.
	/// </summary>
	public void CloseShareWindow()
	{
		if (shareOpen)
		{
			shareOpen = false;

			foreach (UIInput i in UIElements.ShareInputs)
			{
				if (i == null)
				{
					continue;
				}

				i.isSelected = false;
				i.value = string.Empty;
			}

			UIElements.PopupsTween.tweenGroup = 9102;
			UIElements.PopupsTween.Play(true);
		}
	}

	void OnShareOpen()
	{
		// ForceShareText wins when it is set and is used up here, so later shares go back to
		// generated text.
		string shareText = string.IsNullOrEmpty(ForceShareText) ? SocialManager.GenerateShareText(MatchManager.CurrentMatch, MatchEndUI.SelectedTaunt) : ForceShareText;
		ForceShareText = null;

		foreach (UIInput i in UIElements.ShareInputs)
		{
			if (i == null)
			{
				continue;
			}

			i.value = shareText;
			// Only the input on the layer for the current orientation gets focus.
			i.isSelected = i.gameObject.layer == OrientationManager.GetLayerFromOrientation(OrientationManager.CurrentOrientation);
		}

		SetShareActivateFB();
		SetShareActivateTwitter();
		SetShareActivateGplus();
	}


	public void ShareSubmit()
	{
	}

	/// <summary>
	/// While the window is open, copies the edited input's value into every other share input so
	/// all copies hold the same text.
	/// </summary>
	public void OnShareChanged()
	{
		if (shareOpen)
		{
			foreach (UIInput i in UIElements.ShareInputs)
			{
				if (i == null)
				{
					continue;
				}

				if (UIInput.current != i)
				{
					i.value = UIInput.current.value;
				}
			}
		}
	}
}
