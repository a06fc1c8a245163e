/*
 * Static wrappers that send push notifications and manage channel subscriptions through a separate
 * Android Java push plugin class. They use the same scene-manager check, fresh AndroidJavaClass
 * and leading activity argument as the play wrappers. Payloads cross to Java as the JSON string
 * built by BDArenaPushData.GetJson.
 */
using UnityEngine;



#pragma warning disable 0219

public class BDArenaPush : BDArenaAbstractConnector
{
	//Badge
	
	public static void UpdateBadgeCount(int count)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		// On Android this method performs only the manager lookup, which may log an error, and
		// then returns without any badge call.
		if(bdArenaConnectorManagerInstance == null)
		   return;

		//no badge on android
	}
	
	//Push notifications

	public static void SendPushToPlayer(BDArenaPushData pushData, int targetAuid)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
		   return;

		AndroidJavaClass cls_BDArenaPush = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPushPlugin");
		// GetJson runs before the Java call, so a null pushData throws here after the manager
		// check has passed. The recipient is chosen by auid.
		cls_BDArenaPush.CallStatic("sendPushToPlayer", GetAndroidActivity(), pushData.GetJson(), targetAuid);
	}

	public static void SendPushToChannel(BDArenaPushData pushData, string channelName)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
		   return;

		AndroidJavaClass cls_BDArenaPush = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPushPlugin");
		// Uses the same payload shape as SendPushToPlayer, but the notification is addressed to a
		// named channel instead of one auid.
		cls_BDArenaPush.CallStatic("sendPushToChannel", GetAndroidActivity(), pushData.GetJson(), channelName);
	}

	public static void SubscribeToChannel(string channelName)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
		   return;

		AndroidJavaClass cls_BDArenaPush = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPushPlugin");
		cls_BDArenaPush.CallStatic("subscribeToChannel", GetAndroidActivity(), channelName);
	}

	public static void UnsubscribeFromChannel(string channelName)
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
		   return;

		AndroidJavaClass cls_BDArenaPush = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPushPlugin");
		cls_BDArenaPush.CallStatic("unsubscribeFromChannel", GetAndroidActivity(), channelName);
	}
	
	public static void GetSubscriptions()
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = GetArenaConnectorManager();
		if(bdArenaConnectorManagerInstance == null)
		   return;
		
		AndroidJavaClass cls_BDArenaPush = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaPushPlugin");
		// Returns nothing to the caller; this only asks the plugin for the subscription list.
		cls_BDArenaPush.CallStatic("getSubscriptions", GetAndroidActivity());
	}
}
