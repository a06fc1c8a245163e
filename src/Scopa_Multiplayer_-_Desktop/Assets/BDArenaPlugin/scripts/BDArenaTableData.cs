/*
 * Holds one table's ids, capacity, current registration count and whether this player is already
 * registered, read from a JSON object string.
 */
using System.Collections.Generic;
using System;

public class BDArenaTableData
{
	public BDArenaTableData(){}

	public BDArenaTableData(string json) 
	{
		Dictionary<string, System.Object> results = MiniJSON.Json.Deserialize(json) as Dictionary<string,System.Object>;
		// tableId is a string, which matches the string table ids that BDArenaPlay sends to Java.
		tableId = Convert.ToString(results["tableId"]);
		symbolicName = Convert.ToString(results["symbolicName"]);
		referenceName = Convert.ToString(results["referenceName"]);
		maxPlayers = Convert.ToInt32(results["maxPlayers"]);
		registeredPlayers = Convert.ToInt32(results["registeredPlayers"]);
		alreadyRegistered = Convert.ToBoolean(results["alreadyRegistered"]);
		// Only param is optional and stays null when absent; every other key throws
		// KeyNotFoundException if it is missing.
		if(results.ContainsKey("param")){
			param = Convert.ToString(results["param"]);
		}
	}
		
	public string tableId{ get; set; }
	public string symbolicName{ get; set; }
	public string referenceName{ get; set; }
	public int maxPlayers{ get; set; }
	public int registeredPlayers{ get; set; }
	public bool alreadyRegistered{ get; set; }
	public string param{ get; set; }
}
