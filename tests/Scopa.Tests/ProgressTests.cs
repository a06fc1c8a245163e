using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Daltebex.Dynamo;
using GooglePlayServices;
using Scopa.Host;
using UnityEngine;
using Xunit;
using static Scopa.Tests.DataTests;

namespace Scopa.Tests
{
    /// <summary>
    /// Leaderboards, achievements, statistics, tournaments, the nickname and Google Play Games fed by the end of a match,
    /// from the start and the menu's own taps, with the users and leaderboards on dynalite.
    /// </summary>
    public class ProgressTests : DynamoTest
    {
        // 21 cards, 6 denari, the settebello and the four sevens: carte, denari, primiera and settebello (4 points)
        static readonly int[] Best = { 26, 6, 16, 36, 20, 21, 22, 23, 24, 0, 1, 2, 3, 4, 5, 7, 8, 9, 10, 11, 12 };

        /// <summary>
        /// xUnit builds a new instance for each fact, so this resets shared state before every
        /// test; the empty tournament list with an expiry one day ahead means a test that sets no
        /// list of its own starts with no tournaments and an unexpired cache.
        /// </summary>
        public ProgressTests(Dynalite dynalite) : base(dynalite)
        {
            Debug.Quiet = true;
            PlayGamesClient.Clear();
            Program.ReturningPlayer();
            Cache("{\"tournaments\":[]}");
        }

        /// <summary>
        /// Writes the list together with an expiry one day ahead, so a test that wants an expired
        /// cache must overwrite TournamentExpiry after calling this, not before.
        /// </summary>
        static void Cache(string tournaments)
        {
            BetterPrefs.SetDateTime("TournamentExpiry", DateTime.Now.AddDays(1));
            BetterPrefs.SetString("TournamentsList", tournaments);
        }

        /// <summary>
        /// Builds a feed holding one single-player tournament titled Coppa, on leaderboard id, open
        /// from start to end, with its own expiry one day ahead.
        /// </summary>
        static string Feed(string id, DateTime start, DateTime end)
        {
            // The invariant culture keeps the slashes and digits the same whatever the machine's
            // culture is, so the feed reads alike on any machine.
            string F(DateTime d) => d.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture);
            return "{\"expiry\":\"" + F(DateTime.Now.AddDays(1)) + "\",\"tournaments\":[{\"title\":\"Coppa\",\"description\":\"-\",\"description_en\":\"-\",\"numPlayers\":2," +
                "\"type\":\"SINGLEPLAYER\",\"scoreType\":0,\"id_leaderboard\":\"" + id + "\",\"start\":\"" + F(start) + "\",\"end\":\"" + F(end) + "\"}]}";
        }

        // A single-player match starts (from the menu, or the given call) after the given totals; I tap my last card of the
        // hand, and my team ends it holding these cards (the last taker takes the card left on the table).
        static Match EndHand(int[] mine, int[] totals, Action start = null)
        {
            ButtonsRelay menu = Program.Menu();
            (start ?? menu.SinglePlayer2)();
            // The hands and the match only exist once the game asks me for a card, so nothing is
            // edited before then.
            Assert.True(Until(() => GameInput.WaitingForCard));
            Match m = MatchManager.CurrentMatch;
            // My first card is kept as the one to tap; every other card in play is removed below.
            Card last = m.Me.Hand[0];
            m.Deck.Cards.Clear();
            Array.Clear(m.Table);
            // Each player keeps only that card, so only my hand holds anything and the tap is the
            // last play of the match.
            foreach (Player p in m.Players) p.Hand.RemoveAll(c => c != last);
            // The tapped card goes to neither team here: it lands on the table and the last taker
            // collects it. With Best and a tapped 26, my team starts with 20 cards and ends with
            // 21.
            m.Teams[0].Taken = mine.Where(i => i != last.globalID).Select(i => new Card(i)).ToList();
            m.Teams[1].Taken = Enumerable.Range(0, 40).Except(mine).Where(i => i != last.globalID).Select(i => new Card(i)).ToList();
            // The last taker is my team when the tapped card is in mine and the other team
            // otherwise, so in both cases my team ends holding exactly mine and the other team the
            // remaining cards of 0 to 39.
            MatchManager.LastHandTaker = mine.Contains(last.globalID) ? 0 : 1;
            // Totals from before this match; with 7 to 3 and Best's 4 points, the tests below
            // expect a win.
            MatchManager.MultiMatchData = totals;
            // The tap goes through NGUI's click message, the same path a finger takes.
            UICamera.Notify(last.gameObject[0], "OnClick", null);
            Assert.True(Until(() => m.MatchEnded));
            return m;
        }

        // A tap on the button at this path under "UI Root"; frames run on for the given seconds
        static void Tap(string path, float seconds = 1)
        {
            UICamera.Notify(UIElements.UIRoot.Find(path).gameObject, "OnClick", null);
            EngineLoop.Run(seconds);
        }

        // An object of the portrait main menu (a page once loaded)
        static Transform Page(string name) => UIElements.MainMenu[0].Find(name);

        /// <summary>
        /// Card ends with a slash so that paths such as "Main/Tournament" can be appended to it.
        /// </summary>
        const string Footer = "UI/Portrait/Main Menu/Footer/Main/", Back = "UI/Portrait/Main Menu/Back Container/Back", Card = "UI/Portrait/Main Menu/Cards/SinglePlayer/Card/Content/";

        // From a match's end back to the main menu
        static void Home()
        {
            Program.Menu().InGameHome();
            EngineLoop.Run(2);
        }

        // The single-player card, tapped as a player does
        static void SinglePlayerCard()
        {
            TapCard("SinglePlayer");
            EngineLoop.Run(2);
        }

        // The footer's leaderboards list, and one of its leaderboards tapped; returns the page's list
        static Transform Leaderboard(string button)
        {
            // Opens the footer's list, then taps the board with two seconds for its page to load.
            Tap(Footer + "d");
            Tap(Footer + "d/Ls/" + button, 2);
            return Page("Leaderboards/Leaderboard/Scroll View");
        }

        // The rows the list shows, in order: position, name, score
        static IEnumerable<string> Shown(Transform scrollView) => scrollView.Find("Grid").Cast<Transform>().Where(r => r.gameObject.activeSelf).OrderBy(r => r.name)
            .Select(r => string.Join(" ", new[] { "Position", "Name", "Score" }.Select(n => r.Find(n).GetComponent<UILabel>().text)));

        [Fact]
        public void A_won_match_unlocks_its_achievement_and_counts_in_the_statistics()
        {
            // The AI level is set before start, so the won match counts for WinHard and
            // SingleWonHard as asserted below.
            BetterPrefs.SetInt("AILevel", 2);
            Scenes.BuildStart();

            EndHand(Best, new[] { 7, 3 });
            EngineLoop.Run(1);

            Assert.Equal(1f, AchievementsManager.Progress[Achievement.WinHard]);
            // One win of ten is 0.1, compared to four decimal places.
            Assert.Equal(0.1f, AchievementsManager.Progress[Achievement.Win10], 4);
            Assert.Equal(0f, AchievementsManager.Progress[Achievement.WinMedium]);
            Assert.Equal("INVINCIBILE", UIElements.Popups.Find("Portrait/Achievement/Element/Title").GetComponent<UILabel>().text);
            Home();
            Tap(Footer + "Statistics", 2);
            Statistics s = StatisticsManager.MyStatistics;
            Assert.Equal((1, 1, 1, 1, 1), (s.SinglePlayed2p, s.SingleWins2p, s.SingleWonHard, s.SingleHandsWon2p, s.SingleSette));
            Assert.Equal(UIManager.SubPage.Statistics, UIManager.CurrentSubPage);
            Transform wins = Page("Statistics/Horizontal/Single Player/Scroll View/Wins/2p");
            Assert.Equal(("1", "100%"), (wins.Find("Total").GetComponent<UILabel>().text, wins.Find("Percent").GetComponent<UILabel>().text));

            // Pausing has to save the progress by itself, because the quit that follows may never
            // come.
            EngineLoop.SendApplicationPause(true);   // in the background, where the system may end the app
            Assert.Equal(1f, PlayerPrefs.GetFloat("AchievementWinHard"));
            EngineLoop.SendApplicationQuit();
            // Reloading reads the preferences back from storage, so the checks that follow see
            // only what was saved; a fresh Statistics is expected to load the saved win.
            PlayerPrefs.Reload();
            Assert.Equal(1f, PlayerPrefs.GetFloat("AchievementWinHard"));
            Assert.Equal(1, new Statistics().SingleWins2p);
        }

        [Fact]
        public void A_progressive_achievement_completes_at_its_goal_and_the_next_one_is_listed()
        {
            // 0.8 of a five-match goal, so one more match completes it.
            BetterPrefs.SetFloat("AchievementPlay5", 0.8f);   // four matches played before
            Scenes.BuildStart();
            Program.Menu();
            Tap(Footer + "Achievements", 2);
            AchievementsScrollView list = Page("Achievements/Card").GetComponent<AchievementsScrollView>();
            // The query is lazy and is read again at each assert, so after the second visit it
            // reflects the updated list.
            IEnumerable<string> shown = list.scrollview.Cast<Transform>().OrderBy(e => e.name).Select(e => e.Find("Title").GetComponent<UILabel>().text + " " + e.Find("Progress/Percent").GetComponent<UILabel>().text);
            Assert.Equal(Enum.GetValues<Achievement>().Length, list.data.Count);
            Assert.Contains("APPASSIONATO 80%", shown);
            // The next level stays hidden until Play5 is complete.
            Assert.False(AchievementsManager.IsVisible(Achievement.Play50));
            Tap(Back);

            // Five cards against the rest and 0 to 8 totals: a loss, which counts as played but
            // adds nothing to Win10.
            EndHand(new[] { 0, 1, 2, 3, 4 }, new[] { 0, 8 });   // a match lost
            Home();
            Tap(Footer + "Achievements", 2);

            Assert.Equal(1f, AchievementsManager.Progress[Achievement.Play5]);
            Assert.Equal(0f, AchievementsManager.Progress[Achievement.Win10]);
            Assert.True(list.data.IndexOf(Achievement.Play50) < list.data.IndexOf(Achievement.Win50));
            Assert.Equal(new[] { "APPASSIONATO 100%", "APPASSIONATO II 2%" }, shown.Skip(list.data.IndexOf(Achievement.Play5)).Take(2));
        }

        [Fact]
        public void Each_leaderboard_lists_its_scores_in_order_with_my_row_and_a_score_just_sent_shows_on_reopening()
        {
            BetterPrefs.SetString("Nickname", "me-" + device);
            BetterPrefs.SetBool("ShownNickPopup", true);
            // Each entry is the footer button, the leaderboard id it stores under, and the title
            // object its page shows.
            var boards = new[] { ("Single", "Single Player Production", "Single Player"), ("Multi", "Multiplayer Production", "Multiplayer"), ("Fortunato", "Abbandoni Production", "Fortunato"), ("Abbandoni", "n15", "Abbandoni") };
            Scenes.BuildStart();
            Assert.True(Until(() => SyncManager.Ready));
            foreach (var (button, id, _) in boards)
            {
                // A very high and a very low score bracket any real score, so my row must land
                // between them.
                SaveEntry(button + "-top-" + device, id, 1000000);
                SaveEntry(button + "-low-" + device, id, 1);
            }
            Program.Menu();
            Transform list = null;
            foreach (var (button, id, title) in boards)
            {
                list = Leaderboard(button);
                Assert.True(Until(() => Shown(list).Any(r => r.Contains(button + "-top-"))));
                // Only rows ending with device are compared, so entries left by other tests are
                // ignored.
                Assert.Equal(new[] { button + "-top-" + device, button + "-low-" + device }, Shown(list).Select(r => r.Split(' ')[1]).Where(n => n.EndsWith(device)));
                Assert.True(Page("Leaderboards/Title/" + title).gameObject.activeSelf);
                Tap(Back);
            }

            EndHand(Best, new[] { 7, 3 });   // 4 points sent
            // Waits until the server holds my score, so the reopened list cannot be read too
            // early.
            Assert.True(Until(() => Await<List<LeaderboardElement>>(cb => SyncManager.GetScores(boards[0].Item2, cb, 1000, LeaderboardType.Normal)).Any(e => e.id == device)));
            Home();
            list = Leaderboard("Single");

            Assert.True(Until(() => Shown(list).Any(r => r.Contains("me-" + device))));
            string[] mine = Shown(list).Where(r => r.Contains(device)).ToArray();
            // My four points sit between the top and the low entry.
            Assert.Equal(new[] { "Single-top-" + device, "me-" + device, "Single-low-" + device }, mine.Select(r => r.Split(' ')[1]));
            Assert.EndsWith("me-" + device + " 4", mine[1]);
            Transform me = Page("Leaderboards/Leaderboard/Me");
            // The Me bar must repeat my row's position and score.
            Assert.Equal((mine[1].Split(' ')[0], "4"), (me.Find("Position").GetComponent<UILabel>().text, me.Find("Score").GetComponent<UILabel>().text));
        }

        [Fact]
        public void A_nickname_too_short_or_blank_leaves_OK_disabled_and_a_good_one_is_saved_and_shown_in_the_leaderboard()
        {
            Scenes.BuildStart();
            Assert.True(Until(() => SyncManager.Ready && UsersManager.Me != null));
            SaveEntry(device, "Single Player Production", 5);
            Program.Menu();
            // No nickname is stored in this test, so opening a leaderboard brings up the nickname
            // popup.
            Leaderboard("Single");
            Transform nick = UIElements.Popups.Find("Portrait/Nick");
            UIInput input = nick.Find("nick/Sprite").GetComponent<UIInput>();
            UIButton ok = nick.Find("Ok").GetComponent<UIButton>();
            Assert.True(nick.gameObject.activeSelf);

            // All spaces, too short, a leading space and a trailing space: each must leave OK
            // disabled.
            foreach (string bad in new[] { "      ", "Ann", " Ann Rossi", "Ann Rossi " })
            {
                input.value = bad;
                Assert.False(ok.isEnabled);
            }
            input.value = "Ann Rossi";
            Assert.True(ok.isEnabled);
            Tap("Popups/Portrait/Nick/Ok");

            Assert.False(nick.gameObject.activeSelf);
            // Waits until the stored user carries the new nickname before the leaderboard is
            // reopened.
            Assert.True(Until(() => Await<StorageUser>(cb => UsersManager.GetUser(device, cb)).Nickname == "Ann Rossi"));
            Tap(Back);
            Transform list = Leaderboard("Single");
            Assert.True(Until(() => Shown(list).Any(r => r.Contains("Ann Rossi 5"))));
            Assert.Equal("Ann Rossi", Page("Leaderboards/Leaderboard/Me/Name").GetComponent<UILabel>().text);
        }

        [Fact]
        public void A_tournament_played_from_its_card_reaches_its_leaderboard()
        {
            string id = "T-" + device;
            // Expired after Cache ran in the constructor, so start-up fetches the feed from the
            // served address.
            BetterPrefs.SetDateTime("TournamentExpiry", DateTime.Now.AddDays(-1));   // the cache has expired
            TournamentsManager.TournamentsURL = Serve(Feed(id, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1))) + "game_data/tournaments.json";   // where the setting points
            Scenes.BuildStart();
            Assert.True(Until(() => TournamentsManager.GotTournamentData && SyncManager.Ready && UsersManager.Me != null));
            Program.Menu();
            SinglePlayerCard();
            Tap(Card + "Main/Tournament");
            // TournamentInfo is not set here, so the info popup shows before the tournament popup.
            Tap("Popups/Portrait/Info/OK");   // the tournaments' info, once
            Transform popup = UIElements.Popups.Find("Portrait/Tournament");
            Assert.True(popup.gameObject.activeSelf);
            Assert.StartsWith("Coppa", popup.Find("Background/Description").GetComponent<UILabel>().text);
            Tap("Popups/Portrait/Tournament/Participate", 2);
            Assert.False(popup.gameObject.activeSelf);
            // Participating records the tournament in my own data under its leaderboard id.
            Assert.True(TournamentsManager.myTournamentsData.ContainsKey(id));
            Transform side = UIElements.UIRoot.Find(Card + "Tournament");
            Assert.True(side.gameObject.activeSelf);
            Assert.Equal("-", side.Find("Description").GetComponent<UILabel>().text);

            // The start taps Play with no frames run, leaving the waiting to EndHand.
            EndHand(Best, new[] { 7, 3 }, () => Tap(Card + "Tournament/Play", 0));

            Assert.True(Until(() => Await<List<LeaderboardElement>>(cb => SyncManager.GetScores(id, cb, 10, LeaderboardType.Normal)).Any(e => e.id == device && e.score == 4)));
            Assert.Equal(4, TournamentsManager.myTournamentsData[id].score);
            Assert.Equal(1, StatisticsManager.MyStatistics.PlayedT);
            Assert.Equal(1f, AchievementsManager.Progress[Achievement.Tournament]);
            // One tournament match of ten is 0.1.
            Assert.Equal(0.1f, AchievementsManager.Progress[Achievement.Play10T], 4);
            // The stored user must carry the same score under the tournament's id.
            Assert.True(Until(() => Await<StorageUser>(cb => UsersManager.GetUser(device, cb)).Tournaments?.GetValueOrDefault(id)?.score == 4));
            Home();
            SinglePlayerCard();
            Tap(Card + "Main/Tournament", 2);
            // Reopened from the card, the side list has to show my 4 points.
            Assert.True(Until(() => Shown(side.Find("Scroll View")).Any(r => r.EndsWith(" 4"))));
        }

        [Fact]
        public void With_the_tournaments_file_out_of_reach_the_saved_list_and_my_entries_stay()
        {
            string id = "T-" + device;
            // The cached list comes first; the expiry is overwritten after it, since Cache sets
            // its own.
            Cache(Feed(id, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1)));
            BetterPrefs.SetDateTime("TournamentExpiry", DateTime.Now.AddDays(-1));   // the cache has expired
            BetterPrefs.SetString("MyTournamentData", "{\"tournaments\":[{\"id\":\"" + id + "\",\"timeFrame\":0,\"score\":9,\"scoreID\":\"t\"}]}");
            // Port 1 on the loopback address, where nothing answers, so the fetch fails.
            TournamentsManager.TournamentsURL = "http://127.0.0.1:1/game_data/tournaments.json";   // nothing answers there
            Scenes.BuildStart();
            Program.Menu();

            // The expired cache is still used when the feed cannot be fetched.
            Assert.Equal(id, TournamentsManager.GetActiveTournament(TournamentType.SinglePlayer)?.leaderboardID);
            EngineLoop.SendApplicationPause(true);
            // Pausing saves my tournament data, and the entry must survive the failed fetch.
            Assert.Contains(id, BetterPrefs.GetString("MyTournamentData"));
        }

        [Fact]
        public void An_expired_tournament_is_refused()
        {
            // Opened eight days ago and ended yesterday.
            Cache(Feed("T-old", DateTime.Now.AddDays(-8), DateTime.Now.AddDays(-1)));
            BetterPrefs.SetString("MyTournamentData", "{\"tournaments\":[{\"id\":\"T-old\",\"timeFrame\":0,\"score\":9,\"scoreID\":\"t\"}]}");
            // Marks the tournaments' info as already seen, so no info popup comes between the
            // taps.
            BetterPrefs.SetBool("TournamentInfo", true);
            Scenes.BuildStart();
            Program.Menu();
            Tournament t = TournamentsManager.tournaments.Single();

            // The old entry is still loaded at start, even though its tournament is refused.
            Assert.True(TournamentsManager.myTournamentsData.ContainsKey("T-old"));
            Assert.True(TournamentsManager.IsExpired(t));
            Assert.False(TournamentsManager.IsRightTime(t));
            Assert.Null(TournamentsManager.GetActiveTournament(TournamentType.SinglePlayer));
            SinglePlayerCard();
            Tap(Card + "Main/Tournament", 2);
            Assert.True(UIElements.UIRoot.Find(Card + "Tournament/Ended").gameObject.activeSelf);
            Tap(Card + "Tournament/Play", 2);
            // Play on an ended tournament starts no match.
            Assert.Null(MatchManager.CurrentMatch);

            EngineLoop.SendApplicationPause(true);
            // The save on pause drops the entry of the ended tournament.
            Assert.DoesNotContain("T-old", BetterPrefs.GetString("MyTournamentData"));
        }

        [Fact]
        public void Linking_Google_Play_Games_sends_the_scores_and_reconciles_the_achievements_both_ways()
        {
            BetterPrefs.SetString("SocialNetworksOnDevice", "[{\"n\":3,\"i\":\"g-ann\",\"na\":\"Ann\",\"p\":\"-\"}]");
            BetterPrefs.SetFloat("AchievementWin3Row", 1);
            BetterPrefs.SetFloat("AchievementWinHard", 1);
            BetterPrefs.SetFloat("AchievementWin50", 0.4f);
            // A local best of 40 that linking must send to the Play Games board.
            LeaderboardsManager.MyScores["Single Player Production"] = new DynamoScoreData(40, 0, 0, DateTime.Now);
            PlayGamesClient.Account = new PlayGamesPlayer { Id = "g-ann", DisplayName = "Ann", AvatarUrl = "-" };
            // Remote state: WIN3ROW and WINHARD still locked, WIN50 at 10 of 50 steps, SCOPA10 at
            // 5 of 10 steps, NAPOLEONE unlocked.
            foreach (var (a, total, steps, unlocked) in new[] { ("WIN3ROW", 0, 0, false), ("WINHARD", 1, 0, false), ("WIN50", 50, 10, false), ("SCOPA10", 10, 5, false), ("NAPOLEONE", 0, 0, true) })
                PlayGamesClient.Achievements["GPG_ACHIEVEMENT_" + a] = new PlayGamesAchievement { Id = "GPG_ACHIEVEMENT_" + a, TotalSteps = total, CurrentSteps = steps, Unlocked = unlocked };

            Scenes.BuildStart();

            // The achievements load and the spinner closing mark the end of the linking work.
            Assert.True(Until(() => PlayGamesClient.Calls.Contains("LoadAchievements") && !UIManager.IsSpinnerOpen(0)));
            Assert.Equal(40, PlayGamesClient.Scores["GPG_LEADERBOARD_SINGLE_PLAYER"]);
            Assert.True(PlayGamesClient.Achievements["GPG_ACHIEVEMENT_WIN3ROW"].Unlocked);
            Assert.True(PlayGamesClient.Achievements["GPG_ACHIEVEMENT_WINHARD"].Unlocked);
            // Local 0.4 of 50 steps is 20, which is more than the remote 10, so the local value is
            // sent.
            Assert.Equal(20, PlayGamesClient.Achievements["GPG_ACHIEVEMENT_WIN50"].CurrentSteps);
            // Remote 5 of 10 steps comes back as 0.5, and the unlocked NAPOLEONE as 1.
            Assert.Equal(0.5f, AchievementsManager.Progress[Achievement.Scopa10]);
            Assert.Equal(1f, AchievementsManager.Progress[Achievement.Napoleone]);
            Assert.True(BetterPrefs.GetBool("LinkedToGPG"));
        }
    }
}
