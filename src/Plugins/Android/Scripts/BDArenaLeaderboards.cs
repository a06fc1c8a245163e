using UnityEngine;

/// <summary>
/// Class containing references to ArenaConnector's Leaderboards module functionality.
/// </summary>
public class BDArenaLeaderboards : BDArenaAbstractConnector {

	/// <summary>
	/// Calls the server endpoints for getting and returning of all available leaderboards for the app with API key.
	/// </summary>
	public static void GetLeaderboards() {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		// As in the other modules, a missing manager makes every call here a silent no-op.
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaLeaderboardsPlugin");
		payloadClass.CallStatic("getLeaderboards", GetAndroidActivity());
    }

	/// <summary>
	/// Sets the local client's score to the specified leaderboard if the score has a higher value than the last one post but doesn't send the data to the server.
	/// </summary>
	/// <param name="score">The score value.</param>
	/// <param name="toLeaderboardWithId">The unique ID of the targeted leaderboard.</param>
	public static void SetScore(int score, int toLeaderboardWithId) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaLeaderboardsPlugin");
		// Score comes first and leaderboard ID second; both are int, so swapping them compiles and
		// targets the wrong leaderboard.
		payloadClass.CallStatic("setScore", GetAndroidActivity(), score, toLeaderboardWithId);
    }

	/// <summary>
	/// Sets the local client's highscore to the specified leaderboard if the highscore has a higher value than the last one get from the server.
	/// </summary>
	/// <param name="highscore">The highscore value.</param>
	/// <param name="toLeaderboardWithId">The unique ID of the targeted leaderboard.</param>
	public static void SetHighscore(int highscore, int toLeaderboardWithId) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaLeaderboardsPlugin");
		// Same argument order as SetScore; keep both in step with their Java signatures.
		payloadClass.CallStatic("setHighscore", GetAndroidActivity(), highscore, toLeaderboardWithId);
    }

	/// <summary>
	/// Sends all recently set highscores to the server, if the local highscores are larger than the recently get.
	/// </summary>
	/// <param name="score">The score value.</param>
	/// <param name="toLeaderboardWithId">The unique ID of the targeted leaderboard.</param>
	public static void PostScore(int score, int toLeaderboardWithId) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaLeaderboardsPlugin");
		payloadClass.CallStatic("postScore", GetAndroidActivity(), score, toLeaderboardWithId);
    }

	/// <summary>
	/// Gets the array of scores from the specified leaderboard, with start and limit parameters.
	/// </summary>
	/// <param name="leaderboardId">The unique ID of the leaderboard to be targeted.</param>
	/// <param name="start">Start index from which the leaderboard entries will be returned.</param>
	/// <param name="limit">Limit of entries to be returned.</param>
	public static void GetScoreForLeaderboardWithId(int leaderboardId, int start, int limit) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaLeaderboardsPlugin");
		// Start and limit are forwarded unchecked. For example, start 20 with limit 10 asks for at
		// most ten entries beginning at index 20. Negative values are not rejected here.
		payloadClass.CallStatic("getScoreForLeaderboardWithId", GetAndroidActivity(), leaderboardId, start, limit);
    }
	
	/// <summary>
	/// Retrieves the player's score entry for a leaderboard with his unique ID.
	/// </summary>
	/// <param name="auid">The unique ID of the player's.</param>
	/// <param name="leaderboardId">The unique ID of the leaderboard to be targeted.</param>
	public static void GetScoreForPlayerWithAuid(int auid, int leaderboardId) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaLeaderboardsPlugin");
		// Here auid precedes leaderboardId, unlike the ID-last order of SetScore and PostScore;
		// both are int, so a swap still compiles.
		payloadClass.CallStatic("getScoreForPlayerWithAuid", GetAndroidActivity(), auid, leaderboardId);
    }
	
}
