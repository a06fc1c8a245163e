/*
 * Builds in-app messages from downloaded JSON, at most once a day. MessagesController.GetMessages
 * either fetches the message list over HTTP and caches its text, or reuses the cached text from an
 * earlier day. ParseMessages turns each entry into a Communication and collects it in the shared
 * static Communications list. The callback then tells the caller the list is ready. Entries the
 * Communication constructor rejects are dropped one by one, so a bad entry does not stop the
 * others.
 */
using System;
using System.Globalization;
using SimpleJSON;
using UnityEngine;
using VelteVio;

public class Communication
{
	public const int TYPE_VOID = 0;
    public const int TYPE_LINK = 1;
    public const int TYPE_GOTO = 2;

	/// <summary>
	/// Reads a message in the device language, Italian keys for Italian systems and "_EN" keys
	/// otherwise. The title, message, right button, start date, end date and type must all read
	/// successfully. An action must be present and non-empty unless the type is TYPE_VOID. Both
	/// dates must parse as dd/MM/yyyy, so "05/03/2024" is accepted and "5/3/2024" is not. Any
	/// failure throws FormatException, which callers use to skip the entry. The left button is
	/// optional.
	/// </summary>
	public Communication(JSONNode j)
	{
		bool italian = Application.systemLanguage == SystemLanguage.Italian;
		string t = italian ? "title" : "title_EN";
		string m = italian ? "message" : "message_EN";
		string b1 = italian ? "buttonL" : "buttonL_EN";
		string b2 = italian ? "buttonR" : "buttonR_EN";

		string title = string.Empty;
		string message = string.Empty;
		string button1 = string.Empty;
		string button2 = string.Empty;
		int type = -1;
		string action = string.Empty;
		
		string	dateS = "1/1/1000";
		string	dateE = "1/1/1000";
		DateTime	start = DateTime.Now.AddDays(10);
		DateTime	end = DateTime.Now.AddDays(10);

		if (Utils.TryReadJSON (j [t], string.Empty, out title) &&
			Utils.TryReadJSON (j [m], string.Empty, out message) &&
			Utils.TryReadJSON (j [b2], string.Empty, out button2) &&
			Utils.TryReadJSON (j ["start"], "1/1/1000", out dateS) &&
			Utils.TryReadJSON (j ["end"], "1/1/1000", out dateE) &&
			Utils.TryReadJSON (j ["type"], -1, out type)) {

			if ((type == TYPE_VOID) || (Utils.TryReadJSON (j ["action"], string.Empty, out action) && !string.IsNullOrEmpty (action))) {
				if (DateTime.TryParseExact (dateS, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out start) &&
				   DateTime.TryParseExact (dateE, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out end)) {
					
					string minV = Utils.TryReadJSON (j ["min_version"], "1.0");
					string maxV = Utils.TryReadJSON (j ["max_version"], "1.0");
					
					this.json = j.ToString ();
					
					this.title = title;
					this.message = message;

					this.button1 = Utils.TryReadJSON (j [b1], string.Empty);
					this.button2 = button2;

					// Only the exact string "true" enables forceOpen. "True" or a JSON boolean
					// that reads differently leaves it false.
					this.forceOpen = Utils.TryReadJSON (j ["forceOpen"], "false").Equals ("true");
					
					this.minVersion = minV;
					this.maxVersion = maxV;

					// The time of day is dropped so that both bounds compare as whole days.
					this.start = start.Date;
					this.end = end.Date;
					this.type = type;
					this.action = action;
				} else {
					throw new FormatException ();
				}
			} else {
				throw new FormatException ();
			}
		} else {
			throw new FormatException ();
		}
	}
		
	public Communication(string message, string title, string button1, string button2, int type, string action, string minVersion, string maxVersion, DateTime start, DateTime end, bool forceOpen)
	{
		this.message = message;
		this.title = title;
		this.button1 = button1;
		this.button2 = button2;
		this.type = type;
		this.action = action;
		this.start = start;
		this.end	= end;
		this.minVersion = minVersion;
		this.maxVersion = maxVersion;
		this.forceOpen = forceOpen;
		
		// Messages built in code have no source JSON, so json is an empty object.
		this.json = "{}";
	}

	public string		json				{ get; private set; }
	public string		title				{ get; private set; }
	public string 		message 			{ get; private set; }
	public string		button1				{ get; set; }
	public string		button2				{ get; set; }
    public string       minVersion          { get; set; }
    public string       maxVersion          { get; set; }
	public bool			forceOpen			{ get; private set; }

	public DateTime		start				{ get; private set; }
	public DateTime		end					{ get; private set; }
	public int			type				{ get; private set; }
	public string       action              { get; private set; }
	
}

public class MessagesController
{
	const string URL = "https://content.example/messages/v2/messaggi_scopa_android.json";

	/*** PUBLIC STUFF ***/
	public static System.Collections.Generic.List<Communication>		Communications	= new System.Collections.Generic.List<Communication>();

	public MessagesController ()
	{
	}


	/// <summary>
	/// Clears Communications before loading, so results never accumulate across calls.
	/// </summary>
	public static void GetMessages(MonoBehaviour mono, System.Action callback)
	{
		Communications.Clear ();


		// The default of two days ago makes the first run always download. The date is stored
		// before the request starts, so a failed download is not retried until the next day.
		if (BetterPrefs.GetDateTime ("LastCheckMessages2", DateTime.Now.AddDays(-2.0f)).Date < DateTime.Now.Date)
		{
			BetterPrefs.SetDateTime("LastCheckMessages2", DateTime.Now.Date, true);
			mono.StartCoroutine (_GetMessages(callback));
		}
		else 
		{
			string messages = BetterPrefs.GetString("LastDownloadedMessages", string.Empty);
			// When the cache is empty, nothing is parsed and the callback is not invoked.
			if (!messages.Equals(string.Empty))
				ParseMessages(JSON.Parse(messages), callback);
		}
	}
	
	static System.Collections.IEnumerator _GetMessages (System.Action callback)
	{
		WWW w = new WWW (URL);
		yield return w;
		
		if (string.IsNullOrEmpty (w.error) && w.text != null) {
			try {
				JSONNode json = JSON.Parse(w.text);
				// Stores the parsed text, trimmed of surrounding quotes, so later calls on the
				// same day can parse it without the network.
				BetterPrefs.SetString("LastDownloadedMessages", json.ToString().Trim('"'), true);
				
				// Any exception here or during parsing is swallowed, and the callback is then not
				// invoked.
				ParseMessages(json, callback);
			}catch{}
		}
	}
	
	static void ParseMessages(JSONNode j, System.Action callback)
	{
		JSONArray messages = new JSONArray ();
		// A root without an "m" array is treated as one message and appended as the only element.
		if (j ["m"] == null) {
			messages [-1] = j;
		} else {
			messages = j ["m"].AsArray;
		}
		
		// Each entry that throws while being constructed is skipped.
		foreach (JSONNode t in messages) {
			try{
				Communications.Add (new Communication (t));
			}catch{}
		}
		
		if (callback != null)
			callback ();
	}
}
