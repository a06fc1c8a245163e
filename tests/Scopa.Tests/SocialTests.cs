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
using Prime31;
using Scopa.Host;
using SimpleJSON;
using UnityEngine;
using VelteVio;
using Xunit;

namespace Scopa.Tests
{
    /// <summary>
    /// Social login and friends, unlinking, sharing, push invites and local reminders, through the UI's handlers,
    /// SocialManager and SocialCommon, on the Facebook, Twitter, SNS and Android bridge stand-ins and dynalite.
    /// Google Play Games sign-in is left untested here (its wrapper is another issue's).
    /// </summary>
    public class SocialTests : DynamoTest, IDisposable
    {

        public SocialTests(Dynalite dynalite) : base(dynalite)
        {
            BetterPrefs.SetDateTime("TournamentExpiry", DateTime.Now.AddDays(1));
            BetterPrefs.SetString("TournamentsList", "{\"tournaments\":[]}");
            Program.ReturningPlayer();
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
            TwitterManager.loginSucceededEvent = TwitterManager.loginFailedEvent = TwitterManager.requestDidFailEvent = null;
            TwitterManager.requestDidFinishEvent = null;
            lock (AmazonSimpleNotificationServiceClient.Requests) AmazonSimpleNotificationServiceClient.Requests.Clear();
        }

        // The match scenes with the Managers scene's push and social managers; the user is ready.
        static void StartScenes()
        {
            Threader.Init();
            Scenes.BuildMatch();
            Transform ms = GameObject.Find("Managers").transform;
            foreach (Type t in new[] { typeof(PushManager), typeof(SocialManager) })
                new GameObject(t.Name).AddComponent(t).transform.parent = ms;
            Assert.True(Until(() => SyncManager.Ready && UsersManager.Me != null && UIManager.menuReady));
        }



        // Ann taps the network's button in Settings; of her friends there Bob plays Scopa (his id is mapped to his user), Eve doesn't.
        void LogIn(SocialNetwork network)
        {
            StartScenes();
            MultiplayerCardUI.Instances = new List<MultiplayerCardUI>();  // the main menu's multiplayer card has woken
            string ann = "ann" + device, bob = "bob" + device;
            Assert.True(Await<bool>(cb => UsersManager.AddSocialMapping(new SocialProfile(network, bob, "Bob", "-"), cb, "u-" + bob)));
            FB.LoginUserId = ann;
            FB.GraphAnswers["/me?fields=name,picture,gender"] = "{\"name\":\"Ann Rossi\",\"gender\":\"female\",\"picture\":{\"data\":{\"url\":\"http://pic/ann\"}}}";
            FB.GraphAnswers["/me/friends?fields=picture,id,name"] = "{\"data\":[{\"id\":\"" + bob + "\",\"name\":\"Bob\",\"picture\":{\"data\":{\"url\":\"-\"}}},"
                + "{\"id\":\"eve\",\"name\":\"Eve\",\"picture\":{\"data\":{\"url\":\"-\"}}}]}";
            TwitterCombo.LoginUsername = "ann";
            TwitterCombo.Answers["/1.1/account/verify_credentials.json"] = "{\"id_str\":\"" + ann + "\",\"name\":\"Ann Rossi\",\"profile_image_url\":\"http://pic/ann\"}";
            TwitterCombo.Answers["/1.1/friends/list.json"] = "{\"users\":[{\"id_str\":\"" + bob + "\",\"name\":\"Bob\",\"profile_image_url\":\"-\"},"
                + "{\"id_str\":\"eve\",\"name\":\"Eve\",\"profile_image_url\":\"-\"}],\"next_cursor\":0}";

            if (network == SocialNetwork.Facebook) UIManager.Instance.FacebookLogin();
            else UIManager.Instance.TwitterLogin();

            Assert.NotNull(UIManager.GetSpinner(UIManager.SN_LOGIN_SPINNER_ID));
            Assert.True(Until(() => SocialManager.GotBuddies && UIManager.GetSpinner(UIManager.SN_LOGIN_SPINNER_ID) == null));
        }

        [Theory]
        [InlineData(SocialNetwork.Facebook)]
        [InlineData(SocialNetwork.Twitter)]
        public void A_login_links_the_profile_to_the_user_and_adds_the_friends_who_play_to_the_buddies(SocialNetwork network)
        {
            LogIn(network);

            SocialProfile ann = SyncManager.GetLocalProfile(network);
            Assert.Equal(("ann" + device, "Ann Rossi", "http://pic/ann"), (ann.ID, ann.name, ann.pic));
            Assert.StartsWith(device + "_", SyncManager.MyUsername);
            Assert.Equal(SyncManager.MyUsername, Await<StorageUser>(cb => UsersManager.GetUserFromSocial(ann, cb)).id);
            LeaderboardElement bob = Assert.Single(SyncManager.Buddies);
            Assert.Equal(("u-bob" + device, "Bob", (long)network), (bob.id, bob.name, bob.score));
        }

        [Fact]
        public void Unlinking_Facebook_from_Settings_logs_out_goes_back_to_the_device_user_and_drops_its_friends()
        {
            LogIn(SocialNetwork.Facebook);
            foreach (string o in new[] { UIElements.Portrait, UIElements.Landscape })
            {
                var popup = new GameObject("Confirmation");
                popup.SetActive(false);
                popup.transform.parent = UIElements.Popups.Find(o);
                popup.AddComponent<ConfirmationPopup>();
                new GameObject("Question").AddComponent<UILabel>().transform.parent = popup.transform;
            }

            UIManager.Instance.FacebookLogin();
            UIElements.Confirmations[0].YesClick();

            Assert.True(Until(() => SyncManager.MyUsername == device && UIManager.GetSpinner(UIManager.REMOVE_SOCIAL_SPINNER_ID) == null && SocialManager.GotBuddies));
            Assert.False(FB.IsLoggedIn);
            Assert.False(SyncManager.LoggedOneSN);
            Assert.Empty(SyncManager.Buddies);
            Assert.Null(Await<StorageUser>(cb => UsersManager.GetUserFromSocial(new SocialProfile(SocialNetwork.Facebook, "ann" + device, "Ann Rossi", "-"), cb)));
        }

        [Fact]
        public void A_Facebook_friend_is_invited_by_push_at_the_endpoint_of_their_device()
        {
            LogIn(SocialNetwork.Facebook);
            LeaderboardElement bob = SyncManager.Buddies[0];
            Assert.True(Await<bool>(cb => UsersManager.AddANRMapping(bob.id, "arn:android/" + bob.id, cb)));

            SyncManager.SendPushInvite(new Invite(SyncManager.MyUsername, bob.id, SocialManager.FacebookName, SocialManager.FacebookPic, 2, false, false));

            Assert.True(Until(() => AmazonSimpleNotificationServiceClient.Requests.Count == 1));
            var sent = (PublishRequest)AmazonSimpleNotificationServiceClient.Requests[0];
            Assert.Equal("arn:android/" + bob.id, sent.TargetArn);
            JSONNode message = JSON.Parse(sent.Message);
            Assert.Equal(("Ann Rossi ti invita a giocare a Scopa!", SyncManager.MyUsername, bob.id), (message["alert"].Value, message["f"].Value, message["t"].Value));
        }

        [Fact]
        public void A_result_is_shared_on_Facebook_and_Twitter_with_the_text_of_the_share_popup()
        {
            StartScenes();
            foreach (string o in new[] { UIElements.Portrait, UIElements.Landscape })
                new GameObject("Text Area").AddComponent<UIInput>().transform.parent = UIElements.Popups.Find(o + "/Share/Frame");
            UnityEngine.Random.InitState(7);
            Match m = Program.Play(2, false);
            FB.LoginUserId = "ann";
            FB.GraphAnswers["/ann/feed"] = "{\"id\":\"post-1\"}";
            TwitterCombo.LoginUsername = "ann";
            TwitterCombo.Answers["/1.1/statuses/update.json"] = "{\"id_str\":\"tweet-1\"}";

            UIManager.Instance.OpenShareWindow();
            Assert.True(Until(() => UIElements.ShareInputs[0].value.Length > 0));
            UIManager.Instance.ShareActivateFB();
            UIManager.Instance.ShareActivateTwitter();
            Assert.True(Until(() => BetterPrefs.GetBool("ShareFB", false) && BetterPrefs.GetBool("ShareTwitter", false)));
            string text = UIElements.ShareInputs[1].value;
            UIManager.Instance.OnShareSubmit();

            Assert.True(Until(() => UIElements.Toasts[0].text == LocalizationManager.GetString("toast_shareok")));
            Assert.StartsWith("Ho fatto " + m.Me.GetTeam().Points + " punti a #Scopa! ", text);
            Assert.EndsWith(" #VelteVio", text);
            Assert.Contains(FB.Calls, c => c.StartsWith("API POST /ann/feed {\"message\":\"" + text + "\","));
            Assert.Contains("postStatusUpdate " + text + " https://game.example/download", TwitterCombo.Calls);
        }

        [Fact]
        public void Pausing_the_app_schedules_the_reminders_at_the_usual_opening_time_with_the_first_name()
        {
            DateTime tomorrow = DateTime.Now.AddDays(1);
            BetterPrefs.SetString(tomorrow.DayOfWeek.ToString().Substring(0, 2) + "Tt", "20:00");
            BetterPrefs.SetString("Nickname", "Anna Bianchi");
            new GameObject("Social Manager").AddComponent<SocialManager>();

            EngineLoop.SendApplicationPause(true);

            const string plugin = "com.VelteVio.VelteVioNotifications.LocalNotifications.";
            var calls = AndroidJavaObject.Calls.Where(c => c.StartsWith(plugin + "cancel") || c.StartsWith(plugin + "schedule")).ToList();
            Assert.Equal(new[] { 0, 1, 2, 3 }.Concat(Enumerable.Range(1111, 40)).Select(i => plugin + "cancel(" + i + ")"), calls.Take(44));
            var reminders = calls.Skip(44).Select(c => Regex.Match(c, @"schedule\((\d+), (.*), (\d+), False\)$")).Where(r => r.Groups[1].Value.StartsWith("11")).ToList();
            Assert.Equal(new[] { "1111", "1112", "1113", "1114", "1115" }, reminders.Select(r => r.Groups[1].Value));
            JSONNode first = JSON.Parse(reminders[0].Groups[2].Value);
            Assert.Equal(("Scopa", "1", "3"), (first["title"].Value, first["data"].Value, first["type"].Value));
            Assert.StartsWith("Anna! ", first["message"].Value);
            double due = (tomorrow.Date.AddHours(19.5) - DateTime.Now).TotalMilliseconds;
            Assert.InRange(long.Parse(reminders[0].Groups[3].Value), due - 5000, due + 5000);
        }
    }
}
