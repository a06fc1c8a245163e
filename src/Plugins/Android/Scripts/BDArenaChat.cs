using UnityEngine;

/// <summary>
/// Class containing references to ArenaConnector's Chat module functionality.
/// </summary>
public class BDArenaChat : BDArenaAbstractConnector {

	#region Connect & Disconnect functionality         
	
	/// <summary>
	/// Connects to Arena Chat server.
	/// </summary>
	public static void Connect() {
		// Every method here returns early when no manager exists, so calls made before one is
		// present are lost rather than queued.
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		// The class name and method strings are resolved through JNI at runtime; renaming the Java
		// plugin or its methods breaks these calls without a compile error.
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaChatPlugin");
		payloadClass.CallStatic("connect", GetAndroidActivity());
    }
             
	/// <summary>
	/// Disconnects from Arena Chat server.
	/// </summary>
	public static void Disconnect() {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaChatPlugin");
		payloadClass.CallStatic("disconnect", GetAndroidActivity());
    }

	/// <summary>
	/// Checks, if client is currently connected to Arena Chat server or not.
	/// </summary>
	public static bool IsConnected() {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		// A missing manager reports false, which callers cannot tell apart from a genuinely
		// disconnected client.
		if (manager == null) { return false;}
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaChatPlugin");
		// The typed CallStatic blocks until the Java method returns its value.
		return payloadClass.CallStatic<bool>("isConnected", GetAndroidActivity());
    }
             
	#endregion
	
	#region Rooms functionality         
	
	/// <summary>
	/// Requests a list of all active Chat rooms.
	/// </summary>
	public static void GetRoomsList() {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaChatPlugin");
		// The untyped CallStatic discards any Java return value, so list and count requests return
		// nothing here.
		payloadClass.CallStatic("getRoomsList", GetAndroidActivity());
    }
	
	/// <summary>
	/// Joins currently authenticated player into a room with unique name 'roomName'.
	/// Chat server will set active players to the room's ActivePlayers list.
	/// </summary>
	/// <param name="roomName">The name of the room.</param>
	/// <param name="returnsPlayersList">If set to <c>true</c> the callback will return the list of all active players in the room.</param>
	public static void JoinRoom(string roomName, bool returnsPlayersList) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaChatPlugin");
		// Both arguments are forwarded as given; the room name is not checked for null or empty
		// here.
		payloadClass.CallStatic("joinRoom", GetAndroidActivity(), roomName, returnsPlayersList);
    }
	
	/// <summary>
	/// Leaves the joined room with unique name 'roomName'.
	/// </summary>
	/// <param name="roomName">The name of the room.</param>
	public static void LeaveRoom(string roomName) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaChatPlugin");
		payloadClass.CallStatic("leaveRoom", GetAndroidActivity(), roomName);
    }
	
	/// <summary>
	/// Sends a message to a room.
	/// </summary>
	/// <param name="message">Message to be sent.</param>
	/// <param name="roomName">The name of the room.</param>
	public static void SendMessageInRoom(string message, string roomName) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaChatPlugin");
		// Message comes before room name; both are strings, so swapping them still compiles but
		// sends the wrong text to the wrong room.
		payloadClass.CallStatic("sendMessageInRoom", GetAndroidActivity(), message, roomName);
    }
	
	#endregion
	
	#region Private messaging functionality         
	
	/// <summary>
	/// Sends a private message to a specified player.
	/// </summary>
	/// <param name="message">Message to be sent.</param>
	/// <param name="auid">The unique ID of the targeted player.</param>
	public static void SendPrivateMessageToPlayer(string message, int auid) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaChatPlugin");
		// AndroidJavaClass builds the JNI signature from the C# argument types, so changing auid
		// from int would look up a different Java method.
		payloadClass.CallStatic("sendPrivateMessageToPlayer", GetAndroidActivity(), message, auid);
    }
	
	#endregion
	
	#region Connection status functionality         
	
	/// <summary>
	/// Gets the number of players currently active in a Chat room.
	/// </summary>
	/// <param name="roomName">The name of the room.</param>
	public static void GetNumberOfPlayersInRoom(string roomName) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaChatPlugin");
		// The count is not returned by this call.
		payloadClass.CallStatic("getNumberOfPlayersInRoom", GetAndroidActivity(), roomName);
    }
	
	/// <summary>
	/// Gets the number of total active players in Chat server.
	/// </summary>
	public static void GetNumberOfPlayersGlobal() {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaChatPlugin");
		payloadClass.CallStatic("getNumberOfPlayersGlobal", GetAndroidActivity());
    }
	
	/// <summary>
	/// Requests the list of players active in a room.
	/// </summary>
	/// <param name="roomName">The name of the room.</param>
	public static void GetPlayersListForRoom(string roomName) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaChatPlugin");
		payloadClass.CallStatic("getPlayersListForRoom", GetAndroidActivity(), roomName);
    }

	/// <summary>
	/// Gets the list of rooms which player with unique ID 'auid' has joined.
	/// </summary>
	/// <param name="auid">The unique ID of the player.</param>
	public static void GetRoomsForPlayerWithAuid(int auid) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaChatPlugin");
		payloadClass.CallStatic("getRoomsForPlayerWithAuid", GetAndroidActivity(), auid);
    }

	/// <summary>
	/// Gets the connection status for player with unique ID 'auid'.
	/// </summary>
	/// <param name="auid">The unique ID of the player.</param>
	public static void GetStatusForPlayerWithAuid(int auid) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaChatPlugin");
		payloadClass.CallStatic("getStatusForPlayerWithAuid", GetAndroidActivity(), auid);
    }

	#endregion

}
