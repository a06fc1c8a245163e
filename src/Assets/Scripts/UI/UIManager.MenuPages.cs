/*
 * Menu-page handlers for UIManager: social invite and follow buttons, the subpage screens
 * (statistics, stories, achievements, leaderboards) and the end-of-match repeat flow. Follow
 * buttons try a native app link first, then open a web page after one second unless
 * OnApplicationPause has set leftApp in the meantime. Each subpage handler sets CurrentSubPage,
 * attaches a one-shot callback to MainMenuTween.onFinished and plays the subpage's tween group.
 * While AppLoader has not yet loaded that page's content, its back-button TweenScale groups are
 * negated so the tween skips them; the callback loads the content, restores the groups and replays
 * the tween. UIElements.MainMenu holds two copies of the menu, index 0 and 1, and every change is
 * applied to both.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Daltebex.Dynamo;
using UnityEngine;

public partial class UIManager : BetterMonoBehaviour<UIManager> {

	#region sharing

	/// <summary>
	/// Sends a Facebook app request with a fixed message and title and no recipients, filters or
	/// extra data.
	/// </summary>
	public void FacebookShareForFriends () {
		FB.AppRequest ("Vieni a giocare a Scopa by VelteVio!", null, null, null, null, string.Empty, "Invito", null);
	}

	#endregion

	#region Follow

	/// <summary>
	/// Only a pause sets leftApp; resuming leaves it set, so AppCallback can still see it after the
	/// app returns.
	/// </summary>
	private void OnApplicationPause (bool paused) {
		if (paused) {
			leftApp = true;
		}
	}

	private void OnApplicationQuit () {
		AdsManager.Instance.DestroyAds ();
	}

	public void FacebookHome () {
		AchievementsManager.UnlockAchievement (Achievement.FollowSocial, true);
		// leftApp is cleared before the deep link opens, so only a pause caused by this link
		// counts in AppCallback.
		leftApp = false;
		Application.OpenURL ("fb://page/100000000000000");
		// Only the Facebook button unlocks the social-follow achievement.
		StartCoroutine (AppCallback ("https://www.facebook.com/ExampleGames"));
	}

	public void TwitterHome () {
		leftApp = false;
		Application.OpenURL ("twitter://user?screen_name=ExampleGames");
		StartCoroutine (AppCallback ("https://twitter.com/ExampleGames"));
	}

	public void GooglePlusHome () {
		leftApp = false;
		Application.OpenURL ("gplus://plus.google.com/app/basic/+ExampleGames/posts?source=appredir");
		StartCoroutine (AppCallback ("https://plus.google.com/100000000000000000000/posts"));
	}

	/// <summary>
	/// Waits one second of Time.timeSinceLevelLoad, checked once per frame. If the app was paused
	/// in that time, the native link is assumed to have opened; the flag is cleared and the web URL
	/// is skipped. Otherwise the native app did not open, so the browser fallback URL is opened.
	/// </summary>
	private IEnumerator AppCallback (string url) {
		var t = Time.timeSinceLevelLoad;
		while (Time.timeSinceLevelLoad - t < 1f) {
			yield return 0;
		}
		if (leftApp) {
			leftApp = false;
			yield break;
		} else {
			Application.OpenURL (url);
		}
	}

	#endregion

	#region Subpages

	public void Info () {
		SelectedElement (TransformfromSubPage (SubPage.Info));
	}

	public void Quit () {
		Application.Quit ();
	}

	/// <summary>
	/// The back buttons in tween group 106 are flipped to -106 only when statistics are not loaded
	/// yet. That way the first play does not animate them before the page has content.
	/// </summary>
	public void Statistics () {
		CurrentSubPage = SubPage.Statistics;
		Anal.LogScreen ("Statistics");
		// The third argument makes the delegate one-shot, so _Statistics runs once, after this
		// play finishes.
		EventDelegate.Add (UIElements.MainMenuTween.onFinished, new EventDelegate (_Statistics), true);
		UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
		if (!AppLoader.Statistics) {
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == 106) {
						s.tweenGroup *= -1;
					}
				}
			}
		}
		// An open leaderboard list is closed first; otherwise it would stay open over the new
		// subpage.
		if (leaderboardsListOpen) {
			CloseLeaderboardList ();
		}
		UIElements.MainMenuTween.Play (true);
	}

	/// <summary>
	/// had records whether statistics were already loaded before this call; only a first load needs
	/// the replay below.
	/// </summary>
	private void _Statistics () {
		var had = AppLoader.Statistics;
		AppLoader.LoadStatistics (delegate {
			for (var i = 0; i < UIElements.MainMenu.Length; i++) {
				// Fills the StatisticsUI of both menu copies, so the two stay in sync.
				UIElements.MainMenu [i].Find ("Statistics").GetComponent<StatisticsUI> ().Fill ();
			}
			// Undoes the negation made in Statistics: -106 becomes 106 again, so later plays of
			// that group include the back buttons.
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == -106) {
						s.tweenGroup *= -1;
					}
				}
			}
			// The replay happens only if the user is still on Statistics; if they moved to another
			// subpage during the load, nothing is replayed. The replay lets the restored back
			// buttons animate in.
			if (CurrentSubPage == SubPage.Statistics && !had) {
				SetToEndElement (UIElements.MainMenu [0].Find ("Header"), GetSubpageIndex (CurrentSubPage));
				SetToEndElement (UIElements.MainMenu [1].Find ("Header"), GetSubpageIndex (CurrentSubPage));
				UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
				UIElements.MainMenuTween.Play (true);
			}
			// After the first load, the back-button tweens of this group start 0.7 seconds late on
			// every later play.
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == 106) {
						s.delay = .7f;
					}
				}
			}
		});
	}

	/// <summary>
	/// Skipped for paid users. For others, reports the opening and raises the persisted
	/// "popupNataleOpen" counter by one, saving it before logging. For example, a stored 4 is saved
	/// and logged as 5.
	/// </summary>
	public void StorieEvent () {
		if (!IAPDBManager.IsPaidUser) {
			Anal.ReportOpenSfide ();
			var c = BetterPrefs.GetLong ("popupNataleOpen");
			++c;
			BetterPrefs.SetLong ("popupNataleOpen", c, true);
			Anal.LogEvent ("Popup", "Sfida Natale", string.Empty, c);
		}
	}

	/// <summary>
	/// Same flow as Statistics, using back-button group 712 and AppLoader.Storie.
	/// </summary>
	public void Storie () {
		CurrentSubPage = SubPage.Storie;
		Anal.LogScreen ("Storie");
		EventDelegate.Add (UIElements.MainMenuTween.onFinished, new EventDelegate (_Storie), true);
		UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
		if (!AppLoader.Storie) {
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == 712) {
						s.tweenGroup *= -1;
					}
				}
			}
		}
		if (leaderboardsListOpen) {
			CloseLeaderboardList ();
		}
		UIElements.MainMenuTween.Play (true);
	}

	/// <summary>
	/// Same flow as _Statistics for group 712, but with no per-page fill step.
	/// </summary>
	private void _Storie () {
		var had = AppLoader.Storie;
		AppLoader.LoadStorie (delegate {
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == -712) {
						s.tweenGroup *= -1;
					}
				}
			}
			if (CurrentSubPage == SubPage.Storie && !had) {
				SetToEndElement (UIElements.MainMenu [0].Find ("Header"), GetSubpageIndex (CurrentSubPage));
				SetToEndElement (UIElements.MainMenu [1].Find ("Header"), GetSubpageIndex (CurrentSubPage));
				UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
				UIElements.MainMenuTween.Play (true);
			}
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == 712) {
						s.delay = .7f;
					}
				}
			}
		});
	}

	/// <summary>
	/// Same flow as Statistics, using back-button group 107 and AppLoader.Achievements.
	/// </summary>
	public void Achievements () {
		CurrentSubPage = SubPage.Achievements;
		Anal.LogScreen ("Achievements");
		EventDelegate.Add (UIElements.MainMenuTween.onFinished, new EventDelegate (_Achievements), true);
		UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
		if (!AppLoader.Achievements) {
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == 107) {
						s.tweenGroup *= -1;
					}
				}
			}
		}
		if (leaderboardsListOpen) {
			CloseLeaderboardList ();
		}
		UIElements.MainMenuTween.Play (true);
	}

	private void _Achievements () {
		var had = AppLoader.Achievements;
		AppLoader.LoadAchievements (delegate {
			for (var i = 0; i < UIElements.MainMenu.Length; i++) {
				// Enables the AchievementsScrollView under each menu copy's Achievements/Card once
				// the data is loaded.
				UIElements.MainMenu [i].Find ("Achievements").Find ("Card").GetComponent<AchievementsScrollView> ().Enable ();
			}
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == -107) {
						s.tweenGroup *= -1;
					}
				}
			}
			if (CurrentSubPage == SubPage.Achievements && !had) {
				SetToEndElement (UIElements.MainMenu [0].Find ("Header"), GetSubpageIndex (CurrentSubPage));
				SetToEndElement (UIElements.MainMenu [1].Find ("Header"), GetSubpageIndex (CurrentSubPage));
				UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
				UIElements.MainMenuTween.Play (true);
			}
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == 107) {
						s.delay = .7f;
					}
				}
			}
		});
	}

	/// <summary>
	/// Toggles the list. When it is open, group 409 is played; when it is closed, group 309 is
	/// played. The flag flips after the play is started.
	/// </summary>
	public void LeaderboardsList () {
		UIElements.MainMenuTween.tweenGroup = leaderboardsListOpen ? 409 : 309;
		UIElements.MainMenuTween.Play (true);
		leaderboardsListOpen = !leaderboardsListOpen;
	}

	/// <summary>
	/// Closes the list directly, not through MainMenuTween. It plays forward every UITweener in
	/// group 409 found under each child of Footer/Main/d/Ls in both menu copies.
	/// </summary>
	public void CloseLeaderboardList () {
		leaderboardsListOpen = false;
		foreach (var c in UIElements.MainMenu) {
			foreach (Transform b in c.Find ("Footer").Find ("Main").Find ("d").Find ("Ls")) {
				foreach (var t in b.GetComponentsInChildren<UITweener> ()) {
					if (t.tweenGroup == 409) {
						t.Play (true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Handles a value change of the All/Friends switcher. UIProgressBar.current is the bar that
	/// raised the change. It acts only when that bar's layer matches the current orientation, so
	/// only the visible switcher drives the change; the copy on the other layer is only made to
	/// match it.
	/// </summary>
	public void LeaderboardsSwitch () {
		if (CurrentSubPage != SubPage.Leaderboard) {
			return;
		}
		var p = UIProgressBar.current;
		var layer = p.gameObject.layer;
		var tapped = (layer == OrientationManager.PortraitLayer && OrientationManager.CurrentOrientation == ScreenHelper.ScreenOrientation.Portrait) || (layer == OrientationManager.LandscapeLayer && OrientationManager.CurrentOrientation == ScreenHelper.ScreenOrientation.Landscape);
		if (tapped) {
			var t = (layer == OrientationManager.PortraitLayer)? UIElements.MainMenu [1].Find ("Leaderboards").Find ("Leaderboard").Find ("Switcher") : UIElements.MainMenu [0].Find ("Leaderboards").Find ("Leaderboard").Find ("Switcher");
			// Mirrors the value to the switcher in the other menu copy, so both copies show the
			// same choice.
			t.GetComponent<UISlider> ().value = p.value;
			// Only the end values act: 0 selects All and 1 selects Friends. The two label colours
			// swap between the two cases. Any value in between is only mirrored.
			if (p.value == 0) {
				p.transform.Find ("All").GetComponent<UILabel> ().color = new Color (0, 0.30588236f, 0.7058824f);
				p.transform.Find ("Friends").GetComponent<UILabel> ().color = new Color (0.15294118f, 0.7372549f, 1);
				t.Find ("All").GetComponent<UILabel> ().color = new Color (0, 0.30588236f, 0.7058824f);
				t.Find ("Friends").GetComponent<UILabel> ().color = new Color (0.15294118f, 0.7372549f, 1);
				LeaderboardsAll ();
			} else if (p.value == 1) {
				p.transform.Find ("All").GetComponent<UILabel> ().color = new Color (0.15294118f, 0.7372549f, 1);
				p.transform.Find ("Friends").GetComponent<UILabel> ().color = new Color (0, 0.30588236f, 0.7058824f);
				t.Find ("All").GetComponent<UILabel> ().color = new Color (0.15294118f, 0.7372549f, 1);
				t.Find ("Friends").GetComponent<UILabel> ().color = new Color (0, 0.30588236f, 0.7058824f);
				LeaderboardsFriends ();
			}
		}
	}

	public void LeaderboardsAll () {
		if (CurrentSubPage == SubPage.Leaderboard) {
			StartCoroutine (_LeaderboardsAll ());
		}
	}

	/// <summary>
	/// Acts on the first enabled LeaderboardPanel it finds, checking menu copy 0 before copy 1,
	/// then stops with yield break. A panel with no AlsoFill list still stops the search, and
	/// nothing is fetched for it.
	/// </summary>
	private IEnumerator _LeaderboardsAll () {
		for (var i = 0; i < UIElements.MainMenu.Length; i++) {
			var leaderboard = UIElements.MainMenu [i].Find ("Leaderboards").Find ("Leaderboard");
			var p = leaderboard.Find ("Scroll View").GetComponents<LeaderboardPanel> ();
			foreach (var pan in p) {
				if (pan.enabled) {
					if (pan.AlsoFill != null && pan.AlsoFill.Count > 0) {
						// Polls every 0.1 seconds until the panel's current load finishes, so a
						// second request does not overlap it.
						while (pan.Loading) {
							yield return new WaitForSeconds (.1f);
						}
						pan.ShowSpinner ();
						// Shows a spinner on the first mirror too, because it is filled from the
						// same request.
						pan.AlsoFill [0].ShowSpinner ();
						pan.GetDataOnce (string.Empty, null);
					}
					yield break;
				}
			}
		}
	}

	public void LeaderboardsFriends () {
		if (CurrentSubPage == SubPage.Leaderboard) {
			StartCoroutine (UpdateLeaderboardsOnOpening ());
		}
	}

	/// <summary>
	/// Returns the name of the first enabled panel in menu copy 0. It returns null when not on the
	/// leaderboard page, when no panel is enabled, or when a missing child makes the Find chain
	/// throw.
	/// </summary>
	public string CurrentLeaderboard () {
		if (CurrentSubPage != SubPage.Leaderboard) {
			return null;
		}
		try {
			var p = UIElements.MainMenu [0].Find ("Leaderboards").Find ("Leaderboard").Find ("Scroll View").GetComponents<LeaderboardPanel> ();
			foreach (var pan in p) {
				if (pan.enabled) {
					return pan.LeaderboardName;
				}
			}
		} catch {
		}
		return null;
	}

	/// <summary>
	/// The four leaderboard openers differ only in the screen name, the key stored in
	/// leaderboardToLoad and whether VIP is shown. They follow the subpage pattern with back-button
	/// group 108. After the tween starts, the nickname popup opens if the ShownNickPopup preference
	/// is false.
	/// </summary>
	public void LeaderboardsSingle () {
		CloseLeaderboardList ();
		CurrentSubPage = SubPage.Leaderboard;
		Anal.LogScreen ("Leaderboard Single Player");
		leaderboardToLoad = "Single Player";
		EventDelegate.Add (UIElements.MainMenuTween.onFinished, new EventDelegate (_LeaderboardsLoad), true);
		UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
		if (!AppLoader.Leaderboards) {
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == 108) {
						s.tweenGroup *= -1;
					}
				}
			}
		}
		// Missing VIP or Leaderboards nodes are swallowed by the empty catch, so navigation goes
		// on anyway.
		try {
			if (UIElements.MainMenu [0].Find ("Leaderboards") != null)
				UIElements.MainMenu [0].Find ("Leaderboards").Find ("VIP").gameObject.SetActive (false);
			if (UIElements.MainMenu [1].Find ("Leaderboards") != null)
				UIElements.MainMenu [1].Find ("Leaderboards").Find ("VIP").gameObject.SetActive (false);
		} catch {
		}
		UIElements.MainMenuTween.Play (true);
		if (!BetterPrefs.GetBool("ShownNickPopup")) {
			ShowChooseNick ();
		}
	}

	public void LeaderboardsMulti () {
		CloseLeaderboardList ();
		CurrentSubPage = SubPage.Leaderboard;
		Anal.LogScreen ("Leaderboard Multiplayer");
		leaderboardToLoad = MULTIPLAYER;
		EventDelegate.Add (UIElements.MainMenuTween.onFinished, new EventDelegate (_LeaderboardsLoad), true);
		UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
		if (!AppLoader.Leaderboards) {
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == 108) {
						s.tweenGroup *= -1;
					}
				}
			}
		}
		try {
			if (UIElements.MainMenu [0].Find ("Leaderboards") != null)
				UIElements.MainMenu [0].Find ("Leaderboards").Find ("VIP").gameObject.SetActive (false);
			if (UIElements.MainMenu [1].Find ("Leaderboards") != null)
				UIElements.MainMenu [1].Find ("Leaderboards").Find ("VIP").gameObject.SetActive (false);
		} catch {
		}
		UIElements.MainMenuTween.Play (true);
		if (!BetterPrefs.GetBool("ShownNickPopup")) {
			ShowChooseNick ();
		}
	}

	public void LeaderboardsFortunato () {
		CloseLeaderboardList ();
		CurrentSubPage = SubPage.Leaderboard;
		Anal.LogScreen ("Leaderboard Natale");
		leaderboardToLoad = "Fortunato";
		EventDelegate.Add (UIElements.MainMenuTween.onFinished, new EventDelegate (_LeaderboardsLoad), true);
		UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
		if (!AppLoader.Leaderboards) {
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == 108) {
						s.tweenGroup *= -1;
					}
				}
			}
		}
		try {
			if (UIElements.MainMenu [0].Find ("Leaderboards") != null)
				UIElements.MainMenu [0].Find ("Leaderboards").Find ("VIP").gameObject.SetActive (false);
			if (UIElements.MainMenu [1].Find ("Leaderboards") != null)
				UIElements.MainMenu [1].Find ("Leaderboards").Find ("VIP").gameObject.SetActive (false);
		} catch {
		}
		UIElements.MainMenuTween.Play (true);
		if (!BetterPrefs.GetBool("ShownNickPopup")) {
			ShowChooseNick ();
		}
	}

	/// <summary>
	/// This is the only opener that shows the VIP object, matching the id == "n15" check in
	/// _LeaderboardsLoad.
	/// </summary>
	public void LeaderboardsAbbandoni () {
		CloseLeaderboardList ();
		CurrentSubPage = SubPage.Leaderboard;
		Anal.LogScreen ("Leaderboard Sfide Natale");
		leaderboardToLoad = "Abbandoni";
		EventDelegate.Add (UIElements.MainMenuTween.onFinished, new EventDelegate (_LeaderboardsLoad), true);
		UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
		if (!AppLoader.Leaderboards) {
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == 108) {
						s.tweenGroup *= -1;
					}
				}
			}
		}
		try {
			if (UIElements.MainMenu [0].Find ("Leaderboards") != null)
				UIElements.MainMenu [0].Find ("Leaderboards").Find ("VIP").gameObject.SetActive (true);
			if (UIElements.MainMenu [1].Find ("Leaderboards") != null)
				UIElements.MainMenu [1].Find ("Leaderboards").Find ("VIP").gameObject.SetActive (true);
		} catch {
		}
		UIElements.MainMenuTween.Play (true);
		if (!BetterPrefs.GetBool("ShownNickPopup")) {
			ShowChooseNick ();
		}
	}

	/// <summary>
	/// Takes the key and clears leaderboardToLoad at once, so a later tween finish cannot load it
	/// again. The key maps to a panel id. For example, "Single Player" maps to "Single Player
	/// Production". An empty or unknown key leaves id empty and returns before any load.
	/// </summary>
	private void _LeaderboardsLoad () {
		var toLoad = leaderboardToLoad;
		leaderboardToLoad = string.Empty;
		var id = string.Empty;
		if (toLoad.Equals ("Single Player")) {
			id = "Single Player Production";
		} else if (toLoad.Equals (MULTIPLAYER)) {
			id = "Multiplayer Production";
		} else if (toLoad.Equals ("Fortunato")) {
			id = "Abbandoni Production";
		} else if (toLoad.Equals ("Abbandoni")) {
			id = "n15";
		}
		if (id.Equals (string.Empty)) {
			return;
		}
		var had = AppLoader.Leaderboards;
		AppLoader.LoadLeaderboards (delegate {
			try {
				// Sets VIP visibility again after loading: it is shown only when the id is "n15".
				UIElements.MainMenu [0].Find ("Leaderboards").Find ("VIP").gameObject.SetActive (id == "n15");
				UIElements.MainMenu [1].Find ("Leaderboards").Find ("VIP").gameObject.SetActive (id == "n15");
			} catch {
			}
			var p1 = UIElements.MainMenu [0].Find ("Leaderboards").Find ("Leaderboard").Find ("Scroll View").GetComponents<LeaderboardPanel> ();
			var p2 = UIElements.MainMenu [1].Find ("Leaderboards").Find ("Leaderboard").Find ("Scroll View").GetComponents<LeaderboardPanel> ();
			// Rebuilds AlsoFill on each copy-0 panel. It holds the first copy-1 panel with the
			// same LeaderboardName, so one fetch fills both orientations.
			foreach (var pan1 in p1) {
				pan1.AlsoFill = new List<LeaderboardPanel> ();
				foreach (var pan2 in p2) {
					if (pan2.LeaderboardName.Equals (pan1.LeaderboardName)) {
						pan1.AlsoFill.Add (pan2);
						break;
					}
				}
			}
			// Only the panels whose LeaderboardName equals the chosen id get ResetView, in both
			// menu copies.
			foreach (var pan1 in UIElements.MainMenu [0].Find ("Leaderboards").Find ("Leaderboard").Find ("Scroll View").GetComponents<LeaderboardPanel> ()) {
				if (pan1.LeaderboardName.Equals (id)) {
					pan1.ResetView ();
				}
			}
			foreach (var pan2 in UIElements.MainMenu [1].Find ("Leaderboards").Find ("Leaderboard").Find ("Scroll View").GetComponents<LeaderboardPanel> ()) {
				if (pan2.LeaderboardName.Equals (id)) {
					pan2.ResetView ();
				}
			}
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == -108) {
						s.tweenGroup *= -1;
					}
				}
			}
			// Shows only the Title children named after the key, both under Leaderboards/Title and
			// under Leaderboard/Title. For example, key "Abbandoni" activates the child named
			// "Abbandoni", even though its panel id is "n15".
			if (CurrentSubPage == SubPage.Leaderboard) {
				for (var i = 0; i < UIElements.MainMenu.Length; i++) {
					Transform t;
					t = UIElements.MainMenu [i].Find ("Leaderboards");
					foreach (Transform c in t.Find("Title")) {
						c.gameObject.SetActive (c.name.Equals (toLoad));
					}
					t = t.Find ("Leaderboard");
					foreach (Transform c in t.Find("Title")) {
						c.gameObject.SetActive (c.name.Equals (toLoad));
					}
				}
				// On a first load, AfterLeaderboardsLoad is attached as a one-shot before the
				// replay starts, so it runs when that replay ends. If the data was already loaded,
				// it runs at once.
				if (!had) {
					EventDelegate.Add (UIElements.MainMenuTween.onFinished, new EventDelegate (delegate {
						AfterLeaderboardsLoad (id);
					}), true);
					SetToEndElement (UIElements.MainMenu [0].Find ("Header"), GetSubpageIndex (CurrentSubPage));
					SetToEndElement (UIElements.MainMenu [1].Find ("Header"), GetSubpageIndex (CurrentSubPage));
					UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
					UIElements.MainMenuTween.Play (true);
				} else {
					AfterLeaderboardsLoad (id);
				}
			}
			foreach (var i in UIElements.BackButtons) {
				foreach (var s in i.GetComponents<TweenScale> ()) {
					if (s.tweenGroup == 108) {
						s.delay = .7f;
					}
				}
			}
		});
	}

	/// <summary>
	/// In every menu copy, enables only the panel whose name equals id and disables all the others.
	/// If the chosen panel has mirrors, it reads that copy's Switcher. A value of 0 fetches at
	/// once; a value of 1 first calls SocialManager.LoadBuddies and fetches in its callback.
	/// </summary>
	private void AfterLeaderboardsLoad (string id) {
		for (var i = 0; i < UIElements.MainMenu.Length; i++) {
			Transform leaderboard;
			leaderboard = UIElements.MainMenu [i].Find ("Leaderboards").Find ("Leaderboard");
			var p = leaderboard.Find ("Scroll View").GetComponents<LeaderboardPanel> ();
			foreach (var pan in p) {
				if (pan.LeaderboardName.Equals (id)) {
					if (pan.AlsoFill != null && pan.AlsoFill.Count > 0) {
						var v = leaderboard.Find ("Switcher").GetComponent<UISlider> ().value;
						if (v == 0) {
							pan.GetDataOnce (string.Empty, null);
						} else if (v == 1) {
							SocialManager.Instance.LoadBuddies (true, false, delegate {
								pan.GetDataOnce(string.Empty, null);
							});
						}
					}
					pan.enabled = true;
				} else {
					pan.enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Each call adds one to consecutiveMatches. It returns true and resets the counter only when
	/// the count is at least 3, the multi-match is over, and the player is not the host of a
	/// multiplayer room. For example, on the third call after a finished single-player series it
	/// returns true and the counter goes back to 0. When it returns false, the counter keeps
	/// rising, so the next qualifying call fires.
	/// </summary>
	private bool CallInterstitial () {
		if (++consecutiveMatches >= 3) {
			if (MatchManager.IsMultiMatchOver ()) {
				if ((MatchManager.CurrentMatch.Type != MatchManager.Type.MultiPlayer) ||
				    (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom == null) ||
				    (!BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom.AmIHost ())) {
					consecutiveMatches = 0;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Starts the next match. Ad handling depends on match type and on whether the multi-match is
	/// over. A finished single-player story returns to the Storie menu; any other case keeps the
	/// dealer if the series goes on, then starts a rematch for the match type.
	/// </summary>
	public void RepeatMatch () {
		if (AdsManager.Instance.isNativeShowing) {
			AdsManager.Instance.HideNative (true);
		}
		if (MatchManager.CurrentMatch.Type != MatchManager.Type.MultiPlayer) {
			// Advances the interstitial counter. Continue runs while the series goes on, and
			// ReMatch(false) runs once it is over. In multiplayer, ReMatch(true) runs only when
			// the series is over.
			CallInterstitial ();
			Debug.Log ("ADV match ended? " + MatchManager.IsMultiMatchOver ());
			if (!MatchManager.IsMultiMatchOver ()) {
				AdsManager.Instance.Continue ();
			} else {
				AdsManager.Instance.ReMatch (false);
			}
		} else {
			if (MatchManager.IsMultiMatchOver ()) {
				AdsManager.Instance.ReMatch (true);
			}
		}
		// A single-player match with story progress of 0 or more and a stored last result goes
		// back to the menu. The story data, the match and the ad counter are reset, the Storie
		// subpage is chosen, and ResetElement with group 812 is called on both menu copies.
		if (MatchManager.CurrentMatch.Type == MatchManager.Type.SinglePlayer && StorieNatale.currentProgress >= 0 && StorieNatale.lastResult.HasValue) {
			StorieNatale.ResetData ();
			StorieNatale.lastResult = null;
			MatchManager.IsScopone = MatchManager.CurrentMatch.Scopone;
			ResetMatch ();
			MenuPanels ();
			Anal.LogScreen ("Storie");
			BetterMonoBehaviour<UIManager>.Instance.consecutiveMatches = 0;
			UIManager.CurrentSubPage = SubPage.Storie;
			foreach (var c in UIElements.MainMenu) {
				ResetElement (c, 812);
			}
		} else {
			// While the series goes on, the current dealer is carried into the next match.
			// Bluetooth matches use LocalMultiplayerManager.forceDealer and the rest use
			// Match.forceLastDealer. Once the series is over, both are set to -1.
			if (!MatchManager.IsMultiMatchOver ()) {
				if (MatchManager.CurrentMatch.Type == MatchManager.Type.Bluetooth) {
					BetterMonoBehaviour<UIManager>.Instance.Log ("force dealer to " + MatchManager.CurrentMatch.Dealer);
					LocalMultiplayerManager.forceDealer = MatchManager.CurrentMatch.Dealer;
				} else {
					Match.forceLastDealer = MatchManager.CurrentMatch.Dealer;
				}
			} else {
				BetterMonoBehaviour<UIManager>.Instance.Log ("no force dealer?");
				Match.forceLastDealer = -1;
				LocalMultiplayerManager.forceDealer = -1;
			}
			if (MatchManager.CurrentMatch.Type == MatchManager.Type.SinglePlayer) {
				// IsScopone is only set to true here, never cleared, so a non-scopone repeat keeps
				// whatever value it already had.
				if (MatchManager.CurrentMatch.Scopone) {
					MatchManager.IsScopone = true;
				}
				StartCoroutine (_RepeatSingle ());
			} else if (MatchManager.CurrentMatch.Type == MatchManager.Type.MultiPlayer) {
				if (MatchManager.CurrentMatch.Scopone) {
					MatchManager.IsScopone = true;
				}
				StartCoroutine (AskMultiRematch ());
			} else if (MatchManager.CurrentMatch.Type == MatchManager.Type.Bluetooth) {
				LocalMultiplayerManager.Rematch ();
			}
		}
	}

	/// <summary>
	/// Sends the rematch request first, then waits half a second before advancing the interstitial
	/// counter.
	/// </summary>
	private IEnumerator AskMultiRematch () {
		BetterMonoBehaviour<MultiplayerManager>.Instance.AskRematch ();
		yield return new WaitForSeconds (.5f);
		CallInterstitial ();
	}

	/// <summary>
	/// Keeps the start spinner up for about 0.5 seconds. It then waits while an interstitial is
	/// open, for at most 2 seconds, and another 0.5 seconds, so the whole wait is at most about 3
	/// seconds. It then restarts with the same player count and type.
	/// </summary>
	private IEnumerator _RepeatSingle () {
		OpenSpinner (START_MATCH_SPINNER_ID);
		var t = Time.timeSinceLevelLoad;
		while (Time.timeSinceLevelLoad - t < .5f) {
			yield return 0;
		}
		t = Time.timeSinceLevelLoad;
		while (AdsManager.IsInterstitialOpen && Time.timeSinceLevelLoad - t < 2f) {
			yield return 0;
		}
		t = Time.timeSinceLevelLoad;
		while (Time.timeSinceLevelLoad - t < .5f) {
			yield return 0;
		}
		CloseSpinner (START_MATCH_SPINNER_ID);
		StartMatch (MatchManager.CurrentMatch.NumberOfPlayers, MatchManager.CurrentMatch.Type, true);
	}

	/// <summary>
	/// Passes level 0 to AI.SetLevel; the next two buttons pass 1 and 2.
	/// </summary>
	public void AILevelEasy () {
		AI.SetLevel (0);
	}

	public void AILevelMid () {
		AI.SetLevel (1);
	}

	public void AILevelHard () {
		AI.SetLevel (2);
	}

	/// <summary>
	/// Scopone is always a four-player match. IsScopone is set before the coroutine starts, so
	/// GoToSinglePlayerMatch already sees it.
	/// </summary>
	public void SingleScopone () {
		MatchManager.IsScopone = true;
		StartCoroutine (GoToSinglePlayerMatch (4));
	}

	/// <summary>
	/// The plain 2-, 3- and 4-player buttons clear IsScopone, so a scopone flag left from an
	/// earlier match does not carry over.
	/// </summary>
	public void SinglePlayer2 () {
		MatchManager.IsScopone = false;
		StartCoroutine (GoToSinglePlayerMatch (2));
	}

	public void SinglePlayer3 () {
		MatchManager.IsScopone = false;
		StartCoroutine (GoToSinglePlayerMatch (3));
	}

	public void SinglePlayer4 () {
		MatchManager.IsScopone = false;
		StartCoroutine (GoToSinglePlayerMatch (4));
	}

	#endregion
}
