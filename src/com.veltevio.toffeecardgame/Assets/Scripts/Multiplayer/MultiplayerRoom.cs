/*
 * Holds one multiplayer room's state: its fixed shape (ID, player count, Scopone flag), its host
 * and invite, its members, which of them are bots, the seating order and a turn counter.
 * One-letter key constants are declared next to that state. Members and bots are kept apart: users
 * holds MultiplayerUser objects, while bots holds only IDs, and AddBot puts a bot into both lists.
 * The turn lookups combine currentTurn with matchOrder and numberOfPlayers to find who plays, and
 * they only answer once matchOrder has exactly one entry per user.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiplayerRoom
{
	public const string ROOM_ID = "i";
	
	public const string BOTS = "b";
	public const string USERS = "u";
	public const string INVITE = "v";
	public const string CURRENT_TURN = "t";
	public const string TURN_TIMEOUT="m";
	public const string MATCH_ORDER = "o";
	public const string NUMBER_OF_PLAYERS = "n";
	public const string SCOPONE = "s";
	public const string HOST = "h";
	
	public MultiplayerRoom (string ID, int numberOfPlayers, bool isScopone)
	{
		this.ID = ID;
		this.numberOfPlayers = numberOfPlayers;
		this.isScopone = isScopone;
		this.users = new List<MultiplayerUser> ();
		bots = new List<string> ();
		matchOrder = new List<string> ();
		invite = null;
		// A currentTurn of -1 means no turn has started, and the turn lookups return null or -1
		// for it; the timeout defaults to 20.
		currentTurn = -1;
		turnTimeout = Mathf.RoundToInt(20f);
	}
	
	/// <summary>
	/// Rebuilds each list so the copy's lists can change without touching the source's, with a null
	/// source list becoming an empty one; the MultiplayerUser elements themselves are the same
	/// instances in both rooms.
	/// </summary>
	public MultiplayerRoom (MultiplayerRoom source)
	{
		this.ID = source.ID;
		this.numberOfPlayers = source.numberOfPlayers;
		this.isScopone = source.isScopone;
		this.host = source.host;
		if (source.users != null) {
			this.users = new List<MultiplayerUser> (source.users);
		} else {
			this.users = new List<MultiplayerUser> ();
		}
		if (source.bots != null) {
			this.bots = new List<string> (source.bots);
		} else {
			this.bots = new List<string> ();
		}
		if (source.matchOrder != null) {
			this.matchOrder = new List<string> (source.matchOrder);
		} else {
			this.matchOrder = new List<string> ();
		}
		this.invite = source.invite;
		this.currentTurn = source.currentTurn;
		this.turnTimeout = source.turnTimeout;
	}
	
	/// <summary>
	/// Gets the identifier.
	/// </summary>
	public string ID {
		private set;
		get;
	}
	
	/// <summary>
	/// Gets the number of players.
	/// </summary>
	public int numberOfPlayers {
		private set;
		get;
	}

	/// <summary>
	/// The current host
	/// </summary>
	public string host {
		set;
		get;
	}
	
	public bool isScopone {
		private set;
		get;
	}

	public Invite invite {
		set;
		get;
	}
	
	public List<MultiplayerUser> users {
		private set;
		get;
	}
	
	public List<string> bots {
		set;
		get;
	}
	
	public List<string> matchOrder {
		set;
		get;
	}
	
	public int currentTurn {
		set;
		get;
	}
	
	public int turnTimeout {
		set;
		get;
	}

	public override string ToString ()
	{
		string ret = string.Format ("Room {0}\nNumber Of Players: {1}\nCurrent Host: {2}\nScopone: {3}\nUsers:\n", ID, 
			numberOfPlayers, host, isScopone);
		// A member is marked "(B)" when its ID is in the bots list, not when IsBot is true.
		foreach (MultiplayerUser user in users) {
			ret += user.ID + (bots != null && bots.Contains (user.ID) ? " (B)\n" : "\n");
		}

		if (matchOrder != null) {
			ret += "Order:\n";
			foreach (string order in matchOrder) {
				ret += order + "\n";
			}
		}

		ret += "Current Turn: " + currentTurn;
		ret += "\nTurn Timeout: " + turnTimeout;
		return ret;
	}
	/// <summary>
	/// Adds the user if not already in the room
	/// </summary>
	/// <param name="user">User.</param>
	public bool AddUser (MultiplayerUser user)
	{
		if (!ContainsUser (user.ID)) {
			users.Add (user);
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// The user is passed to AddUser, which skips it if it is already a member; the return value
	/// only tells whether the ID was new to bots.
	/// </summary>
	public bool AddBot (MultiplayerUser user)
	{
		AddUser (user);
		if (!ContainsBot (user.ID)) {
			bots.Add (user.ID);
			return true;
		}
		return false;
	}

	public bool AddBot (string botID)
	{
		// MultiplayerUser.Bot returns the existing member from the manager's current room when the
		// ID matches, so re-adding a bot does not build a fresh user.
		return AddBot (MultiplayerUser.Bot (botID));
	}

	/// <summary>
	/// True when every member is either the local player or a bot, so an empty room also counts as
	/// alone.
	/// </summary>
	public bool AmIAlone ()
	{
		foreach (MultiplayerUser user in users) {
			if (!user.IsMe && !user.IsBot){
				return false;
			}
		}
		return true;
	}
	
	public bool AmIHost ()
	{
		// Compares against the MultiplayerManager singleton's MyID, and is false while no host is
		// set.
		return host != null && host.Equals (BetterMonoBehaviour<MultiplayerManager>.Instance.MyID);
	}
	
	/// <summary>
	/// Example: numberOfPlayers 4, four IDs in matchOrder and currentTurn 6 give matchOrder[6 % 4],
	/// which is matchOrder[2]. The result is null while matchOrder and users differ in count or
	/// before the first turn.
	/// </summary>
	public MultiplayerUser UserInTurn {
		get {
			if (matchOrder == null || users == null || matchOrder.Count != users.Count || currentTurn < 0) {
				return null;
			} else {
				return GetUserByID (matchOrder [currentTurn % numberOfPlayers]);
			}
		}
	}
	
	/// <summary>
	/// Turns the seat in matchOrder into a position in users, whose order can differ from
	/// matchOrder's; it returns -1 in the same not-ready cases as UserInTurn, or when the ID in
	/// turn is not a member.
	/// </summary>
	public int UserInTurnIndex {
		get {		
			if (matchOrder == null || users == null || matchOrder.Count != users.Count || currentTurn < 0) {
				return -1;
			} else {
				MultiplayerUser user = GetUserByID (matchOrder [currentTurn % numberOfPlayers]);
				if (user != null) {
					for (int i = 0; i < users.Count; i++) {
						if (users [i].ID.Equals (user.ID)) {
							return i;
						}
					}
				}
				return -1;
			}
		}
	}

	public MultiplayerUser GetUserByID (string id)
	{
		if (users != null) {
			foreach (MultiplayerUser user in users) {
				if (user.ID.Equals (id)) {
					return user;
				}
			}
		}
		return null;
	}
	
	public bool ContainsUser (MultiplayerUser user)
	{
		return Contains (user.ID, users);
	}
	
	public bool ContainsUser (string userID)
	{
		return Contains (userID, users);
	}
	
	public bool ContainsBot (MultiplayerUser bot)
	{
		return ContainsBot (bot.ID);
	}
	
	/// <summary>
	/// Only the bots ID list is checked, so a member whose ID starts with "server" but was added
	/// through AddUser is not counted.
	/// </summary>
	public bool ContainsBot (string botID)
	{
		return bots.Contains (botID);
	}
	
	/// <summary>
	/// Matches by ID with ordinal string equality; a null list counts as not found.
	/// </summary>
	private bool Contains (string ID, List<MultiplayerUser> list)
	{
		if (list != null) {
			foreach (MultiplayerUser user in list) {
				if (user.ID.Equals (ID)) {
					return true;
				}
			}
		}
		return false;
	}
	
	public int GetUserIndex (string userID)
	{
		if (users != null) {
			for (int i = 0; i < users.Count; i++) {
				if (users [i].ID.Equals (userID)) {
					return i;
				}
			}
		}
		return -1;
	}
	
	public bool IsHost (string user)
	{
		return host != null && host.Equals (user);
	}
}
