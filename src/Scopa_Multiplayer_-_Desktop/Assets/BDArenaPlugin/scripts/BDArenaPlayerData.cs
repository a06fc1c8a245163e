/*
 * Holds one player's identity, profile and device details, filled from a JSON object string. The
 * auid read here is the int id that the connector wrappers use to address players.
 */
using System.Collections.Generic;
using System;

#pragma warning disable 0219

public class BDArenaPlayerData
{
	public BDArenaPlayerData(){}
		
	public BDArenaPlayerData(string json) 
	{
		// Keys checked with ContainsKey below are optional and leave their properties null when
		// absent. Every other key is required and throws KeyNotFoundException if it is missing.
		Dictionary<string, System.Object> results = MiniJSON.Json.Deserialize(json) as Dictionary<string,System.Object>;

		auid = Convert.ToInt32(results["auid"]);
		nickname = Convert.ToString(results["nickname"]);
		if(results.ContainsKey("accessToken")){
			accessToken = Convert.ToString(results["accessToken"]);
        }
        if (results.ContainsKey("email")){
			email = Convert.ToString(results["email"]);
		}
		gender = Convert.ToString(results["gender"]);
		// dateOfBirth is read as a whole number, not as a date. A JSON null here becomes 0 through
		// Convert.ToInt32.
		dateOfBirth = Convert.ToInt32(results["dateOfBirth"]);
		age = Convert.ToInt32(results["age"]);
		registered = Convert.ToBoolean(results["registered"]);

		if (results.ContainsKey("avatarImageOriginalUrl")){
			avatarImageOriginalUrl = Convert.ToString(results["avatarImageOriginalUrl"]);
		}
		if(results.ContainsKey("avatarImageThumbUrl")){
			avatarImageThumbUrl = Convert.ToString(results["avatarImageThumbUrl"]);
		}
		deviceModel = Convert.ToString(results["deviceModel"]);
		deviceSystemName = Convert.ToString(results["deviceSystemName"]);
		deviceSystemVersion = Convert.ToString(results["deviceSystemVersion"]);
	}
		
	public int auid {get; set;}
	public string accessToken {get; set;}
	public string nickname {get; set;}
	public string email {get; set;}
	public string gender {get; set;}
	public int dateOfBirth {get; set;}
	public int age {get; set;}
	public string avatarImageOriginalUrl{ get; set; }
	public string avatarImageThumbUrl{ get; set; }
	public bool registered {get; set;}
	public string deviceModel {get; set;}
	public string deviceSystemName {get; set;}
	public string deviceSystemVersion {get; set;}
}
