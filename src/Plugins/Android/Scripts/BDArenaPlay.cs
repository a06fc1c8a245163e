/*
 * Static wrappers that forward table, match, challenge, messaging and player-status requests from
 * the game to an Android Java plugin class. Each method first asks GetArenaConnectorManager for
 * the BDArenaConnectorManager in the scene and returns early when none exists, which also leaves
 * an error in the console. The instance itself is used only as this presence check. Otherwise the
 * method builds a fresh AndroidJavaClass for the plugin and calls a static Java method by name,
 * passing the current Unity activity from GetAndroidActivity first and then the method's own
 * arguments. Apart from IsConnected, nothing is returned to the caller.
 */
using UnityEngine;
using System.Collections.Generic;


#pragma warning disable 0219

public class BDArenaPlay : BDArenaAbstractConnector
{
	//Connect/Disconnect/IsConnected

	public static void Connect()
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		// This guard repeats in every method. Without the manager in the scene the Java side is
		// never reached, so each request becomes a no-op plus a logged error.
		if(bdArenaConnectorManagerInstance == null) return;
		
		//connect story
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		// The string passed to CallStatic must match the plugin's static Java method name exactly,
		// including case. A wrong name fails only at runtime on a device, not at compile time.
		cls_BDArenaPlay.CallStatic("connect", GetAndroidActivity());
	}

	public static void Disconnect()
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null) return;
		
		//disconnect story
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		cls_BDArenaPlay.CallStatic("disconnect", GetAndroidActivity());
	}

	public static bool IsConnected()
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		// Returns false without touching Java when the manager is missing, so false means either
		// not connected or no manager in the scene.
		if(bdArenaConnectorManagerInstance == null) return false;
		
		//isConnected story
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		// The generic CallStatic<bool> reads the Java boolean back; this is the only method in the
		// class that returns a value from the plugin.
		return cls_BDArenaPlay.CallStatic<bool>("isConnected", GetAndroidActivity());
	}

	//Tables and matches

	public static void GetTablesList()
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null) return;
		
		//get the tables list
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		// The Java name here is getTableList, singular, while the C# method is GetTablesList.
		cls_BDArenaPlay.CallStatic("getTableList", GetAndroidActivity());
	}

	public static void GetPlayersListForTableWithId(string tableID)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null) return;
		
		//gets the list of registered players of the caller's game for the specified table.
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		// Table ids travel to Java as strings, while match ids in the methods below travel as
		// ints, so the two kinds of id are not interchangeable.
		cls_BDArenaPlay.CallStatic("getPlayersListForTableWithId", GetAndroidActivity(), tableID);
	}

	public static void GetParamStringForTableWithId(string tableID)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null) return;
		
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		cls_BDArenaPlay.CallStatic("getParamStringForTableWithId", GetAndroidActivity(), tableID);
	}

	public static void GetPlayersListForMatchWithId(int matchID)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null) return;
		
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		// matchID is sent as an int, the same type that BDArenaMatchData.matchId holds.
		cls_BDArenaPlay.CallStatic("getPlayersListForMatchWithId", GetAndroidActivity(), matchID);
	}

	//Registration

	public static void RegisterToTableWithId(string tableID)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
			return;
		
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		// Registration and UnregisterFromTableWithId below mirror each other, both taking the same
		// string table id.
		cls_BDArenaPlay.CallStatic("registerToTableWithId", GetAndroidActivity(), tableID);
	}

	public static void UnregisterFromTableWithId(string tableID)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
			return;
		
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		cls_BDArenaPlay.CallStatic("unregisterFromTableWithId", GetAndroidActivity(), tableID);
	}

	//Challenges

	public static void CreateChallenge(string challengeName, string param, List<BDArenaPlayerData> playersToInvite)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
		   return;

		// Only the auid numbers cross to Java, so the invited players are flattened into an int
		// array. A null list throws here before any Java call, and an empty list yields a
		// zero-length array.
		int[] playerAuids = new int[playersToInvite.Count];
		for(int i = 0; i<playersToInvite.Count; i++)
		{
			// Example: players with auid 12 and 34 produce the array {12, 34} in list order, and 2
			// is sent as the count.
			playerAuids[i] = playersToInvite[i].auid;
		}

		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		// The array length is passed as its own argument right after the array.
		cls_BDArenaPlay.CallStatic("createChallenge", GetAndroidActivity(), challengeName, param, playerAuids, playerAuids.Length);
	}
	
	public static void CancelChallengeWithId(string challengeId)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
			return;
		
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		// Challenge ids are strings, unlike the int match ids used by the messaging and
		// leave-match methods.
		cls_BDArenaPlay.CallStatic("cancelChallengeWithId", GetAndroidActivity(), challengeId);
	}
	
	public static void AcceptInvitationToChallengeWithId(string challengeId)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
			return;
		
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		cls_BDArenaPlay.CallStatic("acceptInvitationToChallengeWithId", GetAndroidActivity(), challengeId);
	}
	
	public static void RefuseInvitationToChallengeWithId(string challengeId)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
			return;
		
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		cls_BDArenaPlay.CallStatic("refuseInvitationToChallengeWithId", GetAndroidActivity(), challengeId);
	}
	
	public static void LeaveChallengeWithId(string challengeId)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
			return;
		
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		cls_BDArenaPlay.CallStatic("leaveChallengeWithId", GetAndroidActivity(), challengeId);
	}
	
	public static void StartChallengeWithId(string challengeId)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
			return;
		
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		cls_BDArenaPlay.CallStatic("startChallengeWithId", GetAndroidActivity(), challengeId);
	}

	//Exchange messages
	
	public static void SendMessageToPlayerInMatch(string message, int targetAuid, int matchId)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
			return;
		
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		// Addresses one player by auid inside the match given by matchId.
		// SendMessageToAllPlayersInMatch below takes the same arguments without the target.
		cls_BDArenaPlay.CallStatic("sendMessageToPlayerInMatch", GetAndroidActivity(), message, targetAuid, matchId);
	}
	
	public static void SendMessageToAllPlayersInMatch(string message, int matchId)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
			return;
		
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		cls_BDArenaPlay.CallStatic("sendMessageToAllPlayersInMatch", GetAndroidActivity(), message, matchId);
	}

	public static void LeaveMatchWithId(int matchID)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
			return;
		
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		// Leaving a match uses the int match id, not a challenge id string.
		cls_BDArenaPlay.CallStatic("leaveMatchWithId", GetAndroidActivity(), matchID);
	}
	
	//Advanced methods

	public static void GetStatusForPlayerWithAuid(int auid)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
			return;
		
		AndroidJavaClass cls_BDArenaPlay = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPlayPlugin");
		// The auid is the same int identifier carried by BDArenaPlayerData.auid.
		cls_BDArenaPlay.CallStatic("getStatusForPlayerWithAuid", GetAndroidActivity(), auid);
	}
}
