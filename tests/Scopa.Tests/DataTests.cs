/*
 * Runs the game's data layer against a local DynamoDB server. Each test builds the start with
 * StartManagers and waits until the sync and user managers are ready. It then drives SyncManager,
 * UsersManager and IAPDBManager through their callbacks, with Await turning a callback into a
 * result and Until polling a condition. Records are keyed by this test's device id or by ids built
 * from it, so rows from other tests do not mix in. The last test points Common at a server that is
 * already stopped and then restores the endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using Amazon.DynamoDBv2.DataModel;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using Daltebex.Dynamo;
using Scopa.Host;
using UnityEngine;
using VelteVio;
using Xunit;

namespace Scopa.Tests
{
    /// <summary>
    /// Users, scores, social links, purchases and push on DynamoDB (dynalite), through SyncManager and the game's managers,
    /// from the start that the host builds, with a frame loop.
    /// </summary>
    public class DataTests : DynamoTest
    {
        /// <summary>
        /// The leaderboard that these tests' scores are sent to and read from.
        /// </summary>
        const string SP = "Single Player Production";

        /// <summary>
        /// Gives the start an empty tournaments list that expires a day from now.
        /// </summary>
        public DataTests(Dynalite dynalite) : base(dynalite)
        {
            BetterPrefs.SetDateTime("TournamentExpiry", DateTime.Now.AddDays(1));
            BetterPrefs.SetString("TournamentsList", "{\"tournaments\":[]}");
        }

        // The start: the Managers scene loads (or creates) the user.
        static void StartManagers()
        {
            Scenes.BuildStart();
            // Readiness also requires a loaded or created user and loaded purchases.
            Assert.True(Until(() => SyncManager.Ready && UsersManager.Me != null && IAPDBManager.LoadedUser));
        }

        internal static void SaveEntry(string id, string leaderboard, long score)
        {
            // Writes a leaderboard row straight to the store, dated now and bypassing SyncManager;
            // a null Exception means the save succeeded.
            var entry = new LeaderboardEntry { id = id, le = leaderboard, sco = score, dat = DateTime.Now.ToTimeStamp(), Name = id, Pic = "-" };
            Assert.Null(Await<AmazonDynamoDBResult>(cb => Common.context.SaveAsync(entry, r => cb(r))).Exception);
        }

        [Fact]
        public void A_new_user_is_created_at_start_and_its_purchases_are_loaded()
        {
            StartManagers();

            // A new user's id is the device id, and its nickname is "Player " plus the first 8
            // characters of that id.
            Assert.Equal(device, SyncManager.MyUsername);
            StorageUser online = Await<Dictionary<string, StorageUser>>(cb => UsersManager.GetUsers(new List<string> { device }, cb))[device];
            // usePHP stays false while DynamoDB answers.
            Assert.False(Common.usePHP);
            Assert.Equal(device, online.id);
            Assert.Equal("Player " + device.Substring(0, 8), online.Nickname);
            Assert.False(IAPDBManager.IsPaidUser);
        }

        [Fact]
        public void Scores_sent_after_matches_add_up_and_come_back_in_the_all_time_leaderboard_in_score_order()
        {
            StartManagers();
            // Rows above and below the player's total show where it lands on the board.
            SaveEntry("top-" + device, SP, 1000000);
            SaveEntry("low-" + device, SP, 1);

            // The scores 11 and 7 must add up to 18, both in scoreAll and on the board.
            Assert.True(Await<bool>(cb => SyncManager.SendScore(SP, 11, cb)));
            Assert.True(Await<bool>(cb => SyncManager.SendScore(SP, 7, cb)));
            List<LeaderboardElement> board = Await<List<LeaderboardElement>>(cb => SyncManager.GetScores(SP, cb, 1000, LeaderboardType.Normal));

            Assert.Equal(18, LeaderboardsManager.MyScores[SP].scoreAll);
            Assert.Equal(board.Select(e => e.score).OrderByDescending(s => s), board.Select(e => e.score));
            // Only ids ending in this device are compared, since the board can hold other rows;
            // 1000000 > 18 > 1 gives this order.
            Assert.Equal(new[] { "top-" + device, device, "low-" + device }, board.Select(e => e.id).Where(i => i.EndsWith(device)));
            Assert.Equal(18, board.Single(e => e.id == device).score);
        }

        [Fact]
        public void The_friends_leaderboard_holds_the_buddies_found_through_their_social_ids()
        {
            StartManagers();
            var ann = new SocialProfile(SocialNetwork.Facebook, "ann" + device, "Ann", "-");
            var bob = new SocialProfile(SocialNetwork.Twitter, "bob" + device, "Bob", "-");
            // Maps each social profile to a user id that then gets its own leaderboard row; eve's
            // row has no mapping.
            Assert.True(Await<bool>(cb => UsersManager.AddSocialMapping(ann, cb, "u-ann" + device)));
            Assert.True(Await<bool>(cb => UsersManager.AddSocialMapping(bob, cb, "u-bob" + device)));
            SaveEntry("u-ann" + device, SP, 40);
            SaveEntry("u-bob" + device, SP, 90);
            SaveEntry("u-eve" + device, SP, 70);
            Assert.True(Await<bool>(cb => SyncManager.SendScore(SP, 50, cb)));

            bool added = false;
            // The third profile has no mapping; the callback sets added once the buddies are
            // resolved.
            SyncManager.AddSocialNetworkBuddies(new List<SocialProfile> { ann, bob, new SocialProfile(SocialNetwork.Facebook, "nobody", "N", "-") }, () => added = true);
            Assert.True(Until(() => added));
            var ids = SyncManager.Buddies.Where(b => b.score > 0).Select(b => b.id).ToList();
            ids.Add(SyncManager.MyUsername);
            List<LeaderboardElement> board = Await<List<LeaderboardElement>>(cb => SyncManager.GetScoreByUsers(SP, ids, cb, 10));

            // Exactly two buddies, with scores 1 and 2: ann and bob, without the unmapped profile.
            Assert.Equal(new long[] { 1, 2 }, SyncManager.Buddies.Select(b => b.score).OrderBy(s => s));
            // Scores 90, 50 and 40 give bob, this user, ann; eve's 70 is left out because her id
            // is not among those asked for.
            Assert.Equal(new[] { "u-bob" + device, device, "u-ann" + device }, board.Select(e => e.id));
        }

        [Fact]
        public void A_linked_social_network_is_found_again_by_its_id_and_unlinked()
        {
            StartManagers();
            var fb = new SocialProfile(SocialNetwork.Facebook, "fb" + device, "Ann", "http://pic");

            // Linking a network unknown to the store gives a new id; the wait lets the user reload
            // under it.
            Assert.Equal(DynamoAddSocialNetwork.RESULT_SUCCESS_NEW_ID, Await<int>(cb => SyncManager.AddSocialNetwork(fb.network, fb.ID, fb.name, fb.pic, cb)));
            Assert.True(Until(() => SyncManager.Ready && UsersManager.Me.id == SyncManager.MyUsername));
            string linked = SyncManager.MyUsername;

            Assert.StartsWith(device + "_", linked);
            Assert.Equal(linked, Await<StorageUser>(cb => UsersManager.GetUserFromSocial(fb, cb)).id);
            Assert.Equal(linked, Await<Dictionary<SocialProfile, string>>(cb => UsersManager.GetApp42IDsFromSocial(new List<SocialProfile> { fb }, cb))[fb]);

            // Unlinking reuses the device id, so the user is reloaded under it along with its
            // purchases.
            Assert.Equal(DynamoRemoveSocialNetwork.RESULT_SUCCESS_REUSE_ID, Await<int>(cb => SyncManager.RemoveSocialNetwork(SocialNetwork.Facebook, cb)));

            Assert.Equal(device, SyncManager.MyUsername);
            Assert.False(SyncManager.LoggedOneSN);
            Assert.True(Until(() => UsersManager.Me != null && UsersManager.Me.id == device && IAPDBManager.LoadedUser));
            Assert.Null(Await<StorageUser>(cb => UsersManager.GetUserFromSocial(fb, cb)));
            // The lookup is polled until the mapping is gone.
            Assert.True(Until(() => Await<Dictionary<SocialProfile, string>>(cb => UsersManager.GetApp42IDsFromSocial(new List<SocialProfile> { fb }, cb)).Count == 0));
            // A second unlink finds no network to remove.
            Assert.Equal(DynamoRemoveSocialNetwork.RESULT_FAIL_SN_NOT_FOUND, Await<int>(cb => SyncManager.RemoveSocialNetwork(SocialNetwork.Facebook, cb)));
        }

        [Fact]
        public void Linking_a_social_id_of_another_account_merges_this_device_into_it_with_the_better_statistics()
        {
            string other = "other" + device;
            // Another account already holds this Facebook id, with one other device and 7 games
            // against the 2 stored on this device.
            var online = new StorageUser(other) { si1 = "fb" + other, Social1Name = "Ann", Social1Pic = "-", Social1Devices = new List<string> { "phone" } };
            online.Statistics[Statistics.INDEX_SinglePlayed2p] = 7;
            BetterPrefs.SetInt("SinglePlayed2p", 2);
            StartManagers();
            Assert.True(Await<bool>(cb => UsersManager.SaveUser(online, cb)));

            // Linking that id merges this device into the existing account instead of making a new
            // id.
            Assert.Equal(DynamoAddSocialNetwork.RESULT_SUCCESS_MERGE_ONLINE, Await<int>(cb => SyncManager.AddSocialNetwork(SocialNetwork.Facebook, online.si1, "Ann", "-", cb)));

            Assert.Equal(other, SyncManager.MyUsername);
            // The higher count, 7, is kept.
            Assert.Equal(7, StatisticsManager.MyStatistics.SinglePlayed2p);
            Assert.Equal(new[] { device, "phone" }, Await<StorageUser>(cb => UsersManager.GetUser(other, cb)).Social1Devices.OrderBy(d => d[0]));
            // The device's own record is deleted after the merge; it is polled until the read
            // gives null.
            Assert.True(Until(() => Await<StorageUser>(cb => UsersManager.GetUser(device, cb)) == null));
        }

        [Fact]
        public void A_purchase_is_recorded_for_the_device_and_read_back()
        {
            StartManagers();

            Assert.True(Await<bool>(cb => IAPDBManager.AddPurchase("n15", 30, cb)));
            // The pref named by FALLBACK_PREF is removed before reloading, so the pack and ad-free
            // state below must come from the device's stored record.
            BetterPrefs.DeleteKey(IAPDBManager.FALLBACK_PREF);
            IAPDBManager.LoadData(new List<string> { device });
            Assert.True(Until(() => IAPDBManager.LoadedUser));

            Assert.True(IAPDBManager.UserHasPack("n15"));
            // Thirty ad-free days from now leave ads disabled.
            Assert.True(IAPDBManager.AdsDisabled);
        }

        [Fact]
        public void Statistics_and_achievements_are_saved_to_the_user_record_and_read_back()
        {
            StartManagers();
            StatisticsManager.MyStatistics.SinglePlayed2p = 5;
            AchievementsManager.Progress[Achievement.Chat] = 1f;

            SyncManager.SendStatsToStorage();

            // The record is reread until both values appear; GetValueOrDefault treats a missing
            // key as 0.
            Assert.True(Until(() =>
            {
                StorageUser u = Await<StorageUser>(cb => UsersManager.GetUser(device, cb));
                return u.Statistics.GetValueOrDefault(Statistics.INDEX_SinglePlayed2p) == 5 && u.Achievements.GetValueOrDefault(Achievement.Chat) == 1f;
            }));
        }

        [Fact]
        public void A_push_invite_goes_to_every_device_endpoint_of_the_friend()
        {
            StartManagers();
            string friend = "friend" + device;
            Assert.True(Await<bool>(cb => UsersManager.AddANRMapping(friend, "arn:android/" + friend, cb)));
            Assert.True(Await<bool>(cb => UsersManager.AddANRMapping(friend, "arn:iOS/" + friend, cb)));
            // Two endpoints are registered for the friend; the recorded requests are cleared under
            // a lock on the list, so only the invite's publishes are counted.
            lock (AmazonSimpleNotificationServiceClient.Requests) AmazonSimpleNotificationServiceClient.Requests.Clear();

            SyncManager.SendPushInvite(new Invite(device, friend, "Ann", "-", 2, false, false));

            Assert.True(Until(() => AmazonSimpleNotificationServiceClient.Requests.Count == 2));
            // Sorted by ARN, the android endpoint comes first; its message holds the invite text,
            // and the iOS one is sent with a json message structure.
            var sent = AmazonSimpleNotificationServiceClient.Requests.Cast<PublishRequest>().OrderBy(r => r.TargetArn).ToList();
            Assert.Equal("arn:android/" + friend, sent[0].TargetArn);
            Assert.Contains("ti invita", sent[0].Message);
            Assert.Equal("json", sent[1].MessageStructure);
        }

        [Fact]
        public void With_the_server_stopped_a_call_fails_through_its_callback_and_the_game_turns_to_PHP()
        {
            // The previous endpoint is restored in finally, so later tests reach a running server
            // again.
            string endpoint = Common.Endpoint;
            try
            {
                // Common.Init runs while this server is up, then the server is disposed, so the
                // calls below reach a stopped server.
                using (var server = new Dynalite())
                {
                    Common.Endpoint = server.Endpoint;
                    Common.Init();
                }
                Threader.Init();

                // The save fails through its callback with false, and the game turns to PHP.
                Assert.False(Await<bool>(cb => UsersManager.SaveUser(new StorageUser(device), cb)));
                Assert.True(Common.usePHP);
            }
            finally { Common.Endpoint = endpoint; }
        }
    }
}
