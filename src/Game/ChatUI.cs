/*
 * Keeps a chat log mirrored across parallel views, where index c of UIgrid, UIscrollview, Counter
 * and counterLabel belong together. Chat moves and direct AddMessage calls go through a coroutine
 * on the instance that drops immediate repeats, bumps the shared unread count, adds a line to each
 * grid, colours it by player index and repositions the grid, whose reposition event resets the
 * scroll views. Static state lasts until Reset, which runs when the multiplayer state returns to
 * the lobby.
 */
using UnityEngine;
using System.Collections;

public class ChatUI : BetterMonoBehaviour<ChatUI> {
	
	public UIScrollView[] UIscrollview;
	public UITable[] UIgrid;
	public GameObject[] Counter;
	private UILabel[] counterLabel;
	
	private GameObject chatLinePrefab;
	
	public static int newMessages = 0;
	
	/// <summary>
	/// Used to drop an exact repeat from the same player, e.g. a second "hi" straight after the
	/// first; a different message in between lets it through.
	/// </summary>
	private static int lastPlayer = -1;
	private static string lastMessage = string.Empty;
	
	/// <summary>
	/// Set on the first added message of a match and cleared at match start, so the disabled-chat
	/// notices go out once per match.
	/// </summary>
	public static bool ChatDisabledAlert = false;
	
	public override void OnStart() {
		
		chatLinePrefab = Resources.Load<GameObject>("Chat/Chat Line");
		
		foreach (var grid in UIgrid) {
			if (grid != null) {
				grid.onReposition += ScrollToBottom;
			}
		}
		
		counterLabel = new UILabel[Counter.Length];
		for (int i = 0; i < counterLabel.Length; i++) {
			if (Counter[i] != null) {
				counterLabel[i] = Counter[i].transform.GetChild(0).GetComponent<UILabel>();
			}
			else {
				counterLabel[i] = null;
			}
		}
		
		MatchManager.OnMatchStart += ResetAlert;
		
		MultiplayerManager.Instance.OnStateChangedEvent += OnMultiStateChanged;
		MultiplayerManager.Instance.OnMoveReceivedEvent += MultiplayerMoveReceived;
	}
	
	void OnMultiStateChanged(MultiplayerManager.State state) {
		if(state == MultiplayerManager.State.InLobby) {
			Reset();
		}
	}
	
	void MultiplayerMoveReceived(Move m) {
		if(m.type == Move.Type.CHAT_MESSAGE && MatchManager.CurrentMatch != null && m.sender_id != null) {
			if (MatchManager.CurrentMatch.GetPlayerByID(m.sender_id) != null) {
				// The player index comes from the match lookup; surrounding double quotes are
				// trimmed off the payload.
				AddMessage(MatchManager.CurrentMatch.GetPlayerByID(m.sender_id).index, m.move.Trim('"'));
			}
		}
	}
	
	private void ResetAlert(MatchManager.Type matchType, int numberOfPlayers) {
		ChatDisabledAlert = false;
	}
	
	public static void Reset() {
		newMessages = 0;
		lastPlayer = -1;
		lastMessage = string.Empty;
		for (int i = 0; i < Instance.UIgrid.Length; i++) {
			try {
				// Lines are destroyed from the last child down; the counter loops sit inside the
				// grid loop, and an exception is logged per grid so later grids are still cleared.
				for(int childCount = Instance.UIgrid[i].transform.childCount - 1; childCount >= 0; childCount--) {
					Destroy(Instance.UIgrid[i].transform.GetChild(childCount).gameObject);
				}
				for (int k = 0; k < Instance.Counter.Length; k++) {
					Instance.Counter[k].SetActive(false);
				}
				for (int k = 0; k < Instance.Counter.Length; k++) {
					Instance.counterLabel[k].text = string.Empty;
				}
			} catch (System.Exception e) {
				Debug.LogError(e.StackTrace);
			}
		}
	}
	
	public static void AddMessage(int player, string message) {
		Instance.StartCoroutine(_AddMessage(player, message));
	}
	
	private static IEnumerator _AddMessage(int player, string message) {
		
		yield return 0;
		if (message == null) {
			yield break;
		}
		
		if (player == lastPlayer && message.Equals(lastMessage)) {
			yield break;
		}
		
		// The disabled-chat notice shows as a line but does not count as unread.
		if (!message.Equals(LocalizationManager.GetString("chat_disabled"))) {
			newMessages++;
		}
		lastPlayer = player;
		lastMessage = message;
		
		for (int c = 0; c < Instance.UIgrid.Length; c++) {
			// UIscrollview, Counter and counterLabel must be at least as long as UIgrid; a view
			// missing any part is skipped.
			if (Instance.UIgrid[c] != null && Instance.UIscrollview[c] != null && Instance.Counter[c] != null && Instance.counterLabel[c] != null) {
				
				if (newMessages > 0) {
					Instance.counterLabel[c].text = newMessages.ToString();
					if (!Instance.Counter[c].activeSelf) {
						Instance.Counter[c].SetActive(true);
					}
				}
				
				// The layer is set on the prefab before cloning so the new line takes the grid's
				// layer.
				NGUITools.SetLayer(Instance.chatLinePrefab, Instance.UIgrid[c].gameObject.layer);
				Transform newMessage = NGUITools.AddChild(Instance.UIgrid[c].gameObject, Instance.chatLinePrefab).transform;
				UIWidget[] messageComponents = newMessage.GetComponentsInChildren<UIWidget>();
				UILabel newMessageLabel = newMessage.Find("Text").GetComponent<UILabel>();
				
				UISprite mainWidget = newMessage.GetComponent<UISprite>();
				mainWidget.leftAnchor.target = Instance.UIscrollview[c].transform;
				mainWidget.rightAnchor.target = Instance.UIscrollview[c].transform;
				
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				
				foreach (var w in messageComponents) {
					w.ResetAndUpdateAnchors();
				}
				
				if (MatchManager.CurrentMatch != null) {
					
					// Indicator colours: 0 green, 1 red in a two-player match else light blue, 2
					// red, 3 yellow; other indexes keep the prefab colour.
					if (player == 0) {
						newMessage.Find("Player Indicator").GetComponent<UISprite>().color = Color.green;
					}
					else if (player == 1) {
						if (MatchManager.CurrentMatch.NumberOfPlayers == 2) {
							newMessage.Find("Player Indicator").GetComponent<UISprite>().color = Color.red;
						}
						else {
							newMessage.Find("Player Indicator").GetComponent<UISprite>().color = new Color(0, 181.0f / 255, 1);
						}
					}
					else if (player == 2) {
						newMessage.Find("Player Indicator").GetComponent<UISprite>().color = Color.red;
					}
					else if (player == 3) {
						newMessage.Find("Player Indicator").GetComponent<UISprite>().color = Color.yellow;
					}
				}
				
				// The label grows with its text, and the background's bottom is then anchored 5
				// units under it so its height follows the message.
				newMessageLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
				newMessageLabel.text = message;
				
				yield return new WaitForEndOfFrame();
				
				mainWidget.bottomAnchor.target = newMessageLabel.transform;
				mainWidget.bottomAnchor.Set(0, -5);
				
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				
				mainWidget.ResetAndUpdateAnchors();
				
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				
				Instance.UIgrid[c].Reposition();
			}
		}
		
		// The flag is set before the nested AddMessage calls so they skip this block; seats from 1
		// whose ID starts with "server" get the notice, and a local chat preference of off sends
		// it as a chat move.
		if (!ChatDisabledAlert && MatchManager.CurrentMatch != null) {
			ChatDisabledAlert = true;
			for (int i = 1; i < MatchManager.CurrentMatch.Players.Length; i++) {
				if (MatchManager.CurrentMatch.Players[i].ID.StartsWith("server")) {
					AddMessage(i, LocalizationManager.GetString("chat_disabled"));
				}
			}
			if (!BetterPrefs.GetBool("Chat", true)) {
				Move m = new Move(0, Move.Type.CHAT_MESSAGE, MultiplayerManager.Instance.MyID, LocalizationManager.GetString("chat_disabled"), "-");
				MultiplayerManager.Instance.SendMove(m);
			}
		}
	}
	
	/// <summary>
	/// The array has two slots, so at most two grids fit; a pair is returned only when each grid
	/// has a line whose indicator matches the player's indicator colour on this object's
	/// orientation table, searched newest first.
	/// </summary>
	public static UISprite[] GetEmoticonSprite(int player) {
		
		if (MatchManager.CurrentMatch == null || MatchManager.CurrentMatch.Type != MatchManager.Type.MultiPlayer || !BetterPrefs.GetBool("Chat", true)) {
			return null;
		}
		
		UISprite[] sprite = new UISprite[2];
		
		for (int i = 0; i < Instance.UIgrid.Length; i++) {
			var childList = Instance.UIgrid[i].GetChildList();
			if (childList == null) {
				return null;
			}
			for (int j = childList.Count - 1; j >= 0; j--) {
				UISprite pic = childList[j].Find("Player Indicator").GetComponent<UISprite>();
				if (pic.enabled && pic.color == TableManager.Instances[OrientationManager.GetOrientationFromLayer(Instance.gameObject.layer)].PlayerIndicators[player][0].color) {
					sprite[i] = childList[j].Find("Emoticon").GetComponent<UISprite>();
					break;
				}
			}
		}
		
		if (sprite[0] != null && sprite[1] != null) {
			return sprite;
		}
		return null;
	}
	
	private void ScrollToBottom() {
		for (int c = 0; c < UIscrollview.Length; c++) {
			UIscrollview[c].ResetPosition();
		}
	}
}
