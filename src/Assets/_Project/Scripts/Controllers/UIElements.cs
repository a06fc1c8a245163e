/*
 * Finds UI widgets in the scene by walking fixed child-name paths from the object named "UI Root",
 * and hands them out through static lazy properties that cache each result in a private static
 * field. Most properties return two-element arrays with the portrait layout at index 0 and the
 * landscape layout at index 1. The match-length properties return four or eight entries, and the
 * share toggles return a variable count. Properties build on each other (UIRoot, then MainMenu,
 * GameUI or Popups, then deeper nodes), so the first read of a deep property also fills the
 * shallower caches. Reset drops most caches so that the next read searches the hierarchy again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Has no instance state; every member is static and shared across the whole program.
/// </summary>
public class UIElements
{
    /// <summary>
    /// Child names that select the portrait or landscape branch under "Table", "UI" and "Popups";
    /// they match index 0 and index 1 of the paired arrays below.
    /// </summary>
    public static readonly string Portrait = "Portrait";
    public static readonly string Landscape = "Landscape";

    #region static references

    /// <summary>
    /// Built once on first use and not cleared by Reset, since it depends on no scene object.
    /// </summary>
    private static NumberFormatInfo _SCORE_FORMAT;

    private static StorieObjectivePopup _StorieObjectivesPopup;
    /// <summary>
    /// A single cached reference is compared with Unity's overloaded null on each read, so a
    /// destroyed target triggers a fresh search. An array field is only checked for being
    /// unassigned, so destroyed elements stay in it until Reset.
    /// </summary>
    private static Transform _UIRoot;
    private static UIRoot _NUIRoot;
    private static UISprite[] _TableBackgrounds;

    private static Transform[] _MainMenu;
    private static Transform[] _MessagesContainers;
    private static Transform[] _InfoContainers;
    private static Transform[] _GameUI;
    private static OptimizedPlayTween _MainMenuTween;
    private static OptimizedPlayTween _GameUITween;

    private static Transform[] _EndGame;
    private static MatchEndUI[] _EndGameUI;
    private static UILabel[] _RematchLabels;
    private static UIButton[] _RematchButtons;
    private static OptimizedPlayTween _EndGameTween;

    private static UIWidget _LandscapeContainer;

    private static UIInput[] _NickInputs;
    private static UIButton[] _NickOKs;

    private static UIInput[] _ChatInputs;

    private static Transform _Popups;
    private static OptimizedPlayTween _PopupsTween;

    private static GameObject[] _MultiplayerDetailsCards;
    private static GameObject[] _MultiplayerMainCards;
    private static UIInput[] _ShareInputs;

    private static GameObject[] _ShareFBToggles;
    private static GameObject[] _ShareTwitterToggles;
    private static GameObject[] _ShareGplusToggles;

    private static GameObject[] _Spinners;
    private static UILabel[] _SpinnersText;
    private static UIButton[] _SpinnersCancel;

    private static ConfirmationPopup[] _Confirmations;
    private static Transform[] _InvitePopups;

    /// <summary>
    /// Filled by a recursive search over UIManager's panel lists; kept as lists because the number
    /// of scroll views found is not fixed.
    /// </summary>
    private static List<UIScrollView> _MainMenuScrolls;
    private static List<UIScrollView> _GameScrolls;

    private static GameObject[] _Errors;

    private static GameObject[] _BackButtons;
    private static UILabel[] _Toasts;

    private static UILabel[] _Timers;

    private static Transform[] _TournamentPopups;

    /// <summary>
    /// Four sliders and eight selected or unselected markers; their index layouts are described at
    /// the properties.
    /// </summary>
    private static UISlider[] _MatchLengthSliders;
    private static GameObject[] _MatchLengthSelected;
    private static GameObject[] _MatchLengthUnselected;

    #endregion

    #region public accessors

    /// <summary>
    /// Nulls the cached fields so each property searches the hierarchy again on its next read. Call
    /// it when the UI hierarchy is rebuilt, because array and list caches would otherwise keep
    /// references to destroyed widgets. SCORE_FORMAT and StorieObjectivesPopup keep their cached
    /// values.
    /// </summary>
    public static void Reset()
    {
        _BackButtons = null;
        _ChatInputs = null;
        _Confirmations = null;
        _MessagesContainers = null;
        _NickInputs = null;
        _NickOKs = null;
        _RematchButtons = null;
        _RematchLabels = null;
        _TableBackgrounds = null;
        _EndGame = null;
        _EndGameTween = null;
        _EndGameUI = null;
        _Errors = null;
        _GameScrolls = null;
        _GameUI = null;
        _GameUITween = null;
        _InvitePopups = null;
        _LandscapeContainer = null;
        _MainMenu = null;
        _MainMenuScrolls = null;
        _MainMenuTween = null;
        _MatchLengthSelected = null;
        _MatchLengthSliders = null;
        _MatchLengthUnselected = null;
        _MultiplayerDetailsCards = null;
        _MultiplayerMainCards = null;
        _NUIRoot = null;
        _Popups = null;
        _PopupsTween = null;
        _ShareInputs = null;
        _ShareFBToggles = null;
        _InfoContainers = null;
        _ShareTwitterToggles = null;
        _ShareGplusToggles = null;
        _Spinners = null;
        _SpinnersCancel = null;
        _SpinnersText = null;
        _Timers = null;
        _Toasts = null;
        _TournamentPopups = null;
        _UIRoot = null;
    }

    public static NumberFormatInfo SCORE_FORMAT
    {
        get
        {
            // Clones the invariant culture's format because that instance is read-only, and
            // setting its properties directly would throw. With a space group separator and zero
            // decimal digits, formatting 1234567 with the "N" specifier gives "1 234 567".
            if (_SCORE_FORMAT == null)
            {
                _SCORE_FORMAT = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
                _SCORE_FORMAT.NumberGroupSeparator = " ";
                _SCORE_FORMAT.NumberDecimalDigits = 0;
            }
            return _SCORE_FORMAT;
        }
    }

    public static StorieObjectivePopup StorieObjectivesPopup
    {
        get
        {
            if (_StorieObjectivesPopup == null)
            {
                // Reads the component from the "Table" node itself, not from one of its layout
                // children.
                _StorieObjectivesPopup = UIRoot.Find("Table").GetComponent<StorieObjectivePopup>();
            }
            return _StorieObjectivesPopup;
        }
    }

    public static Transform UIRoot
    {
        get
        {
            // GameObject.Find only returns active objects, so the root must be active on first
            // read; if it is not found, reading .transform on null throws. Every other lookup in
            // this class starts from this transform.
            if (_UIRoot == null)
            {
                _UIRoot = GameObject.Find("UI Root").transform;
            }
            return _UIRoot;
        }
    }

    public static UIRoot NUIRoot
    {
        get
        {
            if (_NUIRoot == null)
            {
                // In this expression the bare name UIRoot resolves to the static property above,
                // because member lookup in the class comes first. In the generic argument it names
                // the component type. The result is the UIRoot component on the root transform.
                _NUIRoot = UIRoot.GetComponent<UIRoot>();
            }
            return _NUIRoot;
        }
    }

    public static UISprite[] TableBackgrounds
    {
        get
        {
            if (_TableBackgrounds == null)
            {
                _TableBackgrounds = new UISprite[2];
                // Takes the "Background" sprite of each layout under "Table", with portrait first
                // as in the other paired arrays.
                _TableBackgrounds[0] = UIRoot.Find("Table").Find(Portrait).Find("Background").GetComponent<UISprite>();
                _TableBackgrounds[1] = UIRoot.Find("Table").Find(Landscape).Find("Background").GetComponent<UISprite>();
            }
            return _TableBackgrounds;
        }
    }

    public static Transform[] Storie
    {
        get
        {
            // Not cached: each read performs two Find calls and allocates a new array, so callers
            // in a loop should keep the result. It relies on MainMenu's cache for the parent
            // transforms.
            return new Transform[] { MainMenu[0].Find("Storie"), MainMenu[1].Find("Storie") };
        }
    }

    public static Transform[] MainMenu
    {
        get
        {
            // Base for most menu lookups below. If either path segment is missing, Transform.Find
            // returns null and the chained call throws NullReferenceException.
            if (_MainMenu == null)
            {
                _MainMenu = new Transform[2];
                _MainMenu[0] = UIRoot.Find("UI").Find(Portrait).Find("Main Menu");
                _MainMenu[1] = UIRoot.Find("UI").Find(Landscape).Find("Main Menu");
            }
            return _MainMenu;
        }
    }

    public static Transform[] MessagesContainers
    {
        get
        {
            if (_MessagesContainers == null)
            {
                _MessagesContainers = new Transform[2];
                // The two layouts keep this container in different places: portrait under
                // "Messages Container", landscape at the nested "Header/Logo" path, which
                // Transform.Find resolves through the slash.
                _MessagesContainers[0] = MainMenu[0].Find("Messages Container");
                _MessagesContainers[1] = MainMenu[1].Find("Header/Logo");
            }
            return _MessagesContainers;
        }
    }

    public static Transform[] InfoContainers
    {
        get
        {
            if (_InfoContainers == null)
            {
                _InfoContainers = new Transform[2];
                _InfoContainers[0] = MainMenu[0].Find("Info Container");
                _InfoContainers[1] = MainMenu[1].Find("Info Container");
            }
            return _InfoContainers;
        }
    }

    public static Transform[] GameUI
    {
        get
        {
            if (_GameUI == null)
            {
                _GameUI = new Transform[2];
                _GameUI[0] = UIRoot.Find("UI").Find(Portrait).Find("Game");
                _GameUI[1] = UIRoot.Find("UI").Find(Landscape).Find("Game");
            }
            return _GameUI;
        }
    }

    public static OptimizedPlayTween MainMenuTween
    {
        get
        {
            if (_MainMenuTween == null)
            {
                // MainMenuTween and GameUITween both read the OptimizedPlayTween on the "UI" node,
                // so they yield the same component instance and differ only in which field caches
                // it.
                _MainMenuTween = UIRoot.Find("UI").GetComponent<OptimizedPlayTween>();
            }
            return _MainMenuTween;
        }
    }

    public static OptimizedPlayTween GameUITween
    {
        get
        {
            if (_GameUITween == null)
            {
                _GameUITween = UIRoot.Find("UI").GetComponent<OptimizedPlayTween>();
            }
            return _GameUITween;
        }
    }

    public static Transform[] EndGame
    {
        get
        {
            if (_EndGame == null)
            {
                _EndGame = new Transform[2];
                // Each layout's "Match End" node under its Game branch; EndGameUI, RematchLabels
                // and RematchButtons all derive from these two transforms.
                _EndGame[0] = GameUI[0].Find("Match End");
                _EndGame[1] = GameUI[1].Find("Match End");
            }
            return _EndGame;
        }
    }

    public static MatchEndUI[] EndGameUI
    {
        get
        {
            if (_EndGameUI == null)
            {
                _EndGameUI = new MatchEndUI[2];
                _EndGameUI[0] = EndGame[0].GetComponent<MatchEndUI>();
                _EndGameUI[1] = EndGame[1].GetComponent<MatchEndUI>();
            }
            return _EndGameUI;
        }
    }

    public static UILabel[] RematchLabels
    {
        get
        {
            if (_RematchLabels == null)
            {
                _RematchLabels = new UILabel[2];
                // The label is taken as the first child of the "New Match" node, so it depends on
                // child order rather than on a name. GetChild throws if that node has no children.
                _RematchLabels[0] = EndGame[0].Find("New Match Container").Find("New Match").GetChild(0).GetComponent<UILabel>();
                _RematchLabels[1] = EndGame[1].Find("New Match Container").Find("New Match").GetChild(0).GetComponent<UILabel>();
            }
            return _RematchLabels;
        }
    }

    public static UIButton[] RematchButtons
    {
        get
        {
            if (_RematchButtons == null)
            {
                _RematchButtons = new UIButton[2];
                // Same node as the parent of the label in RematchLabels, so index i of both arrays
                // refers to one button and its text.
                _RematchButtons[0] = EndGame[0].Find("New Match Container").Find("New Match").GetComponent<UIButton>();
                _RematchButtons[1] = EndGame[1].Find("New Match Container").Find("New Match").GetComponent<UIButton>();
            }
            return _RematchButtons;
        }
    }

    public static OptimizedPlayTween EndGameTween
    {
        get
        {
            if (_EndGameTween == null)
            {
                _EndGameTween = UIRoot.Find("UI").GetComponent<OptimizedPlayTween>();
            }
            return GameUITween;
        }
    }

    public static UIWidget LandscapeContainer
    {
        get
        {
            if (_LandscapeContainer == null)
            {
                // A single widget directly under the root, not split by layout.
                _LandscapeContainer = UIRoot.Find("Landscape Container").GetComponent<UIWidget>();
            }
            return _LandscapeContainer;
        }
    }

    public static UIInput[] NickInputs
    {
        get
        {
            if (_NickInputs == null)
            {
                _NickInputs = new UIInput[2];
                // The lowercase "nick" node is a separate child below the "Nick" popup, and the
                // input sits on its "Sprite" child.
                _NickInputs[0] = Popups.Find(Portrait).Find("Nick").Find("nick").Find("Sprite").GetComponent<UIInput>();
                _NickInputs[1] = Popups.Find(Landscape).Find("Nick").Find("nick").Find("Sprite").GetComponent<UIInput>();
            }
            return _NickInputs;
        }
    }

    public static UIButton[] NickOKs
    {
        get
        {
            if (_NickOKs == null)
            {
                _NickOKs = new UIButton[2];
                _NickOKs[0] = Popups.Find(Portrait).Find("Nick").Find("Ok").GetComponent<UIButton>();
                _NickOKs[1] = Popups.Find(Landscape).Find("Nick").Find("Ok").GetComponent<UIButton>();
            }
            return _NickOKs;
        }
    }

    public static UIInput[] ChatInputs
    {
        get
        {
            if (_ChatInputs == null)
            {
                _ChatInputs = new UIInput[2];
                // Five levels deep below each Game branch. Renaming any node on this path in the
                // scene breaks the lookup with a NullReferenceException on first read.
                _ChatInputs[0] = GameUI[0].Find("Chat").Find("Frame").Find("Background").Find("Text Area").Find("Label").GetComponent<UIInput>();
                _ChatInputs[1] = GameUI[1].Find("Chat").Find("Frame").Find("Background").Find("Text Area").Find("Label").GetComponent<UIInput>();
            }
            return _ChatInputs;
        }
    }

    public static Transform Popups
    {
        get
        {
            if (_Popups == null)
            {
                _Popups = UIRoot.Find("Popups");
            }
            return _Popups;
        }
    }

    public static OptimizedPlayTween PopupsTween
    {
        get
        {
            if (_PopupsTween == null)
            {
                // Searches for "Popups" again instead of reading the Popups property, so this
                // lookup does not fill the Popups cache.
                _PopupsTween = UIRoot.Find("Popups").GetComponent<OptimizedPlayTween>();
            }
            return _PopupsTween;
        }
    }

    public static GameObject[] MultiplayerDetailsCards
    {
        get
        {
            if (_MultiplayerDetailsCards == null)
            {
                _MultiplayerDetailsCards = new GameObject[2];
                // The details card is the nested "Multiplayer/Multiplayer" node, while the main
                // card below is "Cards/Multiplayer"; both properties store GameObjects rather than
                // transforms.
                _MultiplayerDetailsCards[0] = MainMenu[0].Find("Multiplayer").Find("Multiplayer").gameObject;
                _MultiplayerDetailsCards[1] = MainMenu[1].Find("Multiplayer").Find("Multiplayer").gameObject;
            }
            return _MultiplayerDetailsCards;
        }
    }

    public static GameObject[] MultiplayerMainCards
    {
        get
        {
            if (_MultiplayerMainCards == null)
            {
                _MultiplayerMainCards = new GameObject[2];
                _MultiplayerMainCards[0] = MainMenu[0].Find("Cards").Find("Multiplayer").gameObject;
                _MultiplayerMainCards[1] = MainMenu[1].Find("Cards").Find("Multiplayer").gameObject;
            }
            return _MultiplayerMainCards;
        }
    }

    public static UIInput[] ShareInputs
    {
        get
        {
            if (_ShareInputs == null)
            {
                _ShareInputs = new UIInput[2];
                _ShareInputs[0] = Popups.Find(Portrait).Find("Share").Find("Frame").Find("Text Area").GetComponent<UIInput>();
                _ShareInputs[1] = Popups.Find(Landscape).Find("Share").Find("Frame").Find("Text Area").GetComponent<UIInput>();
            }
            return _ShareInputs;
        }
    }

    public static GameObject[] ShareFBToggles
    {
        get
        {
            if (_ShareFBToggles == null)
            {
                // Unlike the paired arrays, this one has 0, 1 or 2 entries. A layout without a
                // "Facebook" node is skipped, so index 0 is the landscape toggle when only
                // landscape has one. An empty result is cached too, since only null triggers a new
                // search.
                List<GameObject> l = new List<GameObject>();
                // Both "SubTitle" paths must exist, and any "Facebook" node that is present must
                // have a "Sprite" child, or the chained calls throw.
                var pt = Popups.Find(Portrait).Find("Share").Find("Frame").Find("SubTitle");
                var lt = Popups.Find(Landscape).Find("Share").Find("Frame").Find("SubTitle");
                Transform t;

                t = pt.Find("Facebook");
                if (t != null) l.Add(t.Find("Sprite").gameObject);

                t = lt.Find("Facebook");
                if (t != null) l.Add(t.Find("Sprite").gameObject);

                _ShareFBToggles = l.ToArray();
            }
            return _ShareFBToggles;
        }
    }

    public static GameObject[] ShareTwitterToggles
    {
        get
        {
            if (_ShareTwitterToggles == null)
            {
                // Follows ShareFBToggles with the "Twitter" node, so it has the same variable
                // length and the same indexing that is not tied to orientation.
                List<GameObject> l = new List<GameObject>();
                var pt = Popups.Find(Portrait).Find("Share").Find("Frame").Find("SubTitle");
                var lt = Popups.Find(Landscape).Find("Share").Find("Frame").Find("SubTitle");
                Transform t;

                t = pt.Find("Twitter");
                if (t != null) l.Add(t.Find("Sprite").gameObject);

                t = lt.Find("Twitter");
                if (t != null) l.Add(t.Find("Sprite").gameObject);

                _ShareTwitterToggles = l.ToArray();
            }
            return _ShareTwitterToggles;
        }
    }

    public static GameObject[] ShareGplusToggles
    {
        get
        {
            if (_ShareGplusToggles == null)
            {
                // Follows ShareFBToggles with the "Gplus" node, so it has the same variable length
                // and the same indexing that is not tied to orientation.
                List<GameObject> l = new List<GameObject>();
                var pt = Popups.Find(Portrait).Find("Share").Find("Frame").Find("SubTitle");
                var lt = Popups.Find(Landscape).Find("Share").Find("Frame").Find("SubTitle");
                Transform t;

                t = pt.Find("Gplus");
                if (t != null) l.Add(t.Find("Sprite").gameObject);

                t = lt.Find("Gplus");
                if (t != null) l.Add(t.Find("Sprite").gameObject);

                _ShareGplusToggles = l.ToArray();
            }
            return _ShareGplusToggles;
        }
    }

    public static GameObject[] Spinners
    {
        get
        {
            if (_Spinners == null)
            {
                _Spinners = new GameObject[2];
                _Spinners[0] = Popups.Find(Portrait).Find("Spinner").gameObject;
                _Spinners[1] = Popups.Find(Landscape).Find("Spinner").gameObject;
            }
            return _Spinners;
        }
    }

    public static UILabel[] SpinnersText
    {
        get
        {
            if (_SpinnersText == null)
            {
                _SpinnersText = new UILabel[2];
                // Resolved through the cached Spinners objects, so if those were recreated, Reset
                // must run before these labels point at the new ones.
                _SpinnersText[0] = Spinners[0].transform.Find("Text").GetComponent<UILabel>();
                _SpinnersText[1] = Spinners[1].transform.Find("Text").GetComponent<UILabel>();
            }
            return _SpinnersText;
        }
    }

    public static UIButton[] SpinnersCancel
    {
        get
        {
            if (_SpinnersCancel == null)
            {
                _SpinnersCancel = new UIButton[2];
                _SpinnersCancel[0] = Spinners[0].transform.Find("Cancel").GetComponent<UIButton>();
                _SpinnersCancel[1] = Spinners[1].transform.Find("Cancel").GetComponent<UIButton>();
            }
            return _SpinnersCancel;
        }
    }

    public static bool ShowingSpinner
    {
        get
        {
            // Returns true as soon as either layout's spinner has activeSelf set. activeSelf
            // ignores the parents' state, so a spinner inside an inactive layout branch still
            // counts. Reading this property builds the Spinners cache.
            foreach (var g in Spinners)
            {
                if (g.activeSelf) return true;
            }
            return false;
        }
    }

    public static ConfirmationPopup[] Confirmations
    {
        get
        {
            if (_Confirmations == null)
            {
                _Confirmations = new ConfirmationPopup[2];
                _Confirmations[0] = Popups.Find(Portrait).Find("Confirmation").GetComponent<ConfirmationPopup>();
                _Confirmations[1] = Popups.Find(Landscape).Find("Confirmation").GetComponent<ConfirmationPopup>();
            }
            return _Confirmations;
        }
    }

    public static bool ShowingConfirmation
    {
        get
        {
            // Checks each popup's GameObject activeSelf rather than the component's enabled flag;
            // it is true if either layout's confirmation is active.
            foreach(var c in Confirmations)
            {
                if (c.gameObject.activeSelf) return true;
            }
            return false;
        }
    }

    public static Transform[] InvitePopups
    {
        get
        {
            if (_InvitePopups == null)
            {
                _InvitePopups = new Transform[2];
                _InvitePopups[0] = Popups.Find(Portrait).Find("Invite");
                _InvitePopups[1] = Popups.Find(Landscape).Find("Invite");
            }
            return _InvitePopups;
        }
    }

    public static List<UIScrollView> MainMenuScrolls
    {
        get
        {
            if (_MainMenuScrolls == null)
            {
                // The list is created first and then filled. It stays cached even when no scroll
                // view was found, so scroll views added later are only seen after Reset.
                _MainMenuScrolls = new List<UIScrollView>();
                GetMainMenuScrolls();
            }
            return _MainMenuScrolls;
        }
    }

    private static void GetMainMenuScrolls()
    {
        // Takes the panel list from the UIManager instance held by BetterMonoBehaviour, and skips
        // null entries.
        foreach (var go in BetterMonoBehaviour<UIManager>.Instance.MainMenuPanels)
        {
            if (go == null) continue;

            GetMainMenuScrolls(go.transform);
        }
    }

    /// <summary>
    /// Depth-first walk that checks a node before its children. Results are not de-duplicated: if
    /// listed panel B is a child of listed panel A and B holds a scroll view, that view is added
    /// twice.
    /// </summary>
    private static void GetMainMenuScrolls(Transform t)
    {
        var s = t.GetComponent<UIScrollView>();
        if (s != null) _MainMenuScrolls.Add(s);

        // Enumerating a Transform yields its direct children, inactive ones included, so hidden
        // scroll views are collected as well.
        foreach (Transform c in t)
        {
            GetMainMenuScrolls(c);
        }
    }

    public static List<UIScrollView> GameScrolls
    {
        get
        {
            if (_GameScrolls == null)
            {
                // Mirrors MainMenuScrolls, but uses UIManager's GameplayPanels and its own list;
                // the two lists are filled independently.
                _GameScrolls = new List<UIScrollView>();
                GetGameScrolls();
            }
            return _GameScrolls;
        }
    }

    private static void GetGameScrolls()
    {
        foreach (var go in BetterMonoBehaviour<UIManager>.Instance.GameplayPanels)
        {
            if (go == null) continue;

            GetGameScrolls(go.transform);
        }
    }

    /// <summary>
    /// Same depth-first walk as the main menu version, adding to _GameScrolls instead.
    /// </summary>
    private static void GetGameScrolls(Transform t)
    {
        var s = t.GetComponent<UIScrollView>();
        if (s != null) _GameScrolls.Add(s);

        foreach (Transform c in t)
        {
            GetGameScrolls(c);
        }
    }

    public static GameObject[] Errors
    {
        get
        {
            if (_Errors == null)
            {
                _Errors = new GameObject[2];
                _Errors[0] = Popups.Find(Portrait).Find("Error").gameObject;
                _Errors[1] = Popups.Find(Landscape).Find("Error").gameObject;
            }
            return _Errors;
        }
    }

    public static bool ShowingError
    {
        get
        {
            // Returns true if either layout's "Error" object has activeSelf set; reading it builds
            // the Errors cache.
            foreach (var g in Errors)
            {
                if (g.activeSelf) return true;
            }
            return false;
        }
    }

    public static GameObject[] BackButtons
    {
        get
        {
            if (_BackButtons == null)
            {
                _BackButtons = new GameObject[2];
                // Stored as GameObjects taken from each menu's "Back Container".
                _BackButtons[0] = MainMenu[0].Find("Back Container").Find("Back").gameObject;
                _BackButtons[1] = MainMenu[1].Find("Back Container").Find("Back").gameObject;
            }
            return _BackButtons;
        }
    }

    public static UILabel[] Toasts
    {
        get
        {
            if (_Toasts == null)
            {
                _Toasts = new UILabel[2];
                // The label sits on the "Toast" node itself, one per layout.
                _Toasts[0] = Popups.Find(Portrait).Find("Toast").GetComponent<UILabel>();
                _Toasts[1] = Popups.Find(Landscape).Find("Toast").GetComponent<UILabel>();
            }
            return _Toasts;
        }
    }

    public static UILabel[] Timers
    {
        get
        {
            if (_Timers == null)
            {
                _Timers = new UILabel[2];
                // One timer label directly under each layout's Game branch.
                _Timers[0] = GameUI[0].Find("Timer").GetComponent<UILabel>();
                _Timers[1] = GameUI[1].Find("Timer").GetComponent<UILabel>();
            }
            return _Timers;
        }
    }

    public static Transform[] TournamentPopups
    {
        get
        {
            if (_TournamentPopups == null)
            {
                _TournamentPopups = new Transform[2];
                _TournamentPopups[0] = Popups.Find(Portrait).Find("Tournament");
                _TournamentPopups[1] = Popups.Find(Landscape).Find("Tournament");
            }
            return _TournamentPopups;
        }
    }

    public static UISlider[] MatchLengthSliders
    {
        get
        {
            if (_MatchLengthSliders == null)
            {
                // The order is orientation-major: 0 portrait single-player, 1 portrait
                // multiplayer, 2 landscape single-player, 3 landscape multiplayer.
                _MatchLengthSliders = new UISlider[4];
                _MatchLengthSliders[0] = MainMenu[0].Find("Cards").Find("SinglePlayer").Find("Card").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Slider").GetComponent<UISlider>();
                _MatchLengthSliders[1] = MainMenu[0].Find("Cards").Find("Multiplayer").Find("Card").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Slider").GetComponent<UISlider>();
                _MatchLengthSliders[2] = MainMenu[1].Find("Cards").Find("SinglePlayer").Find("Card").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Slider").GetComponent<UISlider>();
                _MatchLengthSliders[3] = MainMenu[1].Find("Cards").Find("Multiplayer").Find("Card").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Slider").GetComponent<UISlider>();
            }
            return _MatchLengthSliders;
        }
    }

    public static GameObject[] MatchLengthSelected
    {
        get
        {
            if (_MatchLengthSelected == null)
            {
                // Unlike the sliders, the order is mode-major: indices 0 to 3 are single-player
                // and 4 to 7 multiplayer. Within each mode portrait comes before landscape, and
                // the "0" and "1" markers sit in adjacent slots. For example, the slider at index
                // 1 (portrait multiplayer) pairs with entries 4 and 5 here.
                _MatchLengthSelected = new GameObject[8];
                var t = MainMenu[0].Find("Cards").Find("SinglePlayer").Find("Card").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Selected");
                _MatchLengthSelected[0] = t.Find("0").gameObject;
                _MatchLengthSelected[1] = t.Find("1").gameObject;
                t = MainMenu[1].Find("Cards").Find("SinglePlayer").Find("Card").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Selected");
                _MatchLengthSelected[2] = t.Find("0").gameObject;
                _MatchLengthSelected[3] = t.Find("1").gameObject;

                t = MainMenu[0].Find("Cards").Find("Multiplayer").Find("Card").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Selected");
                _MatchLengthSelected[4] = t.Find("0").gameObject;
                _MatchLengthSelected[5] = t.Find("1").gameObject;
                t = MainMenu[1].Find("Cards").Find("Multiplayer").Find("Card").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Selected");
                _MatchLengthSelected[6] = t.Find("0").gameObject;
                _MatchLengthSelected[7] = t.Find("1").gameObject;
            }
            return _MatchLengthSelected;
        }
    }

    public static GameObject[] MatchLengthUnselected
    {
        get
        {
            if (_MatchLengthUnselected == null)
            {
                // Uses the same eight-slot order as MatchLengthSelected, so index i of each array
                // is the same marker position in its selected and unselected forms.
                _MatchLengthUnselected = new GameObject[8];
                var t = MainMenu[0].Find("Cards").Find("SinglePlayer").Find("Card").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Unselected");
                _MatchLengthUnselected[0] = t.Find("0").gameObject;
                _MatchLengthUnselected[1] = t.Find("1").gameObject;
                t = MainMenu[1].Find("Cards").Find("SinglePlayer").Find("Card").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Unselected");
                _MatchLengthUnselected[2] = t.Find("0").gameObject;
                _MatchLengthUnselected[3] = t.Find("1").gameObject;

                t = MainMenu[0].Find("Cards").Find("Multiplayer").Find("Card").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Unselected");
                _MatchLengthUnselected[4] = t.Find("0").gameObject;
                _MatchLengthUnselected[5] = t.Find("1").gameObject;
                t = MainMenu[1].Find("Cards").Find("Multiplayer").Find("Card").Find("Content").Find("Main").Find("Fast Match").Find("Length Selector").Find("Unselected");
                _MatchLengthUnselected[6] = t.Find("0").gameObject;
                _MatchLengthUnselected[7] = t.Find("1").gameObject;
            }
            return _MatchLengthUnselected;
        }
    }

    #endregion
}
