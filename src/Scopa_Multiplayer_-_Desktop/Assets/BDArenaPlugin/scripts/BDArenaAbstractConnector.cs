using UnityEngine;

public abstract class BDArenaAbstractConnector
{
	protected BDArenaAbstractConnector () 
	{
    }
	
	protected static BDArenaConnectorManager GetArenaConnectorManager()
	{
		BDArenaConnectorManager bdArenaConnectorManagerInstance = (BDArenaConnectorManager) GameObject.FindObjectOfType<BDArenaConnectorManager>();

		//check if we have an instance of BDArenaConnectorManager in our scene and report an error at the console if not. 
		if(bdArenaConnectorManagerInstance == null)
			Debug.LogError("You MUST have an instance of BDArenaConnector game object in your scene!");

		return bdArenaConnectorManagerInstance;
	}
	
	protected static void ShowErrorLog()
	{
		//if user tries to launch plugin methods from the Unity editor, then inform them that they will work correctly on device only
		Debug.Log("BDArenaConnector methods can only be called from iPhone or Android Player!");
	}

	protected static AndroidJavaObject GetAndroidActivity()
	{
		AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		return obj_Activity;
	}
}
