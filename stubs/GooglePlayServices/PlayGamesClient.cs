// Stands in for Google Play Games services on the device (sign-in, friends, achievements, leaderboards, share): no Google here;
// it answers with the account and the server state that the run or the test set, changes that state as asked, and records the calls.
using System;
using System.Collections.Generic;

namespace GooglePlayServices
{
    public class PlayGamesPlayer
    {
        public string Id, DisplayName, AvatarUrl;
    }

    public class PlayGamesAchievement
    {
        public string Id;
        public int TotalSteps;   // 0: unlocked at once
        public int CurrentSteps;
        public bool Unlocked, Revealed;
    }

    public static class PlayGamesClient
    {
        // Control: the account a sign-in is granted as (null: the player cancels), the player's friends, whether a share is
        // posted; the server's achievements (by id) and the player's best score per leaderboard.
        public static PlayGamesPlayer Account;
        public static readonly List<PlayGamesPlayer> Friends = new List<PlayGamesPlayer>();
        public static bool SharePosted;
        public static readonly Dictionary<string, PlayGamesAchievement> Achievements = new Dictionary<string, PlayGamesAchievement>();
        public static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
        public static readonly List<string> Calls = new List<string>();

        public static PlayGamesPlayer Player { get; private set; }

        public static void Clear()
        {
            Account = Player = null;
            SharePosted = false;
            Friends.Clear();
            Achievements.Clear();
            Scores.Clear();
            Calls.Clear();
        }

        public static void Initialize() { Calls.Add("Initialize"); }

        /// <summary>
        /// The callback runs inside the call with Account as the player, or with null and
        /// "SIGN_IN_CANCELLED". No sign-in UI is shown, whereas the service answers only after the
        /// player finishes signing in.
        /// </summary>
        public static void SignIn(Action<PlayGamesPlayer, string> callback)
        {
            Calls.Add("SignIn");
            Player = Account;
            callback(Player, Player == null ? "SIGN_IN_CANCELLED" : null);
        }

        public static void SignOut()
        {
            Calls.Add("SignOut");
            Player = null;
        }

        public static void LoadFriends(Action<List<PlayGamesPlayer>> callback)
        {
            Calls.Add("LoadFriends");
            callback(Player == null ? new List<PlayGamesPlayer>() : new List<PlayGamesPlayer>(Friends));
        }

        public static void LoadAchievements(Action<List<PlayGamesAchievement>> callback)
        {
            Calls.Add("LoadAchievements");
            callback(Player == null ? new List<PlayGamesAchievement>() : new List<PlayGamesAchievement>(Achievements.Values));
        }

        public static void UnlockAchievement(string id, Action<bool> callback)
        {
            Change("Unlock " + id, id, callback, a => { a.CurrentSteps = a.TotalSteps; a.Unlocked = true; });
        }

        public static void IncrementAchievement(string id, int steps, Action<bool> callback)
        {
            Change("Increment " + id + " " + steps, id, callback, a =>
            {
                a.CurrentSteps = Math.Min(a.TotalSteps, a.CurrentSteps + steps);
                a.Unlocked |= a.TotalSteps > 0 && a.CurrentSteps == a.TotalSteps;
            });
        }

        public static void RevealAchievement(string id, Action<bool> callback)
        {
            Change("Reveal " + id, id, callback, a => a.Revealed = true);
        }

        // An unknown id, or no signed-in player, fails.
        static void Change(string call, string id, Action<bool> callback, Action<PlayGamesAchievement> change)
        {
            Calls.Add(call);
            PlayGamesAchievement a = null;
            bool ok = Player != null && id != null && Achievements.TryGetValue(id, out a);
            if (ok)
            {
                change(a);
                a.Revealed |= a.Unlocked;
            }
            if (callback != null) callback(ok);
        }

        public static void SubmitScore(string leaderboardId, long score, Action<bool> callback)
        {
            Calls.Add("SubmitScore " + leaderboardId + " " + score);
            bool ok = Player != null && leaderboardId != null;
            long best;
            if (ok && (!Scores.TryGetValue(leaderboardId, out best) || score > best)) Scores[leaderboardId] = score;
            if (callback != null) callback(ok);
        }

        /// <summary>
        /// No UI opens: showing achievements or a leaderboard only records the call.
        /// </summary>
        public static void ShowAchievements() { Calls.Add("ShowAchievements"); }

        public static void ShowLeaderboard(string leaderboardId) { Calls.Add("ShowLeaderboard " + (leaderboardId ?? "all")); }

        public static void Share(string text, string link, Action<bool> callback)
        {
            Calls.Add("Share " + text + " " + link);
            if (callback != null) callback(Player != null && SharePosted);
        }
    }
}
