using UnityEngine;

/// <summary>
/// Segnala agli analytics quali app social sono installate sul device
/// </summary>
public static class InstalledApps
{
	static readonly string[] Apps = { "com.facebook.katana", "com.twitter.android", "com.google.android.apps.plus", "com.whatsapp" };

	/// <summary>
	/// Logs "yes" or "no" for each package. Any failure outside the per-package lookup, such as no
	/// Android activity, ends the loop silently.
	/// </summary>
	public static void InstalledAppsAnalytics()
	{
		try
		{
			AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject pm = activity.Call<AndroidJavaObject>("getPackageManager");
			foreach (string app in Apps)
			{
				bool installed;
				// getPackageInfo throws for a package that isn't installed, and that is counted as
				// "no". Flag 0 asks for no extra details.
				try { installed = pm.Call<AndroidJavaObject>("getPackageInfo", app, 0) != null; }
				catch (AndroidJavaException) { installed = false; }
				Anal.LogEvent("InstalledApps", app, installed ? "yes" : "no");
			}
		}
		catch { }
	}
}
