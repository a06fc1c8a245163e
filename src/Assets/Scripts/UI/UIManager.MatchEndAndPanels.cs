/*
 * Tears down a finished match, switches between the gameplay and menu panel sets, and runs the
 * players-info popup with its favorite and report buttons. HandleOnMatchEnd stops coroutines,
 * refreshes table positions, destroys card and "Possibilities" objects and resets turn indicators,
 * then logs the outcome through Anal. MatchPanels and MenuPanels toggle the two panel lists and
 * start or stop background music, and MatchPanels first restores the main menu through
 * ResetMainMenu. The favorite buttons and ShowPlayersInfo share the faved and notFaved colors, and
 * AddToFavorites reads the current favorite state back from the icon's color. SetToEndElement
 * snaps a transform to the end values of its tweens in chosen groups, and FillReset stores default
 * positions and scales in the shared reset collection.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Daltebex;

public partial class UIManager : BetterMonoBehaviour<UIManager> {
	
	#region unity callbacks
	
	/// <summary>
	/// Called when a match ends. An interstitial is requested first with a forced ad unit string.
	/// The tournament is looked up only for SinglePlayer and MultiPlayer matches, so any other type
	/// leaves tn null and the match never counts as a tournament match.
	/// </summary>
	void HandleOnMatchEnd (MatchManager.Type matchType, int numberOfPlayers, Team winnerTeam) {
		var unit = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
		RequestInterstitial (unit);
		
		// Read before teardown because the scopone flag becomes part of the logged event label
		// below.
		bool scopone = MatchManager.CurrentMatch != null && MatchManager.CurrentMatch.Scopone ;
		Tournament tn = null ;
		if (matchType == MatchManager.Type.SinglePlayer) {
			tn = TournamentsManager.GetActiveTournament (TournamentType.SinglePlayer);
		} else if (matchType == MatchManager.Type.MultiPlayer) {
			tn = TournamentsManager.GetActiveTournament (TournamentType.Multiplayer);
		}
		
		//Destroy cards
		GameObject[] cards = GameObject.FindGameObjectsWithTag ("Card");
		//Stop all
		MatchManager.Instance.StopAllCoroutines ();
		// Table, card and deck refresh is skipped when there is no current match, but card
		// destruction below still runs.
		if (MatchManager.CurrentMatch != null) {
			foreach (var i in TableManager.Instances) {
				if (i.Value != null) {
					i.Value.RefreshPositions ();
				}
			}
			foreach (var i in TableManager.Static.GetComponentsInChildren<CardManager> ()) {
				if (i != null) {
					i.StopAllCoroutines ();
				}
			}
			foreach (var i in TableManager.NonStatic.GetComponentsInChildren<CardManager> ()) {
				if (i != null) {
					i.StopAllCoroutines ();
				}
			}
			Card.RefreshCardSize ();
			if (MatchManager.CurrentMatch.Deck != null) {
				MatchManager.CurrentMatch.Deck.RefreshPosition ();
			}
		}
		// The null check skips entries whose objects were already destroyed, since Unity's ==
		// treats those as null.
		for (int i = cards.Length - 1; i >= 0; i--) {
			if (cards [i] != null) {
				Destroy (cards [i]);
			}
		}
		//Destroy possibilities
		foreach (Transform t in TableManager.NonStatic) {
			// Only direct children of each NonStatic child are checked, and a name must equal
			// "Possibilities" exactly to be removed.
			for (int i = t.childCount - 1; i >= 0; i--) {
				if (t.GetChild (i).name.Equals ("Possibilities")) {
					Destroy (t.GetChild (i).gameObject);
				}
			}
		}
		//Reset overlay
		TableManager.SetOverlaySprite (false);
		//Reset indicators
		foreach (var i in TableManager.Instances) {
			if (i.Value != null) {
				foreach (var j in i.Value.PlayerIndicators) {
					j [0].spriteName = "turno_off";
					j [1].spriteName = "turno_off";
				}
			}
		}
		// All three conditions must hold: an active tournament, IsRightTime returning true, and a
		// matching player count. For example, a tournament with number 4 and a 2-player match
		// gives false, so the tournament event is not logged.
		bool isTournamentMatch = tn != null && TournamentsManager.IsRightTime (tn) && tn.number == numberOfPlayers;
		// A null winnerTeam logs "Draw", otherwise the local player's team decides between "Won"
		// and "Lost". A MultiPlayer scopone match is labelled "End MultiPlayer scopone".
		Anal.LogEvent ("Game", "End " + matchType.ToString () + (scopone ? " scopone" : string.Empty), winnerTeam == null ? "Draw" : MatchManager.CurrentMatch.Me.GetTeam () == winnerTeam ? "Won" : "Lost", numberOfPlayers);
		if (isTournamentMatch) {
			Anal.LogEvent ("Game Tournament", "End " + matchType.ToString () + (scopone ? " scopone" : string.Empty), winnerTeam == null ? "Draw" : MatchManager.CurrentMatch.Me.GetTeam () == winnerTeam ? "Won" : "Lost", numberOfPlayers);
		}
		Anal.LogScreen ("Match Results");
	}
	
	/// <summary>
	/// Captures the default state of every transform under the GameUI and MainMenu roots.
	/// </summary>
	void FillReset () {
		foreach (var i in UIElements.GameUI) {
			FillReset(i);
		}
		
		foreach (var i in UIElements.MainMenu) {
			FillReset(i);
		}
	}
	
	/// <summary>
	/// Recurses depth-first through all descendants and stores localPosition at index 0 and
	/// localScale at index 1, keyed by the transform.
	/// </summary>
	void FillReset (Transform t) {
		reset.Add(t, new Vector3[] {t.localPosition, t.localScale});
		foreach (Transform c in t) {
			FillReset(c);
		}
	}
	
	#endregion
	
	#region Admob
	
	/// <summary>
	/// This method and the other ad methods below only forward to AdsManager.Instance with their
	/// arguments unchanged.
	/// </summary>
	public static void ShowBanner (ScreenHelper.ScreenOrientation orientation) {
		AdsManager.Instance.ShowBanner(orientation);
	}
	
	public static void HideBanners (ScreenHelper.ScreenOrientation or) {
		AdsManager.Instance.HideBanners(or);
	}
	
	/// <summary>
	/// A null forceAdUnit is passed through as is, and HandleOnMatchEnd supplies an explicit unit
	/// string.
	/// </summary>
	public static void RequestInterstitial (string forceAdUnit = null) {
		AdsManager.Instance.RequestInterstitial(forceAdUnit);
	}
	
	//metodo che si occupa di mostrare l'interstizial
	public static void ShowInterstitial (bool canPresage = false) {
		AdsManager.Instance.ShowInterstitial(canPresage);
	}
	
	#endregion
	
	#region Update
	
	/// <summary>
	/// Runs three independent checks every frame: the add-social spinner, the multiplayer recovery
	/// spinner and the Escape key.
	/// </summary>
	void Update () {
		
		// Opens the spinner only when it is not already open, so repeated frames do not stack
		// spinners.
		if (DynamoAddSocialNetwork.IsRunning && !IsSpinnerOpen (ADD_SOCIAL_SPINNER_ID)) {
			OpenSpinner (ADD_SOCIAL_SPINNER_ID, null, null);
		}
		// Recovery handling runs only while a connection is needed and the state is not
		// Connecting.
		if (MultiplayerManager.Instance.implementation.NeedConnection () && MultiplayerManager.Instance.CurrentState != MultiplayerManager.State.Connecting) {
			if (MultiplayerManager.Instance.IsRecovering) {
				// wasRecovering remembers that a recovery spinner was shown, so it is closed once
				// when recovery stops instead of being checked on every frame.
				wasRecovering = true;
				if (!IsSpinnerOpen (MULTIPLAYER_CONNECTING_SPINNER_ID)) {
					if (CurrentPage == UIPage.Game) {
						// The in-game message says that lost moves are being recovered, while
						// other pages show a generic server-connection message.
						OpenSpinner (MULTIPLAYER_CONNECTING_SPINNER_ID, null, "hai perso la connessione...\nrecupero le mosse saltate");
					} else {
						OpenSpinner (MULTIPLAYER_CONNECTING_SPINNER_ID, null, "connessione al server");
					}
				}
			} else if (wasRecovering) {
				wasRecovering = false;
				if (IsSpinnerOpen (MULTIPLAYER_CONNECTING_SPINNER_ID)) CloseSpinner (MULTIPLAYER_CONNECTING_SPINNER_ID);
			}
		}
		// GetKeyUp fires once per release. Settings open only during a started, unfinished match
		// on the Game page, with no settings or chat already open and no on-screen keyboard
		// visible.
		if (Input.GetKeyUp (KeyCode.Escape) && CurrentPage == UIPage.Game && MatchManager.CurrentMatch != null && MatchManager.CurrentMatch.HasStarted && !MatchManager.CurrentMatch.MatchEnded && !inGameSettingsOpen && !chatOpen && !TouchScreenKeyboard.visible) {
				InGameSettings();
		}
	}
	#endregion
	
	#region Presets
	/// <summary>
	/// Prepares the gameplay screen in a fixed order: restore the main menu, clear the settings and
	/// chat flags, reset GameUI tween groups 300, 600, 900, 1499 and 1500, hide menu panels, show
	/// gameplay panels, re-anchor the side buttons and player slot, and then start music.
	/// </summary>
	static void MatchPanels () {
		
		ResetMainMenu ();
		Instance.inGameSettingsOpen = false;
		Instance.chatOpen = false;
		
		//reset tutti gli elementi della UIGame a quello di default
		foreach (var i in UIElements.GameUI) {
			ResetElement (i, 300, 600, 900, 1499, 1500);
		}
		//disabilito i vari gameobject menu
		foreach (var i in Instance.MainMenuPanels) {
			if (i != null) {
				i.SetActive (false);
			}
		}
		//attivo gameobject game
		foreach (var i in Instance.GameplayPanels) {
			if (i != null) {
				i.SetActive (true);
			}
		}
		// Scopone layout: both buttons sit 95 units wide (-101 to -6) on the right edge of the
		// GameUI parent and are placed vertically from the portrait P4 sprite. Chat covers 226 to
		// 326 and Players covers 116 to 216, so each is 100 tall with a 10-unit gap.
		if (MatchManager.IsScopone || (MatchManager.CurrentMatch != null && MatchManager.CurrentMatch.Scopone)) {
			var w = UIElements.GameUI [0].Find ("Chat Button Container").GetComponent<UIWidget> ();
			var uiGameP = UIElements.GameUI [0].parent;
			var tablePortraitTurn = TableManager.Static.Find (UIElements.Portrait).Find ("P4").Find ("Sprite");
			w.leftAnchor.Set (uiGameP, 1f, -101);
			w.rightAnchor.Set (uiGameP, 1f, -6);
			w.bottomAnchor.Set (tablePortraitTurn, 0f, 226f);
			w.topAnchor.Set (tablePortraitTurn, 0f, 326f);
			// ResetAndUpdateAnchors applies the new anchors right away rather than waiting for the
			// widget's next update.
			w.ResetAndUpdateAnchors ();
			
			w = UIElements.GameUI [0].Find ("Players Button Container").GetComponent<UIWidget> ();
			w.leftAnchor.Set (uiGameP, 1f, -101);
			w.rightAnchor.Set (uiGameP, 1f, -6);
			w.bottomAnchor.Set (tablePortraitTurn, 0f, 116f);
			w.topAnchor.Set (tablePortraitTurn, 0f, 216f);
			w.ResetAndUpdateAnchors ();
			
			// Slot P1 is widened by anchoring its right edge at the center plus 356 and its
			// sprite's left edge at -356. Landscape uses 813 in the same way.
			w = TableManager.Static.Find (UIElements.Portrait).Find ("P1").GetComponent<UIWidget> ();
			w.rightAnchor.Set (0.5f, 356f);
			w.ResetAndUpdateAnchors ();
			w = w.transform.Find ("Sprite").GetComponent<UIWidget> ();
			w.leftAnchor.Set (0f, -356f);
			w.ResetAndUpdateAnchors ();
			
			
			w = TableManager.Static.Find (UIElements.Landscape).Find ("P1").GetComponent<UIWidget> ();
			w.rightAnchor.Set (0.5f, 813);
			w.ResetAndUpdateAnchors ();
			w = w.transform.Find ("Sprite").GetComponent<UIWidget> ();
			w.leftAnchor.Set (0f, -813);
			w.ResetAndUpdateAnchors ();
		}
		else {
			//hack fix per mettere un po' di spazio fra i button a sx e a dx dell'UIRoot (per lo ScreenSafeMargin)
			var uiGameP = UIElements.GameUI [0].parent;
			var w = UIElements.GameUI [0].Find ("Chat Button Container").GetComponent<UIWidget> ();
			w.leftAnchor.Set (uiGameP, 1f, -101);
			w.rightAnchor.Set (uiGameP, 1f, -6);
			w.bottomAnchor.Set (uiGameP, 1, -110);
			w.topAnchor.Set (uiGameP, 1, -10);
			w.ResetAndUpdateAnchors ();
			
			w = UIElements.GameUI [0].Find ("Players Button Container").GetComponent<UIWidget> ();
			w.leftAnchor.Set (uiGameP, 0f, 6);
			w.rightAnchor.Set (uiGameP, 0f, 101);
			w.bottomAnchor.Set (uiGameP, 0f, 155);
			w.topAnchor.Set (uiGameP, 0f, 255);
			w.ResetAndUpdateAnchors ();
			
			w = TableManager.Static.Find (UIElements.Portrait).Find ("P1").GetComponent<UIWidget> ();
			w.rightAnchor.Set (0.5f, 286f);
			w.ResetAndUpdateAnchors ();
			w = w.transform.Find ("Sprite").GetComponent<UIWidget> ();
			w.leftAnchor.Set (0f, -286f);
			w.ResetAndUpdateAnchors ();
			
			w = TableManager.Static.Find (UIElements.Landscape).Find ("P1").GetComponent<UIWidget> ();
			w.rightAnchor.Set (0.5f, 415f);
			w.ResetAndUpdateAnchors ();
			w = w.transform.Find ("Sprite").GetComponent<UIWidget> ();
			w.leftAnchor.Set (0f, -415);
			w.ResetAndUpdateAnchors ();
		}
		//avviare la musica
		SoundManager.StartBackground ();
	}
	
	/// <summary>
	/// Only acts in multiplayer matches. The icon color is flipped at once, before the slot is
	/// matched to a player.
	/// </summary>
	public void AddToFavorites () {
		//Attempt reported crash
		if (MatchManager.CurrentMatch == null || MatchManager.CurrentMatch.Type != MatchManager.Type.MultiPlayer) {
			return;
		}
		// UIButton.current is NGUI's button that raised the current click event, and its parent's
		// name suffix identifies the slot.
		var btn = UIButton.current.transform;
		var sprite = btn.GetChild (0).GetComponent<UISprite> ();
		var c = sprite.color == faved ? notFaved : faved;
		sprite.color = c;
		//trovare l'ID
		if (MatchManager.CurrentMatch.NumberOfPlayers == 2) {
			//bisogna che il button sia di P3
			if (btn.parent.name.EndsWith ("3")) {
				//aggiungere il giocatore ai preferiti
				var player = MatchManager.CurrentMatch.Players [1];
				SyncManager.ToggleFavorites (player.ID, player.name, player.pic);
			}
		}
		else {
			if (btn.parent.name.EndsWith ("2")) {
				//aggiungere il giocatore ai preferiti
				var player = MatchManager.CurrentMatch.Players [1];
				SyncManager.ToggleFavorites (player.ID, player.name, player.pic);
			}
			else if (btn.parent.name.EndsWith ("3")) {
				//aggiungere il giocatore ai preferiti
				var player = MatchManager.CurrentMatch.Players [2];
				SyncManager.ToggleFavorites (player.ID, player.name, player.pic);
			}
			else if (btn.parent.name.EndsWith ("4")) {
				//aggiungere il giocatore ai preferiti
				var player = MatchManager.CurrentMatch.Players [3];
				SyncManager.ToggleFavorites (player.ID, player.name, player.pic);
			}
		}
		// Rebuilding the popup recolors every slot from SyncManager.Buddies, which may override
		// the color set above.
		ShowPlayersInfo ();
	}
	
	/// <summary>
	/// Toggles a favorite from a recents row. The new color is written to all four button states
	/// and to the sprite so that hover and press do not show the old color.
	/// </summary>
	public void AddToFavoritesRecents () {
		var transform = UIButton.current.transform;
		
		var c = UIButton.current.defaultColor == Instance.faved ? Instance.notFaved : Instance.faved;
		UIButton.current.defaultColor = c;
		UIButton.current.hover = c;
		UIButton.current.pressed = c;
		UIButton.current.disabledColor = c;
		UIButton.current.GetComponent<UISprite> ().color = c;
		// The player id is the name of the first child of the row's "ID" object, found two levels
		// above the button.
		var id = transform.parent.parent.Find ("ID").GetChild (0).name;
		var nomePlayer = transform.parent.parent.Find ("Name").GetComponent<UILabel> ().text;
		// The change is mirrored in the matching row of MultiplayerDetailsCards: index 1 when the
		// button is on the portrait layer, index 0 otherwise. The loop stops at the first id
		// match.
		if (UIButton.current.gameObject.layer == OrientationManager.PortraitLayer) {
			var list = UIElements.MultiplayerDetailsCards [1].GetComponent<MultiplayerCardUI> ();
			if (list != null) {
				foreach (Transform i in list.list) {
					if (i.Find ("ID").GetChild (0).name.Equals (id)) {
						var _UIButton = i.Find ("Pic").Find ("Fav").GetComponent<UIButton> ();
						_UIButton.defaultColor = c;
						_UIButton.hover = c;
						_UIButton.pressed = c;
						_UIButton.disabledColor = c;
						_UIButton.GetComponent<UISprite> ().color = c;
						break;
					}
				}
			}
		}
		else {
			var list = UIElements.MultiplayerDetailsCards [0].GetComponent<MultiplayerCardUI> ();
			if (list != null) {
				foreach (Transform i in list.list) {
					if (i.Find ("ID").GetChild (0).name.Equals (id)) {
						var _UIButton = i.Find ("Pic").Find ("Fav").GetComponent<UIButton> ();
						_UIButton.defaultColor = c;
						_UIButton.hover = c;
						_UIButton.pressed = c;
						_UIButton.disabledColor = c;
						_UIButton.GetComponent<UISprite> ().color = c;
						break;
					}
				}
			}
		}
		// The picture is passed as "-", which FillTexture treats as "use the default picture".
		SyncManager.ToggleFavorites (id, nomePlayer, "-");
		//Refresh others
		foreach (var i in MultiplayerCardUI.Instances) {
			i.Refresh ();
		}
	}
	
	/// <summary>
	/// Coroutine that loads a picture into txt. A null txt does nothing. A null, empty or "-" url
	/// sets defaultPic without a download.
	/// </summary>
	public IEnumerator FillTexture (UITexture txt, string url) {
		if (txt == null) {
			yield break;
		}
		if (url == null || url.Equals (string.Empty) || url.Equals ("-")) {
			//mettere default picture
			txt.mainTexture = defaultPic;
			yield break;
		}
		WWW w = new WWW (url);
		yield return w;
		// After the download yields, this component may have been destroyed, and Unity's == then
		// reports it as null.
		if (this == null) {
			//Exited room while for example a manager was downloading pictures
			yield break;
		}
		// Success requires a null error or the literal text "null" in any case, plus a non-null
		// texture. Every other outcome falls through to defaultPic.
		if (w.error == null || w.error.ToLowerInvariant ().Equals ("null")) {
			if (w.texture != null) {
				//texture
				txt.mainTexture = w.texture;
				yield break;
			}
		}
		//mettere default picture
		txt.mainTexture = defaultPic;
	}
	
	/// <summary>
	/// Fills every "Players Info" panel found under the popup roots, and only in multiplayer
	/// matches.
	/// </summary>
	public void ShowPlayersInfo () {
		if (MatchManager.CurrentMatch == null || MatchManager.CurrentMatch.Type != MatchManager.Type.MultiPlayer) {
			return;
		}
		List<Transform> panels = new List<Transform> ();
		foreach (var i in UIElements.Popups) {
			foreach (Transform j in i) {
				if (j.name.Equals ("Players Info")) {
					panels.Add (j);
				}
			}
		}
		// The open flag is set before the slots are filled.
		playersInfoOpen = true;
		List<string> favs = new List<string> ();
		foreach (var i in SyncManager.Buddies) {
			//ID -1 significa che è un amico salvato dal dispositivo (non cloud)
			if (i.score == -1) {
				favs.Add (i.id);
			}
		}
		// In 2-player matches the first player that is not Me goes into slot P3, and P2 and P4 are
		// hidden. With no such player, P3 is hidden as well.
		if (MatchManager.CurrentMatch.NumberOfPlayers == 2) {
			foreach (var i in panels) {
				var gameObject = i.Find ("P3");
				//devo trovare i player diversi da me
				var otherPlayer = (Player)null;
				foreach (var j in MatchManager.CurrentMatch.Players) {
					if (j != MatchManager.CurrentMatch.Me) {
						otherPlayer = j;
						break;
					}
				}
				if (otherPlayer != null) {
					StartCoroutine (FillTexture (gameObject.Find ("Pic").GetComponent<UITexture> (), otherPlayer.pic));
					gameObject.Find ("Name").GetComponent<UILabel> ().text = otherPlayer.name;
					var sprite = gameObject.Find ("Add Button").GetChild (0).GetComponent<UISprite> ();
					var favorited = favs.Contains (otherPlayer.ID);
					var c = favorited ? faved : notFaved;
					sprite.color = c;
					gameObject.gameObject.SetActive (true);
				}
				else {
					gameObject.gameObject.SetActive (false);
				}
				i.Find ("P2").gameObject.SetActive (false);
				i.Find ("P4").gameObject.SetActive (false);
			}
		}
		else {
			// Otherwise Players[j] fills slot P(j+1) starting from j = 1. For example, a 4-player
			// match fills P2, P3 and P4 with Players[1] to Players[3].
			for (int j = 1; j < MatchManager.CurrentMatch.Players.Length; j++) {
				foreach (var i in panels) {
					var gameObject = i.Find ("P" + (j + 1).ToString ());
					StartCoroutine (FillTexture (gameObject.Find ("Pic").GetComponent<UITexture> (), MatchManager.CurrentMatch.Players [j].pic));
					gameObject.Find ("Name").GetComponent<UILabel> ().text = MatchManager.CurrentMatch.Players [j].name;
					var sprite = gameObject.Find ("Add Button").GetChild (0).GetComponent<UISprite> ();
					var favorited = favs.Contains (MatchManager.CurrentMatch.Players [j].ID);
					var c = favorited ? faved : notFaved;
					sprite.color = c;
					gameObject.gameObject.SetActive (true);
				}
			}
			if (MatchManager.CurrentMatch.NumberOfPlayers == 3) {
				foreach (Transform t in panels) {
					t.Find ("P4").gameObject.SetActive (false);
				}
			}
		}
		foreach (var i in panels) {
			i.gameObject.SetActive (true);
		}
	}
	
	/// <summary>
	/// Panels are hidden at once, but playersInfoOpen stays true for another 0.1 seconds.
	/// </summary>
	public void HidePlayersInfo () {
		foreach (var i in UIElements.Popups) {
			foreach (Transform j in i) {
				if (j.name.Equals ("Players Info")) {
					j.gameObject.SetActive (false);
				}
			}
		}
		// Invoke calls the method by its name string, so renaming _HidePlayersInfo breaks this
		// call without a compile error.
		Invoke ("_HidePlayersInfo", 0.1f);
	}
	
	private void _HidePlayersInfo () {
		playersInfoOpen = false;
	}
	
	/// <summary>
	/// Opens a report email for the player whose slot button was pressed, using the same
	/// slot-to-index mapping as AddToFavorites. When no slot matches, id and name stay empty.
	/// </summary>
	public void ReportPlayer () {
		if (MatchManager.CurrentMatch == null) {
			return;
		}
		var id = string.Empty;
		var n = string.Empty;
		var btn = UIButton.current.transform;
		if (MatchManager.CurrentMatch.NumberOfPlayers == 2) {
			//bisogna che il button sia di P3
			if (btn.parent.name.EndsWith ("3")) {
				var player = MatchManager.CurrentMatch.Players [1];
				id = player.ID;
				n = player.name;
			}
		}
		else {
			if (btn.parent.name.EndsWith ("2")) {
				var player = MatchManager.CurrentMatch.Players [1];
				id = player.ID;
				n = player.name;
			}
			else if (btn.parent.name.EndsWith ("3")) {
				var player = MatchManager.CurrentMatch.Players [2];
				id = player.ID;
				n = player.name;
			}
			else if (btn.parent.name.EndsWith ("4")) {
				var player = MatchManager.CurrentMatch.Players [3];
				id = player.ID;
				n = player.name;
			}
		}
		var subject = WWW.EscapeURL ("Segnalazione Utente Scopa").Replace ("+", "%20");
		// The prefix check ignores case, but only the exact spellings "server" and "Server" are
		// shortened to "sv".
		if (id.ToLower ().StartsWith ("server")) {
			id = id.Replace ("server", "sv");
			id = id.Replace ("Server", "sv");
		}
		var body = WWW.EscapeURL ("Report utente id: " + id + " - nome: " + n + "\nMotivazione:").Replace ("+", "%20");
		Application.OpenURL ("mailto:info@support.example?subject=" + subject + "&body=" + body);
	}
	
	/// <summary>
	/// Inverse of MatchPanels: hide gameplay panels and Players Info popups, set the menu tween to
	/// reset on play, return each TournamentUI to its Main view, show menu panels, and stop music.
	/// </summary>
	static void MenuPanels () {
		foreach (var i in Instance.GameplayPanels) {
			if (i != null) {
				i.SetActive (false);
			}
		}
		foreach (var i in UIElements.Popups) {
			foreach (Transform j in i) {
				if (j.name.Equals ("Players Info")) {
					j.gameObject.SetActive (false);
				}
			}
		}
		//dai menu
		UIElements.MainMenuTween.resetOnPlay = true;
		if (TournamentUI.Instances != null) {
			foreach (var i in TournamentUI.Instances) {
				i.Main.SetActive (true);
				i.Tournament.SetActive (false);
			}
		}
		foreach (var i in Instance.MainMenuPanels) {
			if (i != null) {
				i.SetActive (true);
			}
		}
		SoundManager.StopBackground ();
	}
	
	/// <summary>
	/// Recursively resets the position of every UIScrollView in the subtree rooted at t.
	/// </summary>
	static void ResetScrolls (Transform t) {
		var v = t.GetComponent<UIScrollView> ();
		if (v != null) {
			v.ResetPosition ();
		}
		foreach (Transform c in t) {
			ResetScrolls (c);
		}
	}
	
	/// <summary>
	/// Resets menu tween groups in this order: 7700 and 7800, then 111 and 112, then 712 on
	/// non-null Storie roots, then 100 to 103, and finally the add-social spinner group.
	/// </summary>
	static void ResetMainMenu () {
		foreach (var i in UIElements.MainMenu) {
			//reset tutti gli elementi della MainMenu a quello di default
			ResetElement (i, 7700, 7800);
		}
		//Reset Scopamatic
		foreach (var i in UIElements.MainMenu) {
			//reset tutti gli elementi della MainMenu a quello di default
			ResetElement (i, 111, 112);
		}
		foreach (var i in UIElements.Storie) {
			if (i != null) {
				ResetElement (i, 712);
			}
		}
		//reset tutti gli elementi della MainMenu a quello di default
		foreach (var i in UIElements.MainMenu) {
			ResetElement (i, 100, 101, 102, 103);
		}
		foreach (var i in UIElements.MainMenu) {
			ResetElement (i, ADD_SOCIAL_SPINNER_ID);
		}
	}
	
	/// <summary>
	/// Same resets as ResetMainMenu but without the Storie roots. All the work happens in the
	/// coroutine's first step, before the single yield.
	/// </summary>
	static IEnumerator _ResetMainMenu () {
		foreach (var i in UIElements.MainMenu) {
			//reset tutti gli elementi della MainMenu a quello di default
			ResetElement (i, 7700, 7800);
		}
		//Reset Scopamatic
		foreach (var i in UIElements.MainMenu) {
			//reset tutti gli elementi della MainMenu a quello di default
			ResetElement (i, 111, 112);
		}
		//reset tutti gli elementi della MainMenu a quello di default
		foreach (var i in UIElements.MainMenu) {
			ResetElement (i, 100, 101, 102, 103);
		}
		foreach (var i in UIElements.MainMenu) {
			ResetElement (i, ADD_SOCIAL_SPINNER_ID);
		}
		yield return 0;
	}

	/// <summary>
	/// Applies the end value of each tween on main whose tweenGroup is listed, without playing it.
	/// The type check uses exact GetType equality, so subclasses of these tween types match no
	/// branch.
	/// </summary>
	static public void SetToEndElement (Transform main, params int[] tweenGroups) {
		try {
			//se il transform non è attivo, ripristono i valori corretti ma non lo loggo
			var t = main;
			if (t == null)
				return;
			var w = t.GetComponent<UIWidget> ();
			var p = t.GetComponent<UIPanel> ();
			var bc3d = t.GetComponent<BoxCollider> ();
			var bc2d = t.GetComponent<BoxCollider2D> ();
			//ripristinare i valori a quelli corretti anche se bisogna aspettare per il metodo Play
			var tw = t.GetComponents<UITweener> ();
			if (tw != null) {
				for (int i = 0; i < tw.Length; i++) {
					var istance = tw [i];
					if (tweenGroups.Contains (istance.tweenGroup)) {
						//il gruppo è all'interno della lista
						if (istance.GetType ().Equals (typeof(TweenPosition))) {
							t.localPosition = (istance as TweenPosition).to;
						}
						else if (istance.GetType ().Equals (typeof(TweenScale))) {
							t.localScale = (istance as TweenScale).to;
						}
						else if (istance.GetType ().Equals (typeof(TweenRotation))) {
							// The SETTINGS object under "Main Menu" is set to zero rotation
							// instead of its tween's target.
							if (t.name.Equals (SETTINGS) && t.parent != null && t.parent.name.Equals ("Main Menu")) {
								t.localEulerAngles = Vector3.zero;
							}
							else {
								t.localEulerAngles = (istance as TweenRotation).to;
							}
						}
						else if (istance.GetType ().Equals (typeof(TweenFill))) {
							var s = t.GetComponent<UISprite> ();
							if (s != null) {
								s.fillAmount = (istance as TweenFill).to;
							}
						}
						else if (istance.GetType ().Equals (typeof(TweenHeight))) {
							if (w != null) {
								// The height is truncated to an int, so a target of 99.7 gives 99.
								w.height = (int)(istance as TweenHeight).to;
							}
						}
						else if (istance.GetType ().Equals (typeof(TweenAlpha))) {
							// An alpha target of exactly 0 also deactivates the widget's or
							// panel's GameObject.
							if (w != null || p != null) {
								if (w != null) {
									w.alpha = (istance as TweenAlpha).to;
									if ((istance as TweenAlpha).to == 0) {
										//disattiva
										w.gameObject.SetActive (false);
									}
								}
								if (p != null) {
									p.alpha = (istance as TweenAlpha).to;
									if ((istance as TweenAlpha).to == 0) {
										//disattiva
										p.gameObject.SetActive (false);
									}
								}
							}
						}
						else if (istance.GetType ().Equals (typeof(TweenCollider))) {
							// A matching TweenCollider disables the 3D box collider.
							if (bc3d != null)
								bc3d.enabled = false;
						}
						else if (istance.GetType ().Equals (typeof(TweenCollider2D))) {
							if (bc2d != null)
								bc2d.enabled = false;
						}
					}
				}
			}
			// Any BoxCollider2D ends up enabled, whatever the tween branches above did.
			var bc = t.GetComponent<BoxCollider2D> ();
			if (bc != null) {
				bc.enabled = true;
			}
		} catch (Exception e) {
			Debug.LogError (e.StackTrace);
		}
	}
	#endregion
}
