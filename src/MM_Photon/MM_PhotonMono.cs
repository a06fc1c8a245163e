/*
 * Keeps a Photon game client and chat client alive from Unity's frame loop, and detects and
 * recovers lost connections and app pauses. Update pumps both clients each frame, periodically
 * hands host selection to MultiplayerManager, records the current room and local actor number, and
 * polls for a dropped connection. A detected drop or a return from the background starts the
 * OnApplicationResume coroutine, which either resumes in place, rejoins the recorded room through
 * RecoverConnection and RecoverRoom, reconnects to the lobby, or reconnects and then reports a
 * kick. SetMaster must be called before the first Update, which dereferences master
 * unconditionally, and the clients and chat listener must be set before any recovery runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;

public class MM_PhotonMono : MonoBehaviour
{
    /// <summary>
    /// 0.75 seconds, the same interval Update compares its connection-check timer against.
    /// </summary>
    private const float CHECK_CONNECTION_FREQUENCY = 0.75f;

    /// <summary>
    /// Upper bound in seconds for every wait loop here: waiting for a disconnect to finish and, in
    /// CanResume, waiting for the client to become ready.
    /// </summary>
    private const float RECONNECT_TIMEOUT = 10f;

    private PhotonGameClient game;

    private ExitGames.Client.Photon.Chat.ChatClient chat;

    private PhotonChatClient chatL;

    private MM_Photon master;

    /// <summary>
    /// Buddy count last synced to chat; -1 can never equal a Count, so it forces a full resync on
    /// the next frame that chat is available.
    /// </summary>
    private int oldC = -1;

    private float lastHostRefresh;

    /// <summary>
    /// Threshold in seconds for the host-refresh timer; it starts at 6 and is re-rolled between 5
    /// and 8 after each refresh.
    /// </summary>
    private float nextHostRefresh = 6f;

    /// <summary>
    /// Starts at -5, so the first connection check comes 5.75 seconds after checking becomes
    /// eligible (from -5 up to 0.75), giving a new connection time to settle.
    /// </summary>
    private float checkConnection = -5f;

    /// <summary>
    /// Real time when the app paused or the drop was detected; OnApplicationResume compares it
    /// against a 30-second rejoin limit.
    /// </summary>
    private float pauseTime;

    private string lastRoomName;

    /// <summary>
    /// Local actor number in lastRoomName, used for rejoining; -1 means no room is recorded.
    /// </summary>
    private int lastRoomActorNr = -1;

    private bool shouldRejoinRoom;

    /// <summary>
    /// True while a resume coroutine runs; it freezes the room snapshot and blocks new drop
    /// detection so recovery is not restarted mid-way.
    /// </summary>
    private bool isResuming;

    /// <summary>
    /// Buddy IDs already passed to chat.AddFriends, so each is sent once per chat session.
    /// </summary>
    private List<string> friends = new List<string>();

    public void SetGameClient(PhotonGameClient c)
    {
        this.game = c;
    }

    public void SetChatClient(ExitGames.Client.Photon.Chat.ChatClient c)
    {
        this.chat = c;
    }

    public void SetChatListener(PhotonChatClient l)
    {
        this.chatL = l;
    }

    public void SetMaster(MM_Photon m)
    {
        this.master = m;
    }

    private void Awake()
    {
        BetterMonoBehaviour<MultiplayerManager>.Instance.OnStateTimedOutEvent += this.OnStateTimedOut;
    }

    private void OnStateTimedOut(MultiplayerManager.State state)
    {
        // Stops any resume or recovery coroutine and clears both flags, so Update can detect a
        // drop again.
        this.StopAllCoroutines();
        this.master.recovering = false;
        this.isResuming = false;
    }

    private void RefreshHost()
    {
        if (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom != null)
        {
            // Hands the paused users to host selection.
            BetterMonoBehaviour<MultiplayerManager>.Instance.ChangeCurrentHost(this.master.pausedUsers);
        }
    }

    private void Update()
    {
        if (!this.master.NeedConnection())
        {
            // Resetting to -5 restores the settling delay for the next time a connection is
            // needed.
            this.checkConnection = -5f;
            return;
        }
        if (this.game != null)
        {
            // Pumps the game client before any of its state is read this frame.
            this.game.Service();
            if (this.game.IsConnectedAndReady && BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom != null)
            {
                if (this.lastHostRefresh > this.nextHostRefresh)
                {
                    this.nextHostRefresh = UnityEngine.Random.Range(5f, 8f);
                    this.lastHostRefresh = 0f;
                    this.RefreshHost();
                }
                else
                {
                    this.lastHostRefresh += Time.deltaTime;
                }
            }
            else
            {
                this.lastHostRefresh = 0f;
            }
            // The snapshot only changes while connected and not resuming, so the room a rejoin
            // targets survives the disconnect itself.
            if (this.game.IsConnectedAndReady && this.game.CurrentRoom != null && !this.isResuming)
            {
                this.lastRoomName = this.game.CurrentRoom.Name;
                this.lastRoomActorNr = this.game.LocalPlayer.ID;
            }
            else if (this.game.IsConnectedAndReady && this.game.CurrentRoom == null && !this.isResuming)
            {
                this.lastRoomName = null;
                this.lastRoomActorNr = -1;
            }
            // By operator precedence this needs NeedConnection and not resuming, plus either a
            // state outside Connecting, Disconnecting and LeavingRoom, or a desired state of
            // InLobby.
            if (this.master.NeedConnection() && !this.isResuming && (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentState != MultiplayerManager.State.Connecting && BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentState != MultiplayerManager.State.Disconnecting && BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentState != MultiplayerManager.State.LeavingRoom || BetterMonoBehaviour<MultiplayerManager>.Instance.DesiredState == MultiplayerManager.State.InLobby))
            {
                if (this.checkConnection < 0.75f)
                {
                    this.checkConnection += Time.deltaTime;
                }
                else
                {
                    this.checkConnection = 0f;
                    // States whose names start with "Connecting" are treated as a connection in
                    // progress, not a loss.
                    if (!this.game.IsConnected && !this.game.State.ToString().StartsWith("Connecting"))
                    {
                        BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "Lost Connection" });
                        // Cleared so RecoverConnection waits for a new pause acknowledgement
                        // rather than an old one.
                        this.chatL.ackPaused = false;
                        this.pauseTime = Time.realtimeSinceStartup;
                        if (this.lastRoomName != null)
                        {
                            this.shouldRejoinRoom = true;
                        }
                        else
                        {
                            this.shouldRejoinRoom = false;
                        }
                        // Any recovery already running is stopped before a new one starts;
                        // fromBackground false marks this as a lost connection.
                        this.StopAllCoroutines();
                        base.StartCoroutine(this.OnApplicationResume(false));
                    }
                }
            }
            else
            {
                this.checkConnection = -5f;
            }
        }
        if (this.chat != null)
        {
            // Resyncs when the buddy count changes; IDs starting with "server" are skipped and
            // only IDs that AddOnce accepts into friends are sent.
            if (this.chat.CanChat && SyncManager.Buddies.Count != this.oldC)
            {
                this.oldC = SyncManager.Buddies.Count;
                foreach (LeaderboardElement l in SyncManager.Buddies)
                {
                    if (!l.id.StartsWith("server") && Daltebex.Extensions.AddOnce<string>(this.friends, l.id))
                    {
                        this.chat.AddFriends(new string[] { l.id });
                    }
                }
            }
            else if (!this.chat.CanChat && this.friends.Count > 0)
            {
                // Once chat is unavailable, the sent list and count are reset so every buddy is
                // sent again after chat reconnects.
                this.friends.Clear();
                this.oldC = -1;
            }
            // Chat is pumped every frame, even when the game client is null.
            this.chat.Service();
        }
    }

    private void Pause()
    {
        // Only acts inside a room: announces the pause and hands host selection a list with this
        // user first, followed by the already paused users.
        if (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom != null && this.game != null)
        {
            this.game.RaisePausedEvent();
            BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "raise pause" });
            BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "change host" });
            List<string> list = new List<string>();
            list.Add(BetterMonoBehaviour<MultiplayerManager>.Instance.MyID);
            list.AddRange(this.master.pausedUsers);
            BetterMonoBehaviour<MultiplayerManager>.Instance.ChangeCurrentHost(list);
        }
    }

    /// <summary>
    /// p is true when the app goes to the background and false when it returns; nothing happens
    /// unless a connection is needed.
    /// </summary>
    private void OnApplicationPause(bool p)
    {
        if (!this.master.NeedConnection())
        {
            return;
        }
        if (p)
        {
            this.pauseTime = Time.realtimeSinceStartup;
        }
        if (this.game != null)
        {
            if (p)
            {
                // Running recovery is stopped and the client pumped once before its room state is
                // read.
                this.StopAllCoroutines();
                this.game.Service();
                if (!this.isResuming)
                {
                    // Staying in a room (and not leaving it) marks it for rejoin; otherwise the
                    // connection is dropped and a lobby reconnect is left to the resume path.
                    if (this.game.CurrentRoom != null && BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentState != MultiplayerManager.State.LeavingRoom)
                    {
                        this.lastRoomName = this.game.CurrentRoom.Name;
                        this.lastRoomActorNr = this.game.LocalPlayer.ID;
                        this.shouldRejoinRoom = true;
                        this.Pause();
                    }
                    else
                    {
                        this.shouldRejoinRoom = false;
                        if (this.master.NeedConnection())
                        {
                            this.master.DoDisconnect();
                        }
                    }
                }
                else if (this.shouldRejoinRoom && !this.master.pausedUsers.Contains(this.master.MyID))
                {
                    this.Pause();
                }
            }
            else
            {
                // Returning from the background always starts a resume with fromBackground true.
                base.StartCoroutine(this.OnApplicationResume(true));
            }
        }
    }

    private IEnumerator OnApplicationResume(bool fromBackground)
    {
        BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[]
        {
            "OnApplicationResume " + ((!fromBackground) ? "from lost connection" : "from background")
        });
        this.isResuming = true;
        if (this.shouldRejoinRoom)
        {
            BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "should rejoin true" });
            BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "Start rejoin" });
            // Rejoin is abandoned if more than 30 seconds passed or the snapshot is incomplete;
            // for example, paused at 100 s and resumed at 135 s gives 35 > 30.
            if (Time.realtimeSinceStartup - this.pauseTime > 30f || this.lastRoomName == null || this.lastRoomActorNr == -1)
            {
                this.master.recovering = true;
                BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "kick after recover" });
                if (this.game.State != ClientState.Disconnected)
                {
                    this.game.Disconnect();
                }
                if (this.chat.State != ExitGames.Client.Photon.Chat.ChatState.Disconnected)
                {
                    this.chat.Disconnect();
                }
                float total = Time.realtimeSinceStartup;
                // Waits for the disconnect to finish, for at most RECONNECT_TIMEOUT seconds, and
                // then one more second before reconnecting.
                while (this.game.State != ClientState.Disconnected && Time.realtimeSinceStartup - total < RECONNECT_TIMEOUT)
                {
                    yield return 0;
                }
                yield return new WaitForSeconds(1f);
                this.game.ConnectToRegionMaster("eu");
                ExitGames.Client.Photon.Chat.AuthenticationValues av = new ExitGames.Client.Photon.Chat.AuthenticationValues();
                av.UserId = SyncManager.MyUsername;
                this.chat.Connect("YOUR_PHOTON_CHAT_APP_ID", "10", av);
                // CanResume returns no result, so readiness is checked right after it.
                yield return base.StartCoroutine("CanResume");
                if (!this.game.IsConnectedAndReady)
                {
                    BetterMonoBehaviour<MultiplayerManager>.Instance.OnOperationFailed(MultiplayerManager.State.Connecting, "failed to reconnect to lobby");
                    this.master.recovering = false;
                    this.isResuming = false;
                    yield break;
                }
                // Even after a successful reconnect, this path reports a kick because the room is
                // not rejoined.
                BetterMonoBehaviour<MultiplayerManager>.Instance.KickedFromRoom("rejoin timeout or missing room data");
                this.master.recovering = false;
                this.isResuming = false;
                yield break;
            }
            else
            {
                BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "wait can resume " + this.game.State });
                this.master.recovering = true;
                yield return base.StartCoroutine("CanResume");
                // Still listed among the room's players means the session survived; otherwise
                // recovery goes through RecoverConnection.
                if (this.game.CurrentRoom == null || !this.game.CurrentRoom.Players.ContainsValue(this.game.LocalPlayer))
                {
                    yield return base.StartCoroutine(this.RecoverConnection(fromBackground));
                }
                else
                {
                    BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "still connected, just resume" });
                    if (this.game.IsConnectedAndReady)
                    {
                        if (this.game.CurrentRoom != null)
                        {
                            BetterMonoBehaviour<MultiplayerManager>.Instance.UpdateCurrentRoom(PhotonHelpers.ToMultiplayerRoom(this.game.CurrentRoom));
                            this.game.RaiseResumedEvent();
                            BetterMonoBehaviour<MultiplayerManager>.Instance.OnUserResumed(MultiplayerUser.Me());
                        }
                    }
                    else
                    {
                        yield return base.StartCoroutine(this.RecoverConnection(fromBackground));
                    }
                }
            }
        }
        else if (!this.game.IsConnected && this.master.NeedConnection())
        {
            this.master.recovering = true;
            BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "NEED CONN" });
            if (this.game.State != ClientState.Disconnected)
            {
                this.game.Disconnect();
            }
            if (this.chat.State != ExitGames.Client.Photon.Chat.ChatState.Disconnected)
            {
                this.chat.Disconnect();
            }
            float t = Time.realtimeSinceStartup;
            while (this.game.State != ClientState.Disconnected && Time.realtimeSinceStartup - t < RECONNECT_TIMEOUT)
            {
                yield return 0;
            }
            this.game.ConnectToRegionMaster("eu");
            ExitGames.Client.Photon.Chat.AuthenticationValues av = new ExitGames.Client.Photon.Chat.AuthenticationValues();
            av.UserId = SyncManager.MyUsername;
            this.chat.Connect("YOUR_PHOTON_CHAT_APP_ID", "10", av);
            BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "Try Conn" });
            yield return base.StartCoroutine("CanResume");
            if (!this.game.IsConnectedAndReady)
            {
                BetterMonoBehaviour<MultiplayerManager>.Instance.OnOperationFailed(MultiplayerManager.State.Connecting, "failed to reconnect to lobby");
                this.master.recovering = false;
                this.isResuming = false;
                yield break;
            }
        }
        else
        {
            // Nothing to recover; flags are cleared at once.
            BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "nothing" });
            this.master.recovering = false;
            this.isResuming = false;
            yield break;
        }
        // Holds isResuming true for one more second after success, so Update does not treat the
        // new connection as another drop.
        float lastT = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - lastT < 1f)
        {
            yield return 0;
        }
        this.master.recovering = false;
        this.isResuming = false;
        yield break;
    }

    private IEnumerator RecoverConnection(bool fromBackground)
    {
        // Already connected: only the room needs rejoining.
        if (this.game.IsConnectedAndReady)
        {
            this.RecoverRoom();
        }
        else
        {
            if (this.game.State != ClientState.Disconnected)
            {
                this.game.Disconnect();
            }
            if (this.chat.State != ExitGames.Client.Photon.Chat.ChatState.Disconnected)
            {
                this.chat.Disconnect();
            }
            float t23 = Time.realtimeSinceStartup;
            // By precedence this waits at least 1 second, and keeps waiting while not yet
            // disconnected for up to RECONNECT_TIMEOUT seconds.
            while (this.game.State != ClientState.Disconnected && Time.realtimeSinceStartup - t23 < RECONNECT_TIMEOUT || Time.realtimeSinceStartup - t23 < 1f)
            {
                yield return 0;
            }
            // A reconnect is attempted only if the disconnect finished; otherwise the failure is
            // reported.
            if (this.game.State == ClientState.Disconnected)
            {
                this.game.ConnectToRegionMaster("eu");
                ExitGames.Client.Photon.Chat.AuthenticationValues av = new ExitGames.Client.Photon.Chat.AuthenticationValues();
                av.UserId = SyncManager.MyUsername;
                this.chat.Connect("YOUR_PHOTON_CHAT_APP_ID", "10", av);
                BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "called reconnect " + this.game.State });
                yield return new WaitForSeconds(0.5f);
                yield return base.StartCoroutine("CanResume");
                if (this.game.IsConnectedAndReady)
                {
                    // After a lost connection, waits up to 15 seconds, polling every 0.2 seconds,
                    // for the chat listener to set ackPaused, then resets it and waits 1 more
                    // second.
                    if (!fromBackground)
                    {
                        BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "Waiting ack pause" });
                        float waitA = Time.realtimeSinceStartup;
                        while (!this.chatL.ackPaused && Time.realtimeSinceStartup - waitA < 15f)
                        {
                            yield return new WaitForSeconds(0.2f);
                        }
                        this.chatL.ackPaused = false;
                        BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[] { "Proceed" });
                        yield return new WaitForSeconds(1f);
                    }
                    // Rejoins unless the client already holds a room that lists the local player,
                    // in which case the room is pushed to MultiplayerManager and the resume
                    // announced.
                    if (this.game.CurrentRoom == null || !this.game.CurrentRoom.Players.ContainsValue(this.game.LocalPlayer))
                    {
                        this.RecoverRoom();
                    }
                    else if (this.game.CurrentRoom != null)
                    {
                        BetterMonoBehaviour<MultiplayerManager>.Instance.UpdateCurrentRoom(PhotonHelpers.ToMultiplayerRoom(this.game.CurrentRoom));
                        this.game.RaiseResumedEvent();
                        BetterMonoBehaviour<MultiplayerManager>.Instance.OnUserResumed(MultiplayerUser.Me());
                    }
                }
                else
                {
                    BetterMonoBehaviour<MultiplayerManager>.Instance.OnOperationFailed(MultiplayerManager.State.Connecting, "failed to reconnect to server " + this.game.State);
                }
            }
            else
            {
                BetterMonoBehaviour<MultiplayerManager>.Instance.OnOperationFailed(MultiplayerManager.State.Connecting, "failed to disconnect from server " + this.game.State);
            }
        }
        yield break;
    }

    private void RecoverRoom()
    {
        BetterMonoBehaviour<MultiplayerManager>.Instance.Log(new object[]
        {
            "rejoining room " + this.lastRoomName + " " + this.lastRoomActorNr
        });
        // Rejoins by room name with the recorded actor number; a false return from OpJoinRoom is
        // reported as a kick.
        bool f = this.game.OpJoinRoom(this.lastRoomName, this.lastRoomActorNr);
        if (!f)
        {
            BetterMonoBehaviour<MultiplayerManager>.Instance.KickedFromRoom("failed to rejoin room");
        }
    }

    /// <summary>
    /// Waits until the game client is ready or RECONNECT_TIMEOUT seconds pass on the level-load
    /// clock; it reports neither outcome, so callers check IsConnectedAndReady.
    /// </summary>
    private IEnumerator CanResume()
    {
        float t10 = Time.timeSinceLevelLoad;
        while (!this.game.IsConnectedAndReady && Time.timeSinceLevelLoad - t10 < RECONNECT_TIMEOUT)
        {
            yield return 0;
        }
        yield break;
    }

    private void OnApplicationQuit()
    {
        // Leaves any current room and pumps once, before the master disconnects.
        if (this.game != null && this.game.IsConnected && this.game.CurrentRoom != null)
        {
            this.game.OpLeaveRoom(false);
            this.game.Service();
        }
        this.master.DoDisconnect();
    }
}
