/*
 * Holds a game invite between two players and converts it to and from a compact JSON object keyed
 * by the short constants below. TryParseInvite succeeds only when all seven keys are present, and
 * ToJSON writes the same seven, so an invite round-trips through both. RoomName and friendID
 * derive a shared room name and the other party's ID from the two IDs.
 */
using UnityEngine;
using SimpleJSON;
using VelteVio;

public class Invite {
	public	const string		TO_ID		= "t";
	public	const string		FROM_ID		= "f";
	public	const string		NAME		= "n";
	public	const string		PIC			= "p";
	public	const string		PLAYERS		= "no";
	public	const string		SCOPONE		= "s";
	public	const string		COOP		= "c";

	public	string				fromID;
	public	string				toID;

	public	string				name;
	public	string				picURL;

	public	int					numberOfPlayers;
	public	bool				scopone;

	public	bool				friends;

	/// <summary>
	/// friends is forced to false unless there are exactly four players.
	/// </summary>
	public	Invite(string fromID, string toID, string name, string pic, int np, bool friends, bool scopone){
		this.toID				= toID;
		this.fromID				= fromID;
		this.name				= name;
		this.picURL				= pic;
		this.numberOfPlayers	= np;
		this.friends			= (np == 4) ? friends : false;
		this.scopone			= scopone;
	}

	public	static bool TryParseInvite(string json, out Invite invite){
		JSONNode node					= null;
		invite							= null;
		// A parse failure or any missing key leaves invite null and returns false. The COOP key
		// feeds the friends flag.
		if (Utils.TryParseJSON(json, out node)) {
			if (node[TO_ID] != null &&
			    node[FROM_ID] != null &&
			    node[NAME] != null &&
			    node[PIC] != null &&
			    node[PLAYERS] != null &&
			    node[SCOPONE] != null &&
			    node[COOP] != null 
			    ){
				invite					= new Invite(node[FROM_ID].Value,
				                                             node[TO_ID].Value,
				                                             node[NAME].Value,
				                                             node[PIC].Value,
				                                             node[PLAYERS].AsInt,
				                                             node[COOP].AsBool,
				                                             node[SCOPONE].AsBool
				                                             );
				return true;
			}
			return false;
		}

		return false;
	}

	public	string ToJSON(){
		JSONClass		c				= new JSONClass();
		
		c[TO_ID]						= toID;
		c[FROM_ID]						= fromID;
		c[NAME]							= name;
		c[PIC]							= picURL;
		c[PLAYERS].AsInt				= numberOfPlayers;
		c[SCOPONE].AsBool				= scopone;
		c[COOP].AsBool					= friends;
		
		return c.ToString();
	}

	/// <summary>
	/// Joins at most the first ten characters of each ID, sender first, so both players compute the
	/// same name from the same invite. For example, "abcdefghijkl" and "xyz" give
	/// "i-_abcdefghijxyz".
	/// </summary>
	public	string RoomName(){
		string			fID				= (fromID.Length >= 10) ? fromID.Substring(0, 10) : fromID;
		string			tID				= (toID.Length >= 10) ? toID.Substring(0, 10) : toID;


		return string.Format("i-_{0}{1}", fID, tID);
	}

	#region ADD METHODS
	/// <summary>
	/// Returns the ID that is not the local player's: toID when this player sent the invite, fromID
	/// otherwise.
	/// </summary>
	public	string	friendID {
		get {
			return (fromID == MultiplayerManager.Instance.MyID) ? toID : fromID;
		}
	}
	#endregion
}
