using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Class containing references to ArenaConnector's core functionality.
/// </summary>
public class BDArenaConnectorCore : BDArenaAbstractConnector {

	#region Authentication functionality         
	
	/// <summary>
	/// Initializes the plugin's core with app's unique key, as well as Sandbox and Notification Panel modes.
	/// </summary>
	public static void Initialize() {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaCorePlugin");
		payloadClass.CallStatic("initialize", GetAndroidActivity(), manager.appKey, manager.runInSandboxEnvironment, manager.showNotificationPanel);
    }
    
	/// <summary>
	/// Requests authentication functionality from the plugin.
	/// </summary>
	public static void RequestAuth() {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaCorePlugin");
		payloadClass.CallStatic("auth", GetAndroidActivity());
    }
             
	/// <summary>
	/// Checks, if the local player's game client is already authenticated in the Arena system.
	/// </summary>
	public static bool IsLocalPlayerAuthenticated() {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return false; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaCorePlugin");
		return payloadClass.CallStatic<bool>("isLocalPlayerAuthenticated", GetAndroidActivity());
    }
    
	/// <summary>
	/// Checks, if the local player's game client is already registered in the Arena system.
	/// </summary>
	public static bool IsLocalPlayerRegistered() {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return false; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaCorePlugin");
		return payloadClass.CallStatic<bool>("isLocalPlayerRegistered", GetAndroidActivity());
    }
    
	/// <summary>
	/// Gets the data of the local player if the local player game client is already authenticated in the Arena system, otherwise returns null.
	/// </summary>
	public static BDArenaPlayerData GetLocalPlayerData() {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return null; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaCorePlugin");
		string jsonStr = payloadClass.CallStatic<string>("getLocalPlayerData", GetAndroidActivity());
		return new BDArenaPlayerData(jsonStr);
    }
             
	#endregion

	#region Data functionality         
	
	/// <summary>
	/// Gets string representation of player's data which is visible to the client.
	/// </summary>
	/// <param name="auid">The player's unique ID.</param>
	public static void GetDataForPlayer(int auid) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaCorePlugin");
		payloadClass.CallStatic("getDataForPlayer", GetAndroidActivity(), auid);
    }

	/// <summary>
	/// Gets string representation of player's data by its unique ID.
	/// </summary>
	/// <param name="auids">Array of player's unique IDs.</param>
	public static void GetDataForPlayers(int[] auids) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }

		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaCorePlugin");
		payloadClass.CallStatic("getDataForPlayers", GetAndroidActivity(), auids, auids.Length);
    }
             
	#endregion
	
	#region Ads functionality         
	
	/// <summary>
	/// Loads ad clip (video) from an uri path. Call this method on an early stage of your game to persist data loading while user is playing the game.
	/// </summary>
	/// <param name="shouldAutoplay">[IGNORED ON ANDROID] If set to <c>true</c> the plugin will automatically play the clip upon finished loading. Useful only for non-Unity native iOS apps.</param>
	public static void RequestAdClip(bool shouldAutoplay) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
#if !UNITY_EDITOR
		Debug.Log("The 'shouldAutoplay' param is only valid in iOS environment!");
#endif
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaCorePlugin");
		payloadClass.CallStatic("requestAdClip", GetAndroidActivity(), shouldAutoplay);
    }

	/// <summary>
	/// Loads ad clip (video) from an uri path. Call this method on an early stage of your game to persist data loading while user is playing the game.
	/// </summary>
	/// <param name="shouldAutoplay">[IGNORED ON ANDROID] If set to <c>true</c> the plugin will automatically play the clip upon finished loading. Useful only for non-Unity native iOS apps.</param>
	/// <param name="clipConfigData">Configuration for the ad clip screen.</param>
	public static void RequestAdClip(bool shouldAutoplay, BDArenaAdClipConfigData clipConfigData) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
#if !UNITY_EDITOR
		Debug.Log("The 'shouldAutoplay' param is only valid in iOS environment!");
#endif
		AndroidJavaClass payloadClass = 
			new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaCorePlugin");
		payloadClass.CallStatic("requestAdClip", 
			                    GetAndroidActivity(), 
			                    shouldAutoplay, 
			                    clipConfigData.countdownText, 
			                    clipConfigData.labelPosition, 
			                    clipConfigData.clickThruAlertCancelButtonTitle, 
			                    clipConfigData.clickThruAlertMessage, 
			                    clipConfigData.clickThruAlertCancelButtonTitle, 
			                    clipConfigData.clickThruAlertOpenButtonTitle);
    }
    
	/// <summary>
	/// [ONLY VALID FOR iOS!] Method for playing the loaded ad clip.
	/// </summary>
	public static void PlayAdClip() {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
#if UNITY_ANDROID
		Debug.Log("The 'PlayAdClip' method is only valid in iOS environment!");
#endif
    }
    
             
	/// <summary>
	/// Loads interstitial ad from the Arena endpoints. Use this method when performing a save or quit game operation.
	/// </summary>
	public static void RequestInterstitial() {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }

		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaCorePlugin");
		payloadClass.CallStatic("requestInterstitial", GetAndroidActivity());
    }
    
	/// <summary>
	/// Loads GhostOver video ad which plays behind the app's views.
	/// </summary>
	public static void RequestGhostOverAd() {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaCorePlugin");
		payloadClass.CallStatic("requestGhostOverAd", GetAndroidActivity());
    }
    
	/// <summary>
	/// Plays loaded GhostOver video ad which will be visible behind the app's views. Video's sound will be played in the app's speakers.
	/// </summary>
	public static void PlayGhostOverAd() {
			BDArenaConnectorManager manager = GetArenaConnectorManager();
			if (manager == null) { return; }
			
			AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaCorePlugin");
			payloadClass.CallStatic("playGhostOverAd", GetAndroidActivity());
    }
             
	#endregion
	
	#region Console functionality         
	
	/// <summary>
	/// Initializes and shows the user interface console with specified sections.
	/// </summary>
	/// <param name="showMeSection">If set to <c>true</c> shows the Me section.</param>
	/// <param name="showLeaderboardsSection">If set to <c>true</c> shows the Leaderboards section.</param>
	/// <param name="showAchievementsSection">If set to <c>true</c> shows the Achievements section.</param>
	public static void ShowConsole(bool showMeSection, bool showLeaderboardsSection, bool showAchievementsSection) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		Dictionary<string, object> configDic = new Dictionary<string, object>();
		AddColorToDictionary(configDic, "baseColor", manager.baseColor);
		AddColorToDictionary(configDic, "buttonColor", manager.buttonColor);
		AddColorToDictionary(configDic, "avatarImageBorderColor", manager.avatarImageBorderColor);
		AddColorToDictionary(configDic, "buttonTextColor", manager.buttonTextColor);
		AddColorToDictionary(configDic, "textColor", manager.textColor);
		AddColorToDictionary(configDic, "privacyColor", manager.privacyPolicyTextColor);
		AddColorToDictionary(configDic, "textFieldFontColor", manager.textFieldFontColor);
		AddColorToDictionary(configDic, "textFieldBorderColor", manager.textFieldBorderColor);
		AddColorToDictionary(configDic, "achPercentageColor", manager.achievementsPercentageRingColor);
		
		AddImageToDictionary(configDic, "meBackImage", manager.meBackgroundImage);
		AddImageToDictionary(configDic, "leaderBackImage", manager.leaderboardsBackgroundImage);
		AddImageToDictionary(configDic, "achBackImage", manager.achievementsBackgroundImage);
		AddImageToDictionary(configDic, "loginButtonImage", manager.loginLogoutButtonImage);
		AddImageToDictionary(configDic, "editButtonImage", manager.editRegisterButtonImage);
		AddImageToDictionary(configDic, "confirmButtonImage", manager.dialogConfirmButtonImage);
		AddImageToDictionary(configDic, "cancelButtonImage", manager.dialogCancelButtonImage);
		AddImageToDictionary(configDic, "passButtonImage", manager.passwordEditChangeButtonImage);
		AddImageToDictionary(configDic, "ageButtonImage", manager.ageButtonImage);
		AddImageToDictionary(configDic, "genderButtonImage", manager.genderButtonImage);
		
		configDic.Add("orientation", manager.preferredInterfaceOrientation);
		
		string configJson = Json.Serialize(configDic);
		
		AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activityObject = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaCorePlugin");
		
		payloadClass.CallStatic("showConsole", activityObject, showMeSection, showLeaderboardsSection, showAchievementsSection, configJson);
    }
    
	private static void AddColorToDictionary(Dictionary<string, object> dic, string key, Color color) {
		Dictionary<string, float> colorDic = new Dictionary<string, float>();
		colorDic.Add("a", color.a);
		colorDic.Add("r", color.r);
		colorDic.Add("g", color.g);
		colorDic.Add("b", color.b);
		
		dic.Add(key, colorDic);
	}
	
	private static void AddImageToDictionary(Dictionary<string, object> dic, string key, Texture2D image) {
		if (image == null) {
			return;
		}
		
		byte[] data = image.EncodeToPNG();
		String directoryPath = Application.persistentDataPath + "/bdarenaconnectorconsole/";
			
		if (!System.IO.Directory.Exists(directoryPath)) {
            System.IO.Directory.CreateDirectory(directoryPath);
        }
		
		string imagePath = directoryPath + key + ".png";
		System.IO.File.WriteAllBytes(imagePath, data);
		
		dic.Add(key, imagePath);
	}
	
	#endregion
	
}
