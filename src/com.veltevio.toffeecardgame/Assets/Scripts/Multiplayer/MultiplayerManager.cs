/*
 * Runs online play as one state machine over an MM_Photon client: public commands set CurrentState
 * and ask the client to act, and the client's callbacks move the state on, update CurrentRoom and
 * raise events for listeners. Update enforces per-state time limits and, once a second, lets the
 * host run the turn clock and deal when the room is ready. The host, chosen the same way on every
 * client, fills empty seats with bots, fixes the seat order and deck, and owns the turn
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

public class MultiplayerManager : BetterMonoBehaviour<MultiplayerManager>
{
	public enum State { None, Disconnected, Connecting, Disconnecting, InLobby, LookingForRandom, CreatingRoom, JoiningRoom, WaitingForMatch, InvitingPlayer, InMatch, WaitingForRematch, LeavingRoom }

	public delegate void StateEvent(State state);
	public delegate void MoveEvent(Move move);
	public delegate void RoomPropertiesEvent(MultiplayerRoom oldRoom, MultiplayerRoom newRoom);
	public delegate void UserEvent(MultiplayerUser user);
	public delegate void UserTimedOutEvent(MultiplayerUser user, float time);
	public delegate void RoomEvent(MultiplayerRoom room);
	public delegate void InviteEvent(Invite invite);
	public delegate void OperationFailedEvent(State operation, string reason);
	public delegate void LobbyUserEvent(string user);

	public event StateEvent OnStateChangedEvent;
	public event StateEvent OnStateTimedOutEvent;
	public event MoveEvent OnMoveReceivedEvent;
	public event RoomPropertiesEvent RoomPropertiesChangedEvent;
	public event UserTimedOutEvent OnUserTimedOutEvent;
	public event UserEvent OnUserPausedEvent;
	public event UserEvent OnUserResumedEvent;
	public event UserEvent OnUserLeftEvent;
	public event Action OnKickedFromRoomEvent;
	public event RoomEvent OnRoomJoinedEvent;
	public event InviteEvent OnInviteSentEvent;
	public event InviteEvent OnInviteReceivedEvent;
	public event InviteEvent OnInviteRefusedEvent;
	public event InviteEvent OnInviteCanceledEvent;
	public event OperationFailedEvent OnOperationFailedEvent;
	public event LobbyUserEvent OnUserJoinedLobbyEvent;
	public event LobbyUserEvent OnUserLeftLobbyEvent;

	// seconds a player has for a turn (room property "m"), and how long a state may last
	public const int TURN_TIME = 20;
	/// <summary>
	/// Only these states time out; any other state can last indefinitely. Example: more than 60
	/// real seconds in WaitingForMatch leaves the room.
	/// </summary>
	static readonly Dictionary<State, float> StateTimeouts = new Dictionary<State, float> { { State.Connecting, 20f }, { State.WaitingForMatch, 60f }, { State.WaitingForRematch, 30f } };

	public IMultiplayerManager implementation;
	public Dictionary<string, MultiplayerUser> cachedUsers = new Dictionary<string, MultiplayerUser>();

	MM_Photon photon;
	/// <summary>
	/// stateSince is when CurrentState was entered; lastTick paces the once-a-second host work.
	/// </summary>
	float stateSince, lastTick;
	/// <summary>
	/// onlineUsers holds IDs seen in the lobby; rematchUsers holds RESTART senders since the last
	/// deal.
	/// </summary>
	readonly HashSet<string> onlineUsers = new HashSet<string>();
	readonly HashSet<string> rematchUsers = new HashSet<string>();

	public MultiplayerRoom CurrentRoom { get; private set; }
	public State CurrentState { get; private set; }
	public State DesiredState { get; private set; }
	public Invite CurrentInvite { get; private set; }
	public bool WantedRematch { get; private set; }
	public string MyID { get { return implementation.MyID; } }
	public string MyName { get { return photon.MyName; } }
	public string MyPic { get { return photon.MyPic; } }
	public bool IsRecovering { get { return implementation.Recovering(); } }
	public bool IsConnected { get { return photon.GameClient.IsConnectedAndReady; } }

	void Awake()
	{
		DebugEnabled = false;
		// One MM_Photon object serves as both the interface implementation and the concrete
		// client.
		implementation = photon = new MM_Photon();
	}

	void Update()
	{
		float limit;
		// Real time, so changes to Time.timeScale do not stretch the limit.
		if (StateTimeouts.TryGetValue(CurrentState, out limit) && Time.realtimeSinceStartup - stateSince > limit)
		{
			State timedOut = CurrentState;
			// MaxValue stops the timeout firing again if the handler below leaves the state
			// unchanged.
			stateSince = float.MaxValue;
			if (OnStateTimedOutEvent != null) OnStateTimedOutEvent(timedOut);
			// A stuck connect drops the connection; the waiting states just leave the room.
			if (timedOut == State.Connecting) ForceDisconnect();
			else LeaveRoom();
		}
		if (Time.realtimeSinceStartup - lastTick >= 1f)
		{
			lastTick = Time.realtimeSinceStartup;
			TurnTick();
			StartMatchIfReady();
		}
	}

	void SetState(State state)
	{
		// Same state: stateSince is not reset and OnStateChangedEvent does not fire.
		if (CurrentState == state) return;
		Log("State", CurrentState, "->", state);
		CurrentState = state;
		stateSince = Time.realtimeSinceStartup;
		if (OnStateChangedEvent != null) OnStateChangedEvent(state);
	}

	void ToLobby()
	{
		CurrentRoom = null;
		CurrentInvite = null;
		WantedRematch = false;
		SetState(photon.GameClient.IsConnected ? State.InLobby : State.Disconnected);
	}

	#region COMMANDS

	public void Connect()
	{
		// DesiredState InLobby is what makes OnDisconnectDone reconnect.
		DesiredState = State.InLobby;
		if (CurrentState == State.InLobby && IsConnected) return;
		SetState(State.Connecting);
		photon.DoConnect();
	}

	public void Disconnect()
	{
		DesiredState = State.Disconnected;
		// Already down or going down: only DesiredState changes.
		if (CurrentState == State.None || CurrentState == State.Disconnected || CurrentState == State.Disconnecting) return;
		CurrentRoom = null;
		CurrentInvite = null;
		SetState(State.Disconnecting);
		photon.DoDisconnect();
	}

	public void ForceDisconnect()
	{
		DesiredState = State.Disconnected;
		CurrentRoom = null;
		CurrentInvite = null;
		WantedRematch = false;
		// Unlike Disconnect, this reaches Disconnected at once without waiting for
		// OnDisconnectDone.
		photon.DoDisconnect();
		SetState(State.Disconnected);
	}

	public void LookForRandom(int numberOfPlayers)
	{
		CurrentInvite = null;
		WantedRematch = false;
		SetState(State.LookingForRandom);
		photon.DoLookForRandom(numberOfPlayers);
	}

	public void InvitePlayer(Invite invite)
	{
		CurrentInvite = invite;
		SetState(State.InvitingPlayer);
		photon.DoInvitePlayer(invite, !IsPlayerOnline(invite.toID));
	}

	public void CancelInvite()
	{
		if (CurrentInvite != null) photon.DoCancelInvitePlayer(CurrentInvite);
		ToLobby();
	}

	public void CancelJoin()
	{
		LeaveRoom();
	}

	public void AcceptInvite()
	{
		if (CurrentInvite == null) return;
		SetState(State.CreatingRoom);
		// The invitee creates the room; the inviter joins it through OnInviteAccepted.
		photon.DoCreateRoom(CurrentInvite.numberOfPlayers, CurrentInvite.scopone, CurrentInvite);
	}

	public void RefuseInvite()
	{
		if (CurrentInvite != null) photon.DoRefuseInvite(CurrentInvite);
		CurrentInvite = null;
	}

	public void LeaveRoom()
	{
		// No client room: go straight to the lobby state without sending a leave request.
		if (photon.GameClient.CurrentRoom == null)
		{
			ToLobby();
			return;
		}
		CurrentInvite = null;
		WantedRematch = false;
		SetState(State.LeavingRoom);
		photon.DoLeaveRoom();
	}

	public void AskRematch()
	{
		WantedRematch = true;
		SetState(State.WaitingForRematch);
		photon.DoRematch();
		// OnMoveReceived uses only the sender of a RESTART, counting it toward the rematch.
		SendMove(new Move(-1, Move.Type.RESTART, MyID, "-", "-"));
	}

	public void SendMove(Move move)
	{
		photon.DoSendMove(move);
	}

	/// <summary>
	/// Called by every client once the match is set up: the host starts the first turn
	/// </summary>
	public void NextTurn()
	{
		// A currentTurn below 0 means no turn has started yet, so only the host's first call
		// starts turn 0.
		if (CurrentRoom == null || !CurrentRoom.AmIHost() || CurrentRoom.currentTurn >= 0) return;
		SetTurn(0);
	}

	/// <summary>
	/// The host moves the turn on and gives it the full time
	/// </summary>
	void SetTurn(int turn)
	{
		photon.UpdateProperty(MultiplayerRoom.CURRENT_TURN, turn);
		photon.UpdateProperty(MultiplayerRoom.TURN_TIMEOUT, TURN_TIME);
	}

	public bool IsPlayerOnline(string id)
	{
		return id != null && onlineUsers.Contains(id);
	}

	/// <summary>
	/// Keeps the host while it is an active human not excluded, else the first such user by ID: every client makes the same choice
	/// </summary>
	public string ChangeCurrentHost(List<string> pausedUsers)
	{
		if (CurrentRoom == null) return null;
		// IDs starting with "server" are the bots StartMatchIfReady creates.
		Func<string, bool> eligible = id => !string.IsNullOrEmpty(id) && CurrentRoom.ContainsUser(id) && !id.StartsWith("server") && !CurrentRoom.ContainsBot(id) && !pausedUsers.Contains(id);
		string host = CurrentRoom.host;
		if (eligible(host)) return host;
		// Ordinal order gives the same pick on every client. Example: the host is paused and "b7"
		// and "a3" are eligible, so "a3" becomes host.
		host = CurrentRoom.users.Select(u => u.ID).Where(eligible).OrderBy(id => id, StringComparer.Ordinal).FirstOrDefault();
		// No eligible user: the old host stays and nothing is written.
		if (host == null) return CurrentRoom.host;
		CurrentRoom.host = host;
		photon.UpdateProperty(MultiplayerRoom.HOST, host);
		return host;
	}

	/// <summary>
	/// Takes the room's new properties; users join only through OnUserJoinedRoom (bots excepted), a player back from a pause stays a bot until OnUserResumed
	/// </summary>
	public void UpdateCurrentRoom(MultiplayerRoom room)
	{
		MultiplayerRoom old = CurrentRoom;
		// A room update never creates CurrentRoom; it only changes a room already joined.
		if (old == null || room == null) return;
		MultiplayerRoom updated = new MultiplayerRoom(room);
		// Example: the old room has A and B and the update lists A, B and human C, so C is dropped
		// until OnUserJoinedRoom adds it.
		updated.users.RemoveAll(u => !old.ContainsUser(u) && !updated.ContainsBot(u));
		// Server bots come only from the update; bot seats of humans missing from it are kept.
		updated.bots.AddRange(old.bots.Where(id => !updated.ContainsBot(id) && updated.ContainsUser(id) && !id.StartsWith("server")));
		CurrentRoom = updated;
		if (RoomPropertiesChangedEvent != null) RoomPropertiesChangedEvent(old, updated);
	}

	public void KickedFromRoom(string reason)
	{
		Log("Kicked from room:", reason);
		ToLobby();
		if (OnKickedFromRoomEvent != null) OnKickedFromRoomEvent();
	}

	#endregion

	#region HOST

	void TurnTick()
	{
		// Only the host ticks, only in a match or rematch wait, and only once a turn has begun.
		if ((CurrentState != State.InMatch && CurrentState != State.WaitingForRematch) || CurrentRoom == null || !CurrentRoom.AmIHost() || CurrentRoom.currentTurn < 0) return;
		if (CurrentRoom.turnTimeout > 0)
		{
			// Each tick takes one second off the shared clock, so a full turn lasts about 20
			// ticks.
			photon.UpdateProperty(MultiplayerRoom.TURN_TIMEOUT, CurrentRoom.turnTimeout - 1);
		}
		else if (MatchManager.CurrentMatch != null && !MatchManager.CurrentMatch.MatchEnded && CurrentRoom.UserInTurn != null)
		{
			MultiplayerUser user = CurrentRoom.UserInTurn;
			// At zero the player in turn is reported and the clock resets, so a stalled player is
			// reported about every 20 seconds.
			photon.DoUserTimedOut(user, TURN_TIME);
			photon.UpdateProperty(MultiplayerRoom.TURN_TIMEOUT, TURN_TIME);
			if (OnUserTimedOutEvent != null) OnUserTimedOutEvent(user, TURN_TIME);
		}
	}

	/// <summary>
	/// The host deals when the room is full (an invite room needs its two players, bots fill the rest) or when everyone asked a rematch
	/// </summary>
	void StartMatchIfReady()
	{
		if (CurrentRoom == null || !CurrentRoom.AmIHost()) return;
		if (CurrentState == State.WaitingForMatch)
		{
			// Example: a four-seat random room with three active users keeps waiting.
			if (photon.ActiveUsersCount < (CurrentInvite != null ? 2 : CurrentRoom.numberOfPlayers)) return;
		}
		else if (CurrentState != State.WaitingForRematch || rematchUsers.Count < photon.ActiveAndPausedUsersCount) return;
		rematchUsers.Clear();

		List<string> humans = CurrentRoom.users.Select(u => u.ID).Where(id => !CurrentRoom.ContainsBot(id)).ToList();
		List<string> bots = new List<string>(CurrentRoom.bots);
		while (humans.Count + bots.Count < CurrentRoom.numberOfPlayers) bots.Add("server-" + UnityEngine.Random.Range(10000000, 99999999));
		if (bots.Count > CurrentRoom.bots.Count) photon.AddBotsToRoom(bots.ToArray());

		List<string> order = new List<string>(humans);
		// A friends invite with two humans and two bots alternates the seats: human, bot, human,
		// bot.
		if (CurrentInvite != null && CurrentInvite.friends && humans.Count == 2 && bots.Count == 2) order = new List<string> { humans[0], bots[0], humans[1], bots[1] };
		else order.AddRange(bots);
		// Random rooms shuffle the seat order; invite rooms keep it.
		if (CurrentInvite == null) order = order.OrderBy(id => UnityEngine.Random.value).ToList();

		JSONArray o = new JSONArray();
		foreach (string id in order) o[-1] = id;
		JSONArray d = new JSONArray();
		// The deck's card order is sent as ids, so every client starts from the same card
		// sequence.
		foreach (Card c in new Deck().Cards) d[-1].AsInt = c.globalID;
		JSONClass init = new JSONClass();
		init[Move.INIT_ORDER] = o;
		init[Move.INIT_DECK] = d;

		// Turn -1 lets NextTurn start turn 0 once the clients are set up.
		photon.UpdateProperty(MultiplayerRoom.CURRENT_TURN, -1);
		photon.UpdateProperty(MultiplayerRoom.MATCH_ORDER, o.ToString());
		SendMove(new Move(-1, Move.Type.INITIALIZE, MyID, init.ToString(), "-"));
		SetState(State.InMatch);
	}

	#endregion

	#region CALLBACKS

	public void OnConnectDone()
	{
		// While recovering or still holding a room, a reconnect leaves the state alone.
		if (IsRecovering || CurrentRoom != null) return;
		SetState(State.InLobby);
	}

	public void OnDisconnectDone()
	{
		SetState(State.Disconnected);
		// A drop while DesiredState is InLobby reconnects straight away.
		if (DesiredState == State.InLobby) Connect();
	}

	public void OnOperationFailed(State op, string reason = "")
	{
		Log("Operation failed:", op, reason);
		// Any failure clears the room and invite and returns to the lobby before listeners hear of
		// it.
		ToLobby();
		if (OnOperationFailedEvent != null) OnOperationFailedEvent(op, reason);
	}

	public void OnCreateRoomDone(MultiplayerRoom room)
	{
		if (room == null) OnOperationFailed(State.CreatingRoom, "create");
		else SetState(State.WaitingForMatch);
	}

	public void OnLookForRandomFailed(int numberOfPlayers, bool isScopone)
	{
		// Failures after the search was cancelled are ignored; otherwise a new room with no invite
		// is created.
		if (CurrentState != State.LookingForRandom) return;
		SetState(State.CreatingRoom);
		photon.DoCreateRoom(numberOfPlayers, isScopone, null);
	}

	public void OnUserJoinedRoom(MultiplayerUser user, MultiplayerRoom room)
	{
		if (user.IsMe)
		{
			// Joining from any other state means the join is no longer wanted, so the room is left
			// at once.
			if (CurrentState != State.LookingForRandom && CurrentState != State.CreatingRoom && CurrentState != State.JoiningRoom && CurrentState != State.WaitingForMatch)
			{
				LeaveRoom();
				return;
			}
			CurrentRoom = room;
			SetState(State.WaitingForMatch);
			ChangeCurrentHost(photon.pausedUsers);
			if (OnRoomJoinedEvent != null) OnRoomJoinedEvent(CurrentRoom);
		}
		else if (CurrentRoom != null)
		{
			CurrentRoom.AddUser(user);
		}
		// Any join, own or other, may be the one that fills the room.
		StartMatchIfReady();
	}

	public void OnUserLeftRoom(MultiplayerUser user)
	{
		if (user == null) return;
		if (user.IsMe)
		{
			CurrentRoom = null;
			return;
		}
		if (CurrentRoom == null) return;
		rematchUsers.Remove(user.ID);
		ChangeCurrentHost(photon.pausedUsers);
		// In a random match, the host gives the leaver's ID a bot seat.
		if (CurrentState == State.InMatch && CurrentInvite == null && CurrentRoom.AmIHost()) photon.AddBotsToRoom(user.ID);
		if (OnUserLeftEvent != null) OnUserLeftEvent(user);
	}

	public void OnUserPaused(MultiplayerUser user)
	{
		ChangeCurrentHost(photon.pausedUsers);
		if (OnUserPausedEvent != null) OnUserPausedEvent(user);
	}

	public void OnUserResumed(MultiplayerUser user)
	{
		if (CurrentRoom != null && CurrentRoom.ContainsBot(user) && !user.IsBot)
		{
			MultiplayerRoom old = new MultiplayerRoom(CurrentRoom);
			CurrentRoom.bots.Remove(user.ID);
			if (RoomPropertiesChangedEvent != null) RoomPropertiesChangedEvent(old, CurrentRoom);
		}
		if (OnUserResumedEvent != null) OnUserResumedEvent(user);
	}

	public void OnMoveReceived(Move move)
	{
		if (move == null) return;
		if (move.type == Move.Type.INITIALIZE)
		{
			// A new deal resets rematch tracking on every client, the host included.
			rematchUsers.Clear();
			WantedRematch = false;
			SetState(State.InMatch);
		}
		else if (move.type == Move.Type.RESTART && CurrentRoom != null)
		{
			// a player who left agrees by proxy (the friend who left an invite match): the host plays it as a bot
			rematchUsers.Add(move.sender_id);
			if (!CurrentRoom.ContainsUser(move.sender_id) && ChangeCurrentHost(photon.pausedUsers) == MyID) photon.AddBotsToRoom(move.sender_id);
		}
		if (OnMoveReceivedEvent != null) OnMoveReceivedEvent(move);
		// The turn only moves forward, after listeners have handled the card. Example: move 4 with
		// currentTurn 4 sets turn 5; an older move 3 changes nothing.
		if (move.type == Move.Type.PLAY_CARD && CurrentRoom != null && CurrentRoom.AmIHost() && move.id + 1 > CurrentRoom.currentTurn)
		{
			SetTurn(move.id + 1);
		}
	}

	public void OnInvitePlayerDone(Invite invite, bool success)
	{
		if (!success)
		{
			OnOperationFailed(State.InvitingPlayer, "invite not sent");
			return;
		}
		if (OnInviteSentEvent != null) OnInviteSentEvent(invite);
	}

	public void OnInviteReceived(Invite invite)
	{
		// Busy or already holding an invite: the new one is refused automatically.
		if (CurrentState != State.InLobby || CurrentInvite != null)
		{
			photon.DoRefuseInvite(invite);
			return;
		}
		CurrentInvite = invite;
		if (OnInviteReceivedEvent != null) OnInviteReceivedEvent(invite);
	}

	public void OnInviteRefused()
	{
		// Read before ToLobby clears it, so listeners still get the invite.
		Invite invite = CurrentInvite;
		if (CurrentState != State.InvitingPlayer) return;
		ToLobby();
		if (OnInviteRefusedEvent != null) OnInviteRefusedEvent(invite);
	}

	public void OnInviteCanceled(string sender)
	{
		Invite invite = CurrentInvite;
		// Only the sender of the held invite can cancel it.
		if (invite == null || !invite.fromID.Equals(sender)) return;
		// Outside the lobby the invite was already accepted, so its room is left.
		if (CurrentState == State.InLobby) CurrentInvite = null;
		else LeaveRoom();
		if (OnInviteCanceledEvent != null) OnInviteCanceledEvent(invite);
	}

	public void OnInviteAccepted(string room)
	{
		// Acceptances that arrive after the inviter gave up are ignored.
		if (CurrentState != State.InvitingPlayer) return;
		SetState(State.JoiningRoom);
		photon.DoJoinRoom(room);
	}

	public void OnUserJoinedLobby(string user, string message)
	{
		onlineUsers.Add(user);
		if (OnUserJoinedLobbyEvent != null) OnUserJoinedLobbyEvent(user);
	}

	public void OnUserLeftLobby(string user)
	{
		onlineUsers.Remove(user);
		if (OnUserLeftLobbyEvent != null) OnUserLeftLobbyEvent(user);
	}

	#endregion
}
