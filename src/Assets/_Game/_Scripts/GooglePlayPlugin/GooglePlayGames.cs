/*
 * Thin static adapter over PlayGamesClient: each call forwards to the client and, where results
 * come back, converts its player, friend and achievement objects into the game's own simple types
 * or flat callback arguments. The only state kept here is the fixed map from the game's
 * leaderboard names to Play Games ids.
 */
using System;
using System.Collections.Generic;
using GooglePlayServices;

/// <summary>
/// Google Play Games per il gioco: accesso, amici, achievement, classifiche e condivisione sui servizi Play Games
/// </summary>
public static class GooglePlayGames
{
    /// <summary>
    /// Keys are the game's own leaderboard names and values are Play Games ids; only these four
    /// names have a counterpart.
    /// </summary>
    static readonly Dictionary<string, string> leaderboards = new Dictionary<string, string>
    {
        { "Single Player Production", "GPG_LEADERBOARD_SINGLE_PLAYER" },
        { "Multiplayer Production", "GPG_LEADERBOARD_MULTIPLAYER" },
        { "Abbandoni Production", "GPG_LEADERBOARD_ABBANDONI" },
        { "n15", "GPG_LEADERBOARD_N15" }
    };

    /// <summary>
    /// Read from the client's current player each time, not cached.
    /// </summary>
    public static bool IsLoggedIn { get { return PlayGamesClient.Player != null; } }

    public static void Init()
    {
        PlayGamesClient.Initialize();
    }

    /// <summary>
    /// Callback: successo, id (o errore), nome, immagine
    /// </summary>
    public static void Login(Action<bool, string, string, string> callback)
    {
        // On failure the error text goes in the id slot and the name and picture are null.
        PlayGamesClient.SignIn((player, error) =>
        {
            if (player != null)
                callback(true, player.Id, player.DisplayName, player.AvatarUrl);
            else
                callback(false, error, null, null);
        });
    }

    public static void Logout()
    {
        PlayGamesClient.SignOut();
    }

    public static void GetFriends(int circle, Action<List<GooglePlusFriend>> callback)
    {
        // Each loaded player becomes a GooglePlusFriend with id, name and avatar URL, and the
        // callback gets the whole converted list.
        PlayGamesClient.LoadFriends(players => callback(players.ConvertAll(p => new GooglePlusFriend { id = p.Id, name = p.DisplayName, pic = p.AvatarUrl })));
    }

    public static void Share(string text, string link, Action<bool> callback)
    {
        PlayGamesClient.Share(text, link, callback);
    }

    public static void ShowAchievementsUI()
    {
        PlayGamesClient.ShowAchievements();
    }

    /// <summary>
    /// Classifica GPG (null: tutte)
    /// </summary>
    public static void ShowLeaderboardUI(string leaderboard)
    {
        PlayGamesClient.ShowLeaderboard(leaderboard);
    }

    /// <summary>
    /// Id GPG della classifica del gioco, null se non e' su GPG
    /// </summary>
    public static string App42IDtoGPGID(string app42ID)
    {
        string id;
        // The null check comes first because Dictionary.TryGetValue throws on a null key; unknown
        // names also give null.
        return app42ID != null && leaderboards.TryGetValue(app42ID, out id) ? id : null;
    }

    /// <summary>
    /// Callback: classifica, esito (bool)
    /// </summary>
    public static void SendScore(string leaderboard, long score, Action<string, object> callback)
    {
        // A null callback is allowed here; otherwise it gets the leaderboard id and the result
        // boxed as object.
        PlayGamesClient.SubmitScore(leaderboard, score, ok =>
        {
            if (callback != null)
                callback(leaderboard, ok);
        });
    }

    public static void GetAchievements(Action<List<GoogleAchievement>> callback)
    {
        // Each achievement maps to id, unlocked flag and current steps.
        PlayGamesClient.LoadAchievements(list => callback(list.ConvertAll(a => new GoogleAchievement { id = a.Id, unlocked = a.Unlocked, steps = a.CurrentSteps })));
    }

    public static void UnlockAchievement(string id, Action<bool> callback)
    {
        PlayGamesClient.UnlockAchievement(id, callback);
    }

    public static void IncrementAchievement(string id, int steps, Action<bool> callback)
    {
        PlayGamesClient.IncrementAchievement(id, steps, callback);
    }

    public static void RevealAchievement(string id, Action<bool> callback)
    {
        PlayGamesClient.RevealAchievement(id, callback);
    }
}
