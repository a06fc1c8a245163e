/*
 * Switches a panel slot between its normal view (children named Pic, Name, Button and an optional
 * Social badge) and its chooser view (children named C, A and Closer). It also shows or hides the
 * Disclaimer child in every popup and refreshes one friends leaderboard when the main menu opens.
 * Both chooser methods locate the same slot in the same way, so a slot opened by one can be closed
 * by the other. The only saved state here is the disclaimer preference; the nested Spinner and
 * SubPage types are plain data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.UI;
using Daltebex;
using Daltebex.Dynamo;

public partial class UIManager : BetterMonoBehaviour<UIManager>
{
	/// <summary>
	/// With no argument, the slot is taken from the parent of the button currently firing
	/// (UIButton.current). The slot is the transform that has a Pic child. One extra level up is
	/// tried, so a click on a nested child still works. If neither level has Pic, nothing changes.
	/// </summary>
	private void OpenChooser(Transform t = null)
	{
		if(t == null)
		{
			t = UIButton.current.transform.parent;
		}
		if(t == null)
		{
			return;
		}
		if(t.Find("Pic") == null)
		{
			t = t.parent;
		}
		if(t.Find("Pic") == null)
		{
			return;
		}
		t.Find("Pic").gameObject.SetActive(false);
		t.Find("Name").gameObject.SetActive(false);
		t.Find("Button").gameObject.SetActive(false);
		Transform social = t.Find("Social");
		if(social != null)
		{
			social.gameObject.SetActive(false);
		}
		// The chooser children C, A and Closer, along with Name and Button, must exist under any
		// slot that has Pic. Otherwise Find returns null and SetActive throws.
		t.Find("C").gameObject.SetActive(true);
		t.Find("A").gameObject.SetActive(true);
		t.Find("Closer").gameObject.SetActive(true);
	}
	/// <summary>
	/// Undoes OpenChooser by locating the slot with the same lookup. The Social badge returns only
	/// if a matching buddy has a score above zero. If no buddy id matches, the badge stays hidden,
	/// as OpenChooser left it.
	/// </summary>
	public void CloseChooser(Transform t = null)
	{
		if(t == null)
		{
			t = UIButton.current.transform.parent;
		}
		if(t == null)
		{
			return;
		}
		if(t.Find("Pic") == null)
		{
			t = t.parent;
		}
		if(t.Find("Pic") == null)
		{
			return;
		}
		t.Find("Pic").gameObject.SetActive(true);
		t.Find("Name").gameObject.SetActive(true);
		t.Find("Button").gameObject.SetActive(true);
		Transform social = t.Find("Social");
		if(social != null)
		{
			// The buddy id is read from the name of the first child of ID, not from any text
			// component.
			string buddyId = t.Find("ID").GetChild(0).name;
			foreach(LeaderboardElement e in SyncManager.Buddies)
			{
				if(e.id.Equals(buddyId))
				{
					social.gameObject.SetActive(e.score > 0);
					break;
				}
			}
		}
		t.Find("C").gameObject.SetActive(false);
		t.Find("A").gameObject.SetActive(false);
		t.Find("Closer").gameObject.SetActive(false);
	}

	public void OpenDisclaimer()
	{
		foreach(Transform h in UIElements.Popups)
		{
			if(h != null)
			{
				Transform d = h.Find("Disclaimer");
				if(d != null)
				{
					d.gameObject.SetActive(true);
				}
			}
		}
	}
	public void CloseDisclaimer()
	{
		// The preference is written before hiding, so it is stored even when no popup has a
		// Disclaimer child.
		PlayerPrefs.SetInt("DisclaimerPopupPref", 1);
		foreach(Transform h in UIElements.Popups)
		{
			if(h != null)
			{
				Transform d = h.Find("Disclaimer");
				if(d != null)
				{
					d.gameObject.SetActive(false);
				}
			}
		}
	}
	public void DisclaimerDetails()
	{
		Application.OpenURL("http://www.google.com/policies/privacy/partners/");
	}
	/// <summary>
	/// True if either of the first two EndGame elements is active. EndGame must therefore hold at
	/// least two entries.
	/// </summary>
	public bool isInResult()
	{
		return UIElements.EndGame[0].gameObject.activeSelf || UIElements.EndGame[1].gameObject.activeSelf;
	}

	/// <summary>
	/// Pairs an id with an optional cancel delegate and text. The single-argument constructor
	/// leaves both null.
	/// </summary>
	public class Spinner
	{
		public int id;
		public EventDelegate cancel;
		public string text;
		public Spinner(int id)
		{
			this.id = id;
			this.cancel = null;
			this.text = null;
		}
		public Spinner(int id, EventDelegate cancel, string text)
		{
			this.id = id;
			this.cancel = cancel;
			this.text = text;
		}
	}

	/// <summary>
	/// The values are explicit and not sequential (GameSettings is 114, between 105 and 106). Cast
	/// them exactly and never rely on their order.
	/// </summary>
	public enum SubPage
	{
		None = -1,
		Singleplayer = 100,
		MultiPlayer = 101,
		Local = 102,
		Settings = 103,
		GeneralSettings = 104,
		GraphicSettings = 105,
		GameSettings = 114,
		Statistics = 106,
		Achievements = 107,
		Leaderboard = 108,
		Info = 109,
		MultiDetails = 111,
		Storie = 712
	}

	/// <summary>
	/// Checks each main menu for the first enabled LeaderboardPanel on its Scroll View. It waits in
	/// 0.1 s steps while that panel is loading, then shows spinners on the panel and its first
	/// AlsoFill. It then loads buddies and requests users for the player's own name, if MyScores
	/// has this leaderboard, plus each buddy whose score is above zero. AddOnce keeps each id to
	/// one entry.
	/// </summary>
	private IEnumerator UpdateLeaderboardsOnOpening()
	{
		for(int v = 0; v < UIElements.MainMenu.Length; v ++)
		{
			Transform lb = UIElements.MainMenu[v].Find("Leaderboards").Find("Leaderboard");
			LeaderboardPanel[] panels = lb.Find("Scroll View").GetComponents<LeaderboardPanel>();
			foreach(LeaderboardPanel pan in panels)
			{
				if(pan.enabled)
				{
					if(pan.AlsoFill != null && pan.AlsoFill.Count > 0)
					{
						while(pan.Loading)
						{
							yield return new WaitForSeconds(0.1f);
						}
						pan.ShowSpinner();
						pan.AlsoFill[0].ShowSpinner();
						// Fill global friends
						SocialManager.Instance.LoadBuddies(true, false, () =>
						{
							List<string> ids = new List<string>();
							if(LeaderboardsManager.MyScores.ContainsKey(pan.LeaderboardName))
							{
								ids.Add(SyncManager.MyUsername);
							}
							foreach(LeaderboardElement e in SyncManager.Buddies)
							{
								if(e.score > 0)
								{
									ids.AddOnce(e.id);
								}
							}
							pan.GetDataUsersOnce(ids);
						});
					}
					// This ends the whole coroutine, not just the loop for this menu. Once any
					// enabled panel is found, later menus are not visited, even if that panel had
					// no AlsoFill.
					yield break;
				}
			}
		}
	}
}
