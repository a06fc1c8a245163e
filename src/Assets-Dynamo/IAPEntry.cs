/*
 * Holds one device's purchase and progress record and moves it between a DynamoDB attribute map, a
 * MiniJSON string and local prefs. Each of the three loading constructors reads fields under the
 * shared KEY_ constants and falls back to the device identifier, zero or an empty pack list when a
 * value is absent or unreadable. ToJSON writes the same keys that the JSON constructor reads, so a
 * saved string can be loaded back. SaveToDisk stores that JSON string through BetterPrefs.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.Model;

namespace Daltebex.Dynamo
{
	// Dynamo Table ID
	[DynamoDBTable("Scopa_IAP")]
	public class IAPEntry
	{
		// Device ID (hash key)
		[DynamoDBHashKey(KEY_ID)]
		public string deviceID;
		// Ads disabled until this timestamp
		[DynamoDBProperty(KEY_ADS_UNTIL)]
		public long adsUntil;
		// List of buyed packs. 'sfide' in italian (challenges!)
		[DynamoDBProperty(KEY_SFIDE)]
		public List<string> packs = new List<string>();
		// Current progress (logarithmic score)
		[DynamoDBProperty(KEY_PROGRESS_N15)]
		public int progressN15;
		// Game's start timestamp
		[DynamoDBProperty(KEY_START_N15)]
		public long startN15;
		// Game's best logarithmic score
		[DynamoDBProperty(KEY_BEST_N15)]
		public long bestScoreN15;
		
		/// <summary>
		/// These short names are the stored attribute and JSON keys, used by the table attributes,
		/// the attribute-map constructor, the JSON constructor and ToJSON, so renaming one changes
		/// the stored format.
		/// </summary>
		public const string KEY_ID			= "id";
		public const string KEY_ADS_UNTIL	= "ad";
		public const string KEY_START_N15 = "s_n15";
		public const string KEY_SFIDE		= "sf";
		public const string KEY_PROGRESS_N15	= "n15";
		public const string KEY_BEST_N15 = "b_n15";
		
		public IAPEntry() { }
		
		// Clone
		public IAPEntry(IAPEntry toClone)
		{
			deviceID = toClone.deviceID;
			adsUntil = toClone.adsUntil;
			// A new list is built so that adding packs to the clone does not change the original's
			// list.
			packs = new List<string> (toClone.packs);

			progressN15 = toClone.progressN15;
			startN15 = toClone.startN15;
			bestScoreN15 = toClone.bestScoreN15;
		}
		
		// Load from DynamoDB struct
		public IAPEntry(Dictionary<string, AttributeValue> attributes)
		{
			// Device ID
			if (attributes.ContainsKey(KEY_ID) && attributes [KEY_ID].IsSetS())
				deviceID = attributes [KEY_ID].S;
			else
				deviceID = SystemInfo.deviceUniqueIdentifier;
			// Ads timestamp
			if (attributes.ContainsKey(KEY_ADS_UNTIL) && attributes [KEY_ADS_UNTIL].IsSetN())
				if (!long.TryParse(attributes [KEY_ADS_UNTIL].N, out adsUntil))
					adsUntil = 0;
			// Progress
			if (attributes.ContainsKey(KEY_PROGRESS_N15) && attributes [KEY_PROGRESS_N15].IsSetN())
				if (!int.TryParse(attributes [KEY_PROGRESS_N15].N, out progressN15))
					progressN15 = 0;
			// When a key is missing or not numeric, the field keeps its default of 0. When the
			// number text does not parse, it is set to 0 as well.
			if (attributes.ContainsKey(KEY_START_N15) && attributes [KEY_START_N15].IsSetN())
				if (!long.TryParse(attributes [KEY_START_N15].N, out startN15))
					startN15 = 0;
			if (attributes.ContainsKey(KEY_BEST_N15) && attributes [KEY_BEST_N15].IsSetN())
				if (!long.TryParse(attributes [KEY_BEST_N15].N, out bestScoreN15))
					bestScoreN15 = 0;
			// Buyed packs
			packs = new List<string>();
			// The string set held by the attribute is assigned as it is. Without that attribute
			// the empty list built above is kept.
			if (attributes.ContainsKey(KEY_SFIDE) && attributes [KEY_SFIDE].IsSetSS())
				packs = attributes [KEY_SFIDE].SS;
		}

		// Load from JSON
		public IAPEntry(string JSON)
		{
			// Any failure in the lookups below, such as a missing key, a cast from another type or
			// a null dictionary, is caught and replaced by the fallback value.
			Dictionary<string,object> dict = Json.Deserialize(JSON) as Dictionary<string,object>;
			
			// Device ID
			try 
			{ 
				deviceID = (string) dict[KEY_ID];
			} catch { deviceID = SystemInfo.deviceUniqueIdentifier; }

			// Ads by timestamp
			try 
			{ 
				adsUntil = Convert.ToInt64 (dict [KEY_ADS_UNTIL]);
			} catch { adsUntil = 0; }

			// Start
			try 
			{ 
				startN15 = Convert.ToInt64 (dict [KEY_START_N15]);
			} catch { startN15 = 0; }
			// Progress
			try 
			{ 
				progressN15 = Convert.ToInt32 (dict [KEY_PROGRESS_N15]);
			} catch { progressN15 = 0; }
			// Best
			try 
			{ 
				bestScoreN15 = Convert.ToInt64 (dict [KEY_BEST_N15]);
			} catch { bestScoreN15 = 0; }

			// Buyed packs
			packs = new List<string> ();
			// Only a JSON array is read. Any other value type under this key leaves the pack list
			// empty.
			if (dict.ContainsKey(KEY_SFIDE) && dict [KEY_SFIDE] is List<object>)
				foreach (object s in dict[KEY_SFIDE] as List<object>)
					packs.Add ((string)s);
		}
		
		/// <summary>
		/// The numbers are stored as plain values, so the JSON constructor reads them back through
		/// Convert.
		/// </summary>
		public string ToJSON()
		{
			Dictionary<string,object> dict = new Dictionary<string,object> ();
			dict [KEY_ID] = this.deviceID;
			dict [KEY_ADS_UNTIL] = adsUntil;
			dict [KEY_SFIDE] = this.packs;
			
			dict [KEY_PROGRESS_N15] = this.progressN15;
			dict [KEY_START_N15] = this.startN15;
			dict [KEY_BEST_N15] = this.bestScoreN15;
			
			return Json.Serialize (dict);
		}
		
		// Saving it inside the prefs
		public void SaveToDisk()
		{
			Debug.Log ("SAVE TO DISK CURRENT PROGRESS " + this.ToString());
			// The whole record is written again on each call under a single prefs key.
			BetterPrefs.SetString ("iapFullJson", this.ToJSON (), true);
		}
		
		public override string ToString ()
		{
			// adsUntil and startN15 are read here as DateTime ticks. The best score is formatted
			// by LeaderboardPanel.
			return string.Format ("[IAPEntry] {0} {1} [{2}] {3} {4} {5}",
			                       deviceID,
			                       new DateTime(adsUntil).ToString("dd/MM/yyyy"),
			                       string.Join(",", packs.ToArray()),
			                       progressN15,
			                       new DateTime(startN15).ToString("dd/MM/yyyy HH:mm.ss"),
			                       LeaderboardPanel.FormatVIPLeaderboardScore(bestScoreN15));
		}
	}
}
