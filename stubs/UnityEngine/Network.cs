// Stand-in for Unity's legacy networking (Network, NetworkView, [RPC]); the other devices are in-process NetworkPeer objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RPCMode { Server = 0, Others = 1, All = 2, OthersBuffered = 5, AllBuffered = 6 }
    public enum NetworkConnectionError { NoError = 0, ConnectionFailed = 15, AlreadyConnectedToServer = 16, TooManyConnectedPlayers = 18 }
    public class RPC : Attribute { }

    public struct NetworkPlayer
    {
        internal NetworkPlayer(string guid) { this.guid = guid; }
        public string guid { get; }
    }

    public class NetworkView : Behaviour
    {
        public void RPC(string name, RPCMode mode, params object[] args) => Network.Send(this, name, mode, null, args);
        public void RPC(string name, NetworkPlayer target, params object[] args) => Network.Send(this, name, RPCMode.Server, target.guid, args);

        // Runs the [RPC] method of that name on the MonoBehaviours of this object.
        internal void Receive(string name, object[] args)
        {
            bool got = false;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                var m = EngineLoop.Method(mb.GetType(), name, args.Length);
                if (m == null || !m.IsDefined(typeof(RPC), true)) continue;
                got = true;
                EngineLoop.Invoke(mb, m, args);
            }
            if (!got) Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + this.name + "'");
        }
    }

    public static class Network
    {
        static string me;
        static bool isServer;
        static int port, maxConnections;
        static NetworkPeer server;
        static readonly List<NetworkPeer> clients = new List<NetworkPeer>();
        internal static readonly List<NetworkPeer> peers = new List<NetworkPeer>();
        static readonly List<(string from, NetworkView view, string name, object[] args)> buffered = new List<(string, NetworkView, string, object[])>();

        static Network() => Clear();

        public static NetworkPlayer player => new NetworkPlayer(me);

        public static NetworkPlayer[] connections =>
            isServer ? clients.Select(p => p.player).ToArray() : server != null ? new[] { server.player } : new NetworkPlayer[0];

        public static NetworkConnectionError InitializeServer(int connections, int listenPort)
        {
            if (isServer || server != null) return NetworkConnectionError.AlreadyConnectedToServer;
            isServer = true;
            port = listenPort;
            maxConnections = connections;
            EngineLoop.Broadcast("OnServerInitialized", null);
            return NetworkConnectionError.NoError;
        }

        /// <summary>
        /// The IP is ignored and the server is picked only by its port among the in-process peers.
        /// OnConnectedToServer or OnFailedToConnect is sent before this returns, whereas Unity's
        /// legacy networking connects asynchronously and raises them later.
        /// </summary>
        public static NetworkConnectionError Connect(string IP, int remotePort)
        {
            if (isServer || server != null) return NetworkConnectionError.AlreadyConnectedToServer;
            server = peers.Find(p => p.listenPort == remotePort);
            if (server == null) EngineLoop.Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
            else EngineLoop.Broadcast("OnConnectedToServer", null);
            return NetworkConnectionError.NoError;
        }

        /// <summary>
        /// No OnDisconnectedFromServer message is sent here, unlike Unity, which raises it when a
        /// connection is closed through Disconnect.
        /// </summary>
        public static void Disconnect()
        {
            isServer = false;
            server = null;
            clients.Clear();
            buffered.Clear();
        }

        public static void RemoveRPCs(NetworkPlayer playerToRemove) => buffered.RemoveAll(b => b.from == playerToRemove.guid);

        internal static bool IsConnected(NetworkPeer p) => server == p || clients.Contains(p);

        internal static void Send(NetworkView view, string name, RPCMode mode, string target, object[] args)
        {
            if (!isServer && server == null) { Debug.LogError("Can't send RPC function since no connection was started."); return; }
            if (target != null)
            {
                if (target == me) view.Receive(name, args);
                else peers.Find(p => p.player.guid == target && IsConnected(p))?.Got(name, args);
                return;
            }
            if (mode == RPCMode.OthersBuffered || mode == RPCMode.AllBuffered) buffered.Add((me, view, name, args));
            if (!(mode == RPCMode.Server && isServer))
                foreach (var p in isServer ? clients.ToArray() : new[] { server }) p.Got(name, args);
            if (mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && isServer)) view.Receive(name, args);
        }

        // A peer joins this side's server: it gets the buffered RPCs, then OnPlayerConnected runs here.
        internal static NetworkConnectionError Join(NetworkPeer p, int remotePort)
        {
            if (!isServer || remotePort != port) return NetworkConnectionError.ConnectionFailed;
            if (clients.Count >= maxConnections) return NetworkConnectionError.TooManyConnectedPlayers;
            clients.Add(p);
            foreach (var b in buffered.ToArray()) p.Got(b.name, b.args);
            EngineLoop.Broadcast("OnPlayerConnected", p.player);
            return NetworkConnectionError.NoError;
        }

        internal static void Leave(NetworkPeer p)
        {
            if (clients.Remove(p)) EngineLoop.Broadcast("OnPlayerDisconnected", p.player);
            else if (server == p) server = null;
        }

        internal static void Clear()
        {
            me = ((ulong)System.Random.Shared.NextInt64()).ToString();
            Disconnect();
            peers.Clear();
        }
    }

    // Another device, in this process: it listens on a port (this side connects to it as a client) or joins this side's server,
    // records the RPCs it receives (and hands them to OnRPC), and sends RPCs that run this side's [RPC] methods.
    public class NetworkPeer
    {
        public NetworkPeer(string guid)
        {
            player = new NetworkPlayer(guid);
            Network.peers.Add(this);
        }

        public NetworkPlayer player { get; }
        public int listenPort { get; private set; } = -1;
        public readonly List<(string name, object[] args)> Received = new List<(string, object[])>();
        public Action<string, object[]> OnRPC;

        public bool Connected => Network.IsConnected(this);
        public void Listen(int port) => listenPort = port;
        public NetworkConnectionError Connect(int port) => Network.Join(this, port);
        public void Disconnect() => Network.Leave(this);

        public void RPC(string name, params object[] args)
        {
            if (!Connected) return;
            foreach (var v in Object.FindObjectsOfType<NetworkView>()) v.Receive(name, args);
        }

        internal void Got(string name, object[] args)
        {
            Received.Add((name, args));
            OnRPC?.Invoke(name, args);
        }
    }
}
