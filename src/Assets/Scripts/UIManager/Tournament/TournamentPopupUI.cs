/*
 * Marks the tournament time slot held in UIManager.tournamentTime among the timesT buttons. The
 * matching one is scaled to 0.8, given the bottone_p sprites and force-pressed, while the rest get
 * scale 1, the bottone sprites and no press. Participate is enabled only for slots 0 to 2, so −1
 * leaves it disabled and no slot marked.
 */
using UnityEngine;

public class TournamentPopupUI : MonoBehaviour
{
    UIButton[] timesB;
    UISprite[] timesS;
    public Transform[] timesT;

    public UIButton participate;

    void Awake()
    {
        timesS = new UISprite[timesT.Length];
        timesB = new UIButton[timesT.Length];
        for (int i = 0; i < timesT.Length; i++)
        {
            timesS[i] = timesT[i].GetComponent<UISprite>();
            timesB[i] = timesT[i].GetComponent<UIButton>();
        }
    }

    void Start()
    {
        
    }

    public void RefreshUI()
    {
        // Awake has not run if the object was never active, so RefreshUI builds the caches itself;
        // a resized timesT also triggers a rebuild.
        if (timesB == null || timesB.Length != timesT.Length)
        {
            Awake();
        }

        participate.isEnabled = UIManager.tournamentTime >= 0 && UIManager.tournamentTime <= 2;

        for (int i = 0; i < timesT.Length; i++)
        {
            if (i == UIManager.tournamentTime)
            {
                timesT[i].localScale = new Vector3(0.8f, 0.8f, 0.8f);
                timesB[i].normalSprite = "bottone_p";
                timesB[i].hoverSprite = "bottone_p";
                timesB[i].disabledSprite = "bottone_p";
                timesS[i].spriteName = "bottone_p";
                PushableButton pb = timesB[i].GetComponent<PushableButton>();
                if (pb != null)
                {
                    pb.ForcePress(true);
                }
            }
            else
            {
                // Unmarked slots leave the timesS sprite name as it was.
                timesT[i].localScale = Vector3.one;
                timesB[i].normalSprite = "bottone";
                timesB[i].hoverSprite = "bottone";
                timesB[i].disabledSprite = "bottone";
                PushableButton pb = timesB[i].GetComponent<PushableButton>();
                if (pb != null)
                {
                    pb.ForcePress(false);
                }
            }
        }
    }
}
