/*
 * Holds one achievement and can fill itself from a JSON object string parsed with MiniJSON.
 */
using System.Collections.Generic;
using System;

#pragma warning disable 0219

public class BDArenaAchievementData
{
	public BDArenaAchievementData(){}
		
	public BDArenaAchievementData(string json) 
	{
		// Every key read below is required, and a missing key throws KeyNotFoundException. Text
		// that is not a JSON object leaves results null, so the first read throws
		// NullReferenceException.
		Dictionary<string, System.Object> results = MiniJSON.Json.Deserialize(json) as Dictionary<string,System.Object>;
		achievementId = Convert.ToInt32(results["id"]);
		percentComplete = Convert.ToDouble(results["percent"]);
		points = Convert.ToInt32(results["points"]);
		achievementTitle = Convert.ToString(results["title"]);
		achievementDescription = Convert.ToString(results["description"]);
		achievementImageUrl = Convert.ToString(results["imageUrl"]);
	}

	public int achievementId{ get; set; }
	public double percentComplete{ get; set; }
	public int points{ get; set; }
	public string achievementTitle{ get; set; }
	public string achievementDescription{ get; set; }
	public string achievementImageUrl{ get; set; }
}
