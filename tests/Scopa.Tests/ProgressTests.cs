using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Daltebex.Dynamo;
using GooglePlayServices;
using Scopa.Host;
using UnityEngine;
using Xunit;
using static Scopa.Tests.DataTests;

namespace Scopa.Tests
{
    /// <summary>
    /// Achievements, statistics, tournaments and Google Play Games fed by the end of a match, through the Managers scene's
    /// objects, with the users and leaderboards on dynalite.
    /// </summary>
    public class ProgressTests : DynamoTest, IDisposable
    {
        // 21 cards, 6 denari, the settebello and the four sevens: carte, denari, primiera and settebello (4 points)
        static readonly int[] Best = { 26, 6, 16, 36, 20, 21, 22, 23, 24, 0, 1, 2, 3, 4, 5, 7, 8, 9, 10, 11, 12 };
        HttpListener feed;

        public ProgressTests(Dynalite dynalite) : base(dynalite)
        {
            Debug.Quiet = true;
            PlayGamesClient.Clear();
            Threader.Init();
            Program.ReturningPlayer();
            Cache("{\"tournaments\":[]}");
        }

        public void Dispose()
        {
            feed?.Close();
        }

        static void Cache(string tournaments)
        {
            BetterPrefs.SetDateTime("TournamentExpiry", DateTime.Now.AddDays(1));
            BetterPrefs.SetString("TournamentsList", tournaments);
        }

        static string Feed(string id, DateTime start, DateTime end)
        {
            string F(DateTime d) => d.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture);
            return "{\"expiry\":\"" + F(DateTime.Now.AddDays(1)) + "\",\"tournaments\":[{\"title\":\"Coppa\",\"description\":\"-\",\"description_en\":\"-\",\"numPlayers\":2," +
                "\"type\":\"SINGLEPLAYER\",\"scoreType\":0,\"id_leaderboard\":\"" + id + "\",\"start\":\"" + F(start) + "\",\"end\":\"" + F(end) + "\"}]}";
        }

        // The tournaments file on a loopback web server, where the setting points
        void Serve(string body)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            feed = new HttpListener();
            feed.Prefixes.Add(url);
            feed.Start();
            feed.GetContextAsync().ContinueWith(t =>
            {
                t.Result.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
                t.Result.Response.Close();
            });
            TournamentsManager.TournamentsURL = url + "game_data/tournaments.json";
        }

        // A single-player match starts (from the menu, or the given call) after the given totals; I tap my last card of the
        // hand, and my team ends it holding these cards (the last taker takes the card left on the table).
        static Match EndHand(int[] mine, int[] totals, Action start = null)
        {
            ButtonsRelay menu = Program.Menu();
            (start ?? menu.SinglePlayer2)();
            Assert.True(Until(() => GameInput.WaitingForCard));
            Match m = MatchManager.CurrentMatch;
            Card last = m.Me.Hand[0];
            m.Deck.Cards.Clear();
            Array.Clear(m.Table);
            foreach (Player p in m.Players) p.Hand.RemoveAll(c => c != last);
            m.Teams[0].Taken = mine.Where(i => i != last.globalID).Select(i => new Card(i)).ToList();
            m.Teams[1].Taken = Enumerable.Range(0, 40).Except(mine).Where(i => i != last.globalID).Select(i => new Card(i)).ToList();
            MatchManager.LastHandTaker = mine.Contains(last.globalID) ? 0 : 1;
            MatchManager.MultiMatchData = totals;
            UICamera.Notify(last.gameObject[0], "OnClick", null);
            Assert.True(Until(() => m.MatchEnded));
            return m;
        }

        static Transform Add(Transform parent, string path, params Type[] components)
        {
            foreach (string n in path.Split('/'))
            {
                Transform c = parent.Find(n);
                if (c == null)
                {
                    c = new GameObject(n).transform;
                    c.parent = parent;
                    c.gameObject.layer = parent.gameObject.layer;
                }
                parent = c;
            }
            foreach (Type t in components) parent.gameObject.AddComponent(t);
            return parent;
        }

        [Fact]
        public void A_won_match_unlocks_its_achievement_and_counts_in_the_statistics()
        {
            BetterPrefs.SetInt("AILevel", 2);
            Scenes.BuildMatch();
            Transform page = Add(UIElements.MainMenu[0], "Statistics");
            page.gameObject.SetActive(false);
            foreach (string mode in new[] { "Single Player", "Multiplayer", "Bluetooth" })
                foreach (string row in new[] { "Wins/2p", "Wins/4p", "Wins/Scopone", "Wins/TotalH", "Wins/Total", "Gioco/Denari", "Gioco/Primiera", "Gioco/Sette", "Gioco/Carte", "Gioco/Scope" })
                {
                    Transform r = Add(page, "Horizontal/" + mode + "/Scroll View/" + row);
                    Add(r, "Total", typeof(UILabel));
                    Add(r, "Percent", typeof(UILabel));
                    Add(r, "Bar", typeof(UIProgressBar));
                }
            StatsDragManager drag = Add(page, "Drag", typeof(StatsDragManager)).GetComponent<StatsDragManager>();
            drag.drags = page.Find("Horizontal").Cast<Transform>().Select(c => c.gameObject.AddComponent<UIDragScrollView>()).ToArray();
            drag.center = Add(page, "Horizontal", typeof(UIScrollView), typeof(UICenterOnChild)).GetComponent<UICenterOnChild>();
            StatisticsUI ui = page.gameObject.AddComponent<StatisticsUI>();
            page.gameObject.SetActive(true);

            EndHand(Best, new[] { 7, 3 });
            ui.Fill();
            EngineLoop.Run(1);

            Assert.Equal(1f, AchievementsManager.Progress[Achievement.WinHard]);
            Assert.Equal(0.1f, AchievementsManager.Progress[Achievement.Win10], 4);
            Assert.Equal(0f, AchievementsManager.Progress[Achievement.WinMedium]);
            Assert.Equal("INVINCIBILE", UIElements.Popups.Find("Portrait/Achievement/Element/Title").GetComponent<UILabel>().text);
            Statistics s = StatisticsManager.MyStatistics;
            Assert.Equal((1, 1, 1, 1, 1), (s.SinglePlayed2p, s.SingleWins2p, s.SingleWonHard, s.SingleHandsWon2p, s.SingleSette));
            Transform wins = page.Find("Horizontal/Single Player/Scroll View/Wins/2p");
            Assert.Equal(("1", "100%"), (wins.Find("Total").GetComponent<UILabel>().text, wins.Find("Percent").GetComponent<UILabel>().text));

            EngineLoop.SendApplicationQuit();
            PlayerPrefs.Reload();
            Assert.Equal(1f, PlayerPrefs.GetFloat("AchievementWinHard"));
            Assert.Equal(1, new Statistics().SingleWins2p);
        }

        [Fact]
        public void A_progressive_achievement_completes_at_its_goal_and_the_next_one_is_listed()
        {
            BetterPrefs.SetFloat("AchievementPlay5", 0.8f);   // four matches played before
            Scenes.BuildMatch();
            Transform card = Add(UIElements.MainMenu[0], "Achievements/Card");
            card.gameObject.SetActive(false);
            AchievementsScrollView list = card.gameObject.AddComponent<AchievementsScrollView>();
            list.scrollview = Add(card, "Scroll View", typeof(UIPanel), typeof(UIScrollView));
            for (int i = 0; i < 6; i++)
            {
                Transform e = Add(list.scrollview, "E" + i, typeof(UIButton), typeof(BoxCollider2D), typeof(UIDragScrollView));
                foreach (string n in new[] { "Progress", "Icon", "Back" }) Add(e, n, typeof(UISprite));
                foreach (string n in new[] { "Progress/Percent", "Icon/Number", "Title", "Description" }) Add(e, n, typeof(UILabel));
            }
            card.gameObject.SetActive(true);
            Assert.Equal(0.8f, AchievementsManager.Progress[Achievement.Play5]);
            Assert.False(AchievementsManager.IsVisible(Achievement.Play50));

            EndHand(new[] { 0, 1, 2, 3, 4 }, new[] { 0, 8 });   // a match lost
            list.Enable();

            Assert.Equal(1f, AchievementsManager.Progress[Achievement.Play5]);
            Assert.Equal(0f, AchievementsManager.Progress[Achievement.Win10]);
            Assert.True(list.data.IndexOf(Achievement.Play50) < list.data.IndexOf(Achievement.Win50));
            var shown = list.scrollview.Cast<Transform>().Select(e => e.Find("Title").GetComponent<UILabel>().text + " " + e.Find("Progress/Percent").GetComponent<UILabel>().text);
            Assert.Equal(new[] { "APPASSIONATO 100%", "APPASSIONATO II 2%" }, shown.Skip(list.data.IndexOf(Achievement.Play5)).Take(2));
        }

        [Fact]
        public void A_tournament_score_reaches_its_leaderboard()
        {
            string id = "T-" + device;
            BetterPrefs.SetDateTime("TournamentExpiry", DateTime.Now.AddDays(-1));   // the cache has expired
            Serve(Feed(id, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1)));
            Scenes.BuildMatch();
            Assert.True(Until(() => TournamentsManager.GotTournamentData && SyncManager.Ready && UsersManager.Me != null));
            Tournament t = TournamentsManager.GetActiveTournament(TournamentType.SinglePlayer);
            TournamentsManager.Participate(t);

            EndHand(Best, new[] { 7, 3 }, () =>
            {
                UIManager.CurrentSubPage = UIManager.SubPage.Singleplayer;
                UIManager.Instance.PlayTournament();
            });

            Assert.True(Until(() => Await<List<LeaderboardElement>>(cb => SyncManager.GetScores(id, cb, 10, LeaderboardType.Normal)).Any(e => e.id == device && e.score == 4)));
            Assert.Equal(4, TournamentsManager.myTournamentsData[id].score);
            Assert.Equal(1, StatisticsManager.MyStatistics.PlayedT);
            Assert.Equal(1f, AchievementsManager.Progress[Achievement.Tournament]);
            Assert.Equal(0.1f, AchievementsManager.Progress[Achievement.Play10T], 4);
            Assert.True(Until(() => Await<StorageUser>(cb => UsersManager.GetUser(device, cb)).Tournaments?.GetValueOrDefault(id)?.score == 4));
        }

        [Fact]
        public void An_expired_tournament_is_refused()
        {
            Cache(Feed("T-old", DateTime.Now.AddDays(-8), DateTime.Now.AddDays(-1)));
            BetterPrefs.SetString("MyTournamentData", "{\"tournaments\":[{\"id\":\"T-old\",\"timeFrame\":0,\"score\":9,\"scoreID\":\"t\"}]}");
            Scenes.BuildMatch();
            EngineLoop.Run(1);
            Tournament t = TournamentsManager.tournaments.Single();

            Assert.True(TournamentsManager.myTournamentsData.ContainsKey("T-old"));
            Assert.True(TournamentsManager.IsExpired(t));
            Assert.False(TournamentsManager.IsRightTime(t));
            Assert.Null(TournamentsManager.GetActiveTournament(TournamentType.SinglePlayer));
            UIManager.CurrentSubPage = UIManager.SubPage.Singleplayer;
            UIManager.Instance.PlayTournament();
            EngineLoop.Run(2);
            Assert.Null(MatchManager.CurrentMatch);

            EngineLoop.SendApplicationPause(true);
            Assert.DoesNotContain("T-old", BetterPrefs.GetString("MyTournamentData"));
        }

        [Fact]
        public void Linking_Google_Play_Games_sends_the_scores_and_reconciles_the_achievements_both_ways()
        {
            BetterPrefs.SetString("SocialNetworksOnDevice", "[{\"n\":3,\"i\":\"g-ann\",\"na\":\"Ann\",\"p\":\"-\"}]");
            BetterPrefs.SetFloat("AchievementWin3Row", 1);
            BetterPrefs.SetFloat("AchievementWinHard", 1);
            BetterPrefs.SetFloat("AchievementWin50", 0.4f);
            LeaderboardsManager.MyScores["Single Player Production"] = new DynamoScoreData(40, 0, 0, DateTime.Now);
            PlayGamesClient.Account = new PlayGamesPlayer { Id = "g-ann", DisplayName = "Ann", AvatarUrl = "-" };
            foreach (var (a, total, steps, unlocked) in new[] { ("WIN3ROW", 0, 0, false), ("WINHARD", 1, 0, false), ("WIN50", 50, 10, false), ("SCOPA10", 10, 5, false), ("NAPOLEONE", 0, 0, true) })
                PlayGamesClient.Achievements["GPG_ACHIEVEMENT_" + a] = new PlayGamesAchievement { Id = "GPG_ACHIEVEMENT_" + a, TotalSteps = total, CurrentSteps = steps, Unlocked = unlocked };

            Scenes.BuildMatch();

            Assert.True(Until(() => PlayGamesClient.Calls.Contains("LoadAchievements") && !UIManager.IsSpinnerOpen(0)));
            Assert.Equal(40, PlayGamesClient.Scores["GPG_LEADERBOARD_SINGLE_PLAYER"]);
            Assert.True(PlayGamesClient.Achievements["GPG_ACHIEVEMENT_WIN3ROW"].Unlocked);
            Assert.True(PlayGamesClient.Achievements["GPG_ACHIEVEMENT_WINHARD"].Unlocked);
            Assert.Equal(20, PlayGamesClient.Achievements["GPG_ACHIEVEMENT_WIN50"].CurrentSteps);
            Assert.Equal(0.5f, AchievementsManager.Progress[Achievement.Scopa10]);
            Assert.Equal(1f, AchievementsManager.Progress[Achievement.Napoleone]);
            Assert.True(BetterPrefs.GetBool("LinkedToGPG"));
        }
    }
}
