/*
 * Shows a scrolling leaderboard built from a fixed pool of row transforms that are recycled as the
 * user drags. Each row's name holds its zero-padded data index, and SetLayout positions rows from
 * that index. Scores are requested through SyncManager by GetData, GetDataUsers or their Once
 * variants, and kept per key in Leaderboards. They are then drawn by FillLeaderboard, or only
 * cached by CheckAndFillAll and CheckAndFillUsers, depending on the switcher slider. Each frame
 * Update recomputes the thresholds, recycles rows with MoveDown or MoveUp, and turns a
 * hold-and-release at the bottom into a larger request through RequestExtension, while panels in
 * AlsoFill mirror loading state, data and the player's own row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Daltebex;
using Daltebex.Dynamo;
using P31RestKit.Network.JSON;

public class LeaderboardPanel : MonoBehaviour {
	/// <summary>
	/// Custom numeric format that pads a row index to nine digits, e.g. 7.ToString(ZEROS) gives
	/// "000000007"; int.Parse turns the name back into 7 wherever rows are laid out or sorted.
	/// </summary>
	private static readonly string ZEROS = "000000000";

	/// <summary>
	/// Cache entry for one leaderboard key; cancelLoad is raised when a newer request replaces this
	/// key, so the older request's callback, which checks it, does nothing.
	/// </summary>
	public class Leaderboard {
		public bool loaded;
		public bool cancelLoad;
		public List<LeaderboardElement> data;

		public Leaderboard() {
			loaded = false;
			cancelLoad = false;
			data = new List<LeaderboardElement>();
		}
	}

	public Texture2D DefaultPic;

	public enum Disposition {
		List,
		Grid
	}

	/// <summary>
	/// List lays rows out in one column, Grid in two columns of half as many rows; see SetLayout.
	/// </summary>
	public Disposition disposition = Disposition.List;

	public Transform Grid;
	public GameObject Spinner;

	public UIScrollView ScrollView;
	[System.NonSerialized]
	public UIPanel swp;
	public UISprite downSprite;

	public string LeaderboardName = string.Empty;
	public bool autoFillOnEnable = false;
	/// <summary>
	/// Suffix appended to every shown position number.
	/// </summary>
	public string apex = "°";

	/// <summary>
	/// Size of the first request; only a response with at least this many entries arms
	/// canGetMoreElements, which allows the larger secondRequestScores request.
	/// </summary>
	public int firstRequestScores = 150;
	public int secondRequestScores = 500;
	public int gridHeight = 100;

	//Threshold for moving
	private float moveUpBase = 500f;
	/// <summary>
	/// These defaults are replaced by SetThresholds, which runs in Awake and on every Update that
	/// has data.
	/// </summary>
	private float moveDownBase = -500f;
	private float moveDownThreshold = -600f;
	/// <summary>
	/// True while MoveDown or MoveUp renames and repositions rows, so Update skips its work.
	/// </summary>
	private bool Updating = false;

	public Dictionary<string, Leaderboard> Leaderboards = new Dictionary<string, Leaderboard>();
	public string CurrentLeaderboard;

	/// <summary>
	/// Number of rows recycled per move; Awake clamps it against the pool size.
	/// </summary>
	public int movingElements = 15;
	private int availableElements = 30;

	/// <summary>
	/// Pooled rows, re-sorted by data index after every move, so elements[0] is the topmost index
	/// and the last entry is the bottommost.
	/// </summary>
	private List<Transform> elements;

	private bool canGetMoreElements = false;
	
	public Transform me;
	public Transform vipMe;

	[System.NonSerialized]
	public bool Loading;
	[System.NonSerialized]
	public bool DraggingUp;
	[System.NonSerialized]
	public bool DraggingDown;
	/// <summary>
	/// startD is the time the current hold (or the last time the pull indicator was not full)
	/// began; extend records whether releasing now should request more scores.
	/// </summary>
	private float startD = 0f;
	private bool extend = true;

	private bool portrait = false;

	/// <summary>
	/// Both dictionaries are static, so every panel shares downloaded pictures by URL, and
	/// picRequests keeps the latest URL wanted by each texture so a stale download can be dropped.
	/// </summary>
	private static Dictionary<string, Texture> cache = new Dictionary<string, Texture>();
	private static Dictionary<UITexture, string> picRequests = new Dictionary<UITexture, string>();

	private bool Inited = false;
	/// <summary>
	/// Lazily callable initialiser: ShowSpinner, GetData and others call it when swp is still null,
	/// and Inited makes repeat calls return at once.
	/// </summary>
	void Awake() {
		if (Inited)
			return;
		// Unity's overloaded equality makes this true for a destroyed component, so initialisation
		// stops there.
		if (this == null)
			return;

		Inited = true;

		elements = new List<Transform>();

		swp = ScrollView.GetComponent<UIPanel>();

		// Each child is named after its sibling index, so row i starts out showing data index i.
		for (int i = 0; i < Grid.childCount; i++) {
			Transform trans = Grid.GetChild(i);
			trans.name = i.ToString(ZEROS);
			elements.Add(trans);
		}

		portrait = gameObject.layer == OrientationManager.PortraitLayer;

		Updating = false;
		swp.enabled = false;
		Spinner.SetActive(false);
		me.gameObject.SetActive(false);

		availableElements = elements.Count;


		// Keeps the recycled batch smaller than the pool: with 30 rows a value of 40 becomes 10,
		// and with 3 rows the result 1 is raised to the floor of 2 below.
		if (movingElements >= availableElements)
			movingElements = availableElements / 3;
		if (movingElements < 2)
			movingElements = 2;

		SetThresholds();

		// Mirror panels are initialised together with this one so their pools exist before data is
		// copied into them.
		if (AlsoFill != null)
			foreach (LeaderboardPanel lp in AlsoFill) {
				if (lp == null)
					continue;
				lp.Awake();
			}

		SetLayout();
	}

	public List<LeaderboardPanel> AlsoFill = new List<LeaderboardPanel>();

	/// <summary>
	/// Start of the range over which the pull-to-load indicator fills in Update.
	/// </summary>
	private float refreshBase;

	Transform myMain;
	/// <summary>
	/// Turns the scroll panel's sides into world-space trigger lines along the scrolling axis: y in
	/// portrait, and x in landscape, where the UI is rotated. Sides 1 and 3 are top and bottom in
	/// NGUI's left, top, right, bottom order, and gridHeight is converted through the same
	/// transform so offsets are measured in rows.
	/// </summary>
	void SetThresholds() {
		if (myMain == null) {
			// The orientation root is looked up once and cached; it is rebuilt only if Unity
			// reports it destroyed.
			myMain = UIElements.UIRoot.Find("UI").Find(OrientationManager.GetOrientationFromLayer(gameObject.layer));
		}
		var myT = myMain;
		Vector3[] corners = swp.GetSides(myT);
		// Orientation is re-read on every call, so a rotation takes effect on the next Update.
		portrait = myMain.gameObject.layer == OrientationManager.PortraitLayer;
		if (portrait) {
			// Portrait: the move-up line sits two thirds of a row inside the top edge, and
			// moveDownThreshold sits one and a half rows inside the bottom edge. moveDownBase then
			// moves two thirds of a row inward, after refreshBase has taken the raw bottom edge.
			this.moveUpBase = myT.TransformPoint(corners[1]).y - myT.TransformPoint(0, gridHeight, 0).y / 1.5f;
			this.moveDownBase = myT.TransformPoint(corners[3]).y;
			this.moveDownThreshold = this.moveDownBase + myT.TransformPoint(0, gridHeight, 0).y * 1.5f;
			this.moveDownBase += myT.TransformPoint(0, gridHeight, 0).y / 1.5f;
			refreshBase = moveDownBase;
		} else {
			if (OrientationManager.InternalOrientation == DeviceOrientation.LandscapeLeft) {
				// Landscape: refreshBase starts two thirds of a row before the bottom edge, and
				// moveDownThreshold lies one row beyond refreshBase.
				this.moveUpBase = myT.TransformPoint(corners[1]).x - myT.TransformPoint(gridHeight, 0, 0).y / 1.5f;
				this.moveDownBase = myT.TransformPoint(corners[3]).x;
				refreshBase = moveDownBase - myT.TransformPoint(gridHeight, 0, 0).y / 1.5f;
				this.moveDownThreshold = this.refreshBase + myT.TransformPoint(gridHeight, 0, 0).y * 1f;
				this.moveDownBase += myT.TransformPoint(gridHeight, 0, 0).y / 1.5f;
			} else {
				this.moveUpBase = myT.TransformPoint(corners[1]).x - myT.TransformPoint(gridHeight, 0, 0).y / 1.5f;
				this.moveDownBase = myT.TransformPoint(corners[3]).x;
				refreshBase = moveDownBase - myT.TransformPoint(gridHeight, 0, 0).y / 1.5f;
				this.moveDownThreshold = this.refreshBase + myT.TransformPoint(gridHeight, 0, 0).y * 1f;
				this.moveDownBase += myT.TransformPoint(gridHeight, 0, 0).y / 1.5f;
			}
		}
	}

	/// <summary>
	/// Rewinds the pool to indexes 0..n-1, scrolls to the start, and fills rows from the cached
	/// data of CurrentLeaderboard. Rows beyond the data count are hidden, then the player's row is
	/// refreshed and the layout rebuilt. Any exception is only logged.
	/// </summary>
	public void ResetView() {
		try {
			if (elements == null)
				Awake();
			for (int i = 0; i < elements.Count; i++) {
				elements[i].name = i.ToString(ZEROS);
			}
			ScrollView.ResetPosition();
			if (CurrentLeaderboard != null && Leaderboards.ContainsKey(CurrentLeaderboard)) {
				for (int i = 0; i < elements.Count; i++) {
					if (Leaderboards[CurrentLeaderboard].data.Count > i)
						SetItem(elements[i], Leaderboards[CurrentLeaderboard].data[i], i);
					else
						elements[i].gameObject.SetActive(false);
				}
				GetAndSetMe(this.LeaderboardName, Leaderboards[CurrentLeaderboard].data);
			}
			SetLayout();
		} catch(Exception e) {
			BetterLog.LogError(e.Message + e.StackTrace);
		}
	}

	void OnEnable() {
		// A fetch happens only when auto-fill is on and the current key has no loaded data;
		// otherwise the cached data is redrawn.
		if (autoFillOnEnable && (CurrentLeaderboard == null || !Leaderboards.ContainsKey(CurrentLeaderboard) || !Leaderboards[CurrentLeaderboard].loaded)) {
			GetData ();
		} else {
			ResetView ();
		}
	}

	/// <summary>
	/// Shows the player's own row when LeaderboardsManager finds a position. Only then is the data
	/// also copied into each mirror's entry for CurrentLeaderboard, which the GetData methods
	/// create beforehand.
	/// </summary>
	private void GetAndSetMe(string leaderboard, List<LeaderboardElement> data) {
		var me = LeaderboardsManager.GetMyPosition(leaderboard, data, LeaderboardType.Normal);
		if (me != null) {
			SetMe(me);
			foreach(LeaderboardPanel lp in AlsoFill) {
				if (lp == null)
					continue;
				lp.Leaderboards[CurrentLeaderboard].data = data;
				lp.SetMe(me);
			}
		}
	}

	/// <summary>
	/// List: y = -index * gridHeight - 0.1, so index 3 with gridHeight 100 sits at -300.1. Grid: y
	/// uses floor(index / 2), so index 5 sits at -200.1. Odd pool slots go right and even ones
	/// left, by half the gap between the panel width and the first row's sprite width.
	/// </summary>
	private void SetLayout() {
		int prevIndex = -1;
		for (int i = 0; i < elements.Count; i++) {
			if (disposition == Disposition.List) {
				elements[i].SetLocalPositionY(-int.Parse(elements[i].name) * gridHeight - 0.1f);
			} else if (disposition == Disposition.Grid) {
				float xPos = (i % 2 != 0)?Mathf.Abs(swp.width - elements[0].GetComponent<UISprite>().width)/2f:-Mathf.Abs(swp.width - elements[0].GetComponent<UISprite>().width)/2f;
				if (prevIndex != -1){
					if (prevIndex % 2 == 0){
						xPos = -xPos;
					}
				}
				elements[i].localPosition = new Vector3(xPos, -Mathf.FloorToInt(float.Parse(elements[i].name)/2f) * gridHeight - 0.1f, 0f);
			}
		}
	}

	/// <summary>
	/// Only marks cached data as stale, without fetching. It covers the main leaderboard panels
	/// whose name matches, plus the single-player and multiplayer tournament panels when that
	/// tournament is active, unexpired, in its time window and uses this leaderboard. The next
	/// GetDataOnce or OnEnable then requests fresh scores, and a failed hierarchy lookup is logged.
	/// </summary>
	public static void ForceRefresh(string leaderboardName) {
		try {
			if (UIElements.MainMenu[0].Find("Leaderboards") != null) {
				var lbpanels = UIElements.MainMenu[0].Find("Leaderboards").Find("Leaderboard").Find("Scroll View").GetComponents<LeaderboardPanel>();
				foreach (var lbpanel in lbpanels)
					if (lbpanel.LeaderboardName.Equals(leaderboardName)) {
						foreach (var k in lbpanel.Leaderboards) {
							k.Value.loaded = false;
						}
					}
			}
			var tournamentSP = TournamentsManager.GetActiveTournament(TournamentType.SinglePlayer);
			if (tournamentSP != null && (!TournamentsManager.IsExpired(tournamentSP)) && TournamentsManager.IsRightTime(tournamentSP)) {
				if (tournamentSP.leaderboardID.Equals(leaderboardName)) {
					var lbpanel = UIElements.MainMenu[0].Find("Cards").Find("SinglePlayer").Find("Card").Find("Content").Find("Tournament").Find("Scroll View").GetComponent<LeaderboardPanel>();
					foreach (var k in lbpanel.Leaderboards) {
						k.Value.loaded = false;
					}
				}
			}
			var tournamentMP = TournamentsManager.GetActiveTournament(TournamentType.Multiplayer);
			if (tournamentMP != null && (!TournamentsManager.IsExpired(tournamentMP)) && TournamentsManager.IsRightTime(tournamentMP)) {
				if (tournamentMP.leaderboardID.Equals(leaderboardName)) {
					var lbpanel = UIElements.MainMenu[0].Find("Cards").Find("Multiplayer").Find("Card").Find("Content").Find("Tournament").Find("Scroll View").GetComponent<LeaderboardPanel>();
					foreach (var k in lbpanel.Leaderboards) {
						k.Value.loaded = false;
					}
				}
			}
		} catch(Exception e) {
			Debug.LogError(e.Message + e.StackTrace);
		}
	}

	/// <summary>
	/// Disabling the UIPanel hides the rows while the spinner is shown; ResetView still refills
	/// them from any cached data.
	/// </summary>
	public void ShowSpinner() {
		if (swp == null)
			Awake();
		if (swp == null)
			return;
		swp.enabled = false;
		if (Spinner != null)
			Spinner.SetActive(true);
		ResetView();
	}

	public void ShowScrollview() {
		if (swp == null)
			Awake();
		if (swp == null)
			return;
		swp.enabled = true;
		if (Spinner != null)
			Spinner.SetActive(false);
		ResetView();
	}

	/// <summary>
	/// Fetches only when the key is not loaded and otherwise reuses the cache. A still-pending
	/// request for a different key is cancelled so its late result cannot overwrite the view.
	/// </summary>
	public void GetDataOnce(string leaderboard = "", Action<int> callback = null) {
		if (leaderboard != null && !leaderboard.Equals(string.Empty))
			LeaderboardName = leaderboard;
		if (!Leaderboards.ContainsKey(LeaderboardName))
			Leaderboards.Add(LeaderboardName, new Leaderboard());
		if (Loading && CurrentLeaderboard != null && CurrentLeaderboard != LeaderboardName)
			Leaderboards[CurrentLeaderboard].cancelLoad = true;
		CurrentLeaderboard = LeaderboardName;
		foreach (LeaderboardPanel lp in AlsoFill) {
			if (lp == null)
				continue;
			if (!lp.Leaderboards.ContainsKey (CurrentLeaderboard))
				lp.Leaderboards.Add (CurrentLeaderboard, new Leaderboard ());
			lp.CurrentLeaderboard = CurrentLeaderboard;
		}
		if (!Leaderboards[CurrentLeaderboard].loaded) {
			this.GetData(leaderboard, callback);
		} else {
			CheckAndFillAll(Leaderboards[CurrentLeaderboard].data);
		}
	}
	/// <summary>
	/// Same flow as GetDataOnce for the user-filtered list, cached under LeaderboardName plus
	/// "USERS" so it never replaces the full leaderboard entry.
	/// </summary>
	public void GetDataUsersOnce(List<string> users, Action<int> callback = null) {
		if (!Leaderboards.ContainsKey(LeaderboardName + "USERS"))
			Leaderboards.Add(LeaderboardName + "USERS", new Leaderboard());
		if (Loading && CurrentLeaderboard != null && CurrentLeaderboard != LeaderboardName + "USERS")
			Leaderboards[CurrentLeaderboard].cancelLoad = true;
		CurrentLeaderboard = LeaderboardName + "USERS";
		foreach (LeaderboardPanel lp in AlsoFill) {
			if (lp == null)
				continue;
			if (!lp.Leaderboards.ContainsKey (CurrentLeaderboard))
				lp.Leaderboards.Add (CurrentLeaderboard, new Leaderboard ());
			lp.CurrentLeaderboard = CurrentLeaderboard;
		}
		if (!Leaderboards[CurrentLeaderboard].loaded) {
			this.GetDataUsers(users, callback);
		} else {
			CheckAndFillUsers(Leaderboards[CurrentLeaderboard].data);
		}
	}

	/// <summary>
	/// Single slot: a newer request replaces an unanswered callback, and the callback is cleared
	/// after its one call with the entry count.
	/// </summary>
	Action<int> GotDataCallback;
	
	/// <summary>
	/// Always fetches, unlike GetDataUsersOnce. Any pending request is cancelled, the view and
	/// mirrors are reset to their loading state, and the player's username is added to users so
	/// their own row can be found in the result.
	/// </summary>
	public void GetDataUsers(List<string> users, Action<int> callback = null) {
		try {
			if (users == null)
				return;
			if (swp == null)
				Awake();
			if (swp == null)
				return;
			GotDataCallback = callback;
			if (Spinner != null)
				Spinner.SetActive(true);
			if (!Leaderboards.ContainsKey(LeaderboardName + "USERS"))
				Leaderboards.Add(LeaderboardName + "USERS", new Leaderboard());
			
			if (Loading && CurrentLeaderboard != null)
				Leaderboards[CurrentLeaderboard].cancelLoad = true;
			CurrentLeaderboard = LeaderboardName + "USERS";
			foreach (LeaderboardPanel lp in AlsoFill) {
				if (lp == null)
					continue;
				if (!lp.Leaderboards.ContainsKey (CurrentLeaderboard))
					lp.Leaderboards.Add (CurrentLeaderboard, new Leaderboard ());
				lp.CurrentLeaderboard = CurrentLeaderboard;
			}
			swp.enabled = false;
			ResetView();

			Loading = true;
			canGetMoreElements = false;
			if (AlsoFill != null)
				foreach (LeaderboardPanel lp in AlsoFill) {
					if (lp == null)
						continue;
					lp.ResetView();
					lp.Loading = true;
					if (lp.swp != null)
						lp.swp.enabled = false;
					if (lp.Spinner != null)
						lp.Spinner.SetActive(true);
				}
			
			users.AddOnce (SyncManager.MyUsername);

			// The entry is captured so the callback checks the cancel flag of the key it was
			// issued for, even if CurrentLeaderboard changes meanwhile.
			var pendingUsers = Leaderboards[CurrentLeaderboard];
			pendingUsers.cancelLoad = false;
			SyncManager.GetScoreByUsers(LeaderboardName, users, list => { if (!pendingUsers.cancelLoad) CheckAndFillUsers(list); }, firstRequestScores);

		} catch(Exception e) {
			BetterMonoBehaviour<SyncManager>.Instance.Log (e.Message + e.StackTrace);
		}
	}

	/// <summary>
	/// Full-leaderboard counterpart of GetDataUsers. It adopts a non-empty leaderboard name, here
	/// and in every mirror, before creating the cache entry and sending the request for
	/// firstRequestScores entries.
	/// </summary>
	public void GetData(string leaderboard = "", Action<int> callback = null) {
		try {
			if (swp == null)
				Awake();
			if (swp == null)
				return;
			GotDataCallback = callback;
			if (leaderboard != null && !leaderboard.Equals(string.Empty))
				LeaderboardName = leaderboard;
			if (Spinner != null)
				Spinner.SetActive(true);
			if (!Leaderboards.ContainsKey(LeaderboardName))
				Leaderboards.Add(LeaderboardName, new Leaderboard());
			
			if (Loading && CurrentLeaderboard != null)
				Leaderboards[CurrentLeaderboard].cancelLoad = true;
			CurrentLeaderboard = LeaderboardName;
			foreach (LeaderboardPanel lp in AlsoFill) {
				if (lp == null)
					continue;
				if (!lp.Leaderboards.ContainsKey (CurrentLeaderboard))
					lp.Leaderboards.Add (CurrentLeaderboard, new Leaderboard ());
				lp.CurrentLeaderboard = CurrentLeaderboard;
			}
			swp.enabled = false;
			ResetView();

			Loading = true;
			canGetMoreElements = false;
			if (AlsoFill != null)
				foreach (LeaderboardPanel lp in AlsoFill) {
					if (lp == null)
						continue;
					if (leaderboard != null && !leaderboard.Equals(string.Empty))
						lp.LeaderboardName = leaderboard;
					lp.ResetView();
					lp.Loading = true;
					if (lp.swp != null)
						lp.swp.enabled = false;
					if (lp.Spinner != null)
						lp.Spinner.SetActive(true);
				}
			var pending = Leaderboards[CurrentLeaderboard];
			pending.cancelLoad = false;
			SyncManager.GetScores(LeaderboardName, list => { if (!pending.cancelLoad) CheckAndFillAll(list); }, firstRequestScores, LeaderboardType.Normal);

		} catch(Exception e) {
			Debug.LogError(e.Message + e.StackTrace);
		}
	}

	UISlider slider = null;
	/// <summary>
	/// &amp;&amp; binds tighter than ||, so data is drawn when the switcher slider is at 0 or when
	/// the leaderboard sub-page is not shown. Otherwise it is only stored as loaded for later
	/// display, and the callback still fires.
	/// </summary>
	public void CheckAndFillAll(List<LeaderboardElement> leaderboard) {
		if (slider == null) {
			try {
				slider = UIElements.MainMenu[0].Find("Leaderboards").Find("Leaderboard").Find("Switcher").GetComponent<UISlider>();
			} catch {
				slider = null;
			}
		}
		if (slider != null && slider.value == 0 || UIManager.CurrentSubPage != UIManager.SubPage.Leaderboard) {
			this.FillLeaderboard(leaderboard);
		} else {
			//Just save data for reuiqred leaderboard
			var leaderboardName = LeaderboardName;
			Leaderboards[leaderboardName].data = leaderboard;

			// This toggles: a first result of 150 entries with firstRequestScores 150 sets the
			// flag, but the same call while it is already set clears it.
			if (!canGetMoreElements && Leaderboards[leaderboardName].data.Count >= firstRequestScores)
				canGetMoreElements = true;
			else
				canGetMoreElements = false;

			Leaderboards[leaderboardName].loaded = true;
			Loading = false;
			foreach (LeaderboardPanel lp in AlsoFill) {
				if (lp == null)
					continue;
				lp.Leaderboards[leaderboardName].data = leaderboard;
				// Each mirror is judged against this panel's data count but its own
				// firstRequestScores.
				if (!lp.canGetMoreElements && Leaderboards[leaderboardName].data.Count >= lp.firstRequestScores)
					lp.canGetMoreElements = true;
				else
					lp.canGetMoreElements = false;
				lp.Leaderboards[leaderboardName].loaded = true;
				lp.Loading = false;
			}
			if (GotDataCallback != null) {
				GotDataCallback(leaderboard.Count);
				GotDataCallback = null;
			}
		} 
	}


	/// <summary>
	/// Same as CheckAndFillAll for the user-filtered entry, except data is drawn when the slider is
	/// at 1.
	/// </summary>
	public void CheckAndFillUsers(List<LeaderboardElement> leaderboard) {
		if (slider == null) {
			try {
				slider = UIElements.MainMenu[0].Find("Leaderboards").Find("Leaderboard").Find("Switcher").GetComponent<UISlider>();
			} catch {
				slider = null;
			}
		}
		if (slider != null && slider.value == 1 || UIManager.CurrentSubPage != UIManager.SubPage.Leaderboard) {
			this.FillLeaderboard(leaderboard);
		} else {
			//Just save data for reuiqred leaderboard
			var leaderboardName = LeaderboardName + "USERS";
			Leaderboards[leaderboardName].data = leaderboard;
			
			if (!canGetMoreElements && Leaderboards[leaderboardName].data.Count >= firstRequestScores)
				canGetMoreElements = true;
			else
				canGetMoreElements = false;
			
			Leaderboards[leaderboardName].loaded = true;
			Loading = false;
			foreach (LeaderboardPanel lp in AlsoFill) {
				if (lp == null)
					continue;
				lp.Leaderboards[leaderboardName].data = leaderboard;
				if (!lp.canGetMoreElements && Leaderboards[leaderboardName].data.Count >= lp.firstRequestScores)
					lp.canGetMoreElements = true;
				else
					lp.canGetMoreElements = false;
				lp.Leaderboards[leaderboardName].loaded = true;
				lp.Loading = false;
			}
			if (GotDataCallback != null) {
				GotDataCallback(leaderboard.Count);
				GotDataCallback = null;
			}

		}
	}

	/// <summary>
	/// Stores the data and fires the callback before drawing. ShowScrollview then draws the rows
	/// through ResetView, after loaded is set. Mirrors receive the data only through GetAndSetMe,
	/// which copies it only when the player's position was found.
	/// </summary>
	public void FillLeaderboard(List<LeaderboardElement> leaderboard) {
		Leaderboards[CurrentLeaderboard].data = leaderboard;
		if (GotDataCallback != null) {
			GotDataCallback(leaderboard.Count);
			GotDataCallback = null;
		}
		GetAndSetMe(LeaderboardName, Leaderboards[CurrentLeaderboard].data);
		if (!canGetMoreElements && Leaderboards[CurrentLeaderboard].data.Count >= firstRequestScores)
			canGetMoreElements = true;
		else
			canGetMoreElements = false;
		foreach (LeaderboardPanel lp in AlsoFill) {
			if (lp == null)
				continue;
			if (!lp.canGetMoreElements && Leaderboards[CurrentLeaderboard].data.Count >= lp.firstRequestScores)
				lp.canGetMoreElements = true;
			else
				lp.canGetMoreElements = false;
		}
		Leaderboards[CurrentLeaderboard].loaded = true;
		ShowScrollview();
		Loading = false;
		foreach (LeaderboardPanel lp in AlsoFill) {
			if (lp == null)
				continue;
			lp.Leaderboards[CurrentLeaderboard].loaded = true;
			lp.ShowScrollview();
			lp.Loading = false;
		}
	}

	/// <summary>
	/// Freezes scrolling and turns off panel restriction while the larger request runs. The reply
	/// goes straight to ExtendLeaderboard with no cancel check.
	/// </summary>
	private void RequestExtension() {
		canGetMoreElements = false;
		Spinner.SetActive(true);
		ScrollView.enabled = false;
		ScrollView.restrictWithinPanel = false;
		foreach (LeaderboardPanel lp in AlsoFill) {
			if (lp == null)
				continue;
			lp.canGetMoreElements = false;
			lp.swp.enabled = false;
			lp.Spinner.SetActive(true);
		}
		SyncManager.GetScores(LeaderboardName, ExtendLeaderboard, secondRequestScores, LeaderboardType.Normal);
	}

	/// <summary>
	/// An empty reply keeps the old data but still restores the view through the coroutine; a
	/// non-empty one immediately recycles rows onto the newly available indexes.
	/// </summary>
	private void ExtendLeaderboard(List<LeaderboardElement> leaderboard) {
		if (leaderboard.Count > 0) {
			Leaderboards[CurrentLeaderboard].data = leaderboard;
			GetAndSetMe(LeaderboardName, Leaderboards[CurrentLeaderboard].data);
			MoveDown();

		}
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(_ExtendLeaderboard());
	}


	/// <summary>
	/// Restores loading state and visibility at once. It re-enables scrolling after one frame, and
	/// puts restrictWithinPanel back only after about 0.3 seconds, so the view is not clamped the
	/// moment it can move again.
	/// </summary>
	private IEnumerator _ExtendLeaderboard() {
		canGetMoreElements = false;
		Leaderboards[CurrentLeaderboard].loaded = true;
		Loading = false;
		swp.enabled = true;
		Spinner.SetActive(false);
		foreach (LeaderboardPanel lp in AlsoFill) {
			if (lp == null)
				continue;
			lp.canGetMoreElements = false;
			lp.Leaderboards[CurrentLeaderboard].loaded = true;
			lp.Loading = false;
			lp.swp.enabled = true;
			lp.Spinner.SetActive(false);
		}
		yield return new WaitForEndOfFrame();
		ScrollView.enabled = true;
		foreach (LeaderboardPanel lp in AlsoFill) {
			if (lp == null)
				continue;
			lp.ScrollView.enabled = true;
		}
		float startTime = Time.timeSinceLevelLoad;
		while (Time.timeSinceLevelLoad - startTime < 0.3f) {
			yield return new WaitForEndOfFrame();
		}
		ScrollView.restrictWithinPanel = true;
		foreach (LeaderboardPanel lp in AlsoFill) {
			if (lp == null)
				continue;
			lp.ScrollView.restrictWithinPanel = true;
		}
	}

	/// <summary>
	/// The plain own-row is used unless the key without its "USERS" suffix is "n15", the user lacks
	/// that pack and vipMe exists; in that case vipMe is shown instead. Here el.id is shown as the
	/// position, with apex appended unless it is "-" or ends in "+", so "12" becomes "12°" while
	/// "100+" stays as is.
	/// </summary>
	public void SetMe(LeaderboardElement el) {
		string leaderboardType = CurrentLeaderboard.Replace("USERS", string.Empty);
		if (!leaderboardType.Equals("n15") || IAPDBManager.UserHasPack(leaderboardType) || vipMe == null) {
			if (vipMe != null)
				vipMe.gameObject.SetActive(false);
			me.gameObject.SetActive(true);
			
			UILabel name = me.Find ("Name").GetComponent<UILabel> ();
			UILabel score = me.Find ("Score").GetComponent<UILabel> ();
			UILabel position = me.Find ("Position").GetComponent<UILabel> ();
			UITexture pic = me.Find ("Pic").GetComponent<UITexture> ();
			
			if (name != null){
				var prefSocial = UsersManager.PreferredLocalSocialData();
				if (prefSocial == null) {
				name.text = SyncManager.DisplayNickname;
				} else {
					name.text = prefSocial.name;
				}
			}
			if (score != null){ 
				if (leaderboardType.Equals("n15")){
					// For the "n15" key the score is a time value and goes through
					// FormatVIPLeaderboardScore; zero or negative scores show "-".
					score.text = el.score > 0 ? FormatVIPLeaderboardScore(el.score) : "-";
				} else {
					score.text = el.score > 0 ? el.score.ToString("N", UIElements.SCORE_FORMAT) : "-";
				}
			}
			
			if (position != null)
				position.text = el.id.Equals("-") || el.id.EndsWith("+") ? el.id : el.id + apex;
			
			if (pic != null) {
				if (el.picURL == null || el.picURL.Equals(string.Empty) || el.picURL.Equals("-"))
					pic.mainTexture = DefaultPic;
				else
					BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(SetPic(pic, el.picURL, this));
			}
		} else {
			me.gameObject.SetActive(false);
			vipMe.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// World coordinate along the scrolling axis, matching the axis SetThresholds uses for the
	/// trigger lines.
	/// </summary>
	private float ElementPosition(Transform element) {
		if (portrait)
			return element.position.y;
		else
			return element.position.x;
	}

	/// <summary>
	/// True when the bottom pooled row still shows an index before the last data entry, and a probe
	/// row has crossed moveUpBase. The probe is elements[movingElements + 2] when the pool is big
	/// enough (elements[17] for 30 rows and 15 moving), else elements[movingElements]. The
	/// comparison flips in LandscapeLeft because that axis runs the other way, and any other
	/// orientation returns false.
	/// </summary>
	bool HaveToMoveDown {
		get {
			if (CurrentLeaderboard == null)
				return false;

			if (portrait) {
				if (elements.Count > movingElements + 2)
					return int.Parse(elements[availableElements - 1].name) < Leaderboards[CurrentLeaderboard].data.Count - 1 //lowest element active & inside data count
						&& ElementPosition(elements[movingElements + 2]) > moveUpBase; //threshold for position
				else
					return int.Parse(elements[availableElements - 1].name) < Leaderboards[CurrentLeaderboard].data.Count - 1 //lowest element active & inside data count
						&& ElementPosition(elements[movingElements]) > moveUpBase; //threshold for position
			} else {
				if (OrientationManager.InternalOrientation == DeviceOrientation.LandscapeLeft) {
					if (elements.Count > movingElements + 2)
						return int.Parse(elements[availableElements - 1].name) < Leaderboards[CurrentLeaderboard].data.Count - 1 //lowest element active & inside data count
							&& ElementPosition(elements[movingElements + 2]) < moveUpBase; //threshold for position
					else
						return int.Parse(elements[availableElements - 1].name) < Leaderboards[CurrentLeaderboard].data.Count - 1 //lowest element active & inside data count
							&& ElementPosition(elements[movingElements]) < moveUpBase; //threshold for position
				} else if (OrientationManager.InternalOrientation == DeviceOrientation.LandscapeRight) {
					if (elements.Count > movingElements + 2)
						return int.Parse(elements[availableElements - 1].name) < Leaderboards[CurrentLeaderboard].data.Count - 1 //lowest element active & inside data count
							&& ElementPosition(elements[movingElements + 2]) > moveUpBase; //threshold for position
					else
						return int.Parse(elements[availableElements - 1].name) < Leaderboards[CurrentLeaderboard].data.Count - 1 //lowest element active & inside data count
							&& ElementPosition(elements[movingElements]) > moveUpBase; //threshold for position
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Mirror of HaveToMoveDown for the top. It needs the first row's index above 0, and a probe at
	/// availableElements - 1 - movingElements - 2 (30 - 1 - 15 - 2 = 12) past moveDownBase.
	/// </summary>
	bool HaveToMoveUp {
		get {
			if (CurrentLeaderboard == null)
				return false;

			if (portrait) {
				int moveDownBaseElement = availableElements - 1 - movingElements - 2;
				if (elements.Count > moveDownBaseElement && moveDownBaseElement >= 0)
					return int.Parse(elements[0].name) > 0 //highest element active & inside data count
							&& ElementPosition(elements[moveDownBaseElement]) < moveDownBase; //threshold for position
				else 
					return int.Parse(elements[0].name) > 0 //highest element active & inside data count
							&& ElementPosition(elements[moveDownBaseElement + 2]) < moveDownBase; //threshold for position
			} else {
				if (OrientationManager.InternalOrientation == DeviceOrientation.LandscapeLeft) {
					int moveDownBaseElement = availableElements - 1 - movingElements - 2;
					if (elements.Count > moveDownBaseElement && moveDownBaseElement >= 0)
						return int.Parse(elements[0].name) > 0 //highest element active & inside data count
							&& ElementPosition(elements[moveDownBaseElement]) > moveDownBase; //threshold for position
					else 
						return int.Parse(elements[0].name) > 0 //highest element active & inside data count
							&& ElementPosition(elements[moveDownBaseElement + 2]) > moveDownBase; //threshold for position
				} else if (OrientationManager.InternalOrientation == DeviceOrientation.LandscapeRight) {
					int moveDownBaseElement = availableElements - 1 - movingElements - 2;
					if (elements.Count > moveDownBaseElement && moveDownBaseElement >= 0)
						return int.Parse(elements[0].name) > 0 //highest element active & inside data count
							&& ElementPosition(elements[moveDownBaseElement]) < moveDownBase; //threshold for position
					else 
						return int.Parse(elements[0].name) > 0 //highest element active & inside data count
							&& ElementPosition(elements[moveDownBaseElement + 2]) < moveDownBase; //threshold for position
				}
			}
			return false;
		}
	}


	/// <summary>
	/// Reuses inactive rows first, scanning from the bottom, and tops up from the top of the pool
	/// until movingElements rows are picked. These get consecutive indexes after the highest active
	/// one, and rows past the data end are hidden. Example: rows 0..29 active, 15 moving and 45
	/// entries, so rows 0..14 become 30..44 and sorting moves them to the end.
	/// </summary>
	private void MoveDown() {
		Updating = true;
		int maxPosition = int.MinValue;
		List<Transform> toMove = new List<Transform>();
		//Get last N active objects and save them for move, also find maximum position
		for (int i = availableElements - 1; i >= 0; i--) {
			if (!elements[i].gameObject.activeSelf) {
				toMove.AddOnce(elements[i]);
			} else {
				int pos = int.Parse(elements[i].name);
				if (pos > maxPosition)
					maxPosition = pos;
			}
		}
		//If we don't have enough inactive objects, try to search in the list
		for (int i = 0; i < availableElements && toMove.Count < movingElements; i++) {
			toMove.AddOnce(elements[i]);
		}
		//iterate saved toMove objects and setup corresponding positions
		maxPosition++;
		for (int i = 0; i < toMove.Count; i++) {
			if (Leaderboards[CurrentLeaderboard].data.Count > maxPosition) {
				toMove[i].name = maxPosition.ToString(ZEROS);
				SetItem(toMove[i], Leaderboards[CurrentLeaderboard].data[maxPosition], maxPosition);
			}
			else {
				toMove[i].gameObject.SetActive(false);
			}
			maxPosition++;
		}
		//sort objects (and childs indexes)
		elements = elements.OrderBy(x => int.Parse(x.name)).ToList();

		//Set positions
		SetLayout();
		//End
		Updating = false;
	}
	
	/// <summary>
	/// Counterpart of MoveDown: takes rows from the bottom of the pool and gives them descending
	/// indexes below the lowest active one, hiding any that would go below 0. With rows 30..59
	/// active and 15 moving, rows 45..59 become 29 down to 15.
	/// </summary>
	private void MoveUp() {
		Updating = true;
		int minPosition = int.MaxValue;
		List<Transform> toMove = new List<Transform>();
		//Get last N active objects and save them for move, also find minimum position
		for (int i = availableElements - 1; i >= 0; i--) {
			if (!elements[i].gameObject.activeSelf) {
				toMove.Add(elements[i]);
			} else {
				int pos = int.Parse(elements[i].name);
				if (pos < minPosition)
					minPosition = pos;
			}
		}
		//If we don't have enough inactive objects, try to search in the list
		for (int i = availableElements - 1; i >= 0 && toMove.Count < movingElements; i--) {
			toMove.AddOnce(elements[i]);
		}
		//iterate saved toMove objects and setup corresponding positions
		minPosition--;
		for (int i = 0; i < toMove.Count; i++) {
			if (minPosition >= 0) {
				toMove[i].name = minPosition.ToString(ZEROS);
				SetItem(toMove[i], Leaderboards[CurrentLeaderboard].data[minPosition], minPosition);
			}
			else {
				toMove[i].gameObject.SetActive(false);
			}
			minPosition--;
		}
		//sort objects (and childs indexes)
		elements = elements.OrderBy(x => int.Parse(x.name)).ToList();
		//Set positions
		SetLayout();
		Updating = false;
	}

	/// <summary>
	/// Each frame this runs only when idle, with a current key that has data. It refreshes the
	/// thresholds, drives the pull-to-load indicator and hold gesture while more scores can be
	/// fetched, then recycles at most one batch of rows.
	/// </summary>
	void Update() {
		if (Updating || Loading)
			return;
		if (CurrentLeaderboard == null)
			return;
		if (!Leaderboards.ContainsKey(CurrentLeaderboard))
			return;
		if (Leaderboards[CurrentLeaderboard].data.Count == 0)
			return;
		SetThresholds();

		if (canGetMoreElements) {
			//get down part of the leaderboard;
			int state = 0;
			// Finds the lowest active pool slot and the data index it shows.
			int lastActiveDataPosition = 0;
			for (int i = availableElements - 1; i >= 0; i--) {
				if (elements[i].gameObject.activeSelf) {
					state = i;
					lastActiveDataPosition = int.Parse(elements[i].name);
					break;
				}
			}
			// The indicator fills only when the last entry is on screen, as the fraction of the
			// way from refreshBase to moveDownThreshold. In portrait, with refreshBase -500,
			// threshold -350 and the row at -425, fill is 0.5.
			if (lastActiveDataPosition == Leaderboards[CurrentLeaderboard].data.Count - 1) {
				if (portrait)
					downSprite.fillAmount = Mathf.Clamp01((ElementPosition(elements[state]) - refreshBase) / (moveDownThreshold - refreshBase));
				else {
					if (OrientationManager.InternalOrientation == DeviceOrientation.LandscapeLeft)
						downSprite.fillAmount = Mathf.Clamp01((-ElementPosition(elements[state]) + refreshBase) / (moveDownThreshold - refreshBase));
					else if (OrientationManager.InternalOrientation == DeviceOrientation.LandscapeRight)
						downSprite.fillAmount = Mathf.Clamp01((ElementPosition(elements[state]) - refreshBase) / (-moveDownThreshold + refreshBase));
					else
						downSprite.fillAmount = 0;
				}
			} else
				downSprite.fillAmount = 0;
				
			// Pressing restarts the hold timer. Holding with a full indicator longer than
			// holdToMove lifts panel restriction and arms extend, while a fill below 1 keeps
			// restarting the timer. Releasing while armed calls RequestExtension, otherwise
			// restriction is restored.
			if (canGetMoreElements) {
				if (Input.GetMouseButtonDown(0)) {
					startD = Time.timeSinceLevelLoad;
					extend = false;
				} else if (Input.GetMouseButton(0)) {
					if (downSprite.fillAmount == 1f && Time.timeSinceLevelLoad - startD > holdToMove) {
						ScrollView.restrictWithinPanel = false;
						extend = true;
					} else {
						if (downSprite.fillAmount < 1f) {
							startD = Time.timeSinceLevelLoad;
							ScrollView.restrictWithinPanel = true;
							extend = false;
						} else {
							ScrollView.restrictWithinPanel = true;
							extend = false;
						}
					}
				} else if (Input.GetMouseButtonUp(0)) {
					startD = Time.timeSinceLevelLoad;
					if (extend) {
						extend = false;
						RequestExtension();
					} else {
						ScrollView.restrictWithinPanel = true;
					}
				}
			}
			
			
		} else {
			downSprite.fillAmount = 0;
		}


		// Dragging down takes priority when both moves are possible.
		if (HaveToMoveDown && DraggingDown) {
			MoveDown();
		} else if (HaveToMoveUp && DraggingUp) {
			MoveUp();
		}
	}

	/// <summary>
	/// Seconds the indicator must stay full under a held press before release fetches more scores.
	/// </summary>
	public float holdToMove = 0.25f;
	
	/// <summary>
	/// The score counts ticks subtracted from DateTime.MaxValue.Ticks, so the shown span is
	/// MaxValue.Ticks - score. One day, one hour, one minute and one second (900,610,000,000 ticks)
	/// prints as "1 &lt;days label&gt; 01:01:01". Under a day it prints hours, the hours label,
	/// then minutes and seconds, and any exception yields "-".
	/// </summary>
	public static string FormatVIPLeaderboardScore(long score) {
		try {
			TimeSpan elapsedTime;
			DateTime maxTime = DateTime.MaxValue;
			elapsedTime = new TimeSpan(maxTime.Ticks - score);
			if (elapsedTime.Days > 0) {
				return string.Format("{0} {1} {2:00}:{3:00}:{4:00}", elapsedTime.Days, LocalizationManager.GetString("leaderboardGiorni"), elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds);
			} else {
				return string.Format("{0:00} {1} {2:00}:{3:00}", elapsedTime.Hours, LocalizationManager.GetString("leaderboardOre"), elapsedTime.Minutes, elapsedTime.Seconds);
			}
		} catch {
			return "-";
		}
	}
	
	/// <summary>
	/// Activates a pooled row and fills it. For the player's own entry, matched by data.id against
	/// their username, the preferred social name is shown, and its picture URL is written into the
	/// data element itself. The position is shown one-based, so index 0 shows "1°".
	/// </summary>
	private void SetItem(Transform t, LeaderboardElement data, int position) {
		string leaderboardType = CurrentLeaderboard.Replace("USERS", string.Empty);
		t.gameObject.SetActive(true);

		UILabel name = t.Find("Name").GetComponent<UILabel>();
		if (name != null) {
			if (data.id.Equals (SyncManager.MyUsername)){
				var prefSocial = UsersManager.PreferredLocalSocialData();
				if (prefSocial == null) {
					name.text = SyncManager.DisplayNickname;
				} else {
					name.text = prefSocial.name;
				}
			} else
				name.text = data.name;
		}

		UILabel score = t.Find("Score").GetComponent<UILabel>();
		if (score != null) {
			if (leaderboardType.Equals("n15")){
				score.text = data.score > 0 ? FormatVIPLeaderboardScore(data.score) : "-";
			} else {
				score.text = data.score > 0 ? data.score.ToString("N", UIElements.SCORE_FORMAT) : "-";
			}
		}

		UILabel position_ = t.Find("Position").GetComponent<UILabel>();
		if (position_ != null) {
			if (position >= 0)
				position_.text = (position + 1) + apex;
			else
				position_.text = "-";
		}
		
		UITexture pic = t.Find("Pic").GetComponent<UITexture>();
		if (pic != null) {
			if (data.id.Equals(SyncManager.MyUsername)){
				var prefSocial = UsersManager.PreferredLocalSocialData();
				if (prefSocial != null)
					data.picURL = prefSocial.pic;
			}
			// Recorded before any download starts, so an earlier download for this texture, from
			// before the row was recycled, is discarded when it finishes.
			picRequests[pic] = data.picURL;
			if (data.picURL == null || data.picURL.Equals(string.Empty) || data.picURL.Equals("-"))
				pic.mainTexture = DefaultPic;
			else
				BetterMonoBehaviour<UIManager>.Instance.StartCoroutine (SetPic(pic, data.picURL, this));
		}
	}
	
	private static IEnumerator SetPic(UITexture texture, string picURL, LeaderboardPanel instance) {
		picRequests[texture] = picURL;
		if (cache.ContainsKey(picURL) && cache[picURL] != null) {
			texture.mainTexture = cache[picURL];
		} else if (picURL != null && !picURL.Equals(string.Empty) && texture != null && !picURL.Equals("-")) {
			WWW w = new WWW(picURL);
			yield return w;
			string wanted;
			if (picRequests.TryGetValue(texture, out wanted) && wanted != picURL)
				yield break;
			if (w.error == null || w.error.ToLowerInvariant().Equals("null"))
				if (w.texture != null) {
					texture.mainTexture = w.texture;
					cache[picURL] = w.texture;
				} else {
					texture.mainTexture = instance.DefaultPic;
					cache[picURL] = instance.DefaultPic;
				}
			else {
				texture.mainTexture = instance.DefaultPic;
				cache[picURL] = instance.DefaultPic;
			}
		} else {
			texture.mainTexture = instance.DefaultPic;
			cache[picURL] = instance.DefaultPic;
		}
	}
}
