/*
 * Once localization is ready, sets this object's UILabel text to the string for key.
 */
using UnityEngine;
using System.Collections;

public class LocalizedString : MonoBehaviour {
	
	public string key = string.Empty;
	
	private IEnumerator Start() {
		while(!LocalizationManager.Ready) yield return 0;
		try {
			GetComponent<UILabel>().text = LocalizationManager.GetString(key);
		} catch {
		}
	}
}
