using UnityEngine;

/// <summary>
/// Sample script showing how easy it is to implement a language selection drop-down list functionality.
/// Attach to the drop-down list's game object. If you're using it together with a LocalizationListener,
/// make sure this script's Awake() function gets called before the listener's Start() function. You can
/// do this by editing Script Execution Order in Unity Editor.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Language Selection")]
[RequireComponent(typeof(UIPopupList))]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	/// <summary>
	/// Filling the list in Awake lets the popup hold the active language before any Start runs; the
	/// onChange hook is only added later, in Start.
	/// </summary>
	void Awake () { mList = GetComponent<UIPopupList>(); Refresh(); }

	void Start ()
	{
        EventDelegate.Add(mList.onChange, delegate ()
        {
            Localization.language = UIPopupList.current.value;
        });
	}

	/// <summary>
	/// Localize the text label.
	/// </summary>

	public void Refresh ()
	{
        if (mList != null && Localization.knownLanguages != null)
        {
            // Clearing first lets Refresh run repeatedly without duplicating entries.
            mList.Clear();

            for (int i = 0, imax = Localization.knownLanguages.Length; i < imax; ++i)
            {
                mList.items.Add(Localization.knownLanguages[i]);
            }
            mList.value = Localization.language;
        }
    }
}
