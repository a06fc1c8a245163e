/*
 * Fills a tournament panel of one type. Each instance joins the static Instances list; Start waits
 * for TournamentsManager data, then picks the active or last tournament of its type and the
 * player's data for that leaderboard. FillUI starts a coroutine on UIManager that repeats this
 * lookup for instances matching the current sub-page and calls _FillUI to write the labels,
 * cockades and next-start text. GotDataCallback and SetLogoActive show or hide a nearby Label
 * object by entry count and layer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class TournamentUI : MonoBehaviour
{
    public TournamentType type;

    public GameObject Main;

    public GameObject Tournament;

    public GameObject[] Cockades;

    public UILabel description;

    public UILabel details;

    public UILabel dates;

    public UILabel nextStart;

    public GameObject active;

    Tournament tournament;

    MyTournamentData myData;

    public LeaderboardPanel leaderboard;

    public static List<TournamentUI> Instances = null;

    void Awake()
    {
        if (Instances == null)
        {
            Instances = new List<TournamentUI>();
        }
        Instances.Add(this);

        // playersLogo is a Label next to this object, or else a Label one level higher.
        Transform t = transform.parent.Find("Label");
        if (t == null)
        {
            t = transform.parent.parent.Find("Label");
        }
        playersLogo = t.gameObject;
    }

    IEnumerator Start()
    {
        while (!TournamentsManager.GotTournamentData)
        {
            yield return new WaitForEndOfFrame();
        }

        // Start only loads state; the labels are written by FillUI.
        tournament = TournamentsManager.GetActiveOrLastTournament(type);
        if (tournament != null)
        {
            // myData stays null when the player has no entry for this leaderboard, and _FillUI
            // then hides every cockade.
            if (TournamentsManager.myTournamentsData.ContainsKey(tournament.leaderboardID))
            {
                myData = TournamentsManager.myTournamentsData[tournament.leaderboardID];
            }
            else
            {
                myData = null;
            }
        }
    }

    void OnDestroy()
    {
        Instances.Remove(this);
    }

    public static void FillUI(Tournament t = null)
    {
        BetterMonoBehaviour<TournamentsManager>.Instance.Log("Fill UI");
        BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(__FillUI(t));
    }

    /// <summary>
    /// Waits for data, then refreshes only instances whose type matches the current sub-page; the
    /// others keep their old tournament until a later call. A non-null t is assigned to every
    /// matching instance without checking t's own type.
    /// </summary>
    static IEnumerator __FillUI(Tournament t)
    {
        while (!TournamentsManager.GotTournamentData)
        {
            yield return new WaitForEndOfFrame();
        }

        foreach (TournamentUI u in Instances)
        {
            if (
                (UIManager.CurrentSubPage == UIManager.SubPage.Singleplayer && u.type == TournamentType.SinglePlayer) ||
                (UIManager.CurrentSubPage == UIManager.SubPage.MultiPlayer && u.type == TournamentType.Multiplayer)
                )
            {
                if (t != null)
                {
                    u.tournament = t;
                }
                else
                {
                    u.tournament = TournamentsManager.GetActiveOrLastTournament(u.type);
                }

                if (u.tournament != null)
                {
                    if (TournamentsManager.myTournamentsData.ContainsKey(u.tournament.leaderboardID))
                    {
                        u.myData = TournamentsManager.myTournamentsData[u.tournament.leaderboardID];
                    }
                    else
                    {
                        u.myData = null;
                    }
                    u._FillUI();
                }
            }
        }
    }

    public void GotDataCallback(int elements)
    {
        // Three or fewer entries show the logo in portrait, while 5 entries, for example, hide it.
        // The value is stored even when stopShowT holds back applying it.
        logoActive = elements <= 3;

        if(!UIManager.Instance.stopShowT)
        {
            SetLogoActive();
        }
    }

    bool logoActive = true;

    GameObject playersLogo;

    /// <summary>
    /// force wins; otherwise the portrait layer uses logoActive and any other layer shows the logo.
    /// </summary>
    public void SetLogoActive(bool? force = null)
    {
        if (playersLogo != null)
        {
            if (force != null)
            {
                playersLogo.SetActive(force.Value);
            }
            else if (gameObject.layer == OrientationManager.PortraitLayer)
            {
                playersLogo.SetActive(this.logoActive);
            }
            else
            {
                playersLogo.SetActive(true);
            }
        }
    }

    void _FillUI()
    {
        if (tournament == null)
        {
            return;
        }

        if (description != null)
        {
            description.text = tournament.description;
        }

        if (dates != null)
        {
            // In a custom format '/' is the culture's date separator, so the output follows the
            // current culture.
            dates.text = tournament.start.ToString("dd/MM/yyyy") + " - " + tournament.end.ToString("dd/MM/yyyy");
        }

        if (active != null)
        {
            active.SetActive(TournamentsManager.IsExpired(tournament));
        }

        if (myData != null)
        {
            if (details != null)
            {
                details.text = LocalizationManager.GetString("torneo_giocatori") + " " + tournament.number;
            }

            if (Cockades != null)
            {
                for (int i = 0; i < Cockades.Length; i++)
                {
                    // Cockade i shows only when i equals number − 2 and IsRightTime holds, so
                    // number 4 lights Cockades[2]; numbers below 2 or past the array light none.
                    Cockades[i].SetActive(i == tournament.number - 2 && TournamentsManager.IsRightTime(tournament));
                }
            }
        }
        else
        {
            if (details != null)
            {
                details.text = LocalizationManager.GetString("torneo_giocatori") + " " + tournament.number;
            }

            if (Cockades != null)
            {
                for (int i = 0; i < Cockades.Length; i++)
                {
                    Cockades[i].SetActive(false); 
                }
            }
        }

        //NEXT TOURNAMENT
        if (nextStart == null || nextStart.gameObject == null)
        {
            return;
        }

        // The next-start label shows only when IsExpired is true and GetNextTournament finds one
        // of the same type; portrait puts the date on a new line.
        if (!TournamentsManager.IsExpired(tournament))
        {
            nextStart.gameObject.SetActive(false);
            return;
        }

        Tournament n = TournamentsManager.GetNextTournament(tournament.type);
        if (n == null)
        {
            nextStart.gameObject.SetActive(false);
            return;
        }
        if (nextStart.gameObject.layer == OrientationManager.PortraitLayer)
        {
            nextStart.text = LocalizationManager.GetString("nextStart") + "\n" + n.start.ToString("dd/MM/yyyy");
        }
        else
        {
            nextStart.text = LocalizationManager.GetString("nextStart") + " " + n.start.ToString("dd/MM/yyyy");
        }
        nextStart.gameObject.SetActive(true);
    }

    /// <summary>
    /// Maps timeFrame 0–2 to fixed hour ranges and any other value to placeholders; needs myData to
    /// be non-null.
    /// </summary>
    string TimeFrame()
    {
        if (myData.timeFrame == 0)
        {
            return "07:00 - 14:00";
        }
        else if (myData.timeFrame == 1)
        {
            return "12:00 - 19:00";
        }
        else if (myData.timeFrame == 2)
        {
            return "17:00 - 24:00";
        }
        return "--:-- - --:--";
    }
}
