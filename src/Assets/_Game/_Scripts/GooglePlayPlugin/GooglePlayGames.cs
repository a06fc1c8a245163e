using System;
using System.Collections.Generic;

public static class GooglePlayGames
{
    public static bool IsLoggedIn { get { throw new NotImplementedException(); } }
    public static void Init() { throw new NotImplementedException(); }
    public static void Login(Action<bool, string, string, string> callback) { throw new NotImplementedException(); }
    public static void Logout() { throw new NotImplementedException(); }
    public static void GetFriends(int circle, Action<List<GooglePlusFriend>> callback) { throw new NotImplementedException(); }
    public static void Share(string text, string link, Action<bool> callback) { throw new NotImplementedException(); }
    public static void ShowAchievementsUI() { throw new NotImplementedException(); }
    public static void ShowLeaderboardUI(string leaderboard) { throw new NotImplementedException(); }
    public static string App42IDtoGPGID(string app42ID) { throw new NotImplementedException(); }
    public static void SendScore(string leaderboard, long score, Action<string, object> callback) { throw new NotImplementedException(); }
    public static void GetAchievements(Action<List<GoogleAchievement>> callback) { throw new NotImplementedException(); }
    public static void UnlockAchievement(string id, Action<bool> callback) { throw new NotImplementedException(); }
    public static void IncrementAchievement(string id, int steps, Action<bool> callback) { throw new NotImplementedException(); }
    public static void RevealAchievement(string id, Action<bool> callback) { throw new NotImplementedException(); }
}
