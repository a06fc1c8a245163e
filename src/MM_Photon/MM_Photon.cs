/*
 * Bridges the game's multiplayer layer to Photon. A realtime client handles rooms, room properties
 * and move events, while a chat client carries invites, invite replies and private moves. The
 * constructor creates both clients, wires them to a persistent MM_PhotonMono object and subscribes
 * to the MultiplayerManager move and state events. Each outgoing move is kept in a shared list
 * until a move with the same id is received. Until then a coroutine resends it up to ten times at
 * five-second intervals, and entering the lobby or rematch wait clears the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using ExitGames.Client.Photon.LoadBalancing;
using SimpleJSON;
using Daltebex;
using Daltebex.Dynamo;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class MM_Photon : IMultiplayerManager
{
	public const string GAME_APP_ID = "YOUR_PHOTON_GAME_APP_ID";
	public const string CHAT_APP_ID = "YOUR_PHOTON_CHAT_APP_ID";
	/// <summary>
	/// Seconds; multiplied by 1000 for the room's EmptyRoomTtl and PlayerTtl, so an empty room or a
	/// disconnected player is kept for 30000 ms.
	/// </summary>
	public const int ROOM_RESILIENCY = 30;
	public const byte EVENT_CODE_MOVE = 0;
	public const byte EVENT_CODE_USER_PAUSED = 1;
	public const byte EVENT_CODE_USER_RESUMED = 2;
	public const byte EVENT_CODE_USER_LEFT = 3;
	public const string GAME_VERSION = "10";
	public const string CHAT_VERSION = "10";
	public const string LOBBY_CHAT_CHANNEL = "LobbyChat";
	public const string USER_JOINED_CHAT = "J";
	public const string USER_LEFT_CHAT = "L";
	public const string REFUSE_INVITE_CODE = "REFUSE";
	public const string CANCEL_INVITE_CODE = "CANCEL";

	public PhotonGameClient GameClient { get; private set; }
	public ChatClient ChatClient { get; private set; }

	public bool recovering;
	/// <summary>
	/// Nicknames of players who paused; ActiveUsersCount leaves them out, and the list is emptied
	/// when the state returns to the lobby.
	/// </summary>
	public List<string> pausedUsers = new List<string>();

	private const int RETRY_SEND_MOVE_ATTEMPS = 10;
	private const float RETRY_DELAY = 5f;
	/// <summary>
	/// Moves raised but not yet confirmed; each entry is watched by its own _VerifySendMove
	/// coroutine, which stops as soon as the entry is gone.
	/// </summary>
	private List<Move> sentMoves = new List<Move>();


	private MM_PhotonMono mono;


	public MM_Photon() {
		recovering = false;
		CreateClients();

		// Received moves confirm sent ones through this subscription; without it every move would
		// be resent until the retry limit.
		MultiplayerManager.Instance.OnMoveReceivedEvent += OnMoveReceived;
		MultiplayerManager.Instance.OnStateChangedEvent += OnStateChanged;
	}

	public string MyID {
		get { return SyncManager.MyUsername; }
	}

	public string MyName {
		get {
			SocialProfile social = UsersManager.PreferredLocalSocialData();
			if (social == null) return SyncManager.DisplayNickname;
			return social.name;
		}
	}

	public string MyPic {
		get {
			SocialProfile social = UsersManager.PreferredLocalSocialData();
			if (social == null) return "-";
			return social.pic;
		}
	}

	public bool IsReadyForInvites {
		get { return ChatClient.CanChat; }
	}

	public int ActiveAndPausedUsersCount {
		get {
			if (GameClient.CurrentRoom == null) return 0;
			// While an invite is pending the count is fixed at 2, whatever the room currently
			// holds.
			if (MultiplayerManager.Instance.CurrentInvite != null) return 2;
			return GameClient.CurrentRoom.Players.Count;
		}
	}

	public int ActiveUsersCount {
		get {
			if (GameClient.CurrentRoom == null) return 0;
			int count = 0;
			foreach (var p in GameClient.CurrentRoom.Players) {
				// A player counts only if Photon does not mark them inactive and their nickname,
				// which CreateClients sets to MyID, is not in pausedUsers.
				if (!p.Value.IsInactive && !pausedUsers.Contains(p.Value.NickName)) count++;
			}
			return count;
		}
	}

	public string FullIDToMultiplayerID(string fullID) {
		return fullID;
	}

	/// <summary>
	/// Builds fresh game and chat clients and points the single MM_PhotonMono at them; the mono
	/// object is created only on the first call and survives scene loads, so later calls reuse it.
	/// </summary>
	private void CreateClients() {
		GameClient = new PhotonGameClient(this);
		GameClient.AppId = GAME_APP_ID;
		GameClient.AppVersion = GAME_VERSION;

		// Set the (unique) userId before connecting
		GameClient.NickName = MyID;
		GameClient.UserId = MyID;

		// auto-join lobby to make server send the room list 
		GameClient.AutoJoinLobby = true;

		Debug.Log("Create Clients");

		PhotonChatClient chatListener = new PhotonChatClient();
		ChatClient = new ChatClient(chatListener, ConnectionProtocol.Udp);

		chatListener.SetClients(ChatClient, GameClient);

		// Mono has to be created on the main thread.
		if (mono == null) {
			Debug.Log("Create mono");
			GameObject go = new GameObject("PhotonObject");
			UnityEngine.Object.DontDestroyOnLoad(go);
			mono = go.AddComponent<MM_PhotonMono>();
			Debug.Log("Mono created? " + (go != null) + " " + (mono != null));
		}

		mono.SetGameClient(GameClient);
		mono.SetChatClient(ChatClient);
		mono.SetChatListener(chatListener);
		mono.SetMaster(this);
	}

	public bool Recovering() {
		return recovering;
	}

	/// <summary>
	/// Connects the game client to the "eu" master server unless it is already connected, in which
	/// case OnConnectDone is scheduled half a second later instead.
	/// </summary>
	public void DoConnect() {
		GameClient.UserId = MyID;
		if (!GameClient.IsConnected) {
			if (GameClient.ConnectToRegionMaster("eu") == false) {
				// A refused connect call is reported as a failure only when the client is still
				// not connected.
				if (!GameClient.IsConnected) {
					MultiplayerManager.Instance.OnOperationFailed(MultiplayerManager.State.Connecting, String.Empty);
				}
			}
		}
		else {
			MultiplayerManager.Instance.Invoke(MultiplayerManager.Instance.OnConnectDone, 0.5f);
		}

		ExitGames.Client.Photon.Chat.AuthenticationValues newAuthValues = new ExitGames.Client.Photon.Chat.AuthenticationValues();
		newAuthValues.UserId = MyID;

		// The chat client connects on every call, whether or not the game client was already
		// connected.
		ChatClient.Connect(CHAT_APP_ID, CHAT_VERSION, newAuthValues);

	}

	public void DoDisconnect() {
		GameClient.Disconnect();
		// Setting the offline status and calling Service before Disconnect lets the status update
		// go out before the chat connection closes.
		ChatClient.SetOnlineStatus(ChatUserStatus.Offline, null);
		ChatClient.Service();
		ChatClient.Disconnect();
	}

	public void DoLookForRandom(int players) {
		bool scopone = MatchManager.IsScopone;
		// Photon matches rooms on these expected properties and uses the player count as max
		// players; a false return means the request was not sent.
		if (!GameClient.OpJoinRandomRoom(PhotonHelpers.CreateRoomProperties(players, scopone), Convert.ToByte(players))) {
			MultiplayerManager.Instance.OnLookForRandomFailed(players, scopone);
		}
	}

	public void DoCreateRoom(int numberOfPlayers, bool isScopone, Invite invite) {

		// if it's not an invitation, create a normal, visible room
		// else create an hidden room, of which the room-name is the invite code + random,
		// room-name must be unique because multiple invites could be sent from the same person
		// and the room lasts until the match ends
		string name = string.Empty;
		// The random suffix is zero-padded to five digits, 0 to 99998; for example MyID "abc" and
		// a draw of 42 give "abc-00042".
		if (invite == null) name = string.Format("{0}-{1}", MyID, UnityEngine.Random.Range(0, 99999).ToString("D5"));
		else name = invite.RoomName() + UnityEngine.Random.Range(0, 99999).ToString("D5");

		MultiplayerManager.Instance.Log(String.Format("CreateTurnbasedRoom(): {0}", name));

		string[] properties = new string[0];
		// Only these keys are exposed in the lobby room list; invite rooms also expose "v", though
		// they are created hidden.
		if (invite == null) properties = new string[] { "t", "n", "s" };
		else properties = new string[] { "t", "n", "v", "s" };

		Hashtable propsToSet = PhotonHelpers.CreateRoomProperties(numberOfPlayers, isScopone, invite);
		// Turn timeout in seconds; ToMultiplayerRoom reads it back with Convert.ToInt32, giving
		// 20.
		propsToSet.Add("m", 20f);

		RoomOptions options = new RoomOptions() {
			MaxPlayers = Convert.ToByte(numberOfPlayers),
			CustomRoomProperties = propsToSet,
			CustomRoomPropertiesForLobby = properties,
			IsOpen = true,
			IsVisible = invite == null,
			CleanupCacheOnLeave = false,
			CheckUserOnJoin = false,
			EmptyRoomTtl = ROOM_RESILIENCY * 1000,
			PlayerTtl = ROOM_RESILIENCY * 1000
		};

		if (!GameClient.OpCreateRoom(name, options, TypedLobby.Default)) {
			MultiplayerManager.Instance.OnCreateRoomDone(null);
		}
	}

	public void DoDestroyRoom(MultiplayerRoom room) {
	}

	public void DoJoinRoom(string room) {
		if (!GameClient.OpJoinRoom(room)) MultiplayerManager.Instance.OnOperationFailed(MultiplayerManager.State.JoiningRoom, "do");
	}

	public void DoLeaveRoom() {
		MultiplayerManager.Instance.Log("called opLeave");
		// When the local player is alone, the host property "h" is emptied first, while
		// CurrentRoom is still set and UpdateProperty can reach it.
		if (MultiplayerManager.Instance.CurrentRoom != null && MultiplayerManager.Instance.CurrentRoom.AmIAlone()) UpdateProperty("h", string.Empty);
		GameClient.OpLeaveRoom(false);
		// Service flushes the leave request at once, and the local user is reported as gone
		// without waiting for the server's answer.
		GameClient.Service();
		MultiplayerManager.Instance.OnUserLeftRoom(MultiplayerUser.Me());
	}

	public void DoRematch() {
	}

	public void DoUserTimedOut(MultiplayerUser user, float time) {
	}

	public void DoInvitePlayer(Invite invite, bool push) {
		// The invite travels as JSON in a private chat message, and the chat client's send result
		// is passed on as the outcome; push invites go through SyncManager instead.
		if (!push) MultiplayerManager.Instance.OnInvitePlayerDone(invite, ChatClient.SendPrivateMessage(invite.toID, invite.ToJSON()));
		else SyncManager.SendPushInvite(invite);
	}

	public void DoCancelInvitePlayer(Invite invite) {
		// The cancel goes to the invitee and the refusal below goes to the inviter, both as a JSON
		// object whose "r" field holds the code.
		ChatClient.SendPrivateMessage(invite.toID, "{\"r\":\"" + CANCEL_INVITE_CODE + "\"}");
	}

	public void DoAcceptInvite(string user, MultiplayerRoom room) {
	}

	public void DoRefuseInvite(Invite invite) {
		ChatClient.SendPrivateMessage(invite.fromID, "{\"r\":\"" + REFUSE_INVITE_CODE + "\"}");
	}

	private void OnStateChanged(MultiplayerManager.State state) {
		if (state == MultiplayerManager.State.InLobby || state == MultiplayerManager.State.WaitingForRematch) {
			// Emptying the list ends every pending _VerifySendMove loop at its next check, so no
			// old move is resent into a new match.
			sentMoves.Clear();
		}

		if (state == MultiplayerManager.State.InLobby) pausedUsers.Clear();
	}

	#region SEND_RECEIVE_MOVES

	public void OnMoveReceived(Move m) {
		ConfirmMove(m);
	}

	private void ConfirmMove(Move m) {

		lock (sentMoves) {
			// Walking backwards lets RemoveAt drop every entry with this id without skipping the
			// element after a removed one.
			for (int i = sentMoves.Count - 1; i >= 0; i--) {
				if (sentMoves[i].id == m.id) {
					sentMoves.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// Returns true while a move with this id is still awaiting confirmation in sentMoves.
	/// </summary>
	private bool NotSentMove(Move m) {
		lock (sentMoves) {
			foreach (Move sentMove in sentMoves) {
				if (sentMove.id == m.id) {
					return true;
				}
			}
			return false;
		}
	}

	public void DoSendMove(Move m) {

		// When the host starts a match, cached move events are first removed from the room cache
		// and the room is closed and hidden, so later joiners don't receive moves from before this
		// point.
		if (m.type == Move.Type.INITIALIZE && MultiplayerManager.Instance.CurrentRoom.AmIHost()) {
			GameClient.OpRaiseEvent(EVENT_CODE_MOVE, null, true, new RaiseEventOptions() {
				CachingOption = EventCaching.RemoveFromRoomCache,
				InterestGroup = 0,
				SequenceChannel = 0,
				Receivers = ReceiverGroup.All
			});
			GameClient.CurrentRoom.IsOpen = false;
			GameClient.CurrentRoom.IsVisible = false;
			GameClient.Service();
		}
		
		// recovery moves should not be persistents because they're
		// used only if you're the host, and as soon as you are, you stop asking for recovery
		// persistents moves do not come along with the Join operation.
		// PERSISTS means other players can always rejoin in the future or new players can join
		// and start from the last trick made.
		bool persists = !(m.type == Move.Type.RECOVER || m.type == Move.Type.RECOVER_ANSWER);
		GameClient.OpRaiseEvent(EVENT_CODE_MOVE, m.JSON.ToString(), true, new RaiseEventOptions() {
			CachingOption = persists ? EventCaching.AddToRoomCache : EventCaching.DoNotCache,
			Receivers = ReceiverGroup.All,
			SequenceChannel = 0,
			InterestGroup = 0
		});

		sentMoves.Add(m);
		MultiplayerManager.Instance.StartCoroutine(_VerifySendMove(m, persists));
	}

	/// <summary>
	/// Each attempt polls every frame for up to RETRY_DELAY seconds of real time; if the move is
	/// still unconfirmed it waits out any recovery and raises it again with the same caching. Ten
	/// attempts give about 50 seconds plus recovery time before the move is dropped.
	/// </summary>
	private IEnumerator _VerifySendMove(Move m, bool cache) {
		int attempts = 0;
		while (attempts < RETRY_SEND_MOVE_ATTEMPS) {
			float started = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - started < RETRY_DELAY) {
				if (!NotSentMove(m)) {
					yield break;
				}
				yield return 0;
			}
			if (NotSentMove(m)) {
				while (recovering) yield return new WaitForSeconds(0.1f);
				MultiplayerManager.Instance.Log("Failed to send move " + m.id + " retry attempt #" + (attempts + 1));
				GameClient.OpRaiseEvent(EVENT_CODE_MOVE, m.JSON.ToString(), true, new RaiseEventOptions() {
					CachingOption = cache ? EventCaching.AddToRoomCache : EventCaching.DoNotCache,
					Receivers = ReceiverGroup.All,
					SequenceChannel = 0,
					InterestGroup = 0
				});
			}
			else yield break;

			attempts++;
		}
		// confirm move just to remove it from list 
		ConfirmMove(m);
	}

	#endregion


	/// <summary>
	/// Private moves skip the room event and the retry list and go straight to one user over chat.
	/// </summary>
	public void DoSendPrivateMove(Move m, string user) {
		ChatClient.SendPrivateMessage(user, m.JSON.ToString());
	}

	public bool NeedConnection() {

		// No connection is wanted during login, while a social network is being added, or while
		// disconnecting; otherwise only a multiplayer match in progress or the multiplayer menu
		// pages need one.
		if (UIManager.IsSpinnerOpen(UIManager.SN_LOGIN_SPINNER_ID) || DynamoAddSocialNetwork.IsRunning ||
			MultiplayerManager.Instance.CurrentState == MultiplayerManager.State.Disconnecting) {
			return false;
		}

		if (UIManager.CurrentPage == UIPage.Game && MatchManager.CurrentMatch != null && MatchManager.CurrentMatch.Type == MatchManager.Type.MultiPlayer) {
			return true;
		}
		if (UIManager.CurrentPage == UIPage.MainMenu) {
			if (UIManager.CurrentSubPage == UIManager.SubPage.MultiPlayer || UIManager.CurrentSubPage == UIManager.SubPage.MultiDetails) {
				return true;
			}
		}

		return false;
	}

	public void AddBotsToRoom(params string[] ids) {
		if (GameClient.CurrentRoom != null) {
			object val = null;
			if (GameClient.CurrentRoom.CustomProperties.ContainsKey("b")) val = GameClient.CurrentRoom.CustomProperties["b"];
			JSONArray bots = new JSONArray();
			if (val != null) {
				bots = JSON.Parse(val.ToString()).AsArray;
			}
			foreach (string id in ids) {
				if (!bots.Contains(id)) {
					// In SimpleJSON an index of -1 appends, and listed ids are skipped; adding "x"
					// and "y" to ["x"] gives ["x","y"], which then replaces the whole stored
					// value.
					bots[-1] = id;
				}
			}

			UpdateProperty("b", bots.ToString());
		}
	}

	public void RemoveBotsFromRoom(params string[] ids) {
		if (GameClient.CurrentRoom != null) {
			object val = null;
			if (GameClient.CurrentRoom.CustomProperties.ContainsKey("b")) val = GameClient.CurrentRoom.CustomProperties["b"];
			JSONArray bots = new JSONArray();
			if (val != null) {
				bots = JSON.Parse(val.ToString()).AsArray;
			}

			foreach (string id in ids) {
				foreach (JSONNode bNode in bots) {
					if (bNode.Value.Equals(id)) {
						bots.Remove(bNode);
						// Only the first match per id is removed, and leaving the loop stops
						// enumerating the array once it has changed.
						break;
					}
				}
			}

			UpdateProperty("b", bots.ToString());
		}
	}

	public void UpdateProperty(string prop, object val) {
		if (GameClient != null && GameClient.CurrentRoom != null) {
			Hashtable toset = new Hashtable();
			toset.Add(prop, val);

			// The single-key table is sent and flushed at once with Service; nothing happens when
			// there is no room.
			GameClient.OpSetCustomPropertiesOfRoom(toset);
			GameClient.Service();
		}
	}

	public void ReadProperty(string prop, Action<object> callback) {
		if (callback != null) {
			object val = null;
			// CurrentRoom must be set; a missing key reaches the callback as null, and with no
			// callback nothing is read.
			if (GameClient.CurrentRoom.CustomProperties.ContainsKey(prop)) val = GameClient.CurrentRoom.CustomProperties[prop];
			callback(val);
		}
	}
}
