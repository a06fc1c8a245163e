/*
 * Drives a statistics panel with three sections under Horizontal (Single Player, Multiplayer and
 * Bluetooth), where each row holds a count label, a percent label and a progress bar. Awake looks
 * up every row's widgets by fixed child paths, collects the scroll views to rewind, then calls
 * Reset, which writes zeros everywhere and rewinds those views. Fill reads the counters in
 * StatisticsManager.MyStatistics, computes one ratio per row, and starts coroutines that count
 * each widget up from zero over several frames. Fill depends on Reset having run first, because a
 * coroutine given a target of zero never writes its widget.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Holds no statistics of its own, only cached widget references. Every number shown comes from
/// StatisticsManager.MyStatistics at the moment Fill is called.
/// </summary>
public class StatisticsUI : MonoBehaviour {

	/// <summary>
	/// Count labels, one per row, found under each row's Total child in Awake. Single Player and
	/// Multiplayer each have ten rows (five under Wins, five under Gioco). Bluetooth has nine,
	/// because it has no Scopone row.
	/// </summary>
	private UILabel SinglePlayer2pWins;
	private UILabel Multiplayer2pWins;
	private UILabel Bluetooth2pWins;
	private UILabel SinglePlayerTotalWins;
	private UILabel MultiplayerTotalWins;
	private UILabel SinglePlayer4pWins;
	private UILabel SinglePlayerScoponeWins;
	private UILabel MultiplayerScoponeWins;
	private UILabel Multiplayer4pWins;
	private UILabel Bluetooth4pWins;
	private UILabel BluetoothTotalWins;
	private UILabel SinglePlayerTotalHWins;
	private UILabel MultiPlayerTotalHWins;
	private UILabel BluetoothTotalHWins;
	private UILabel CarteSingle;
	private UILabel DenariSingle;
	private UILabel SetteSingle;
	private UILabel ScopeSingle;
	private UILabel PrimieraSingle;
	private UILabel CarteMulti;
	private UILabel DenariMulti;
	private UILabel SetteMulti;
	private UILabel ScopeMulti;
	private UILabel PrimieraMulti;
	private UILabel CarteBluetooth;
	private UILabel DenariBluetooth;
	private UILabel SetteBluetooth;
	private UILabel ScopeBluetooth;
	private UILabel PrimieraBluetooth;
	
	
	/// <summary>
	/// Percent labels, paired one to one with the count labels above and found under each row's
	/// Percent child. They show a whole number followed by a percent sign.
	/// </summary>
	private UILabel SinglePlayer2pWinsPercent;
	private UILabel SinglePlayerScoponeWinsPercent;
	private UILabel MultiplayerScoponeWinsPercent;
	private UILabel Multiplayer2pWinsPercent;
	private UILabel Bluetooth2pWinsPercent;
	private UILabel SinglePlayerTotalWinsPercent;
	private UILabel MultiplayerTotalWinsPercent;
	private UILabel SinglePlayer4pWinsPercent;
	private UILabel Multiplayer4pWinsPercent;
	private UILabel Bluetooth4pWinsPercent;
	private UILabel BluetoothTotalWinsPercent;
	private UILabel SinglePlayerTotalHWinsPercent;
	private UILabel MultiPlayerTotalHWinsPercent;
	private UILabel BluetoothTotalHWinsPercent;
	private UILabel CarteSinglePercent;
	private UILabel DenariSinglePercent;
	private UILabel SetteSinglePercent;
	private UILabel ScopeSinglePercent;
	private UILabel PrimieraSinglePercent;
	private UILabel CarteMultiPercent;
	private UILabel DenariMultiPercent;
	private UILabel SetteMultiPercent;
	private UILabel ScopeMultiPercent;
	private UILabel PrimieraMultiPercent;
	private UILabel CarteBluetoothPercent;
	private UILabel DenariBluetoothPercent;
	private UILabel SetteBluetoothPercent;
	private UILabel ScopeBluetoothPercent;
	private UILabel PrimieraBluetoothPercent;
	
	/// <summary>
	/// Progress bars, one per row, found under each row's Bar child. Fill animates each one toward
	/// its row's raw ratio, and this class does not clamp that ratio.
	/// </summary>
	private UIProgressBar SinglePlayer2pWinsBar;
	private UIProgressBar Multiplayer2pWinsBar;
	private UIProgressBar SinglePlayerScoponeWinsBar;
	private UIProgressBar MultiplayerScoponeWinsBar;
	private UIProgressBar Bluetooth2pWinsBar;
	private UIProgressBar SinglePlayerTotalWinsBar;
	private UIProgressBar MultiplayerTotalWinsBar;
	private UIProgressBar SinglePlayer4pWinsBar;
	private UIProgressBar Multiplayer4pWinsBar;
	private UIProgressBar Bluetooth4pWinsBar;
	private UIProgressBar BluetoothTotalWinsBar;
	private UIProgressBar SinglePlayerTotalHWinsBar;
	private UIProgressBar MultiPlayerTotalHWinsBar;
	private UIProgressBar BluetoothTotalHWinsBar;
	private UIProgressBar CarteSingleBar;
	private UIProgressBar DenariSingleBar;
	private UIProgressBar SetteSingleBar;
	private UIProgressBar ScopeSingleBar;
	private UIProgressBar PrimieraSingleBar;
	private UIProgressBar CarteMultiBar;
	private UIProgressBar DenariMultiBar;
	private UIProgressBar SetteMultiBar;
	private UIProgressBar ScopeMultiBar;
	private UIProgressBar PrimieraMultiBar;
	private UIProgressBar CarteBluetoothBar;
	private UIProgressBar DenariBluetoothBar;
	private UIProgressBar SetteBluetoothBar;
	private UIProgressBar ScopeBluetoothBar;
	private UIProgressBar PrimieraBluetoothBar;

	/// <summary>
	/// Scroll views that Reset rewinds. Slot 0 holds the Horizontal container's view, and the
	/// remaining slots hold the views of the drag handlers listed on the Drag child's
	/// StatsDragManager. Reset skips any slot that is null.
	/// </summary>
	private UIScrollView[] scrolls;

	/// <summary>
	/// Caches every widget by walking fixed child paths. Transform.Find returns null for a missing
	/// child, so a renamed or moved object in the hierarchy makes the chained calls throw before
	/// Reset is reached. All lookups must finish before the closing Reset call, which writes to
	/// every cached field.
	/// </summary>
	private void Awake () {
		// s holds the current section's Scroll View. It is reassigned below for Multiplayer and
		// Bluetooth, and each section's rows are looked up beneath it.
		Transform s = transform.Find("Horizontal").Find("Single Player").Find("Scroll View");
		StatsDragManager drag = transform.Find("Drag").GetComponent<StatsDragManager>();
		// The array has one slot more than there are drag handlers, so index 0 can take the
		// Horizontal view and handler i lands at i + 1. With three handlers, for example, the
		// array has four slots.
		scrolls = new UIScrollView[drag.drags.Length + 1];
		// GetComponent returns null when Horizontal carries no UIScrollView. Reset tolerates that
		// because it null-checks every slot.
		scrolls[0] = transform.Find("Horizontal").GetComponent<UIScrollView>();
		for (int i = 0; i < drag.drags.Length; ++i) {
			scrolls[i + 1] = drag.drags[i].scrollView;
		}
		// Every row uses the same layout: a child named after the row, holding Total, Percent and
		// Bar children. row is reused for each row in turn, and wins and gioco are reused across
		// sections.
		Transform wins = s.Find("Wins");
		Transform row = wins.Find("2p");
		SinglePlayer2pWins = row.Find("Total").GetComponent<UILabel>();
		SinglePlayer2pWinsPercent = row.Find("Percent").GetComponent<UILabel>();
		SinglePlayer2pWinsBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = wins.Find("4p");
		SinglePlayer4pWins = row.Find("Total").GetComponent<UILabel>();
		SinglePlayer4pWinsPercent = row.Find("Percent").GetComponent<UILabel>();
		SinglePlayer4pWinsBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = wins.Find("Scopone");
		SinglePlayerScoponeWins = row.Find("Total").GetComponent<UILabel>();
		SinglePlayerScoponeWinsPercent = row.Find("Percent").GetComponent<UILabel>();
		SinglePlayerScoponeWinsBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = wins.Find("TotalH");
		SinglePlayerTotalHWins = row.Find("Total").GetComponent<UILabel>();
		SinglePlayerTotalHWinsPercent = row.Find("Percent").GetComponent<UILabel>();
		SinglePlayerTotalHWinsBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = wins.Find("Total");
		SinglePlayerTotalWins = row.Find("Total").GetComponent<UILabel>();
		SinglePlayerTotalWinsPercent = row.Find("Percent").GetComponent<UILabel>();
		SinglePlayerTotalWinsBar = row.Find("Bar").GetComponent<UIProgressBar>();
		
		// Gioco rows use the same three-child layout. In Fill their ratios are counts divided by
		// hands played, not wins divided by games.
		Transform gioco = s.Find("Gioco");
		row = gioco.Find("Denari");
		DenariSingle = row.Find("Total").GetComponent<UILabel>();
		DenariSinglePercent = row.Find("Percent").GetComponent<UILabel>();
		DenariSingleBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = gioco.Find("Primiera");
		PrimieraSingle = row.Find("Total").GetComponent<UILabel>();
		PrimieraSinglePercent = row.Find("Percent").GetComponent<UILabel>();
		PrimieraSingleBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = gioco.Find("Sette");
		SetteSingle = row.Find("Total").GetComponent<UILabel>();
		SetteSinglePercent = row.Find("Percent").GetComponent<UILabel>();
		SetteSingleBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = gioco.Find("Carte");
		CarteSingle = row.Find("Total").GetComponent<UILabel>();
		CarteSinglePercent = row.Find("Percent").GetComponent<UILabel>();
		CarteSingleBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = gioco.Find("Scope");
		ScopeSingle = row.Find("Total").GetComponent<UILabel>();
		ScopeSinglePercent = row.Find("Percent").GetComponent<UILabel>();
		ScopeSingleBar = row.Find("Bar").GetComponent<UIProgressBar>();
		
		// Multiplayer mirrors the Single Player section row for row, with the same Wins and Gioco
		// child names.
		s = transform.Find("Horizontal").Find("Multiplayer").Find("Scroll View");
		wins = s.Find("Wins");
		row = wins.Find("2p");
		Multiplayer2pWins = row.Find("Total").GetComponent<UILabel>();
		Multiplayer2pWinsPercent = row.Find("Percent").GetComponent<UILabel>();
		Multiplayer2pWinsBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = wins.Find("4p");
		Multiplayer4pWins = row.Find("Total").GetComponent<UILabel>();
		Multiplayer4pWinsPercent = row.Find("Percent").GetComponent<UILabel>();
		Multiplayer4pWinsBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = wins.Find("Scopone");
		MultiplayerScoponeWins = row.Find("Total").GetComponent<UILabel>();
		MultiplayerScoponeWinsPercent = row.Find("Percent").GetComponent<UILabel>();
		MultiplayerScoponeWinsBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = wins.Find("TotalH");
		MultiPlayerTotalHWins = row.Find("Total").GetComponent<UILabel>();
		MultiPlayerTotalHWinsPercent = row.Find("Percent").GetComponent<UILabel>();
		MultiPlayerTotalHWinsBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = wins.Find("Total");
		MultiplayerTotalWins = row.Find("Total").GetComponent<UILabel>();
		MultiplayerTotalWinsPercent = row.Find("Percent").GetComponent<UILabel>();
		MultiplayerTotalWinsBar = row.Find("Bar").GetComponent<UIProgressBar>();
		
		gioco = s.Find("Gioco");
		row = gioco.Find("Denari");
		DenariMulti = row.Find("Total").GetComponent<UILabel>();
		DenariMultiPercent = row.Find("Percent").GetComponent<UILabel>();
		DenariMultiBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = gioco.Find("Primiera");
		PrimieraMulti = row.Find("Total").GetComponent<UILabel>();
		PrimieraMultiPercent = row.Find("Percent").GetComponent<UILabel>();
		PrimieraMultiBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = gioco.Find("Sette");
		SetteMulti = row.Find("Total").GetComponent<UILabel>();
		SetteMultiPercent = row.Find("Percent").GetComponent<UILabel>();
		SetteMultiBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = gioco.Find("Carte");
		CarteMulti = row.Find("Total").GetComponent<UILabel>();
		CarteMultiPercent = row.Find("Percent").GetComponent<UILabel>();
		CarteMultiBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = gioco.Find("Scope");
		ScopeMulti = row.Find("Total").GetComponent<UILabel>();
		ScopeMultiPercent = row.Find("Percent").GetComponent<UILabel>();
		ScopeMultiBar = row.Find("Bar").GetComponent<UIProgressBar>();
		
		// Bluetooth caches only four Wins rows, with no Scopone row, and Reset and Fill skip
		// Scopone for this section in the same way. The Gioco rows match the other sections.
		s = transform.Find("Horizontal").Find("Bluetooth").Find("Scroll View");
		wins = s.Find("Wins");
		row = wins.Find("2p");
		Bluetooth2pWins = row.Find("Total").GetComponent<UILabel>();
		Bluetooth2pWinsPercent = row.Find("Percent").GetComponent<UILabel>();
		Bluetooth2pWinsBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = wins.Find("4p");
		Bluetooth4pWins = row.Find("Total").GetComponent<UILabel>();
		Bluetooth4pWinsPercent = row.Find("Percent").GetComponent<UILabel>();
		Bluetooth4pWinsBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = wins.Find("TotalH");
		BluetoothTotalHWins = row.Find("Total").GetComponent<UILabel>();
		BluetoothTotalHWinsPercent = row.Find("Percent").GetComponent<UILabel>();
		BluetoothTotalHWinsBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = wins.Find("Total");
		BluetoothTotalWins = row.Find("Total").GetComponent<UILabel>();
		BluetoothTotalWinsPercent = row.Find("Percent").GetComponent<UILabel>();
		BluetoothTotalWinsBar = row.Find("Bar").GetComponent<UIProgressBar>();
		
		gioco = s.Find("Gioco");
		row = gioco.Find("Denari");
		DenariBluetooth = row.Find("Total").GetComponent<UILabel>();
		DenariBluetoothPercent = row.Find("Percent").GetComponent<UILabel>();
		DenariBluetoothBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = gioco.Find("Primiera");
		PrimieraBluetooth = row.Find("Total").GetComponent<UILabel>();
		PrimieraBluetoothPercent = row.Find("Percent").GetComponent<UILabel>();
		PrimieraBluetoothBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = gioco.Find("Sette");
		SetteBluetooth = row.Find("Total").GetComponent<UILabel>();
		SetteBluetoothPercent = row.Find("Percent").GetComponent<UILabel>();
		SetteBluetoothBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = gioco.Find("Carte");
		CarteBluetooth = row.Find("Total").GetComponent<UILabel>();
		CarteBluetoothPercent = row.Find("Percent").GetComponent<UILabel>();
		CarteBluetoothBar = row.Find("Bar").GetComponent<UIProgressBar>();
		row = gioco.Find("Scope");
		ScopeBluetooth = row.Find("Total").GetComponent<UILabel>();
		ScopeBluetoothPercent = row.Find("Percent").GetComponent<UILabel>();
		ScopeBluetoothBar = row.Find("Bar").GetComponent<UIProgressBar>();
		
		// Runs last so that every field is already set. The panel therefore starts from zeros and
		// rewound scroll views before any Fill.
		Reset();
	}

	/// <summary>
	/// Puts every widget in its empty state: counts read 0, percents read 0%, bars sit at 0, and
	/// each non-null scroll view is rewound. It must run after Awake has cached the widgets. It
	/// should also run before Fill, because Fill's coroutines leave a widget untouched when its
	/// target is zero, so without Reset those widgets would keep whatever an earlier Fill showed.
	/// </summary>
	public void Reset () {
		SinglePlayer2pWins.text = "0";
		SinglePlayer4pWins.text = "0";
		SinglePlayerScoponeWins.text = "0";
		SinglePlayerTotalHWins.text = "0";
		SinglePlayerTotalWins.text = "0";
		DenariSingle.text = "0";
		CarteSingle.text = "0";
		PrimieraSingle.text = "0";
		SetteSingle.text = "0";
		ScopeSingle.text = "0";
		
		// The percent text includes the sign, matching the format FillPercent writes.
		SinglePlayer2pWinsPercent.text = "0%";
		SinglePlayer4pWinsPercent.text = "0%";
		SinglePlayerScoponeWinsPercent.text = "0%";
		SinglePlayerTotalHWinsPercent.text = "0%";
		SinglePlayerTotalWinsPercent.text = "0%";
		DenariSinglePercent.text = "0%";
		CarteSinglePercent.text = "0%";
		PrimieraSinglePercent.text = "0%";
		SetteSinglePercent.text = "0%";
		ScopeSinglePercent.text = "0%";
		
		// Bars go to 0 because FillBar always animates upward from 0, whatever the bar currently
		// shows.
		SinglePlayer2pWinsBar.value = 0;
		SinglePlayer4pWinsBar.value = 0;
		SinglePlayerScoponeWinsBar.value = 0;
		SinglePlayerTotalHWinsBar.value = 0;
		SinglePlayerTotalWinsBar.value = 0;
		DenariSingleBar.value = 0;
		CarteSingleBar.value = 0;
		PrimieraSingleBar.value = 0;
		SetteSingleBar.value = 0;
		ScopeSingleBar.value = 0;
		
		// The Multiplayer widgets use the same ten rows and the same zero values as Single Player.
		Multiplayer2pWins.text = "0";
		Multiplayer4pWins.text = "0";
		MultiplayerScoponeWins.text = "0";
		MultiPlayerTotalHWins.text = "0";
		MultiplayerTotalWins.text = "0";
		DenariMulti.text = "0";
		CarteMulti.text = "0";
		PrimieraMulti.text = "0";
		SetteMulti.text = "0";
		ScopeMulti.text = "0";
		
		Multiplayer2pWinsPercent.text = "0%";
		Multiplayer4pWinsPercent.text = "0%";
		MultiplayerScoponeWinsPercent.text = "0%";
		MultiPlayerTotalHWinsPercent.text = "0%";
		MultiplayerTotalWinsPercent.text = "0%";
		DenariMultiPercent.text = "0%";
		CarteMultiPercent.text = "0%";
		PrimieraMultiPercent.text = "0%";
		SetteMultiPercent.text = "0%";
		ScopeMultiPercent.text = "0%";
		
		Multiplayer2pWinsBar.value = 0;
		Multiplayer4pWinsBar.value = 0;
		MultiplayerScoponeWinsBar.value = 0;
		MultiPlayerTotalHWinsBar.value = 0;
		MultiplayerTotalWinsBar.value = 0;
		DenariMultiBar.value = 0;
		CarteMultiBar.value = 0;
		PrimieraMultiBar.value = 0;
		SetteMultiBar.value = 0;
		ScopeMultiBar.value = 0;
		
		// Only nine Bluetooth rows are reset here, since the Bluetooth section has no Scopone
		// widgets.
		Bluetooth2pWins.text = "0";
		Bluetooth4pWins.text = "0";
		BluetoothTotalHWins.text = "0";
		BluetoothTotalWins.text = "0";
		DenariBluetooth.text = "0";
		CarteBluetooth.text = "0";
		PrimieraBluetooth.text = "0";
		SetteBluetooth.text = "0";
		ScopeBluetooth.text = "0";
		
		Bluetooth2pWinsPercent.text = "0%";
		Bluetooth4pWinsPercent.text = "0%";
		BluetoothTotalHWinsPercent.text = "0%";
		BluetoothTotalWinsPercent.text = "0%";
		DenariBluetoothPercent.text = "0%";
		CarteBluetoothPercent.text = "0%";
		PrimieraBluetoothPercent.text = "0%";
		SetteBluetoothPercent.text = "0%";
		ScopeBluetoothPercent.text = "0%";
		
		Bluetooth2pWinsBar.value = 0;
		Bluetooth4pWinsBar.value = 0;
		BluetoothTotalHWinsBar.value = 0;
		BluetoothTotalWinsBar.value = 0;
		DenariBluetoothBar.value = 0;
		CarteBluetoothBar.value = 0;
		PrimieraBluetoothBar.value = 0;
		SetteBluetoothBar.value = 0;
		ScopeBluetoothBar.value = 0;
		
		// Index 0 is the Horizontal view and the rest come from the drag handlers. A null slot is
		// skipped instead of throwing.
		for (int i = 0; i < scrolls.Length; ++i) {
			if (scrolls[i] != null) scrolls[i].ResetPosition();
		}
	}
	
	/// <summary>
	/// For each row, starts a count coroutine, computes a ratio, then starts a bar coroutine and a
	/// percent coroutine with that ratio. All coroutines are started on the UIManager instance
	/// reached through BetterMonoBehaviour, so their lifetime follows that component rather than
	/// this one. They all advance together, one step per frame. Fill does not reset the widgets
	/// itself, so calling it again while earlier coroutines are still running leaves two sets
	/// writing the same widgets until both finish.
	/// </summary>
	public void Fill () {
		// Wins
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(SinglePlayer2pWins, StatisticsManager.MyStatistics.SingleWins2p));
		// The five Wins counts start first. Their bars and percents follow once each row's ratio
		// is computed.
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(SinglePlayer4pWins, StatisticsManager.MyStatistics.SingleWins4p));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(SinglePlayerScoponeWins, StatisticsManager.MyStatistics.SingleScoponeWins));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(SinglePlayerTotalHWins, StatisticsManager.MyStatistics.SingleHandsWon));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(SinglePlayerTotalWins, StatisticsManager.MyStatistics.SingleWon));
		// Ratio of 2p wins to 2p games, or 0 when no 2p games were played, so no division by zero
		// occurs. Example: 7 wins in 12 games gives 0.5833, the percent becomes RoundToInt(58.33)
		// = 58, and the bar is animated to 0.5833.
		float value = (StatisticsManager.MyStatistics.SinglePlayed2p == 0) ? 0 : ((float)StatisticsManager.MyStatistics.SingleWins2p / (float)StatisticsManager.MyStatistics.SinglePlayed2p);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(SinglePlayer2pWinsBar, value));
		// The percent is rounded and clamped to 0..100, while the bar on the previous line
		// receives the unclamped ratio.
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(SinglePlayer2pWinsPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		// value is reused for every row. Each coroutine receives its own copy of the float
		// argument, so reassigning value does not change a coroutine that has already started.
		value = (StatisticsManager.MyStatistics.SinglePlayed4p == 0) ? 0 : ((float)StatisticsManager.MyStatistics.SingleWins4p / (float)StatisticsManager.MyStatistics.SinglePlayed4p);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(SinglePlayer4pWinsBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(SinglePlayer4pWinsPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		value = (StatisticsManager.MyStatistics.SingleScoponeWins == 0) ? 0 : ((float)StatisticsManager.MyStatistics.SingleScoponeWins / (float)StatisticsManager.MyStatistics.SingleScoponePlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(SinglePlayerScoponeWinsBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(SinglePlayerScoponeWinsPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		// Hands won over hands played. SingleHandsPlayed is also the divisor for every Single
		// Player Gioco row below, so when it is zero all of those rows show 0.
		value = (StatisticsManager.MyStatistics.SingleHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.SingleHandsWon / (float)StatisticsManager.MyStatistics.SingleHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(SinglePlayerTotalHWinsBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(SinglePlayerTotalHWinsPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		// Overall games won over games played, computed on its own and not summed from the 2p, 4p
		// and Scopone rows above.
		value = (StatisticsManager.MyStatistics.SinglePlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.SingleWon / (float)StatisticsManager.MyStatistics.SinglePlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(SinglePlayerTotalWinsBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(SinglePlayerTotalWinsPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		// Gioco
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(DenariSingle, StatisticsManager.MyStatistics.SingleDenari));
		// Each Gioco ratio divides a count by hands played. If a count exceeds hands played, for
		// example 30 over 20 hands, the ratio is 1.5: the percent then clamps to 100 while the bar
		// is sent 1.5.
		value = (StatisticsManager.MyStatistics.SingleHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.SingleDenari / (float)StatisticsManager.MyStatistics.SingleHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(DenariSingleBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(DenariSinglePercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(PrimieraSingle, StatisticsManager.MyStatistics.SinglePrimiera));
		value = (StatisticsManager.MyStatistics.SingleHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.SinglePrimiera / (float)StatisticsManager.MyStatistics.SingleHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(PrimieraSingleBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(PrimieraSinglePercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(CarteSingle, StatisticsManager.MyStatistics.SingleCarte));
		value = (StatisticsManager.MyStatistics.SingleHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.SingleCarte / (float)StatisticsManager.MyStatistics.SingleHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(CarteSingleBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(CarteSinglePercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(SetteSingle, StatisticsManager.MyStatistics.SingleSette));
		value = (StatisticsManager.MyStatistics.SingleHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.SingleSette / (float)StatisticsManager.MyStatistics.SingleHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(SetteSingleBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(SetteSinglePercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(ScopeSingle, StatisticsManager.MyStatistics.SingleScope));
		value = (StatisticsManager.MyStatistics.SingleHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.SingleScope / (float)StatisticsManager.MyStatistics.SingleHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(ScopeSingleBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(ScopeSinglePercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));

		// Wins
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(Multiplayer2pWins, StatisticsManager.MyStatistics.MultiWins2p));
		// The Multiplayer block repeats the Single Player computations with the Multi counters, in
		// the same row order and with the same zero guards.
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(Multiplayer4pWins, StatisticsManager.MyStatistics.MultiWins4p));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(MultiplayerScoponeWins, StatisticsManager.MyStatistics.MultiScoponeWins));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(MultiPlayerTotalHWins, StatisticsManager.MyStatistics.MultiHandsWon));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(MultiplayerTotalWins, StatisticsManager.MyStatistics.MultiWon));
		// As in the Single Player rows, a section with no 2p games yields 0 instead of dividing by
		// zero.
		value = (StatisticsManager.MyStatistics.MultiPlayed2p == 0) ? 0 : ((float)StatisticsManager.MyStatistics.MultiWins2p / (float)StatisticsManager.MyStatistics.MultiPlayed2p);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(Multiplayer2pWinsBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(Multiplayer2pWinsPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		value = (StatisticsManager.MyStatistics.MultiPlayed4p == 0) ? 0 : ((float)StatisticsManager.MyStatistics.MultiWins4p / (float)StatisticsManager.MyStatistics.MultiPlayed4p);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(Multiplayer4pWinsBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(Multiplayer4pWinsPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		value = (StatisticsManager.MyStatistics.MultiScoponeWins == 0) ? 0 : ((float)StatisticsManager.MyStatistics.MultiScoponeWins / (float)StatisticsManager.MyStatistics.MultiScoponePlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(MultiplayerScoponeWinsBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(MultiplayerScoponeWinsPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		// MultiHandsPlayed is the shared divisor for this row and for every Multiplayer Gioco row
		// below.
		value = (StatisticsManager.MyStatistics.MultiHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.MultiHandsWon / (float)StatisticsManager.MyStatistics.MultiHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(MultiPlayerTotalHWinsBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(MultiPlayerTotalHWinsPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		value = (StatisticsManager.MyStatistics.MultiPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.MultiWon / (float)StatisticsManager.MyStatistics.MultiPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(MultiplayerTotalWinsBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(MultiplayerTotalWinsPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		// Gioco
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(DenariMulti, StatisticsManager.MyStatistics.MultiDenari));
		// Uses the same count-per-hand ratio as the Single Player Gioco rows, here with the Multi
		// counters. Percents clamp at 100 while the bar takes the raw value.
		value = (StatisticsManager.MyStatistics.MultiHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.MultiDenari / (float)StatisticsManager.MyStatistics.MultiHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(DenariMultiBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(DenariMultiPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(PrimieraMulti, StatisticsManager.MyStatistics.MultiPrimiera));
		value = (StatisticsManager.MyStatistics.MultiHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.MultiPrimiera / (float)StatisticsManager.MyStatistics.MultiHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(PrimieraMultiBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(PrimieraMultiPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(CarteMulti, StatisticsManager.MyStatistics.MultiCarte));
		value = (StatisticsManager.MyStatistics.MultiHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.MultiCarte / (float)StatisticsManager.MyStatistics.MultiHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(CarteMultiBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(CarteMultiPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(SetteMulti, StatisticsManager.MyStatistics.MultiSette));
		value = (StatisticsManager.MyStatistics.MultiHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.MultiSette / (float)StatisticsManager.MyStatistics.MultiHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(SetteMultiBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(SetteMultiPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(ScopeMulti, StatisticsManager.MyStatistics.MultiScope));
		value = (StatisticsManager.MyStatistics.MultiHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.MultiScope / (float)StatisticsManager.MyStatistics.MultiHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(ScopeMultiBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(ScopeMultiPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		
		// Wins
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(Bluetooth2pWins, StatisticsManager.MyStatistics.BTWins2p));
		// Bluetooth counters use the BT prefix. With no Scopone row, this section starts four
		// count coroutines under Wins instead of five.
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(Bluetooth4pWins, StatisticsManager.MyStatistics.BTWins4p));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(BluetoothTotalHWins, StatisticsManager.MyStatistics.BTHandsWon));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(BluetoothTotalWins, StatisticsManager.MyStatistics.BTWon));
		// Guarded on 2p games played, as in the other sections, so zero games show 0 on both the
		// bar and the percent.
		value = (StatisticsManager.MyStatistics.BTPlayed2p == 0) ? 0 : ((float)StatisticsManager.MyStatistics.BTWins2p / (float)StatisticsManager.MyStatistics.BTPlayed2p);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(Bluetooth2pWinsBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(Bluetooth2pWinsPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		value = (StatisticsManager.MyStatistics.BTPlayed4p == 0) ? 0 : ((float)StatisticsManager.MyStatistics.BTWins4p / (float)StatisticsManager.MyStatistics.BTPlayed4p);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(Bluetooth4pWinsBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(Bluetooth4pWinsPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		// BTHandsPlayed divides both this row and every Bluetooth Gioco row below. When it is
		// zero, all of those rows stay at 0.
		value = (StatisticsManager.MyStatistics.BTHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.BTHandsWon / (float)StatisticsManager.MyStatistics.BTHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(BluetoothTotalHWinsBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(BluetoothTotalHWinsPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		value = (StatisticsManager.MyStatistics.BTPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.BTWon / (float)StatisticsManager.MyStatistics.BTPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(BluetoothTotalWinsBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(BluetoothTotalWinsPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		// Gioco
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(DenariBluetooth, StatisticsManager.MyStatistics.BTDenari));
		// Bluetooth Gioco ratios are BT counts over BTHandsPlayed. The percent is clamped and the
		// bar is not.
		value = (StatisticsManager.MyStatistics.BTHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.BTDenari / (float)StatisticsManager.MyStatistics.BTHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(DenariBluetoothBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(DenariBluetoothPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(PrimieraBluetooth, StatisticsManager.MyStatistics.BTPrimiera));
		value = (StatisticsManager.MyStatistics.BTHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.BTPrimiera / (float)StatisticsManager.MyStatistics.BTHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(PrimieraBluetoothBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(PrimieraBluetoothPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(CarteBluetooth, StatisticsManager.MyStatistics.BTCarte));
		value = (StatisticsManager.MyStatistics.BTHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.BTCarte / (float)StatisticsManager.MyStatistics.BTHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(CarteBluetoothBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(CarteBluetoothPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(SetteBluetooth, StatisticsManager.MyStatistics.BTSette));
		value = (StatisticsManager.MyStatistics.BTHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.BTSette / (float)StatisticsManager.MyStatistics.BTHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(SetteBluetoothBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(SetteBluetoothPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
		// This is the last row. Fill returns right after starting all the coroutines, before any
		// widget has changed.
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillLabel(ScopeBluetooth, StatisticsManager.MyStatistics.BTScope));
		value = (StatisticsManager.MyStatistics.BTHandsPlayed == 0) ? 0 : ((float)StatisticsManager.MyStatistics.BTScope / (float)StatisticsManager.MyStatistics.BTHandsPlayed);
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillBar(ScopeBluetoothBar, value));
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(FillPercent(ScopeBluetoothPercent, Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100)));
	}
	
	/// <summary>
	/// Counts a label from 0 up to value in steps of about a tenth of value (at least 1), writing
	/// the text once per frame. Example: value 37 gives a step of 3.7, and v goes 4, 8, 12, 16, 20,
	/// 24, 28, 32, 36, then 37, which is ten frames. Value 5 gives a step of 1 and takes five
	/// frames. If value is 0 or negative, the loop never runs and the label keeps its previous
	/// text.
	/// </summary>
	private IEnumerator FillLabel(UILabel label, int value) {
		float v = 0;
		float step = value / 10f;
		// The floor of 1 guarantees progress. A step under 0.5 would round back to the same v and
		// the loop would never end: with value 3 the step would be 0.3, and RoundToInt(0 + 0.3)
		// stays 0.
		if (step < 1) step = 1;
		while (v < value) {
			// Rounding keeps the displayed count whole. Once the next step would reach or pass
			// value, v jumps straight to value, so the label always ends exactly on it.
			if (v + step < value) v = Mathf.RoundToInt(v + step);
			else v = value;
			// Formatted with the N numeric format and UIElements.SCORE_FORMAT as the format
			// provider, so digit grouping and the number of decimals come from that provider's
			// number settings.
			label.text = v.ToString("N", UIElements.SCORE_FORMAT);
			// Yields for one frame between steps, so this coroutine advances once per frame
			// alongside the others that Fill started.
			yield return 0;
		}
	}
	
	/// <summary>
	/// Uses the same stepping as FillLabel, but on an int, and writes a plain number followed by a
	/// percent sign. Example: 58 gives a step of 5.8, and v goes 6, 12, 18, 24, 30, 36, 42, 48, 54,
	/// then 58. A target of 0 writes nothing and relies on the 0% that Reset set.
	/// </summary>
	private IEnumerator FillPercent (UILabel label, int value) {
		int v = 0;
		float step = value / 10f;
		if (step < 1) step = 1;
		while (v < value) {
			// v is an int, so v + step is a float sum. With step at least 1, each rounded result
			// moves v up by at least one, which ends the loop.
			if (v + step < value) v = Mathf.RoundToInt(v + step);
			else v = value;
			label.text = v.ToString()+"%";
			yield return 0;
		}
	}
	
	/// <summary>
	/// Moves a progress bar from 0 toward value in steps of a tenth of value (at least 0.01), one
	/// step per frame, landing exactly on value at the end. Example: 0.5833 gives a step of 0.05833
	/// and takes about ten frames, while 0.03 gives a step of 0.01 and takes about three. A value
	/// of 0 or below leaves the bar where Reset put it.
	/// </summary>
	private IEnumerator FillBar (UIProgressBar bar, float value) {
		float v = 0;
		float step = value / 10f;
		// The 0.01 floor limits the number of frames for tiny ratios. A value of 0.001, for
		// instance, is already below the first step, so the bar jumps straight to it in one frame.
		if (step < 0.01f) step = 0.01f;
		while (v < value) {
			// Unlike in the label coroutines, v accumulates without rounding, because the bar
			// takes fractional values. The final assignment removes any drift from summing floats.
			if (v + step < value) v += step;
			else v = value;
			bar.value = v;
			yield return 0;
		}
	}
	
}
