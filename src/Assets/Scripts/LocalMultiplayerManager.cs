/*
 * Runs a local Bluetooth match by pairing the AndroidBluetoothMultiplayer plugin with Unity's
 * legacy networking and NetworkView RPCs. A host starts a Bluetooth server and then a Unity
 * server. A client picks a device, connects over Bluetooth, connects Unity networking to the
 * loopback address and reports its guid and device name to the host. The host keeps the lobby in
 * connectedDevices. SendInitialize broadcasts teams, deck order and first turn to InitMatch, and
 * InitMatch on the host then triggers StartMatch on every peer. Moves travel through SendMove and
 * GotMove, and disconnections end in End.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LostPolygon.AndroidBluetoothMultiplayer;
using SimpleJSON;

public class LocalMultiplayerManager : BetterMonoBehaviour<LocalMultiplayerManager> {

	private const string LocalIp = "127.0.0.1";
	private const int Port = 28000;
	private const string GAME_NAME = "SCOPA_LAN_GAME";
	public const int SPINNER_ID = 3;
	/// <summary>
	/// One-shot dealer override read by SendInitialize: -1 means a random pick, 0 means the last
	/// player, and n &gt; 0 means player n-1. It is reset to -1 after use.
	/// </summary>
	public static int forceDealer = -1;

	/// <summary>
	/// Records whether Host or Join asked to enable Bluetooth, so onBluetoothAdapterEnabled can
	/// resume that flow once the adapter is on.
	/// </summary>
	private static BluetoothMultiplayerMode _desiredMode;
	private NetworkView mNetworkView;
	public static bool ImHost;
	[NonSerialized]
	public List<Player> connectedDevices = new List<Player>();
	public static BluetoothDevice MyDevice;

	/// <summary>
	/// Reads the lobby size through the singleton Instance, so the manager must already exist.
	/// </summary>
	public static int ConnectedPlayers { get { return Instance.connectedDevices.Count; } }

    /* called on create */
	void Awake() {
		DebugEnabled = false;
		mNetworkView = GetComponent<NetworkView>();
		// Subscribes the handlers to the plugin's static events. OnDestroy removes the same set,
		// so any handler added here must also be removed there.
		AndroidBluetoothMultiplayer.ListeningStarted += onBluetoothListeningStarted;
		AndroidBluetoothMultiplayer.ListeningStopped += onBluetoothListeningCanceled;
		AndroidBluetoothMultiplayer.AdapterEnabled += onBluetoothAdapterEnabled;
		AndroidBluetoothMultiplayer.AdapterEnableFailed += onBluetoothAdapterEnableFailed;
		AndroidBluetoothMultiplayer.AdapterDisabled += onBluetoothAdapterDisabled;
		AndroidBluetoothMultiplayer.DiscoverabilityEnabled += onBluetoothDiscoverabilityEnabled;
		AndroidBluetoothMultiplayer.DiscoverabilityEnableFailed += onBluetoothDiscoverabilityEnableFailed;
		AndroidBluetoothMultiplayer.ConnectedToServer += onBluetoothConnectedToServer;
		AndroidBluetoothMultiplayer.ConnectionToServerFailed += onBluetoothConnectToServerFailed;
		AndroidBluetoothMultiplayer.DisconnectedFromServer += onBluetoothDisconnectedFromServer;
		AndroidBluetoothMultiplayer.ClientConnected += onBluetoothClientConnected;
		AndroidBluetoothMultiplayer.ClientDisconnected += onBluetoothClientDisconnected;
		AndroidBluetoothMultiplayer.DevicePicked += onBluetoothDevicePicked;
	}

    /* called on destroy */
	void OnDestroy() {
		AndroidBluetoothMultiplayer.ListeningStarted -= onBluetoothListeningStarted;
		AndroidBluetoothMultiplayer.ListeningStopped -= onBluetoothListeningCanceled;
		AndroidBluetoothMultiplayer.AdapterEnabled -= onBluetoothAdapterEnabled;
		AndroidBluetoothMultiplayer.AdapterEnableFailed -= onBluetoothAdapterEnableFailed;
		AndroidBluetoothMultiplayer.AdapterDisabled -= onBluetoothAdapterDisabled;
		AndroidBluetoothMultiplayer.DiscoverabilityEnabled -= onBluetoothDiscoverabilityEnabled;
		AndroidBluetoothMultiplayer.DiscoverabilityEnableFailed -= onBluetoothDiscoverabilityEnableFailed;
		AndroidBluetoothMultiplayer.ConnectedToServer -= onBluetoothConnectedToServer;
		AndroidBluetoothMultiplayer.ConnectionToServerFailed -= onBluetoothConnectToServerFailed;
		AndroidBluetoothMultiplayer.DisconnectedFromServer -= onBluetoothDisconnectedFromServer;
		AndroidBluetoothMultiplayer.ClientConnected -= onBluetoothClientConnected;
		AndroidBluetoothMultiplayer.ClientDisconnected -= onBluetoothClientDisconnected;
		AndroidBluetoothMultiplayer.DevicePicked -= onBluetoothDevicePicked;
	}

    /* HOST a game */
	public static void Host (int numberOfPlayers) {
		AndroidBluetoothMultiplayer.Initialize (GAME_NAME);
		ImHost = true;
		// With Bluetooth already on, hosting starts at once: discoverability is requested for 120
		// seconds, any previous Unity session is dropped and the Bluetooth server starts
		// listening. onBluetoothListeningStarted then opens the Unity server.
		if (AndroidBluetoothMultiplayer.GetIsBluetoothEnabled()) {
			LocalMultiplayerUI.ShowHost ();
			AndroidBluetoothMultiplayer.RequestEnableDiscoverability (120);
			Network.Disconnect();
			AndroidBluetoothMultiplayer.StartServer(Port);
		}
		else
		{
			// Otherwise the request is parked in _desiredMode and completed by
			// onBluetoothAdapterEnabled.
			_desiredMode = BluetoothMultiplayerMode.Server;
			AndroidBluetoothMultiplayer.EnableBluetooth();
		}
	}

    /* Join a game */
	public static void Join(int numberOfPlayers){
		ImHost = false;
		if (AndroidBluetoothMultiplayer.GetIsBluetoothEnabled()) {
			Network.Disconnect ();
			// Picking a device from this list leads to onBluetoothDevicePicked, which makes the
			// Bluetooth connection.
			AndroidBluetoothMultiplayer.ShowDeviceList(false);
		}
		else
		{
			_desiredMode = BluetoothMultiplayerMode.Client;
			AndroidBluetoothMultiplayer.EnableBluetooth();
		}
		// The spinner stays open while connecting, and its delegate calls Disconnect.
		UIManager.OpenSpinner (LocalMultiplayerManager.SPINNER_ID, new EventDelegate (Disconnect));
	}

    /* Send god settings */
	public static void SendInitialize(){
		// The host stops accepting Bluetooth connections before the match is set up.
		if (ImHost)
			AndroidBluetoothMultiplayer.StopListening();
		
		UIManager.StartMatch (LocalMultiplayerManager.ConnectedPlayers, MatchManager.Type.Bluetooth);

		JSONClass o = new JSONClass ();
		Deck deck = new Deck ();

		// Builds the teams array "ts". With two or three devices, each device forms its own team
		// in roster order. With four, devices 0 and 2 form team 0 and devices 1 and 3 form team 1.
		// In SimpleJSON an index of -1 appends a new element.
		if (ConnectedPlayers == 2) {
			for (int i=0;i<Instance.connectedDevices.Count;i++) {
				o ["ts"] [-1] ["ti"].AsInt = i + 1;
				o ["ts"] [i] ["ps"] [-1] ["id"] = (JSONNode)Instance.connectedDevices [i].ID;
				o ["ts"] [i] ["ps"] [0] ["name"] = (JSONNode)Instance.connectedDevices [i].name;
			}
		} else if (ConnectedPlayers == 3) {
			for (int i=0;i<Instance.connectedDevices.Count;i++) {
				o ["ts"] [-1] ["id"].AsInt = i + 1;
				o ["ts"] [i] ["ps"] [-1] ["id"] = (JSONNode)Instance.connectedDevices [i].ID;
				o ["ts"] [i] ["ps"] [0] ["name"] = (JSONNode)Instance.connectedDevices [i].name;
			}
		} else if (ConnectedPlayers == 4) {
			o ["ts"] [-1] ["id"].AsInt = 1;
			o ["ts"] [0] ["ps"] [-1] ["id"] = (JSONNode)Instance.connectedDevices [0].ID;
			o ["ts"] [0] ["ps"] [0] ["name"] = (JSONNode)Instance.connectedDevices [0].name;
			o ["ts"] [0] ["ps"] [-1] ["id"] = (JSONNode)Instance.connectedDevices [2].ID;
			o ["ts"] [0] ["ps"] [1] ["name"] = (JSONNode)Instance.connectedDevices [2].name;
			o ["ts"] [-1] ["id"].AsInt = 2;
			o ["ts"] [1] ["ps"] [-1] ["id"] = (JSONNode)Instance.connectedDevices [1].ID;
			o ["ts"] [1] ["ps"] [0] ["name"] = (JSONNode)Instance.connectedDevices [1].name;
			o ["ts"] [1] ["ps"] [-1] ["id"] = (JSONNode)Instance.connectedDevices [3].ID;
			o ["ts"] [1] ["ps"] [1] ["name"] = (JSONNode)Instance.connectedDevices [3].name;
		}

		// The deck is sent as an ordered list of card globalIDs so every peer rebuilds the same
		// order.
		foreach(Card c in deck.Cards) {
			o ["d"] [-1].AsInt = c.globalID;
		}

		string nextTurn = "";

		// Example: with three devices, forceDealer 0 gives turn 2 and forceDealer 2 gives turn 1.
		// With -1, Random.Range picks from 0 to Count-1 because its integer upper bound is
		// exclusive.
		if (forceDealer == -1) 
			nextTurn = UnityEngine.Random.Range (0, Instance.connectedDevices.Count).ToString();
		else {
			int turn = forceDealer > 0 ? forceDealer-1 : Instance.connectedDevices.Count-1;
			nextTurn = turn.ToString();
			forceDealer = -1;
		}

		// The next turn travels as a player index string. RPCMode.All makes the host run InitMatch
		// too, and exceptions from the RPC call are swallowed.
		Move move = new Move(0, Move.Type.INITIALIZE, "HOST", o.ToString(), nextTurn);

		try{Instance.mNetworkView.RPC("InitMatch", RPCMode.All, move.JSON.ToString());}catch{}
	}
    /* Receive god settings */
	[RPC]
	private void InitMatch(string j) {
		// Runs on every peer, including the host, and clears any previous match before building
		// the new one.
		UIManager.ResetMatch ();

		Move m = Move.FromJson (j);
		if (m == null)
			return;
		
		Log ("Got Init\n", m.move);

		int nextTurn = 0;
		// The index is trimmed of quotes before parsing. If parsing fails, nextTurn stays 0 and
		// the first player starts.
		int.TryParse (m.next.Trim('"'), out nextTurn);

		JSONNode dat = JSON.Parse (m.move);

		// Players are built from the team array, and the lobby UIs are then switched to their main
		// view.
		MatchManager.CurrentMatch = new Match (dat ["ts"].AsArray, false, null, MatchManager.Type.Bluetooth);
		UIManager.StartMatch (MatchManager.CurrentMatch.NumberOfPlayers, MatchManager.Type.Bluetooth, false);

        foreach (LocalMultiplayerUI l in LocalMultiplayerUI.Instances)
        {
            l.updateUI = true;
            l.host.SetActive(false);
            l.main.SetActive(true);
        }

        // Rebuilds the deck in the host's order from the received globalIDs.
        List<int> deck = new List<int> ();
		JSONArray d = dat["d"].AsArray;
		for (int i = 0; i < d.Count; i++) 
			deck.Add (d [i].AsInt);

		MatchManager.ReceivedMatchEnd = false;

		MatchManager.CurrentMatch.Deck = new Deck (DeckSelection.SelectedDeckPrefab, deck);

        foreach (DeckCounter c in DeckCounter.Instances)
        {
            c.InitCounter(MatchManager.CurrentMatch.Deck);
        }

        TableManager.Instances[UIElements.Portrait].SetTable(MatchManager.CurrentMatch.NumberOfPlayers);
        TableManager.Instances[UIElements.Landscape].SetTable(MatchManager.CurrentMatch.NumberOfPlayers);

		Log ("Init match done");

		// Only the host sends StartMatch. It passes the ID of the player at the nextTurn index, so
		// every peer resolves the same starting player by ID.
		if (ImHost) {
			try{mNetworkView.RPC ("StartMatch", RPCMode.All, MatchManager.CurrentMatch.Players [nextTurn].ID);}catch (Exception e){Log(e.Message+e.StackTrace);}
		}
	}
    /* Send that he's ready to play */
	[RPC]
	private void StartMatch(string nextTurn) {
		Log ("received start");
		// Runs as a coroutine because the match on this peer may not exist yet, or may still be
		// the previous ended one.
		StartCoroutine (_StartMatch (nextTurn));
	}

	private System.Collections.IEnumerator _StartMatch(string nextTurn) {
		// Waits frame by frame while there is no match or the current one has ended. It then
		// starts an unstarted match once, at the index whose player ID matches. An unknown ID
		// starts nothing.
		while (MatchManager.CurrentMatch == null || MatchManager.CurrentMatch.MatchEnded)
			yield return new WaitForEndOfFrame ();

		if (!MatchManager.CurrentMatch.HasStarted)
		for (int i = 0; i < MatchManager.CurrentMatch.Players.Length; i++)
			if (MatchManager.CurrentMatch.Players [i].ID.Equals (nextTurn)) {
				Log ("start!");
				MatchManager.StartBTGame (i);
				break;
			}
	}

    /* Send your move */
	public static void SendMove(int player, Card card, List<TableCard> toTake) {
		// Packs the played card's globalID first, followed by the globalIDs of any table cards
		// taken, e.g. [12,3,7]. GotMove relies on this order.
		Player p = MatchManager.CurrentMatch.Players [player];
		JSONArray dat = new JSONArray ();
		dat [-1].AsInt = card.globalID;

		if (toTake != null)
			foreach (TableCard c in toTake)
				dat [-1].AsInt = c.Card.globalID;

		Move m = new Move(-10, Move.Type.PLAY_CARD, p.ID, dat.ToString(), "-");

		// Only the local player's moves are broadcast. RPCMode.All means the sender also applies
		// its own move through GotMove.
		if (MatchManager.CurrentMatch.Players [player].type == Player.Type.Me) {
			try{Instance.mNetworkView.RPC ("GotMove", RPCMode.All, m.JSON.ToString());}catch{}
		}
	}

    /* Receive its move */
	[RPC]
	private void GotMove(string moveData) {
		Move m = Move.FromJson(moveData);
		if (m == null || MatchManager.CurrentMatch == null)
			return;

		Log ("received move\n"+m.ToString());

		if (m.type == Move.Type.PLAY_CARD) {
			int card = -1;
			List<int> cards = new List<int>();
			// Parses the array after trimming quotes. Any element that is not an integer drops the
			// whole move.
			JSONArray dat = JSON.Parse(m.move.Trim('"')).AsArray;
			if (!int.TryParse((string)dat[0], out card))
				return;

			for (int i = 1; i < dat.Count; i++) {
				int c = -1;
				if (!int.TryParse((string)dat[i], out c))
					return;
				cards.Add(c);
			}

			// Finds the sender by matching sender_id to player IDs. A sender not in the match
			// leaves -1, and the move is ignored.
			int player = -1;
			for (int i = 0; i < MatchManager.CurrentMatch.Players.Length; i++) {
				Player p = MatchManager.CurrentMatch.Players[i];
				if (m.sender_id.Equals(p.ID)) {
					player = i;
					break;
				}
			}

			if (player >= 0 && player < MatchManager.CurrentMatch.NumberOfPlayers)
				if (m.type == Move.Type.PLAY_CARD)
					MatchManager.MoveReceived(player, card, cards, m.id);
		}
	}

    /* called when the game has ended and they want to play again*/
	public static void Rematch() {
		// Only the host can start a rematch, by rerunning SendInitialize with the current roster.
		if (ImHost)
			SendInitialize ();
	}

    /* You want to close all */
	public static void Disconnect() {
		UIManager.CloseSpinner (LocalMultiplayerManager.SPINNER_ID);
		Instance.Log ("Sending PlayerDisconnected", Network.player.guid);
		// Sends this peer's own guid to the server, where PlayerDisconnected decides what to tear
		// down.
		try{Instance.mNetworkView.RPC("PlayerDisconnected", RPCMode.Server, Network.player.guid);}catch{}
	}

    /* coroutine to end */
	private static System.Collections.IEnumerator _End() {
		// Waits at least one second of level time, checked at the end of each frame, before
		// calling End.
		float t = Time.timeSinceLevelLoad;
		while (Time.timeSinceLevelLoad - t < 1)
			yield return new WaitForEndOfFrame ();

		End ();
	}

    /* Stops the P2P connection */
	public static void End() {
		UIManager.CloseSpinner (LocalMultiplayerManager.SPINNER_ID);

		// The roster is cleared first. The network and plugin calls share one try, so an exception
		// in one skips the rest.
		Instance.connectedDevices.Clear ();
		try
		{
			Network.Disconnect();
			Instance.Log("Stopping discovery", AndroidBluetoothMultiplayer.StopDiscovery());
			Instance.Log("Disconnecting", AndroidBluetoothMultiplayer.Stop());
		} catch {}
	}
	#region NetworkView

    /* Gets client data */
	[RPC]
	private void SetClientData(string id, string name) {
		// Only the host records clients. A joiner is added as a Human player whose index is the
		// current roster count, e.g. the first client gets 1 after the host at 0.
		if (ImHost) {
			Log ("Got client data", id, name);
			if (connectedDevices.Count < 4) {
				connectedDevices.Add (new Player (Player.Type.Human, connectedDevices.Count, id, name, string.Empty));
                foreach(LocalMultiplayerUI l in LocalMultiplayerUI.Instances)
                    l.updateUI = true;
			}
			else
				foreach(NetworkPlayer n in Network.connections)
					if (n.guid.Equals(id)) {
						// A device beyond the fourth is looked up by guid among the Unity
						// connections and sent TooMany, which makes it disconnect itself.
						mNetworkView.RPC("TooMany", n);
						break;
					}
		}
	}

    /* If you're the n. 5 disconnects */
	[RPC]
	private void TooMany() {
		ExplosiveDisconnection ("Raggiunto il numero massimo\ndi giocatori");
	}

    /* One player has disconnected and the game will stop */
	[RPC]
	private void PlayerDisconnected(string id) {
		Log ("Player Disconnected", id);
		// Runs on the host. Its own guid means the host itself is leaving. Otherwise a running
		// match is aborted, and in the lobby the matching roster entry is removed.
		if (id.Equals (Network.player.guid)) {
			Log ("It's me, disconnecting BT");
			StartCoroutine (_End ());
		} else if (MatchManager.CurrentMatch != null) {
			ExplosiveDisconnection ("Un giocatore ha lasciato\nla partita");
		} else if (ImHost) {
			for (int i = connectedDevices.Count - 1; i >= 0; i--)
				if (connectedDevices [i].ID.Equals (id)) {
					connectedDevices.RemoveAt (i);
					break;
				}
            
            foreach (LocalMultiplayerUI l in LocalMultiplayerUI.Instances)
                l.updateUI = true;
        }
	}
	#endregion

	#region BTEvents
    /* BT */
	private void onBluetoothListeningStarted() {
		Log("Event - onBluetoothListeningStarted()");
		// Resets the roster to just this device, as Player.Type.Me at index 0. It then opens the
		// Unity server on the same port with room for 12 connections.
		MyDevice = AndroidBluetoothMultiplayer.GetCurrentDevice();
		connectedDevices.Clear ();

		connectedDevices.Add (new Player (Player.Type.Me, 0, Network.player.guid, MyDevice.Name, AppVersion.GetCurrentVersion()));
        foreach (LocalMultiplayerUI l in LocalMultiplayerUI.Instances)
            l.updateUI = true;

		Network.InitializeServer (12, Port);
	}
    /* BT */
	private void onBluetoothListeningCanceled() {
		Log("Event - onBluetoothListeningCanceled()");
	}
    /* BT */
	private void onBluetoothDevicePicked(BluetoothDevice device) {
		Log("Event - onBluetoothDevicePicked(): " + device.Name);
		// Connects over Bluetooth to the picked device. Success continues in
		// onBluetoothConnectedToServer.
		AndroidBluetoothMultiplayer.Connect(device.Address, Port);
	}
    /* BT */
	private void onBluetoothClientDisconnected(BluetoothDevice device) {
		Log("Event - onBluetoothClientDisconnected(): " + device.Name);
	}
    /* BT */
	public static void ExplosiveDisconnection (string text) {
		// Leaves the game screen if needed, tears down the connection through End and shows the
		// message as a toast.
		if (UIManager.CurrentPage == UIPage.Game)
			UIManager.GoToMainMenu (false, true);

		End ();
		UIManager.ShowToast (text);
	}
    /* BT */
	private void onBluetoothClientConnected(BluetoothDevice device) {		
		Log("Event - onBluetoothClientConnected(): " + device.Name);
	}
    /* BT */
	private void onBluetoothDisconnectedFromServer(BluetoothDevice device) {
		Log("Event - onBluetoothDisconnectedFromServer(): " + device.Name);
		// Losing the Bluetooth link also closes the Unity connection.
		Network.Disconnect();
	}
    /* BT */
	private void OnConnectedToServer() {
		// Unity calls this on the client once its connection succeeds. It sends the guid and
		// Bluetooth device name to the host's SetClientData.
		if (!ImHost) {
			try{mNetworkView.RPC("SetClientData", RPCMode.Server, Network.player.guid, MyDevice.Name);}catch{}
		}
	}
    /* BT */
	private void OnFailedToConnect(NetworkConnectionError error) {
		Log("Can't connect to the networking server");
		UIManager.CloseSpinner (SPINNER_ID);
		UIManager.ShowToast ("Errore di connessione");
	}
    /* BT */
	private void OnPlayerDisconnected(NetworkPlayer player) {
		Log ("OnPlayerDisconnected " + player.guid);
		// Removes the buffered RPCs of the player who left.
		Network.RemoveRPCs (player);
	}
    /* BT */
	private void onBluetoothConnectToServerFailed(BluetoothDevice device) {
		Log("Event - onBluetoothConnectToServerFailed(): " + device.Name);
		ExplosiveDisconnection ("Errore di connessione");
	}
    /* BT */
	private void onBluetoothConnectedToServer(BluetoothDevice device) {
		Log("Event - onBluetoothConnectedToServer(): " + device.Name);
		// MyDevice is set here because OnConnectedToServer sends its Name. The Unity client then
		// connects to the loopback address on the same port.
		MyDevice = AndroidBluetoothMultiplayer.GetCurrentDevice();
		Network.Connect(LocalIp, Port);
	}
    /* BT */
	private void onBluetoothAdapterDisabled() {
		Log("Event - onBluetoothAdapterDisabled()");
	}
    /* BT */
	private void onBluetoothAdapterEnableFailed() {
		Log("Event - onBluetoothAdapterEnableFailed()");
	}
    /* BT */
	private void onBluetoothAdapterEnabled() {
		Log("Event - onBluetoothAdapterEnabled()");
        
        // Completes the flow parked by Host or Join. The client case turns any exception from
        // showing the device list into an ExplosiveDisconnection.
        switch (_desiredMode)
        {
            case BluetoothMultiplayerMode.Server:
                Network.Disconnect();
				AndroidBluetoothMultiplayer.RequestEnableDiscoverability(120);
                LocalMultiplayerUI.ShowHost ();
				AndroidBluetoothMultiplayer.StartServer(Port);
                break;
            case BluetoothMultiplayerMode.Client:
                Network.Disconnect();
			    try{AndroidBluetoothMultiplayer.ShowDeviceList(false);}catch{ExplosiveDisconnection ("Errore nell'attivazione\ndel bluetooth");}
                break;
        }

        // Reset to None so later adapter-enabled events do nothing.
        _desiredMode = BluetoothMultiplayerMode.None;
	}
    /* BT */
	private void onBluetoothDiscoverabilityEnableFailed() {
		Log("Event - onBluetoothDiscoverabilityEnableFailed()");
	}
    /* BT */
	private void onBluetoothDiscoverabilityEnabled(int discoverabilityDuration) {
		Log(string.Format("Event - onBluetoothDiscoverabilityEnabled(): {0} seconds", discoverabilityDuration));
	}
	#endregion
}
