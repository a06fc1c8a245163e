/*
 * On start, fills the label's version and ID placeholders from AppVersion and
 * SyncManager.MyUsername.
 */
using UnityEngine;

public class SetVersionText : MonoBehaviour {
    private void Start() {
        UILabel l = GetComponent<UILabel>();
        l.text = l.text.Replace("$VERSIONE$", AppVersion.GetCurrentVersion()).Replace("$ID$", SyncManager.MyUsername);
    }
}
