/*
 * Sends analytics as HTTP form posts that are started and never awaited: every call builds a form
 * with the device identifier, user name and app version, adds its own fields and posts it.
 * LogEvent, and the screen, social, progression and open helpers that call it, post to the events
 * URL; dimension and match start post to the user-data URL. A null or empty URL silently drops the
 * post.
 */
using GameAnalyticsSDK.GA_Progression;
using UnityEngine;

/// <summary>
/// Analytics: eventi e dati utente inviati con WWW agli URL letti da AppLoader
/// </summary>
public static class Anal
{
	public static string WWW_ANALYTICS_URL_EVENTS;
	public static string WWW_ANALYTICS_URL_USERDATA;

	/// <summary>
	/// True only while a Daltebex.Analytics component exists in the scene; posting never checks it.
	/// </summary>
	public static bool IsReady { get { return Object.FindObjectOfType<Daltebex.Analytics>() != null; } }

	public static void LogEvent(string category, string action, string label, long value = 0)
	{
		WWWForm form = Form();
		form.AddField("category", category);
		form.AddField("action", action);
		form.AddField("label", label ?? string.Empty);
		form.AddField("value", value.ToString());
		Post(WWW_ANALYTICS_URL_EVENTS, form);
	}

	public static void LogScreen(string screen)
	{
		LogEvent("Screen", screen, string.Empty);
	}

	public static void LogSocial(string network, string action, string target)
	{
		LogEvent("Social " + network, action, target);
	}

	public static void LogGAProgress(GA_ProgressionStatus status, string progression)
	{
		LogEvent("Progression", status.ToString(), progression);
	}

	public static void ReportOpenSfide()
	{
		LogEvent("Sfide", "Open", string.Empty);
	}

	public static void LogGADimension(string dimension)
	{
		WWWForm form = Form();
		form.AddField("dimension", dimension);
		Post(WWW_ANALYTICS_URL_USERDATA, form);
	}

	public static void ReportStartMatch(MatchManager.Type matchType)
	{
		WWWForm form = Form();
		form.AddField("match", matchType.ToString());
		Post(WWW_ANALYTICS_URL_USERDATA, form);
	}

	static WWWForm Form()
	{
		Daltebex.Analytics a = Object.FindObjectOfType<Daltebex.Analytics>();
		WWWForm form = new WWWForm();
		form.AddField("device", SystemInfo.deviceUniqueIdentifier);
		form.AddField("user", SyncManager.MyUsername ?? string.Empty);
		// The component's appVersion wins; without the component the built-in version string is
		// sent.
		form.AddField("version", a != null ? a.appVersion : AppVersion.GetCurrentVersion());
		return form;
	}

	static void Post(string url, WWWForm form)
	{
		if (!string.IsNullOrEmpty(url))
		{
			new WWW(url, form);
		}
	}
}
