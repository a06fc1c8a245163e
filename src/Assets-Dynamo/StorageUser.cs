/*
 * Holds one player's record for a DynamoDB table keyed by id and st: four numbered social slots
 * (id, name, picture, device list), a nickname, an edit time, and dictionaries of achievements,
 * scores, tournaments and statistics. A record is built from an app ID, from a JSON node, or by
 * Me, which copies the live state of the sync, leaderboard, tournament and achievement managers.
 * It leaves through the DynamoDB object mapper, using the converter types named in the property
 * attributes, or through ToWWW, which packs it into a form. ToSocialProfile maps Facebook, Twitter
 * and GooglePlus to slots 1, 2 and 3, and DisplayName, DisplayPic, SetSocialData and Me follow
 * that mapping. MergeSocialData, ToWWW and the device helpers walk all four slots.
 */
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.DocumentModel;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using VelteVio;

namespace Daltebex.Dynamo
{
	/// <summary>
	/// Mapped by the DynamoDB object persistence model; fields marked DynamoDBIgnore, including the
	/// computed Display properties, are not stored.
	/// </summary>
	[DynamoDBTable("Scopa_Users")]
	public class StorageUser
	{
		/// <summary>
		/// Because this is null, the Equals test in IsSet is false for any non-null string, so the
		/// sentinel adds nothing beyond the null-or-empty check.
		/// </summary>
		[DynamoDBIgnore]
		public const string EMPTY_STRING = null;

		/// <summary>
		/// id and st together form the table key; the constructors from an app ID always set st to
		/// "0".
		/// </summary>
		[DynamoDBHashKey]
		public string id;
		[DynamoDBRangeKey]
		public string st;

		/// <summary>
		/// Priority for choosing a display profile: a complete GooglePlus slot wins over Facebook,
		/// which wins over Twitter.
		/// </summary>
		[DynamoDBIgnore]
		public static readonly SocialNetwork[] SN_ORDER = new SocialNetwork[]{ SocialNetwork.GooglePlus, SocialNetwork.Facebook, SocialNetwork.Twitter };
		
		/// <summary>
		/// Returns the name of the first network in SN_ORDER whose slot has id, name and pic all
		/// set; otherwise the nickname, or "-" when the nickname is null.
		/// </summary>
		[DynamoDBIgnore]
		public string DisplayName
		{
			get
			{
				for (int i = 0; i < SN_ORDER.Length; i++)
				{
					SocialProfile converted = ToSocialProfile(SN_ORDER[i]);
					if (converted != null)
						return converted.name;
				}
				return SafeGet(Nickname);
			}
		}
		
		/// <summary>
		/// Same search as DisplayName but returns the picture, falling back to "-" when no slot is
		/// complete.
		/// </summary>
		[DynamoDBIgnore]
		public string DisplayPic
		{
			get
			{
				for (int i = 0; i < SN_ORDER.Length; i++)
				{
					SocialProfile converted = ToSocialProfile(SN_ORDER[i]);
					if (converted != null)
						return converted.pic;
				}
				return "-";
			}
		}
		
		/// <summary>
		/// Slot 1 is Facebook, slot 2 Twitter, slot 3 GooglePlus; slot 4 has no network in
		/// ToSocialProfile and is only copied, merged, counted and sent.
		/// </summary>
		[DynamoDBProperty]
		public string si1;
		[DynamoDBProperty("sn1")]
		public string Social1Name;
		[DynamoDBProperty("sp1")]
		public string Social1Pic;
		[DynamoDBProperty("sd1")]
		public List<string> Social1Devices;

		[DynamoDBProperty]
		public string si2;
		[DynamoDBProperty("sn2")]
		public string Social2Name;
		[DynamoDBProperty("sp2")]
		public string Social2Pic;
		[DynamoDBProperty("sd2")]
		public List<string> Social2Devices;

		[DynamoDBProperty]
		public string si3;
		[DynamoDBProperty("sn3")]
		public string Social3Name;
		[DynamoDBProperty("sp3")]
		public string Social3Pic;
		[DynamoDBProperty("sd3")]
		public List<string> Social3Devices;

		[DynamoDBProperty]
		public string si4;
		[DynamoDBProperty("sn4")]
		public string Social4Name;
		[DynamoDBProperty("sp4")]
		public string Social4Pic;
		[DynamoDBProperty("sd4")]
		public List<string> Social4Devices;

		[DynamoDBProperty("nic")]
		public string Nickname;
		[DynamoDBProperty("las")]
		public DateTime LastEdit;

		/// <summary>
		/// Each typeof here names the converter the DynamoDB mapper uses to turn the dictionary
		/// into a stored entry and back; such a type has to implement IPropertyConverter.
		/// </summary>
		[DynamoDBProperty("ach", typeof(AchievementsManager))]
		public Dictionary<Achievement, float> Achievements;
		[DynamoDBProperty("lea", typeof(ScoresTypeConverter))]
		public Dictionary<string, DynamoScoreData> Scores;
		[DynamoDBProperty("tou", typeof(TournamentsManager))]
		public Dictionary<string, MyTournamentData> Tournaments;
		[DynamoDBProperty("sta", typeof(Statistics))]
		public Dictionary<string, int> Statistics;

		[DynamoDBProperty("mig")]
		public List<string> MigratedDevices;

		/// <summary>
		/// Delegates with an empty app ID, so id is empty and the nickname becomes "Player " with
		/// nothing after it.
		/// </summary>
		public StorageUser () : this (String.Empty)
		{
		}


		/// <summary>
		/// Starts with every social slot empty but with non-null device lists and dictionaries, so
		/// later Add calls and enumerations need no null check.
		/// </summary>
		public StorageUser (string app42ID)
		{
			id = app42ID;
			st = "0";

			si1= null; Social1Name= null; Social1Pic= null; Social1Devices = new List<string>();
			si2= null; Social2Name= null; Social2Pic= null; Social2Devices = new List<string>();
			si3= null; Social3Name= null; Social3Pic= null; Social3Devices = new List<string>();
			si4= null; Social4Name= null; Social4Pic= null; Social4Devices = new List<string>();

			// Takes at most the first 8 characters of the ID, e.g. "abcdef123456" gives "Player
			// abcdef12" while "abc" gives "Player abc".
			Nickname = "Player " + (app42ID.Length >= 8 ? app42ID.Substring (0, 8) : app42ID);
			MigratedDevices = new List<string>();
			
			Achievements = new Dictionary <Achievement, float>();
			Scores = new Dictionary<string, DynamoScoreData>();
			Tournaments = new Dictionary<string, MyTournamentData>();
			Statistics = new Dictionary<string, int>();
		}

		/// <summary>
		/// Reads the same short keys used by ToWWW; device lists and "mig" are read as JSON arrays,
		/// while the four dictionaries are read as strings holding nested JSON.
		/// </summary>
		public StorageUser (JSONNode json)
		{
			id = Utils.TryReadJSON (json ["id"]);
			st = Utils.TryReadJSON (json ["st"]);

			si1 = Utils.TryReadJSON (json ["si1"]);
			Social1Name = Utils.TryReadJSON (json ["sn1"]);
			Social1Pic = Utils.TryReadJSON (json ["sp1"]);
			Social1Devices = new List<string> ();
			// A missing array key leaves the slot with an empty device list instead of null.
			if (json ["sd1"] != null)
			{
				foreach (JSONNode cur in json ["sd1"].AsArray)
				{
					Social1Devices.Add (cur.Value);
				}
			}

			si2 = Utils.TryReadJSON (json ["si2"]);
			Social2Name = Utils.TryReadJSON (json ["sn2"]);
			Social2Pic = Utils.TryReadJSON (json ["sp2"]);
			Social2Devices = new List<string> ();
			if (json ["sd2"] != null)
			{
				foreach (JSONNode cur in json ["sd2"].AsArray)
				{
					Social2Devices.Add (cur.Value);
				}
			}
			
			si3 = Utils.TryReadJSON (json ["si3"]);
			Social3Name = Utils.TryReadJSON (json ["sn3"]);
			Social3Pic = Utils.TryReadJSON (json ["sp3"]);
			Social3Devices = new List<string> ();
			if (json ["sd3"] != null)
			{
				foreach (JSONNode cur in json ["sd3"].AsArray)
				{
					Social3Devices.Add (cur.Value);
				}
			}
			
			si4 = Utils.TryReadJSON (json ["si4"]);
			Social4Name = Utils.TryReadJSON (json ["sn4"]);
			Social4Pic = Utils.TryReadJSON (json ["sp4"]);
			Social4Devices = new List<string> ();
			if (json ["sd4"] != null)
			{
				foreach (JSONNode cur in json ["sd4"].AsArray)
				{
					Social4Devices.Add (cur.Value);
				}
			}

			Nickname = Utils.TryReadJSON (json ["nic"]);

			DateTime lastSeen = DateTime.Now;
			// If the stored time is missing or does not parse, LastEdit keeps the default DateTime
			// value, since the out value is only copied on success.
			if (DateTime.TryParse (Utils.TryReadJSON (json ["las"], string.Empty), out lastSeen))
			{
				LastEdit = lastSeen;
			}

			JSONNode pTournaments = null;
			// The achievements string is parsed as a second JSON document; if that parse fails the
			// dictionary starts empty instead of the constructor failing.
			if (Utils.TryParseJSON (Utils.TryReadJSON (json ["ach"]), out pTournaments))
			{
				Achievements = AchievementsManager.Instance.JSONToDB (pTournaments);
			}
			else
			{
				Achievements = new Dictionary<Achievement, float>();
			}
			
			JSONNode pLeaderboards = null;
			if (Utils.TryParseJSON(Utils.TryReadJSON(json ["lea"]), out pLeaderboards))
			{
				// Reuses the same converter the DynamoDB mapper uses, so a form or JSON round trip
				// and a mapper round trip read the scores in one shape.
				Scores = new ScoresTypeConverter ().JSONToDB(pLeaderboards);
			}
			else
			{
				Scores = new Dictionary<string, DynamoScoreData>();
			}
			
			JSONNode pTh = null;
			if (Utils.TryParseJSON (Utils.TryReadJSON (json ["tou"]), out pTh))
			{
				Tournaments = TournamentsManager.Instance.JSONToDB (pTh);
			}
			else
			{
				Tournaments = new Dictionary <string, MyTournamentData>();
			}
			
			JSONNode pSt = null;
			if (Utils.TryParseJSON (Utils.TryReadJSON (json ["sta"]), out pSt))
			{
				Statistics = new Statistics().JSONToDB (pSt);
			}
			else
			{
				Statistics = new Dictionary<string, int>();
			}

			#region MigratedDevices
			MigratedDevices = new List<string>();
			if (json["mig"] != null)
			{
				foreach (JSONNode cur in json["mig"].AsArray)
				{
					MigratedDevices.Add (cur.Value);
				}
			}
			#endregion
		}

		/// <summary>
		/// A slot counts only when its id, name and pic are all set; a missing piece, or any
		/// network other than the three listed, gives null.
		/// </summary>
		public SocialProfile ToSocialProfile (SocialNetwork network)
		{
			if (network == SocialNetwork.Facebook)
			{
				if (!IsSet (si1) || !IsSet(Social1Name) || !IsSet(Social1Pic))
					return null;
				return new SocialProfile(network, si1, Social1Name, Social1Pic);
			}
			else if (network == SocialNetwork.Twitter)
			{
				if (!IsSet (si2) || !IsSet(Social2Name) || !IsSet(Social2Pic))
					return null;
				return new SocialProfile(network, si2, Social2Name, Social2Pic);
			}
			else if (network == SocialNetwork.GooglePlus)
			{
				if (!IsSet (si3) || !IsSet(Social3Name) || !IsSet(Social3Pic))
					return null;
				return new SocialProfile(network, si3, Social3Name, Social3Pic);
			}
			return null;
		}
		
		/// <summary>
		/// Adds the raw list lengths of all four slots, skipping null lists, so a device listed
		/// under two slots is counted twice.
		/// </summary>
		public int GetDevicesCount ()
		{
			int ret = 0;
			if (Social1Devices != null)
				ret += Social1Devices.Count;
			if (Social2Devices != null)
				ret += Social2Devices.Count;
			if (Social3Devices != null)
				ret += Social3Devices.Count;
			if (Social4Devices != null)
				ret += Social4Devices.Count;
			return ret;
		}

		/// <summary>
		/// Gathers every slot's devices through AddOnce rather than Add, so its Count need not
		/// match GetDevicesCount.
		/// </summary>
		public List<string> GetDevices ()
		{
			List<string> ret = new List<string>();
			if (Social1Devices != null)
				foreach (string s in Social1Devices)
					ret.AddOnce(s);
			if (Social2Devices != null)
				foreach (string s in Social2Devices)
					ret.AddOnce(s);
			if (Social3Devices != null)
				foreach (string s in Social3Devices)
					ret.AddOnce(s);
			if (Social4Devices != null)
				foreach (string s in Social4Devices)
					ret.AddOnce(s);
			return ret;
		}

		/// <summary>
		/// For each slot, acts when the incoming id is set or forceInt names that slot (1 to 4); a
		/// forced slot is handled even when the incoming id is empty.
		/// </summary>
		public void MergeSocialData (StorageUser newSocial, int forceInt)
		{
			if (newSocial != null)
			{
				if (IsSet(newSocial.si1) || forceInt == 1)
				{
					// An empty local slot takes the incoming id, name, pic and the incoming device
					// list object itself, so both records then share that list.
					if (!IsSet(this.si1))
					{
						this.si1 = newSocial.si1;
						this.Social1Name = newSocial.Social1Name;
						this.Social1Pic = newSocial.Social1Pic;
						this.Social1Devices = newSocial.Social1Devices;
					}
					else
					{
						// A filled local slot keeps its own id, name and pic and only takes in the
						// incoming device IDs through AddOnce.
						if (newSocial.Social1Devices != null)
							foreach (string s in newSocial.Social1Devices)
								this.Social1Devices.AddOnce(s);
					}
				}
				if (IsSet(newSocial.si2) || forceInt == 2)
				{
					if (!IsSet(this.si2))
					{
						this.si2 = newSocial.si2;
						this.Social2Name = newSocial.Social2Name;
						this.Social2Pic = newSocial.Social2Pic;
						this.Social2Devices = newSocial.Social2Devices;
					}
					else
					{
						if (newSocial.Social2Devices != null)
							foreach (string s in newSocial.Social2Devices)
								this.Social2Devices.AddOnce(s);
					}
				}
				if (IsSet(newSocial.si3) || forceInt == 3)
				{
					if (!IsSet(this.si3))
					{
						this.si3 = newSocial.si3;
						this.Social3Name = newSocial.Social3Name;
						this.Social3Pic = newSocial.Social3Pic;
						this.Social3Devices = newSocial.Social3Devices;
					}
					else
					{
						if (newSocial.Social3Devices != null)
							foreach (string s in newSocial.Social3Devices)
								this.Social3Devices.AddOnce(s);
					}
				}
				if (IsSet(newSocial.si4) || forceInt == 4)
				{
					if (!IsSet(this.si4))
					{
						this.si4 = newSocial.si4;
						this.Social4Name = newSocial.Social4Name;
						this.Social4Pic = newSocial.Social4Pic;
						this.Social4Devices = newSocial.Social4Devices;
					}
					else
					{
						if (newSocial.Social4Devices != null)
							foreach (string s in newSocial.Social4Devices)
								this.Social4Devices.AddOnce(s);
					}
				}
			}
		}
		
		/// <summary>
		/// Resets all four slots to the constructor's state: null strings and fresh empty device
		/// lists.
		/// </summary>
		public void ClearSocialData ()
		{
			si1= null; Social1Name= null; Social1Pic= null; Social1Devices = new List<string>();
			si2= null; Social2Name= null; Social2Pic= null; Social2Devices = new List<string>();
			si3= null; Social3Name= null; Social3Pic= null; Social3Devices = new List<string>();
			si4= null; Social4Name= null; Social4Pic= null; Social4Devices = new List<string>();
		}

		/// <summary>
		/// Overwrites the matching slot's id, name and pic and appends the device ID with a plain
		/// Add, so calling it twice for one device lists that device twice.
		/// </summary>
		public void SetSocialData (SocialProfile profile, string deviceID)
		{
			switch (profile.network)
			{
				case SocialNetwork.Facebook:
					this.si1 = profile.ID;
					this.Social1Name = profile.name;
					this.Social1Pic = profile.pic;
					if (Social1Devices == null)
						Social1Devices = new List<string>();
					this.Social1Devices.Add (deviceID);
					break;
				case SocialNetwork.Twitter:
					this.si2 = profile.ID;
					this.Social2Name = profile.name;
					this.Social2Pic = profile.pic;
					if (Social2Devices == null)
						Social2Devices = new List<string>();
					this.Social2Devices.Add (deviceID);
					break;
				case SocialNetwork.GooglePlus:
					this.si3 = profile.ID;
					this.Social3Name = profile.name;
					this.Social3Pic = profile.pic;
					if (Social3Devices == null)
						Social3Devices = new List<string>();
					this.Social3Devices.Add (deviceID);
					break;
			}
		}

		
		
		/// <summary>
		/// Builds a multi-line debug dump; slots with no id are left out, and scores print their
		/// date as d/M/yyyy, unlike the dd/MM/yyyy used when storing them.
		/// </summary>
		public override string ToString ()
		{
			string ret = "==========STORAGE USER==========\n";
			ret += String.Format ("SOCIAL:\nApp42ID={0}\n", SafeGet (id));
			ret += String.Format ("LAST EDIT={0}\n", LastEdit.ToString ());
			if (IsSet(si1))
			{
				ret += String.Format ("Social1ID={0}\nSocial1Name={1}\nSocial1Pic={2}\nSocial1Devices=[", 
				                      SafeGet (si1), SafeGet (Social1Name), SafeGet (Social1Pic));
				if (Social1Devices != null)
					foreach (string s in Social1Devices)
						ret+= s + ",";
				// Drops the trailing comma after the last device; with an empty list the text ends
				// in "[" so nothing is trimmed, giving "[]".
				ret = ret.TrimEnd (new char[]{','}) + "]\n";
			}
			if (IsSet(si2))
			{
				ret += String.Format ("Social2ID={0}\nSocial2Name={1}\nSocial2Pic={2}\nSocial2Devices=[", 
				                      SafeGet (si2), SafeGet (Social2Name), SafeGet (Social2Pic));
				if (Social2Devices != null)
					foreach (string s in Social2Devices)
						ret+= s + ",";
				ret = ret.TrimEnd (new char[]{','}) + "]\n";
			}
			if (IsSet(si3))
			{
				ret += String.Format ("Social3ID={0}\nSocial3Name={1}\nSocial3Pic={2}\nSocial3Devices=[", 
				                      SafeGet (si3), SafeGet (Social3Name), SafeGet (Social3Pic));
				if (Social3Devices != null)
					foreach (string s in Social3Devices)
						ret+= s + ",";
				ret = ret.TrimEnd (new char[]{','}) + "]\n";
			}
			if (IsSet(si4))
			{
				ret += String.Format ("Social4ID={0}\nSocial4Name={1}\nSocial4Pic={2}\nSocial4Devices=[", 
				                      SafeGet (si4), SafeGet (Social4Name), SafeGet (Social4Pic));
				if (Social4Devices != null)
					foreach (string s in Social4Devices)
						ret+= s + ",";
				ret = ret.TrimEnd (new char[]{','}) + "]\n";
			}
			ret += "Nickname=" + SafeGet (Nickname);

			ret += "\nSCORES:\n";
			if (Scores != null)
			{
				foreach (KeyValuePair<string, DynamoScoreData> kvp in Scores)
				{
					ret += String.Format(kvp.Key + "={0} {1} {2} {3}\n", kvp.Value.scoreAll, kvp.Value.scoreDay, kvp.Value.scoreWeek, kvp.Value.lastSent.ToString("d/M/yyyy"));
				}
			}


			ret += "MIGRATED DEVICES:\n[";
			if (MigratedDevices != null)
				foreach (string s in MigratedDevices)
					ret+= s + ",";
			ret = ret.TrimEnd (new char[]{','}) + "]\n";
			ret += "================================";
			return ret;
		}

		/// <summary>
		/// Stores the score dictionary as one string attribute holding a JSON object whose "l"
		/// array has an entry per leaderboard.
		/// </summary>
		private class ScoresTypeConverter : IPropertyConverter
		{
			private const string DATE_FORMAT = "dd/MM/yyyy";

			/// <summary>
			/// Anything other than the expected dictionary type throws ArgumentOutOfRangeException
			/// instead of being stored.
			/// </summary>
			public DynamoDBEntry ToEntry (object value)
			{
				Dictionary<string, DynamoScoreData> leadersData = value as Dictionary<string, DynamoScoreData>;
				if (leadersData == null)
				{
					throw new ArgumentOutOfRangeException();
				}
				JSONClass ret = DBToJSON (leadersData);
				// The JSON text is passed through Common.EscapeJSON before storage, and FromEntry
				// applies Common.UnEscapeJSON before parsing.
				DynamoDBEntry dynamodbEntry = new Primitive( ){ Value = Common.EscapeJSON(ret.ToString ()) };
				return dynamodbEntry;
			}
			/// <summary>
			/// Rejects a non-string, empty, unparseable, or "l"-less entry by throwing
			/// ArgumentOutOfRangeException; a parse error is logged before the throw.
			/// </summary>
			public object FromEntry (DynamoDBEntry entry)	
			{
				Primitive primitive = entry as Primitive ;
				if (primitive == null || !(primitive.Value is string ) || string.IsNullOrEmpty((string)primitive.Value))
				{
					throw new ArgumentOutOfRangeException();
				}

				JSONNode ret = null;
				try {
					ret = JSON.Parse (Common.UnEscapeJSON(primitive.StringValue));
				} catch (Exception e) {
					BetterLog.LogError (e.Message);
					throw new ArgumentOutOfRangeException();
				}
				if (ret == null || ret ["l"] == null)
				{
					throw new ArgumentOutOfRangeException();
				}

				return JSONToDB (ret);
			}


			/// <summary>
			/// Each entry has short keys: l leaderboard name, a all-time score, t daily score, w
			/// weekly score, d last-sent date in dd/MM/yyyy with the invariant culture; the numbers
			/// are written as strings.
			/// </summary>
			public JSONClass DBToJSON (Dictionary<string, DynamoScoreData> data)
			{
				JSONArray list = new JSONArray ();
				foreach (KeyValuePair<string, DynamoScoreData> kvp in data)
				{
					JSONClass innerJSON = new JSONClass ();
					innerJSON ["l"] = kvp.Key; 
					innerJSON ["a"] = kvp.Value.scoreAll.ToString();
					innerJSON ["t"] = kvp.Value.scoreDay.ToString();
					innerJSON ["w"] = kvp.Value.scoreWeek.ToString();
					innerJSON ["d"] = kvp.Value.lastSent.ToString (DATE_FORMAT, CultureInfo.InvariantCulture);
					list [-1] = innerJSON; // -1 is a shortcut for "Add"
				}
				JSONClass ret = new JSONClass ();
				ret ["l"] = list;
				return ret;
			}
			
			/// <summary>
			/// Never returns null: a null or shapeless input gives an empty dictionary, and entries
			/// are added one at a time so a bad entry does not discard the good ones.
			/// </summary>
			public Dictionary<string, DynamoScoreData> JSONToDB (JSONNode json)
			{
				Dictionary<string, DynamoScoreData> ret = new Dictionary <string, DynamoScoreData> ();
				if (json != null && json ["l"] != null && json ["l"].AsArray != null)
				{
					foreach (JSONNode node in json ["l"].AsArray)
					{
						// An entry lacking any of the five keys is skipped silently.
						if (node == null || node ["l"] == null || node ["a"] == null || node ["t"] == null || node ["w"] == null || node ["d"] == null)
							continue;
						DateTime date = DateTime.Now;
						try
						{
							// A date that parses to year 1 is replaced by the current time minus
							// one month.
							if (DateTime.TryParseExact (node ["d"].Value, DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) && date.Year == 1)
								date = DateTime.Now.AddMonths(-1);
							// A non-numeric score makes long.Parse throw; the catch logs it and
							// skips only that entry, and a repeated leaderboard name keeps the
							// later entry.
							ret [node ["l"].Value] = new DynamoScoreData (long.Parse (node ["a"].Value), long.Parse (node ["t"].Value), long.Parse (node ["w"].Value), date);
						} catch (Exception e)
						{
							BetterLog.LogError(e.Message);
						}
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// Builds the current player's record from live manager state; the four dictionaries are
		/// the managers' own objects, not copies, so changes to either side show in the other.
		/// </summary>
		public static StorageUser Me ()
		{
			StorageUser ret = new StorageUser (SyncManager.MyUsername);

			ret.Statistics = SyncManager.Instance.Statistics.CreateCompressedLocalDictionary ();
			ret.Tournaments = TournamentsManager.myTournamentsData;
			ret.Scores = LeaderboardsManager.MyScores;
			ret.Achievements = AchievementsManager.Progress;

			ret.Nickname = SyncManager.DisplayNickname;
			// Each network on this device fills its slot and adds this device's unique identifier
			// to that slot's list; slot 4 is never filled here.
			foreach (SocialProfile p in SyncManager.SocialNetworksOnDevice)
			{
				if (p.network == SocialNetwork.Facebook)
				{
					ret.si1 = p.ID;
					ret.Social1Name = p.name;
					ret.Social1Pic = p.pic;
					ret.Social1Devices.Add (SystemInfo.deviceUniqueIdentifier);
				}
				else if (p.network == SocialNetwork.Twitter)
				{
					ret.si2 = p.ID;
					ret.Social2Name = p.name;
					ret.Social2Pic = p.pic;
					ret.Social2Devices.Add (SystemInfo.deviceUniqueIdentifier);
				}
				else if (p.network == SocialNetwork.GooglePlus)
				{
					ret.si3 = p.ID;
					ret.Social3Name = p.name;
					ret.Social3Pic = p.pic;
					ret.Social3Devices.Add (SystemInfo.deviceUniqueIdentifier);
				}
			}

			return ret;
		}

		#region Utlities

		/// <summary>
		/// Deletes every occurrence of the three network names, e.g. "Facebook123" becomes "123";
		/// null gives "-".
		/// </summary>
		public static string CleanID(string id)
		{
			if (id == null)
				return "-";
			return id.Replace (SocialNetwork.Facebook.ToString (), String.Empty)
				.Replace (SocialNetwork.Twitter.ToString (), String.Empty)
					.Replace (SocialNetwork.GooglePlus.ToString (), String.Empty);
		}

		/// <summary>
		/// Builds "si" followed by the network's numeric enum value, not its name.
		/// </summary>
		public static string SocialProfileIDKey (SocialNetwork network)
		{
			return "si" + ((int)network).ToString();
		}

		/// <summary>
		/// True only for a non-null, non-empty string.
		/// </summary>
		public static bool IsSet (string value)
		{
			return (!string.IsNullOrEmpty (value) && !value.Equals (EMPTY_STRING));
		}

		/// <summary>
		/// Substitutes "-" for null so the text always has something to print; an empty string is
		/// returned unchanged.
		/// </summary>
		public static string SafeGet (string value)
		{
			return (value == null ? "-" : value);
		}
		#endregion

		#region Encoding/Decoding

		/// <summary>
		/// Encodes the record as form fields for the table; i gives each E.AddDynamo call its own
		/// index, so it is advanced only after a field is added.
		/// </summary>
		public WWWForm ToWWW ()
		{
			int i = 0;
			WWWForm form = new WWWForm();

			form.AddField("table", "Scopa_Users");

			E.AddDynamo (form, i++, "id", id);
			E.AddDynamo (form, i++, "st", st);
			// A slot whose id is not set is left out entirely, even if its name, pic or devices
			// have values.
			if (IsSet(si1))
			{
				E.AddDynamo (form, i++, "si1", si1);
				E.AddDynamo (form, i++, "sn1", Social1Name);
				E.AddDynamo (form, i++, "sp1", Social1Pic);
				E.AddDynamo (form, i++, "sd1", Social1Devices);
			}
			if (IsSet(si2))
			{
				E.AddDynamo (form, i++, "si2", si2);
				E.AddDynamo (form, i++, "sn2", Social2Name);
				E.AddDynamo (form, i++, "sp2", Social2Pic);
				E.AddDynamo (form, i++, "sd2", Social2Devices);
			}
			if (IsSet(si3))
			{
				E.AddDynamo (form, i++, "si3", si3);
				E.AddDynamo (form, i++, "sn3", Social3Name);
				E.AddDynamo (form, i++, "sp3", Social3Pic);
				E.AddDynamo (form, i++, "sd3", Social3Devices);
			}
			if (IsSet(si4))
			{
				E.AddDynamo (form, i++, "si4", si4);
				E.AddDynamo (form, i++, "sn4", Social4Name);
				E.AddDynamo (form, i++, "sp4", Social4Pic);
				E.AddDynamo (form, i++, "sd4", Social4Devices);
			}
			
			#region MigratedDevices
			// The migrated device list is sent only when it has at least one entry.
			if (this.MigratedDevices != null && this.MigratedDevices.Count > 0)
			{
				E.AddDynamo (form, i++, "mig", MigratedDevices);
			}
			#endregion
			
			
			if (IsSet(Nickname))
			{
				E.AddDynamo (form, i++, "nic", Nickname);
			}
			// Formats the time as yyyy-MM-ddTHH:mm:ss.fff with a literal Z appended; the value is
			// not converted between time zones first.
			E.AddDynamo (form, i++, "las", LastEdit.ToString("yyyy-MM-dd\\THH:mm:ss.fff\\Z"));

			// Statistics
			try
			{
				// The four nested dictionaries are sent as JSON text; if one fails to serialize,
				// its field is skipped and i stays put, so the next field reuses the index.
				E.AddDynamo (form, i, "sta", new Statistics().DBToJSON(this.Statistics).ToString());
				i++;
			}
			catch {}
			
			// Achivements
			try
			{
				E.AddDynamo (form, i, "ach", AchievementsManager.Instance.DBToJSON(this.Achievements).ToString());
				i++;
			}
			catch {}
			
			// Scores
			try
			{
				E.AddDynamo (form, i, "lea", new ScoresTypeConverter().DBToJSON(this.Scores).ToString());
				i++;
			}
			catch {}
			
			// Tournaments
			try
			{
				// Tournaments are added last, so i is not advanced afterwards.
				E.AddDynamo (form, i, "tou", TournamentsManager.Instance.DBToJSON (this.Tournaments).ToString());
			}
			catch {}

			return form;
		}
		
		#endregion
	}
}
