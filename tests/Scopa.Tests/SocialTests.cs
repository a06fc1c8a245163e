/*
 * Drives the game's social features end to end through its scenes and menus: logins on three
 * networks, the leaderboards' Friends side, unlinking, push invites sent and received, result
 * sharing, and the reminders scheduled on pause. The constructor stores preferences for a
 * returning player and clears the shared network state, and Dispose clears that state again after
 * each test. Start builds the start scene and waits for sync. Accounts seeds every network's
 * answers plus a Scopa mapping for Bob, and LogIn chains both with a login tap and waits for the
 * buddies. Tests then check SyncManager, UsersManager, the popups and the recorded calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using Daltebex.Dynamo;
using Facebook.Unity;
using GooglePlayServices;
using Prime31;
using Scopa.Host;
using SimpleJSON;
using UnityEngine;
using VelteVio;
using Xunit;

namespace Scopa.Tests
{
    /// <summary>
    /// Social login and friends, unlinking, sharing, push invites and local reminders, from the start and the menu's taps,
    /// on the Facebook, Twitter, Google Play Games, SNS and Android bridge stand-ins and dynalite.
    /// </summary>
    public class SocialTests : DynamoTest, IDisposable
    {

        /// <summary>
        /// xUnit makes a new instance for each test, so this setup runs before every test body; the
        /// dynalite fixture goes to DynamoTest.
        /// </summary>
        public SocialTests(Dynalite dynalite) : base(dynalite)
        {
            UnityEngine.Debug.Quiet = true;
            // Tournament data that expires tomorrow, an empty tournament list and a returning
            // player are stored before any test calls Start.
            BetterPrefs.SetDateTime("TournamentExpiry", DateTime.Now.AddDays(1));
            BetterPrefs.SetString("TournamentsList", "{\"tournaments\":[]}");
            Program.ReturningPlayer();
            // Calling Dispose here clears the process-wide state before the test, not only after
            // it, so a test never sees calls or answers left over from another.
            Dispose();
        }

        // The stand-ins' state is the process's: each test starts and leaves it clear.
        public void Dispose()
        {
            FB.LogOut();
            FB.LoginUserId = null;
            FB.GraphAnswers.Clear();
            FB.Calls.Clear();
            TwitterCombo.logout();
            TwitterCombo.LoginUsername = null;
            TwitterCombo.Answers.Clear();
            TwitterCombo.Calls.Clear();
            // Event handlers are dropped so that subscriptions made during one test's scene cannot
            // fire in the next.
            TwitterManager.loginSucceededEvent = TwitterManager.loginFailedEvent = TwitterManager.requestDidFailEvent = null;
            TwitterManager.requestDidFinishEvent = null;
            PlayGamesClient.Clear();
            // The request list is cleared under its own lock, so it does not race a publish that
            // is still adding to it.
            lock (AmazonSimpleNotificationServiceClient.Requests) AmazonSimpleNotificationServiceClient.Requests.Clear();
        }

        /// <summary>
        /// Looks up a popup by slash-separated path under the portrait root, e.g.
        /// Popup("Share/Frame/Send") is the share popup's Send button.
        /// </summary>
        static Transform Popup(string name) => UIElements.Popups.Find(UIElements.Portrait + "/" + name);

        // The start, to the main menu; the user is ready. Returns the menu's buttons.
        static ButtonsRelay Start()
        {
            Scenes.BuildStart();
            ButtonsRelay menu = Program.Menu();
            // Waiting for both flags lets callers read SyncManager.MyUsername and the current user
            // as soon as Start returns.
            Assert.True(Until(() => SyncManager.Ready && UsersManager.Me != null));
            return menu;
        }

        // Ann's accounts: of her friends there Bob plays Scopa (his id is mapped to his user), Eve doesn't.
        void Accounts(SocialNetwork network)
        {
            // Both ids end in the device value, and the tests build the same strings to compare,
            // e.g. Bob's user id is "u-bob" + device.
            string ann = "ann" + device, bob = "bob" + device;
            // Only Bob gets a mapping, on the given network, to user "u-" + bob; Eve has none,
            // which is why she never shows up among the buddies.
            Assert.True(Await<bool>(cb => UsersManager.AddSocialMapping(new SocialProfile(network, bob, "Bob", "-"), cb, "u-" + bob)));
            // All three networks are seeded whatever the argument, so a test can log in on any of
            // them; the Graph answers are keyed by request path.
            FB.LoginUserId = ann;
            FB.GraphAnswers["/me?fields=name,picture,gender"] = "{\"name\":\"Ann Rossi\",\"gender\":\"female\",\"picture\":{\"data\":{\"url\":\"http://pic/ann\"}}}";
            FB.GraphAnswers["/me/friends?fields=picture,id,name"] = "{\"data\":[{\"id\":\"" + bob + "\",\"name\":\"Bob\",\"picture\":{\"data\":{\"url\":\"-\"}}},"
                + "{\"id\":\"eve\",\"name\":\"Eve\",\"picture\":{\"data\":{\"url\":\"-\"}}}]}";
            TwitterCombo.LoginUsername = "ann";
            TwitterCombo.Answers["/1.1/account/verify_credentials.json"] = "{\"id_str\":\"" + ann + "\",\"name\":\"Ann Rossi\",\"profile_image_url\":\"http://pic/ann\"}";
            TwitterCombo.Answers["/1.1/friends/list.json"] = "{\"users\":[{\"id_str\":\"" + bob + "\",\"name\":\"Bob\",\"profile_image_url\":\"-\"},"
                + "{\"id_str\":\"eve\",\"name\":\"Eve\",\"profile_image_url\":\"-\"}],\"next_cursor\":0}";
            PlayGamesClient.Account = new PlayGamesPlayer { Id = ann, DisplayName = "Ann Rossi", AvatarUrl = "http://pic/ann" };
            PlayGamesClient.Friends.AddRange(new[] { new PlayGamesPlayer { Id = bob, DisplayName = "Bob", AvatarUrl = "-" }, new PlayGamesPlayer { Id = "eve", DisplayName = "Eve", AvatarUrl = "-" } });
        }

        // From the menu, Ann taps the network's login; the spinner shows until her friends are in.
        ButtonsRelay LogIn(SocialNetwork network)
        {
            ButtonsRelay menu = Start();
            Accounts(network);

            // Any network other than Facebook and Twitter taps the Google Plus button.
            if (network == SocialNetwork.Facebook) menu.FacebookLogin();
            else if (network == SocialNetwork.Twitter) menu.TwitterLogin();
            else menu.GooglePlusLogin();

            // The spinner is checked right after the tap, before any waiting, so the login must
            // show it at once.
            Assert.NotNull(UIManager.GetSpinner(UIManager.SN_LOGIN_SPINNER_ID));
            // Both conditions must hold: the buddies are in and the login spinner has been
            // removed.
            Assert.True(Until(() => SocialManager.GotBuddies && UIManager.GetSpinner(UIManager.SN_LOGIN_SPINNER_ID) == null));
            return menu;
        }

        [Theory]
        [InlineData(SocialNetwork.Facebook)]
        [InlineData(SocialNetwork.Twitter)]
        [InlineData(SocialNetwork.GooglePlus)]
        public void A_login_links_the_profile_to_the_user_and_adds_the_friends_who_play_to_the_buddies(SocialNetwork network)
        {
            LogIn(network);

            SocialProfile ann = SyncManager.GetLocalProfile(network);
            Assert.Equal(("ann" + device, "Ann Rossi", "http://pic/ann"), (ann.ID, ann.name, ann.pic));
            // A linked user's name starts with device + "_", while the unlinked device user is the
            // bare device value.
            Assert.StartsWith(device + "_", SyncManager.MyUsername);
            Assert.Equal(SyncManager.MyUsername, Await<StorageUser>(cb => UsersManager.GetUserFromSocial(ann, cb)).id);
            LeaderboardElement bob = Assert.Single(SyncManager.Buddies);
            // The buddy's score holds the network as a number, so the enum is cast to long to
            // compare it.
            Assert.Equal(("u-bob" + device, "Bob", (long)network), (bob.id, bob.name, bob.score));
        }

        [Fact]
        public void At_a_later_start_a_refused_Google_sign_in_still_ends_the_friends_loading()
        {
            LogIn(SocialNetwork.GooglePlus);
            // The nickname popup is marked as shown so the leaderboards open without it after the
            // restart.
            BetterPrefs.SetBool("ShownNickPopup", true, true);
            string endpoint = Common.Endpoint;
            Restart();
            (Common.Endpoint, SystemInfo.deviceUniqueIdentifier) = (endpoint, device);
            // With the Play Games account cleared, the sign-in at this start has no player and
            // fails.
            PlayGamesClient.Clear();   // the player cancels the sign-in
            Start();
            Transform menu = UIElements.MainMenu[0];
            Click(menu.Find("Footer/Main/d"));
            Click(menu.Find("Footer/Main/d/Ls/Single"));
            Assert.True(Until(() => AppLoader.Leaderboards));
            // Value 1 selects the Friends side and 0 the All side, as the next test also shows.
            menu.Find("Leaderboards/Leaderboard/Switcher").GetComponent<UISlider>().value = 1;   // the Friends side

            // The test passes only if the refused sign-in still sets GotBuddies and no panel on
            // the Friends side is left loading.
            Assert.True(Until(() => SocialManager.GotBuddies && !menu.Find("Leaderboards/Leaderboard/Scroll View").GetComponents<LeaderboardPanel>().Any(p => p.Loading)));
        }

        [Fact]
        public void The_leaderboards_Friends_side_lists_the_friends_who_play_and_All_lists_everyone()
        {
            LogIn(SocialNetwork.Facebook);
            BetterPrefs.SetBool("ShownNickPopup", true);
            DataTests.SaveEntry("u-bob" + device, "Single Player Production", 30);
            // Zed has a huge score and no mapping, so he is on the All side but must never be on
            // the Friends side.
            DataTests.SaveEntry("zed" + device, "Single Player Production", 1000000);
            Transform menu = UIElements.MainMenu[0];
            Click(menu.Find("Footer/Main/d"));
            Click(menu.Find("Footer/Main/d/Ls/Single"));
            Assert.True(Until(() => AppLoader.Leaderboards));
            Transform grid = menu.Find("Leaderboards/Leaderboard/Scroll View/Grid");
            // Only active rows count, and each is read by its Name label's text.
            IEnumerable<string> Shown() => grid.Cast<Transform>().Where(r => r.gameObject.activeSelf).Select(r => r.Find("Name").GetComponent<UILabel>().text);
            Assert.True(Until(() => Shown().Contains("zed" + device)));

            menu.Find("Leaderboards/Leaderboard/Switcher").GetComponent<UISlider>().value = 1;
            Assert.True(Until(() => Shown().Contains("u-bob" + device)));
            Assert.DoesNotContain("zed" + device, Shown());

            menu.Find("Leaderboards/Leaderboard/Switcher").GetComponent<UISlider>().value = 0;
            Assert.True(Until(() => Shown().Contains("zed" + device)));
        }

        [Fact]
        public void The_nickname_popups_Twitter_button_closes_it_and_logs_in()
        {
            Start();
            Transform menu = UIElements.MainMenu[0];
            Accounts(SocialNetwork.Twitter);
            Click(menu.Find("Footer/Main/d"));
            Click(menu.Find("Footer/Main/d/Ls/Single"));
            // The nickname popup opens on entering single player, because this test has not stored
            // ShownNickPopup.
            Assert.True(Popup("Nick").gameObject.activeSelf);

            // The Twitter button is expected to both close the popup and set ShownNickPopup before
            // the login finishes.
            Click(Popup("Nick/social/Twitter"));

            Assert.False(Popup("Nick").gameObject.activeSelf);
            Assert.True(BetterPrefs.GetBool("ShownNickPopup"));
            Assert.True(Until(() => SyncManager.GetLocalProfile(SocialNetwork.Twitter)?.ID == "ann" + device));
        }

        [Fact]
        public void Unlinking_Facebook_from_the_menu_asks_then_logs_out_goes_back_to_the_device_user_and_drops_its_friends()
        {
            ButtonsRelay menu = LogIn(SocialNetwork.Facebook);

            // Tapping the login of a network that is already linked asks to unlink it instead of
            // logging in.
            menu.FacebookLogin();
            Assert.True(Popup("Confirmation").gameObject.activeSelf);
            Assert.Equal("SEI SICURO DI VOLER\nSCOLLEGARE FACEBOOK?", Popup("Confirmation/Question").GetComponent<UILabel>().text);
            Click(Popup("Confirmation/Yes"));

            Assert.False(Popup("Confirmation").gameObject.activeSelf);
            // The wait covers the switch back to the device user, the unlink spinner going away
            // and the buddies being reloaded.
            Assert.True(Until(() => SyncManager.MyUsername == device && UIManager.GetSpinner(UIManager.REMOVE_SOCIAL_SPINNER_ID) == null && SocialManager.GotBuddies));
            Assert.False(FB.IsLoggedIn);
            Assert.False(SyncManager.LoggedOneSN);
            Assert.Empty(SyncManager.Buddies);
            // The social mapping for Ann's Facebook id has been removed from the users table.
            Assert.Null(Await<StorageUser>(cb => UsersManager.GetUserFromSocial(new SocialProfile(SocialNetwork.Facebook, "ann" + device, "Ann Rossi", "-"), cb)));
        }

        [Fact]
        public void A_Facebook_friend_is_invited_by_push_at_the_endpoint_of_their_device()
        {
            LogIn(SocialNetwork.Facebook);
            LeaderboardElement bob = SyncManager.Buddies[0];
            // Bob's user gets an endpoint mapping, which is where the invite must be published.
            Assert.True(Await<bool>(cb => UsersManager.AddANRMapping(bob.id, "arn:android/" + bob.id, cb)));

            SyncManager.SendPushInvite(new Invite(SyncManager.MyUsername, bob.id, SocialManager.FacebookName, SocialManager.FacebookPic, 2, false, false));

            Assert.True(Until(() => AmazonSimpleNotificationServiceClient.Requests.Count == 1));
            var sent = (PublishRequest)AmazonSimpleNotificationServiceClient.Requests[0];
            Assert.Equal("arn:android/" + bob.id, sent.TargetArn);
            JSONNode message = JSON.Parse(sent.Message);
            // The message carries the alert with the inviter's Facebook name, the sender under f
            // and the recipient under t.
            Assert.Equal(("Ann Rossi ti invita a giocare a Scopa!", SyncManager.MyUsername, bob.id), (message["alert"].Value, message["f"].Value, message["t"].Value));
        }

        [Fact]
        public void A_push_invite_that_reaches_the_device_shows_who_invites_and_Yes_goes_online_to_join_them()
        {
            Start();
            // The invite is serialized the same way it would arrive from a notification.
            string push = new Invite("u-bob", SyncManager.MyUsername, "Bob", "-", 2, false, false).ToJSON();

            GameObject.Find("Push Manager").SendMessage("OnPushReceived", push);   // the notification plugin

            // The popup fades in, so the test waits for full alpha before reading it.
            Assert.True(Until(() => Popup("PushInvite").GetComponent<UIWidget>().alpha == 1f));
            Assert.True(Popup("PushInvite").gameObject.activeSelf);
            Assert.EndsWith("\nBob", Popup("PushInvite/Title").GetComponent<UILabel>().text);
            // The invite's sender and type are kept for the Yes handler.
            Assert.Equal(("u-bob", 2), (UIManager.PushInviteID, UIManager.PushInviteType));
            Click(Popup("PushInvite/Yes"));

            Assert.True(SyncManager.Instance.joiningInvite);
            Assert.True(Until(() => !Popup("PushInvite").gameObject.activeSelf));
            Assert.True(Until(() => MultiplayerManager.Instance.CurrentState == MultiplayerManager.State.InLobby));
            Assert.Equal(UIManager.SubPage.MultiPlayer, UIManager.CurrentSubPage);
        }

        [Fact]
        public void A_result_is_shared_on_Facebook_and_Twitter_with_the_text_typed_in_the_share_popup()
        {
            Start();
            // A fixed seed makes the played match repeat exactly, so the points in the share text
            // are the same on every run.
            UnityEngine.Random.InitState(7);
            Match m = Program.Play(2, false);
            FB.LoginUserId = "ann";
            FB.GraphAnswers["/ann/feed"] = "{\"id\":\"post-1\"}";
            TwitterCombo.LoginUsername = "ann";
            TwitterCombo.Answers["/1.1/statuses/update.json"] = "{\"id_str\":\"tweet-1\"}";
            // There are two share inputs; typing into the first is expected to mirror into the
            // second.
            UIInput[] text = UIElements.ShareInputs;

            Click(UIElements.EndGame[0].Find("Share/Button Container/Button"));
            Assert.True(Until(() => text[0].value.Length > 0));
            Assert.StartsWith("Ho fatto " + m.Me.GetTeam().Points + " punti a #Scopa! ", text[0].value);
            Click(Popup("Share/Frame/SubTitle/Facebook"));
            Click(Popup("Share/Frame/SubTitle/Twitter"));
            Assert.True(Until(() => Popup("Share/Frame/SubTitle/Facebook/Sprite").gameObject.activeSelf && Popup("Share/Frame/SubTitle/Twitter/Sprite").gameObject.activeSelf));
            Assert.False(Popup("Share/Frame/SubTitle/Gplus/Sprite").gameObject.activeSelf);
            text[0].value = string.Empty;
            // With empty text, Send posts nothing and leaves the popup open.
            Click(Popup("Share/Frame/Send"));   // nothing to post
            Assert.DoesNotContain(FB.Calls, c => c.Contains("/ann/feed"));
            Assert.True(Popup("Share").gameObject.activeSelf);
            text[0].value = "Vinto a Scopa!";
            Assert.Equal("Vinto a Scopa!", text[1].value);
            Click(Popup("Share/Frame/Send"));

            Assert.True(Until(() => UIElements.Toasts[0].text == LocalizationManager.GetString("toast_shareok") && !Popup("Share").gameObject.activeSelf));
            // The Facebook post goes to Ann's feed with the typed text as the message.
            Assert.Contains(FB.Calls, c => c.StartsWith("API POST /ann/feed {\"message\":\"Vinto a Scopa!\","));
            // The tweet carries the typed text followed by the download link.
            Assert.Contains("postStatusUpdate Vinto a Scopa! https://game.example/download", TwitterCombo.Calls);
        }

        [Fact]
        public void Pausing_the_app_schedules_the_reminders_at_the_usual_opening_time_with_the_first_name()
        {
            DateTime tomorrow = DateTime.Now.AddDays(1);
            // The key is the first two letters of tomorrow's weekday plus "Tt", e.g. "TuTt" on a
            // Tuesday, and it holds the usual opening time.
            BetterPrefs.SetString(tomorrow.DayOfWeek.ToString().Substring(0, 2) + "Tt", "20:00");
            // Only the first word of the nickname, "Anna", is expected at the start of the
            // message.
            BetterPrefs.SetString("Nickname", "Anna Bianchi");
            Start();

            EngineLoop.SendApplicationPause(true);

            const string plugin = "com.VelteVio.VelteVioNotifications.LocalNotifications.";
            // Only cancel and schedule calls are kept, in the order they were made.
            var calls = AndroidJavaObject.Calls.Where(c => c.StartsWith(plugin + "cancel") || c.StartsWith(plugin + "schedule")).ToList();
            // The first 44 calls cancel ids 0 to 3, then ids 1111 to 1150.
            Assert.Equal(new[] { 0, 1, 2, 3 }.Concat(Enumerable.Range(1111, 40)).Select(i => plugin + "cancel(" + i + ")"), calls.Take(44));
            // The pattern captures the id, the JSON payload and the delay; only ids starting with
            // "11" are kept as reminders.
            var reminders = calls.Skip(44).Select(c => Regex.Match(c, @"schedule\((\d+), (.*), (\d+), False\)$")).Where(r => r.Groups[1].Value.StartsWith("11")).ToList();
            Assert.Equal(new[] { "1111", "1112", "1113", "1114", "1115" }, reminders.Select(r => r.Groups[1].Value));
            JSONNode first = JSON.Parse(reminders[0].Groups[2].Value);
            Assert.Equal(("Scopa", "1", "3"), (first["title"].Value, first["data"].Value, first["type"].Value));
            Assert.StartsWith("Anna! ", first["message"].Value);
            // Due is tomorrow at 19:30, half an hour before the stored 20:00, and the delay may
            // differ from it by at most 5 seconds.
            double due = (tomorrow.Date.AddHours(19.5) - DateTime.Now).TotalMilliseconds;
            Assert.InRange(long.Parse(reminders[0].Groups[3].Value), due - 5000, due + 5000);
        }
    }
}
