/*
 * Holds one leaderboard score together with the player who set it.
 */
using System.Collections.Generic;
using System;

public class BDArenaScoreData
{
	public BDArenaScoreData() {}

	public BDArenaScoreData(string json) 
	{
		Dictionary<string, System.Object> results = MiniJSON.Json.Deserialize(json) as Dictionary<string,System.Object>;
		leaderboardId = Convert.ToInt32(results["id"]);
		score = Convert.ToInt32(results["score"]);
		// The playerData value is converted to a string and parsed again, so that key must hold
		// the player's JSON as a string.
		playerData = new BDArenaPlayerData(Convert.ToString(results["playerData"]));
	}

	public int leaderboardId{ get; set; }
	public int score{ get; set; }
	public BDArenaPlayerData playerData { get; set; }
}
