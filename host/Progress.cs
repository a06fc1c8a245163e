using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Scopa.Host
{
    /// <summary>
    /// Unity's part for the player's progress: the Leaderboard, Achievements and Statistics pages that AppLoader loads by
    /// name, and in the UI scene the footer's Statistics and Achievements buttons, the tournament side of the single and
    /// multiplayer cards (TournamentUI with its leaderboard) and the tournament popup (art blank)
    /// </summary>
    public static partial class Scenes
    {
        static readonly string[] Modes = { "Single Player", "Multiplayer", "Bluetooth" };
        static readonly string[] Boards = { "Single Player", "Multiplayer", "Fortunato", "Abbandoni" };
        const int Rows = 8;

        /// <summary>
        /// The UI scene's objects for progress; under "UI Root" as in Root
        /// </summary>
        static IEnumerable<string> Progress()
        {
            yield return "UI/{o}/Main Menu/Footer/Main/Statistics:UIButton,BoxCollider";
            yield return "UI/{o}/Main Menu/Footer/Main/Achievements:UIButton,BoxCollider";
            foreach (string card in new[] { "SinglePlayer", "Multiplayer" })
            {
                string c = "UI/{o}/Main Menu/Cards/" + card + "/Card/";
                yield return c + "Label:UILabel";
                yield return c + "Content:TournamentUI";
                yield return c + "Content/Main/Tournament:UIButton,BoxCollider";
                foreach (string n in new[] { "Description:UILabel", "Details:UILabel", "Dates:UILabel", "Next:UILabel", "Ended", "Cockades/2", "Cockades/3", "Cockades/4", "Play:UIButton,BoxCollider", "Back:UIButton,BoxCollider" })
                    yield return c + "Content/Tournament/" + n;
                foreach (string n in Board(c + "Content/Tournament/"))
                    yield return n;
            }
            yield return "Popups/{o}/Tournament:UIWidget";
            foreach (string n in new[] { "Background/Description:UILabel", "Participate:UIButton,BoxCollider", "Back:UIButton,BoxCollider" })
                yield return "Popups/{o}/Tournament/" + n;
        }

        /// <summary>
        /// A leaderboard list under the given path: its scroll view with the rows' grid, the player's own row, spinner and pull bar
        /// </summary>
        static IEnumerable<string> Board(string at, string panels = "LeaderboardPanel")
        {
            yield return at + "Scroll View:UIPanel,UIScrollView," + panels;
            yield return at + "Spinner";
            yield return at + "Down:UISprite";
            foreach (string row in Enumerable.Range(0, Rows).Select(i => "Scroll View/Grid/" + i).Append("Me"))
            {
                foreach (string n in new[] { "Name:UILabel", "Score:UILabel", "Position:UILabel", "Pic:UITexture" })
                    yield return at + row + "/" + n;
            }
        }

        /// <summary>
        /// A list's LeaderboardPanel as the inspector sets it (its name, if given, as the scene names it)
        /// </summary>
        static LeaderboardPanel WireList(LeaderboardPanel p, string name = null)
        {
            Transform list = p.transform.parent;
            (p.ScrollView, p.Grid, p.me) = (p.GetComponent<UIScrollView>(), p.transform.Find("Grid"), list.Find("Me"));
            (p.Spinner, p.downSprite, p.gridHeight) = (list.Find("Spinner").gameObject, list.Find("Down").GetComponent<UISprite>(), 100);
            p.LeaderboardName = name ?? p.LeaderboardName;
            return p;
        }

        /// <summary>
        /// The UI scene's inspector for progress; hands the stand-in the builders of the Leaderboard, Achievements and Statistics scenes
        /// </summary>
        static void ProgressInspector(Transform root)
        {
            ButtonsRelay relay = root.Find("UI").GetComponent<ButtonsRelay>();
            foreach (string o in new[] { UIElements.Portrait, UIElements.Landscape })
            {
                Transform menu = root.Find("UI/" + o + "/Main Menu");
                Click(menu.Find("Footer/Main/Statistics"), relay, "Statistics");
                Click(menu.Find("Footer/Main/Achievements"), relay, "Achievements");
                foreach (var (card, type, group) in new[] { ("SinglePlayer", TournamentType.SinglePlayer, 7700), ("Multiplayer", TournamentType.Multiplayer, 7800) })
                {
                    Transform content = menu.Find("Cards/" + card + "/Card/Content"), t = content.Find("Tournament");
                    TournamentUI ui = content.GetComponent<TournamentUI>();
                    (ui.type, ui.Main, ui.Tournament, ui.active) = (type, content.Find("Main").gameObject, t.gameObject, t.Find("Ended").gameObject);
                    (ui.description, ui.details, ui.dates, ui.nextStart) = (t.Find("Description").GetComponent<UILabel>(), t.Find("Details").GetComponent<UILabel>(), t.Find("Dates").GetComponent<UILabel>(), t.Find("Next").GetComponent<UILabel>());
                    ui.Cockades = t.Find("Cockades").Cast<Transform>().Select(c => c.gameObject).ToArray();
                    ui.leaderboard = WireList(t.Find("Scroll View").GetComponent<LeaderboardPanel>());
                    if (o == UIElements.Landscape)
                        root.Find("UI/Portrait/Main Menu/Cards/" + card + "/Card/Content").GetComponent<TournamentUI>().leaderboard.AlsoFill.Add(ui.leaderboard);
                    t.gameObject.SetActive(false);
                    Click(content.Find("Main/Tournament"), relay, "TournamentButton");
                    Click(t.Find("Play"), relay, "PlayTournament");
                    Click(t.Find("Back"), relay, "BackSubPage");
                    Tween<TweenAlpha>(content, group);
                    Tween<TweenAlpha>(content, group + 1);
                }
                Transform popup = root.Find("Popups/" + o + "/Tournament");
                Fade(popup, 7750, 7751);
                Click(popup.Find("Participate"), relay, "Participate");
                Click(popup.Find("Back"), relay, "BackTournamentPopup");
            }
            foreach (string ratio in new[] { "_16_9", "_4_3" })
            {
                Application.Levels["Leaderboard" + ratio] = LeaderboardPage;
                Application.Levels["Achievements" + ratio] = AchievementsPage;
                Application.Levels["Statistics" + ratio] = StatisticsPage;
            }
        }

        // Leaderboard: the titles of the four lists, the VIP note, the All/Friends switcher, one LeaderboardPanel per list on
        // the scroll view (named as AppLoader renames them), and the social buttons
        static void LeaderboardPage()
        {
            List<string> spec = new List<string> { "{o}/VIP", "{o}/Leaderboard/Switcher:UISlider", "{o}/Leaderboard/Switcher/All:UILabel", "{o}/Leaderboard/Switcher/Friends:UILabel", "{o}/Sync:UISprite" };
            spec.AddRange(Boards.SelectMany(b => new[] { "{o}/Title/" + b, "{o}/Leaderboard/Title/" + b }));
            spec.AddRange(Board("{o}/Leaderboard/", "LeaderboardPanel,LeaderboardPanel,LeaderboardPanel,LeaderboardPanel"));
            spec.AddRange(new[] { "Facebook", "Twitter", "Gplus" }.Select(n => "{o}/Sync/" + n + ":UIButton,BoxCollider"));
            ButtonsRelay relay = UIElements.UIRoot.Find("UI").GetComponent<ButtonsRelay>();
            Page("Leaderboards", spec, page =>
            {
                Transform list = page.Find("Leaderboard");
                string[] names = { "SP", "MP", "F", "A" };
                LeaderboardPanel[] panels = list.Find("Scroll View").GetComponents<LeaderboardPanel>();
                for (int i = 0; i < panels.Length; i++)
                    WireList(panels[i], names[i]);
                UISlider switcher = list.Find("Switcher").GetComponent<UISlider>();
                switcher.value = 0;
                switcher.onChange.Add(new EventDelegate(relay, "LeaderboardsSwitch"));
                foreach (var (network, method) in new[] { ("Facebook", "FacebookLogin"), ("Twitter", "TwitterLogin"), ("Gplus", "GooglePlusLogin") })
                    Click(page.Find("Sync/" + network), relay, method);
                Tween<TweenAlpha>(page, 108);
                Tween<TweenAlpha>(page, 208);
            });
        }

        // Achievements: the card with its AchievementsScrollView, six rows in a scroll view
        static void AchievementsPage()
        {
            List<string> spec = new List<string> { "{o}/Card:AchievementsScrollView", "{o}/Card/Scroll View:UIPanel,UIScrollView" };
            for (int i = 0; i < 6; i++)
            {
                string e = "{o}/Card/Scroll View/" + i;
                spec.Add(e + ":UIButton,BoxCollider2D,UIDragScrollView");
                spec.AddRange(new[] { "Icon:UISprite", "Icon/Number:UILabel", "Progress:UISprite", "Progress/Percent:UILabel", "Back:UISprite", "Title:UILabel", "Description:UILabel" }.Select(n => e + "/" + n));
            }
            Page("Achievements", spec, page =>
            {
                AchievementsScrollView list = page.Find("Card").GetComponent<AchievementsScrollView>();
                (list.scrollview, list.gridHeight) = (list.transform.Find("Scroll View"), 100);
                Tween<TweenAlpha>(page, 107);
                Tween<TweenAlpha>(page, 207);
            });
        }

        // Statistics: StatisticsUI over one vertical scroll view per mode (wins and play rows: total, percent, bar), side by
        // side in a centred horizontal view, and the StatsDragManager that hands the drag to the centred one
        static void StatisticsPage()
        {
            List<string> spec = new List<string> { "{o}:StatisticsUI", "{o}/Horizontal:UIPanel,UIScrollView,UICenterOnChild", "{o}/Drag:StatsDragManager,UIDragScrollView" };
            foreach (string mode in Modes)
            {
                spec.Add("{o}/Horizontal/" + mode + ":UIDragScrollView");
                spec.Add("{o}/Horizontal/" + mode + "/Scroll View:UIPanel,UIScrollView");
                foreach (string row in new[] { "Wins/2p", "Wins/4p", "Wins/Scopone", "Wins/TotalH", "Wins/Total", "Gioco/Denari", "Gioco/Primiera", "Gioco/Sette", "Gioco/Carte", "Gioco/Scope" })
                    spec.AddRange(new[] { "Total:UILabel", "Percent:UILabel", "Bar:UIProgressBar" }.Select(n => "{o}/Horizontal/" + mode + "/Scroll View/" + row + "/" + n));
            }
            Page("Statistics", spec, page =>
            {
                StatsDragManager drag = page.Find("Drag").GetComponent<StatsDragManager>();
                Transform horizontal = page.Find("Horizontal");
                (drag.center, drag.mainDrag) = (horizontal.GetComponent<UICenterOnChild>(), drag.GetComponent<UIDragScrollView>());
                drag.mainDrag.scrollView = horizontal.GetComponent<UIScrollView>();
                drag.drags = Modes.Select(m => horizontal.Find(m).GetComponent<UIDragScrollView>()).ToArray();
                foreach (UIDragScrollView d in drag.drags)
                    d.scrollView = d.transform.Find("Scroll View").GetComponent<UIScrollView>();
                Tween<TweenAlpha>(page, 106);
                Tween<TweenAlpha>(page, 206);
            });
        }
    }
}
