/*
 * Describes an error with a numeric code, a description and optional details, filled from a JSON
 * object string.
 */
using System.Collections.Generic;
using System;

public class BDArenaError
{
	public BDArenaError(){}

	public BDArenaError(string json) 
	{
		Dictionary<string, System.Object> results = MiniJSON.Json.Deserialize(json) as Dictionary<string,System.Object>;
		code = Convert.ToInt32(results["code"]);
		description = Convert.ToString(results["description"]);
		// details is optional: when the key is absent it becomes an empty string, never null,
		// while code and description are required.
		if(results.ContainsKey("details")){
			details = Convert.ToString(results["details"]);
		}else{
			details = string.Empty;
		}
	}

	public int code{ get; set; }
	public string description{ get; set; }
	public string details{ get; set; }
}
