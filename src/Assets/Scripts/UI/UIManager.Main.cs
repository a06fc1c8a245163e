/*
 * Drives the main-menu side of the UI singleton. It maps sub-pages to index codes and to scene
 * transforms, picks a card atlas for each deck, and turns multiplayer, match and orientation
 * events into spinners, toasts and menu moves. Awake sets app-wide options and strips controls the
 * device lacks via DeviceDependantUI. It then subscribes the handlers and either runs the
 * launch-count rate prompt logic or opens the disclaimer. Finally it starts _Start, which waits
 * for the first orientation rotation before showing the main menu. Static fields hold state shared
 * by the whole partial class, such as CurrentSubPage and the invite popup flags.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Collections;
using System.Text;
using System.Linq;
using Daltebex;
using Daltebex.Dynamo;

public partial class UIManager : BetterMonoBehaviour<UIManager>
{
    /// <summary>
    /// Child transform names under each main-menu panel; SubPageFromTransform and
    /// TransformfromSubPage match against these, so renaming a scene object means changing these
    /// values.
    /// </summary>
    const string PORTRAIT = "Portrait";
    const string LANDSCAPE = "Landscape";
    const string SINGLE_PLAYER = "SinglePlayer";
    const string MULTIPLAYER = "Multiplayer";
    const string LOCAL = "Bluetooth";
    const string SETTINGS = "Settings";
    const string CARDS_BUTTONS = "Cards";
    /// <summary>
    /// Spinner identifiers passed to OpenSpinner, CloseSpinner and IsSpinnerOpen. Where a spinner's
    /// text must change, the handlers below close the ID and then reopen it.
    /// </summary>
    public const int ACHIEVEMENTS_SPINNER_ID = 0;
    public const int PUSH_INVITE_R_SPINNER_ID = 1;
    public const int PUSH_INVITE_S_SPINNER_ID = 2;
    public const int LOCAL_MULTIPLAYER_SPINNER_ID = 3;
    public const int INVITE_ACCEPT_SPINNER_ID = 4;
    public const int MULTIPLAYER_ROOM_SPINNER_ID = 5;
    public const int INVITE_SEND_SPINNER_ID = 6;
    public const int REMATCH_SPINNER_ID = 7;
    public const int FORCING_MAIN_MENU_SPINNER_ID = 8;
    public const int MULTIPLAYER_CONNECTING_SPINNER_ID = 9;
    public const int ADD_SOCIAL_SPINNER_ID = 10;
    public const int START_MATCH_SPINNER_ID = 11;
    public const int SN_LOGIN_SPINNER_ID = 12;
    public const int REMOVE_SOCIAL_SPINNER_ID = 13;
    public const int SFIDE_SPINNER_ID = 14;

    /// <summary>
    /// CurrentPage reports the game page while any non-null entry here is active.
    /// </summary>
    public List<GameObject> GameplayPanels;

    /// <summary>
    /// One panel per orientation layer; DeviceDependantUI edits each one and skips null entries.
    /// </summary>
    public List<GameObject> MainMenuPanels;

    /// <summary>
    /// Fallback atlas that GetAtlas returns whenever a deck has no usable downloaded atlas.
    /// </summary>
    public UIAtlas AtlasNapoletane;
    public UIAtlas GameAtlas;

    public Texture2D defaultPic;

    public static float SubPageChangeDuration = 0.3f;
    /// <summary>
    /// Handlers that send the player back to the main menu reset this to None.
    /// </summary>
    public static SubPage CurrentSubPage = SubPage.None;
    static bool firstTime = true;

    public static bool menuReady = false;
    static Communication currentComm = null;

    public Color notFaved;
    public Color faved;

    public AnimationCurve Smoothed;
    public AnimationCurve Linear;
    public AnimationCurve Scaling;

    /// <summary>
    /// Set from the joined room's player count in OnMultiplayerRoomJoined.
    /// </summary>
    public static int MultiplayerNumber = 0;

    public static bool ShowingInvitePopup = false;
    public static string PushInviteID = String.Empty;
    public static int PushInviteType = -1;

    bool wasRecovering = false;

    string leaderboardToLoad = String.Empty;
    string shareTxt = String.Empty;
    static string ShowingToast = null;

    public static string LinkPopupText = String.Empty;

    public static string LinkPopupURL = String.Empty;

    static bool setSpinnersAnchor = false;
    static List<Spinner> openSpinners = new List<Spinner>();
    static string openInfo = null;
    static Action onCloseInfo = null;
    public static int tournamentTime = -1;
    public static string ForceShareText = null;
    static bool playingScopaAnim = false;
    static bool retryingTransformLookup = false;

    [NonSerialized]
    public bool inGameSettingsOpen = false;

    [NonSerialized]
    public bool shareOpen = false;
    int sharesToDo;

    [NonSerialized]
    public bool chatOpen = false;

    public bool playersInfoOpen = false;

    UIPanel[] spPs;

    public bool leftApp = false;

    public bool leaderboardsListOpen = false;

    public int consecutiveMatches = 0;

    public bool stopShowT = false;

    /// <summary>
    /// Maps a sub-page to a fixed integer code, for example Statistics to 106. None and any
    /// unlisted value give -1. Local gives 102 only when the device reports Bluetooth; otherwise it
    /// gives -109, the negative of Info's code.
    /// </summary>
    public static int GetSubpageIndex(SubPage sp)
    {
        switch(sp)
        {
            case SubPage.None:
            return -1;
            case SubPage.Singleplayer:
            return 100;
            case SubPage.MultiPlayer:
            return 101;
            case SubPage.Local:
            if(AppData.Capabilities.Bluetooth)
                return 102;
            else
                return -109;
            case SubPage.Settings:
            return 103;
            case SubPage.GeneralSettings:
            return 104;
            case SubPage.GraphicSettings:
            return 105;
            case SubPage.GameSettings:
            return 114;
            case SubPage.Statistics:
            return 106;
            case SubPage.Achievements:
            return 107;
            case SubPage.Leaderboard:
            return 108;
            case SubPage.Info:
            return 109;
            case SubPage.MultiDetails:
            return 111;
            case SubPage.Storie:
            return 712;
            default:
            return -1;
        }
    }
    /// <summary>
    /// Only a deck that is absent from LocalCards and has a non-null entry in DownloadedDecks is
    /// searched. All its assets are loaded and the UIAtlas component of the first GameObject that
    /// has one is returned. Local decks, unknown decks and bundles without an atlas all fall back
    /// to AtlasNapoletane. Assets are loaded again on every call; nothing is cached here.
    /// </summary>
    public static UIAtlas GetAtlas(string deck)
    {
        if(!DeckSelection.LocalCards.Contains(deck) && DeckSelection.DownloadedDecks.ContainsKey(deck))
        {
            if(DeckSelection.DownloadedDecks[deck] != null)
            {
                var objs = DeckSelection.DownloadedDecks[deck].LoadAllAssets();
                foreach(var o in objs)
                {
                    GameObject go = o as GameObject;
                    if(go != null && go.GetComponent<UIAtlas>() != null)
                    {
                        return go.GetComponent<UIAtlas>();
                    }
                }
            }
        }
        return Instance.AtlasNapoletane;
    }

    /// <summary>
    /// Resolves a tapped menu transform by its name only; any name other than the five handled here
    /// gives None.
    /// </summary>
    public static SubPage SubPageFromTransform(Transform t)
    {
        switch(t.name)
        {
            case SINGLE_PLAYER:
            return SubPage.Singleplayer;
            case MULTIPLAYER:
            return SubPage.MultiPlayer;
            case LOCAL:
            return SubPage.Local;
            case SETTINGS:
            return SubPage.Settings;
            case "Info":
            return SubPage.Info;
            default:
            return SubPage.None;
        }
    }

    /// <summary>
    /// Returns the menu transforms for a sub-page, one from each orientation panel (MainMenu[0] and
    /// MainMenu[1]), so callers can update both layouts together.
    /// </summary>
    public static Transform[] TransformfromSubPage(SubPage s)
    {
        try
        {
            switch(s)
            {
                case SubPage.None:
                return null;
                case SubPage.Singleplayer:                   
                return new Transform[] { UIElements.MainMenu[0].Find(CARDS_BUTTONS).Find(SINGLE_PLAYER), UIElements.MainMenu[1].Find(CARDS_BUTTONS).Find(SINGLE_PLAYER) };
                case SubPage.MultiPlayer:
                return new Transform[] { UIElements.MainMenu[0].Find(CARDS_BUTTONS).Find(MULTIPLAYER), UIElements.MainMenu[1].Find(CARDS_BUTTONS).Find(MULTIPLAYER) };
                // MultiDetails shares the Multiplayer card buttons.
                case SubPage.MultiDetails:
                return new Transform[] { UIElements.MainMenu[0].Find(CARDS_BUTTONS).Find(MULTIPLAYER), UIElements.MainMenu[1].Find(CARDS_BUTTONS).Find(MULTIPLAYER) };
                case SubPage.Local:
                if(AppData.Capabilities.Bluetooth)
                    return new Transform[] { UIElements.MainMenu[0].Find(CARDS_BUTTONS).Find(LOCAL), UIElements.MainMenu[1].Find(CARDS_BUTTONS).Find(LOCAL) };
                else
                    return new Transform[] { UIElements.MainMenu[0].Find("Placeholder").Find("Info") };
                case SubPage.Settings:
                return new Transform[] { UIElements.MainMenu[0].Find(CARDS_BUTTONS).Find(SETTINGS), UIElements.MainMenu[1].Find(CARDS_BUTTONS).Find(SETTINGS) };
                case SubPage.Info:
                return new Transform[] { UIElements.MainMenu[0].Find("Placeholder").Find("Info") };
                default:
                return null;
            }
        }
        catch(Exception e)
        {
            Debug.LogError(e.StackTrace);
            if(retryingTransformLookup)
                return null;
            UIElements.Reset();
            retryingTransformLookup = true;
            try
            {
                return TransformfromSubPage(s);
            }
            finally
            {
                retryingTransformLookup = false;
            }
        }
    }

    /// <summary>
    /// Game when any non-null gameplay panel is activeSelf; MainMenu otherwise, including when
    /// Instance is null.
    /// </summary>
    public static UIPage CurrentPage
    {
        get
        {
            if(Instance != null)
            {
                foreach(var g in Instance.GameplayPanels)
                {
                    if(g != null && g.activeSelf)
                        return UIPage.Game;
                }
            }
            return UIPage.MainMenu;
        }
    }

    Dictionary<Transform, Vector3[]> reset = new Dictionary<Transform, Vector3[]>();

    void Awake()
    {
        DebugEnabled = false;

        // Keeps the screen on, runs in the background only inside the editor, and caps the frame
        // rate at 60.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.runInBackground = Application.isEditor;
        Application.targetFrameRate = 60;

        DeviceDependantUI();

        // Fetches the home interstitial setting in the background; Awake does not wait for it.
        StartCoroutine(CheckHomeInterstitial());

        MatchManager.OnMatchEnd += HandleOnMatchEnd;
        MatchManager.OnMatchStart += HandleOnMatchStart;
        OrientationManager.OnOrientationChange += OrientationChanged;
        // MultiplayerManager.Instance is dereferenced directly, so it must already exist when this
        // Awake runs.
        MultiplayerManager.Instance.OnKickedFromRoomEvent += OnKickedFromMultiplayerRoom;
        MultiplayerManager.Instance.OnStateChangedEvent += OnMultiplayerStateChanged;
        MultiplayerManager.Instance.RoomPropertiesChangedEvent += OnRoomPropertiesChanged;
        MultiplayerManager.Instance.OnStateTimedOutEvent += OnMultiplayerStateTimedOut;
        MultiplayerManager.Instance.OnRoomJoinedEvent += OnMultiplayerRoomJoined;
        MultiplayerManager.Instance.OnInviteSentEvent += OnMultiplayerInviteSent;
        MultiplayerManager.Instance.OnOperationFailedEvent += OnMultiplayerOperationFailed;
        MultiplayerManager.Instance.OnInviteReceivedEvent += OnMultiplayerInviteReceived;
        MultiplayerManager.Instance.OnInviteRefusedEvent += OnMultiplayerInviteRefused;
        MultiplayerManager.Instance.OnInviteCanceledEvent += OnMultiplayerInviteCanceled;
        MultiplayerManager.Instance.OnUserLeftEvent += OnMultiplayerUserLeftRoom;
        MultiplayerManager.Instance.OnUserJoinedLobbyEvent += OnMultiplayerUserJoinedLobby;
        MultiplayerManager.Instance.OnUserLeftLobbyEvent += OnMultiplayerUserLeftLobby;
        // OnDestroy unsubscribes this handler.
        IAPDBManager.OnUserLoaded += CheckBanners;
        // Restores the saved match length into every slider, defaulting to 0.
        foreach(var m in UIElements.MatchLengthSliders)
        {
            m.value = BetterPrefs.GetInt("MatchLength", 0);
        }
        // Without the DisclaimerPopupPref key the disclaimer opens instead, and the ad launch and
        // rate prompt logic are skipped for this run.
        if(PlayerPrefs.HasKey("DisclaimerPopupPref"))
        {
            AdsManager.Instance.AppLaunch();
            if(AppData.Capabilities.ShowRatePopup)
            {
                // TimesOpened counts launches. A stored value of -10 skips this block, so the
                // counter is never changed and the prompt never shows from here.
                int t = BetterPrefs.GetInt("TimesOpened", 0);
                if(t != -10)
                {
                    var n = NotificationsManager.GetNotificationData(true);
                    // Proceeds only when there is no pending notification or its type is 3.
                    if(n == null || n.type == 3)
                    {
                        DateTime last = BetterPrefs.GetDateTime("LastRatePopup", DateTime.Now);

                        // Needs at least 5 counted launches and a last prompt at least 3 days ago.
                        // For example, t = 5 with the last prompt 4 days back resets the counter
                        // to 0, stores now, and shows the prompt once analytics is ready.
                        // Otherwise the counter just increments, for example from 3 to 4.
                        if(t >= 5 && last.AddDays(3) <= DateTime.Now)
                        {
                            BetterPrefs.SetInt("TimesOpened", 0);
                            BetterPrefs.SetDateTime("LastRatePopup", DateTime.Now);
                            StartCoroutine(_ShowRateCaller());
                        }
                        else
                        {
                            BetterPrefs.SetInt("TimesOpened", t + 1);
                        }
                    }
                }
            }
        }
        else
        {
            OpenDisclaimer();
        }

        // _Start waits for the first rotation, so the main menu opens after the orientation is
        // known.
        StartCoroutine(_Start());
    }

    void OnDestroy()
    {
        IAPDBManager.OnUserLoaded -= CheckBanners;
    }

    /// <summary>
    /// With ads disabled, banners are hidden in both orientations; otherwise only the banner for
    /// the current orientation is shown.
    /// </summary>
    void CheckBanners()
    {
        if(IAPDBManager.AdsDisabled)
        {
            HideBanners(ScreenHelper.ScreenOrientation.Portrait);
            HideBanners(ScreenHelper.ScreenOrientation.Landscape);
        }
        else
        {
            ShowBanner(OrientationManager.CurrentOrientation);
        }
    }

    /// <summary>
    /// Fetches a value from the config endpoint and stores it under HomeInterstitial only when the
    /// request has no error and the body parses as an integer. A failed request or non-numeric text
    /// leaves the previous stored value unchanged.
    /// </summary>
    IEnumerator CheckHomeInterstitial()
    {
        WWW w = new WWW("https://config.example/homeInterstitial");
        yield return w;
        if(string.IsNullOrEmpty(w.error))
        {
            int val = -1;
            if(int.TryParse(w.text, out val))
            {
                BetterPrefs.SetInt("HomeInterstitial", val);
            }
        }
    }

    /// <summary>
    /// Lobby presence events update the online marker on the matching multiplayer cards.
    /// </summary>
    void OnMultiplayerUserJoinedLobby(string userID)
    {
        MultiplayerCardUI.UpdateOnlineStatus(userID, true);
    }

    void OnMultiplayerUserLeftLobby(string userID)
    {
        MultiplayerCardUI.UpdateOnlineStatus(userID, false);
    }

    /// <summary>
    /// The toast text depends on the failed operation: inviting, joining (with a separate message
    /// when MultiplayerManager is recovering), or any other operation. The handler then unwinds
    /// everything. It resets the match, shows the menu panels, closes the seven multiplayer-related
    /// spinners, logs the Home screen, zeroes consecutiveMatches, clears the sub-page and goes to
    /// the main menu.
    /// </summary>
    void OnMultiplayerOperationFailed(MultiplayerManager.State op, string reason)
    {
        if(op == MultiplayerManager.State.InvitingPlayer)
        {
            ShowToast("Impossibile invitare il giocatore");
        }
        else if(op == MultiplayerManager.State.JoiningRoom)
        {
            if(MultiplayerManager.Instance.IsRecovering)
            {
                ShowToast("Sei stato troppo a lungo\nfuori dal gioco");
            }
            else
            {
                ShowToast("Impossibile unirsi alla partita");
            }
        }
        else
        {
            ShowToast("Impossibile raggiungere il server");
        }
        ResetMatch();
        MenuPanels();
        CloseSpinner(INVITE_SEND_SPINNER_ID);
        CloseSpinner(MULTIPLAYER_ROOM_SPINNER_ID);
        CloseSpinner(MULTIPLAYER_CONNECTING_SPINNER_ID);
        CloseSpinner(PUSH_INVITE_R_SPINNER_ID);
        CloseSpinner(PUSH_INVITE_S_SPINNER_ID);
        CloseSpinner(INVITE_ACCEPT_SPINNER_ID);
        CloseSpinner(REMATCH_SPINNER_ID);
        Anal.LogScreen("Home");
        Instance.consecutiveMatches = 0;
        CurrentSubPage = SubPage.None;
        GoToMainMenu(false, false);
    }

    /// <summary>
    /// Records the joined room's player count and its scopone flag into shared static state.
    /// </summary>
    void OnMultiplayerRoomJoined(MultiplayerRoom room)
    {
        MultiplayerNumber = room.numberOfPlayers;
        MatchManager.IsScopone = room.isScopone;
    }

    /// <summary>
    /// Reacts only when another player leaves a live room that is not being left and that came from
    /// an invite. Confirming injects a RESTART move with index -1 under the leaving user's ID;
    /// declining goes to the main menu.
    /// </summary>
    void OnMultiplayerUserLeftRoom(MultiplayerUser user)
    {
        if(!user.IsMe && MultiplayerManager.Instance.CurrentRoom != null && MultiplayerManager.Instance.CurrentState != MultiplayerManager.State.LeavingRoom && MultiplayerManager.Instance.CurrentInvite != null)
        {
            ShowConfirm(user.name + " " + LocalizationManager.GetString("left_continue"),
                new EventDelegate(() => { MultiplayerManager.Instance.OnMoveReceived(new Move(-1, Move.Type.RESTART, user.ID, "-", "-")); }),
                new EventDelegate(() => { GoToMainMenu(false, false); }));
        }
    }

    void OnMultiplayerInviteSent(Invite invite)
    {

    }

    /// <summary>
    /// Forwards the invite's sender, picture, player count, friends flag and scopone flag to
    /// ShowInvite.
    /// </summary>
    void OnMultiplayerInviteReceived(Invite invite)
    {
        ShowInvite(invite.name, invite.picURL, invite.numberOfPlayers, invite.friends, invite.scopone);
    }

    /// <summary>
    /// If an invite popup is showing, its Yes buttons are hidden on every popup so the canceled
    /// invite cannot be accepted. The toast appears either way.
    /// </summary>
    void OnMultiplayerInviteCanceled(Invite invite)
    {
        if(ShowingInvitePopup)
        {
            foreach(var t in UIElements.InvitePopups)
            {
                t.Find("Yes").gameObject.SetActive(false);
            }
        }
        ShowToast(LocalizationManager.GetString("toast_invitoannullato"));
    }

    void OnMultiplayerInviteRefused(Invite invite)
    {
        ShowToast(LocalizationManager.GetString("toast_invitorifiutato"));
    }

    /// <summary>
    /// Shows a toast, heads back to the multiplayer details page through a coroutine, and closes
    /// the same seven spinners as a failed operation.
    /// </summary>
    void OnKickedFromMultiplayerRoom()
    {
        ShowToast("Sei stato troppo a lungo\nfuori dal gioco");
        StartCoroutine(_GoToMultiDetails());
        CloseSpinner(INVITE_SEND_SPINNER_ID);
        CloseSpinner(MULTIPLAYER_ROOM_SPINNER_ID);
        CloseSpinner(MULTIPLAYER_CONNECTING_SPINNER_ID);
        CloseSpinner(PUSH_INVITE_R_SPINNER_ID);
        CloseSpinner(PUSH_INVITE_S_SPINNER_ID);
        CloseSpinner(INVITE_ACCEPT_SPINNER_ID);
        CloseSpinner(REMATCH_SPINNER_ID);
    }

    /// <summary>
    /// Timeouts are handled only when the implementation needs a connection. Connecting and rematch
    /// timeouts also return to the main menu, while a match search timeout only shows a toast. All
    /// other states are ignored.
    /// </summary>
    void OnMultiplayerStateTimedOut(MultiplayerManager.State state)
    {
        if(MultiplayerManager.Instance.implementation.NeedConnection())
        {
            switch(state)
            {
                case MultiplayerManager.State.Connecting:

                ShowToast("Impossibile raggiungere il server");
                GoToMainMenu(false, false);
                break;
                case MultiplayerManager.State.WaitingForMatch:

                ShowToast("Impossibile trovare una partita");
                break;
                case MultiplayerManager.State.WaitingForRematch:

                // The rematch toast differs depending on whether this player asked for the
                // rematch.
                if(MultiplayerManager.Instance.WantedRematch)
                    ShowToast(LocalizationManager.GetString("toast_norematch"));
                else
                    ShowToast("Hai aspettato troppo a lungo");
                GoToMainMenu(false, false);
                break;
            }
        }
    }

    /// <summary>
    /// When the implementation needs no connection, every state change just closes the seven
    /// spinners and hides the end-game screens. Otherwise each state is mapped to its spinner
    /// below.
    /// </summary>
    void OnMultiplayerStateChanged(MultiplayerManager.State state)
    {
        if(!MultiplayerManager.Instance.implementation.NeedConnection())
        {
            CloseSpinner(INVITE_SEND_SPINNER_ID);
            CloseSpinner(MULTIPLAYER_ROOM_SPINNER_ID);
            CloseSpinner(MULTIPLAYER_CONNECTING_SPINNER_ID);
            CloseSpinner(PUSH_INVITE_R_SPINNER_ID);
            CloseSpinner(PUSH_INVITE_S_SPINNER_ID);
            CloseSpinner(INVITE_ACCEPT_SPINNER_ID);
            CloseSpinner(REMATCH_SPINNER_ID);
            foreach(var s in UIElements.EndGame)
            {
                if(s != null) s.gameObject.SetActive(false);
            }
        }
        else
        {
            switch(state)
            {
                case MultiplayerManager.State.Connecting:

                OpenSpinner(MULTIPLAYER_CONNECTING_SPINNER_ID, new EventDelegate(CancelMultiConnection), "connessione al server");
                break;
                case MultiplayerManager.State.WaitingForMatch:

                // Without an invite, the room spinner opens once and can be canceled through
                // CancelJoin. With an invite, the invite wait spinner is closed and reopened so
                // its text is replaced.
                if(MultiplayerManager.Instance.CurrentInvite == null)
                {
                    if(!IsSpinnerOpen(MULTIPLAYER_ROOM_SPINNER_ID))
                    {
                        OpenSpinner(MULTIPLAYER_ROOM_SPINNER_ID, new EventDelegate(MultiplayerManager.Instance.CancelJoin), null);
                    }
                }
                else
                {
                    CloseSpinner(MULTIPLAYER_ROOM_SPINNER_ID);
                    CloseSpinner(PUSH_INVITE_R_SPINNER_ID);
                    OpenSpinner(PUSH_INVITE_R_SPINNER_ID, null, "in attesa del giocatore...");
                }
                foreach(var s in UIElements.EndGame)
                {
                    if(s != null) s.gameObject.SetActive(false);
                }
                break;
                case MultiplayerManager.State.WaitingForRematch:
                
                if(!IsSpinnerOpen(MULTIPLAYER_ROOM_SPINNER_ID))
                {
                    // The label includes the room's turnTimeout; OnRoomPropertiesChanged refreshes
                    // it when the value changes.
                    OpenSpinner(MULTIPLAYER_ROOM_SPINNER_ID, null, "in attesa degli altri giocatori...\n" + MultiplayerManager.Instance.CurrentRoom.turnTimeout);
                }
                foreach(var s in UIElements.EndGame)
                {
                    if(s != null) s.gameObject.SetActive(false);
                }
                break;
                case MultiplayerManager.State.LeavingRoom:
                // Closing first replaces any earlier room spinner, and its cancel action, with one
                // that cannot be canceled and has no text.
                CloseSpinner(MULTIPLAYER_ROOM_SPINNER_ID);
                OpenSpinner(MULTIPLAYER_ROOM_SPINNER_ID, null, null);
                foreach(var s in UIElements.EndGame)
                {
                    if(s != null) s.gameObject.SetActive(false);
                }
                break;
                case MultiplayerManager.State.LookingForRandom:
                case MultiplayerManager.State.CreatingRoom:
                case MultiplayerManager.State.JoiningRoom:
                // Invite-driven joins get a room spinner with no cancel action; random searches
                // and room creation can be canceled through CancelJoin.
                if(MultiplayerManager.Instance.CurrentInvite != null)
                {
                    if(!IsSpinnerOpen(MULTIPLAYER_ROOM_SPINNER_ID))
                    {
                        OpenSpinner(MULTIPLAYER_ROOM_SPINNER_ID, null, null);
                    }
                }
                else
                { 
                    if(!IsSpinnerOpen(MULTIPLAYER_ROOM_SPINNER_ID))
                    {
                        OpenSpinner(MULTIPLAYER_ROOM_SPINNER_ID, new EventDelegate(MultiplayerManager.Instance.CancelJoin), null);
                    }
                }
                break;
                case MultiplayerManager.State.InvitingPlayer:
                // The invite spinner lets the player cancel through CancelInvite.
                OpenSpinner(INVITE_SEND_SPINNER_ID, new EventDelegate(MultiplayerManager.Instance.CancelInvite), "in attesa del giocatore");
                break;
                case MultiplayerManager.State.None:
                case MultiplayerManager.State.Disconnected:
                case MultiplayerManager.State.InLobby:
                case MultiplayerManager.State.InMatch:
                CloseSpinner(INVITE_SEND_SPINNER_ID);
                CloseSpinner(MULTIPLAYER_ROOM_SPINNER_ID);
                CloseSpinner(MULTIPLAYER_CONNECTING_SPINNER_ID);
                // The invite wait spinner stays open when entering the lobby while SyncManager is
                // still joining an invite; in every other listed state it closes.
                if(state != MultiplayerManager.State.InLobby || !SyncManager.Instance.joiningInvite)
                    CloseSpinner(PUSH_INVITE_R_SPINNER_ID);
                CloseSpinner(PUSH_INVITE_S_SPINNER_ID);
                CloseSpinner(INVITE_ACCEPT_SPINNER_ID);
                CloseSpinner(REMATCH_SPINNER_ID);
                foreach(var s in UIElements.EndGame)
                {
                    if(s != null) s.gameObject.SetActive(false);
                }
                break;
            }
        }

    }

    /// <summary>
    /// Acts only while waiting for a rematch and only when turnTimeout changed. For example, a
    /// change from 30 to 20 closes the room spinner and reopens it with 20 in its label.
    /// </summary>
    void OnRoomPropertiesChanged(MultiplayerRoom oldP, MultiplayerRoom newP)
    {
        if(MultiplayerManager.Instance.CurrentState == MultiplayerManager.State.WaitingForRematch && oldP.turnTimeout != newP.turnTimeout)
        {
            CloseSpinner(MULTIPLAYER_ROOM_SPINNER_ID);
            OpenSpinner(MULTIPLAYER_ROOM_SPINNER_ID, null, "in attesa degli altri giocatori...\n" + newP.turnTimeout);
        }
    }

    /// <summary>
    /// Forces the disconnect first, then unwinds based on where the player is. On the Multiplayer
    /// sub-page it just deselects. On MultiDetails it returns to the multiplayer main view and
    /// deselects after 0.85 s. Anywhere else it resets the whole main menu. The connecting spinner
    /// is closed in every branch.
    /// </summary>
    void CancelMultiConnection()
    {
        MultiplayerManager.Instance.ForceDisconnect();

        if(CurrentPage == UIPage.MainMenu && CurrentSubPage == SubPage.MultiPlayer)
        {
            DeselectedElement();
        }
        else if(CurrentPage == UIPage.MainMenu && CurrentSubPage == SubPage.MultiDetails)
        {
            MultiplayerMain();
            // Invoke looks the method up by its string name, so DeselectedElement cannot be
            // renamed without updating this line.
            Invoke("DeselectedElement", 0.85f);
        }
        else
        {
            ResetMainMenu();
            GoToMainMenu(false, false);
        }
        CloseSpinner(MULTIPLAYER_CONNECTING_SPINNER_ID);
    }
                
    /// <summary>
    /// Adapts every main-menu panel and popup to the device's capabilities by destroying
    /// unsupported buttons and labels and moving the remaining social buttons into the freed slots.
    /// </summary>
    public void DeviceDependantUI()
    {
        foreach(var mm in MainMenuPanels)
        {
            if(mm == null) continue;
            var tmm = mm.transform;
            var footerMain = tmm.Find("Footer").Find("Main");
                
            // The Exit button is removed when the platform has no quit button, and the footer grid
            // is then refreshed.
            if(!AppData.Capabilities.QuitButton)
            {
                Destroy(footerMain.Find("Exit").gameObject);
            }
            footerMain.GetComponent<GridToWidth>().Refresh();
            // Without Bluetooth, the info containers and the BT-tagged label under the Local card
            // are destroyed.
            if(!AppData.Capabilities.Bluetooth)
            {
                foreach(var i in UIElements.InfoContainers)
                {
                    Destroy(i.gameObject);
                }
                foreach(Transform child in tmm.Find(CARDS_BUTTONS).Find(LOCAL))
                {
                    if(child.name.Equals("Label") && child.tag.Equals("BT"))
                    {
                        Destroy(child.gameObject);
                        break;
                    }
                }
            }

            Transform socials = null;
            // Portrait panels hold Sync directly under Multiplayer; the other layout nests it one
            // level deeper.
            if(mm.layer == OrientationManager.PortraitLayer)
            {
                socials = tmm.Find(MULTIPLAYER).Find("Sync");
            }
            else
            {
                socials = tmm.Find(MULTIPLAYER).Find(MULTIPLAYER).Find("Sync");
            }
            if(socials != null)
            {
                // With Twitter but not Gplus, the buttons shift left: Facebook takes Twitter's x,
                // Twitter takes Gplus's x, and Gplus is destroyed. With neither, Facebook takes
                // Gplus's x and both others are destroyed.
                if(AppData.Capabilities.Twitter && !AppData.Capabilities.GooglePlus)
                {
                    socials.Find("Facebook").SetLocalPositionX(socials.Find("Twitter").localPosition.x);
                    socials.Find("Twitter").SetLocalPositionX(socials.Find("Gplus").localPosition.x);
                    Destroy(socials.Find("Gplus").gameObject);
                }
                else if(!AppData.Capabilities.Twitter && !AppData.Capabilities.GooglePlus)
                {
                    socials.Find("Facebook").SetLocalPositionX(socials.Find("Gplus").localPosition.x);
                    Destroy(socials.Find("Twitter").gameObject);
                    Destroy(socials.Find("Gplus").gameObject);
                }
            }
        }

        Transform popups = UIElements.UIRoot.Find("Popups");
        foreach(Transform p in popups)
        {
            if(p == null) continue;
            // Share buttons are centred rather than shifted. With Twitter only, they sit at plus
            // and minus half of Gplus's x; for example, Gplus at 200 gives -100 and 100. With
            // neither service, Facebook sits at 0.
            Transform pp = p.Find("Share").Find("Frame").Find("SubTitle");
            if(AppData.Capabilities.Twitter && !AppData.Capabilities.GooglePlus)
            {
                var x = pp.Find("Gplus").localPosition.x / 2;
                pp.Find("Facebook").SetLocalPositionX(-x);
                pp.Find("Twitter").SetLocalPositionX(x);
                Destroy(pp.Find("Gplus").gameObject);
            }
            else if(!AppData.Capabilities.Twitter && !AppData.Capabilities.GooglePlus)
            {
                pp.Find("Facebook").SetLocalPositionX(0f);
                Destroy(pp.Find("Twitter").gameObject);
                Destroy(pp.Find("Gplus").gameObject);
            }
            if(!AppData.Capabilities.GooglePlus)
            {
                Transform pn = p.Find("Nick");
                Transform social = pn.Find("social");
                // The Nick row reuses the Gplus x from the share subtitle. Unity delays Destroy
                // until the end of the frame, so that button can still be found here even after it
                // was destroyed above.
                var y = pp.Find("Gplus").localPosition.x / 2;
                if(AppData.Capabilities.Twitter)
                {
                    social.Find("Facebook").SetLocalPositionX(-y);
                    social.Find("Twitter").SetLocalPositionX(y);
                }
                else
                {
                    social.Find("Facebook").SetLocalPositionX(0f);
                    Destroy(social.Find("Twitter").gameObject);
                }
                Destroy(social.Find("Gplus").gameObject);
            }
        }

        // With Bluetooth, the footer grid is repositioned (the Main sub-footer, or the footer
        // itself when Main is absent). The Info-tagged label under Local is removed, the
        // counterpart of the BT label removed when Bluetooth is missing.
        if(AppData.Capabilities.Bluetooth)
        {
            foreach(var mm in MainMenuPanels)
            {
                if(mm == null) continue;
                if(mm.transform.Find("Footer").Find("Main") != null)
                {
                    mm.transform.Find("Footer").Find("Main").GetComponent<UIGrid>().Reposition();
                    foreach(Transform child in mm.transform.Find(CARDS_BUTTONS).Find(LOCAL))
                    {
                        if(child.name.Equals("Label") && child.tag.Equals("Info"))
                        {
                            Destroy(child.gameObject);
                            break;
                        }
                    }
                }
                else
                {
                    mm.transform.Find("Footer").GetComponent<UIGrid>().Reposition();
                    foreach(Transform child in mm.transform.Find(CARDS_BUTTONS).Find(LOCAL))
                    {
                        if(child.name.Equals("Label") && child.tag.Equals("Info"))
                        {
                            Destroy(child.gameObject);
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Polls once per frame until analytics is ready, so the rate prompt can be tracked.
    /// </summary>
    IEnumerator _ShowRateCaller()
    {
        while(!Anal.IsReady)
        {
            yield return 0;
        }
        ShowRate();
    }

    /// <summary>
    /// Unlike the other GoToMainMenu calls in this file, this one passes true as its second
    /// argument.
    /// </summary>
    IEnumerator _Start()
    {
        while(!OrientationManager.FirstRotationDone)
        {
            yield return 0;
        }
        GoToMainMenu(false, true);
    }

    /// <summary>
    /// Hides the Beta child on every popup root; each popup must have one.
    /// </summary>
    public void HideBeta()
    {
        foreach(var p in UIElements.Popups)
        {
            p.Find("Beta").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Looks up the active tournament for single-player or multiplayer matches; other match types
    /// leave it null. The match counts as a tournament match only when the tournament is in its
    /// time window and has the same player count. For example, a 2-player match is not counted
    /// under a 4-player tournament. The generic start event is always logged, and the tournament
    /// event only in addition; the scopone suffix is false when there is no current match.
    /// </summary>
    void HandleOnMatchStart(MatchManager.Type matchType, int numberOfPlayers)
    {
        bool scopone = MatchManager.CurrentMatch != null ? MatchManager.CurrentMatch.Scopone : false;
        Tournament t = null;
        if(matchType == MatchManager.Type.SinglePlayer)
        {
            t = TournamentsManager.GetActiveTournament(TournamentType.SinglePlayer);
        }
        else if(matchType == MatchManager.Type.MultiPlayer)
        {
            t = TournamentsManager.GetActiveTournament(TournamentType.Multiplayer);
        }
        bool isTournament = t != null && TournamentsManager.IsRightTime(t) && t.number == numberOfPlayers;
        Anal.LogEvent("Game", "Start " + matchType.ToString() + (scopone ? " scopone" : string.Empty), string.Empty, numberOfPlayers);
        Anal.ReportStartMatch(matchType);
        if(isTournament)
        {
            Anal.LogEvent("Game Tournament", "Start " + matchType.ToString() + (scopone ? " scopone" : string.Empty), string.Empty, numberOfPlayers);
        }
    }
}
