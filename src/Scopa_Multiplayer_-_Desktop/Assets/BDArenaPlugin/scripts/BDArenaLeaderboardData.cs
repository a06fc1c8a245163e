/*
 * Holds a leaderboard's int id and title, read from the required id and title keys of a JSON
 * object string.
 */
using System.Collections.Generic;
using System;

#pragma warning disable 0219

public class BDArenaLeaderboardData
{
	public BDArenaLeaderboardData(){}
	
	public BDArenaLeaderboardData(string json) 
	{
		Dictionary<string, System.Object> results = MiniJSON.Json.Deserialize(json) as Dictionary<string,System.Object>;
		leaderboardId = Convert.ToInt32(results["id"]);
		leaderboardTitle = Convert.ToString(results["title"]);
	}

	public int leaderboardId{ get; set; }
	public string leaderboardTitle{ get; set; }
}
