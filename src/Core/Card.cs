/*
 * Models a card from its numeric id and, when given layout data, also builds its on-screen
 * objects. The id alone fixes suit, face value, a value-major index and primiera points. The
 * layout constructor adds a Prefab instance under each orientation's table object and shows it
 * face down with the saved deck's atlas. Sizes and scale live in static dictionaries keyed by
 * orientation name and are filled by RefreshCardSize.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Una delle 40 carte italiane: globalID = seme * 10 + (valore - 1), il seme 2 e' denari (26 settebello, 29 re bello).
/// Con posizioni e rotazioni ha un oggetto per orientamento: [0] Portrait, [1] Landscape
/// </summary>
public class Card
{
    public enum Value { ASSO = 1, DUE, TRE, QUATTRO, CINQUE, SEI, SETTE, FANTE, CAVALLO, RE }

    public const int DENARI = 2;
    /// <summary>
    /// Indexed by face value minus one; Team compares these to pick each suit's best card.
    /// </summary>
    static readonly int[] PrimieraPoints = { 16, 12, 13, 14, 15, 18, 21, 10, 10, 10 };
    static readonly string[] Orientations = { UIElements.Portrait, UIElements.Landscape };

    public static GameObject Prefab;
    public static Dictionary<string, float> Scale = new Dictionary<string, float>();
    public static Dictionary<string, Vector2> PureSize = new Dictionary<string, Vector2>();
    public static Dictionary<string, Vector2> InsideSize = new Dictionary<string, Vector2>();
    public static Dictionary<string, Vector2> CardSize = new Dictionary<string, Vector2>();

    public int globalID;
    public int cardID;
    public int suitID;
    public int value;
    public Value card;
    public int points;
    public int player = -1;
    public List<GameObject> gameObject = new List<GameObject>();
    public List<Transform> transform = new List<Transform>();
    public List<CardManager> manager = new List<CardManager>();

    public Card(int globalID)
    {
        this.globalID = globalID;
        suitID = globalID / 10;
        value = globalID % 10 + 1;
        card = (Value)value;
        // Example: id 5 gives suit 0, value 6, cardID 20 and 18 points; cardID counts by value
        // first, then suit.
        cardID = (value - 1) * 4 + suitID;
        // Ids from 0 up keep value in 1 to 10; an id such as -1 gives value 0, and this lookup
        // throws.
        points = PrimieraPoints[value - 1];
    }

    public Card(int globalID, Dictionary<string, Vector3> localPosition, Dictionary<string, Quaternion> rotation) : this(globalID)
    {
        // Sizes are computed on the first card built with layout, so Scale has entries before it
        // is read below.
        if (CardSize.Count == 0)
        {
            RefreshCardSize();
        }
        UIAtlas atlas = UIManager.GetAtlas(BetterPrefs.GetString("Deck", "Napoletane"));
        foreach (string o in Orientations)
        {
            GameObject go = NGUITools.AddChild(TableManager.Static.Find(o).gameObject, Prefab);
            go.name = globalID.ToString();
            go.tag = "Card";
            NGUITools.SetLayer(go, LayerMask.NameToLayer(o));
            Transform t = go.transform;
            // Both dictionaries need an entry for each orientation name, or these lookups throw.
            t.localPosition = localPosition[o];
            t.localRotation = rotation[o] * Quaternion.Euler(0, 180, 0);
            t.localScale = new Vector3(Scale[o], Scale[o], 1);
            CardManager cm = go.GetComponent<CardManager>();
            cm.Front.atlas = atlas;
            cm.SetSprite(globalID);
            cm.Front.enabled = false;
            cm.Back.spriteName = "b";
            gameObject.Add(go);
            transform.Add(t);
            manager.Add(cm);
        }
    }

    public static bool ListContainsID(List<Card> cards, int globalID)
    {
        // A null list counts as not containing the id.
        return cards != null && cards.Exists(c => c.globalID == globalID);
    }

    /// <summary>
    /// Dimensioni della carta (intera e disegno interno) dal prefab del mazzo, e la scala delle carte sul tavolo
    /// </summary>
    public static void RefreshCardSize()
    {
        GameObject prefab = Prefab != null ? Prefab : DeckSelection.SelectedDeckPrefab;
        // Size uses the named child's widget size, or the given default when the prefab, child or
        // widget is missing.
        Vector2 pure = Size(prefab, "Back", new Vector2(174, 280));
        Vector2 inside = Size(prefab, "Front", new Vector2(136, 226));
        foreach (string o in Orientations)
        {
            Scale[o] = 0.72f;
            PureSize[o] = pure;
            InsideSize[o] = inside;
            // Example: a 174 by 280 back at scale 0.72 gives 125.28 by 201.6.
            CardSize[o] = new Vector2(pure.x * Scale[o], pure.y * Scale[o]);
        }
    }

    static Vector2 Size(GameObject prefab, string child, Vector2 fallback)
    {
        Transform t = prefab != null ? prefab.transform.Find(child) : null;
        UIWidget w = t != null ? t.GetComponent<UIWidget>() : null;
        return w != null ? new Vector2(w.width, w.height) : fallback;
    }
}
