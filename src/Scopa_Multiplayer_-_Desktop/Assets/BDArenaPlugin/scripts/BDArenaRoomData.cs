/*
 * Holds a room's name and player count, read from a JSON object string, plus an optional param.
 */
using System.Collections.Generic;
using System;

public class BDArenaRoomData
{
	public BDArenaRoomData(){}
		
	public BDArenaRoomData(string json) 
	{
		Dictionary<string, System.Object> results = MiniJSON.Json.Deserialize(json) as Dictionary<string,System.Object>;
		name = Convert.ToString(results["name"]);
		numberOfPlayers = Convert.ToInt32(results["numberOfPlayers"]);
		// param is left null when the key is absent, while name and numberOfPlayers are required.
		if(results.ContainsKey("param")){
			param = Convert.ToString(results["param"]);
		}
	}
		
	public string name{ get; set; }
	
	public int numberOfPlayers{ get; set; }

	public string param{ get; set; }
}
