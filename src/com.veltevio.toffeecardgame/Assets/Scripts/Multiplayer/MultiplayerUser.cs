/*
 * Describes one player in a room and converts it to and from a compact JSON object keyed by the
 * one-letter constants. The three social IDs live in a fixed three-slot array where "-" marks an
 * empty slot. The parsing constructor fills the slots from an "s" array of entries holding an ID
 * and a type, and the JSON property writes back only the filled slots. Bot and Me build users for
 * a bot ID and for the local player, both reading the MultiplayerManager singleton. Equals, IsMe
 * and the room's lookups all compare users by their ID string.
 */
using UnityEngine;
using SimpleJSON;
using VelteVio;

public class MultiplayerUser
{
	// "data": { // CUSTOM DATA
	// 	"i": string, // Player ID
	// 	"n": string, // Player Name
	// 	"p": string, // Player Picture
	//	"f": string, // Full Player ID
	//	"v": string  // Appversion
	// },

	public const string PLAYER_ID = "i";
	public const string PLAYER_NAME = "n";
	public const string PLAYER_PIC = "p";
	public const string PLAYER_FULL_ID = "f";
	public const string PLAYER_APP_VERSION = "v";
	public const string PLAYER_SOCIAL = "s";
	public const string PLAYER_SOCIAL_ID = "si";
	public const string PLAYER_SOCIAL_TYPE = "st";

	public string ID;
	public int turn;
	public string fullID;
	public string name;
	public string pic;
	public string appVersion;
	//INDEX 0: FB, INDEX 1: TW INDEX 2: GP
	public string[] socialIDs;
	
	public MultiplayerUser (string ID, int turn, string fullID, string name, string pic, string fbID, string twID, string gpID, string appVersion)
	{
		this.ID = ID;
		this.turn = turn;
		this.fullID = fullID;
		this.name = name;
		this.pic = pic;
		// Null social IDs are stored as "-", the same empty marker that the parser and the JSON
		// writer use.
		this.socialIDs = new string[] { fbID != null ? fbID : "-", twID != null ? twID : "-", gpID != null ? gpID : "-" };
		this.appVersion = appVersion;
	}

	public MultiplayerUser (string customData)
	{
		// Each field is read through Utils.TryReadJSON with a default: "-" for most, "Errore" for
		// the name and "0" for the app version. The turn is not carried in the JSON and is set to
		// 0.
		JSONNode nodeData = SimpleJSON.JSON.Parse (customData);
		ID = Utils.TryReadJSON (nodeData [PLAYER_ID], "-");
		turn = 0;
		fullID = Utils.TryReadJSON (nodeData [PLAYER_FULL_ID], "-");
		name = Utils.TryReadJSON (nodeData [PLAYER_NAME], "Errore");
		pic = Utils.TryReadJSON (nodeData [PLAYER_PIC], "-");
		this.socialIDs = new string[] { "-", "-", "-" };
		// Entries with any other type are skipped, and a later entry of the same type overwrites
		// an earlier one.
		if(nodeData [PLAYER_SOCIAL] != null){
			foreach(JSONNode social in nodeData [PLAYER_SOCIAL].AsArray){
				if(social [PLAYER_SOCIAL_TYPE].Equals("facebook")){
					socialIDs[0] = Utils.TryReadJSON (social [PLAYER_SOCIAL_ID], "-");
				} else if(social [PLAYER_SOCIAL_TYPE].Equals("twitter")){
					socialIDs[1] = Utils.TryReadJSON (social [PLAYER_SOCIAL_ID], "-");
				} else if(social [PLAYER_SOCIAL_TYPE].Equals("google")){
					socialIDs[2] = Utils.TryReadJSON (social [PLAYER_SOCIAL_ID], "-");
				}
			}
		}
		appVersion = Utils.TryReadJSON (nodeData [PLAYER_APP_VERSION], "0");
	}

	public static MultiplayerUser Bot (string botID)
	{
		// A user with this ID in the manager's current room is returned as is, so it keeps its
		// existing data.
		if (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom != null) {
			foreach (MultiplayerUser user in BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom.users) {
				if (user.ID.Equals (botID)){
					return user;
				}
			}
		}
		// Example: "server-abcdef123" loses every "server-", is cut to its first 8 characters,
		// "abcdef12", and becomes the name "Player abcdef12" with turn -1.
		string shortID = botID.Replace("server-", string.Empty);
		if(shortID.Length > 8){
			shortID = shortID.Substring(0, 8);
		}
		return new MultiplayerUser (botID, -1, botID, "Player " + shortID, "-", null, null, null, "0");
		
	}
	
	public bool Equals (MultiplayerUser user)
	{
		// Compares IDs only.
		return ID.Equals (user.ID);
	}
	
	public bool IsMe {
		get { 
			return ID.Equals (BetterMonoBehaviour<MultiplayerManager>.Instance.MyID);
		}
	}
	
	public bool IsBot {
		get { 
			return ID.StartsWith ("server");
		}
	}

	public static MultiplayerUser Me ()
	{
		// A missing profile gives a null ID, which the constructor stores as "-"; fullID is taken
		// from SyncManager.MyUsername.
		SocialProfile fbProfile = SyncManager.GetLocalProfile (SocialNetwork.Facebook);
		SocialProfile twProfile = SyncManager.GetLocalProfile (SocialNetwork.Twitter);
		SocialProfile gpProfile = SyncManager.GetLocalProfile (SocialNetwork.GooglePlus);
		string fbID = fbProfile != null ? fbProfile.ID : null;
		string twID = twProfile != null ? twProfile.ID : null;
		string gpID = gpProfile != null ? gpProfile.ID : null;

		return new MultiplayerUser (
			BetterMonoBehaviour<MultiplayerManager>.Instance.MyID, 
			-1, 
			SyncManager.MyUsername, 
			BetterMonoBehaviour<MultiplayerManager>.Instance.MyName, 
			BetterMonoBehaviour<MultiplayerManager>.Instance.MyPic,
			fbID, twID, gpID, 
			AppVersion.GetCurrentVersion ());
	}
	
	public JSONClass JSON {
		get {
			JSONClass data = new JSONClass ();
			data [PLAYER_ID] = ID;
			data [PLAYER_FULL_ID] = fullID;
			data [PLAYER_APP_VERSION] = appVersion;
			data [PLAYER_NAME] = name;
			data [PLAYER_PIC] = pic;
			// In SimpleJSON, writing at index -1 appends a new array element, and index then
			// points at that element to set its type. The "s" array therefore holds only the
			// filled slots, in Facebook, Twitter, Google order; for example, a Twitter ID alone
			// gives a single element at 0 with type "twitter".
			int index = 0;
			if (socialIDs.Length > 0 && !string.IsNullOrEmpty(socialIDs [0]) && !socialIDs[0].Equals("-")) {
				data [PLAYER_SOCIAL] [-1] [PLAYER_SOCIAL_ID] = socialIDs [0];
				data [PLAYER_SOCIAL] [index] [PLAYER_SOCIAL_TYPE] = "facebook";
				index++;
			}
			if (socialIDs.Length > 1 && !string.IsNullOrEmpty(socialIDs [1]) && !socialIDs[1].Equals("-")) {
				data [PLAYER_SOCIAL] [-1] [PLAYER_SOCIAL_ID] = socialIDs [1];
				data [PLAYER_SOCIAL] [index] [PLAYER_SOCIAL_TYPE] = "twitter";
				index++;
			}
			if (socialIDs.Length > 2 && !string.IsNullOrEmpty(socialIDs [2]) && !socialIDs[2].Equals("-")) {
				data [PLAYER_SOCIAL] [-1] [PLAYER_SOCIAL_ID] = socialIDs [2];
				data [PLAYER_SOCIAL] [index] [PLAYER_SOCIAL_TYPE] = "google";
				index++;
			}
			return data;
		}
	}
	
	public override string ToString ()
	{
		return string.Format ("ID: {0}\nFull ID: {1}\nName: {2}\nPic: {3}\nFacebook: {4}\nTwitter: {5}\nGoogle Plus: {6}\nApp Version: {7}\n",
			ID, fullID, name, pic, GetSocial (0), GetSocial (1), GetSocial (2), appVersion);
	}

	/// <summary>
	/// An out-of-range slot or a null slot reads as "-".
	/// </summary>
	private string GetSocial(int i){
		return ( i >= 0 && socialIDs.Length > i && socialIDs [i] != null) ? socialIDs [i] : "-";
	}

	/// <summary>
	/// The enum's numeric value minus one picks the slot, and any value that lands outside the
	/// three slots returns "-".
	/// </summary>
	public string GetSocial(SocialNetwork network){
		return GetSocial ((int)network - 1);
	}
}
