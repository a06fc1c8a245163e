/*
 * Holds one match and builds its player list by parsing each entry of the players array as a
 * separate player JSON string.
 */
using System.Collections.Generic;
using System;

public class BDArenaMatchData
{
	public BDArenaMatchData(){}
		
	public BDArenaMatchData(string json) 
	{
		Dictionary<string, System.Object> results = MiniJSON.Json.Deserialize(json) as Dictionary<string,System.Object>;
		matchId = Convert.ToInt32(results["matchId"]);
		tableId = Convert.ToString(results["tableId"]);
		tableReferenceName = Convert.ToString(results["tableReferenceName"]);
		// param is the only optional key and stays null when it is absent.
		if(results.ContainsKey("param")){
			param = Convert.ToString(results["param"]);
        }
		maxPlayers = Convert.ToInt32(results["maxPlayers"]);
		List<System.Object> playersJson = results ["players"] as List<System.Object>;
        players = new List<BDArenaPlayerData>();
        // Each array element is cast to string, so the players array must hold JSON strings rather
        // than nested objects, or the cast throws InvalidCastException.
        foreach (string playerJson in playersJson)
        {
            BDArenaPlayerData player = new BDArenaPlayerData(playerJson);
            players.Add (player);
		}
	}
		
	public int matchId{ get; set; }
	public string tableId{ get; set; }
	public string tableReferenceName{ get; set; }
	public string param{ get; set; }
	public int maxPlayers{ get; set; }
	public List<BDArenaPlayerData> players{ get; set; }
}
