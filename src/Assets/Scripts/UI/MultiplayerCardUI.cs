/*
 * Builds and maintains a scrollable list of buddy cards from SyncManager.Buddies, with one
 * component per screen orientation, all registered in the static Instances list so that filter
 * changes and online-status updates reach every copy. Enabling or calling Refresh restarts the
 * _OnEnable coroutine. That coroutine prunes duplicate buddy entries, reuses or instantiates card
 * transforms under listT, fills them through FillElement and lays them out with online buddies
 * before offline ones. UpdateOrder redoes only the layout on existing cards, matching them by the
 * ID stored in each card's "ID" child. The share panel and the empty-state placeholders are shown
 * or hidden depending on whether any card was placed and whether a social network is logged in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Daltebex;

public class MultiplayerCardUI : MonoBehaviour {

	/// <summary>
	/// Parent of the card transforms. Its children are reused by index as a pool before any new
	/// card is instantiated.
	/// </summary>
	public	Transform				listT;
	/// <summary>
	/// Card transforms owned by this list, seeded from listT's children in Awake and extended
	/// whenever _OnEnable instantiates more. GetElementFromID searches this list.
	/// </summary>
	public	List<Transform>			list;

	public	GameObject				listScroll;
	public	GameObject				recentsVoid;
	public	GameObject				friendsVoid;

	/// <summary>
	/// Vertical spacing per row, used by both the single-column portrait layout and the two-column
	/// landscape layout.
	/// </summary>
	public	int						cellHeight;

	public	GameObject				facebookShare, twitterShare, googleShare;
	public	Transform				mainShare;
	private	UIGrid					gridShare;

	public	GameObject				spinner;

	private	UIScrollView			listScrollView;
	private	UIPanel					listScrollPanel;

	public	UISlider				slider;

	#region FilterButtons
	/// <summary>
	/// Buddy score values currently shown. FillElement shows a network icon for scores above zero,
	/// and the favourite button in its not-faved or faved colour for 0 and -1. ShowFriends drops 0
	/// from this set.
	/// </summary>
	private	long[]																													toShow			= new long[] {-1L, 0L, 1L, 2L, 3L};
	#endregion

	/// <summary>
	/// Textures keyed by buddy ID, so refilling a card skips the download. Missing or failed
	/// pictures are cached as the default picture, so this instance does not request them again.
	/// </summary>
	private	Dictionary<string, Texture>																								picsCache		= new Dictionary<string, Texture>();

	/// <summary>
	/// Every live instance, shared so that filters and status updates apply to the lists of both
	/// orientations. It is created lazily in Awake and never reset to null.
	/// </summary>
	public static								List<MultiplayerCardUI>														Instances		= null;

	#region UNITY CALLBACKS
	/// <summary>
	/// Registers this instance, caches the NGUI components and the initial card pool, and starts
	/// polling the share buttons every 0.1 seconds. The label colours set here match the "All"
	/// state that SliderSelected applies.
	/// </summary>
	void Awake() {
		if (Instances == null) {
			Instances = new List<MultiplayerCardUI>();
		}

		Instances.AddOnce(this);

		listScrollView		= listScroll.GetComponent<UIScrollView>();
		listScrollPanel		= listScroll.GetComponent<UIPanel>();

		list = new List<Transform>();
		foreach (Transform t in listT) {
			list.Add(t);
		}

		gridShare			= mainShare.Find("Grid").GetComponent<UIGrid>();

		InvokeRepeating("SocialsActive", 0.1f, 0.1f);

		slider.transform.Find("All").GetComponent<UILabel>().color = new Color (0.15294117647058825f, 0.7372549019607844f, 1f);
		slider.transform.Find("Friends").GetComponent<UILabel>().color = new Color (0f, 0.3058823529411765f, 0.7058823529411765f);
	}
	#endregion

	#region PRIVATE METHODS
	#region FILTERS
	#region BUTTONS
	/// <summary>
	/// Sets the full filter on every instance, not just this one, and restarts each list's fill
	/// coroutine.
	/// </summary>
	public	void ShowAll(){
		foreach(MultiplayerCardUI buddiesList in Instances){
			buddiesList.toShow = new long[] {-1L, 0L, 1L, 2L, 3L};
			buddiesList.Refresh();
		}
	}

	/// <summary>
	/// Same as ShowAll but without score 0, so recents that are neither favourited nor
	/// social-network friends are hidden.
	/// </summary>
	public	void ShowFriends(){
		foreach(MultiplayerCardUI buddiesList in Instances){
			buddiesList.toShow = new long[]	 {-1L, 1L, 2L, 3L};
			buddiesList.Refresh();
		}
	}

	/// <summary>
	/// Slider change handler. Only the slider on the layer of the current orientation acts, so the
	/// hidden orientation's copy does not trigger a second refresh. A value of 0 selects All, and
	/// any other value selects Friends.
	/// </summary>
	public	void SliderSelected(){
		UIProgressBar		target			= UIProgressBar.current;

		if (
			(target.gameObject.layer == OrientationManager.PortraitLayer && OrientationManager.CurrentOrientation == ScreenHelper.ScreenOrientation.Portrait) 
			||
			(target.gameObject.layer == OrientationManager.LandscapeLayer && OrientationManager.CurrentOrientation == ScreenHelper.ScreenOrientation.Landscape)
			) {
			if (target.value == 0) {
				ShowAll();
			} else {
				ShowFriends();
			}

			// Copies the value to each instance's slider and swaps which label gets the highlight
			// colour. The parent panel is briefly marked non-static so NGUI redraws the recoloured
			// labels, and ResetStaticWidgets restores the flag afterwards.
			foreach(var buddies in Instances){
				buddies.slider.value						= target.value;

				buddies.transform.parent.GetComponent<UIPanel>().widgetsAreStatic	= false;
				buddies.StartCoroutine(buddies.ResetStaticWidgets());

				if (target.value == 0) {
					buddies.slider.transform.Find("All").GetComponent<UILabel>().color = new Color (0.15294117647058825f, 0.7372549019607844f, 1f);
					buddies.slider.transform.Find("Friends").GetComponent<UILabel>().color = new Color (0f, 0.3058823529411765f, 0.7058823529411765f);
				} else {
					buddies.slider.transform.Find("Friends").GetComponent<UILabel>().color = new Color (0.15294117647058825f, 0.7372549019607844f, 1f);
					buddies.slider.transform.Find("All").GetComponent<UILabel>().color = new Color (0f, 0.3058823529411765f, 0.7058823529411765f);
				}

			}
		}
	}
	
	/// <summary>
	/// Waits 0.05 seconds of real time, unaffected by Time.timeScale, before marking the parent
	/// panel static again.
	/// </summary>
	private	IEnumerator ResetStaticWidgets(){
		float								start			= Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - start < 0.05f) {
			yield return 0;
		}
		
		transform.parent.GetComponent<UIPanel>().widgetsAreStatic			= true;
	}
	#endregion
	#endregion

	/// <summary>
	/// Polled from Awake. Facebook sharing shows only when the user is logged in to Facebook and
	/// that network is on the device; Twitter and Google always stay hidden.
	/// </summary>
	private	void SocialsActive(){
		facebookShare.SetActive(SocialCommon.IsFacebookLoggedIn && SyncManager.SocialNetworksOnDevice.Contains(SocialNetwork.Facebook));
		twitterShare.SetActive(false);
		googleShare.SetActive(false);
	}

	/// <summary>
	/// Recolours the online frame and relabels the button of the card whose ID equals name, in
	/// every instance, then reorders each list so the buddy moves between the online and offline
	/// groups. Inactive cards are not recoloured, but the reorder still runs.
	/// </summary>
	public	static void UpdateOnlineStatus(string name, bool online){
		if (Instances == null) {
			return;
		}

		foreach(MultiplayerCardUI buddiesList in Instances){
			if (buddiesList.list != null && name != null) {
				Transform			obj				= buddiesList.GetElementFromID(buddiesList.list, name);
				if (obj != null && obj.gameObject.activeSelf) {
					obj.Find("Pic").Find("Frame Online").GetChild(0).GetComponent<UISprite>().color = (online) ? Color.green : Color.red;
					obj.Find("Button").GetChild(0).GetComponent<UILabel>().text = (online) ? LocalizationManager.GetString("play") : LocalizationManager.GetString("invita");
				}

				buddiesList.UpdateOrder();
			}
		}

	}

	/// <summary>
	/// Pushes the current online state of every buddy. Each call reorders every list, so the layout
	/// is redone once per buddy.
	/// </summary>
	public	static void UpdateAllOnlineStatus(){
		foreach(var l in SyncManager.Buddies){
			string					id				= l.id;
			
			UpdateOnlineStatus(id, MultiplayerManager.Instance.IsPlayerOnline(id));
		}
	}

	/// <summary>
	/// Repositions existing cards without refilling them: matching online buddies first, then
	/// offline ones, each in SyncManager.Buddies order. The ignored list stops one card from being
	/// matched twice when two buddies share an ID. In landscape, ord 3 gives x 465 and y
	/// -cellHeight - 0.1, which is the right column of the second row.
	/// </summary>
	private	void UpdateOrder(){
		int							ord				= 0;

		List<Transform>				ignored			= new List<Transform>();

		//ONLINE
		foreach(LeaderboardElement elem in SyncManager.Buddies){
			string				id				= elem.id;
			if (MultiplayerManager.Instance.IsPlayerOnline(id) && toShow.Contains(elem.score)) {

				Transform		target			= GetElementFromID(list, id, ignored);
				if (target != null) {
					ignored.Add(target);
					if (gameObject.layer == OrientationManager.PortraitLayer) {
						target.localPosition	= new Vector3(0, -ord * cellHeight - 0.1f, 0f);
					} else {
						target.localPosition	= new Vector3((ord % 2 == 0) ? -250 : 465, -Mathf.FloorToInt(ord / 2f) * cellHeight - 0.1f, 0f);
					}
					ord						+= 1;
				}
			}
		}

		//OFFLINE
		foreach(LeaderboardElement elem in SyncManager.Buddies){
			string				id				= elem.id;
			if (!MultiplayerManager.Instance.IsPlayerOnline(id) && toShow.Contains(elem.score)) {
				Transform		target			= GetElementFromID(list, id, ignored);
				if (target != null) {
					ignored.Add(target);
					if (gameObject.layer == OrientationManager.PortraitLayer) {
						target.localPosition	= new Vector3(0, -ord * cellHeight - 0.1f, 0f);
					} else {
						target.localPosition	= new Vector3((ord % 2 == 0) ? -250 : 465, -Mathf.FloorToInt(ord / 2f) * cellHeight - 0.1f, 0f);
					}

					ord						+= 1;
				}
			}
		}
	}

	public	void ShowSpinner(){
		if (spinner != null) {
			spinner.SetActive(true);
		}
	}
	
	public	void HideSpinner(){
		if (spinner != null) {
			spinner.SetActive(false);
		}
	}
	#endregion

	#region UNITY
	/// <summary>
	/// Unregisters this instance so the static updates no longer reach a destroyed component.
	/// </summary>
	void OnDestroy(){
		Instances.Remove(this);
	}

	/// <summary>
	/// Stops any fill still running, by its string name, before starting a new one, so two fills
	/// never interleave on the same cards. Unity cannot start a coroutine on an inactive object,
	/// and OnEnable refreshes again once the object becomes active.
	/// </summary>
	public	void Refresh(){
		StopCoroutine("_OnEnable");
		if (gameObject.activeInHierarchy) {
			StartCoroutine("_OnEnable");
		}
	}
	
	void OnEnable() {
		Refresh();
	}
	#endregion

	#region PRIVATE METHODS
	/// <summary>
	/// Returns the first card in main whose "ID" child has a first child named id, skipping any
	/// card in ignore. Returns null when main or id is null or when nothing matches.
	/// </summary>
	private	Transform GetElementFromID(List<Transform> main, string id, List<Transform> ignore = null){
		if (main == null || id == null) {
			return null;
		}

		foreach(var trans in main){
			if (ignore != null && ignore.Contains(trans)) {
				continue;
			}

			if (trans.Find("ID").GetChild(0).name == id) {
				return trans;
			}
		}

		return null;
	}

	/// <summary>
	/// Full fill of the list. It first hides the list and share panel and shows both placeholders.
	/// It then removes bad or duplicate entries from SyncManager.Buddies itself, so every other
	/// reader of that list sees the pruning too. Cards are filled in two passes, online then
	/// offline, and the placeholders, share panel and scroll position are set once the layout is
	/// known.
	/// </summary>
	private	IEnumerator _OnEnable() {
		// Unity's overloaded equality makes a destroyed component compare equal to null.
		if (this == null) {
			yield break;
		}

		BetterMonoBehaviour<UIManager>.Instance.Log("start filling friends list");
		bool				hasSetDefaults				= false;
		if (!hasSetDefaults) {
			hasSetDefaults					= true;

			listScroll.SetActive(false);
			mainShare.gameObject.SetActive(false);
			recentsVoid.SetActive(true);
			friendsVoid.SetActive(true);
		}

		BetterMonoBehaviour<UIManager>.Instance.Log("set defaults and proceed");

		#region CHECK FOR DUPLICATES
		if (this == null) {
			yield break;
		}

		BetterMonoBehaviour<UIManager>.Instance.Log("search dups");

		// Only entries with a score of 0 or below are candidates for removal, and one with an
		// empty ID or name is always dropped. When another entry shares its ID and that entry has
		// a nonzero score, this one is dropped. Otherwise this one is dropped if its picture is
		// "-" or empty, and the other one is dropped if not. foundDups ensures each ID is handled
		// only once.
		List<LeaderboardElement>	dups						= new List<LeaderboardElement>();	
		List<string>				foundDups					= new List<string>();
		for (int i = 0; i < SyncManager.Buddies.Count; i++) {
			if (SyncManager.Buddies[i].score <= 0L /*fav ||| recent*/) {
				string			id						= SyncManager.Buddies[i].id;
				if (id.Equals(string.Empty) || SyncManager.Buddies[i].name.Equals(string.Empty)) {
					dups.Add(SyncManager.Buddies[i]);
				} else {
					for (int j = 0; j < SyncManager.Buddies.Count; j++) {
						if (j != i && SyncManager.Buddies[j].id.Equals(id) && !foundDups.Contains(id)) {
							foundDups.Add(id);
							BetterMonoBehaviour<UIManager>.Instance.Log("Found duplicate in recents: " + id + " - " + SyncManager.Buddies[i].name);

							if (SyncManager.Buddies[j].score != 0L /*fav or friend*/) {
								BetterMonoBehaviour<UIManager>.Instance.Log(SyncManager.Buddies[j].name + " is fav or friend, keeping it and removing " + SyncManager.Buddies[i].name);
								dups.Add(SyncManager.Buddies[i]);
							} else {
								BetterMonoBehaviour<UIManager>.Instance.Log(SyncManager.Buddies[j].name + " is not fav or friend, removing checking pic");
								if (SyncManager.Buddies[i].picURL.Equals("-") || SyncManager.Buddies[i].picURL.Equals(string.Empty)) {
									dups.Add(SyncManager.Buddies[i]);
								} else {
									dups.Add(SyncManager.Buddies[j]);
								}
							}

						}
					}
				}
			}
		}

		// Removal waits until the scan ends so the index loops above stay valid.
		foreach(var elem in dups){
			SyncManager.Buddies.Remove(elem);
		}
		#endregion

		// Counts the cards placed across both passes; it serves as both the pool index and the
		// layout slot.
		int								ord						= 0;
		//RECENT 

		BetterMonoBehaviour<UIManager>.Instance.Log("fill");
		foreach(var elem in SyncManager.Buddies){
			if (toShow.Contains(elem.score) && MultiplayerManager.Instance.IsPlayerOnline(elem.id)) {

				Transform		target				= null;
				// Reuses the child at index ord when one exists. Otherwise it instantiates the
				// prefab for this list's orientation and records it in list so UpdateOrder can
				// find it.
				if (ord < listT.childCount) {
					target							= listT.GetChild(ord);
				} else {
					target							= NGUITools.AddChild(listT.gameObject, Resources.Load<GameObject>("Recents/" + OrientationManager.GetOrientationFromLayer(listScroll.layer))).transform;
					list.Add(target);
				}
				
				if (target != null) {
					AddButtonsHandlers(target);
					FillElement(target, elem.id, elem.name, elem.picURL, elem.score);

					if (gameObject.layer == OrientationManager.PortraitLayer) {
						target.localPosition	= new Vector3(0, -ord * cellHeight - 0.1f, 0f);
					} else {
						target.localPosition	= new Vector3((ord % 2 == 0) ? -250 : 465, -Mathf.FloorToInt(ord / 2f) * cellHeight - 0.1f, 0f);
					}

					ord							+= 1;
				}

			}
		}

		// Second pass for offline buddies, continuing the same ord so that pool slots and
		// positions follow on from the online cards.
		foreach(var elem in SyncManager.Buddies){
			if (toShow.Contains(elem.score) && !MultiplayerManager.Instance.IsPlayerOnline(elem.id)) {
				Transform		target				= null;
				if (ord < listT.childCount) {
					target							= listT.GetChild(ord);
				} else {
					target							= NGUITools.AddChild(listT.gameObject, Resources.Load<GameObject>("Recents/" + OrientationManager.GetOrientationFromLayer(listScroll.layer))).transform;
					list.Add(target);
				}

				if (target != null) {
					AddButtonsHandlers(target);
					FillElement(target, elem.id, elem.name, elem.picURL, elem.score);

					if (gameObject.layer == OrientationManager.PortraitLayer) {
						target.localPosition	= new Vector3(0, -ord * cellHeight - 0.1f, 0f);
					} else {
						target.localPosition	= new Vector3((ord % 2 == 0) ? -250 : 465, -Mathf.FloorToInt(ord / 2f) * cellHeight - 0.1f, 0f);
					}
					
					ord							+= 1;
				}

			}
		}

		// No card was placed. The list stays visible but every pooled card is hidden, and the
		// recents placeholder shows only when score 0 is in the filter. The friends placeholder
		// set at the start stays shown. When a social network is logged in, the share panel is
		// also nudged down and shown.
		if (ord == 0) {
			BetterMonoBehaviour<UIManager>.Instance.Log("no elements");
			listScroll.SetActive(true);
			recentsVoid.SetActive(toShow.Contains(0));

			if (!SyncManager.LoggedOneSN) {
				friendsVoid.SetActive(true);
				mainShare.gameObject.SetActive(false);
			} else {
				mainShare.transform.localPosition	-= new Vector3(0, 0.5f, 0);
				mainShare.gameObject.SetActive(true);
			}


			for (int i = 0; i < listT.childCount; i++) {
				listT.GetChild(i).gameObject.SetActive(false);
			}

			UpdateOrder();

			BetterMonoBehaviour<UIManager>.Instance.Log("finished enabling");
			yield break;
		}

		// Hides pooled cards left over beyond the last one used by this fill.
		for(int i = ord; i < listT.childCount; i++){
			listT.GetChild(i).gameObject.SetActive(false);
		}

		listScroll.SetActive(true);

		recentsVoid.SetActive(false);
		friendsVoid.SetActive(false);


		RefreshAnchors(mainShare);

		gridShare.Reposition();

		// Waits a frame so the new card positions are applied before the scroll view resets to its
		// start.
		yield return new WaitForEndOfFrame();
	
		listScrollView.ResetPosition();

		if (SyncManager.LoggedOneSN) {
			yield return new WaitForEndOfFrame();

			// Finds the active card with the lowest y; lowPos.x == 1000 marks that nothing has
			// been taken yet. In portrait with cellHeight 100 and cards at y -0.1, -100.1 and
			// -200.1, lowPos.y becomes -200.1 and the share panel goes to y -300.1, one row below
			// the last card.
			Vector3						lowPos					= new Vector3(1000, 1000, 1000);
			bool						gotSmth					= false;
			for(int i = listT.childCount - 1; i >= 0; i--){
				Transform				t						= listT.GetChild(i);
				if (t.gameObject.activeSelf) {
					gotSmth			= true;
				}

				if (t.gameObject.activeSelf) {
					if (t.localPosition.y < lowPos.y || lowPos.x == 1000) {
						lowPos				= t.localPosition;
					}
				}
			}

			BetterMonoBehaviour<UIManager>.Instance.Log("all done");

			// With no active card, the panel is only shifted down by half a unit, as in the empty
			// branch above.
			if (gotSmth) {
				mainShare.transform.localPosition	= new Vector3(listScrollPanel.baseClipRegion.x, lowPos.y - cellHeight, 0);
			} else {
				mainShare.transform.localPosition	-= new Vector3(0, 0.5f, 0);
			}

			mainShare.gameObject.SetActive(true);
		} else {
			mainShare.gameObject.SetActive(false);
		}

		UpdateOrder();

		BetterMonoBehaviour<UIManager>.Instance.Log("finished enabling");
	}

	/// <summary>
	/// On every call, wires the card's invite, chooser and close buttons, plus the favourite button
	/// when the card has one, to the ButtonsRelay found under the UI root.
	/// </summary>
	private	void AddButtonsHandlers(Transform element){
		ButtonsRelay	bu = UIElements.UIRoot.Find("UI").GetComponent<ButtonsRelay>();

		element.Find("Button").GetComponent<UIButton>().onClick.AddOnce(new EventDelegate(bu.InvitePlayer));
		element.Find("C").GetComponent<UIButton>().onClick.AddOnce(new EventDelegate(bu.InviteFriends));
		element.Find("A").GetComponent<UIButton>().onClick.AddOnce(new EventDelegate(bu.InviteOpponents));
				
		element.Find("Closer").GetComponent<UIButton>().onClick.AddOnce(new EventDelegate(bu.CloseChooser));

		if (element.Find("Pic").Find("Fav") != null) {
			element.Find("Pic").Find("Fav").GetComponent<UIButton>().onClick.AddOnce(new EventDelegate(bu.AddToFavoritesRecents));
		}
	}

	/// <summary>
	/// Resets the scroll view and lays out the share panel again, the same steps that _OnEnable
	/// runs after a fill.
	/// </summary>
	private	void OnFriendsReposition(){
		listScrollView.ResetPosition();

		RefreshAnchors(mainShare);
		gridShare.Reposition();
	}
	
	/// <summary>
	/// Walks t and all its descendants depth-first, resetting the anchors of each one that has a
	/// UIWidget.
	/// </summary>
	private	void RefreshAnchors(Transform t){
		UIWidget		widget			= t.GetComponent<UIWidget>();
		if (widget != null) {
			widget.ResetAndUpdateAnchors();
		}

		foreach(Transform child in t){
			RefreshAnchors(child);
		}
	}

	/// <summary>
	/// Activates and fills one card, storing the ID as the name of the "ID" child's first child,
	/// which GetElementFromID later matches. The picture coroutine runs on UIManager, so it keeps
	/// going even if this component is disabled during a download. A social value above zero shows
	/// that network's icon and hides the favourite button; 0 and -1 show the button in its
	/// not-faved or faved colour.
	/// </summary>
	private	void FillElement(Transform t, string id, string name, string pic, long social){
		t.gameObject.SetActive(true);

		t.Find("Name").GetComponent<UILabel>().text = name.ToUpperInvariant();
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(SetPic(t.Find("Pic").GetComponent<UITexture>(), pic, id));
		t.Find("ID").GetChild(0).name = id;
		
		BetterMonoBehaviour<UIManager>.Instance.CloseChooser(t);

		SetOnline(t.Find("Pic").Find("Frame Online").Find("Online").GetComponent<UISprite>(), t.Find("Button").GetChild(0).GetComponent<UILabel>(), id);

		if (social > 0) {
			t.Find("Social").gameObject.SetActive(true);
			t.Find("Social").GetComponent<UISprite>().spriteName = SocialToSpriteIcon(social);
			t.Find("Pic").Find("Fav").gameObject.SetActive(false);
		} else {
			t.Find("Social").gameObject.SetActive(false);
			t.Find("Pic").Find("Fav").gameObject.SetActive(true);
			
			if (social == 0) {
				// Any exception while colouring the favourite button is swallowed, so the card
				// still finishes filling.
				try {
					UIButton		wgt				= t.Find("Pic").Find("Fav").GetComponent<UIButton>();
					
					wgt.defaultColor				= BetterMonoBehaviour<UIManager>.Instance.notFaved;
					wgt.hover						= BetterMonoBehaviour<UIManager>.Instance.notFaved;
					wgt.pressed						= BetterMonoBehaviour<UIManager>.Instance.notFaved;
					wgt.disabledColor				= BetterMonoBehaviour<UIManager>.Instance.notFaved;
					
					wgt.GetComponent<UISprite>().color = BetterMonoBehaviour<UIManager>.Instance.notFaved;
					
				} catch {}
			} else if (social == -1) {
				try {
					UIButton		wgt				= t.Find("Pic").Find("Fav").GetComponent<UIButton>();
					
					wgt.defaultColor				= BetterMonoBehaviour<UIManager>.Instance.faved;
					wgt.hover						= BetterMonoBehaviour<UIManager>.Instance.faved;
					wgt.pressed						= BetterMonoBehaviour<UIManager>.Instance.faved;
					wgt.disabledColor				= BetterMonoBehaviour<UIManager>.Instance.faved;
					
					wgt.GetComponent<UISprite>().color = BetterMonoBehaviour<UIManager>.Instance.faved;
					
				} catch {}

			}
		}
	}
	
	/// <summary>
	/// Checks the cache first, then uses the default picture for an empty or "-" URL, and otherwise
	/// downloads. An error text of "null", in any letter case, counts as success. Any other error
	/// or a missing texture falls back to the default picture, which is also cached under the ID.
	/// </summary>
	private	IEnumerator SetPic(UITexture txt, string pic, string id){
		if (picsCache.ContainsKey(id) && picsCache[id] != null) {
			txt.mainTexture										= picsCache[id];
		} else if (pic == null || pic.Equals(string.Empty) || pic.Equals("-")) {
			txt.mainTexture										= BetterMonoBehaviour<UIManager>.Instance.defaultPic;
			
			picsCache[id]										= BetterMonoBehaviour<UIManager>.Instance.defaultPic;
		} else {
			WWW										w						= new WWW(pic);
			yield return w;
			
			if (w.error == null || w.error.ToLowerInvariant().Equals("null")) {
				if (w.texture != null) {
					txt.mainTexture								= w.texture;
					picsCache[id]	= w.texture;
					yield break;
				}
			}
			
			txt.mainTexture										= BetterMonoBehaviour<UIManager>.Instance.defaultPic;
			picsCache[id]										= BetterMonoBehaviour<UIManager>.Instance.defaultPic;
		}
	}
	
	/// <summary>
	/// Labels the button "play" with a green frame for an online player, or "invita" with a red
	/// frame otherwise, via the localisation table.
	/// </summary>
	private	void SetOnline(UISprite s, UILabel b, string id){
		if (MultiplayerManager.Instance.IsPlayerOnline(id)) {
			b.text						= LocalizationManager.GetString("play");
			s.color						= Color.green;
		} else {
			b.text						= LocalizationManager.GetString("invita");
			s.color						= Color.red;
		}
	}

	/// <summary>
	/// Casts the stored score to SocialNetwork. Any value other than these three networks returns
	/// an empty sprite name.
	/// </summary>
	private	string SocialToSpriteIcon(long network){
		switch ((SocialNetwork)network) {
		case SocialNetwork.Facebook:
			return "facebook";
		case SocialNetwork.Twitter:
			return "twitter";
		case SocialNetwork.GooglePlus:
			return "google";
		}
		
		return string.Empty;
	}
	#endregion
}
