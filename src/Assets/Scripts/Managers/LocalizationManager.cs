/*
 * Loads a localization XML into a static table from string ids to text, and serves lookups from
 * it. On Awake, the device language is read through Java's default Locale and matched against the
 * languages listed in the XML, with English as the fallback. Each string element is then stored
 * under its id, using the text of the child named after the chosen language. Ready is false while
 * loading and true once the table is filled.
 */
using System.Collections.Generic;
using System;
using System.Xml;
using UnityEngine;

public class LocalizationManager : BetterMonoBehaviour<LocalizationManager> {

	public TextAsset xml;

	private static bool _Ready = false;
	public static bool Ready { get { return _Ready; } }
	public static Dictionary<string, string> localizedData = new Dictionary<string, string>();
	
	/// <summary>
	/// Asks Java's default Locale for its language name written in US English, e.g. "French", and
	/// parses that name as a SystemLanguage; a name the enum doesn't hold gives Unknown.
	/// </summary>
	public static SystemLanguage GetSystemLanguage() {
		AndroidJavaClass localeClass = new AndroidJavaClass("java/util/Locale");
		AndroidJavaObject @defaultObj = localeClass.CallStatic<AndroidJavaObject>("getDefault");
		AndroidJavaObject @USLocaleObj = localeClass.GetStatic<AndroidJavaObject>("US");
		string displayLanguage = @defaultObj.Call<string>("getDisplayLanguage", new object[] { USLocaleObj });
		SystemLanguage ret;
		try { ret = (SystemLanguage)System.Enum.Parse(typeof(SystemLanguage), displayLanguage); }
		catch { ret = SystemLanguage.Unknown; }
		return ret;
	}

	void Awake() {
		InitLocalization(xml);
	}
	/// <summary>
	/// Writes to the UILabel on t itself, or else on a child named "Label"; if neither has one,
	/// nothing changes.
	/// </summary>
	public static void SetLabel(Transform t, string id) {
		if(t==null || id==null) return;
		if(t.GetComponent<UILabel>()!=null) t.GetComponent<UILabel>().text = GetString(id);
		else if(t.Find("Label")!=null && t.Find("Label").GetComponent<UILabel>()!=null) t.Find("Label").GetComponent<UILabel>().text = GetString(id);
	}

	public static string GetString(string key) {
		if(key==string.Empty) return "VOID ID";
		if(!localizedData.ContainsKey(key)) return "ID NOT FOUND";
		// Stored text keeps literal backslash-n pairs, which become real line breaks here.
		return localizedData[key].Replace("\\n", "\n");
	}

	public void InitLocalization(TextAsset file) {
		_Ready = false;
		InitLocalization(GetSystemLanguage(), SystemLanguage.English, file);
	}

	public void InitLocalization(SystemLanguage lang, SystemLanguage fallbackLang, TextAsset doc) {
		if(doc==null) return;
		// A fresh table replaces the old one, so ids missing from this document stop resolving.
		localizedData = new Dictionary<string, string>();
		XmlDocument doc2 = new XmlDocument();
		doc2.XmlResolver = null;
		doc2.LoadXml(doc.text);
		SystemLanguage determined = fallbackLang;
		XmlNodeList availableLanguages = doc2.DocumentElement.SelectNodes("/root/languages/language");
		foreach(XmlNode availableLanguage in availableLanguages) {
			// Case-insensitive, so "english" in the XML matches SystemLanguage.English; if nothing
			// matches, fallbackLang stays chosen.
			if(availableLanguage.InnerText.ToLowerInvariant().Equals(lang.ToString().ToLowerInvariant())) {
				determined = lang;
				break;
			}
		}
		XmlNodeList selectedStrings = doc2.DocumentElement.SelectNodes("/root/strings/string");
		foreach(XmlNode selectedString in selectedStrings) {
			string key = selectedString.Attributes["id"].Value.ToString();
			// The child element is the lowercase enum name, e.g. <english>; a string without it is
			// stored empty, so GetString returns "" rather than "ID NOT FOUND".
			XmlNode valueNode = selectedString.SelectSingleNode(determined.ToString().ToLowerInvariant());
			string value = valueNode!=null ? valueNode.InnerText : null;
			if(value==null) value = string.Empty;
			// With duplicate ids, the later string wins.
			localizedData[key] = value;
		}
		_Ready = true;
	}
}
