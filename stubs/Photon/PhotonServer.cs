// Stands in for Photon's cloud (master, game and chat servers): one in-process server shared by every client of the process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ExitGames.Client.Photon.Chat;
using ExitGames.Client.Photon.LoadBalancing;

namespace ExitGames.Client.Photon
{
    public static class PhotonServer
    {
        sealed class GameRoom : Room
        {
            public string[] Lobby;
            public bool Cleanup;
            public int PlayerTtl, EmptyTtl, NextNr = 1;
            public long EmptySince;
            public readonly Dictionary<int, LoadBalancingClient> Clients = new Dictionary<int, LoadBalancingClient>();
            public readonly Dictionary<int, long> InactiveSince = new Dictionary<int, long>();
            public readonly List<(int Nr, byte Code, object Content)> Cache = new List<(int, byte, object)>();
            public GameRoom(string name, RoomOptions o) : base(name, o) { }
        }

        static Stopwatch watch;
        static readonly Dictionary<LoadBalancingClient, long> online = new Dictionary<LoadBalancingClient, long>();
        static readonly List<GameRoom> rooms = new List<GameRoom>();
        static readonly Dictionary<LoadBalancingClient, (GameRoom Room, int Nr)> seats = new Dictionary<LoadBalancingClient, (GameRoom, int)>();
        static readonly Dictionary<string, ChatClient> chatters = new Dictionary<string, ChatClient>();

        // Milliseconds; drives PlayerTtl, EmptyRoomTtl and DisconnectTimeout.
        public static Func<long> Clock;
        // A game client that has not called Service() for this long (ms) is dropped, as Photon drops a silent peer; 0 = never.
        public static long DisconnectTimeout;
        // What the server was asked, one line per request ("<userId> <request>").
        public static readonly List<string> Requests = new List<string>();

        static PhotonServer() { Reset(); }

        public static void Reset()
        {
            foreach (var c in online.Keys.ToList()) Drop(c);
            foreach (var c in chatters.Values.ToList()) c.Disconnect();
            rooms.Clear();
            seats.Clear();
            chatters.Clear();
            Requests.Clear();
            watch = Stopwatch.StartNew();
            Clock = () => watch.ElapsedMilliseconds;
            DisconnectTimeout = 10000;
        }

        // The client loses its connection: it becomes inactive in its room and gets StatusCode.Disconnect in its next Service().
        public static void Drop(LoadBalancingClient c)
        {
            if (!online.Remove(c)) return;
            Requests.Add(c.UserId + " disconnect");
            Unseat(c, true);
            c.Inbox.Clear();
            c.Inbox.Enqueue(() => c.OnStatusChanged(StatusCode.Disconnect));
        }

        internal static void Serviced(LoadBalancingClient c)
        {
            if (online.ContainsKey(c)) online[c] = Clock();
            Tick();
        }

        /// <summary>
        /// Timeouts, PlayerTtl and EmptyRoomTtl are checked only when a client calls into the
        /// server, through a request or Service(), not on the server's own timers as in Photon. If
        /// no client calls, expired actors and rooms stay in place.
        /// </summary>
        static void Tick()
        {
            long now = Clock();
            if (DisconnectTimeout > 0)
                foreach (var c in online.Where(p => now - p.Value > DisconnectTimeout).Select(p => p.Key).ToList()) Drop(c);
            foreach (var r in rooms.ToList())
            {
                foreach (var nr in r.InactiveSince.Where(p => r.PlayerTtl > 0 && now - p.Value > r.PlayerTtl).Select(p => p.Key).ToList())
                {
                    Remove(r, nr);
                    Send(r, Leave(nr, false), null);
                }
                if (r.Clients.Count == 0 && now - r.EmptySince >= r.EmptyTtl) rooms.Remove(r);
            }
        }

        internal static void Connect(LoadBalancingClient c)
        {
            Tick();
            Requests.Add(c.UserId + " connect");
            online[c] = Clock();
            c.Inbox.Enqueue(() => c.OnStatusChanged(StatusCode.Connect));
        }

        internal static void JoinLobby(LoadBalancingClient c)
        {
            Respond(c, OperationCode.JoinLobby, 0, null);
        }

        internal static void Create(LoadBalancingClient c, string name, RoomOptions o)
        {
            Tick();
            name = name ?? Guid.NewGuid().ToString();
            Requests.Add(c.UserId + " create " + name);
            if (rooms.Any(r => r.Name == name)) { Respond(c, OperationCode.CreateGame, 32766, "A game with the specified id already exist."); return; }
            // RoomOptions.CheckUserOnJoin is not kept, so one UserId may hold several actors in
            // the same room. With that option, Photon refuses a second join by a UserId that is
            // already active in the room.
            var room = new GameRoom(name, o)
            {
                Lobby = o.CustomRoomPropertiesForLobby ?? new string[0],
                Cleanup = o.CleanupCacheOnLeave,
                PlayerTtl = o.PlayerTtl,
                EmptyTtl = o.EmptyRoomTtl
            };
            rooms.Add(room);
            Seat(c, room, 0, OperationCode.CreateGame);
        }

        internal static void Join(LoadBalancingClient c, string name, int actorNr)
        {
            Tick();
            Requests.Add(c.UserId + " join " + name + (actorNr > 0 ? " as " + actorNr : ""));
            var r = rooms.FirstOrDefault(x => x.Name == name);
            if (r == null) Respond(c, OperationCode.JoinGame, 32758, "Game does not exist");
            else if (actorNr > 0 && !r.InactiveSince.ContainsKey(actorNr)) Respond(c, OperationCode.JoinGame, 32748, "No inactive actor " + actorNr);
            else if (actorNr <= 0 && !r.IsOpen) Respond(c, OperationCode.JoinGame, 32764, "Game closed");
            else if (actorNr <= 0 && Full(r)) Respond(c, OperationCode.JoinGame, 32765, "Game full");
            else Seat(c, r, actorNr, OperationCode.JoinGame);
        }

        internal static void JoinRandom(LoadBalancingClient c, Hashtable expected, byte max)
        {
            Tick();
            Requests.Add(c.UserId + " join random");
            var r = rooms.FirstOrDefault(x => x.IsOpen && x.IsVisible && !Full(x) && (max == 0 || x.MaxPlayers == max)
                && (expected == null || expected.All(p => x.Lobby.Contains(p.Key as string) && Equals(x.CustomProperties[p.Key], p.Value))));
            if (r == null) Respond(c, OperationCode.JoinRandomGame, 32760, "No match found");
            else Seat(c, r, 0, OperationCode.JoinRandomGame);
        }

        internal static void Leave(LoadBalancingClient c, bool becomeInactive)
        {
            Tick();
            Requests.Add(c.UserId + " leave" + (becomeInactive ? " inactive" : ""));
            Unseat(c, becomeInactive);
            Respond(c, OperationCode.Leave, 0, null);
        }

        internal static void Raise(LoadBalancingClient c, byte code, object content, RaiseEventOptions o)
        {
            Tick();
            Requests.Add(c.UserId + " raise " + code + " " + o.Receivers + " " + o.CachingOption);
            (GameRoom Room, int Nr) s;
            if (!seats.TryGetValue(c, out s)) return;
            // Every cached event whose code is exactly this one is removed, whatever its content
            // or sender. In Photon, code 0 matches any event, and a given content or list of
            // target actors narrows which cached events are removed.
            if (o.CachingOption == EventCaching.RemoveFromRoomCache) { s.Room.Cache.RemoveAll(e => e.Code == code); return; }
            if (o.CachingOption == EventCaching.AddToRoomCache) s.Room.Cache.Add((s.Nr, code, content));
            Send(s.Room, Custom(code, content, s.Nr), o.Receivers == ReceiverGroup.All ? null : c);
        }

        internal static void SetProperties(LoadBalancingClient c, int target, Hashtable props)
        {
            Tick();
            Requests.Add(c.UserId + " set properties of " + (target == 0 ? "room" : "actor " + target));
            (GameRoom Room, int Nr) s;
            if (!seats.TryGetValue(c, out s)) return;
            Player p;
            if (target == 0) s.Room.Apply(props);
            else if (s.Room.Players.TryGetValue(target, out p)) p.Apply(props);
            Respond(c, OperationCode.SetProperties, 0, null);
            var ev = new EventData { Code = EventCode.PropertiesChanged };
            ev[ParameterCode.TargetActorNr] = target;
            ev[ParameterCode.Properties] = Hashtable.Copy(props);
            ev[ParameterCode.ActorNr] = s.Nr;
            Send(s.Room, ev, c);
        }

        static bool Full(GameRoom r)
        {
            return r.MaxPlayers > 0 && r.Players.Count >= r.MaxPlayers;
        }

        // Puts the client in the room (a new actor, or the inactive actor nr), answers op, announces the join, replays the cache.
        static void Seat(LoadBalancingClient c, GameRoom r, int nr, byte op)
        {
            if (nr <= 0)
            {
                nr = r.NextNr++;
                r.Players[nr] = new Player(null, nr, false, null);
            }
            r.InactiveSince.Remove(nr);
            var p = r.Players[nr];
            p.Apply(c.LocalPlayer.Snapshot());
            p.IsInactive = false;
            r.Clients[nr] = c;
            seats[c] = (r, nr);
            var players = new Hashtable();
            foreach (var e in r.Players) players[e.Key] = e.Value.Snapshot();
            Respond(c, op, 0, null, new Dictionary<byte, object>
            {
                { ParameterCode.RoomName, r.Name }, { ParameterCode.ActorNr, nr },
                { ParameterCode.GameProperties, r.Snapshot() }, { ParameterCode.PlayerProperties, players }
            });
            var join = new EventData { Code = EventCode.Join };
            join[ParameterCode.ActorNr] = nr;
            join[ParameterCode.PlayerProperties] = p.Snapshot();
            Send(r, join, null);
            foreach (var e in r.Cache)
            {
                var ev = Custom(e.Code, e.Content, e.Nr);
                c.Inbox.Enqueue(() => c.OnEvent(ev));
            }
        }

        static void Unseat(LoadBalancingClient c, bool becomeInactive)
        {
            (GameRoom Room, int Nr) s;
            if (!seats.Remove(c, out s)) return;
            var r = s.Room;
            r.Clients.Remove(s.Nr);
            bool inactive = becomeInactive && r.PlayerTtl != 0;
            if (inactive)
            {
                r.Players[s.Nr].IsInactive = true;
                r.InactiveSince[s.Nr] = Clock();
            }
            else Remove(r, s.Nr);
            Send(r, Leave(s.Nr, inactive), null);
            if (r.Clients.Count == 0) r.EmptySince = Clock();
        }

        static void Remove(GameRoom r, int nr)
        {
            r.Players.Remove(nr);
            r.InactiveSince.Remove(nr);
            if (r.Cleanup) r.Cache.RemoveAll(e => e.Nr == nr);
        }

        static EventData Leave(int nr, bool inactive)
        {
            var ev = new EventData { Code = EventCode.Leave };
            ev[ParameterCode.ActorNr] = nr;
            ev[ParameterCode.IsInactive] = inactive;
            return ev;
        }

        static EventData Custom(byte code, object content, int nr)
        {
            var ev = new EventData { Code = code };
            ev[ParameterCode.CustomEventContent] = content;
            ev[ParameterCode.ActorNr] = nr;
            return ev;
        }

        static void Send(GameRoom r, EventData ev, LoadBalancingClient except)
        {
            foreach (var c in r.Clients.Values)
                if (c != except) c.Inbox.Enqueue(() => c.OnEvent(ev));
        }

        static void Respond(LoadBalancingClient c, byte op, short code, string message, Dictionary<byte, object> parameters = null)
        {
            var resp = new OperationResponse { OperationCode = op, ReturnCode = code, DebugMessage = message, Parameters = parameters ?? new Dictionary<byte, object>() };
            c.Inbox.Enqueue(() => c.OnOperationResponse(resp));
        }

        // Chat

        internal static void ChatConnect(ChatClient c)
        {
            Requests.Add(c.UserId + " chat connect");
            chatters[c.UserId] = c;
        }

        internal static void ChatDisconnect(ChatClient c)
        {
            Requests.Add(c.UserId + " chat disconnect");
            ChatClient x;
            if (!chatters.TryGetValue(c.UserId, out x) || x != c) return;
            chatters.Remove(c.UserId);
            if (Visible(c.status)) Notify(c.UserId, ChatUserStatus.Offline, false, null);
        }

        internal static void SetStatus(ChatClient c, int status, object message)
        {
            Requests.Add(c.UserId + " status " + status + " " + message);
            bool was = Visible(c.status);
            c.status = status;
            c.message = message;
            if (Visible(status)) Notify(c.UserId, status, true, message);
            else if (was) Notify(c.UserId, ChatUserStatus.Offline, false, null);
        }

        internal static void AddFriends(ChatClient c, string[] friends)
        {
            Requests.Add(c.UserId + " add friends " + string.Join(",", friends));
            foreach (var id in friends)
            {
                ChatClient f;
                if (!c.friends.Add(id) || !chatters.TryGetValue(id, out f) || !Visible(f.status)) continue;
                int status = f.status;
                object message = f.message;
                c.Inbox.Enqueue(() => c.listener.OnStatusUpdate(id, status, message != null, message));
            }
        }

        internal static void PrivateMessage(ChatClient c, string target, object message)
        {
            Requests.Add(c.UserId + " message " + target + " " + message);
            string from = c.UserId, channel = from + ":" + target;
            ChatClient t;
            if (chatters.TryGetValue(target, out t) && t != c) t.Inbox.Enqueue(() => t.listener.OnPrivateMessage(from, message, channel));
            c.Inbox.Enqueue(() => c.listener.OnPrivateMessage(from, message, channel));
        }

        static bool Visible(int status)
        {
            return status != ChatUserStatus.Offline && status != ChatUserStatus.Invisible;
        }

        static void Notify(string user, int status, bool gotMessage, object message)
        {
            foreach (var c in chatters.Values)
                if (c.friends.Contains(user)) c.Inbox.Enqueue(() => c.listener.OnStatusUpdate(user, status, gotMessage, message));
        }
    }
}
