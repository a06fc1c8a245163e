using UnityEngine;

/// <summary>
/// Class containing references to ArenaConnector's Achievements module functionality.
/// </summary>
public class BDArenaAchievements : BDArenaAbstractConnector {
	
	/// <summary>
	/// Retrieves local player's achievements.
	/// </summary>
	public static void LoadAchievements() {
		// Without a manager in the scene the call is silently dropped, so nothing reaches the
		// native plugin.
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaAchievementsPlugin");
		payloadClass.CallStatic("loadAchievements", GetAndroidActivity());
    }
	
	/// <summary>
	/// Reports the progress of a certain achievement.
	/// Once the achievement progress reaches 100%, the achievement will be awarded once the game is closed.
	/// </summary>
	/// <param name="achievementId">The ID of the achievement to be reported.</param>
	public static void ReportAchievement(int achievementId, float percentComplete) {
		BDArenaConnectorManager manager = GetArenaConnectorManager();
		if (manager == null) { return; }
		
		AndroidJavaClass payloadClass = new AndroidJavaClass("com.bitdrome.bdarenaconnector.unity.BDArenaAchievementsPlugin");
		// Argument order and types (activity, int, float) must match the Java static method's
		// signature; a mismatch fails only at runtime.
		payloadClass.CallStatic("reportAchievement", GetAndroidActivity(), achievementId, percentComplete);
    }
	
}
