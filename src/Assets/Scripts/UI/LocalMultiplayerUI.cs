/*
 * Drives the local multiplayer menu panels of every live instance, kept in the static Instances
 * list. ShowMain and ShowHost start a coroutine on the UIManager instance that disables the play
 * buttons, plays the main menu tween with a tween group, waits briefly, then swaps the main and
 * host panels on all instances and flags them for refresh. ShowMain also ends hosting when this
 * device is the host. Each instance polls every half second and, when flagged, fills its player
 * slots from LocalMultiplayerManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalMultiplayerUI : MonoBehaviour {

	public GameObject main;
	public GameObject host;

	public GameObject[] connectedItems;
	UILabel[] connectedLabels;

	public UIButton playButton;
	[System.NonSerialized]
	public bool updateUI;

	/// <summary>
	/// Shared by all instances; the first Awake creates it and OnDestroy removes entries.
	/// </summary>
	public static List<LocalMultiplayerUI> Instances = null;
	void Awake() {
		if(Instances==null) Instances = new List<LocalMultiplayerUI>();
		Instances.Add(this);

		// The first child of each connected item must carry the UILabel used for that slot.
		connectedLabels = new UILabel[connectedItems.Length];
		for(int i=0; i<connectedLabels.Length; i++) {
			connectedLabels[i] = connectedItems[i].transform.GetChild(0).GetComponent<UILabel>();
		}

		// Polls from 0.5 s on, every 0.5 s; UpdateUI only does work after updateUI is set.
		InvokeRepeating("UpdateUI", 0.5f, 0.5f);
	}

	public static void ShowMain() {
		if(Instances==null || Instances.Count==0 || UIManager.Instance==null) return;

		bool update = false;
		foreach(LocalMultiplayerUI ui in Instances) {
			// The coroutine starts only if some main panel is hidden, so repeated calls while main
			// is showing do nothing.
			if(!ui.main.activeSelf) update = true;
		}
		if(update) {
			UIManager.Instance.StartCoroutine( _ShowMain() );
		}
	}
	static System.Collections.IEnumerator _ShowMain() {
		foreach(LocalMultiplayerUI ui in Instances) {
			if(ui!=null && ui.playButton!=null) ui.playButton.isEnabled = false;
		}
		UIElements.MainMenuTween.tweenGroup = 7601;
		UIElements.MainMenuTween.Play(true);
		// Panels are swapped only once 0.2 s of level time have passed since the tween started.
		float t = Time.timeSinceLevelLoad;
		while(Time.timeSinceLevelLoad - t < 0.2f) yield return 0;
		if(LocalMultiplayerManager.ImHost) LocalMultiplayerManager.End();
		foreach(LocalMultiplayerUI ui in Instances) {
			if(ui!=null) {
				ui.updateUI = true;
				if(ui.host!=null) ui.host.SetActive(false);
				if(ui.main!=null) ui.main.SetActive(true);
			}
		}
	}

	void OnDestroy() {
		Instances.Remove(this);
	}
	
	public static void ShowHost() {
		// Acts only while the first instance shows its main panel; Instances must hold at least
		// one entry.
		if(Instances[0].main.activeSelf) {
			bool update = false;
			foreach(LocalMultiplayerUI ui in Instances) {
				if(!ui.host.activeSelf) update = true;
			}
			if(update) UIManager.Instance.StartCoroutine( _ShowHost() );
		}
	}
	static System.Collections.IEnumerator _ShowHost() {
		foreach(LocalMultiplayerUI ui in Instances) {
			ui.playButton.isEnabled = false;
		}
		UIElements.MainMenuTween.tweenGroup = 7600;
		UIElements.MainMenuTween.Play(true);
		float t = Time.timeSinceLevelLoad;
		while(Time.timeSinceLevelLoad - t < 0.3f) yield return new WaitForEndOfFrame();
		foreach(LocalMultiplayerUI ui in Instances) ui.updateUI = true;
		foreach(LocalMultiplayerUI ui in Instances) {
			ui.host.SetActive(true);
			ui.main.SetActive(false);
		}
	}

	void UpdateUI() {
		if(updateUI) {
			updateUI = false;
			// The first instance's host panel decides which mode every instance shows.
			if(Instances[0].host.activeSelf) {
				for(int i=0; i<connectedItems.Length; i++) {
					// Slot i is shown only if device i exists; e.g. 3 devices and 4 items show
					// slots 0 to 2 and hide slot 3. Slot 0 gets the "tu" string, the others get
					// device names.
					if(i<LocalMultiplayerManager.Instance.connectedDevices.Count) {
						connectedItems[i].SetActive(true);
						if(i==0) connectedLabels[i].text = LocalizationManager.GetString("tu");
						else connectedLabels[i].text = LocalMultiplayerManager.Instance.connectedDevices[i].name;
					} else {
						connectedItems[i].SetActive(false);
					}
				}
				// Play is enabled for exactly 2 or 4 players; 3 players leaves it disabled.
				playButton.isEnabled = LocalMultiplayerManager.ConnectedPlayers==2 || LocalMultiplayerManager.ConnectedPlayers==4;
			} else { //host off
				for(int i=0; i<connectedItems.Length; i++) {
					connectedItems[i].SetActive(false);
				}
				playButton.isEnabled = false;
			}
		}
	}
}
