/*
 * Drives several screens of the UI singleton: posting a message to the social networks switched on
 * in BetterPrefs, opening and closing the in-game chat, moving between main-menu subpages, and the
 * multiplayer invite cards. Most transitions set a tween group number on UIElements.MainMenuTween
 * or GameUITween and call Play, then attach follow-up work to its onFinished list as one-shot
 * delegates. Many scene objects exist twice, once per orientation, so loops touch every copy and
 * input focus goes to the copy whose layer matches OrientationManager.CurrentOrientation. Fields
 * such as sharesToDo, shareTxt, chatOpen and playingScopaAnim carry state from a call to the
 * callbacks or coroutines it starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Daltebex;
using UnityEngine;

public partial class UIManager : BetterMonoBehaviour<UIManager>
{
	/// <summary>
	/// Sends the text of the first share input to each network whose BetterPrefs flag is on. It
	/// does nothing if the text is empty or no network is enabled, and it closes the share window
	/// right after starting the requests without waiting for them.
	/// </summary>
	public void OnShareSubmit(){
		if (UIElements.ShareInputs [0] != null && UIElements.ShareInputs [0].value.Length > 0) {
			if (BetterPrefs.GetBool ("ShareFB", false) || BetterPrefs.GetBool ("ShareTwitter", false) || BetterPrefs.GetBool ("ShareGplus", false)) {
				string msg = UIElements.ShareInputs [0].value;
				// The counter is filled completely before any Share call starts, so a callback
				// that fires at once cannot reach zero early. With Facebook and Twitter on,
				// sharesToDo is 2. The first OnShareDone call drops it to 1, and the second drops
				// it to 0 and shows the toast.
				sharesToDo = 0;
				if (BetterPrefs.GetBool ("ShareFB", false)) {
					sharesToDo++;
				}
				if (BetterPrefs.GetBool ("ShareTwitter", false)) {
					sharesToDo++;
				}
				if (BetterPrefs.GetBool ("ShareGplus", false)) {
					sharesToDo++;
				}

				if (BetterPrefs.GetBool ("ShareFB", false)) {
					shareTxt = msg;
					SocialCommon.Share (SocialCommon.SocialNetwork.Facebook, msg, false, OnShareDoneFB);
				}
				if (BetterPrefs.GetBool ("ShareTwitter", false))
				{
					shareTxt = msg;
					SocialCommon.Share (SocialCommon.SocialNetwork.Twitter, msg + " https://game.example/download", false, OnShareDoneTwitter);
				}
				if (BetterPrefs.GetBool ("ShareGplus", false))
				{
					shareTxt = msg;
					SocialCommon.Share (SocialCommon.SocialNetwork.GooglePlus, msg, false, OnShareDoneGP);
				}
				CloseShareWindow ();
			}
		}
	}
	public void SelectShare(UIInput s){
		s.isSelected = true;
	}
	/// <summary>
	/// Toggles the Facebook share flag straight away if the user is logged in, the network is
	/// linked on this device, or the flag is already on, so switching it off never needs a login.
	/// Otherwise the toggle runs only as the login callback.
	/// </summary>
	public void ShareActivateFB(){
		if (SocialCommon.IsFacebookLoggedIn || SyncManager.SocialNetworksOnDevice.Contains (SocialNetwork.Facebook) || BetterPrefs.GetBool ("ShareFB", false)) {
			_ShareActivateFB ();
		}
		else {
			SocialCommon.FacebookLogin (_ShareActivateFB, false);
		}
	}
	/// <summary>
	/// Flips the stored flag and then updates every copy of the toggle graphic to the new value.
	/// </summary>
	private void _ShareActivateFB(){
		BetterPrefs.ToggleBool ("ShareFB", false);

		SetShareActivateFB();
	}
	private void SetShareActivateFB(){
		foreach (GameObject g in UIElements.ShareFBToggles) {
			g.SetActive (BetterPrefs.GetBool ("ShareFB", false));
		}
	}
	/// <summary>
	/// Same gate as the Facebook toggle. The string argument fills the username parameter that the
	/// Twitter login callback passes to _ShareActivateTwitter.
	/// </summary>
	public void ShareActivateTwitter(){
		if (SocialCommon.IsTwitterLoggedIn || SyncManager.SocialNetworksOnDevice.Contains (SocialNetwork.Twitter) || BetterPrefs.GetBool ("ShareTwitter", false)) {
			_ShareActivateTwitter(string.Empty);
		}
		else{
			SocialCommon.TwitterLogin (_ShareActivateTwitter, false);
		}
	}
	private void _ShareActivateTwitter(string username){
		BetterPrefs.ToggleBool ("ShareTwitter", false);
		
		SetShareActivateTwitter();
	}
	private void SetShareActivateTwitter(){
		foreach (GameObject g in UIElements.ShareTwitterToggles) {
			g.SetActive (BetterPrefs.GetBool ("ShareTwitter", false));
		}
	}
	/// <summary>
	/// Same gate as the other networks. The three empty strings fill the id, name and picture
	/// parameters that the Google+ login callback supplies.
	/// </summary>
	public void ShareActivateGplus(){
		if (SocialCommon.IsGooglePlusLoggedIn || SyncManager.SocialNetworksOnDevice.Contains (SocialNetwork.GooglePlus) || BetterPrefs.GetBool ("ShareGplus", false)) {
			_ShareActivateGplus(string.Empty, string.Empty, string.Empty);
		}
		else {
			SocialCommon.GplusLogin (_ShareActivateGplus, false);
		}
	}
	private void _ShareActivateGplus(string id, string name, string pic){
		BetterPrefs.ToggleBool ("ShareGplus", false);
		
		SetShareActivateGplus();
	}
	private void SetShareActivateGplus(){
		foreach (GameObject g in UIElements.ShareGplusToggles) {
			g.SetActive (BetterPrefs.GetBool ("ShareGplus", false));
		}
	}

	/// <summary>
	/// One of three completion callbacks. Each logs the share and decrements the shared sharesToDo
	/// counter, and whichever one brings the counter to zero clears shareTxt and shows a single
	/// success toast.
	/// </summary>
	void OnShareDoneFB (){
		Anal.LogEvent ("Social Share", "Facebook",shareTxt);
		Anal.LogSocial ("Facebook", "Share", "none");
		if(--sharesToDo == 0) {
			shareTxt = "";
			ShowToast (LocalizationManager.GetString("toast_shareok"));
		}
	}
	void OnShareDoneTwitter (){
		Anal.LogEvent ("Social Share", "Twitter", shareTxt);
		Anal.LogSocial ("Twitter", "Share", "none");
		if(--sharesToDo == 0) {
			shareTxt = "";
			ShowToast (LocalizationManager.GetString("toast_shareok"));
		}
	}
	void OnShareDoneGP (){
		Anal.LogEvent ("Social Share", "GooglePlus",shareTxt);
		Anal.LogSocial ("GooglePlus", "Share", "none");
		if(--sharesToDo == 0) {
			shareTxt = "";
			ShowToast (LocalizationManager.GetString("toast_shareok"));
		}
	}
	/// <summary>
	/// Opens the chat with tween group 900 or closes it with group 950. Closing is ignored while
	/// the on-screen keyboard is visible, so a tap that dismisses the keyboard does not also hide
	/// the chat.
	/// </summary>
	public void ChatButton(){
		if (!chatOpen) {
			UIElements.GameUITween.tweenGroup = 900;
			chatOpen = !chatOpen;
			
			foreach(Transform t in UIElements.GameUI){
				try {
					if (t != null) {
						// Missing Chat or Frame children make Find return null, and the empty
						// catch swallows the resulting exception for that UI root.
						t.Find ("Chat").Find ("Frame").gameObject.SetActive (true);
					}
				}
				catch {}
			}
			foreach (UIInput i in UIElements.ChatInputs) {
				if (i == null) {
					continue;
				}
				// Only the input on the layer of the current orientation gets focus, and the loop
				// stops at the first match.
				if (i.gameObject.layer == OrientationManager.GetLayerFromOrientation (OrientationManager.CurrentOrientation)) {
					i.isSelected = true;
					break;
				}
			}
			UIElements.GameUITween.Play (true);
		} else if (!TouchScreenKeyboard.visible) {
			UIElements.GameUITween.tweenGroup = 950;
			// Closing resets the unread counter and hides every counter badge before the panel
			// tweens out.
			ChatUI.newMessages = 0;
			foreach (GameObject g in ChatUI.Instance.Counter) {
				if (g != null) {
					g.SetActive (false);
				}
			}

			foreach (UIInput i in UIElements.ChatInputs) {
				if (i == null) {
					continue;
				}
				i.isSelected = false;
			}
			chatOpen = !chatOpen;
			UIElements.GameUITween.Play (true);
		}
	}
	/// <summary>
	/// Closes the chat the same way ChatButton does, but unconditionally. It also skips the
	/// keyboard check and sets chatOpen to false instead of flipping it.
	/// </summary>
	public void ForceCloseChat() {
		UIElements.GameUITween.tweenGroup = 950;
		ChatUI.newMessages = 0;
		foreach (GameObject g in ChatUI.Instance.Counter) {
			if (g != null) {
				g.SetActive (false);
			}
		}
		foreach (UIInput i in UIElements.ChatInputs) {
			if (i == null) {
				continue;
			}
			i.isSelected = false;
		}
		chatOpen = false;
		UIElements.GameUITween.Play (true);
	}
	void OrientationChanged(ScreenHelper.ScreenOrientation orientation){
		StartCoroutine (_OrientationChanged (orientation));
	}
	/// <summary>
	/// Moves input focus to the copy for the new orientation. It first clears focus on every copy,
	/// then waits one second of level time (checked at each end of frame), then selects only the
	/// input whose layer matches the current orientation. The chat branch runs only on the Game
	/// page with chat open, and the share window is handled otherwise.
	/// </summary>
	IEnumerator _OrientationChanged(ScreenHelper.ScreenOrientation orientation){
		if (CurrentPage == UIPage.Game && chatOpen) {
			foreach (UIInput i in UIElements.ChatInputs) {
				if (i == null) {
					continue;
				}
				i.isSelected = false;
			}
			float t = Time.timeSinceLevelLoad;
			while (Time.timeSinceLevelLoad - t < 1f) {
				yield return new WaitForEndOfFrame ();
			}
			foreach (UIInput i in UIElements.ChatInputs) {
				if (i == null) {
					continue;
				}
				i.isSelected = i.gameObject.layer == OrientationManager.GetLayerFromOrientation (OrientationManager.CurrentOrientation);
			}
		} else if (shareOpen) {
			foreach (UIInput i in UIElements.ShareInputs) {
				if (i == null) {
					continue;
				}
				i.isSelected = false;
			}
			float t = Time.timeSinceLevelLoad;
			while (Time.timeSinceLevelLoad - t < 1f) {
				yield return new WaitForEndOfFrame ();
			}
			foreach (UIInput i in UIElements.ShareInputs) {
				if (i == null) {
					continue;
				}
				i.isSelected = i.gameObject.layer == OrientationManager.GetLayerFromOrientation (OrientationManager.CurrentOrientation);
			}
		}
	}
	public void SelectChat(UIInput chat){
		chat.isSelected = true;
	}
	/// <summary>
	/// Copies the edited text into every other chat input so all orientation copies agree.
	/// ChatSendButton reads only index 0, so it gets the text no matter which copy was typed in.
	/// </summary>
	public void ChatInputOnChange(){
		if (chatOpen) {
			foreach (UIInput i in UIElements.ChatInputs) {
				if (i == null) {
					continue;
				}
				// The input being edited is skipped so its own value is not reassigned during its
				// change event.
				if (UIInput.current != i) {
					i.value = UIInput.current.value;
				}
			}
		}
	}
	public void ChatSubmit(){
	}
	public void ChatSendButton(){
		if (UIElements.ChatInputs [0] != null && UIElements.ChatInputs [0].value.Length > 0) {
			StatisticsManager.MyStatistics.ChatSent++;
			// Achievement progress is the sent count divided by 50, so 25 messages report 0.5 and
			// 50 report 1.
			AchievementsManager.Instance.UpdateProgressable (Achievement.Chat, StatisticsManager.MyStatistics.ChatSent / 50f, true);
			// The chat text travels to the other players as a CHAT_MESSAGE move from this player's
			// ID.
			Move m = new Move (0, Move.Type.CHAT_MESSAGE, MultiplayerManager.Instance.MyID, UIElements.ChatInputs [0].value, "-");
			MultiplayerManager.Instance.SendMove (m);
			foreach (UIInput i in UIElements.ChatInputs) {
				if (i == null) {
					continue;
				}
				i.value = "";
			}
		}
	}

	/// <summary>
	/// Leaves the current main-menu subpage. If none is open it resets and returns to the main
	/// menu. Otherwise it plays the exit group (subpage index plus 100), restores the match length
	/// sliders from BetterPrefs, and re-enables the colliders and entrance tweeners that
	/// SelectedElement disabled.
	/// </summary>
	public void DeselectedElement()
	{
		if (CurrentSubPage == SubPage.None)
		{
			ResetMainMenu();
			GoToMainMenu(false);
		}
		else 
		{
			Anal.LogScreen("Home");
			var e = TransformfromSubPage(CurrentSubPage);
			if (CurrentSubPage == SubPage.Local) LocalMultiplayerUI.ShowMain();

			// The subpage index is read before CurrentSubPage is cleared, because the exit group
			// is that index plus 100.
			UIElements.MainMenuTween.tweenGroup = GetSubpageIndex(CurrentSubPage) + 100;
			CurrentSubPage = SubPage.None;
			foreach (UISlider s in UIElements.MatchLengthSliders)
			{
				s.value = BetterPrefs.GetInt("MatchLength", 0);
			}
			UIElements.MainMenuTween.Play(true);

			// A subpage with no transforms returns here, which also skips the Disconnect call at
			// the end of the method.
			if (e == null || e.Length == 0)
			{
				return;
			}
			foreach (Transform t in e)
			{
				if (t.GetComponent<Collider2D>() != null)
					t.GetComponent<Collider2D>().enabled = true;

				var elements = GetEntranceTweeners(t);
				foreach (UITweener utt in elements)
				{
					utt.gameObject.SetActive(true);
					if (utt.GetComponent<Collider2D>() != null)
					{
						utt.GetComponent<Collider2D>().enabled = true;
					}
				}
			}
		}
		// Reached from the None branch and from the subpage branch when it has transforms, so
		// leaving a subpage ends any multiplayer connection.
		MultiplayerManager.Instance.Disconnect ();
	}

	/// <summary>
	/// Enters the subpage that owns the first given transform. It disables the colliders on the
	/// given transforms and on other menu items' entrance tweeners so they cannot be tapped during
	/// the transition. It then plays that subpage's tween group, with extra loading steps for Info
	/// and Settings and extra setup for the multiplayer, local and singleplayer pages.
	/// </summary>
	public void SelectedElement(Transform[] element)
	{
		if (element == null || element.Length == 0 || element [0] == null) 
		{
			return;
		}
		var current = SubPageFromTransform(element[0]);
		CurrentSubPage = current;
		foreach (Transform t in element) 
		{
			if (t.GetComponent<Collider2D> () != null) 
			{
				t.GetComponent<Collider2D> ().enabled = false;
			}

			// The switch sits inside the loop, so the screen is logged once for each transform
			// passed in.
			switch(CurrentSubPage) {
			case SubPage.Achievements:
				Anal.LogScreen ("Achievements");
				break;
			case SubPage.Info:
				Anal.LogScreen ("Info");
				break;
			case SubPage.Leaderboard:
				Anal.LogScreen ("Leaderboard");
				break;
			case SubPage.Local:
				Anal.LogScreen ("Local Network");
				break;
			case SubPage.MultiDetails:
				Anal.LogScreen ("Multiplayer Details");
				break;
			case SubPage.MultiPlayer:
				Anal.LogScreen (MULTIPLAYER);
				break;
			case SubPage.Settings:
				Anal.LogScreen (SETTINGS);
				break;
			case SubPage.Singleplayer:
				Anal.LogScreen ("Singleplayer");
				break;
			case SubPage.Statistics:
				Anal.LogScreen ("Statistics");
				break;
			}

			var tweeners = GetEntranceTweeners(t);
			foreach (UITweener u in tweeners)
			{
				if (u.GetComponent<Collider2D>() != null)
				{
					u.GetComponent<Collider2D>().enabled = false;
				}
			}
		}
		if (leaderboardsListOpen)
		{
			CloseLeaderboardList();
		}

		if (CurrentSubPage == SubPage.Settings || CurrentSubPage == SubPage.Info)
		{
			if (CurrentSubPage == SubPage.Info) 
			{
				// When the Info content is already loaded, the back buttons' group 109 scale
				// tweens get a 0.7 second delay and both orientation copies are reset to the Info
				// tab with scroll views at the top.
				if (AppLoader.Info)
				{
					foreach(GameObject go in UIElements.BackButtons)
					{
						TweenScale[] scales = go.GetComponents<TweenScale>();
						foreach(TweenScale ts in scales)
						{
							if(ts.tweenGroup==109)
							{
								ts.delay=0.7f;
							}
						}
					}
					Transform infoViewPortrait = UIElements.MainMenu [(int)OrientationManager.OrientationType.Portrait].Find ("Info").Find ("Horizontal");
					infoViewPortrait.GetComponent<UICenterOnChild> ().CenterOn (infoViewPortrait.Find ("Info"), false);
					infoViewPortrait.Find ("Info").Find ("Info").Find ("Scroll View").GetComponent<UIScrollView> ().ResetPosition ();
					infoViewPortrait.Find ("Instructions").Find ("Instructions").Find ("Scroll View").GetComponent<UIScrollView> ().ResetPosition ();

					Transform infoViewLandscape = UIElements.MainMenu [(int)OrientationManager.OrientationType.Landscape].Find ("Info").Find ("Horizontal");
					infoViewLandscape.GetComponent<UICenterOnChild> ().CenterOn (infoViewLandscape.Find ("Info"), false);
					infoViewLandscape.Find ("Info").Find ("Info").Find ("Scroll View").GetComponent<UIScrollView> ().ResetPosition ();
					infoViewLandscape.Find ("Instructions").Find ("Instructions").Find ("Scroll View").GetComponent<UIScrollView> ().ResetPosition ();
				}
				// On first load, the back buttons' group 109 scale tweens are negated to -109 so
				// the group 109 play does not include them. The load callback flips them back to
				// 109 after loading.
				bool had = AppLoader.Info;
				if (!had) 
				{

					foreach(GameObject go in UIElements.BackButtons)
					{
						TweenScale[] scales = go.GetComponents<TweenScale>();
						foreach(TweenScale ts in scales)
						{
							if(ts.tweenGroup==109)
							{
								ts.tweenGroup*=-1;
							}
						}
					}
					
				}
				// Runs once, after the main menu tween finishes: it loads the Info content,
				// restores the back button groups and resets both views. Only if this was the
				// first load and the user is still on Info does it move the headers to the end
				// state and replay the group so the newly loaded content animates in.
				EventDelegate.Add (UIElements.MainMenuTween.onFinished, new EventDelegate (()=> {
					
					AppLoader.LoadInfo(()=>{
						
						foreach(GameObject go in UIElements.BackButtons)
						{
							TweenScale[] scales = go.GetComponents<TweenScale>();
							foreach(TweenScale ts in scales)
							{
								if(ts.tweenGroup==-109)
								{
									ts.tweenGroup*=-1;
								}
								
							}
						}
						Transform infoViewPortrait = UIElements.MainMenu [(int)OrientationManager.OrientationType.Portrait].Find ("Info").Find ("Horizontal");
						infoViewPortrait.GetComponent<UICenterOnChild> ().CenterOn (infoViewPortrait.Find ("Info"), false);
						infoViewPortrait.Find ("Info").Find ("Info").Find ("Scroll View").GetComponent<UIScrollView> ().ResetPosition ();
						infoViewPortrait.Find ("Instructions").Find ("Instructions").Find ("Scroll View").GetComponent<UIScrollView> ().ResetPosition ();

						Transform infoViewLandscape = UIElements.MainMenu [(int)OrientationManager.OrientationType.Landscape].Find ("Info").Find ("Horizontal");
						infoViewLandscape.GetComponent<UICenterOnChild> ().CenterOn (infoViewLandscape.Find ("Info"), false);
						infoViewLandscape.Find ("Info").Find ("Info").Find ("Scroll View").GetComponent<UIScrollView> ().ResetPosition ();
						infoViewLandscape.Find ("Instructions").Find ("Instructions").Find ("Scroll View").GetComponent<UIScrollView> ().ResetPosition ();
						if (CurrentSubPage == SubPage.Info && !had) {
							SetToEndElement (UIElements.MainMenu [(int)OrientationManager.OrientationType.Portrait].Find ("Header"),
								new int[]{ GetSubpageIndex (CurrentSubPage) });
							SetToEndElement (UIElements.MainMenu [(int)OrientationManager.OrientationType.Landscape].Find ("Header"),
								new int[]{ GetSubpageIndex (CurrentSubPage) });
							UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
							UIElements.MainMenuTween.Play (true);
						}

					});
				}), true);
				UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
				UIElements.MainMenuTween.Play (true);
			} 
			else 
			{
				// Settings uses the same negate-and-restore steps as Info, with back button group
				// 103.
				bool had = AppLoader.Settings;
				if (!had) 
				{
					foreach(GameObject go in UIElements.BackButtons)
					{
						TweenScale[] scales = go.GetComponents<TweenScale>();
						foreach(TweenScale ts in scales)
						{
							
							if(ts.tweenGroup==103)
							{
								ts.tweenGroup*=-1;
							}
						}
					}
					
				}
				EventDelegate.Add (UIElements.MainMenuTween.onFinished, new EventDelegate (()=> {
					
					AppLoader.LoadSettings(()=>{
						foreach(GameObject go in UIElements.BackButtons)
						{
							TweenScale[] scales = go.GetComponents<TweenScale>();
							foreach(TweenScale ts in scales)
							{
								if(ts.tweenGroup==-103)
								{
									ts.tweenGroup*=-1;
								}
							}
						}
						if (CurrentSubPage == SubPage.Settings && !had) {
							SetToEndElement (UIElements.MainMenu [(int)OrientationManager.OrientationType.Portrait].Find ("Header"),
								new int[]{ GetSubpageIndex (CurrentSubPage) });
							SetToEndElement (UIElements.MainMenu [(int)OrientationManager.OrientationType.Landscape].Find ("Header"),
								new int[]{ GetSubpageIndex (CurrentSubPage) });
							UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
							UIElements.MainMenuTween.Play (true);
						}
						// Runs after the restore above, so on every load the group 103 back button
						// scale tweens also get the 0.7 second delay.
						foreach(GameObject go in UIElements.BackButtons)
						{
							TweenScale[] scales = go.GetComponents<TweenScale>();
							foreach(TweenScale ts in scales)
							{
								if(ts.tweenGroup==103)
								{
									ts.delay=0.7f;
								}
							}
						}

					});
				}), true);
				UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
				UIElements.MainMenuTween.Play (true);
			}
		}
		else 
		{
			UIElements.MainMenuTween.tweenGroup = GetSubpageIndex (CurrentSubPage);
			UIElements.MainMenuTween.Play (true);
			Transform[] transforms = TransformfromSubPage(CurrentSubPage);
			foreach (Transform t in transforms) 
			{
				// A transform without Card/Content throws on the chained Find, and the empty catch
				// skips that transform.
				try {
					Transform card = t.Find ("Card").Find ("Content");
					if (card != null)
						card.gameObject.SetActive (true);
				}
				catch {}
			}


			if (CurrentSubPage == SubPage.MultiPlayer) 
			{

				TournamentUI.FillUI();

				// Connects only after the entrance tween finishes. oneShot is set on the last
				// entry of onFinished, which is the delegate added here, so the connection starts
				// once.
				UIElements.MainMenuTween.onFinished.Add (new EventDelegate (()=>{MultiplayerManager.Instance.Connect (); }));
				UIElements.MainMenuTween.onFinished [UIElements.MainMenuTween.onFinished.Count - 1].oneShot = true;
			} 
			else if (CurrentSubPage == SubPage.Local) 
			{
				LocalMultiplayerUI.ShowMain ();
			}
			else if(CurrentSubPage == SubPage.Singleplayer) {
				TournamentUI.FillUI();
			}
		}
	}
	/// <summary>
	/// Collects the entrance tweeners of every MenuAnimationHelper in the same orientation tree as
	/// the element, leaving out the element's own helper. It climbs parents until it reaches a node
	/// named PORTRAIT or LANDSCAPE, or the root if there is none. AddOnce keeps a tweener shared by
	/// several helpers from appearing twice.
	/// </summary>
	List<UITweener> GetEntranceTweeners(Transform element)
	{
		Transform t = element;
		while (!t.name.Equals (PORTRAIT) && !t.name.Equals (LANDSCAPE)) 
		{
			if(t.parent==null)
			{
				break;
			}
			t = t.parent;
		}
		MenuAnimationHelper[] helper = t.GetComponentsInChildren<MenuAnimationHelper> ();
		List<UITweener> tweeners = new List<UITweener>();
		foreach (MenuAnimationHelper h in helper) 
		{
			if (h.transform != element) 
			{
				foreach (UITweener u in h.EntranceTween) 
				{
					tweeners.AddOnce (u);
				}
			}
		}
		return tweeners;
	}
	/// <summary>
	/// Opens multiplayer details in two stages. Group 111 plays first, and its onFinished runs the
	/// card refresh and MultiplayerDetailsPart2 once each. Part 2 swaps the main cards for the
	/// detail cards and plays group 112. The nickname popup appears until the ShownNickPopup flag
	/// is set.
	/// </summary>
	public void MultiplayerDetails(){
		CurrentSubPage = UIManager.SubPage.MultiDetails;
		Anal.LogScreen ("Multiplayer Details");
		EventDelegate.Add (UIElements.MainMenuTween.onFinished, new EventDelegate (AfterMultiplayerDetailsEntrance),true);
		EventDelegate.Add (UIElements.MainMenuTween.onFinished, new EventDelegate (MultiplayerDetailsPart2),true);
		UIElements.MainMenuTween.tweenGroup = 111;
		UIElements.MainMenuTween.Play (true);
		if (!BetterPrefs.GetBool ("ShownNickPopup", false)) {
			ShowChooseNick ();
		}
	}
	public void MultiplayerDetailsPart2(){
		foreach (GameObject g in UIElements.MultiplayerMainCards) {
			g.SetActive (false);
		}
		foreach (GameObject g in UIElements.MultiplayerDetailsCards) {
			g.SetActive (true);
		}
		UIElements.MainMenuTween.tweenGroup = 112;
		UIElements.MainMenuTween.Play (true);
	}
	/// <summary>
	/// The reverse of MultiplayerDetails: group 211 plays out, then MultiplayerMain2 runs once,
	/// brings back the main cards and plays group 212.
	/// </summary>
	public void MultiplayerMain(){
		CurrentSubPage = UIManager.SubPage.MultiPlayer;
		UIElements.MainMenuTween.onFinished.Add (new EventDelegate (MultiplayerMain2));
		UIElements.MainMenuTween.onFinished [UIElements.MainMenuTween.onFinished.Count - 1].oneShot = true;
		UIElements.MainMenuTween.tweenGroup = 211;
		UIElements.MainMenuTween.Play (true);
		Anal.LogScreen (MULTIPLAYER);
	}
	public void MultiplayerMain2(){
		foreach (GameObject g in UIElements.MultiplayerMainCards) {
			g.SetActive (true);
			Transform t = g.transform.Find ("Card");
			t.gameObject.SetActive (true);
			// Card alpha and visibility are reset directly, because the detail transition may have
			// left them hidden or faded. The root's box collider is turned off.
			t.GetComponent<UIPanel> ().alpha = 1.0f;

			BoxCollider2D collider = g.GetComponent<BoxCollider2D> ();
			if (collider != null) {
				collider.enabled = false;
			}
		}
		foreach (GameObject g in UIElements.MultiplayerDetailsCards) {
			g.SetActive (false);
		}
		UIElements.MainMenuTween.tweenGroup = 212;
		UIElements.MainMenuTween.Play (true);
	}
	public void RandomOpponent() {
		MultiplayerManager.Instance.LookForRandom (MultiplayerNumber);
	}
	/// <summary>
	/// Refreshes every multiplayer card. It then asks SocialManager to load buddies only if at
	/// least one network linked on this device has not loaded its friends yet.
	/// </summary>
	public void AfterMultiplayerDetailsEntrance(){
		foreach(MultiplayerCardUI m in MultiplayerCardUI.Instances) {
			m.Refresh ();
		}
		Instance.Log ("After Multiplayer Details Entrance");
		bool needsToLoadBuddies = false;
		if (SyncManager.SocialNetworksOnDevice.Contains (SocialNetwork.Facebook) && !SocialManager.Instance.LoadedFriends [(int)SocialNetwork.Facebook]) {
			needsToLoadBuddies = true;
		}

		if (SyncManager.SocialNetworksOnDevice.Contains (SocialNetwork.Twitter) && !SocialManager.Instance.LoadedFriends [(int)SocialNetwork.Twitter]) {
			needsToLoadBuddies = true;
		}

		if (SyncManager.SocialNetworksOnDevice.Contains (SocialNetwork.GooglePlus) && !SocialManager.Instance.LoadedFriends [(int)SocialNetwork.GooglePlus]) {
			needsToLoadBuddies = true;
		}
		Instance.Log ("Need to load sn friends? " + needsToLoadBuddies);
		if (needsToLoadBuddies) {
			SocialManager.Instance.LoadBuddies (true);
		}
	}
	/// <summary>
	/// Starts the Scopa popup animation on the singleton. Calls made while one is playing wait in
	/// their own coroutine until the playingScopaAnim flag clears, so the animations play one after
	/// another.
	/// </summary>
	public static void PlayScopaAnimation(Action callback =null) {
		Instance.StartCoroutine (_PlayScopaAnimation (callback));
	}
	static IEnumerator _PlayScopaAnimation(Action callback){
		while (playingScopaAnim) {
			yield return null;
		}
		playingScopaAnim = true;
		float duration = 0f;
		SoundManager.AchievementUnlocked ();
		foreach (Transform popup in UIElements.Popups) {
			foreach (Transform t in popup) {
				if (t.name.Equals ("Scopa")) {
					t.gameObject.SetActive (true);
					// Places the Scopa child at the screen height minus the height of its popup
					// panel.
					t.transform.SetLocalPositionY(ScreenHelper.ScreenHeight - popup.GetComponent<UIPanel> ().height);
					TweenScale ts = t.GetComponent<TweenScale> ();
					// The duration comes from the Scopa tween of the last popup processed. With a
					// 0.5 second duration the popup scales in, holds until 1.5 seconds, scales
					// out, and is hidden 0.6 seconds later.
					duration = ts.duration;
					ts.Play(true);
					break;
				}
			}
		}
		float time = Time.timeSinceLevelLoad;

		while (Time.timeSinceLevelLoad - time < duration+1f) {
			yield return 0;
		}
		foreach (Transform popup in UIElements.Popups) {
			foreach (Transform t in popup) {
				if (t.name.Equals ("Scopa")) {
					t.GetComponent<TweenScale> ().Play (false);
					break;
				}
			}
		}
		time = Time.timeSinceLevelLoad;
		while (Time.timeSinceLevelLoad - time < duration+0.1f) {
			yield return 0;
		}
		foreach (Transform popup in UIElements.Popups) {
			foreach (Transform t in popup) {
				if (t.name.Equals ("Scopa")) {
					t.gameObject.SetActive (false);
					break;
				}
			}
		}
		// The flag is cleared before the callback runs, so a callback that starts another
		// animation does not wait on itself.
		playingScopaAnim = false;
		if (callback != null) {
			callback ();
		}
	}
	/// <summary>
	/// Finds the card in the other orientation's detail view that matches this one. The ID's first
	/// child name is the key, and the list name is taken from the ancestor four levels up.
	/// Portrait-layer cards search detail card 1, all others search card 0. It also opens the
	/// chooser on t.parent and returns null when no ID in the grid matches.
	/// </summary>
	Transform GetOtherElement(Transform t){
		string name = t.GetChild (0).name;
		string n = t.parent.parent.parent.parent.name;
		Transform p = t.gameObject.layer == OrientationManager.PortraitLayer ? UIElements.MultiplayerDetailsCards [1].transform : UIElements.MultiplayerDetailsCards [0].transform;
		OpenChooser (t.parent);
		foreach (Transform x in p.Find(n).Find("Scroll View").Find("Grid")) {
			if (x.Find ("ID").GetChild (0).name.Equals (name)) {
				return x;
			}
		}
		return null;
	}
	/// <summary>
	/// The player ID is the name of the first child under the pressed button's sibling ID. In 2 or
	/// 3 player modes it invites directly. In 4 player mode it opens the chooser on this card and
	/// its counterpart in the other orientation, and any other number does nothing.
	/// </summary>
	public void InvitePlayer() {
		Transform card = UIButton.current.transform.parent.Find ("ID");
		string id = card.GetChild(0).name;
		bool isOnline = MultiplayerManager.Instance.IsPlayerOnline (id);
		string name = id;
		MultiplayerManager.Instance.Log ("Inviting for", MultiplayerNumber, isOnline);
		Invite i = new Invite(MultiplayerManager.Instance.MyID,name,MultiplayerManager.Instance.MyName,MultiplayerManager.Instance.MyPic,MultiplayerNumber,false,false);
		if (MultiplayerNumber == 2 || MultiplayerNumber == 3) {
			MultiplayerManager.Instance.InvitePlayer (i);
		}
		else if (MultiplayerNumber == 4) {
			OpenChooser (card.parent);
			OpenChooser (GetOtherElement (card));
		}
	}
	/// <summary>
	/// Closes both orientation choosers and invites the player with the friend flag set to true and
	/// the current scopone mode. InviteOpponents differs only in sending false for that flag.
	/// </summary>
	public void InviteFriends() {
		Transform card = UIButton.current.transform.parent.Find ("ID");
		string id = card.GetChild(0).name;
		string name = id;
		StartCoroutine (_CloseChoosers (new Transform[]{card.parent,GetOtherElement(card)}));

		Invite i = new Invite (MultiplayerManager.Instance.MyID, name, MultiplayerManager.Instance.MyName, MultiplayerManager.Instance.MyPic, MultiplayerNumber, true, MatchManager.IsScopone);
		MultiplayerManager.Instance.InvitePlayer (i);
	}
	public void InviteOpponents() {
		Transform card = UIButton.current.transform.parent.Find ("ID");
		string id = card.GetChild(0).name;
		string name = id;
		StartCoroutine (_CloseChoosers (new Transform[]{card.parent,GetOtherElement(card)}));

		Invite i = new Invite (MultiplayerManager.Instance.MyID, name, MultiplayerManager.Instance.MyName, MultiplayerManager.Instance.MyPic, MultiplayerNumber, false, MatchManager.IsScopone);
		MultiplayerManager.Instance.InvitePlayer (i);
	}
	/// <summary>
	/// Waits two end-of-frame points before closing, so the choosers close after the current
	/// frame's UI events have been handled.
	/// </summary>
	IEnumerator _CloseChoosers(params Transform[] t) {
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		foreach (Transform tt in t) {
			CloseChooser (tt);
		}
	}
}
