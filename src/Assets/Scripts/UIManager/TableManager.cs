/*
 * Holds one orientation's table layout. Awake registers the instance in Instances under its
 * Orientation and finds the seat anchors P1–P4 under a child of TablePanel named after it.
 * SetPlayerIndicators and SetTable build turn indicators and PlayerPosition records for a player
 * count, and RefreshPlayerIndicators lights the one for MatchManager.CurrentTurn. PlayerPosition
 * values stay cached until RefreshPositions, while Center and TableCenter are cached for the
 * instance's lifetime; CardPosition uses them to place a card.
 */
using System.Collections.Generic;
using UnityEngine;

public class TableManager : MonoBehaviour
{
    public Transform TablePanel;

    public Transform MovingPanel;

    public Transform InterfacePanel;

    public UISprite Overlay;

    /// <summary>
    /// Keyed by Orientation; Dictionary.Add throws if two live instances share one.
    /// </summary>
    public static Dictionary<string, TableManager> Instances;

    public string Orientation;

    /// <summary>
    /// Static and NonStatic are shared by all instances and reassigned by each Awake, so they hold
    /// the panels of the instance that woke last. Center, TableCenter, TableSides and
    /// PlayerPosition all resolve through Static.
    /// </summary>
    public static Transform Static;

    public static Transform NonStatic;

    [System.NonSerialized]
    public Transform P1;

    [System.NonSerialized]
    public Transform P2;

    [System.NonSerialized]
    public Transform P3;

    [System.NonSerialized]
    public Transform P4;

    /// <summary>
    /// One pair per player index: [0] is the anchor's own sprite and [1] its child named Sprite.
    /// </summary>
    [System.NonSerialized]
    public UISprite[][] PlayerIndicators;

    [System.NonSerialized]
    public PlayerPosition[] PlayersPositions;

    public static int HighestDepth = 1;
    [System.NonSerialized]
    public UISprite OverlaySprite;

	public static Transform UIRoot;

	void Awake()
    {
		// With a panel missing, the instance is neither registered nor given anchors, and P1–P4
		// stay null.
		if (TablePanel == null || MovingPanel == null || InterfacePanel == null)
        {
            Debug.LogError("parameters error");
            return;
        }

        if (Instances == null)
        {
            Instances = new Dictionary<string, TableManager>();
        }
        
        Instances.Add(Orientation, this);

		UIRoot = UIElements.UIRoot;

        Static = TablePanel;
        NonStatic = MovingPanel;

        OverlaySprite = Overlay;

        P1 = TablePanel.Find(Orientation).Find("P1");
        P2 = TablePanel.Find(Orientation).Find("P2");
        P3 = TablePanel.Find(Orientation).Find("P3");
        P4 = TablePanel.Find(Orientation).Find("P4");
    }

	void OnDestroy()
    {
        if (Instances.ContainsKey(Orientation))
        {
            Instances.Remove(Orientation);
        }
    }

    public static void SetOverlaySprite(bool enable)
    {
        foreach (var kvp in Instances)
        {
            if (kvp.Value != null)
            {
                kvp.Value.Overlay.enabled = enable;
            }
        }
    }

    /// <summary>
    /// Indicator i stands for turn i, so with two players turn 1 lights P3, the anchor
    /// SetPlayerIndicators put at index 1. With no match, or a turn outside 0 to NumberOfPlayers −
    /// 1, all indicators go off; before SetPlayerIndicators has run it does nothing.
    /// </summary>
    public void RefreshPlayerIndicators()
    {
        if (PlayerIndicators == null)
        {
            return;
        }

        if (MatchManager.CurrentMatch == null)
        {
            foreach (UISprite[] t in PlayerIndicators)
            {
                t[0].spriteName = "turno_off";
                t[1].spriteName = "turno_off";
            }
            return;
        }

        if (MatchManager.CurrentTurn < 0 || MatchManager.CurrentTurn >= MatchManager.CurrentMatch.NumberOfPlayers)
        {
            foreach (UISprite[] t in PlayerIndicators)
            {
                t[0].spriteName = "turno_off";
                t[1].spriteName = "turno_off";
            }
            return;
        }

        for (int i = 0; i < PlayerIndicators.Length; i++)
        {
            if (i == MatchManager.CurrentTurn)
            {
                PlayerIndicators[i][0].spriteName = "turno_on";
                PlayerIndicators[i][1].spriteName = "turno_on";
            }
            else
            {
                PlayerIndicators[i][0].spriteName = "turno_off";
                PlayerIndicators[i][1].spriteName = "turno_off";
            }
        }
    }

    /// <summary>
    /// mainP must carry a UISprite and have a child named Sprite that carries another.
    /// </summary>
    private void SetPI(int index, Transform mainP)
    {
        PlayerIndicators[index] = new UISprite[2];

        PlayerIndicators[index][0] = mainP.GetComponent<UISprite>();

        PlayerIndicators[index][1] = mainP.Find("Sprite").GetComponent<UISprite>();
    }

    private Transform _Center;

    /// <summary>
    /// Found under Static on first read and never cleared.
    /// </summary>
    public Transform Center
    {
        get
        {
            if (_Center == null)
            {
                _Center = Static.Find(Orientation).Find("Center");
            }
            return _Center;
        }
    }

    /// <summary>
    /// Two players take the opposite anchors P1 and P3, three leave P4 hidden, and four use all.
    /// Any other count leaves the entries null and the anchors' active state untouched.
    /// </summary>
    public void SetPlayerIndicators(int players)
    {
        PlayerIndicators = new UISprite[players][];

        if (players == 2)
        {
            P1.gameObject.SetActive(true);
            P2.gameObject.SetActive(false);
            P3.gameObject.SetActive(true);
            P4.gameObject.SetActive(false);
            SetPI(0, P1);
            SetPI(1, P3);
        }
        else if (players == 3)
        {
            P1.gameObject.SetActive(true);
            P2.gameObject.SetActive(true);
            P3.gameObject.SetActive(true);
            P4.gameObject.SetActive(false);
            SetPI(0, P1);
            SetPI(1, P2);
            SetPI(2, P3);
        }
        else if (players == 4)
        {
            P1.gameObject.SetActive(true);
            P2.gameObject.SetActive(true);
            P3.gameObject.SetActive(true);
            P4.gameObject.SetActive(true);
            SetPI(0, P1);
            SetPI(1, P2);
            SetPI(2, P3);
            SetPI(3, P4);
        }
    }

    /// <summary>
    /// Uses the same index-to-anchor mapping as SetPlayerIndicators, through the PlayerPosition
    /// constructor; earlier records and their caches are discarded.
    /// </summary>
    public void SetTable(int players)
    {
        PlayersPositions = new PlayerPosition[players];
        for (int i = 0; i < PlayersPositions.Length; i++)
        {
            PlayersPositions[i] = new PlayerPosition(Orientation, i, players);
        }
    }

    /// <summary>
    /// Call after the anchors move; until then each PlayerPosition returns the values it cached
    /// earlier.
    /// </summary>
    public void RefreshPositions()
    {
        if (PlayersPositions == null)
        {
            return;
        }

        foreach (PlayerPosition t in PlayersPositions)
        {
            t.Refresh();
        }
    }

    public class PlayerPosition
    {
        public Transform P;

        public PlayerPosition(string orientation, int index, int total)
        {
            // Seat index i maps to P(i+1) for three or more players; with two, 0 goes to P1 and 1
            // to P3. A total below 2 leaves P null.
            if (total > 2)
            {
                P = Static.Find(orientation).Find("P" + (index + 1));
            }
            else if (total == 2)
            {
                P = Static.Find(orientation).Find("P" + (index == 0 ? 1 : 3));
            }
        }

        Vector3? _Position;

        public Vector3 Position
        {
            get
            {
                if (_Position == null)
                {
                    // World position, captured on first read and kept until Refresh.
                    _Position = P.position;
                }
                return (_Position.Value);
            }
        }

        Vector3? _LocalPosition;

        public Vector3 LocalPosition
        {
            get
            {
                if (_LocalPosition == null)
                {
                    _LocalPosition = P.localPosition;
                }
                return (_LocalPosition.Value);
            }
        }

        Quaternion? _Rotation;

        public Quaternion Rotation
        {
            get
            {
                if (_Rotation == null)
                {
                    // Quaternion products depend on order: the anchor's rotation, then its
                    // Rotation child's, then its parent's.
                    _Rotation = P.localRotation * P.Find("Rotation").localRotation * P.parent.localRotation;
                }
                return (_Rotation.Value);
            }
        }

        public void Refresh()
        {
            _Position = null;
            _LocalPosition = null;
            _Rotation = null;
        }

        /// <summary>
        /// Checks only the name's last character, so it is true for P1 and P3.
        /// </summary>
        public bool IsVertical()
        {
            return P.name.EndsWith("1") || P.name.EndsWith("3");
        }

        /// <summary>
        /// The name's last digit picks a direction: 1 is +x, 3 is −x, 4 is +y and 2 is −y. For
        /// example, displacement 10 on P3 gives (−10, 0, 0); other names give zero.
        /// </summary>
        public Vector3 DisplacementVector(float displacement)
        {
            if (P.name.EndsWith("1"))
            {
                return new Vector3(displacement, 0f);
            }
            else if (P.name.EndsWith("4"))
            {
                return new Vector3(0f, displacement);
            }
            else if (P.name.EndsWith("3"))
            {
                return new Vector3(-displacement, 0f);
            }
            else if (P.name.EndsWith("2"))
            {
                return new Vector3(0f, -displacement);
            }
            return Vector3.zero;
        }
    }

    Vector3? _TableCenter;

    public Vector3 TableCenter
    {
        get
        {
            if (_TableCenter == null)
            {
                Transform center = Static.Find(Orientation).Find("Center");
                _TableCenter = center.localPosition;
            }
            return _TableCenter.Value;
        }
    }

    float[] _TableSides;

    public float[] TableSides
    {
        get
        {
            // Unlike the cached properties, this is recomputed on every read and returns a new
            // array each time.
            _TableSides = new float[4];

            Transform center = Static.Find(Orientation).Find("Center");
            UIWidget w = center.GetComponent<UIWidget>();
            // r holds the widget's side midpoints as left, top, right, bottom. Portrait reads x
            // for left/right and y for up/down; landscape swaps the axes.
            Vector3[] r = w.GetSides(null);
            float left, up, right, down;
            if (OrientationManager.GetLayerFromOrientation(Orientation) == OrientationManager.PortraitLayer)
            {
                left = r[0].x;
                up = r[1].y;
                right = r[2].x;
                down = r[3].y;
            }
            else
            {
                left = r[0].y;
                up = r[1].x;
                right = r[2].y;
                down = r[3].x;
            }

            _TableSides[0] = left;
            _TableSides[1] = up;
            _TableSides[2] = right;
            _TableSides[3] = down;

            return _TableSides;
        }
    }

    /// <summary>
    /// The lerped point between the table sides is converted into Center's local space and offset
    /// by TableCenter; with no match the result is zero.
    /// </summary>
    public Vector3 CardPosition
    {
        get
        {
            if (MatchManager.CurrentMatch == null)
            {
                return Vector3.zero;
            }

            int firstTablePosition = MatchManager.CurrentMatch.GetFirstTablePosition();

            if (Orientation.Equals(UIElements.Portrait))
            {
                // Portrait lays cards in rows of four by fp = firstTablePosition. fp 0–3 sit at
                // height 0.5 with across fraction (fp+1)%5/5, giving 0.2 to 0.8; fp 4–7 sit at
                // 0.25 with (fp+2)%5/5; fp 8–11 sit at 0.75 with (fp+3)%5/5; later cards get a
                // random spot. For example, fp 5 gives 7%5/5 = 0.4 across on the 0.25 row.
                if (firstTablePosition + 1 <= 4)
                {
                    return TableCenter + Center.InverseTransformPoint(new Vector3(Mathf.Lerp(TableSides[0], TableSides[2], (firstTablePosition + 1) % 5 / 5f), Mathf.Lerp(TableSides[3], TableSides[1], 0.5f), 0f));
                }
                else if (firstTablePosition + 1 <= 8)
                {
                    return TableCenter + Center.InverseTransformPoint(new Vector3(Mathf.Lerp(TableSides[0], TableSides[2], (firstTablePosition + 2) % 5 / 5f), Mathf.Lerp(TableSides[3], TableSides[1], 0.25f), 0f));
                }
                else if (firstTablePosition + 1 <= 12)
                {
                    return TableCenter + Center.InverseTransformPoint(new Vector3(Mathf.Lerp(TableSides[0], TableSides[2], (firstTablePosition + 3) % 5 / 5f), Mathf.Lerp(TableSides[3], TableSides[1], 0.75f), 0f));
                }
                else
                {
                    return TableCenter + Center.InverseTransformPoint(new Vector3(Mathf.Lerp(TableSides[0], TableSides[2], UnityEngine.Random.Range(0.2f, 0.8f)), Mathf.Lerp(TableSides[3], TableSides[1], UnityEngine.Random.Range(0.25f, 0.75f)), 0f));
                }
            }
            else
            {
                // Landscape puts fp below 9 on one row midway between down and up, and later cards
                // on random spots.
                if (firstTablePosition < 9)
                {
                    // x fans out from the middle: fp 0 to 8 give x = 4, 5, 3, 6, 2, 7, 1, 8, 0, so
                    // (x+1)%10/10 runs 0.5, 0.6, 0.4, 0.7, 0.3, 0.8, 0.2, 0.9, 0.1. For example,
                    // fp 3 is odd, so x = 4 + 3 − 1 = 6.
                    int x = 4 + firstTablePosition + (((firstTablePosition + 1) % 2 == 0) ? -1 * (firstTablePosition / 2) : -3 * (firstTablePosition / 2));
                    return TableCenter + Center.InverseTransformPoint(new Vector3(Mathf.Lerp(TableSides[3], TableSides[1], 0.5f), Mathf.Lerp(TableSides[0], TableSides[2], (x + 1) % 10 / 10f), 0f));
                }
                else
                {
                    return TableCenter + Center.InverseTransformPoint(new Vector3(Mathf.Lerp(TableSides[3], TableSides[1], UnityEngine.Random.Range(0.25f, 0.75f)), Mathf.Lerp(TableSides[0], TableSides[2], UnityEngine.Random.Range(0.2f, 0.8f)), 0f));
                }
            }
        }
    }

}
