// Stands in for Photon's LoadBalancing client API (ExitGames.Client.Photon.LoadBalancing), talking to the in-process PhotonServer.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum ClientState
    {
        Uninitialized, ConnectingToMasterserver, ConnectedToMaster, JoiningLobby, JoinedLobby,
        Joining, Joined, Leaving, Disconnecting, Disconnected
    }

    public enum EventCaching { DoNotCache = 0, AddToRoomCache = 4, RemoveFromRoomCache = 6 }

    public enum ReceiverGroup { Others = 0, All = 1 }

    public class EventCode
    {
        public const byte GameList = 230, GameListUpdate = 229, QueueState = 228, Match = 227, AppStats = 226,
            CacheSliceChanged = 250, ErrorInfo = 251, PropertiesChanged = 253, Leave = 254, Join = 255;
    }

    public class OperationCode
    {
        public const byte WebRpc = 219, GetRegions = 220, GetLobbyStats = 221, FindFriends = 222, JoinRandomGame = 225,
            JoinGame = 226, CreateGame = 227, LeaveLobby = 228, JoinLobby = 229, Authenticate = 230, ChangeGroups = 248,
            GetProperties = 251, SetProperties = 252, RaiseEvent = 253, Leave = 254;
    }

    public class ParameterCode
    {
        public const byte IsInactive = 233, CustomEventContent = 245, GameProperties = 248, PlayerProperties = 249,
            Properties = 251, TargetActorNr = 253, ActorNr = 254, RoomName = 255;
    }

    public class RaiseEventOptions
    {
        public EventCaching CachingOption;
        public byte InterestGroup;
        public ReceiverGroup Receivers;
        public byte SequenceChannel;
    }

    public class RoomOptions
    {
        public bool CheckUserOnJoin;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
        public int EmptyRoomTtl;
        public byte MaxPlayers;
        public int PlayerTtl;
        public bool CleanupCacheOnLeave { get; set; } = true;
        public bool IsOpen { get; set; } = true;
        public bool IsVisible { get; set; } = true;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class Player
    {
        internal const byte NameKey = 255, InactiveKey = 254;
        internal LoadBalancingClient client;

        public Player(string nickName, int actorID, bool isLocal, Hashtable props)
        {
            NickName = nickName;
            ID = actorID;
            Apply(props);
        }

        public int ID { get; internal set; }
        /// <summary>
        /// Setting the name here only changes it locally. In Photon, giving the local player a new
        /// name also sends it to the room while joined. Here the room sees the new name only on the
        /// next join.
        /// </summary>
        public string NickName { get; set; }
        public bool IsInactive { get; set; }
        public Hashtable CustomProperties { get; set; } = new Hashtable();

        public void SetCustomProperties(Hashtable propertiesToSet)
        {
            Apply(propertiesToSet);
            if (client != null && client.State == ClientState.Joined) PhotonServer.SetProperties(client, ID, propertiesToSet);
        }

        internal void Apply(Hashtable changes)
        {
            CustomProperties.Merge(changes, (k, v) =>
            {
                if (k == NameKey) NickName = (string)v;
                else if (k == InactiveKey) IsInactive = (bool)v;
            });
        }

        internal Hashtable Snapshot()
        {
            var h = Hashtable.Copy(CustomProperties);
            h[NameKey] = NickName;
            h[InactiveKey] = IsInactive;
            return h;
        }
    }

    public class RoomInfo
    {
        public Hashtable CustomProperties { get; } = new Hashtable();
    }

    public class Room : RoomInfo
    {
        internal const byte MaxKey = 255, VisibleKey = 254, OpenKey = 253;
        internal LoadBalancingClient client;
        bool open, visible;

        public Room(string roomName, RoomOptions options)
        {
            options = options ?? new RoomOptions();
            Name = roomName;
            MaxPlayers = options.MaxPlayers;
            open = options.IsOpen;
            visible = options.IsVisible;
            CustomProperties.Merge(options.CustomRoomProperties, (k, v) => { });
        }

        public string Name { get; set; }
        public byte MaxPlayers { get; set; }
        public Dictionary<int, Player> Players { get; set; } = new Dictionary<int, Player>();

        public bool IsOpen
        {
            get { return open; }
            set { open = value; Send(OpenKey, value); }
        }

        public bool IsVisible
        {
            get { return visible; }
            set { visible = value; Send(VisibleKey, value); }
        }

        void Send(byte key, bool value)
        {
            if (client != null && client.CurrentRoom == this && client.State == ClientState.Joined)
                PhotonServer.SetProperties(client, 0, new Hashtable { { key, value } });
        }

        internal void Apply(Hashtable changes)
        {
            CustomProperties.Merge(changes, (k, v) =>
            {
                if (k == MaxKey) MaxPlayers = (byte)v;
                else if (k == OpenKey) open = (bool)v;
                else if (k == VisibleKey) visible = (bool)v;
            });
        }

        internal Hashtable Snapshot()
        {
            var h = Hashtable.Copy(CustomProperties);
            h[MaxKey] = MaxPlayers;
            h[OpenKey] = open;
            h[VisibleKey] = visible;
            return h;
        }
    }

    public class LoadBalancingClient
    {
        internal readonly Queue<Action> Inbox = new Queue<Action>();

        /// <summary>
        /// The protocol argument is ignored because nothing goes over a network, whereas Photon
        /// picks the transport from it.
        /// </summary>
        public LoadBalancingClient(ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            LocalPlayer = new Player(null, -1, true, null) { client = this };
        }

        public string AppId { get; set; }
        public string AppVersion { get; set; }
        public string UserId { get; set; }
        public bool AutoJoinLobby { get; set; } = true;
        public ClientState State { get; set; } = ClientState.Uninitialized;
        public Room CurrentRoom { get; private set; }
        public Player LocalPlayer { get; private set; }

        public string NickName
        {
            get { return LocalPlayer.NickName; }
            set { LocalPlayer.NickName = value; }
        }

        public bool IsConnected
        {
            get { return State != ClientState.Uninitialized && State != ClientState.Disconnected && State != ClientState.ConnectingToMasterserver; }
        }

        public bool IsConnectedAndReady
        {
            get { return State == ClientState.ConnectedToMaster || State == ClientState.JoinedLobby || State == ClientState.Joined; }
        }

        /// <summary>
        /// The region and the AppId/AppVersion are never checked, so any values reach the same
        /// in-process server. Photon goes through the name server to that region's master server
        /// and authenticates with the AppId there.
        /// </summary>
        public bool ConnectToRegionMaster(string region)
        {
            if (State != ClientState.Uninitialized && State != ClientState.Disconnected) return Refuse("ConnectToRegionMaster");
            State = ClientState.ConnectingToMasterserver;
            PhotonServer.Connect(this);
            return true;
        }

        public void Disconnect()
        {
            if (State == ClientState.Uninitialized || State == ClientState.Disconnected) return;
            State = ClientState.Disconnecting;
            PhotonServer.Drop(this);
        }

        // Delivers, in order, what the server sent this client before the call.
        public void Service()
        {
            PhotonServer.Serviced(this);
            for (int n = Inbox.Count; n > 0 && Inbox.Count > 0; n--) Inbox.Dequeue()();
        }

        public bool OpJoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
        {
            if (!OnMaster("OpJoinRandomRoom")) return false;
            State = ClientState.Joining;
            PhotonServer.JoinRandom(this, expectedCustomRoomProperties, expectedMaxPlayers);
            return true;
        }

        /// <summary>
        /// The lobby argument is ignored, whereas Photon lists the new room in the given lobby.
        /// </summary>
        public bool OpCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby lobby)
        {
            if (!OnMaster("OpCreateRoom")) return false;
            State = ClientState.Joining;
            PhotonServer.Create(this, roomName, roomOptions ?? new RoomOptions());
            return true;
        }

        public bool OpJoinRoom(string roomName)
        {
            return OpJoinRoom(roomName, 0);
        }

        public bool OpJoinRoom(string roomName, int actorNumber)
        {
            if (!OnMaster("OpJoinRoom")) return false;
            State = ClientState.Joining;
            PhotonServer.Join(this, roomName, actorNumber);
            return true;
        }

        public bool OpLeaveRoom(bool becomeInactive)
        {
            if (!InRoom("OpLeaveRoom")) return false;
            State = ClientState.Leaving;
            PhotonServer.Leave(this, becomeInactive);
            return true;
        }

        /// <summary>
        /// sendReliable, InterestGroup and SequenceChannel are ignored, so every event reaches all
        /// chosen receivers, in order. Photon may drop unreliable events and delivers
        /// interest-group events only to clients subscribed to that group.
        /// </summary>
        public virtual bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            if (!InRoom("OpRaiseEvent")) return false;
            PhotonServer.Raise(this, eventCode, customEventContent, raiseEventOptions ?? new RaiseEventOptions());
            return true;
        }

        public bool OpSetCustomPropertiesOfRoom(Hashtable propertiesToSet)
        {
            if (!InRoom("OpSetCustomPropertiesOfRoom")) return false;
            CurrentRoom.Apply(propertiesToSet);
            PhotonServer.SetProperties(this, 0, propertiesToSet);
            return true;
        }

        public virtual void DebugReturn(DebugLevel level, string message)
        {
        }

        public virtual void OnStatusChanged(StatusCode statusCode)
        {
            if (statusCode == StatusCode.Connect)
            {
                State = ClientState.ConnectedToMaster;
                if (AutoJoinLobby) JoinLobby();
            }
            else if (statusCode == StatusCode.Disconnect)
            {
                State = ClientState.Disconnected;
                LeftRoom();
            }
        }

        public virtual void OnOperationResponse(OperationResponse operationResponse)
        {
            switch (operationResponse.OperationCode)
            {
                case OperationCode.JoinLobby:
                    if (operationResponse.ReturnCode == 0) State = ClientState.JoinedLobby;
                    break;
                // A successful join enters the room on the same connection that the master
                // operations use. Photon instead has the client switch to a game server, and
                // leaving brings it back to the master server. Photon passes through connecting
                // and disconnecting states on the way, which never occur here: Leave goes straight
                // to ConnectedToMaster.
                case OperationCode.CreateGame:
                case OperationCode.JoinGame:
                case OperationCode.JoinRandomGame:
                    if (operationResponse.ReturnCode == 0) Enter(operationResponse.Parameters);
                    else State = AutoJoinLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMaster;
                    break;
                case OperationCode.Leave:
                    LeftRoom();
                    State = ClientState.ConnectedToMaster;
                    if (AutoJoinLobby) JoinLobby();
                    break;
            }
        }

        public virtual void OnEvent(EventData photonEvent)
        {
            if (CurrentRoom == null) return;
            Player p;
            int nr = photonEvent[ParameterCode.ActorNr] is int a ? a : 0;
            switch (photonEvent.Code)
            {
                case EventCode.Join:
                    if (nr == LocalPlayer.ID) break;
                    if (!CurrentRoom.Players.TryGetValue(nr, out p))
                        CurrentRoom.Players[nr] = p = new Player(null, nr, false, null) { client = this };
                    p.Apply(photonEvent[ParameterCode.PlayerProperties] as Hashtable);
                    p.IsInactive = false;
                    break;
                case EventCode.Leave:
                    if (!CurrentRoom.Players.TryGetValue(nr, out p)) break;
                    if (photonEvent[ParameterCode.IsInactive] is true) p.IsInactive = true;
                    else CurrentRoom.Players.Remove(nr);
                    break;
                case EventCode.PropertiesChanged:
                    var props = photonEvent[ParameterCode.Properties] as Hashtable;
                    int target = photonEvent[ParameterCode.TargetActorNr] is int t ? t : 0;
                    if (target == 0) CurrentRoom.Apply(props);
                    else if (CurrentRoom.Players.TryGetValue(target, out p)) p.Apply(props);
                    break;
            }
        }

        void JoinLobby()
        {
            State = ClientState.JoiningLobby;
            PhotonServer.JoinLobby(this);
        }

        void Enter(Dictionary<byte, object> parameters)
        {
            var room = new Room((string)parameters[ParameterCode.RoomName], null) { client = this };
            room.Apply((Hashtable)parameters[ParameterCode.GameProperties]);
            LocalPlayer.ID = (int)parameters[ParameterCode.ActorNr];
            LocalPlayer.IsInactive = false;
            foreach (var e in (Hashtable)parameters[ParameterCode.PlayerProperties])
            {
                int nr = (int)e.Key;
                room.Players[nr] = nr == LocalPlayer.ID ? LocalPlayer : new Player(null, nr, false, (Hashtable)e.Value) { client = this };
            }
            CurrentRoom = room;
            State = ClientState.Joined;
        }

        void LeftRoom()
        {
            CurrentRoom = null;
            LocalPlayer.ID = -1;
        }

        bool OnMaster(string op)
        {
            return IsConnectedAndReady && State != ClientState.Joined || Refuse(op);
        }

        bool InRoom(string op)
        {
            return State == ClientState.Joined || Refuse(op);
        }

        bool Refuse(string op)
        {
            DebugReturn(DebugLevel.ERROR, op + " not allowed in state " + State);
            return false;
        }
    }
}
