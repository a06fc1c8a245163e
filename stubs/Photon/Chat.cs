// Stands in for Photon Chat's client API (ExitGames.Client.Photon.Chat), talking to the in-process PhotonServer.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.Chat
{
    public enum ChatState { Uninitialized, ConnectingToNameServer, ConnectedToFrontEnd, Disconnecting, Disconnected }

    public static class ChatUserStatus
    {
        public const int Offline = 0, Invisible = 1, Online = 2;
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnChatStateChange(ChatState state);
        void OnConnected();
        void OnDisconnected();
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
    }

    public class AuthenticationValues
    {
        public string UserId { get; set; }
    }

    public class ChatClient
    {
        internal readonly IChatClientListener listener;
        internal readonly Queue<Action> Inbox = new Queue<Action>();
        internal readonly HashSet<string> friends = new HashSet<string>();
        internal int status;
        internal object message;

        /// <summary>
        /// The protocol argument is ignored because no network is used here, whereas Photon Chat
        /// takes its transport from it.
        /// </summary>
        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            this.listener = listener;
        }

        public string UserId { get; set; }
        public ChatState State { get; private set; } = ChatState.Uninitialized;

        public bool CanChat
        {
            get { return State == ChatState.ConnectedToFrontEnd; }
        }

        /// <summary>
        /// The appId and appVersion are ignored, so any values connect. Photon Chat authenticates
        /// with them, and an unknown appId makes the connection fail.
        /// </summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (authValues != null && authValues.UserId != null) UserId = authValues.UserId;
            if (State != ChatState.Uninitialized && State != ChatState.Disconnected || UserId == null) return Refuse("Connect");
            State = ChatState.ConnectingToNameServer;
            friends.Clear();
            status = ChatUserStatus.Offline;
            message = null;
            PhotonServer.ChatConnect(this);
            Inbox.Enqueue(() =>
            {
                State = ChatState.ConnectedToFrontEnd;
                listener.OnChatStateChange(State);
                listener.OnConnected();
            });
            return true;
        }

        public void Disconnect()
        {
            if (State == ChatState.Uninitialized || State == ChatState.Disconnecting || State == ChatState.Disconnected) return;
            State = ChatState.Disconnecting;
            PhotonServer.ChatDisconnect(this);
            Inbox.Clear();
            Inbox.Enqueue(() =>
            {
                State = ChatState.Disconnected;
                listener.OnChatStateChange(State);
                listener.OnDisconnected();
            });
        }

        // Delivers, in order, what the server sent this client before the call.
        public void Service()
        {
            for (int n = Inbox.Count; n > 0 && Inbox.Count > 0; n--) Inbox.Dequeue()();
        }

        public bool SendPrivateMessage(string target, object message)
        {
            if (!CanChat) return Refuse("SendPrivateMessage");
            PhotonServer.PrivateMessage(this, target, message);
            return true;
        }

        public bool AddFriends(string[] friends)
        {
            if (!CanChat) return Refuse("AddFriends");
            PhotonServer.AddFriends(this, friends);
            return true;
        }

        public bool SetOnlineStatus(int status, object message)
        {
            if (!CanChat) return Refuse("SetOnlineStatus");
            PhotonServer.SetStatus(this, status, message);
            return true;
        }

        bool Refuse(string op)
        {
            listener.DebugReturn(DebugLevel.ERROR, op + " not allowed in state " + State);
            return false;
        }
    }
}
