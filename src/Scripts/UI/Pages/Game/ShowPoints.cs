/*
 * Shows team points in up to three slot objects during a single-player match when the ShowPoints
 * preference is on, and hides the slots otherwise. Awake caches the UILabel under each slot's
 * child named Label. Update runs every frame: it picks which slots are visible from the player
 * count and rewrites their text from the teams' Points.
 */
using System;
using UnityEngine;

public class ShowPoints : MonoBehaviour
{
    UILabel P1l;
    public GameObject P1;
    UILabel P2l;
    public GameObject P2;
    UILabel P3l;
    public GameObject P3;

    void Awake()
    {
        // If any slot is unassigned, the whole object is deactivated, so Update never runs and the
        // later unguarded uses of P1, P2, P3 and their labels are never reached.
        if ((P1 == null) || (P2 == null) || (P3 == null))
        {
            base.gameObject.SetActive(false);
        }
        else
        {
            this.P1l = this.P1.transform.Find("Label").GetComponent<UILabel>();
            this.P2l = this.P2.transform.Find("Label").GetComponent<UILabel>();
            this.P3l = this.P3.transform.Find("Label").GetComponent<UILabel>();
        }
    }

    /// <summary>
    /// Deactivates only the slots that are currently active; the activeSelf checks here and in
    /// Update avoid calling SetActive every frame when nothing has changed.
    /// </summary>
    void HideAll()
    {
        if (this.P1.activeSelf)
        {
            this.P1.SetActive(false);
        }
        if (this.P2.activeSelf)
        {
            this.P2.SetActive(false);
        }
        if (this.P3.activeSelf)
        {
            this.P3.SetActive(false);
        }
    }

    void Update()
    {
        // Everything is hidden unless there is a current match with a Players list, the ShowPoints
        // preference is true and the match type is SinglePlayer.
        if (!(((MatchManager.CurrentMatch != null) && (MatchManager.CurrentMatch.Players != null)) && (BetterPrefs.GetBool("ShowPoints", false) && ((MatchManager.CurrentMatch == null) || (MatchManager.CurrentMatch.Type == MatchManager.Type.SinglePlayer)))))
        {
            this.HideAll();
            return;
        }
        // Two players use the outer slots: team 0 goes in P1 and team 1 in P3, with P2 hidden. Any
        // player count other than 2, 3 or 4 leaves the slots as they were on the previous frame.
        if (MatchManager.CurrentMatch.NumberOfPlayers == 2)
        {
            if ((MatchManager.CurrentMatch.Teams[0] == null) || (MatchManager.CurrentMatch.Teams[1] == null))
            {
                this.HideAll();
            }
            else
            {
                if (!this.P1.activeSelf)
                {
                    this.P1.SetActive(true);
                }
                if (!this.P3.activeSelf)
                {
                    this.P3.SetActive(true);
                }
                if (this.P2.activeSelf)
                {
                    this.P2.SetActive(false);
                }
                this.P1l.text = MatchManager.CurrentMatch.Teams[0].Points.ToString();
                this.P3l.text = MatchManager.CurrentMatch.Teams[1].Points.ToString();
            }
        }
        else if (MatchManager.CurrentMatch.NumberOfPlayers == 3)
        {
            if (((MatchManager.CurrentMatch.Teams[0] == null) || (MatchManager.CurrentMatch.Teams[1] == null)) || (MatchManager.CurrentMatch.Teams[2] == null))
            {
                this.HideAll();
            }
            else
            {
                if (!this.P1.activeSelf)
                {
                    this.P1.SetActive(true);
                }
                if (!this.P2.activeSelf)
                {
                    this.P2.SetActive(true);
                }
                if (!this.P3.activeSelf)
                {
                    this.P3.SetActive(true);
                }
                this.P1l.text = MatchManager.CurrentMatch.Teams[0].Points.ToString();
                this.P2l.text = MatchManager.CurrentMatch.Teams[1].Points.ToString();
                this.P3l.text = MatchManager.CurrentMatch.Teams[2].Points.ToString();
            }
        }
        else if (MatchManager.CurrentMatch.NumberOfPlayers == 4)
        {
            // With four players only teams 0 and 1 are checked and shown, in P1 and P2, and P3 is
            // hidden.
            if ((MatchManager.CurrentMatch.Teams[0] == null) || (MatchManager.CurrentMatch.Teams[1] == null))
            {
                this.HideAll();
            }
            else
            {
                if (!this.P1.activeSelf)
                {
                    this.P1.SetActive(true);
                }
                if (!this.P2.activeSelf)
                {
                    this.P2.SetActive(true);
                }
                if (this.P3.activeSelf)
                {
                    this.P3.SetActive(false);
                }
                this.P1l.text = MatchManager.CurrentMatch.Teams[0].Points.ToString();
                this.P2l.text = MatchManager.CurrentMatch.Teams[1].Points.ToString();
            }
        }
    }
}
