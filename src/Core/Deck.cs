/*
 * Builds a match's 40-card deck, places its cards on screen and deals them to players and table. A
 * constructor creates the Card objects and orders them through Shuffle. Shuffle repeats its random
 * passes while NeedsReshuffle finds three RE in a checked four-card window. The constructor then
 * gives cards descending depths and asks every DeckCounter to reposition. Deal starts the _Deal
 * coroutine on MatchManager.Instance, which hands out cards round-robin through GiveCard, may lay
 * four cards on the table, and ends by calling MatchManager.NextTurn. The static dealing flag and
 * the PauseDeal field are checked at each wait, and LocalPosition and Rotation stay cached per
 * orientation until RefreshPosition clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using Daltebex;

public class Deck {
    public enum Decks {
        Napoletane,
        Francesi,
        Piacentine,
        Bergamasche,
        Sarde,
        Siciliane,
        Milanesi,
        Toscane,
        Trevisane,
        Bresciane,
        Romagnole
    }

    /// <summary>
    /// Static copy of the deck list taken by the match constructor and replaced on each such
    /// construction; cards later removed from _Cards stay in it.
    /// </summary>
    private static List<Card> _FullDeck = new List<Card>();
    /// <summary>
    /// Shared by all instances: true while _Deal runs, so a second Deal call returns at once; each
    /// constructor resets it.
    /// </summary>
    public static bool dealing = false;

    private List<Card> _Cards;
    private Dictionary<string, Vector3> _LocalPosition;
    private Dictionary<string, Quaternion> _Rotation;
    /// <summary>
    /// Seconds between dealing steps. Scopone always uses 0.05; otherwise the AnimationSpeed
    /// preference decides: 0 gives 0.4, 1 gives 0.3, 2 gives 0.15, -100 gives 0.01 and any other
    /// value 0.3. It is read at every wait, so a changed preference takes effect mid-deal.
    /// </summary>
    private float CardDealingDelay {
        get {
            if (MatchManager.CurrentMatch != null && MatchManager.CurrentMatch.Scopone) {
                return 0.05f;
            }
            switch (BetterPrefs.GetInt("AnimationSpeed", 1)) {
                case 0:
                    return 0.4f;
                case 1:
                    return 0.3f;
                case 2:
                    return 0.15f;
                case -100:
                    return 0.01f;
                default:
                    return 0.3f;
            }
        }
    }
    private int _Trump = -1;

    /// <summary>
    /// Initializes a new instance of the <see cref="Deck"/> class.
    /// </summary>
    public Deck() {
        // Cards built here have no positions or rotations, and no match is required, so
        // NeedsReshuffle falls back to its fixed windows.
        dealing = false;
        List<Card> cards = new List<Card>();
        for (int i = 0; i < 40; i++) {
            cards.Add(new Card(i));
        }
        _Cards = Shuffle(cards);
    }

    public Deck(GameObject cardPrefab, List<int> cards = null) {
        // Without a match or a prefab the constructor logs an error and returns with _Cards unset.
        if (MatchManager.CurrentMatch == null) {
            Debug.LogError("Match was not initialized.");
            return;
        }

        if (cardPrefab == null) {
            Debug.LogError("CardPrefab was null.");
            return;
        }
        Card.Prefab = cardPrefab;

        // A false SetTable makes the next deal lay four cards on the table; HighestDepth restarts
        // so that the first table card gets depth 2.
        SetTable = false;
        TableManager.HighestDepth = 1;
        dealing = false;
        if (cards == null) {
            List<Card> list = new List<Card>();
            for (int i = 0; i < 40; i++) {
                list.Add(new Card(i, LocalPosition, Rotation));
            }
            _Cards = Shuffle(list);

            // With 40 cards the first card gets depth 80 and the last gets 2, so index 0, the card
            // GiveCard takes next, has the highest depth.
            int depth = _Cards.Count * 2;
            foreach (Card c in _Cards) {
                for (int i = 0; i < c.manager.Count; i++) {
                    c.manager[i].depth = depth;
                }
                depth -= 2;
            }

            // Each counter refreshes this deck's position cache and places itself beside the deck.
            foreach (DeckCounter dc in DeckCounter.Instances) {
                dc.InitCounter(this);
            }

            _FullDeck = new List<Card>();
            _FullDeck.AddRange(_Cards);
        } else {
            _Cards = new List<Card>();
            // The given ids keep their order without shuffling, and DeckCounters are not
            // re-initialized here; depth starts from the still-empty list's count, so from zero,
            // and falls by two per card.
            int depth = _Cards.Count * 2;
            for (int i = 0; i < cards.Count; i++) {
                Card c = new Card(cards[i], LocalPosition, Rotation);
                _Cards.Add(c);
                for (int o = 0; o < c.manager.Count; o++) {
                    c.manager[o].depth = depth;
                }
                depth -= 2;
            }

            _FullDeck = new List<Card>();
            _FullDeck.AddRange(_Cards);
        }
    }

    public int CardsLeft => _Cards.Count;
    public List<Card> Cards => _Cards;
    public int Trump => _Trump;
    public static List<Card> FullDeck => _FullDeck;

    /// <summary>
    /// Clears both caches so that the next read of LocalPosition or Rotation recomputes them from
    /// the current panel layout and player count.
    /// </summary>
    public void RefreshPosition() {
        _LocalPosition = null;
        _Rotation = null;
    }

    public Dictionary<string, Vector3> LocalPosition {
        get {
            // Computed once per cache and keyed by orientation name; each position is taken in a
            // panel's local space plus that panel's own local position.
            if (_LocalPosition == null) {
                _LocalPosition = new Dictionary<string, Vector3>();

                if (MatchManager.CurrentMatch.NumberOfPlayers == 4) {
                    Transform tmp = TableManager.Static.Find(UIElements.Portrait);

                    Vector3[] sides = tmp.GetComponent<UIPanel>().GetSides(null);
                    float left = sides[0].x;
                    float down = sides[1].y;
                    float right = sides[2].x;
                    if (MatchManager.CurrentMatch.Scopone) {
                        right = right * 1.5f;
                    }
                    float heightp2 = tmp.Find("P2").Find("Sprite").GetComponent<UISprite>().GetSides(null)[2].y;
                    // Lerp with t = 1 returns its second argument, so x is right (1.5 times right
                    // in Scopone), while y lies 30% of the way from the P2 sprite's side to down.
                    Vector3 pos = tmp.localPosition + tmp.InverseTransformPoint(new Vector3(Mathf.Lerp(left, right, 1f), Mathf.Lerp(heightp2, down, 0.3f), 0f));
                    _LocalPosition.Add(UIElements.Portrait, pos);

                    tmp = TableManager.Static.Find(UIElements.Landscape);
                    sides = tmp.GetComponent<UIPanel>().GetSides(null);
                    left = sides[0].y;
                    right = sides[1].x;
                    if (MatchManager.CurrentMatch.Scopone) {
                        right = right * 1.5f;
                    }
                    down = sides[2].y;
                    float up = sides[3].x;
                    // For the landscape panel, x is right and y lies 80% of the way from left to
                    // down.
                    pos = tmp.localPosition + tmp.InverseTransformPoint(new Vector3(Mathf.Lerp(up, right, 1f), Mathf.Lerp(left, down, 0.8f), 0f));
                    _LocalPosition.Add(UIElements.Landscape, pos);
                } else {
                    Transform tmp = TableManager.Static.Find(UIElements.Portrait);

                    Vector3[] sides = tmp.GetComponent<UIPanel>().GetSides(null);
                    float left = sides[0].x;
                    float down = sides[1].y;
                    float right = sides[2].x;
                    float up = sides[3].y;

                    // With any other player count, the portrait deck sits at x = right, midway
                    // between up and down, raised by the portrait banner height.
                    Vector3 pos = tmp.localPosition + tmp.InverseTransformPoint(new Vector3(Mathf.Lerp(left, right, 1f), Mathf.Lerp(up, down, 0.5f), 0f)) + new Vector3(0, ScreenHelper.GetBannerHeight(ScreenHelper.ScreenOrientation.Portrait, false), 0);
                    _LocalPosition.Add(UIElements.Portrait, pos);

                    tmp = TableManager.Static.Find(UIElements.Landscape);
                    sides = tmp.GetComponent<UIPanel>().GetSides(null);
                    left = sides[0].y;
                    right = sides[1].x;
                    down = sides[2].y;
                    up = sides[3].x;
                    // For the landscape panel, x lies midway between up and right, y equals down,
                    // and the landscape banner height is added.
                    pos = tmp.localPosition + tmp.InverseTransformPoint(new Vector3(Mathf.Lerp(up, right, 0.5f), Mathf.Lerp(left, down, 1f), 0f)) + new Vector3(0, ScreenHelper.GetBannerHeight(ScreenHelper.ScreenOrientation.Landscape, false), 0);
                    _LocalPosition.Add(UIElements.Landscape, pos);
                }
            }
            return _LocalPosition;
        }
    }

    public Dictionary<string, Quaternion> Rotation {
        get {
            // Portrait is never rotated. Landscape turns 90° about z with four players and stays
            // unrotated with two or three. For any other count the landscape key is not added.
            if (_Rotation == null) {
                _Rotation = new Dictionary<string, Quaternion>();
                _Rotation.Add(UIElements.Portrait, Quaternion.identity);
                if (MatchManager.CurrentMatch.NumberOfPlayers == 4) {
                    _Rotation.Add(UIElements.Landscape, Quaternion.Euler(0, 0, 90f));
                } else if (MatchManager.CurrentMatch.NumberOfPlayers == 2 || MatchManager.CurrentMatch.NumberOfPlayers == 3) {
                    _Rotation.Add(UIElements.Landscape, Quaternion.identity);
                }
            }
            return _Rotation;
        }
    }

    /// <summary>
    /// Shuffle the specified cards and times.
    /// </summary>
    /// <param name="cards">Cards.</param>
    /// <param name="times">Times.</param>
    private List<Card> Shuffle(List<Card> cards, int times = 2) {
        // With null cards or a non-positive times, Shuffle returns null; the default is two
        // passes.
        if (cards == null || times <= 0) return null;
        List<Card> temp = new List<Card>();
        for (int i = 0; i < times; i++) {
            temp = new List<Card>();
            // Each pass moves a randomly chosen remaining card into a new list until the input is
            // empty, then continues with the new list.
            while (cards.Count > 0) {
                int rand = UnityEngine.Random.Range(0, cards.Count);
                temp.Add(cards[rand]);
                cards.RemoveAt(rand);
            }
            cards = temp;
        }
        // Extra passes repeat, with no limit, until no checked window holds three RE; temp always
        // ends equal to cards, since every pass finishes by assigning it.
        while (NeedsReshuffle(cards)) {
            temp = new List<Card>();
            while (cards.Count > 0) {
                int rand = UnityEngine.Random.Range(0, cards.Count);
                temp.Add(cards[rand]);
                cards.RemoveAt(rand);
            }
            cards = temp;
        }
        return temp;
    }

    /// <summary>
    /// Returns true if the given list needs a reshuffle. Ex: Three Re in the first four cards of any hand.
    /// </summary>
    /// <returns><c>true</c> if needs reshuffle the specified cards; otherwise, <c>false</c>.</returns>
    /// <param name="cards">Cards.</param>
    private bool NeedsReshuffle(List<Card> cards) {
        // With a match of N players the first window holds cards 3N to 3N+3, for example cards 12
        // to 15 with four players; with no match the windows are cards 6 to 9 and then 12 to 15.
        int start = MatchManager.CurrentMatch != null ? 3 * MatchManager.CurrentMatch.NumberOfPlayers : 6;
        int counter = 0;
        for (int i = start; i < start + 4; i++) {
            if (cards[i].card == Card.Value.RE) {
                counter++;
            }
        }
        if (counter >= 3) {
            return true;
        }
        start = MatchManager.CurrentMatch != null ? start : 12;
        counter = 0;
        for (int i = start; i < start + 4; i++) {
            if (cards[i].card == Card.Value.RE) {
                counter++;
            }
        }
        if (counter >= 3) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Deal the cards.
    /// </summary>
    public void Deal(int from = -1) {
        // Clears PauseDeal and runs _Deal across frames, so this returns at once; from names the
        // first player served, and -1 means the current dealer.
        PauseDeal = false;
        MonoBehaviour m = MatchManager.Instance;
        m.StartCoroutine(_Deal(from));
    }

    /// <summary>
    /// While false, the next _Deal outside Scopone lays four table cards and then sets it; Scopone
    /// sets it without laying any.
    /// </summary>
    public bool SetTable = false;
    /// <summary>
    /// While true, _Deal waits at each of its pause checks.
    /// </summary>
    public bool PauseDeal = false;
    /// <summary>
    /// Raised when a deal that lays no table cards leaves the deck empty, passing the player before
    /// the one served first.
    /// </summary>
    public delegate void DeckFinishedEvent(int lastTrumpTaker);
    public static event DeckFinishedEvent OnDeckFinished;

    private IEnumerator _Deal(int from) {
        // A deal already in progress wins; this call ends without dealing.
        if (dealing) {
            yield break;
        }

        dealing = true;

        int p = from;
        if (p == -1) {
            p = MatchManager.CurrentMatch.Dealer;
        }

        // Marks the player before the first receiver as the last to play.
        MatchManager.LastPlayed = MatchManager.PreviousPlayer(p);

        while (PauseDeal) {
            yield return 0;
        }
        if (MatchManager.CurrentMatch == null) {
            yield break;
        }
        // Cards already in hands stay on the moving layer during the deal; the pass after the
        // five-second wait releases them.
        foreach (Player pl in MatchManager.CurrentMatch.Players) {
            foreach (Card c in pl.Hand) {
                foreach (CardManager cm in c.manager) {
                    cm.ForceKeepOnMovingLayer = true;
                }
            }
        }

        // Scopone fills each hand to 10 cards, other games to 3.
        int number = MatchManager.CurrentMatch.Scopone ? 10 : 3;
        if (MatchManager.CurrentMatch.Scopone) {
            // Scopone regroups the deck so that each player gets the same cards as round-robin
            // dealing would give, but in ID order. With four players, positions 0, 4, 8 and onward
            // form one group; after sorting, that group's cards go back to those positions from
            // lowest to highest ID.
            List<List<Card>> groups = new List<List<Card>>();
            for (int i = 0; i < MatchManager.CurrentMatch.NumberOfPlayers; i++) {
                groups.Add(new List<Card>());
            }
            for (int i = 0; i < Cards.Count; i++) {
                groups[i % MatchManager.CurrentMatch.NumberOfPlayers].Add(Cards[i]);
            }
            foreach (List<Card> x in groups) {
                x.Sort(new Evaluation.CardSorterID());
            }
            int n = _Cards.Count;
            _Cards = new List<Card>();
            for (int i = 0; i < n; i++) {
                _Cards.Add(groups[i % MatchManager.CurrentMatch.NumberOfPlayers][0]);
                groups[i % MatchManager.CurrentMatch.NumberOfPlayers].RemoveAt(0);
            }
        }

        // Real time is used here, so the pause ignores Unity's time scale.
        float trr = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - trr < CardDealingDelay) {
            yield return 0;
        }
        while (PauseDeal) {
            yield return 0;
        }
        if (MatchManager.CurrentMatch == null) {
            yield break;
        }
        // Dealing starts from the first receiver's current hand size, and each round gives one
        // card to every player; for example four empty hands and a limit of 3 take 12 cards. The
        // loop stops early if the match ends.
        for (int j = MatchManager.CurrentMatch.Players[p].Hand.Count; j < number && MatchManager.CurrentMatch != null; j++) {
            for (int i = 0; MatchManager.CurrentMatch != null && i < MatchManager.CurrentMatch.NumberOfPlayers; i++) {
                GiveCard(p);
                p = MatchManager.NextPlayer(p);
                float tr = Time.realtimeSinceStartup;
                while (Time.realtimeSinceStartup - tr < CardDealingDelay) {
                    yield return 0;
                }
                while (PauseDeal) {
                    yield return 0;
                }
            }
        }

        while (PauseDeal) {
            yield return 0;
        }

        if (MatchManager.CurrentMatch == null) {
            yield break;
        }

        if (MatchManager.CurrentMatch.Scopone) {
            SetTable = true;
        }
        if (!SetTable) {
            int cardsToPut = 4;
            SetTable = true;
            // Each table card has two views to move, so the count starts at 8, and only the last
            // finished move clears dealing and calls NextTurn.
            int toMove = cardsToPut * 2;

            for (int i = 0; i < cardsToPut; i++) {
                Card c = Cards[0];
                // Each view goes to the table of its own orientation, read from its layer.
                Vector3[] positions = new Vector3[2] {
                    TableManager.Instances[OrientationManager.GetOrientationFromLayer(c.gameObject[0].layer)].CardPosition,
                    TableManager.Instances[OrientationManager.GetOrientationFromLayer(c.gameObject[1].layer)].CardPosition
                };

                // The card fills the first free table slot before leaving the deck, so the next
                // pass reads the following card at index 0.
                MatchManager.CurrentMatch.Table[MatchManager.CurrentMatch.GetFirstTablePosition()] = new TableCard(c, 0);
                Cards.RemoveAt(0);
                SoundManager.Play();

                // Each table card gets a new highest depth, so later cards cover earlier ones.
                int depth = ++TableManager.HighestDepth;
                for (int z = 0; z < c.manager.Count; z++) {
                    CardManager cm = c.manager[z];
                    cm.depth = depth;

                    List<Quaternion> rots = new List<Quaternion>();
                    // A random tilt between -5° and 5° is added when the RotateOnTable preference
                    // is on; landscape views also get the landscape rotation.
                    rots.Add(Quaternion.Euler(0, 0, (BetterPrefs.GetBool("RotateOnTable", true) ? UnityEngine.Random.Range(-5f, 5f) : 0f) + (OrientationManager.GetOrientationFromLayer(cm.gameObject.layer).Equals(UIElements.Landscape) ? OrientationManager.LandscapeRotation : 0f)));
                    cm.Move(positions[z], rots, true, new EventDelegate(() => {
                        if (--toMove == 0) {
                            dealing = false;
                            MatchManager.NextTurn();
                        }
                    }));
                }
                // Unlike the dealing waits, table waits use level time.
                float t = Time.timeSinceLevelLoad;
                while (Time.timeSinceLevelLoad - t < CardDealingDelay) {
                    yield return 0;
                }
                while (PauseDeal) {
                    yield return 0;
                }
                if (MatchManager.CurrentMatch == null) {
                    yield break;
                }
            }
        } else {
            // With no table cards to lay, the turn passes after twice the usual delay.
            float t = Time.timeSinceLevelLoad;
            while (Time.timeSinceLevelLoad - t < CardDealingDelay * 2) {
                yield return 0;
            }

            if (MatchManager.CurrentMatch == null) {
                yield break;
            }
            // The finish event only fires when the deck is empty and someone listens.
            if (CardsLeft == 0 && OnDeckFinished != null) {
                OnDeckFinished(MatchManager.PreviousPlayer(from == -1 ? MatchManager.CurrentMatch.Dealer : from));
            }
            dealing = false;
            MatchManager.NextTurn();
        }


        // After five real seconds, hand cards that have stopped moving leave the moving layer and
        // are reparented to their orientation's static table; cards still moving keep their state.
        float tt = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - tt < 5) {
            yield return 0;
        }
        if (MatchManager.CurrentMatch == null) {
            yield break;
        }
        foreach (Player pl in MatchManager.CurrentMatch.Players) {
            foreach (Card c in pl.Hand) {
                foreach (CardManager cm in c.manager) {
                    if (!cm.moving) {
                        cm.ForceKeepOnMovingLayer = false;
                        cm.transform.parent = TableManager.Static.Find(OrientationManager.GetOrientationFromLayer(cm.gameObject.layer));
                        cm.RefreshParent();
                    }
                }
            }
        }
    }

    public void GiveCard(int p) {
        // Takes the top card, index 0. In Scopone both views of the card stay on the moving layer,
        // and the card joins the hand with the Scopone flag.
        Card bestia = Cards[0];
        Cards.RemoveAt(0);
        if (MatchManager.CurrentMatch.Scopone) {
            bestia.manager[0].ForceKeepOnMovingLayer = true;
            bestia.manager[1].ForceKeepOnMovingLayer = true;
        }
        MatchManager.CurrentMatch.Players[p].AddToHand(bestia, MatchManager.CurrentMatch.Scopone);
    }
}
