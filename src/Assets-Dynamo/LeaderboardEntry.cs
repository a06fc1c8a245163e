/*
 * Describes one leaderboard row keyed by id and le, with all-time, daily and weekly scores, a
 * date, a name and a picture. Rows can be built from SimpleJSON, where any missing value becomes
 * null or 0. They are sent as a numbered WWWForm for the "Scopa_Leaderboard" table.
 */
using System;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.Model;
using SimpleJSON;
using VelteVio;
using UnityEngine;

namespace Daltebex.Dynamo
{
	// Dynamo Table ID
	[DynamoDBTable("Scopa_Leaderboard")]
	public class LeaderboardEntry
	{
		/// <summary>
		/// Because this is null, missing text fields read from JSON stay null.
		/// </summary>
		[DynamoDBIgnore]
		public const string EMPTY_STRING = null;
		
		// The hash key + range key

		[DynamoDBHashKey]
		public string id;	// Hash key
		
		[DynamoDBRangeKey]
		public string le;	// Range key

		// The server-side entry format

		[DynamoDBProperty]
		public long sco;	// Score - for all
		[DynamoDBProperty]
		public long day;	// Score for daily
		[DynamoDBProperty]
		public long wek;	// Score for weekly
		[DynamoDBProperty]
		public long dat;	// Date
		[DynamoDBProperty("nam")]
		public string Name;	// Account name
		[DynamoDBProperty("pic")]
		public string Pic;	// Account picture

		public LeaderboardEntry(){}
		
		// Loads from json
		public LeaderboardEntry(JSONNode json)
		{ 
			// Utils.TryReadJSON returns the given default, null or 0L, when a value cannot be
			// read.
			id = Utils.TryReadJSON(json["id"], EMPTY_STRING);
			le = Utils.TryReadJSON(json["le"], EMPTY_STRING);
			Name = Utils.TryReadJSON(json["nam"], EMPTY_STRING);
			Pic = Utils.TryReadJSON(json["pic"], EMPTY_STRING);
			
			sco = Utils.TryReadJSON(json["sco"], 0L);
			day = Utils.TryReadJSON(json["day"], 0L);
			wek = Utils.TryReadJSON(json["wek"], 0L);
			dat = Utils.TryReadJSON(json["dat"], 0L);
		}
		
		/// <summary>
		/// Returns "-" for a null value. ToString uses it only for id.
		/// </summary>
		public static string SafeGet(string value)
		{
			return value == null ? "-" : value;
		}
		
		public override string ToString()
		{
			return string.Format("==========LEADERBOARD ENTRY==========\nID={0}\nDate={1}\nScore All={2}\nScore Daily={3}\nScore Weekly={4}\nName={5}\nPic={6}\n=====================================", SafeGet(id), dat, sco, day, wek, Name, Pic);
		}

		public WWWForm ToWWW()
		{
			WWWForm form = new WWWForm();
			// Each AddDynamo call receives the next index, starting at 0. With Name and Pic both
			// null, sco gets index 2 and dat gets 5.
			int n = 0;

			form.AddField("table", "Scopa_Leaderboard");

			E.AddDynamo(form, n++, "id", id);
			E.AddDynamo(form, n++, "le", le);
			// Since EMPTY_STRING is null, Equals is false for any non-null name, so only a null
			// Name or Pic is left out of the form.
			if(Name != null && !Name.Equals(EMPTY_STRING))		E.AddDynamo(form, n++, "nam", Name);
			if(Pic != null && !Pic.Equals(EMPTY_STRING))		E.AddDynamo(form, n++, "pic", Pic);
			
			E.AddDynamo(form, n++, "sco", sco);
			E.AddDynamo(form, n++, "day", day);
			E.AddDynamo(form, n++, "wek", wek);
			E.AddDynamo(form, n++, "dat", dat);

			return form;
		}
	}
}
