using System;
using System.Collections.Generic;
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

	public IMultiplayerManager implementation;
	public Dictionary<string, MultiplayerUser> cachedUsers = new Dictionary<string, MultiplayerUser>();

	public MultiplayerRoom CurrentRoom { get; private set; }
	public State CurrentState { get; private set; }
	public State DesiredState { get; private set; }
	public Invite CurrentInvite { get; private set; }
	public bool WantedRematch { get; private set; }
	public string MyID { get { return implementation.MyID; } }
	public string MyName { get { throw new NotImplementedException(); } }
	public string MyPic { get { throw new NotImplementedException(); } }
	public bool IsRecovering { get { return implementation.Recovering(); } }
	public bool IsConnected { get { throw new NotImplementedException(); } }

	public void Connect() { throw new NotImplementedException(); }
	public void Disconnect() { throw new NotImplementedException(); }
	public void ForceDisconnect() { throw new NotImplementedException(); }
	public void LookForRandom(int numberOfPlayers) { throw new NotImplementedException(); }
	public void InvitePlayer(Invite invite) { throw new NotImplementedException(); }
	public void CancelInvite() { throw new NotImplementedException(); }
	public void CancelJoin() { throw new NotImplementedException(); }
	public void AcceptInvite() { throw new NotImplementedException(); }
	public void RefuseInvite() { throw new NotImplementedException(); }
	public void LeaveRoom() { throw new NotImplementedException(); }
	public void AskRematch() { throw new NotImplementedException(); }
	public void SendMove(Move move) { throw new NotImplementedException(); }
	public void NextTurn() { throw new NotImplementedException(); }
	public bool IsPlayerOnline(string id) { throw new NotImplementedException(); }
	public string ChangeCurrentHost(List<string> pausedUsers) { throw new NotImplementedException(); }
	public void UpdateCurrentRoom(MultiplayerRoom room) { throw new NotImplementedException(); }
	public void KickedFromRoom(string reason) { throw new NotImplementedException(); }

	public void OnConnectDone() { throw new NotImplementedException(); }
	public void OnDisconnectDone() { throw new NotImplementedException(); }
	public void OnOperationFailed(State op, string reason = "") { throw new NotImplementedException(); }
	public void OnCreateRoomDone(MultiplayerRoom room) { throw new NotImplementedException(); }
	public void OnLookForRandomFailed(int numberOfPlayers, bool isScopone) { throw new NotImplementedException(); }
	public void OnUserJoinedRoom(MultiplayerUser user, MultiplayerRoom room) { throw new NotImplementedException(); }
	public void OnUserLeftRoom(MultiplayerUser user) { throw new NotImplementedException(); }
	public void OnUserPaused(MultiplayerUser user) { throw new NotImplementedException(); }
	public void OnUserResumed(MultiplayerUser user) { throw new NotImplementedException(); }
	public void OnMoveReceived(Move move) { throw new NotImplementedException(); }
	public void OnInvitePlayerDone(Invite invite, bool success) { throw new NotImplementedException(); }
	public void OnInviteReceived(Invite invite) { throw new NotImplementedException(); }
	public void OnInviteRefused() { throw new NotImplementedException(); }
	public void OnInviteCanceled(string sender) { throw new NotImplementedException(); }
	public void OnInviteAccepted(string room) { throw new NotImplementedException(); }
	public void OnUserJoinedLobby(string user, string message) { throw new NotImplementedException(); }
	public void OnUserLeftLobby(string user) { throw new NotImplementedException(); }
}
