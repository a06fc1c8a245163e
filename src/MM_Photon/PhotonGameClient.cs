/*
 * Connects a Photon load-balancing client to the game's MultiplayerManager. It overrides the
 * client's operation-response, event and status callbacks and turns their results into manager
 * calls, leaving the manager's state checks to decide which results matter. It also runs a
 * pause/resume protocol over custom events 1 and 2, each carrying a user id "u" and a pause id
 * "i". The waitingResumes map tracks which pause ids are still open, and the master's pausedUsers
 * list records who is paused, moving the host away from a paused user. Joins and property changes
 * rebuild the manager's room view through ParsePropertyChange, which also fills in bots.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using ExitGames.Client.Photon.Chat;
using Daltebex;

public class PhotonGameClient : LoadBalancingClient
{
    /// <summary>
    /// Owner object that supplies ChatClient, GameClient, pausedUsers, UpdateProperty and
    /// Recovering to the handlers below.
    /// </summary>
    private MM_Photon master = null;
    /// <summary>
    /// realtimeSinceStartup value from the last ParsePropertyChange that found a room.
    /// </summary>
    public float lastPropChanges = 0f;

    /// <summary>
    /// Keyed by pause id: false means the pause was accepted and its resume is still pending, true
    /// means it was resumed. A pause id is therefore accepted once and resumed once, and repeated
    /// or cached copies are ignored.
    /// </summary>
    private Dictionary<long, bool> waitingResumes = new Dictionary<long, bool>();
    /// <summary>
    /// Pause id of the local user's latest pause, or -1 once RaiseResumedEvent has sent it.
    /// </summary>
    public long lastPauseEventID = -1;

    public PhotonGameClient(MM_Photon master)
        : base(ConnectionProtocol.Udp)
    {
        this.master = master;

        // Whenever the manager reports a paused user, OnUserPaused sends that user a private chat
        // acknowledgement.
        MultiplayerManager.Instance.OnUserPausedEvent += OnUserPaused;
        MultiplayerManager.Instance.OnStateChangedEvent += OnStateChanged;
    }

    private void OnStateChanged(MultiplayerManager.State state)
    {
        if (state == MultiplayerManager.State.InLobby)
        {
            // Pause ids from the previous room are dropped on return to the lobby, so they cannot
            // block or match events in the next room.
            waitingResumes.Clear();
        }
    }

    private void OnUserPaused(MultiplayerUser user)
    {
        if (MultiplayerManager.Instance.CurrentRoom != null)
        {
            MultiplayerManager.Instance.Log("Sending ack pause to " + user.ID);
            // The message is the "%P%" marker followed by the local tick count.
            master.ChatClient.SendPrivateMessage(user.ID, "%P%" + DateTime.Now.Ticks.ToString());
        }
    }

    /// <summary>
    /// Used only to make log lines readable, and every code without a case maps to "Unknown".
    /// </summary>
    private string GetOperationResponseString(OperationResponse operationResponse)
    {
        switch (operationResponse.OperationCode)
        {
            case OperationCode.Authenticate:
                return "Authenticate";
            case OperationCode.ChangeGroups:
                return "ChangeGroups";
            case OperationCode.CreateGame:
                return "CreateGame";
            case OperationCode.FindFriends:
                return "FindFriends";
            case OperationCode.GetLobbyStats:
                return "GetLobbyStats";
            case OperationCode.GetProperties:
                return "GetProperties";
            case OperationCode.GetRegions:
                return "GetRegions";
            case OperationCode.JoinGame:
                return "JoinGame";
            case OperationCode.JoinLobby:
                return "JoinLobby";
            case OperationCode.JoinRandomGame:
                return "JoinRandomGame";
            case OperationCode.Leave:
                return "Leave";
            case OperationCode.LeaveLobby:
                return "LeaveLobby";
            case OperationCode.RaiseEvent:
                return "RaiseEvent";
            case OperationCode.SetProperties:
                return "SetProperties";
            case OperationCode.WebRpc:
                return "WebRpc";
            default:
                return "Unknown";
        }
    }

    public override void OnOperationResponse(OperationResponse operationResponse)
    {
        MultiplayerManager.Instance.Log("OnOperationResponse " + GetOperationResponseString(operationResponse) + " " + (operationResponse.ReturnCode == (short)0) );
        // The base client handles the response first, and only then is the manager notified.
        base.OnOperationResponse(operationResponse);

        switch (operationResponse.OperationCode)
        {
            case OperationCode.JoinLobby:
                if (operationResponse.ReturnCode == (short)0)
                {
                    // Joining the lobby is the step that completes a connect.
                    MultiplayerManager.Instance.OnConnectDone();
                }
                else
                {
                    MultiplayerManager.Instance.OnOperationFailed(MultiplayerManager.State.Connecting);
                }
                break;

            case OperationCode.SetProperties:
                if (operationResponse.ReturnCode == 0)
                {
                    // A successful SetProperties is replayed as a synthetic PropertiesChanged
                    // event with empty parameters. In OnEvent it has no target actor number, so
                    // targetPlayerId stays 0 and ParsePropertyChange refreshes the room straight
                    // away.
                    OnEvent(new EventData { Code = EventCode.PropertiesChanged, Parameters = new Dictionary<byte, object>() });
                }
                break;


            case OperationCode.JoinGame:
                // Only failures are reported here, and only while joining or recovering. A
                // successful join reaches the manager through the Join event instead.
                if (MultiplayerManager.Instance.CurrentState == MultiplayerManager.State.JoiningRoom || master.Recovering())
                {
                    if (operationResponse.ReturnCode != (short)0)
                    {
                        MultiplayerManager.Instance.OnOperationFailed(MultiplayerManager.State.JoiningRoom, "opFailed " + operationResponse.ReturnCode);
                    }
                }
                break;

            case OperationCode.CreateGame:
                if (MultiplayerManager.Instance.CurrentState == MultiplayerManager.State.CreatingRoom)
                {
                    if (operationResponse.ReturnCode == 0)
                    {
                        // Success is reported only when a room exists to convert for the manager.
                        if (CurrentRoom != null)
                        {
                            MultiplayerManager.Instance.OnCreateRoomDone(PhotonHelpers.ToMultiplayerRoom(CurrentRoom));
                        }
                    }
                    else
                    {
                        MultiplayerManager.Instance.OnOperationFailed(MultiplayerManager.State.CreatingRoom);
                    }
                }
                break;

            case OperationCode.JoinRandomGame:
                if (MultiplayerManager.Instance.CurrentState == MultiplayerManager.State.LookingForRandom)
                {
                    if (operationResponse.ReturnCode != 0)
                    {
                        // The fallback passes on the player count and game mode from UIManager and
                        // MatchManager.
                        MultiplayerManager.Instance.OnLookForRandomFailed(UIManager.MultiplayerNumber, MatchManager.IsScopone); //no rooms available, create one
                    }
                }

                break;

            case OperationCode.Leave:
                MultiplayerManager.Instance.Log("opLeave done");
                // The Leave response is reported as the local user leaving, whatever its return
                // code.
                MultiplayerManager.Instance.OnUserLeftRoom(MultiplayerUser.Me());
                break;

            case OperationCode.RaiseEvent:
                if (operationResponse.OperationCode == 0) {
                    if (operationResponse.ReturnCode != 0)
                    {
                        MultiplayerManager.Instance.LogError("Failed to raise event move");
                    }
                    else
                    {
                        MultiplayerManager.Instance.Log("Raise event move ok " + operationResponse.ToStringFull());
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Codes 0, 1 and 2 are the game's own Move, Pause and Resume events, and these names appear
    /// only in logs.
    /// </summary>
    private string GetEventCodeString(EventData photonEvent)
    {
        switch (photonEvent.Code)
        {
            case EventCode.AppStats:
                return "AppStats";
            case EventCode.CacheSliceChanged:
                return "CacheSliceChanged";
            case EventCode.ErrorInfo:
                return "ErrorInfo";
            case EventCode.GameList:
                return "GameList";
            case EventCode.GameListUpdate:
                return "GameListUpdate";
            case EventCode.Join:
                return "Join";
            case EventCode.Leave:
                return "Leave";
            case EventCode.Match:
                return "Match";
            case EventCode.PropertiesChanged:
                return "PropertiesChanged";
            case EventCode.QueueState:
                return "QueueState";

            case (byte)0:
                return "Move";
            case (byte)1:
                return "Pause";
            case (byte)2:
                return "Resume";

            default:
                return "Unknown";
        }
    }


    public void RaisePausedEvent()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["u"] = UserId;
        // The pause id is the current tick count minus a random 10000–99999. For example,
        // 1,000,000,000 ticks with 50,000 drawn gives 999,950,000, so two pauses in the same tick
        // are unlikely to share an id.
        lastPauseEventID = DateTime.Now.Ticks - UnityEngine.Random.Range(10000, 99999);
        data["i"] = lastPauseEventID;
        // The event goes to the other players only and is added to the room cache, so players who
        // join later also receive it.
        OpRaiseEvent(1, data, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache, InterestGroup = (byte)0, SequenceChannel = 1, Receivers = ReceiverGroup.Others });

        // Receivers.Others leaves out the sender, so the same pause is fed to OnEvent locally.
        // That local copy has no actor number, which makes IsSentByUser accept it.
        OnEvent(new EventData { Code = 1, Parameters = new Dictionary<byte, object> { { ParameterCode.CustomEventContent, data } } });
        // Service sends the queued operation without waiting for the next regular service call.
        Service();
    }

    public void RaiseResumedEvent()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["u"] = UserId;
        // The pending pause id has to be copied into the payload before it is reset on the next
        // line.
        data["i"] = lastPauseEventID;
        lastPauseEventID = -1;
        // ReceiverGroup.All also delivers the resume to the sender, so every client, this one
        // included, handles it in OnEvent.
        OpRaiseEvent(2, data, true, new RaiseEventOptions() { CachingOption = EventCaching.AddToRoomCache, InterestGroup = (byte)0, SequenceChannel = 1, Receivers = ReceiverGroup.All });
        Service();
    }

    /// <summary>
    /// remove user from the paused list and return the currentHost
    /// </summary>
    string RemovePausedUser(string user)
    {
        if (MultiplayerManager.Instance.CurrentRoom == null)
        {
            // Callers then get null, which never equals MyID, so no host-only action follows.
            return null;
        }
        // Every copy of the user is removed. The loop runs backwards so RemoveAt does not shift
        // entries it has not yet checked.
        for (int i = master.pausedUsers.Count-1; i >= 0; i--)
        {
            if (master.pausedUsers[i].Equals(user))
            {
                master.pausedUsers.RemoveAt(i);
            }
        }

        MultiplayerManager.Instance.Log("Removed paused user " + user);

        string currentHost = MultiplayerManager.Instance.CurrentRoom.host;

        // If the host is still paused after the removal, the manager picks a new host from the
        // paused list, and that id is returned.
        if (master.pausedUsers.Contains(MultiplayerManager.Instance.CurrentRoom.host))
        {
            currentHost = MultiplayerManager.Instance.ChangeCurrentHost(master.pausedUsers);
        }

        return currentHost;
    }

    public override void OnEvent(EventData photonEvent)
    {
        switch (photonEvent.Code)
        {
            // Custom events 0, 1 and 2 are handled here without calling base.OnEvent.
            case (byte)0:
                MultiplayerManager.Instance.Log("OnEvent " + GetEventCodeString(photonEvent));
                object rawData;
                try
                {
                    if (photonEvent.Parameters.TryGetValue(245, out rawData))
                    {
                        // The move payload is a JSON string. Any exception from parsing or from
                        // the manager is swallowed, so a bad move is dropped without ending event
                        // handling.
                        MultiplayerManager.Instance.OnMoveReceived(Move.FromJson(rawData as string));
                    }
                }
                catch
                {
                }
                break;

            case (byte)1:
                MultiplayerManager.Instance.Log("OnEvent " + GetEventCodeString(photonEvent));
                // A pause is accepted only inside a room, with a dictionary payload that holds
                // both "u" and "i".
                if (MultiplayerManager.Instance.CurrentRoom != null && photonEvent.Parameters.TryGetValue(245, out rawData) && (rawData is Dictionary<string, object>))
            {
                Dictionary<string, object> data = rawData as Dictionary<string, object>;
                if (data.ContainsKey("u")
                && data.ContainsKey("i"))
                {
                    // The id is converted with Convert.ToInt64, which accepts whatever numeric
                    // type the payload arrived as.
                    long id = System.Convert.ToInt64(data["i"]);
                    string pauseUserId = data["u"] as string;

                    // A pause is recorded only the first time its id is seen and only if the
                    // sender matches "u". Cached replays and the second copy of a pause are
                    // ignored, and AddOnce keeps each user listed once.
                    if (!waitingResumes.ContainsKey(id) && IsSentByUser(photonEvent, pauseUserId))
                    {
                        waitingResumes[id] = false;
                        MultiplayerManager.Instance.Log("Added paused user " + pauseUserId);
                        master.pausedUsers.AddOnce(pauseUserId);
                        
                    }

                }
            }
                break;

            case (byte)2:
                MultiplayerManager.Instance.Log("OnEvent " + GetEventCodeString(photonEvent));
                if (MultiplayerManager.Instance.CurrentRoom != null && photonEvent.Parameters.TryGetValue(245, out rawData) && (rawData is Dictionary<string, object>))
            {
                Dictionary<string, object> data = rawData as Dictionary<string, object>;
                if (data.ContainsKey("u")
                && data.ContainsKey("i"))
                {
                    long id = System.Convert.ToInt64(data["i"]);
                    string resumeUserId = data["u"] as string;

                    // A resume counts only for a pending pause id (false) from the user named in
                    // it. Setting the entry to true makes a repeated resume do nothing.
                    if (waitingResumes.ContainsKey(id) && waitingResumes[id] == false && IsSentByUser(photonEvent, resumeUserId))
                    {
                        waitingResumes[id] = true;
                        string currentHost = RemovePausedUser(resumeUserId);

                        // Only the host, after any reassignment in RemovePausedUser, extends the
                        // turn. When the resumed user is in turn and the timeout is below 20, "m"
                        // is raised by 5, so 12 becomes 17, while 20 or more is left as it is.
                        if (MultiplayerManager.Instance.MyID.Equals(currentHost))
                        {
                            if (MultiplayerManager.Instance.CurrentRoom.UserInTurn != null && resumeUserId.Equals(MultiplayerManager.Instance.CurrentRoom.UserInTurn.ID) && MultiplayerManager.Instance.CurrentRoom.turnTimeout < 20)
                            {
                                master.UpdateProperty("m", MultiplayerManager.Instance.CurrentRoom.turnTimeout + 5);
                            }
                        }
                    }
                }
            }
                break;

            case (byte)EventCode.PropertiesChanged:
                MultiplayerManager.Instance.Log("OnEvent " + GetEventCodeString(photonEvent));
                // The base client applies the property change before the room is rebuilt from
                // CurrentRoom.
                base.OnEvent(photonEvent);
                int targetPlayerId = 0;
                if (photonEvent.Parameters.ContainsKey((byte)ParameterCode.TargetActorNr))
                {
                    targetPlayerId = (int)photonEvent[(byte)ParameterCode.TargetActorNr];
                }


                // The room is rebuilt only when there is no positive target actor number, which
                // includes the synthetic event raised after SetProperties.
                if (targetPlayerId <= 0)
                {
                    ParsePropertyChange();
                }

                break;

            case EventCode.Join:
                MultiplayerManager.Instance.Log("OnEvent " + GetEventCodeString(photonEvent));
                // The base handles the join first, so CurrentRoom already contains the new player
                // when it is read below.
                base.OnEvent(photonEvent);
                if (photonEvent.Parameters.TryGetValue(ParameterCode.PlayerProperties, out rawData))
                {
                    MultiplayerUser user = PhotonHelpers.MUserFromObject(rawData);
                    if (user != null)
                    {
                        ParsePropertyChange();

                        if (MultiplayerManager.Instance.CurrentRoom != null && MultiplayerManager.Instance.CurrentRoom.ContainsUser(user))
                        {
                            if (MultiplayerManager.Instance.CurrentRoom != null)
                            {
                                // A user already in the room who is paused, or who is currently
                                // stood in for by a bot, has come back. The manager is told they
                                // resumed, and if it is the local user, the resume event is also
                                // broadcast.
                                if (master.pausedUsers.Contains(user.ID) || MultiplayerManager.Instance.CurrentRoom.ContainsBot(user.ID))
                                {
                                    if (user.ID.Equals(MultiplayerManager.Instance.MyID))
                                    {
                                        RaiseResumedEvent();
                                    }
                                    MultiplayerManager.Instance.OnUserResumed(user);
                                }
                            }
                        }
                        else
                        {
                            //gestione amici
                            foreach (var item in CurrentRoom.Players)
                            {
                                object userImage = null;
                                // Each player's "f" property is the fullID written by
                                // SetUserProperties, and it is added as a chat friend unless the
                                // joining user is a bot or the local user.
                                if (item.Value.CustomProperties.TryGetValue("f", out userImage) && userImage != null && !user.IsBot && !user.IsMe)
                                {
                                    master.ChatClient.AddFriends(new string[] { userImage as string });
                                }
                            }

                            // When the local user joins on an invite, the inviting friend is sent
                            // the room name as {"r":"<name>"}.
                            if (user.IsMe && MultiplayerManager.Instance.CurrentInvite != null && !string.IsNullOrEmpty(MultiplayerManager.Instance.CurrentInvite.friendID))
                            {
                                master.ChatClient.SendPrivateMessage(MultiplayerManager.Instance.CurrentInvite.friendID, "{\"r\":\"" + CurrentRoom.Name +"\"}");
                            }

                            MultiplayerManager.Instance.OnUserJoinedRoom(user, PhotonHelpers.ToMultiplayerRoom(CurrentRoom));
                        }
                    }
                }
                break;

            case EventCode.Leave:
                MultiplayerManager.Instance.Log("OnEvent " + GetEventCodeString(photonEvent));
                MultiplayerUser leftUser = null;
                // When the actor is found, TryGetValue overwrites this false with null if the flag
                // is missing, and the null check below treats that as a definite leave.
                object reasonObject = false;
                if (photonEvent.Parameters.TryGetValue(254, out rawData) && CurrentRoom != null)
                {
                    photonEvent.Parameters.TryGetValue(233, out reasonObject);
                    // The leaving user is looked up before base.OnEvent handles the Leave event,
                    // so the lookup sees the room's player list as it was when the event arrived.
                    leftUser = PhotonHelpers.ToMultiplayerUser(CurrentRoom.Players[(int)rawData]);
                }
                base.OnEvent(photonEvent);

                if (leftUser != null && MultiplayerManager.Instance.CurrentRoom != null)
                {
                    // A missing or false flag means a real leave, and the user is also dropped
                    // from the paused list. A true flag means the player only went inactive, so
                    // other users are reported as paused rather than gone.
                    if (reasonObject == null || !((bool)reasonObject))
                    {
                        if (!leftUser.ID.Equals(MultiplayerManager.Instance.MyID))
                        {
                            ParsePropertyChange();
                            RemovePausedUser(leftUser.ID);
                        }

                        MultiplayerManager.Instance.OnUserLeftRoom(leftUser);
                    }
                    else
                    {
                        if (!leftUser.ID.Equals(MultiplayerManager.Instance.MyID))
                        {
                            ParsePropertyChange();
                            MultiplayerManager.Instance.OnUserPaused(leftUser);
                        }
                    }
                }
                break;

            default:
                base.OnEvent(photonEvent);
                break;
        }
    }

    /// <summary>
    /// true when the event was raised by the actor that owns the given user id (or locally, without an actor number)
    /// </summary>
    private bool IsSentByUser(EventData photonEvent, string userId)
    {
        object actorNr;
        // Events made up locally, such as the local copy of a pause, carry no actor number and are
        // accepted.
        if (!photonEvent.Parameters.TryGetValue(ParameterCode.ActorNr, out actorNr))
        {
            return true;
        }
        // Otherwise the sender must be an int actor present in the current room whose user id
        // equals the claimed one.
        if (userId == null || CurrentRoom == null || !(actorNr is int) || !CurrentRoom.Players.ContainsKey((int)actorNr))
        {
            return false;
        }
        MultiplayerUser sender = PhotonHelpers.ToMultiplayerUser(CurrentRoom.Players[(int)actorNr]);
        return sender != null && userId.Equals(sender.ID);
    }

    private void ParsePropertyChange()
    {
        // With no current room the conversion gives null and nothing is updated.
        MultiplayerRoom r = PhotonHelpers.ToMultiplayerRoom(CurrentRoom);
        if (r != null)
        {
            lastPropChanges = UnityEngine.Time.realtimeSinceStartup;
            // check bots
            foreach (var botId in r.bots)
            {
                // Bot ids without a matching user are filled in from the manager's cached users
                // where available, otherwise with a generic bot user, so the room always lists its
                // bots.
                if (!r.ContainsUser(botId))
                {
                    if (MultiplayerManager.Instance.cachedUsers.ContainsKey(botId))
                    {
                        r.AddUser(MultiplayerManager.Instance.cachedUsers[botId]);
                    }
                    else
                    {
                        r.AddUser(MultiplayerUser.Bot(botId));
                    }
                }
            }

            MultiplayerManager.Instance.UpdateCurrentRoom(r);
        }
    }

    private void SetUserProperties()
    {
        ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();

        MultiplayerUser user = MultiplayerUser.Me();

        // Short keys are stored for id, full id, name, picture, app version and social ids, and
        // "f" is read back by other clients when they join.
        props.Add("i", user.ID);
        props.Add("f", user.fullID);
        props.Add("n", user.name);
        props.Add("p", user.pic);
        props.Add("v", user.appVersion);
        props.Add("s", user.socialIDs);

        LocalPlayer.NickName = user.name;
        LocalPlayer.SetCustomProperties(props);
    }

    public override void OnStatusChanged(StatusCode statusCode)
    {
        MultiplayerManager.Instance.Log("OnStatusChanged " + statusCode.ToString() + " " + MultiplayerManager.Instance.CurrentState);
        base.OnStatusChanged(statusCode);

        switch (statusCode)
        {
            case StatusCode.ExceptionOnConnect:
                MultiplayerManager.Instance.OnOperationFailed(MultiplayerManager.State.Connecting, "ExceptionOnConnect");
                break;
            case StatusCode.Connect:
                // Properties are sent again on connect only when the nickname is empty or differs
                // from the current user name.
                if (string.IsNullOrEmpty(LocalPlayer.NickName) || LocalPlayer.NickName != MultiplayerUser.Me().name)
                {
                    SetUserProperties();
                }
                break;

            case StatusCode.Disconnect:
                // A disconnect is completed only when the manager asked for it, or when it was
                // connecting and wants the lobby. Other disconnects are left to other handlers.
                if (MultiplayerManager.Instance.CurrentState == MultiplayerManager.State.Disconnecting || (MultiplayerManager.Instance.CurrentState == MultiplayerManager.State.Connecting && MultiplayerManager.Instance.DesiredState == MultiplayerManager.State.InLobby))
                {
                    MultiplayerManager.Instance.StartCoroutine(OnDisconnected());
                }
                break;
        }
    }

    public override void DebugReturn(DebugLevel level, string message)
    {
        base.DebugReturn(level, message);
        // Each debug message is also copied to the manager's log after the base client handles it.
        MultiplayerManager.Instance.Log(string.Format("DEBUG RETURN [{0}] {1}", level, message));
    }

    IEnumerator OnDisconnected()
    {
        // The coroutine polls once per frame until both the game client and the chat client report
        // Disconnected.
        while(master.GameClient.State != ClientState.Disconnected || master.ChatClient.State != ChatState.Disconnected)
        {
            MultiplayerManager.Instance.Log(string.Format("{0} {1}", master.GameClient.State, master.ChatClient.State));
            // If either client has started connecting again, the coroutine stops without calling
            // OnDisconnectDone, because a new connection is under way.
            if (master.GameClient.State.ToString().StartsWith("Connecting") || master.ChatClient.State.ToString().StartsWith("Connecting"))
            {
                yield break;
            }
            if (master.ChatClient.State == ChatState.ConnectedToFrontEnd)
            {
                // A chat client still connected to the front end is told to disconnect so the loop
                // can finish.
                master.ChatClient.Disconnect();
            }
            yield return 0;
        }
        MultiplayerManager.Instance.OnDisconnectDone();
    }
}
