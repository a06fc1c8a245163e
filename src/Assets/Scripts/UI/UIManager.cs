/*
 * Handles the menu-side flow of the game UI: returning widgets to their tween start states,
 * tearing down a finished or abandoned match, and routing back to the home screen or the
 * multiplayer details page depending on match type. It also picks and shows the dated,
 * version-gated communications popup, runs the nickname and rating popups, and starts matches.
 * Most UI work is done once for every entry in UIElements lists such as MainMenu, Popups and
 * MessagesContainers, so each copy of a screen stays in step. The static flags firstTime and
 * menuReady link _GoToMainMenu to GoToSubMenu, which waits until the menu has come up for the
 * first time.
 */
using System.Collections.Generic;
using System;
using Daltebex;
using Daltebex.Dynamo;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public partial class UIManager : BetterMonoBehaviour<UIManager>
{
	/// <summary>
	/// Walks the whole subtree under main depth-first, and for each child snaps every tweener whose
	/// tweenGroup is listed back to its from value. An error on one child is logged and that
	/// child's descendants are still visited, because the recursive call sits outside the try.
	/// </summary>
	public static void ResetElement(Transform main, params int[] tweenGroups)
	{
		for (int i = 0; i < main.childCount; i++)
		{
			try
            {
                var child = main.GetChild(i);
                if (child == null)
                    continue;
				var label = child.GetComponent<UIWidget>();
				var panel = child.GetComponent<UIPanel>();
				var coll = child.GetComponent<BoxCollider>();
				var coll2d = child.GetComponent<BoxCollider2D>();
				var twns = child.GetComponents<UITweener>();

				if (twns != null)
					foreach (var t in twns)
						if (tweenGroups.Contains(t.tweenGroup))
                        {
                            // Exact type checks are used, so a subclass of one of these tweens
                            // matches no branch and is left alone.
                            if (t.GetType() == typeof(TweenPosition))
								child.localPosition = (t as TweenPosition).from;
							else if (t.GetType() == typeof(TweenScale))
								child.localScale = (t as TweenScale).from;
							else if (t.GetType() == typeof(TweenRotation))
                            {
                                // The Settings node directly under Main Menu gets a zero rotation
                                // rather than its tween's start angle.
                                if (child.name.Equals("Settings") && child.parent != null && child.parent.name.Equals("Main Menu"))
                                    child.localEulerAngles = Vector3.zero;
                                else
                                    child.localEulerAngles = (t as TweenRotation).from;
                            }
							else if (t.GetType() == typeof(TweenFill))
                            {
                                var vc = child.GetComponent<UISprite>();
                                if (vc != null)
    								vc.fillAmount = (t as TweenFill).from;
                            }
							else if (t.GetType() == typeof(TweenHeight))
                            {
                                if (label != null)
                                    label.height = (t as TweenHeight).from;
							}
							else if (t.GetType() == typeof(TweenAlpha))
							{
								// A from alpha of zero both sets the alpha and deactivates the
								// object, so a hidden-at-start element is fully off after the
								// reset.
								if (label != null || panel != null)
								{
									if (label != null)
									{
										label.alpha = (t as TweenAlpha).from;
										if ((t as TweenAlpha).from == 0)
											label.gameObject.SetActive(false);
									}
									if (panel != null)
									{
										panel.alpha = (t as TweenAlpha).from;
										if ((t as TweenAlpha).from == 0)
											panel.gameObject.SetActive(false);
									}
									continue;
								}
							}
							else if (t.GetType() == typeof(TweenCollider))
							{
								if (coll != null)
									coll.enabled = false;
							}
							else if (t.GetType() == typeof(TweenCollider2D))
							{
								if (coll2d != null)
									coll2d.enabled = false;
							}
                        }
                // After the tweener pass, any BoxCollider2D on the child is enabled, whatever the
                // tween branches did to it.
                var coll2dLast = child.GetComponent<BoxCollider2D>();
                if (coll2dLast != null)
                    coll2dLast.enabled = true;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError(e.StackTrace);
			}

			ResetElement(main.GetChild(i), tweenGroups);
		}
	}

    /// <summary>
    /// Counts delay seconds against Time.timeSinceLevelLoad, checking once at each frame end. Only
    /// a single-player match is started from here. Both spinners are closed on every path.
    /// </summary>
    private static System.Collections.IEnumerator DelayedInitMatch(float delay, int players, MatchManager.Type type)
    {
        var t = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - t < delay)
            yield return new WaitForEndOfFrame();

        if (type == MatchManager.Type.SinglePlayer)
            MatchManager.InitMatch(players);
        CloseSpinner(START_MATCH_SPINNER_ID);
        CloseSpinner(LOCAL_MULTIPLAYER_SPINNER_ID);
    }

	/// <summary>
	/// Clears all match state and visuals. Cards are collected by tag before any teardown runs.
	/// Coroutines on the match manager and on every CardManager are stopped before objects are
	/// destroyed, so no running routine touches a destroyed card. Returns at once if there is no
	/// MatchManager instance.
	/// </summary>
	public static void ResetMatch()
	{
		if (MatchManager.Instance == null)
			return;
		
		var cards = GameObject.FindGameObjectsWithTag("Card");

		MatchManager.Instance.StopAllCoroutines();

        if (MatchManager.CurrentMatch != null)
        {
            foreach (var t in TableManager.Instances)
                if (t.Value != null)
                    t.Value.RefreshPositions();

            foreach (var c in TableManager.Static.GetComponentsInChildren<CardManager>())
                if (c != null)
                    c.StopAllCoroutines();
            foreach (var c in TableManager.NonStatic.GetComponentsInChildren<CardManager>())
                if (c != null)
                    c.StopAllCoroutines();
            Card.RefreshCardSize();

            if (MatchManager.CurrentMatch.Deck != null)
                MatchManager.CurrentMatch.Deck.RefreshPosition();
        }

		// Cards are destroyed from the end of the array backward; Unity finishes the destruction
		// at the end of the frame.
		for (int i = cards.Length - 1; i >= 0; i--)
		{
			if (cards[i] != null)
				GameObject.Destroy(cards[i]);
		}

		// Removes every child named Possibilities under each non-static table.
		foreach (Transform t in TableManager.NonStatic)
		{
			for (int i = t.childCount - 1; i >= 0; i--)
			{
                if (t.GetChild(i).name.Equals("Possibilities"))
				    GameObject.Destroy(t.GetChild(i).gameObject);
			}
		}

        TableManager.SetOverlaySprite(false);

        foreach (Transform e in UIElements.EndGame)
        {
            if (e != null)
                e.gameObject.SetActive(false);
        }

        // CurrentMatch is cleared only after the block above has read its Deck, and before the
        // player indicators are refreshed at the end.
        MatchManager.CurrentMatch = null;

		MatchManager.ProcessingTurn = false;
		Deck.dealing = false;

		foreach (var t in TableManager.Instances)
		{
			if (t.Value != null)
				t.Value.RefreshPlayerIndicators();
		}
	}

	/// <summary>
	/// Callback for the match-length sliders: UIProgressBar.current is the slider that fired. Its
	/// value is rounded, for example 2.6 becomes 3. The result is saved under MatchLength and
	/// copied to every other slider.
	/// </summary>
	public void SelectMatchLength()
    {
        // spPs is filled lazily with the Card panels of both main menus; ResetWs repeats the same
        // lookup if it runs first.
        if (this.spPs == null)
        {
            this.spPs = new UIPanel[2];
            this.spPs[0] = UIElements.MainMenu[0].Find(CARDS_BUTTONS).Find(SINGLE_PLAYER).Find("Card").GetComponent<UIPanel>();
            this.spPs[1] = UIElements.MainMenu[1].Find(CARDS_BUTTONS).Find(SINGLE_PLAYER).Find("Card").GetComponent<UIPanel>();
        }
        // The panels are made non-static so their widgets redraw with the new selection; ResetWs
        // sets them static again one frame later.
        this.spPs[0].widgetsAreStatic = false;
        this.spPs[1].widgetsAreStatic = false;

        UIProgressBar prog = UIProgressBar.current;
        int a = Mathf.RoundToInt(prog.value);
        BetterPrefs.SetInt("MatchLength", a);
        
        foreach (var matchLengthSlider in UIElements.MatchLengthSliders)
        {
            if (matchLengthSlider == null)
                continue;
            if (matchLengthSlider != prog)
                matchLengthSlider.value = prog.value;
            matchLengthSlider.GetComponent<UIWidget>().enabled = true;
        }

        // Selected and unselected markers are matched by their object name parsed as an integer,
        // so each name must be numeric or int.Parse throws.
        foreach (var s in UIElements.MatchLengthSelected)
            if (s != null)
                s.SetActive(int.Parse(s.name) == a);
        foreach (var s in UIElements.MatchLengthUnselected)
            if (s != null)
                s.SetActive(int.Parse(s.name) != a);

        StartCoroutine(ResetWs());
    }

    /// <summary>
    /// Waits for the end of the frame so the panels set non-static in SelectMatchLength can redraw,
    /// then marks them static again.
    /// </summary>
    System.Collections.IEnumerator ResetWs()
    {
        yield return new WaitForEndOfFrame();
        if (this.spPs == null)
        {
            this.spPs = new UIPanel[2];
            this.spPs[0] = UIElements.MainMenu[0].Find(CARDS_BUTTONS).Find(SINGLE_PLAYER).Find("Card").GetComponent<UIPanel>();
            this.spPs[1] = UIElements.MainMenu[1].Find(CARDS_BUTTONS).Find(SINGLE_PLAYER).Find("Card").GetComponent<UIPanel>();
        }
        this.spPs[0].widgetsAreStatic = true;
        this.spPs[1].widgetsAreStatic = true;
    }

    /// <summary>
    /// Leaves the current match or screen. WinsInARow and the StorieNatale data are reset on every
    /// call. What follows depends on the match type. Single player and Bluetooth return home.
    /// Multiplayer returns to the multiplayer details page and leaves the room. With no match, the
    /// main menu is also reset. The interstitial flag is honored only when a match exists.
    /// </summary>
    public static void GoToMainMenu(bool interstitial = false, bool leftMatch = true)
	{ 
		MatchManager.WinsInARow = 0;
        StorieNatale.ResetData();
        StorieNatale.lastResult = null;

        if (MatchManager.CurrentMatch != null)
        {
            if (MatchManager.CurrentMatch.Type == MatchManager.Type.SinglePlayer)
            {
                // The Scopone flag is copied from the match before ResetMatch sets CurrentMatch to
                // null.
                MatchManager.IsScopone = MatchManager.CurrentMatch.Scopone;
                ResetMatch();
                MenuPanels();
                if (interstitial)
                    AdsManager.Instance.LeftMatch();
                Anal.LogScreen("Home");
                Instance.consecutiveMatches = 0;
                CurrentSubPage = SubPage.None;
                Instance.StartCoroutine(_GoToMainMenu());
            }
            else if (MatchManager.CurrentMatch.Type == MatchManager.Type.MultiPlayer)
            {
                // Starts the details transition first; its own ResetMatch runs several frames
                // later.
                Instance.StartCoroutine(_GoToMultiDetails());
                // A multiplayer match left before it ended adds 1 to the Abbandoni Production
                // score. The stats upload runs in the callback whatever its success value.
                if (!MatchManager.CurrentMatch.MatchEnded)
                {
                    if (leftMatch)
                    {
                        SyncManager.SendScore("Abbandoni Production", 1, delegate(bool success)
                        {
                            SyncManager.SendStatsToStorage();
                        }, false);
                    }
                }
                MatchManager.IsScopone = MatchManager.CurrentMatch.Scopone;
                MultiplayerManager.Instance.LeaveRoom();
                if (interstitial)
                    AdsManager.Instance.LeftMatch();
                Anal.LogScreen("Multiplayer Details");
                Instance.consecutiveMatches = 0;
                CurrentSubPage = SubPage.MultiDetails;
                // ResetMatch comes last in this branch because the lines above still read
                // CurrentMatch.
                ResetMatch();
            }
            else if (MatchManager.CurrentMatch.Type == MatchManager.Type.Bluetooth)
            {
                ResetMatch();
                MenuPanels();
                if (interstitial)
                    AdsManager.Instance.LeftMatch();
                Anal.LogScreen("Home");
                Instance.consecutiveMatches = 0;
                CurrentSubPage = SubPage.None;
                Instance.StartCoroutine(_GoToMainMenu());
                LocalMultiplayerManager.Disconnect();
            }

            // CurrentMatch has already been cleared by ResetMatch in every branch above, so this
            // reset does not depend on the match object.
            MatchManager.ResetMultiMatchData(4);
        }
        else
        {
                ResetMatch();
                MenuPanels();
                Anal.LogScreen("Home");
                Instance.consecutiveMatches = 0;
                CurrentSubPage = SubPage.None;
                ResetMainMenu();
                Instance.StartCoroutine(_GoToMainMenu());
        }
	}

    /// <summary>
    /// Plays the menu back to the multiplayer details page in steps one frame apart. First tween
    /// group 201 is reset, then 211, 212, 111 and 112. Next, each main menu's Multiplayer card
    /// button is turned edge-on at 90 degrees on Y and the Multiplayer page and all its children
    /// are shown. Any error in that step is swallowed. Finally it resets the match again, restores
    /// the menu panels and refreshes every MultiplayerCardUI.
    /// </summary>
    static System.Collections.IEnumerator _GoToMultiDetails()
    {
        foreach (var main in UIElements.MainMenu)
            ResetElement(main, 201);
        yield return new WaitForEndOfFrame();
        foreach (var main in UIElements.MainMenu)
            ResetElement(main, 211, 212, 111, 112);
        yield return new WaitForEndOfFrame();

        try
        {
            foreach (var main in UIElements.MainMenu)
            {
                main.Find(CARDS_BUTTONS).Find(MULTIPLAYER).localEulerAngles = new Vector3(0, 90, 0);
                main.Find(MULTIPLAYER).localEulerAngles = Vector3.zero;
                main.Find(MULTIPLAYER).gameObject.SetActive(true);
                foreach (Transform tt in main.Find(MULTIPLAYER))
                    tt.gameObject.SetActive(true);
            }
        }catch{}
        yield return new WaitForEndOfFrame();
        ResetMatch();
        MenuPanels();
        foreach (var m in MultiplayerCardUI.Instances)
            m.Refresh();
    }

    /// <summary>
    /// Plays the main menu tween using the ADD_SOCIAL_SPINNER_ID group and waits for it to finish,
    /// plus 0.1 seconds. The first call after launch also waits another 0.1 seconds. It then logs
    /// the launch settings and sets menuReady, which GoToSubMenu waits for.
    /// </summary>
    static System.Collections.IEnumerator _GoToMainMenu()
    {
        UIElements.MainMenuTween.tweenGroup = ADD_SOCIAL_SPINNER_ID;
        UIElements.MainMenuTween.Play(true);
        while (UIElements.MainMenuTween.IsPlaying)
            yield return 0;

        yield return new WaitForSeconds(0.1f);

        if (firstTime)
        {
            firstTime = false;

            float t = Time.timeSinceLevelLoad;
            while (Time.timeSinceLevelLoad - t < 0.1f)
                yield return new WaitForEndOfFrame();

            OnAppLaunchDone();
            menuReady = true;

            // While joining an invite, the message popup and the home interstitial are skipped for
            // this launch.
            if (!SyncManager.Instance.joiningInvite)
            {
                // On the first launch ever, the tutorial message is shown and Mtutorial is set.
                // Later launches fetch the remote communications and count the open in
                // storieOpenCount.
                if (!BetterPrefs.GetBool("Mtutorial"))
                {
                    BetterPrefs.SetBool("Mtutorial", true);
                    Instance.MessagesTutorial();
                }
                else
                {
                    MessagesController.GetMessages(Instance, delegate {
                        Instance.FillMessage(MessagesController.Communications);
                    });
                    int osc = BetterPrefs.GetInt("storieOpenCount");
                    osc++;
                    BetterPrefs.SetInt("storieOpenCount", osc);
                }
                

                // HomeInterstitial defaults to -1, which turns the home ad off.
                // LastHomeInterstitial goes up by one each launch that gets here. With
                // HomeInterstitial at 3, launches one and two only count, and launch three passes
                // the check. Because the counter is not reset here, every later launch passes too.
                int hIval = BetterPrefs.GetInt("HomeInterstitial", -1);
                BetterPrefs.SetInt("LastHomeInterstitial", BetterPrefs.GetInt("LastHomeInterstitial", 0) + 1);

                Debug.Log("[PRESAGE]" + hIval + " " + BetterPrefs.GetInt("LastHomeInterstitial"));

                if (hIval >= 0 && BetterPrefs.GetInt("LastHomeInterstitial") >= hIval)
                {
                    // The Presage ad needs both the config flag and ads not disabled by purchase,
                    // but RequestInterstitial runs whenever the threshold is met.
                    if (PresageConfig.PresageEnabled && !IAPDBManager.AdsDisabled)
                        AdsManager.ShowPresage(new AdsManager.PresageHandlerStartApp());
                    RequestInterstitial();
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the current app version lies between com.minVersion and com.maxVersion,
    /// comparing dot-separated numeric segments. Missing or non-numeric segments count as 0. An
    /// exact string match with either bound passes at once. Any exception, such as a null bound,
    /// gives false.
    /// </summary>
    bool CheckVersion(Communication com) 
    {
        if (com.minVersion == AppVersion.GetCurrentVersion() || com.maxVersion == AppVersion.GetCurrentVersion())
            return true;

        try
        {
            string[] minversion = com.minVersion.Split(new char[] { '.' });
            string[] maxversion = com.maxVersion.Split(new char[] { '.' });
            string[] cversion = AppVersion.GetCurrentVersion().Split(new char[] { '.' });
            // Lower bound check: the first segment that differs decides. With min 1.2 and current
            // 1.10, segment 0 is equal and segment 1 is 10 against 2, so the loop breaks and the
            // current version is accepted. A current version of 1.1 would return false.
            for (int i = 0; i < minversion.Length || i < cversion.Length; i++)
            {
                int iv = 0, cv = 0;
                if (minversion.Length > i && !int.TryParse(minversion[i], out iv))
                    iv = 0;
                if (cversion.Length > i && !int.TryParse(cversion[i], out cv))
                    cv = 0;
                if (cv < iv)
                    return false;
                else if (cv > iv)
                    break;
            }
            // Upper bound check, mirrored: against max 999.999, current 1.10 has 1 below 999 at
            // segment 0 and returns true. Equal versions fall through to the final true.
            for (int i = 0; i < maxversion.Length || i < cversion.Length; i++)
            {
                int iv = 0, cv = 0;
                if (maxversion.Length > i && !int.TryParse(maxversion[i], out iv))
                    iv = 0;
                if (cversion.Length > i && !int.TryParse(cversion[i], out cv))
                    cv = 0;
                if (cv > iv)
                    return false;
                else if (cv < iv)
                    return true;
            }
            return true;
        }
        catch { 
            return false;
        }
    }

    /// <summary>
    /// Chooses the first communication, in list order, whose start and end dates include today and
    /// which passes CheckVersion. It stores it in currentComm and writes it into every popup copy.
    /// An empty or null list hides the message entry in all containers.
    /// </summary>
    private void FillMessage(List<Communication> comms)
    {
        if (comms == null || comms.Count == 0)
        {
            foreach (var m in UIElements.MessagesContainers)
                m.Find("Messages").gameObject.SetActive(false);
            return;
        }

        foreach (var com in comms)
        {
            if (com.start <= DateTime.Now.Date && com.end >= DateTime.Now.Date && CheckVersion(com))
            {
                 currentComm = com;
                 break;
            }
        }
        if (currentComm != null)
        {
            // The entry animates only while this message differs from the one saved as LastComm,
            // which OpenMessages writes. A message therefore stops animating once it has been
            // opened.
            bool animate = !BetterPrefs.GetString("LastComm", "-").Equals(currentComm.message);
            foreach (var p in UIElements.Popups)
            {
                var messages = p.Find("Messages");

                var title = messages.Find("Title").GetComponent<UILabel>();
                var message = messages.Find("Message").GetComponent<UILabel>();

                title.text = currentComm.title;
                message.text = currentComm.message;
                // An empty button1 hides the left button; the right button always gets button2's
                // text.
                if (!string.IsNullOrEmpty(currentComm.button1))
                    messages.Find("ButtonL").GetChild(0).GetComponent<UILabel>().text = currentComm.button1;
                else
                    messages.Find("ButtonL").gameObject.SetActive(false);
                messages.Find("ButtonR").GetChild(0).GetComponent<UILabel>().text = currentComm.button2;
                
            }

            foreach (var m in UIElements.MessagesContainers)
            {
                var messages = m.Find("Messages");

                messages.gameObject.SetActive(true);
                messages.GetComponent<TweenRotation>().enabled = animate;
                messages.localEulerAngles = Vector3.zero;
            }
            // A forceOpen message opens by itself, but only the first time it is seen, since
            // animate is false once it has been opened.
            if (currentComm.forceOpen && animate)
                OpenMessages();
        }
        else
        {
            foreach (var m in UIElements.MessagesContainers)
                m.Find("Messages").gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Builds a one-item list holding a localized tutorial message and passes it through
    /// FillMessage, so it uses the same display path as remote messages. It then fades in the
    /// tutorial overlay in every messages container.
    /// </summary>
    void MessagesTutorial()
    {
        List<Communication> mt = new List<Communication>();
        mt.Add(new
            Communication(LocalizationManager.GetString("messages_tutorial_message"),
                LocalizationManager.GetString("messages_tutorial_title"),
                string.Empty,
                "OK",
                0, 
                string.Empty,
                "1.0",
                "999.999",
                DateTime.Now.Date.AddDays(-1),
                DateTime.Now.Date.AddDays(1),
                false
            )
        );
        FillMessage(mt);

        foreach (var m in UIElements.MessagesContainers)
        {
            var bg = m.Find("TutorialBG").GetComponent<UISprite>();
            var t = m.Find("TutorialText").GetComponent<UILabel>();
            StartCoroutine(_MessagesTutorial(bg, t));
        }
    }
    /// <summary>
    /// Fades over 0.5 seconds: each frame adds deltaTime / 0.5 to p, so at 60 fps the fade takes
    /// about 30 frames. The background ends at 0.8 alpha and the text fully opaque. The final
    /// assignments set those exact end values once the loop stops.
    /// </summary>
    System.Collections.IEnumerator _MessagesTutorial(UIWidget bg, UIWidget t)
    {
        bg.alpha = 0f;
        t.alpha = 0f;
        bg.gameObject.SetActive(true);
        t.gameObject.SetActive(true);
        float p = 0f;
        while (p < 1f)
        {
            p += Time.deltaTime / 0.5f;
            bg.alpha = Mathf.Lerp(0, 0.8f, p);
            t.alpha = Mathf.Lerp(0, 1, p);
            yield return 0;
        }
        bg.alpha = 0.8f;
        t.alpha = 1f;
    }
    void CloseMessagesTutorial()
    {
        foreach (var m in UIElements.MessagesContainers)
        {
            var bg = m.Find("TutorialBG").gameObject;
            var t = m.Find("TutorialText").gameObject;
            bg.SetActive(false);
            t.SetActive(false);
        }
    }

    /// <summary>
    /// Always hides the tutorial overlay. If a message is selected, it records the message as seen
    /// in LastComm, which stops its entry animation in FillMessage from then on. It also resets the
    /// entry rotation and shows the message popup.
    /// </summary>
    public void OpenMessages()
    {
        CloseMessagesTutorial();

        if (currentComm != null)
        {
            BetterPrefs.SetString("LastComm", currentComm.message);

            foreach (var m in UIElements.MessagesContainers)
            {
                var messages = m.Find("Messages");
                messages.GetComponent<TweenRotation>().enabled = false;
                messages.localEulerAngles = Vector3.zero;
            }
            
            foreach (var p in UIElements.Popups)
            {
                var messages = p.Find("Messages");
                messages.gameObject.SetActive(true);
            }
        }
    }
	public void CloseMessages()
    {
        CloseMessagesTutorial();
        
        foreach (var p in UIElements.Popups)
        {
            var messages = p.Find("Messages");
            messages.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Runs the right button's action after closing the popup. Type 1 opens currentComm.action as a
    /// URL, and type 2 treats it as a submenu code for GoToSubMenu. Any other type only closes the
    /// popup.
    /// </summary>
    public void ButtonRAction()
    {
        CloseMessages();
        if (currentComm.type == 1)
            Application.OpenURL(currentComm.action);
        else if (currentComm.type == 2)
            StartCoroutine(GoToSubMenu(currentComm.action));
    }

    /// <summary>
    /// Waits each frame until the UIManager instance exists and the first main-menu pass has set
    /// menuReady. It then opens the screen named by the code. Unknown codes do nothing, and the
    /// instant parameter is not read.
    /// </summary>
    public static System.Collections.IEnumerator GoToSubMenu(string submenu, bool instant = false)
    {
        while (Instance == null || !menuReady)
            yield return 0;
        switch (submenu)
        {
            case "SPT":
                Instance.SelectedElement(TransformfromSubPage(SubPage.Singleplayer));
                // The tournament codes first open the single or multiplayer page, then wait 0.75
                // seconds before pressing the tournament button.
                yield return new WaitForSeconds(0.75f);
                Instance.TournamentButton();
                break;
            case "MPT":
                Instance.SelectedElement(TransformfromSubPage(SubPage.MultiPlayer));
                yield return new WaitForSeconds(0.75f);
                Instance.TournamentButton();
                break;
            case "SP":
                Instance.SelectedElement(TransformfromSubPage(SubPage.Singleplayer));
                break;
            case "MP":
                Instance.SelectedElement(TransformfromSubPage(SubPage.MultiPlayer));
                break;
            case "SPL":
                Instance.LeaderboardsSingle();
                break;
            case "MPL":
                Instance.LeaderboardsMulti();
                break;
            case "FL":
                Instance.LeaderboardsFortunato();
                break;
            case "AL":
                Instance.LeaderboardsAbbandoni();
                break;
            case "STAT":
                Instance.Statistics();
                break;
            case "ACHI":
                Instance.Achievements();
                break;
            case "VIP":
                Instance.Storie();
                break;
        }
    }

	/// <summary>
	/// Sends analytics once per launch: the installed-apps report and the current values of the
	/// game-variant, card-rotation and auto-reorder settings.
	/// </summary>
	static void OnAppLaunchDone()
	{
        InstalledApps.InstalledAppsAnalytics();

		Anal.LogEvent(SETTINGS, "GameSelected", string.Format("Napola {0} ReBello {1} Asso {2}", 
			BetterPrefs.GetBool("Napola"), BetterPrefs.GetBool("ReBello"), BetterPrefs.GetBool("AssoPigliatutto")));
		Anal.LogEvent(SETTINGS, "CardRotated", BetterPrefs.GetBool("RotateOnTable").ToString());
		Anal.LogEvent(SETTINGS, "AutoReorder", BetterPrefs.GetBool("ReorderHand").ToString());
	}

	/// <summary>
	/// Clears the WhatsNew52 flag and hides every WhatsNew popup; AgainNew hides them without
	/// touching the flag.
	/// </summary>
	public void UnderstoodNew()
	{
		BetterPrefs.SetBool("WhatsNew52", false);
        foreach (Transform p in UIElements.UIRoot.Find("Popups"))
        {
            var w = p.Find("WhatsNew");
            if (w != null)
                w.gameObject.SetActive(false);
        }
	}
	public void AgainNew()
	{
        foreach (Transform p in UIElements.UIRoot.Find("Popups"))
        {
            var w = p.Find("WhatsNew");
            if (w != null)
                w.gameObject.SetActive(false);
        }
	}

    /// <summary>
    /// Each of the VideoN handlers opens one fixed external video page in the system browser.
    /// </summary>
    public void Video1()
    {
        Application.OpenURL("https://www.youtube.com/user/VelteVio");
    }
    public void Video2()
    {
        Application.OpenURL("https://www.youtube.com/watch?v=vt21JDDTkZQ");
    }
    public void Video3()
    {
        Application.OpenURL("https://www.youtube.com/watch?v=2miInMUThTo");
    }
    public void Video4()
    {
        Application.OpenURL("https://www.youtube.com/watch?v=sbU7PfD-p_Y");
    }
    public void Video5()
    {
        Application.OpenURL("https://www.youtube.com/watch?v=dv6-rPIYjuw");
    }
	
	#region Choose Nick
	
	/// <summary>
	/// Shows the first child named Nick in each popup root. Before that, it clears every nickname
	/// input and disables the OK buttons so an empty name cannot be confirmed.
	/// </summary>
	public static void ShowChooseNick()
    {
        foreach (var i in UIElements.NickOKs)
            i.isEnabled = false;
        foreach (var i in UIElements.NickInputs)
            i.value = string.Empty;
        foreach (var p in UIElements.Popups)
            foreach (Transform ans in p)
                if (ans.name.Equals("Nick"))
                {
                    ans.gameObject.SetActive(true);
                    break;
                }
    }

    public static void HideChooseNick()
    {
        foreach (var i in UIElements.NickOKs)
            i.isEnabled = false;
        foreach (var i in UIElements.NickInputs)
            i.value = string.Empty;
        foreach (var p in UIElements.Popups)
            foreach (Transform ans in p)
                if (ans.name.Equals("Nick"))
                {
                    ans.gameObject.SetActive(false);
                    break;
                }
        // Marks the nickname popup as shown, whichever way it was closed.
        BetterPrefs.SetBool("ShownNickPopup", true);
    }

    public void SetNickname()
    {
        // Reads only the first input, which OnNickChanged keeps in step with the others.
        SyncManager.SetDisplayData(UIElements.NickInputs[0].value);
        HideChooseNick();
    }
    public void NickLogFB()
    {
        HideChooseNick();
        FacebookLogin();
    }
    public void NickLogT()
    {
        HideChooseNick();
        TwitterLogin();
    }
    public void NickLogG()
    {
        HideChooseNick();
        GooglePlusLogin();
    }
    /// <summary>
    /// Enables the OK buttons only for a name longer than 4 characters with no leading or trailing
    /// space. For example, abcde passes, while abcd and " abcde" do not. The typed value is then
    /// copied into every other nickname input.
    /// </summary>
    public void OnNickChanged()
    {
        if (UIInput.current != null)
        {
            if (UIInput.current.value.Length > 4 &&
                !UIInput.current.value.StartsWith(" ") &&
                !UIInput.current.value.EndsWith(" "))
            {
                foreach (var i in UIElements.NickOKs)
                    i.isEnabled = true;
            }
            else
            {
                foreach (var i in UIElements.NickOKs)
                    i.isEnabled = false;
            }
            foreach (var i in UIElements.NickInputs)
            {
                if (i == null)
                    continue;
                if (UIInput.current != i)
                    i.value = UIInput.current.value;
            }
        }
    }
    #endregion
	
	#region Rate Popup
	
    /// <summary>
    /// Logs the Rate Popup screen and shows the Vote child of each popup root that has one;
    /// HideRate hides them and logs Home.
    /// </summary>
    public static void ShowRate()
    {
        Anal.LogScreen("Rate Popup");
        foreach (var p in UIElements.Popups)
        {
            if (p != null)
            {
                var rate = p.Find("Vote");
                if (rate != null)
                    rate.gameObject.SetActive(true);
            }
        }	            
    }
    public static void HideRate()
    {
        Anal.LogScreen("Home");
        foreach (var p in UIElements.Popups)
        {
            if (p != null)
            {
                var rate = p.Find("Vote");
                if (rate != null)
                    rate.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Logs the positive answer, unlocks the Ruffiano achievement, opens the store page and stores
    /// -10 under TimesOpened before hiding the popup.
    /// </summary>
    public void Rate()
    {
        Anal.LogEvent("Rate", "Yes", string.Empty);
        AchievementsManager.UnlockAchievement(Achievement.Ruffiano, true);
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.VelteVio.Scopa");
        BetterPrefs.SetInt("TimesOpened", -10);
        HideRate();
		
    }
    public void LaterRate()
    {
        Anal.LogEvent("Rate", "Later", string.Empty, 0);
        HideRate();
    }
	
	#endregion
	
	#region Matches
    /// <summary>
    /// Prepares the UI for a new match. A showing native ad is hidden, and one is loaded if none is
    /// ready. The match panels are shown, the match state is reset unless resetMatch is false, and
    /// player indicators are set on both the portrait and landscape tables.
    /// </summary>
    public static void StartMatch(int players, MatchManager.Type type, bool resetMatch = true)
    {
        if (AdsManager.Instance.isNativeShowing)
            AdsManager.Instance.HideNative(true);
        if (!AdsManager.Instance.isNativeLoaded)
            AdsManager.Instance.LoadNative();

        // Only single player opens the start spinner; DelayedInitMatch closes both spinners for
        // every type.
        if (type == MatchManager.Type.SinglePlayer)
            OpenSpinner(START_MATCH_SPINNER_ID);

        Anal.LogScreen(type.ToString() + " Game");
        MatchPanels();

        if (resetMatch)
            ResetMatch();

        TableManager.Instances[UIElements.Portrait].SetPlayerIndicators(players);
        TableManager.Instances[UIElements.Landscape].SetPlayerIndicators(players);

        // Single player waits 1 second before the match starts. Multiplayer and Bluetooth wait 0.1
        // seconds, and DelayedInitMatch does not start their matches. Any other type starts no
        // coroutine.
        if (type == MatchManager.Type.SinglePlayer)
            Instance.StartCoroutine(DelayedInitMatch(1, players, type));
        else if (type == MatchManager.Type.MultiPlayer)
            Instance.StartCoroutine(DelayedInitMatch(0.1f, players, type));
        else if (type == MatchManager.Type.Bluetooth)
            Instance.StartCoroutine(DelayedInitMatch(0.1f, players, type));
    }
    #endregion
}
