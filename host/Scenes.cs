/*
 * Builds, in memory, the object trees that the app's start finds in its scenes, with the
 * references and handlers the scenes' inspectors give them. BuildStart names the layers and
 * registers the card prefab. It then builds "UI Root" from the concatenated path specs and a
 * "Managers" root, and runs the inspector methods while everything is still under "UI Root",
 * because they Find objects by full path. After that it registers the page builders, moves Table
 * and Moving under "Ts", UI and Popups under "UIs" and Managers under "Ms", then adds AppLoader
 * and activates the root. Build turns each "path:Component,Component" line into objects. Type
 * resolves component names by assembly lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Scopa.Host
{
    /// <summary>
    /// Unity's part: the objects that the Table, UI and Managers scenes hold for a match (scenes are not written),
    /// with the references the scenes and AppLoader.FillParameters1 give them; art is blank.
    /// </summary>
    public static partial class Scenes
    {
        // "path:Component,Component" under "UI Root"; {o} stands for Portrait and Landscape (on their layers).
        static readonly string[] Root =
        {
            ":UIRoot",
            "Camera:Camera,UICamera",
            "Portrait Container:UIWidget",
            "Landscape Container:UIWidget",
            "Table:UIPanel",
            "Table/{o}:UIPanel",
            "Table/{o}/Background:UISprite,TableChecker",
            "Table/{o}/P1:UISprite", "Table/{o}/P1/Rotation", "Table/{o}/P1/Sprite:UISprite",
            "Table/{o}/P2:UISprite", "Table/{o}/P2/Rotation", "Table/{o}/P2/Sprite:UISprite",
            "Table/{o}/P3:UISprite", "Table/{o}/P3/Rotation", "Table/{o}/P3/Sprite:UISprite",
            "Table/{o}/P4:UISprite", "Table/{o}/P4/Rotation", "Table/{o}/P4/Sprite:UISprite",
            "Table/{o}/Center:UIWidget",
            "Table/{o}/Deck Counter:DeckCounter", "Table/{o}/Deck Counter/Frame", "Table/{o}/Deck Counter/Frame/Counter:UILabel",
            "Moving:UIPanel",
            "Moving/{o}:UIPanel",
            "Moving/{o}/Overlay:UISprite,UIDragScrollView",
            "UI:OptimizedPlayTween,ButtonsRelay",
            "UI/{o}:UIPanel",
            "UI/{o}/Main Menu",
            "UI/{o}/Game",
            "UI/{o}/Game/Timer:UILabel",
            "UI/{o}/Game/Chat Button Container:UIWidget",
            "UI/{o}/Game/Players Button Container:UIWidget",
            "UI/{o}/Game/Match End",
            "UI/{o}/Game/Points:ShowPoints", "UI/{o}/Game/Points/P1/Label:UILabel", "UI/{o}/Game/Points/P2/Label:UILabel", "UI/{o}/Game/Points/P3/Label:UILabel",
            "Popups:OptimizedPlayTween",
            "Popups/{o}:UIPanel",
            "Popups/{o}/Spinner", "Popups/{o}/Spinner/Text:UILabel", "Popups/{o}/Spinner/Cancel:UIButton",
            "Popups/{o}/Toast:UILabel",
            "Popups/{o}/Toast/Background:UISprite",
            "Popups/{o}/Invite/Title:UILabel", "Popups/{o}/Invite/Details:UILabel", "Popups/{o}/Invite/Yes", "Popups/{o}/Invite/Texture:UITexture",
            "Popups/{o}/Share/Frame/SubTitle",
            "Popups/{o}/Spinner/Background:UISprite",
            "UI/{o}/Main Menu/Header/Logo:UISprite",
            "Popups/{o}/Achievement/Title", "Popups/{o}/Achievement/Element/Title:UILabel", "Popups/{o}/Achievement/Element/Description:UILabel", "Popups/{o}/Achievement/Element/Back:UISprite",
            "Popups/{o}/Achievement/Element/Progress:UISprite", "Popups/{o}/Achievement/Element/Progress/Percent:UILabel", "Popups/{o}/Achievement/Element/Icon:UISprite", "Popups/{o}/Achievement/Element/Icon/Number:UILabel",
        };

        /// <summary>
        /// The match-length selectors of the main menu's single and multiplayer cards (UIElements.MatchLengthSliders)
        /// </summary>
        static IEnumerable<string> LengthSelectors()
        {
            // Each card adds six lines, and "{o}" doubles them, so there are four match-length
            // sliders in all.
            foreach (string card in new[] { "SinglePlayer", "Multiplayer" })
            {
                yield return "UI/{o}/Main Menu/Cards/" + card + "/Card:UIPanel";
                string s = "UI/{o}/Main Menu/Cards/" + card + "/Card/Content/Main/Fast Match/Length Selector/";
                // The slider's parent is "Length Selector"; Inspector picks out match-length
                // sliders by that parent name when it attaches SelectMatchLength.
                yield return s + "Slider:UISlider,UIWidget";
                foreach (string n in new[] { "Selected/0", "Selected/1", "Unselected/0", "Unselected/1" })
                    yield return s + n;
            }
        }

        /// <summary>
        /// UI/{o}/Game/Match End: the totals of the hand, and the New Match button (to ButtonsRelay.RepeatMatch)
        /// </summary>
        static IEnumerable<string> EndScreen()
        {
            // E has no trailing slash: the first line puts MatchEndUI on "Match End" itself, and
            // the rest add "/".
            const string E = "UI/{o}/Game/Match End";
            yield return E + ":MatchEndUI";
            // The four result sprites carry a TweenPosition each; Build disables every tweener
            // once the tree is complete.
            foreach (string n in new[] { "Overlay", "Cards/Title:UILabel", "Share/Label:UILabel", "Share/Button Container/Button/Label:UILabel", "Share/Button Container:UIWidget", "Won/Sprite:UISprite,TweenPosition", "Lost/Sprite:UISprite,TweenPosition", "Drawn/Sprite:UISprite,TweenPosition", "Partial/Sprite:UISprite,TweenPosition", "Teams/P1:UISprite", "Teams/P2:UISprite", "Teams/P3:UISprite", "Teams/P4:UISprite",
                "New Match Container/New Match:UIButton,BoxCollider", "New Match Container/New Match/Label:UILabel", "Points/Cup/SeparatorU", "Points/Cup/SeparatorD", "Points/Cup/PointsBG:UISprite" })
                yield return E + "/" + n;
            // Player and Opponent each get a label, a cup sprite, eleven score labels and a Win
            // sprite under five of those labels.
            foreach (string side in new[] { "Player", "Opponent" })
            {
                yield return E + "/Points/Cup/" + side + ":UILabel";
                yield return E + "/Points/Cup/" + side + "/Cup:UISprite";
                foreach (string n in new[] { "Points", "SubPoints", "PrecPoints", "Cock", "Carte", "Primiera", "SetteBello", "Denari", "Scope", "Napola", "ReBello" })
                    yield return E + "/Points/Cup/" + side + "/" + n + ":UILabel";
                // Only these five rows have a Win sprite.
                foreach (string n in new[] { "Carte", "Primiera", "Denari", "Scope", "Napola" })
                    yield return E + "/Points/Cup/" + side + "/" + n + "/Win:UISprite";
            }
            // Ten title rows, each with a button.
            foreach (string n in new[] { "Total", "Partial", "Precedent", "Carte", "Primiera", "SetteBello", "Denari", "Scope", "Napola", "ReBello" })
                yield return E + "/Points/Cup/Titles/" + n + "/Button:UIButton";
        }

        /// <summary>
        /// The Bluetooth card of the main menu: its main page and the host's lobby (the devices, Play to ButtonsRelay.StartBTGame)
        /// </summary>
        static IEnumerable<string> Lobby()
        {
            const string L = "UI/{o}/Main Menu/Cards/Bluetooth";
            yield return L + ":LocalMultiplayerUI";
            yield return L + "/Main";
            yield return L + "/Host/Play:UIButton,BoxCollider";
            // The devices are numbered 1 to 4, matching Enumerable.Range(1, 4) in Inspector.
            for (int i = 1; i <= 4; i++)
                yield return L + "/Host/Devices/" + i + "/Label:UILabel";
        }

        /// <summary>
        /// One root-level object per manager. The table manager appears twice, and Inspector tells
        /// the two apart by the name "Table Manager " + the orientation.
        /// </summary>
        static readonly string[] Managers =
        {
            "Ads Manager:AdsManager",
            "Multiplayer Manager:MultiplayerManager",
            "UI Manager:UIManager",
            "Match Manager:MatchManager",
            "Table Manager Portrait:TableManager",
            "Table Manager Landscape:TableManager",
            "Orientation Manager:OrientationManager",
            "Sound Manager:SoundManager",
            "Sync Manager:SyncManager",
            "Tournaments Manager:TournamentsManager",
            "Local Multiplayer Manager:LocalMultiplayerManager",
            "Statistics Manager:StatisticsManager",
            "Achievements Manager:AchievementsManager",
            "IAP Manager:IAPManager",
        };

        /// <summary>
        /// Common is the layer of every object outside an orientation; objects named Portrait or
        /// Landscape, and everything under them, get 9 or 10. Project gives these layers their
        /// names.
        /// </summary>
        public const int Common = 8, PortraitLayer = 9, LandscapeLayer = 10;

        /// <summary>
        /// The values the scenes' inspector gives the managers and buttons (AppLoader sets the rest)
        /// </summary>
        static void Inspector(Transform root, Transform ms)
        {
            UIManager ui = ms.Find("UI Manager").GetComponent<UIManager>();
            // All three curves are the same straight line from (0, 0) to (1, 1).
            ui.Linear = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            ui.Smoothed = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            ui.Scaling = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            // An empty UIAtlas on a new, unparented object, also used as the game atlas.
            ui.AtlasNapoletane = new GameObject("Napoletane").AddComponent<UIAtlas>();
            ui.GameAtlas = ui.AtlasNapoletane;
            foreach (string o in new[] { UIElements.Portrait, UIElements.Landscape })
            {
                // Managers spells out "Portrait" and "Landscape", so this Find works only when
                // UIElements.Portrait and UIElements.Landscape hold those strings.
                ms.Find("Table Manager " + o).GetComponent<TableManager>().Orientation = o;
                Transform newMatch = root.Find("UI/" + o + "/Game/Match End/New Match Container/New Match");
                // RepeatMatch runs on the ButtonsRelay of the "UI" object.
                newMatch.GetComponent<UIButton>().onClick.Add(new EventDelegate(root.Find("UI").GetComponent<ButtonsRelay>(), "RepeatMatch"));
                ShowPoints points = root.Find("UI/" + o + "/Game/Points").GetComponent<ShowPoints>();
                (points.P1, points.P2, points.P3) = (points.transform.Find("P1").gameObject, points.transform.Find("P2").gameObject, points.transform.Find("P3").gameObject);

                // The Bluetooth card starts on its main part; the host lobby is hidden.
                LocalMultiplayerUI lobby = root.Find("UI/" + o + "/Main Menu/Cards/Bluetooth").GetComponent<LocalMultiplayerUI>();
                lobby.main = lobby.transform.Find("Main").gameObject;
                lobby.host = lobby.transform.Find("Host").gameObject;
                lobby.host.SetActive(false);
                // The array index is one less than the device number: connectedItems[0] is device
                // "1".
                lobby.connectedItems = Enumerable.Range(1, 4).Select(i => lobby.transform.Find("Host/Devices/" + i).gameObject).ToArray();
                lobby.playButton = lobby.transform.Find("Host/Play").GetComponent<UIButton>();
                lobby.playButton.onClick.Add(new EventDelegate(root.Find("UI").GetComponent<ButtonsRelay>(), "StartBTGame"));
            }
            SoundManager sound = ms.Find("Sound Manager").GetComponent<SoundManager>();
            sound.TakeCard = Clip("TakeCard");
            sound.PlayCard = Clip("PlayCard");
            sound.GiveCard = Clip("GiveCard");
            sound.Achievement = Clip("Achievement");
            sound.Background = Clip("Background");
            // The null check skips the strings asset when there is no Localization Manager; Shell
            // adds one to the tree built here.
            LocalizationManager strings = ms.Find("Localization Manager")?.GetComponent<LocalizationManager>();
            if (strings != null) strings.xml = Resources.Load<TextAsset>("strings");
            // All table pickers under "UI Root", which are the two in-game ones from InGameTables.
            // Each one lists the centers of the others, so with pickers [P, L], P gets [L].
            TableSelection[] pickers = root.gameObject.GetComponentsInChildren<TableSelection>(true);
            foreach (TableSelection t in pickers)
            {
                t.centerOnChild = t.GetComponent<UICenterOnChild>();
                t.centersOnChild = pickers.Where(x => x != t).Select(x => x.GetComponent<UICenterOnChild>()).ToList();
            }
            // The parent-name test keeps only the match-length sliders, leaving out others such as
            // the multiplayer card's Slider.
            foreach (UISlider length in root.gameObject.GetComponentsInChildren<UISlider>(true).Where(s => s.transform.parent.name == "Length Selector"))
            {
                length.onChange.Add(new EventDelegate(root.Find("UI").GetComponent<ButtonsRelay>(), "SelectMatchLength"));
            }
        }

        /// <summary>
        /// Loads "Sounds/" + name, for example Clip("TakeCard") loads "Sounds/TakeCard".
        /// </summary>
        static AudioClip Clip(string name)
        {
            return Resources.Load<AudioClip>("Sounds/" + name);
        }

        // The main menu as UIManager.DeviceDependantUI and AppLoader.FillParameters1 find it; the splash
        static readonly string[] Menu =
        {
            ":UIPanel",
            "Splash:UITexture",
            "UI/{o}/Main Menu/BackgroundTL:UISprite", "UI/{o}/Main Menu/BackgroundTR:UISprite", "UI/{o}/Main Menu/BackgroundBL:UISprite", "UI/{o}/Main Menu/BackgroundBR:UISprite",
            "UI/{o}/Main Menu/Footer/Main:UIGrid,GridToWidth", "UI/{o}/Main Menu/Footer/Main/Exit",
            "UI/{o}/Main Menu/Multiplayer/Multiplayer",
            "UI/Portrait/Main Menu/Messages Container/Messages:TweenRotation", "UI/Portrait/Main Menu/Messages Container/TutorialBG:UISprite", "UI/Portrait/Main Menu/Messages Container/TutorialText:UILabel",
            "UI/Landscape/Main Menu/Header/Logo/Messages:TweenRotation", "UI/Landscape/Main Menu/Header/Logo/TutorialBG:UISprite", "UI/Landscape/Main Menu/Header/Logo/TutorialText:UILabel",
            "Popups/{o}/Messages/Title:UILabel", "Popups/{o}/Messages/Message:UILabel", "Popups/{o}/Messages/ButtonL/Label:UILabel", "Popups/{o}/Messages/ButtonR/Label:UILabel",
            "Popups/{o}/Disclaimer", "Popups/{o}/Vote",
            "UI/{o}/Main Menu/Cards/SinglePlayer:CardButton,MenuAnimationHelper,BoxCollider2D", "UI/{o}/Main Menu/Cards/Multiplayer:CardButton,MenuAnimationHelper,BoxCollider2D",
            "UI/{o}/Main Menu/Cards/Bluetooth:CardButton,MenuAnimationHelper,BoxCollider2D", "UI/{o}/Main Menu/Cards/Settings:CardButton,MenuAnimationHelper,BoxCollider2D",
            "UI/{o}/Main Menu/Placeholder/Info",
            "UI/{o}/Main Menu/Back Container/Back:UISprite,UIButton,BoxCollider",
            "UI/{o}/Main Menu/Footer/Main/Info:UIButton,BoxCollider", "UI/{o}/Main Menu/Footer/Main/Storie:UIButton,BoxCollider", "UI/{o}/Main Menu/Footer/Main/Storie Natale:UIButton,BoxCollider",
            "UI/{o}/Main Menu/Footer:SwapNataleObjects", "UI/{o}/Main Menu/Footer/Main/d:UIButton,BoxCollider",
            "UI/{o}/Main Menu/Footer/Main/d/Ls/Single:UIButton,BoxCollider", "UI/{o}/Main Menu/Footer/Main/d/Ls/Multi:UIButton,BoxCollider",
            "UI/{o}/Main Menu/Footer/Main/d/Ls/Fortunato:UIButton,BoxCollider", "UI/{o}/Main Menu/Footer/Main/d/Ls/Abbandoni:UIButton,BoxCollider",
            "UI/{o}/Game/InGame Settings:UIPanel", "Popups/{o}/Info/Title:UILabel", "Popups/{o}/Info/Text:UILabel", "Popups/{o}/Info/OK:UIButton,BoxCollider", "Popups/{o}/Info/Again:UIButton,BoxCollider",
            "Popups/{o}/Nick/nick/Sprite:UIInput", "Popups/{o}/Nick/Ok:UISprite,UIButton,BoxCollider",
            "Popups/{o}/Nick/social/Facebook:UIButton,BoxCollider", "Popups/{o}/Nick/social/Twitter:UIButton,BoxCollider", "Popups/{o}/Nick/social/Gplus:UIButton,BoxCollider",
            "Popups/{o}/Confirmation:ConfirmationPopup", "Popups/{o}/Confirmation/Question:UILabel", "Popups/{o}/Confirmation/Yes:UIButton,BoxCollider", "Popups/{o}/Confirmation/No:UIButton,BoxCollider",
        };

        /// <summary>
        /// The menu as the UI scene's inspector wires it: the cards and their page transitions (a tween per group that the
        /// UIManagers play, art blank: a transition keeps the look and takes its time), Back, the footer's buttons, the
        /// leaderboards list, the in-game settings page, the tournament info, nickname and confirmation popups
        /// </summary>
        static void MenuInspector(Transform root)
        {
            ButtonsRelay relay = root.Find("UI").GetComponent<ButtonsRelay>();
            // includeChildren is set on the tween players of both "UI" and "Popups".
            root.Find("UI").GetComponent<OptimizedPlayTween>().includeChildren = true;
            root.Find("Popups").GetComponent<OptimizedPlayTween>().includeChildren = true;
            foreach (string o in new[] { UIElements.Portrait, UIElements.Landscape })
            {
                Transform menu = root.Find("UI/" + o + "/Main Menu"), cards = menu.Find("Cards");
                // The whole card row fades in group 10.
                Tween<TweenAlpha>(cards, 10);
                // Each card gets its group and group + 100: SinglePlayer 100 and 200, up to
                // Settings 103 and 203, the same pair the Settings page uses.
                foreach (var (card, group) in new[] { ("SinglePlayer", 100), ("Multiplayer", 101), ("Bluetooth", 102), ("Settings", 103) })
                {
                    MenuAnimationHelper helper = cards.Find(card).GetComponent<MenuAnimationHelper>();
                    // All three tween lists share one empty array, so the card helpers play no
                    // tweens of their own.
                    helper.PressedTween = helper.EntranceTween = helper.SelectedTween = new UITweener[0];
                    Tween<TweenAlpha>(helper.transform, group);
                    Tween<TweenAlpha>(helper.transform, group + 100);
                }
                // The Multiplayer card and its details also take part in groups 111/212 and
                // 112/211.
                Tween<TweenAlpha>(cards.Find("Multiplayer"), 111);
                Tween<TweenAlpha>(cards.Find("Multiplayer"), 212);
                Tween<TweenAlpha>(menu.Find("Multiplayer/Multiplayer"), 112);
                Tween<TweenAlpha>(menu.Find("Multiplayer/Multiplayer"), 211);
                Transform back = menu.Find("Back Container/Back");
                // Back starts at zero scale. For each page group below it scales from 0 to 1, and
                // for that group + 100 from 1 to 0, while the header fades with it. The groups
                // match the pages' own: Settings 103, Statistics 106, Achievements 107,
                // Leaderboard 108, Info 109 and Storie 712.
                back.localScale = Vector3.zero;
                foreach (int page in new[] { 103, 106, 107, 108, 109, 712 })
                {
                    Tween<TweenAlpha>(menu.Find("Header"), page);
                    Tween<TweenAlpha>(menu.Find("Header"), page + 100);
                    TweenScale show = Tween<TweenScale>(back, page), hide = Tween<TweenScale>(back, page + 100);
                    (show.from, show.to, hide.from, hide.to) = (Vector3.zero, Vector3.one, Vector3.one, Vector3.zero);
                }
                Click(back, relay, "DeselectedElement");
                Transform footer = menu.Find("Footer/Main");
                Click(footer.Find("Info"), relay, "Info");
                // Each list holds one footer button: "Storie Natale" in natale and "Storie" in
                // normale.
                SwapNataleObjects swap = menu.Find("Footer").GetComponent<SwapNataleObjects>();
                swap.natale = new[] { footer.Find("Storie Natale").gameObject };
                swap.normale = new[] { footer.Find("Storie").gameObject };
                // Both story buttons get two handlers, StorieEvent added before Storie.
                foreach (GameObject g in swap.natale.Concat(swap.normale))
                {
                    Click(g.transform, relay, "StorieEvent");
                    Click(g.transform, relay, "Storie");
                }
                Click(footer.Find("d"), relay, "LeaderboardsList");
                // The children Single, Multi, Fortunato and Abbandoni call "LeaderboardsSingle"
                // and so on; each also fades in group 309 and out in 409.
                foreach (Transform l in footer.Find("d/Ls"))
                {
                    Click(l, relay, "Leaderboards" + l.name);
                    Tween<TweenAlpha>(l, 309);
                    Tween<TweenAlpha>(l, 409);
                }
                // The in-game settings start hidden; groups 300 and 350 show and hide them.
                Fade(root.Find("UI/" + o + "/Game/InGame Settings"), 300, 350);
                Transform info = root.Find("Popups/" + o + "/Info");
                // The Info, Nick and Confirmation popups are only deactivated, with no fade.
                info.gameObject.SetActive(false);
                Click(info.Find("OK"), relay, "InfoOK");
                Click(info.Find("Again"), relay, "InfoAgain");
                Transform nick = root.Find("Popups/" + o + "/Nick");
                nick.gameObject.SetActive(false);
                nick.Find("nick/Sprite").GetComponent<UIInput>().onChange.Add(new EventDelegate(relay, "OnNickChanged"));
                Click(nick.Find("Ok"), relay, "SetNickname");
                foreach (var (network, method) in new[] { ("Facebook", "NickLogFB"), ("Twitter", "NickLogT"), ("Gplus", "NickLogG") })
                    Click(nick.Find("social/" + network), relay, method);
                ConfirmationPopup confirm = root.Find("Popups/" + o + "/Confirmation").GetComponent<ConfirmationPopup>();
                confirm.gameObject.SetActive(false);
                // The confirmation buttons call the popup's own methods, not ButtonsRelay.
                Click(confirm.transform.Find("Yes"), confirm, "YesClick");
                Click(confirm.transform.Find("No"), confirm, "NoClick");
            }
        }

        /// <summary>
        /// A tween of the given group, stopped, as the scene holds it
        /// </summary>
        static T Tween<T>(Transform t, int group, float duration = 0.3f) where T : UITweener
        {
            // Added disabled so that it does not play on activation; it waits until its group is
            // played. The default length is 0.3 seconds.
            T tween = t.gameObject.AddComponent<T>();
            (tween.tweenGroup, tween.duration, tween.enabled) = (group, duration, false);
            return tween;
        }

        /// <summary>
        /// A page or popup that the given tween groups show (alpha 0 to 1) and hide (1 to 0); hidden at the start
        /// </summary>
        static void Fade(Transform panel, int show, int hide)
        {
            // Both tweens sit on the same object, told apart by group.
            TweenAlpha fadeIn = Tween<TweenAlpha>(panel, show), fadeOut = Tween<TweenAlpha>(panel, hide);
            (fadeIn.from, fadeIn.to, fadeOut.from, fadeOut.to) = (0f, 1f, 1f, 0f);
            // The object needs a UIRect component, such as the UIPanel or UIWidget each faded
            // object gets in its spec.
            panel.GetComponent<UIRect>().alpha = 0f;
            panel.gameObject.SetActive(false);
        }

        /// <summary>
        /// A button's onClick to a method of the given target
        /// </summary>
        static void Click(Transform button, MonoBehaviour target, string method)
        {
            // The object needs a UIButton. EventDelegate names the method as a string, so the name
            // must match a method of target.
            button.GetComponent<UIButton>().onClick.Add(new EventDelegate(target, method));
        }

        // The in-game table pickers (UI/{o}/Game/InGame Settings), their tables 0..4
        static IEnumerable<string> InGameTables()
        {
            // Orientations are spelled out because the picker's name takes their first letter:
            // "Table Game P" and "Table Game L".
            foreach (string o in new[] { UIElements.Portrait, UIElements.Landscape })
            {
                string t = "UI/" + o + "/Game/InGame Settings/Card/Table";
                yield return t + ":UIPanel,UIScrollView";
                yield return t + "/Table Game " + o[0] + ":UICenterOnChild,TableSelection";
                for (int i = 0; i < 5; i++) yield return t + "/Table Game " + o[0] + "/" + i + ":UIWidget";
            }
        }

        // The Managers scene's objects that only the start uses
        static readonly string[] Shell = { "GAv3:GoogleAnalyticsV3,Daltebex.Analytics", "Localization Manager:LocalizationManager", "Push Manager:Daltebex.Dynamo.PushManager", "Social Manager:SocialManager" };

        /// <summary>
        /// The start as Unity leaves it: "UI Root" with AppLoader and the splash, and the roots of the UI, Table and Managers
        /// scenes ("UIs", "Ts", "Ms", their objects inactive) that AppLoader joins to it; wakes AppLoader; returns "UI Root"
        /// </summary>
        public static Transform BuildStart()
        {
            // Runs first: OnlineInspector looks layers up by name, so the names must be set before
            // it.
            Project();

            // Later lines can name paths that earlier ones made, for example Invite/Yes. Build
            // reuses those objects and adds the new components to them.
            GameObject root = Build("UI Root", Root.Concat(LengthSelectors()).Concat(EndScreen()).Concat(Lobby()).Concat(Menu).Concat(InGameTables()).Concat(Progress()).Concat(Online()).Concat(SocialPopups()).ToArray());
            GameObject ms = Build("Managers", Managers.Concat(Shell).ToArray());
            root.transform.Find("Camera").tag = "MainCamera";
            // Inspector, MenuInspector, ProgressInspector, OnlineInspector and SocialInspector
            // must all run before the reparenting below, because they look up "UI", "Popups" and
            // the managers from these two roots.
            Inspector(root.transform, ms.transform);
            MenuInspector(root.transform);
            ProgressInspector(root.transform);
            OnlineInspector(root.transform);
            SocialInspector(root.transform);
            Pages();
            // Each child of Popups is an orientation; both start with Disclaimer and Vote hidden.
            foreach (Transform p in root.transform.Find("Popups"))
            {
                p.Find("Disclaimer").gameObject.SetActive(false);
                p.Find("Vote").gameObject.SetActive(false);
            }
            // Table and Moving go under a new "Ts", and UI and Popups under "UIs", each
            // deactivated first. After this, "UI Root" no longer holds them.
            foreach (var (scene, objects) in new[] { ("Ts", new[] { "Table", "Moving" }), ("UIs", new[] { "UI", "Popups" }) })
            {
                Transform t = new GameObject(scene).transform;
                foreach (string o in objects)
                {
                    root.transform.Find(o).gameObject.SetActive(false);
                    root.transform.Find(o).parent = t;
                }
            }
            ms.transform.parent = new GameObject("Ms").transform;
            // Added while the root is still inactive, so AppLoader wakes only when the root is
            // activated below.
            AppLoader loader = root.AddComponent<AppLoader>();
            loader.splash = root.transform.Find("Splash").GetComponent<UITexture>();
            // One 720×1280 texture serves both splash fields.
            loader.splash16_9 = loader.splash4_3 = new Texture2D(720, 1280);
            root.SetActive(true);
            return root.transform;
        }

        /// <summary>
        /// The project's layers, and its card prefab among the assets
        /// </summary>
        static void Project()
        {
            LayerMask.SetLayerName(Common, "Common");
            LayerMask.SetLayerName(PortraitLayer, UIElements.Portrait);
            LayerMask.SetLayerName(LandscapeLayer, UIElements.Landscape);
            // Registers the card prefab.
            CardPrefab();
        }

        /// <summary>
        /// The deck's card (Resources/Cards/NapoletanePrefab): root with CardManager and its tweens, Front and Back sprites
        /// </summary>
        static void CardPrefab()
        {
            GameObject card = new GameObject("NapoletanePrefab");
            // Registered first and filled after; the registration keeps this same object, so the
            // components added below belong to the prefab.
            Resources.Register("Cards/NapoletanePrefab", card);
            card.AddComponent<BoxCollider>();
            // All three tweens start disabled.
            foreach (UITweener t in new UITweener[] { card.AddComponent<TweenPosition>(), card.AddComponent<TweenRotation>(), card.AddComponent<TweenScale>() })
            {
                t.enabled = false;
            }
            // The play tween drives the card's own tweens.
            card.AddComponent<UIPlayTween>().tweenTarget = card;
            card.AddComponent<CardManager>();
            foreach (string side in new[] { "Front", "Back" })
            {
                UISprite s = NGUITools.AddChild(card).AddComponent<UISprite>();
                s.name = side;
                // Front is 136×226 and Back is 174×280.
                s.SetDimensions(side == "Front" ? 136 : 174, side == "Front" ? 226 : 280);
            }
        }

        /// <summary>
        /// An inactive root with the given paths, components and layers
        /// </summary>
        public static GameObject Build(string name, string[] spec)
        {
            // The root stays inactive while components are added, so none of them wakes until the
            // caller activates it.
            GameObject root = new GameObject(name);
            root.SetActive(false);
            root.layer = Common;
            foreach (string line in spec)
            {
                // parts[0] is the path and parts[1], if present, lists the components. An empty
                // path, as in ":UIRoot", puts the components on the root itself.
                string[] parts = line.Split(':');
                // A line with "{o}" is built twice: "Table/{o}/P1:UISprite" gives
                // Table/Portrait/P1 and Table/Landscape/P1.
                foreach (string o in parts[0].Contains("{o}") ? new[] { UIElements.Portrait, UIElements.Landscape } : new[] { "" })
                {
                    Transform t = root.transform;
                    if (parts[0].Length > 0)
                    {
                        foreach (string n in parts[0].Replace("{o}", o).Split('/'))
                        {
                            // An existing child is reused, so lines that share a prefix share its
                            // objects.
                            Transform c = t.Find(n);
                            if (c == null)
                            {
                                c = new GameObject(n).transform;
                                c.parent = t;
                                // An object named after an orientation takes that orientation's
                                // layer; anything else inherits its parent's. For
                                // "Table/Portrait/P1": Table is 8, Portrait 9 and P1 9.
                                c.gameObject.layer = n == UIElements.Portrait ? PortraitLayer : n == UIElements.Landscape ? LandscapeLayer : t.gameObject.layer;
                            }
                            t = c;
                        }
                    }
                    // A path with no ":" only makes objects.
                    if (parts.Length > 1)
                    {
                        foreach (string comp in parts[1].Split(','))
                        {
                            // Naming a component the object already has adds another one; the
                            // leaderboard page gives one scroll view four LeaderboardPanels this
                            // way.
                            t.gameObject.AddComponent(Type(comp));
                        }
                    }
                }
            }
            // Turns off every tweener in the tree, including those added by spec lines such as
            // TweenPosition and TweenRotation.
            foreach (UITweener t in root.GetComponentsInChildren<UITweener>(true))
            {
                t.enabled = false;
            }
            return root;
        }

        static Type Type(string name)
        {
            // Looks in UIManager's assembly, then UIWidget's, then UIWidget's again with
            // "UnityEngine." in front. It gives null when none of them holds the name. Namespaced
            // names, as in Shell, are written in full.
            return typeof(UIManager).Assembly.GetType(name) ?? typeof(UIWidget).Assembly.GetType(name) ?? typeof(UIWidget).Assembly.GetType("UnityEngine." + name);
        }
    }
}
