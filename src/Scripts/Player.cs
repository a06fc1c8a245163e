/*
 * Models one seat at the card table: the cards in hand, the cards taken, a memory of seen cards,
 * and the animations that move cards between hand, table and the taken pile. For the local player,
 * SendPlayerMove asks Evaluation for the capture options, starts the card toward the table and
 * sends the move through MatchManager. PlayCard applies a move: it records the card, animates it,
 * takes it out of the hand, and then either advances the turn or hands the captured cards to
 * TakeCards. TakeCards may first gather the captured cards onto the played card, then clears them
 * from the match table, updates team points, raises the events, flies the cards to the pile and
 * calls MatchManager.NextTurn. Several fields link calls: RemoveFromHand writes lastPlayedCard for
 * the next AddToHand, lastSentCard ties SendPlayerMove to PlayCard, and
 * currentCard/currentPossibilities carry a pending choice from CreatePossibilityChooser to
 * SelectedPossibility.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Daltebex;

/// <summary>
/// Plain C# class, not a MonoBehaviour, so every coroutine it needs is started on UIManager,
/// MatchManager or TableManager instances.
/// </summary>
public class Player
{
    /// <summary>
    /// Only Me is tested in this class: it marks the local player, who gets GameInput on hand
    /// cards, may send moves and is checked for inactivity in PlayCard.
    /// </summary>
    public enum Type
    {
        Me,
        Human,
        AI
    }

    /// <summary>
    /// Raised from _TakeCards with the taker's seat index when the team's Scope count has just
    /// grown and now equals 1.
    /// </summary>
    public event System.Action<int> GotFirstScopa;
    /// <summary>
    /// Raised from _TakeCards each time the team's Scope count grows during a capture, including
    /// the first time.
    /// </summary>
    public event System.Action<int> GotScopa;
    /// <summary>
    /// Raised from _TakeCards on every capture that reaches the team update, with the taker's index
    /// and the full list of captured cards, the played card last.
    /// </summary>
    public event System.Action<int, List<Card>> GotCards;
    /// <summary>
    /// Raised only when the team's Denari count goes from 5 or fewer to more than 5 in one capture;
    /// a team already above 5 does not raise it again.
    /// </summary>
    public event System.Action<int> GotDenari;

    /// <summary>
    /// The constructor creates Hand, Taken, Memory and TeamHand as empty lists. lastPlayedCard uses
    /// -1 for "no slot remembered"; RemoveFromHand sets it to the slot the card left and AddToHand
    /// resets it.
    /// </summary>
    public string           name;
    //                      for multiplayer
    public string           ID;
    //                      Version of the App
    public string           appVersion;
    //                      Picture of the player
    public string           pic;
    //                      Type of Player
    public Type             type;
    //                      Index of the Player
    public int              index;
    //                      Level of the AI
    public AI.AILevel       level;
    //                      Google ID of the player
    public string           googleID;
    //                      Cards on the hand of the player
    public List<Card>       Hand;
    //                      Cards taken by the player
    public List<Card>       Taken;
    //                      Forgetful memory, displayes only cards played and taken
    public List<Card>       Memory;
    //                      Team Hand
    public List<Card>       TeamHand;
    //                      Last's player who got a trump
    public Player           LastTrumpHolder;
    //                      Position last catched card in hand (for dealing/taking from scopone)
    public int              lastPlayedCard = -1;
    //                      Last sent card (used only in case he hasn't taken anything, to warn about inactivity)
    private Card            lastSentCard;


    /// <summary>
    /// An empty appVersion is replaced with AppVersion.GetCurrentVersion(); the other strings are
    /// stored as given, and googleID and LastTrumpHolder start null.
    /// </summary>
    public Player(Type type, int index, string id = "", string name = "", string appVersion = "", string pic = "")
    {
        this.type       = type;
        this.index      = index;

        ID              = id;
        this.name       = name;
        this.pic        = pic;
        this.appVersion = appVersion.Equals(string.Empty) ? AppVersion.GetCurrentVersion() : appVersion;

        googleID        = null;

        Hand            = new List<Card>();
        Taken           = new List<Card>();
        Memory          = new List<Card>();
        TeamHand        = new List<Card>();
        LastTrumpHolder = null;
		
		// The stored AILevel maps 0, 1, 2 to Easy, Medium, Hard; a missing key reads as 1, Medium.
		// Any other stored number matches no case and level keeps the field's default value.
		switch(BetterPrefs.GetInt("AILevel", 1))
		{
			case 0:
				level = AI.AILevel.Easy;
				break;
			
			case 1:
				level = AI.AILevel.Medium;
				break;
			
			case 2:
				level = AI.AILevel.Hard;
				break;
		}
    }

    /// <summary>
    /// Searches the given match, or MatchManager.CurrentMatch when none is passed, and returns the
    /// first team that contains this player; null if there is no match or no team contains the
    /// player.
    /// </summary>
    public Team GetTeam(Match match = null)
    {
        if(match == null)
        {
            match = MatchManager.CurrentMatch;
            if(match == null)
                return null;
        }

        foreach(Team team in match.Teams)
            if(team.Contains(this))
                return team;

        return null;
    }

    /// <summary>
    /// Sums the points of this player's own Taken cards, not the team's; an empty Taken list gives
    /// 0.
    /// </summary>
    public int Points
    {
        get
        {
            int r = 0;
            for(int i = 0; i < Taken.Count; i++)
                r += Taken[i].points;
            return r;
        }
    }

    /// <summary>
    /// Puts a dealt card into the hand and animates every view of it to its slot. With reordering
    /// off, or when forceOrdered is true, a remembered slot 0 to 2 is refilled in place: hand
    /// [A,B,C], B played sets lastPlayedCard to 1, the hand becomes [A,C], and the new card is
    /// inserted at 1 giving [A,new,C]. Otherwise it is appended at the end.
    /// </summary>
    public void AddToHand(Card newCard, bool forceOrdered = false)
    {
        try
        {
            bool reorderHand = BetterPrefs.GetBool("ReorderHand", true) && !forceOrdered;

            int index = -1;
            if(!reorderHand && lastPlayedCard >= 0 && lastPlayedCard < 3)
            {
                Hand.Insert(lastPlayedCard, newCard);
                index = lastPlayedCard;
            }
            else
            {
                Hand.Add(newCard);
                index = Hand.Count - 1;
            }
            // The card records its owner's seat; PlayCard later adds 10 to this value when the
            // card leaves the hand.
            newCard.player = this.index;

            int i = 0;
            // Cleared so only the first card after a play refills the gap; further cards in the
            // same deal are appended.
            lastPlayedCard = -1;
            bool first = true;
            // A card has one CardManager per view; this loop moves every view of the card.
            foreach(CardManager c in newCard.manager)
            {
                c.TweenTransform();

                if(this == MatchManager.CurrentMatch.Me)
                {
                    // The local player's cards show 1/0.72 times larger, about 1.39 times, except
                    // in the portrait view of a scopone match.
                    if(!MatchManager.CurrentMatch.Scopone ||
                       c.gameObject.layer == OrientationManager.LandscapeLayer)
                        c.Scale(Card.Scale[OrientationManager.GetOrientationFromLayer(c.gameObject.layer)] / 0.72f, null, c.MoveDuration * 0.75f);

                    // After the arrival tween, the rest of the hand is respaced without delay,
                    // leaving out the last card, which is the one still arriving.
                    if(reorderHand)
                        c.ChangeTween = () =>
                        {
                            BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(ReadjustCards(true, false));
                        };
                }

                // Called once per view with the same card, so the card goes through AddOnce more
                // than once.
                Memory.AddOnce(newCard);

                c.depth = 5;

                bool isMe = this == MatchManager.CurrentMatch.Me;
                // The deal sound plays once per card rather than once per view.
                if(first)
                {
                    first = false;
                    SoundManager.Give();
                }

                // In scopone, later slots get lower depth: slot 0 gets 50, slot 3 gets 44.
                if(MatchManager.CurrentMatch.Scopone)
                    c.depth = (50 - index * 2);

                // The target comes from CardPosition with the card's slot and the new hand size,
                // so the slot math matches what ReadjustCards computes later; the rotation is the
                // seat's rotation in that view.
                c.Move(CardPosition(c.gameObject.layer, index, Hand.Count, forceOrdered), new List<Quaternion> { TableManager.Instances[OrientationManager.GetOrientationFromLayer(c.gameObject.layer)].PlayersPositions[this.index].Rotation }, isMe);

                // Only the local player's cards become clickable: a GameInput is added if the view
                // has none and is bound to this card.
                if(type == Type.Me)
                {
                    GameInput ci = c.gameObject.GetComponent<GameInput>();
                    if(ci == null)
                        ci = c.gameObject.AddComponent<GameInput>();
                    ci.LinkToCard(newCard);
                }
                i++;
            }
        }
        catch(System.Exception ex)
        {
            // Exceptions are logged by message and not passed on, so callers see no failure;
            // changes made before the throw, such as the list insert, stay in place.
            Debug.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Takes a card out of the hand, remembers the slot it left, removes its input handlers and,
    /// when reordering is on, respaces the remaining cards.
    /// </summary>
    public void RemoveFromHand(Card oldCard)
    {
        for(int i = 0; i < Hand.Count; i++)
        {
            // Slots are matched by globalID; if no card matches, lastPlayedCard keeps whatever
            // value it had.
            if(Hand[i].globalID == oldCard.globalID)
            {
                lastPlayedCard = i;
                break;
            }
        }

        Hand.Remove(oldCard);

        for(int i = 0; i < oldCard.gameObject.Count; i++)
        {
            GameInput gi = oldCard.gameObject[i].GetComponent<GameInput>();
            if(gi != null)
                gi.Remove();
        }

        // With reordering off, the remaining cards stay where they are, which leaves the gap
        // AddToHand refills.
        if(BetterPrefs.GetBool("ReorderHand", true))
        {
            BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(ReadjustCards(false));
            // Scopone local player with five or more cards: the P1 frame is narrowed by half a
            // reduced card width for every card below ten.
            if(this == MatchManager.CurrentMatch.Me && MatchManager.CurrentMatch.Scopone && Hand.Count >= 5)
            {
                UIWidget widget;
                widget = TableManager.Static.Find(UIElements.Landscape).Find("P1").GetComponent<UIWidget>();
                float x = Card.CardSize[UIElements.Landscape].x;
                x /= 0.72f;
                x /= 1.5f;
                // x is the card width divided by 0.72 and then by 1.5. With 8 cards the right
                // anchor offset is 813 - 2 * x / 2 = 813 - x, and the inner sprite's left anchor
                // moves by the same amount the other way.
                widget.rightAnchor.Set(0.5f, 813 - (10 - Hand.Count) * x / 2);
                widget.ResetAndUpdateAnchors();

                widget = widget.transform.Find("Sprite").GetComponent<UIWidget>();
                widget.leftAnchor.Set(0, -813 + (10 - Hand.Count) * x / 2);
                widget.ResetAndUpdateAnchors();
            }
        }
    }

    /// <summary>
    /// Coroutine that moves the first Hand.Count cards, or all but the last when excludeLast is
    /// true, to their slots for the current hand size. It also resets depth, scale and rotation,
    /// and once every view has arrived it reparents the hand under the static table container.
    /// </summary>
    IEnumerator ReadjustCards(bool excludeLast, bool delay = true)
    {
        if(Hand.Count > 0)
        {
            // The wait lasts 0.75 of the first card's MoveDuration, so cards already tweening can
            // get close before being retargeted.
            if(delay)
            {
                float t = Time.timeSinceLevelLoad;
                while(Time.timeSinceLevelLoad - t < Hand[0].manager[0].MoveDuration * 0.75f)
                    yield return 0;
            }

            if(this != null)
            {
                // c is how many cards are placed; with excludeLast and a hand of 3, only slots 0
                // and 1 move.
                int c = excludeLast ? Hand.Count - 1 : Hand.Count;

                // Counts two views per card; each view decrements it once, either right away or
                // when its move finishes.
                int allCards = c * 2;
                for(int i = 0; i < c; i++)
                {
                    Card newCard = Hand[i];

                    foreach(CardManager cm in newCard.manager)
                    {
                        // Depth falls by 2 per slot, so slot 0 is drawn at 50 and slot 4 at 42.
                        cm.depth = (50 - i * 2);

                        // A view without a GameObject ends the loop for this card, and its other
                        // views are skipped as well.
                        if(cm.gameObject == null)
                            break;

                        Vector3 pos = CardPosition(cm.gameObject.layer, i, Hand.Count);
                        if(MatchManager.CurrentMatch != null)
                        {

                            // Same scale rule as AddToHand: the local player's cards are 1/0.72
                            // larger except in the scopone portrait view; other players keep the
                            // plain view scale.
                            float scale = Card.Scale[OrientationManager.GetOrientationFromLayer(cm.gameObject.layer)];

                            if(this == MatchManager.CurrentMatch.Me)
                            {
                                if(!MatchManager.CurrentMatch.Scopone ||
                                   cm.gameObject.layer == OrientationManager.LandscapeLayer)
                                    scale = Card.Scale[OrientationManager.GetOrientationFromLayer(cm.gameObject.layer)] / 0.72f;
                            }

                            cm.transform.localScale = new Vector3(scale, scale, scale);
                            cm.transform.rotation = TableManager.Instances[OrientationManager.GetOrientationFromLayer(cm.gameObject.layer)].PlayersPositions[this.index].Rotation;
                        }

                        // A view already at its slot needs no tween, so it is reparented under the
                        // moving-card container at once and counts down here.
                        if(cm.transform.localPosition.Approximately(pos))
                        {
                            cm.transform.parent = TableManager.NonStatic.Find(OrientationManager.GetOrientationFromLayer(cm.gameObject.layer));
                            cm.RefreshParent();

                            // The view that brings the counter to 0 moves every hand card's child
                            // transforms to the static container, unless a deal is still running.
                            // Example: 3 cards give 6, and the sixth decrement triggers it.
                            if(--allCards == 0 && !Deck.dealing)
                            {
                                foreach(Card c1 in Hand)
                                {
                                    foreach(Transform t in c1.transform)
                                        t.parent = TableManager.Static.Find(OrientationManager.GetOrientationFromLayer(t.gameObject.layer));
                                    c1.manager[0].RefreshParent();
                                    c1.manager[1].RefreshParent();
                                }
                            }
                        }
                        else
                            cm.Move(pos, new List<Quaternion>(),
                             false,
                            new EventDelegate(() =>
                            {
                                // Same final step as the branch above, but run when the move tween
                                // finishes.
                                if(--allCards == 0 && !Deck.dealing)
                                {
                                    foreach(Card c1 in Hand)
                                    {
                                        foreach(Transform t in c1.transform)
                                            t.parent = TableManager.Static.Find(OrientationManager.GetOrientationFromLayer(t.gameObject.layer));
                                        c1.manager[0].RefreshParent();
                                        c1.manager[1].RefreshParent();
                                    }
                                }
                            })
                        );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hard AIs always remember a card; other levels remember it only when the random draw exceeds
    /// 0.2, about 80% of the time.
    /// </summary>
    public void AddToMemory(Card newCard)
    {
        if(level == AI.AILevel.Hard ||
           UnityEngine.Random.Range(0.0f, 1.0f) > 0.2f)
            Memory.AddOnce(newCard);
    }

    /// <summary>
    /// Starts a move for the local player only and sends it over MatchManager. Zero captures fly
    /// the card to the table's card spot; one capture sends it with that capture; two or more open
    /// the chooser once the card has landed, and the move is sent later by SelectedPossibility.
    /// </summary>
    public void SendPlayerMove(Card c)
    {
        Match match = MatchManager.CurrentMatch;

        if(this.type != Type.Me ||
           match == null)
            return;

        var possibilities = Evaluation.GetPossibilities(c);

        if(possibilities.Count == 0)
        {
            // Index 0 is the portrait target and index 1 the landscape target, in the same order
            // as the card's views, which MoveToTable pairs by index.
            Vector3[] zeroPos = new Vector3[2] { TableManager.Instances[UIElements.Portrait].CardPosition, TableManager.Instances[UIElements.Landscape].CardPosition };
            MoveToTable(c, match, zeroPos, null);
            MatchManager.SendMove(index, c, null, false);
        }
        else if(possibilities.Count == 1)
        {
            Vector3[] pos = new Vector3[2];

            // True when the AssoPigliatutto preference is on, the match is single player and the
            // card is an ASSO.
            bool hasPigliatutto = BetterPrefs.GetBool("AssoPigliatutto", false) &&
                       MatchManager.CurrentMatch.Type == MatchManager.Type.SinglePlayer &&
                       c.card == Card.Value.ASSO;
            // Taking exactly one card flies the played card onto that card's spot in each view; a
            // multi-card take or an ASSO under AssoPigliatutto flies it to the zero position.
            if(possibilities[0].Count == 1 && !hasPigliatutto)
            {
                pos[0] = possibilities[0][0].Card.transform[0].localPosition;
                pos[1] = possibilities[0][0].Card.transform[1].localPosition;
                MoveToTable(c, match, pos, null);
            }
            else
            {
                pos[0] = Vector3.zero;
                pos[1] = Vector3.zero;
                MoveToTable(c, match, pos, null);
            }
            MatchManager.SendMove(index, c, possibilities[0], false);
        }
        else // possibilities.Count >= 2
        {
            Vector3[] pos = new Vector3[2];
            pos[0] = Vector3.zero;
            pos[1] = Vector3.zero;

            // The card is kept on the moving layer while the player is choosing.
            foreach(CardManager cm in c.manager)
                cm.ForceKeepOnMovingLayer = true;

            MoveToTable(c, match, pos, () =>
            {
                CreatePossibilityChooser(possibilities, c);
            });
        }
        // Remembered so PlayCard can tell whether the move it applies is the one this device sent.
        if(type == Type.Me)
            lastSentCard = c;
    }

    /// <summary>
    /// Applies a move: returns false if there is no match or if, outside multiplayer,
    /// Evaluation.CanPlayCard rejects the card, and true otherwise. toTake lists the table cards
    /// captured; null or empty means the card is laid down.
    /// </summary>
    public bool PlayCard(Card c, List<TableCard> toTake = null)
    {
        Match match = MatchManager.CurrentMatch;

        if(match == null)
            return false;

        if(type == Type.Me)
        {
            // A local move that differs from the last one sent, or arrives when none was sent,
            // means this device did not choose it. In multiplayer the hand is respaced and a toast
            // reports the skipped turn.
            if(lastSentCard == null || c != lastSentCard)
            {
                if(match.Type == MatchManager.Type.MultiPlayer)
                {
                    if(BetterPrefs.GetBool("ReorderHand", true))
                        BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(ReadjustCards(false, false));
                    UIManager.ShowToast("Hai saltato il turno\nperche\' inattivo");
                }
            }
            lastSentCard = null;
        }

        // Any open chooser is closed before the move is animated.
        HidePossibilities();

        // In multiplayer the legality check is skipped and the move is applied as received.
        if(match.Type == MatchManager.Type.MultiPlayer ||
           Evaluation.CanPlayCard(this, c))
        {
            MatchManager.LastPlayed = index;

            // Capture options come only from toTake. With an ASSO under AssoPigliatutto and
            // nothing given, one option holding the played card itself is used, so the
            // single-capture branch runs.
            List<List<TableCard>> possibilities = new List<List<TableCard>>();
            if(toTake != null && toTake.Count > 0)
                possibilities.Add(toTake);
            else if(BetterPrefs.GetBool("AssoPigliatutto", false) && MatchManager.CurrentMatch.Type == MatchManager.Type.SinglePlayer && c.card == Card.Value.ASSO)
                possibilities.Add(new List<TableCard>{ new TableCard(c, index)});

            // allOtherEmpty is true only when the deck is empty and every other player's hand is
            // empty, that is, on the last play of the deal.
            bool allOtherEmpty = true;
            if(MatchManager.CurrentMatch.Deck.CardsLeft == 0)
            {
                foreach(Player p in MatchManager.CurrentMatch.Players)
                    if(p != this && p.Hand.Count > 0)
                    {
                        allOtherEmpty = false;
                        break;
                    }
            }
            else
                allOtherEmpty = false;

            // The scopa animation plays when toTake clears the whole table, except on the last
            // play of the deal or for an ASSO under AssoPigliatutto. Example: 3 cards on the
            // table, toTake holds 3 and the deck still has cards, so it plays.
            if(!BetterPrefs.GetBool("AssoPigliatutto", false) || MatchManager.CurrentMatch.Type != MatchManager.Type.SinglePlayer || c.card != Card.Value.ASSO)
                if(!allOtherEmpty && toTake != null && toTake.Count > 0 && toTake.Count == MatchManager.CurrentMatch.GetTableCount())
                    UIManager.PlayScopaAnimation();

            if(possibilities.Count == 0)
            {
                Vector3[] zeroPos = new Vector3[2] { TableManager.Instances[UIElements.Portrait].CardPosition, TableManager.Instances[UIElements.Landscape].CardPosition };

                // The card takes the first free table slot in the match model before its animation
                // starts.
                match.Table[match.GetFirstTablePosition()] = new TableCard(c, index);

                c.player += 10;
                // Every player gets a chance to remember the card, and it is dropped from any
                // TeamHand that still lists it.
                foreach(Player p in match.Players)
                {
                    p.AddToMemory(c);

                    if(p.TeamHand.Contains(c))
                        p.TeamHand.Remove(c);
                }

                foreach(CardManager cm in c.manager)
                    cm.ForceKeepOnMovingLayer = false;

                // The hand is only updated and the turn advanced after the card lands; the last
                // argument turns off rotation and sound for the local player's own card.
                MoveToTable(c, match, zeroPos, () =>
                {
                    RemoveFromHand(c);

                    MatchManager.NextTurn();
                },
                this == MatchManager.CurrentMatch.Me
                );
                return true;
            }
            else if(possibilities.Count == 1)
            {
                // taken starts with the captured table cards; the played card is appended only
                // after it lands, so it is always last, which _MoveToLast and _TakeCards rely on.
                List<Card> taken = new List<Card>();
                bool hasPigliatutto = BetterPrefs.GetBool("AssoPigliatutto", false) && MatchManager.CurrentMatch.Type == MatchManager.Type.SinglePlayer && c.card == Card.Value.ASSO;
                Vector3[] pos = new Vector3[2];
                foreach(TableCard tc in possibilities[0])
                    taken.Add(tc.Card);

                foreach(CardManager cm in c.manager)
                    cm.ForceKeepOnMovingLayer = true;

                c.player += 10;
                foreach(Player p in match.Players)
                {
                    p.AddToMemory(c);
                    if(p.TeamHand.Contains(c))
                        p.TeamHand.Remove(c);
                }

                // A one-card capture lands on the captured card and goes straight to the pile.
                // Otherwise the card lands at zero and moveToLast first gathers the captured cards
                // onto it.
                if(taken.Count == 1 && !hasPigliatutto)
                {
                    pos[0] = taken[0].transform[0].localPosition;
                    pos[1] = taken[0].transform[1].localPosition;
                    MoveToTable(c, match, pos, () =>
                    {
                        RemoveFromHand(c);
                        taken.Add(c);
                        TakeCards(taken, false);
                    },
                    this == MatchManager.CurrentMatch.Me
                    );
                }
                else
                {
                    pos[0] = Vector3.zero;
                    pos[1] = Vector3.zero;
                    MoveToTable(c, match, pos, () =>
                    {
                        RemoveFromHand(c);
                        taken.Add(c);
                        TakeCards(taken, true);
                    },
                    this == MatchManager.CurrentMatch.Me
                    );
                }
            }
            else // possibilities.Count >= 2
            {
                Vector3[] pos = new Vector3[2];
                pos[0] = Vector3.zero;
                pos[1] = Vector3.zero;

                foreach(CardManager cm in c.manager)
                    cm.ForceKeepOnMovingLayer = true;

                MoveToTable(c, match, pos, () =>
                {
                    if(this == MatchManager.CurrentMatch.Me)
                        CreatePossibilityChooser(possibilities, c);
                    else
                    {
                        BetterLog.LogError("SHOULD NOT HAVE HAPPENED!!");
                        // Random take if he is not the current player. Should not happen though
                        int choice = UnityEngine.Random.Range(0, possibilities.Count);
                        RemoveFromHand(c);
                        List<Card> taken = new List<Card>();
                        foreach(TableCard tc in possibilities[choice])
                            taken.Add(tc.Card);
                        taken.Add(c);

                        TakeCards(taken, true);
                    }
                },
                false
                );
            }
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Builds two chooser lists, one in the portrait view and one in the landscape view, with one
    /// button per capture option showing that option's cards. Each button is named with its option
    /// index, which SelectedPossibility parses on click. The panels start invisible and fade in,
    /// and the overlay sprite's drag is routed to the new scroll views.
    /// </summary>
    private void CreatePossibilityChooser(List<List<TableCard>> possibilities, Card c)
    {
        TableManager.SetOverlaySprite(true);

        TableManager tm = TableManager.Instances[UIElements.Portrait];
        // The chooser object is always named "Possibilities" so HidePossibilities can find and
        // destroy it.
        GameObject go = NGUITools.AddChild(TableManager.NonStatic.Find(UIElements.Portrait).gameObject, new GameObject("Possibilities"));
        go.name = "Possibilities";
        go.layer = OrientationManager.PortraitLayer;
        UIScrollView scrollView = go.AddComponent<UIScrollView>();
        UIPanel[] panels = new UIPanel[2];

        UIPanel panel = scrollView.panel;

        panel.depth = 2;
        panel.clipping = UIDrawCall.Clipping.ConstrainButDontClip;

        panel.leftAnchor.Set(TableManager.Static.Find(UIElements.Portrait), 0, 0);
        panel.rightAnchor.Set(TableManager.Static.Find(UIElements.Portrait), 1, 0);
        panel.bottomAnchor.Set(TableManager.Static.Find(UIElements.Portrait), 0, 0);
        panel.topAnchor.Set(TableManager.Static.Find(UIElements.Portrait), 1, 0);

        // Alpha starts at 0; ShowPossibilities raises it to 1.
        panel.alpha = 0;

        panels[0] = panel;

        scrollView.disableDragIfFits = true;
        scrollView.dragEffect = UIScrollView.DragEffect.None;
        // Portrait options are stacked vertically and scroll up and down; the landscape list below
        // scrolls sideways.
        scrollView.movement = UIScrollView.Movement.Vertical;
        scrollView.contentPivot = UIWidget.Pivot.Center;

        tm.OverlaySprite.GetComponent<UIDragScrollView>().scrollView = scrollView;

        UIWidget portraitContainer = BetterMonoBehaviour<OrientationManager>.Instance.PortraitContainer;
        UIAtlas portraitAtlas = UIManager.GetAtlas(BetterPrefs.GetString("Deck", "Napoletane"));
        for(int i = 0; i < possibilities.Count; i++)
        {
            GameObject child = NGUITools.AddChild(go);
            // The index in the name is the only link from a clicked button back to
            // currentPossibilities.
            child.name = i.ToString();
            child.AddComponent<UIWidget>();
            BoxCollider2D bc = child.AddComponent<BoxCollider2D>();
            UIDragScrollView dsv = child.AddComponent<UIDragScrollView>();
            UISprite sw = child.AddComponent<UISprite>();
            sw.atlas = BetterMonoBehaviour<UIManager>.Instance.GameAtlas;
            sw.spriteName = "sfondo_carte";
            sw.type = UIBasicSprite.Type.Sliced;

            dsv.scrollView = scrollView;

            UIButton button = child.AddComponent<UIButton>();
            button.onClick.Add(new EventDelegate(SelectedPossibility));
            button.tweenTarget = null;

            float height = 0;
            float wid = 0;
            // Cards within an option are laid side by side and centred: x = wid*j - wid*(n-1)/2,
            // scaled by the UI root. With 3 cards the offsets are -wid, 0 and +wid before scaling.
            for(int j = 0; j < possibilities[i].Count; j++)
            {
                Transform front = NGUITools.AddChild(child, Card.Prefab).transform;
                float scale = Card.Scale[UIElements.Portrait] * 1.2f;
                front.localScale = new Vector3(scale, scale, scale);

                UISprite front_sprite = front.Find("Front").GetComponent<UISprite>();
                front_sprite.atlas = portraitAtlas;

                front_sprite.depth = 200;
                front_sprite.spriteName = possibilities[i][j].Card.globalID.ToString();
                front_sprite.enabled = true;
                front_sprite.MakePixelPerfect();

                UISprite back_sprite = front.Find("Back").GetComponent<UISprite>();
                back_sprite.depth = 199;
                back_sprite.atlas = portraitAtlas;
                back_sprite.spriteName = "f";
                back_sprite.MakePixelPerfect();

                // Both sizes come from the card drawn last in the option; the width includes a 10%
                // gap.
                height = back_sprite.height * scale;
                wid = back_sprite.width * scale * 1.1f;

                float WidthInWorldUnits = wid * UIElements.UIRoot.localScale.x;
                float x = WidthInWorldUnits * j;
                x -= wid * (possibilities[i].Count - 1) / 2 * UIElements.UIRoot.localScale.x;

                front.localPosition = portraitContainer.transform.localPosition + portraitContainer.transform.InverseTransformPoint(new Vector3(x, 0, 0));
            }

            // Options are stacked one card height plus 40 apart: option 2 sits at 2 * (height +
            // 40).
            child.transform.SetLocalPositionY(i * (height + 40));

            // The collider covers every card of the option, and the background is 15 units larger
            // in each direction after flooring.
            bc.size = new Vector2(wid * possibilities[i].Count, height);
            sw.SetDimensions(Mathf.FloorToInt(bc.size.x) + 15, Mathf.FloorToInt(bc.size.y) + 15);
        }
        // Recentres the scroll view a few frames later, once NGUI has laid out the new widgets.
        BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(_ResetPos(scrollView));

        tm = TableManager.Instances[UIElements.Landscape];
        go = NGUITools.AddChild(TableManager.NonStatic.Find(UIElements.Landscape).gameObject, new GameObject("Possibilities"));
        go.name = "Possibilities";
        go.layer = OrientationManager.LandscapeLayer;
        scrollView = go.AddComponent<UIScrollView>();

        panel = scrollView.panel;
        panel.depth = 2;
        panel.clipping = UIDrawCall.Clipping.ConstrainButDontClip;

        panel.leftAnchor.Set(TableManager.Static.Find(UIElements.Landscape), 0, 0);
        panel.rightAnchor.Set(TableManager.Static.Find(UIElements.Landscape), 1, 0);
        panel.bottomAnchor.Set(TableManager.Static.Find(UIElements.Landscape), 0, 0);
        panel.topAnchor.Set(TableManager.Static.Find(UIElements.Landscape), 1, 0);

        panel.alpha = 0;

        panels[1] = panel;

        scrollView.disableDragIfFits = true;
        scrollView.dragEffect = UIScrollView.DragEffect.None;
        scrollView.movement = UIScrollView.Movement.Horizontal;
        scrollView.contentPivot = UIWidget.Pivot.Center;

        tm.OverlaySprite.GetComponent<UIDragScrollView>().scrollView = scrollView;

        UIWidget landscapeContainer = BetterMonoBehaviour<OrientationManager>.Instance.LandscapeContainer;
        for(int i = 0; i < possibilities.Count; i++)
        {
            GameObject child = NGUITools.AddChild(go);
            child.name = i.ToString();
            child.AddComponent<UIWidget>();
            BoxCollider2D bc = child.AddComponent<BoxCollider2D>();
            UIDragScrollView dsv = child.AddComponent<UIDragScrollView>();
            UISprite sw = child.AddComponent<UISprite>();
            sw.atlas = BetterMonoBehaviour<UIManager>.Instance.GameAtlas;
            sw.spriteName = "sfondo_carte";
            sw.type = UIBasicSprite.Type.Sliced;

            dsv.scrollView = scrollView;

            UIButton button = child.AddComponent<UIButton>();
            button.onClick.Add(new EventDelegate(SelectedPossibility));
            button.tweenTarget = null;

            float height = 0;
            float wid = 0;
            for(int j = 0; j < possibilities[i].Count; j++)
            {
                Transform front = NGUITools.AddChild(child, Card.Prefab).transform;
                float scale = Card.Scale[UIElements.Landscape] * 1.2f;
                front.localScale = new Vector3(scale, scale, scale);

                UISprite front_sprite = front.Find("Front").GetComponent<UISprite>();
                front_sprite.depth = 200;
                front_sprite.atlas = portraitAtlas;
                front_sprite.spriteName = possibilities[i][j].Card.globalID.ToString();
                front_sprite.enabled = true;
                front_sprite.MakePixelPerfect();

                UISprite back_sprite = front.Find("Back").GetComponent<UISprite>();
                back_sprite.depth = 199;
                back_sprite.atlas = portraitAtlas;
                back_sprite.spriteName = "f";
                back_sprite.MakePixelPerfect();

                // Landscape pads the height by 10% as well, because here an option's cards are
                // stacked vertically and centred on y.
                height = back_sprite.height * scale * 1.1f;
                wid = back_sprite.width * scale * 1.1f;

                float HeightInWorldUnits = height * UIElements.UIRoot.localScale.y;
                float y = HeightInWorldUnits * j;
                y -= height * (possibilities[i].Count - 1) / 2 * UIElements.UIRoot.localScale.y;

                front.localPosition = landscapeContainer.transform.localPosition + landscapeContainer.transform.InverseTransformPoint(new Vector3(0, y, 0));
            }

            // Landscape options are placed side by side, one padded card width plus 40 apart.
            child.transform.SetLocalPositionX(i * (wid + 40));

            // The collider is one card wide and as tall as all the cards of the option.
            bc.size = new Vector2(wid, height * possibilities[i].Count);
            sw.SetDimensions(Mathf.FloorToInt(bc.size.x) + 15, Mathf.FloorToInt(bc.size.y) + 15);
        }
        BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(_ResetPos(scrollView));

        BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(ShowPossibilities(panels));


        // Saved after both lists are built; SelectedPossibility reads and clears them.
        currentCard = c;
        currentPossibilities.Clear();
        currentPossibilities.AddRange(possibilities);
    }

    /// <summary>
    /// Fades both panels in over 0.25 seconds: t grows by deltaTime / 0.25 each frame, so at 60
    /// frames per second the fade takes about 15 frames. Lerp clamps t, so an overshoot on the last
    /// frame still gives alpha 1.
    /// </summary>
    IEnumerator ShowPossibilities(UIPanel[] panels)
    {
        float t = 0;
        while(t < 1)
        {
            t += Time.deltaTime / 0.25f;
            for(int i = 0; i < panels.Length; i++)
                panels[i].alpha = Mathf.Lerp(0, 1, t);
            yield return 0;
        }
    }

    /// <summary>
    /// Waits three frame ends before resetting the scroll position; any exception from
    /// ResetPosition is ignored.
    /// </summary>
    IEnumerator _ResetPos(UIScrollView sw)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        try
        {
            sw.ResetPosition();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Turns the overlay off and destroys the chooser in both views if present; with no chooser
    /// open it only changes the overlay.
    /// </summary>
    private void HidePossibilities()
    {
        TableManager.SetOverlaySprite(false);
        var t = TableManager.NonStatic.Find(UIElements.Portrait).Find("Possibilities");
        if(t != null)
            GameObject.Destroy(t.gameObject);
        t = TableManager.NonStatic.Find(UIElements.Landscape).Find("Possibilities");
        if(t != null)
            GameObject.Destroy(t.gameObject);
    }

    /// <summary>
    /// Pending choice: set by CreatePossibilityChooser and cleared by SelectedPossibility after the
    /// move is sent.
    /// </summary>
    private List<List<TableCard>>   currentPossibilities = new List<List<TableCard>>();
    private Card                    currentCard;

    /// <summary>
    /// Handles a chooser click: the clicked button's name gives the option index, and that option
    /// is sent with currentCard as the player's move. Names that are not integers would make
    /// int.Parse throw.
    /// </summary>
    private void SelectedPossibility()
    {
        HidePossibilities();
        int i = int.Parse(UIButton.current.name);

        List<Card> toTake = new List<Card>();
        foreach(TableCard c in currentPossibilities[i])
            toTake.Add(c.Card);
        if(currentCard != null)
            toTake.Add(currentCard);

        MatchManager.SendMove(index, currentCard, currentPossibilities[i], false);

        currentCard = null;
        currentPossibilities.Clear();
    }

    /// <summary>
    /// Animates a played card from the hand to pos, one entry per view. Callback runs once: for the
    /// local player it fires when the first view finishes, and for others only the first view's
    /// rebound move carries it. denyRotation skips the sound and the rotation list.
    /// </summary>
    private void MoveToTable(Card c, Match match, Vector3[] pos, System.Action Callback, bool denyRotation = false)
    {
        bool calledCallback = false;
        // Each play raises the shared table depth by 10, so a newer card draws above older ones.
        TableManager.HighestDepth += 10;
        int depth = TableManager.HighestDepth;
        for(int i = 0; i < c.manager.Count; i++)
        {
            CardManager cm = c.manager[i];
            cm.depth = depth;

            // faccio scalare la carta
            if(this == match.Me)
            {
                // The card shrinks back from the enlarged hand scale to the normal view scale as
                // it leaves the hand.
                cm.Scale(Card.Scale[OrientationManager.GetOrientationFromLayer(cm.gameObject.layer)], null, -1f, BetterMonoBehaviour<UIManager>.Instance.Scaling);
                bool flip = this != match.Me;
                if(i == 0 && !denyRotation)
                    SoundManager.Play();

                List<Quaternion> rotList = new List<Quaternion>();
                if(!denyRotation)
                {
                    rotList.Add(Quaternion.Euler(0, 0, OrientationManager.GetOrientationFromLayer(cm.gameObject.layer).Equals(UIElements.Landscape) ? OrientationManager.LandscapeRotation : 0));
                    // Two rotation steps: the view's base angle, then the base angle plus a random
                    // tilt of up to ±3° when RotateOnTable is on and the target is not the zero
                    // position.
                    rotList.Add(Quaternion.Euler(0, 0, (BetterPrefs.GetBool("RotateOnTable", true) && pos[i] != Vector3.zero ? UnityEngine.Random.Range(-3.0f, 3.0f) : 0) + (OrientationManager.GetOrientationFromLayer(cm.gameObject.layer).Equals(UIElements.Landscape) ? OrientationManager.LandscapeRotation : 0)));
                }
                cm.Move(pos[i], rotList, flip, new EventDelegate(() =>
                    {
                        // Both views share calledCallback, so only the first finishing view runs
                        // Callback.
                        if(!calledCallback)
                        {
                            calledCallback = true;
                            if(Callback != null)
                                Callback();
                        }
                    }));
            }
            else
            {
                // Other players' cards first move a third of a card height toward the table before
                // the final move. The axis, up or right, and its sign depend on the view, on
                // whether the seat is vertical, and on LandscapeRotation.
                Vector3 midPos = cm.transform.localPosition;
                if(TableManager.Instances[OrientationManager.GetOrientationFromLayer(cm.gameObject.layer)].PlayersPositions[index].IsVertical())
                {
                    if(OrientationManager.GetOrientationFromLayer(cm.gameObject.layer).Equals(UIElements.Portrait))
                        midPos -= cm.transform.up * (Card.CardSize[OrientationManager.GetOrientationFromLayer(cm.gameObject.layer)].y / 3);
                    else
                        if(OrientationManager.LandscapeRotation == 90)
                        midPos += cm.transform.right * (Card.CardSize[OrientationManager.GetOrientationFromLayer(cm.gameObject.layer)].y / 3);
                    else
                        midPos -= cm.transform.right * (Card.CardSize[OrientationManager.GetOrientationFromLayer(cm.gameObject.layer)].y / 3);
                }
                else
                {
                    if(OrientationManager.GetOrientationFromLayer(cm.gameObject.layer).Equals(UIElements.Portrait))
                        midPos -= cm.transform.up * (Card.CardSize[OrientationManager.GetOrientationFromLayer(cm.gameObject.layer)].y / 3);
                    else
                        if(OrientationManager.LandscapeRotation == 90)
                        midPos -= cm.transform.right * (Card.CardSize[OrientationManager.GetOrientationFromLayer(cm.gameObject.layer)].y / 3);
                    else
                        midPos += cm.transform.right * (Card.CardSize[OrientationManager.GetOrientationFromLayer(cm.gameObject.layer)].y / 3);
                }
                // calledCallback is passed by value: the first view gets false and can fire
                // Callback, and every later view gets true.
                ReboundMove(cm, midPos, pos[i], index, c, calledCallback, Callback);
                calledCallback = true;
            }
        }
    }

    /// <summary>
    /// Two-step move for other players' cards: a short move to tempPos lasting a quarter of
    /// MoveDuration, then sound in the portrait view, then a move to finalPos with a random tilt of
    /// up to ±5°. The flag given to Move is true for any player other than the local one.
    /// </summary>
    private void ReboundMove(CardManager cm, Vector3 tempPos, Vector3 finalPos, int index, Card c, bool calledCallback, System.Action Callback)
    {
        bool flip = this != MatchManager.CurrentMatch.Me;

        cm.Move(tempPos, new List<Quaternion>(), false, new EventDelegate(() =>
            {
                if(cm.gameObject.layer == OrientationManager.PortraitLayer)
                    SoundManager.Play();
                cm.transform.localRotation = Quaternion.Euler(0, 0, OrientationManager.GetOrientationFromLayer(cm.gameObject.layer).Equals(UIElements.Landscape) ? OrientationManager.LandscapeRotation : 0);

                List<Quaternion> rotList = new List<Quaternion>();
                rotList.Add(Quaternion.Euler(0, 0, OrientationManager.GetOrientationFromLayer(cm.gameObject.layer).Equals(UIElements.Landscape) ? OrientationManager.LandscapeRotation : 0));
                rotList.Add(Quaternion.Euler(0, 0, (BetterPrefs.GetBool("RotateOnTable", true) && finalPos != Vector3.zero ? UnityEngine.Random.Range(-5.0f, 5.0f) : 0) + (OrientationManager.GetOrientationFromLayer(cm.gameObject.layer).Equals(UIElements.Landscape) ? OrientationManager.LandscapeRotation : 0)));

                cm.Move(finalPos, rotList, flip
                    , new EventDelegate(() =>
                    {
                        if(!calledCallback)
                            if(Callback != null)
                                Callback();
                    }));

            }), null, cm.MoveDuration / 4, true);
    }

    /// <summary>
    /// moveToLast gathers the captured cards onto the played card before scoring; otherwise scoring
    /// starts at once.
    /// </summary>
    public void TakeCards(List<Card> cards, bool moveToLast)
    {
        if(moveToLast)
            BetterMonoBehaviour<MatchManager>.Instance.StartCoroutine(_MoveToLast(cards));
        else
            BetterMonoBehaviour<MatchManager>.Instance.StartCoroutine(_TakeCards(cards));
    }

    /// <summary>
    /// Lists with fewer than 2 cards go straight to _TakeCards. Otherwise, after 0.2 seconds, every
    /// card but the last moves onto the last card's position in each view, and the final finished
    /// move starts _TakeCards.
    /// </summary>
    IEnumerator _MoveToLast(List<Card> cards)
    {
        if(cards == null || cards.Count <= 1)
        {
            BetterMonoBehaviour<MatchManager>.Instance.StartCoroutine(_TakeCards(cards));
            yield break;
        }
        float t = Time.timeSinceLevelLoad;
        while(Time.timeSinceLevelLoad - t < 0.2f)
            yield return new WaitForEndOfFrame();

        Card card = cards[cards.Count - 1];

        // One count per moving view: 3 cards with 2 views each give (3 - 1) * 2 = 4.
        int toMove = (cards.Count - 1) * cards[0].manager.Count;

        for(int i = 0; i < cards.Count - 1; i++)
            for(int j = 0; j < cards[i].manager.Count; j++)
            {
                CardManager cm = cards[i].manager[j];
                // The gather move lasts 0.9 of the played card's MoveDuration.
                float div = card.manager[0].MoveDuration * 0.9f;
                cm.Move(card.transform[j].localPosition, new List<Quaternion>(), false, new EventDelegate(() =>
                    {
                        if(--toMove == 0)
                            BetterMonoBehaviour<MatchManager>.Instance.StartCoroutine(_TakeCards(cards));
                    }), null, div);
            }
    }

    /// <summary>
    /// Finishes a capture: removes the cards from the match table, updates team points, raises
    /// events, flies the cards to the pile in both views and then advances the turn. Missing cards,
    /// team or match skip straight to NextTurn.
    /// </summary>
    IEnumerator _TakeCards(List<Card> cards)
    {
        Team team = GetTeam();
        if(cards == null || cards.Count == 0 || team == null || MatchManager.CurrentMatch == null)
        {
            MatchManager.NextTurn();
            yield break;
        }

        foreach(Card c in cards)
        {
            // Each captured card clears only the first table slot with the same globalID.
            for(int j = 0; j < MatchManager.CurrentMatch.Table.Length; j++)
            {
                TableCard card = MatchManager.CurrentMatch.Table[j];
                if(card != null && card.Card.globalID == c.globalID)
                {
                    MatchManager.CurrentMatch.Table[j] = null;
                    break;
                }
            }
        }

        // The counts are read before UpdatePoints so the code can tell whether this capture added
        // a scopa or crossed the denari threshold.
        int scope_c = team.Scope.Count;
        int denari_c = team.Denari.Count;
        team.UpdatePoints(cards);

        bool gotScopa = team.Scope.Count > scope_c;

        if(gotScopa)
        {
            if(GotFirstScopa != null && team.Scope.Count == 1)
                GotFirstScopa(index);
            if(GotScopa != null)
                GotScopa(index);
        }

        if(GotCards != null)
            GotCards(index, cards);

        // Example: 5 denari before and 7 after raises GotDenari; 6 before and 8 after does not.
        if(denari_c <= 5 && team.Denari.Count > 5)
            if(GotDenari != null)
                GotDenari(index);

        Transform portrait = TableManager.Static.Find(UIElements.Portrait);
        if(portrait == null)
        {
            MatchManager.NextTurn();
            yield break;
        }

        // The pile target is a fraction between the portrait panel's sides. Even seats use 0.98
        // across and 0.05 up, or 1.0 up in scopone; odd seats use 0.02 across and 0.84 up.
        Vector3[] portraitSides = portrait.GetComponent<UIPanel>().GetSides(null);
        float PmaxW = portraitSides[0].x;
        float PmaxH = portraitSides[1].y;
        float PminW = portraitSides[2].x;
        float PminH = portraitSides[3].y;

        Vector3 pos = Vector3.zero;
        if(index % 2 == 0)
        {
            if(MatchManager.CurrentMatch.Scopone)
                pos = portrait.localPosition + portrait.InverseTransformPoint(new Vector3(Mathf.Lerp(PmaxW, PminW, 0.98f), Mathf.Lerp(PminH, PmaxH, 1.0f), 0));
            else
                pos = portrait.localPosition + portrait.InverseTransformPoint(new Vector3(Mathf.Lerp(PmaxW, PminW, 0.98f), Mathf.Lerp(PminH, PmaxH, 0.05f), 0));
        }
        else
        {
            pos = portrait.localPosition + portrait.InverseTransformPoint(new Vector3(Mathf.Lerp(PmaxW, PminW, 0.02f), Mathf.Lerp(PminH, PmaxH, 0.84f), 0));
        }

        // The pile rotation comes from seat 0 or seat 1 by index parity. Scopone even seats turn
        // it 180°, and seat 1 in a two-player match turns it 90°.
        Quaternion portraitRotation = TableManager.Instances[UIElements.Portrait].PlayersPositions[index % 2].Rotation;

        if(MatchManager.CurrentMatch.Scopone && index % 2 == 0)
            portraitRotation *= Quaternion.Euler(0, 0, 180);

        if(index == 1 && MatchManager.CurrentMatch.NumberOfPlayers == 2)
            portraitRotation *= Quaternion.Euler(0, 0, 90);

        // The guard above keeps cards from being empty here, so cards[0] is always present.
        float animDuration = cards[0].manager[0].MoveDuration;

        float t = Time.timeSinceLevelLoad;
        while(Time.timeSinceLevelLoad - t < 0.2f)
            yield return new WaitForEndOfFrame();
        // The match may end during the 0.2-second wait; then the coroutine stops without advancing
        // the turn.
        if(MatchManager.CurrentMatch == null)
            yield break;

        SoundManager.Take();

        // Without a scopa, every card joins this player's Taken list, shrinks to 0.9 and flies to
        // the pile with a random tilt of up to ±5°.
        if(!gotScopa)
            foreach(Card c in cards)
            {
                MatchManager.CurrentMatch.Players[index].Taken.AddOnce(c);
                c.manager[0].Scale(c.transform[0].localScale.x * 0.9f);
                c.manager[0].ForceKeepOnMovingLayer = false;
                c.manager[0].Move(pos, new List<Quaternion>() { portraitRotation * Quaternion.Euler(0, 0, Random.Range(-5.0f, 5.0f)) }, true, null, null, animDuration);
            }
        else
        {
            // With a scopa, all cards but the last go to the pile as usual; the last one, the
            // played card, is placed apart from the pile.
            for(int i = 0; i < cards.Count - 1; i++)
            {
                MatchManager.CurrentMatch.Players[index].Taken.AddOnce(cards[i]);
                cards[i].manager[0].Scale(cards[i].transform[0].localScale.x * 0.9f);
                cards[i].manager[0].ForceKeepOnMovingLayer = false;
                cards[i].manager[0].Move(pos, new List<Quaternion>() { portraitRotation * Quaternion.Euler(0, 0, Random.Range(-5.0f, 5.0f)) }, true, null, null, animDuration);
            }

            Card sc = cards[cards.Count - 1];
            MatchManager.CurrentMatch.Players[index].Taken.AddOnce(sc);
            if(index % 2 == 0)
            {
                if(MatchManager.CurrentMatch.Scopone)
                {
                    // Scope.Count already includes this scopa. With 2 scope, card width w and root
                    // scale s, the fraction is 0.97 - 2 * (w * 0.9 * 0.1 * s), so each scopa card
                    // sits one step further along.
                    float correction = 0.97f - GetTeam().Scope.Count * (Card.CardSize[UIElements.Portrait].x * 0.9f * 0.1f * UIElements.UIRoot.localScale.x);
                    pos = portrait.localPosition + portrait.InverseTransformPoint(new Vector3(Mathf.Lerp(PmaxW, PminW, correction), Mathf.Lerp(PminH, PmaxH, 1.0f), 0));
                }
                else
                {
                    portraitRotation *= Quaternion.Euler(0, 0, 90);
                    float correction = 0.1f + GetTeam().Scope.Count * (Card.CardSize[UIElements.Portrait].x * 0.9f * 0.1f * UIElements.UIRoot.localScale.x);
                    pos = portrait.localPosition + portrait.InverseTransformPoint(new Vector3(Mathf.Lerp(PmaxW, PminW, 0.99f), Mathf.Lerp(PminH, PmaxH, correction), 0));
                }
            }
            else
            {
                portraitRotation *= Quaternion.Euler(0, 0, 180);
                float correction = 0.84f - GetTeam().Scope.Count * (Card.CardSize[UIElements.Portrait].x * 0.9f * 0.1f * UIElements.UIRoot.localScale.x);
                pos = portrait.localPosition + portrait.InverseTransformPoint(new Vector3(Mathf.Lerp(PmaxW, PminW, 0.02f), Mathf.Lerp(PminH, PmaxH, correction), 0));
            }

            // The team's taken cards sit under the moving-card container while the scopa card
            // flies, and go back to the static container in the move's callback.
            foreach(Card crd in GetTeam().Taken)
            {
                crd.transform[0].parent = TableManager.NonStatic.Find(UIElements.Portrait);
                crd.manager[0].RefreshParent();
            }
            sc.manager[0].ForceKeepOnMovingLayer = false;
            sc.manager[0].Scale(sc.transform[0].localScale.x * 0.9f);
            // Halfway through the flight the scopa card's depth drops to -2 per team scopa, for
            // example -4 with 2.
            TableManager.Instances[UIElements.Portrait].StartCoroutine(ChangeDepthAfter(sc.manager[0], -GetTeam().Scope.Count * 2, animDuration / 2));
            sc.manager[0].Move(pos, new List<Quaternion>() { portraitRotation }, false, new EventDelegate(() =>
            {
                foreach(Card crd in GetTeam().Taken)
                {
                    crd.transform[0].parent = TableManager.Static.Find(UIElements.Portrait);
                    crd.manager[0].RefreshParent();
                }
            }), null, animDuration);
        }


        // The landscape view repeats the portrait placement with the axes swapped: x fractions
        // come from the sides' y values and y fractions from their x values, measured against the
        // P1 and P3 frames. Taken is not updated again, because only the landscape views move
        // here.
        Transform landscape = TableManager.Static.Find(UIElements.Landscape);

        Vector3[] landscapeSides = landscape.GetComponent<UIPanel>().GetSides(null);
        float LmaxW = landscapeSides[0].y;
        float LmaxH = landscapeSides[1].x;
        float LminW = landscapeSides[2].y;
        float LminH = landscapeSides[3].x;

        Vector3[] playerSides = TableManager.Static.Find(UIElements.Landscape).Find("P1").GetComponent<UISprite>().GetSides(null);
        Vector3[] otherSides = TableManager.Static.Find(UIElements.Landscape).Find("P3").GetComponent<UISprite>().GetSides(null);

        if(index % 2 == 0)
        {
            if(MatchManager.CurrentMatch.Scopone)
                pos = landscape.localPosition + landscape.InverseTransformPoint(new Vector3(Mathf.Lerp(LminH, LmaxH, 0.95f), Mathf.Lerp(otherSides[2].y, LminW, 0.1f), 0));
            else
                pos = landscape.localPosition + landscape.InverseTransformPoint(new Vector3(Mathf.Lerp(LminH, LmaxH, 0.05f), Mathf.Lerp(playerSides[2].y, LminW, 0.1f), 0));
        }
        else
        {
            pos = landscape.localPosition + landscape.InverseTransformPoint(new Vector3(Mathf.Lerp(LminH, LmaxH, 0.92f), Mathf.Lerp(LmaxW, otherSides[0].y, 0), 0));
        }

        // The landscape pile always starts from seat 0's rotation, turned 180° for even seats in
        // scopone.
        Quaternion landscapeRotation = TableManager.Instances[UIElements.Landscape].PlayersPositions[0].Rotation;

        if(MatchManager.CurrentMatch.Scopone && index % 2 == 0)
            landscapeRotation *= Quaternion.Euler(0, 0, 180);

        if(!gotScopa)
        {
            foreach(Card c in cards)
            {
                c.manager[1].Scale(c.transform[1].localScale.x * 0.9f);
                c.manager[1].ForceKeepOnMovingLayer = false;
                c.manager[1].Move(pos, new List<Quaternion>() { landscapeRotation * Quaternion.Euler(0, 0, Random.Range(-5.0f, 5.0f)) }, true, null, null, animDuration);
            }
        }
        else
        {
            for(int i = 0; i < cards.Count - 1; i++)
            {
                cards[i].manager[1].Scale(cards[i].transform[1].localScale.x * 0.9f);
                cards[i].manager[1].ForceKeepOnMovingLayer = false;
                cards[i].manager[1].Move(pos, new List<Quaternion>() { landscapeRotation * Quaternion.Euler(0, 0, Random.Range(-5.0f, 5.0f)) }, true, null, null, animDuration);
            }

            Card sc = cards[cards.Count - 1];

            if(index % 2 == 0)
            {
                if(MatchManager.CurrentMatch.Scopone)
                {
                    // Landscape scopa cards step further, by 0.15 of a reduced card width per
                    // scopa, starting at 0.1; odd seats start at 0.
                    float correction = 0.1f + GetTeam().Scope.Count * (Card.CardSize[UIElements.Landscape].x * 0.9f * 0.15f * UIElements.UIRoot.localScale.x);
                    pos = landscape.localPosition + landscape.InverseTransformPoint(new Vector3(Mathf.Lerp(LminH, LmaxH, 0.95f), Mathf.Lerp(otherSides[2].y, LminW, correction), 0));
                }
                else
                {
                    float correction = 0.1f + GetTeam().Scope.Count * (Card.CardSize[UIElements.Landscape].x * 0.9f * 0.15f * UIElements.UIRoot.localScale.x);
                    pos = landscape.localPosition + landscape.InverseTransformPoint(new Vector3(Mathf.Lerp(LminH, LmaxH, 0.05f), Mathf.Lerp(playerSides[2].y, LminW, correction), 0));
                }
            }
            else
            {
                float correction = GetTeam().Scope.Count * (Card.CardSize[UIElements.Landscape].x * 0.9f * 0.15f * UIElements.UIRoot.localScale.x);
                pos = landscape.localPosition + landscape.InverseTransformPoint(new Vector3(Mathf.Lerp(LminH, LmaxH, 0.92f), Mathf.Lerp(LmaxW, otherSides[0].y, correction), 0));
            }

            foreach(Card crd in GetTeam().Taken)
            {
                crd.transform[1].parent = TableManager.NonStatic.Find(UIElements.Landscape);
                crd.manager[1].RefreshParent();
            }

            sc.manager[1].ForceKeepOnMovingLayer = false;
            sc.manager[1].Scale(sc.transform[1].localScale.x * 0.9f);
            TableManager.Instances[UIElements.Landscape].StartCoroutine(ChangeDepthAfter(sc.manager[1], -GetTeam().Scope.Count * 2, animDuration / 2));
            sc.manager[1].Move(pos, new List<Quaternion>() { landscapeRotation }, false, new EventDelegate(() =>
            {
                foreach(Card crd in GetTeam().Taken)
                {
                    crd.transform[1].parent = TableManager.Static.Find(UIElements.Landscape);
                    crd.manager[1].RefreshParent();
                }
            }), null, animDuration);
        }

        // Points are calculated and the turn advanced a quarter of the animation after the cards
        // start flying, so the next turn does not wait for them to land.
        t = Time.timeSinceLevelLoad;
        while(Time.timeSinceLevelLoad - t < animDuration * 0.25f)
            yield return new WaitForEndOfFrame();

        if(MatchManager.CurrentMatch == null)
            yield break;
        MatchManager.CalculatePoints();
        // Records who made this capture in MatchManager.LastHandTaker.
        MatchManager.LastHandTaker = index;

        MatchManager.NextTurn();
    }

    /// <summary>
    /// Sets a view's depth after delay seconds, skipping the change if the manager is null by then.
    /// </summary>
    IEnumerator ChangeDepthAfter(CardManager cm, int depth, float delay)
    {
        float t = Time.timeSinceLevelLoad;
        while(Time.timeSinceLevelLoad - t < delay)
            yield return 0;

        if(cm != null)
            cm.depth = depth;
    }

    /// <summary>
    /// Returns the local position of hand slot cardIndex out of total for one view. Slots are
    /// spaced one card length along the seat's displacement vector from the seat position. With
    /// reordering, the cards are centred on the current hand size; without it they are centred on a
    /// fixed slot count, so gaps stay where cards were played.
    /// </summary>
    public Vector3 CardPosition(int layer, int cardIndex, int total, bool forceOrdered = false)
    {
        bool reorderHand = BetterPrefs.GetBool("ReorderHand", true) && !forceOrdered;

        if(MatchManager.CurrentMatch == null)
        {
            Debug.LogError("CardPosition without CurrentMatch");
            // Without a match there is no seat to measure from, so the zero vector is returned
            // after logging.
            return Vector3.zero;
        }

        var table = TableManager.Instances[OrientationManager.GetOrientationFromLayer(layer)];

        Vector3 pos = table.PlayersPositions[index].LocalPosition;
        // The fixed slot count used without reordering: 3 outside scopone; in scopone 5 for the
        // local player's portrait view and 10 otherwise.
        float avoidedLength = MatchManager.CurrentMatch.Scopone ?
            (this == MatchManager.CurrentMatch.Me && layer == OrientationManager.PortraitLayer ? 5.0f : 10.0f) : 
            3.0f;

        float length = Card.CardSize[OrientationManager.GetOrientationFromLayer(layer)].x;
        // The spacing grows with the local player's enlarged cards, by 1/0.72 except in the
        // scopone portrait view.
        if(this == MatchManager.CurrentMatch.Me)
        {
            if(!MatchManager.CurrentMatch.Scopone ||
               layer == OrientationManager.LandscapeLayer)
                length /= 0.72f;
        }
        // In the scopone landscape view the local player's spacing is also divided by 1.5.
        if(this == MatchManager.CurrentMatch.Me && MatchManager.CurrentMatch.Scopone && layer == OrientationManager.LandscapeLayer)
                length /= 1.5f;


        Vector3 moveBy = Vector3.zero;
        // The local player's cards are raised by a fraction of the card height: a quarter in the
        // portrait view and a seventh in landscape, or an eighth in the scopone portrait view.
        if(this == MatchManager.CurrentMatch.Me)
        {
            if(MatchManager.CurrentMatch.Scopone && layer == OrientationManager.PortraitLayer)
                moveBy = new Vector3(0, Card.CardSize[OrientationManager.GetOrientationFromLayer(layer)].y / (OrientationManager.GetOrientationFromLayer(layer).Equals(UIElements.Portrait) ? 8.0f : 14.0f), 0);
            else
                moveBy = new Vector3(0, Card.CardSize[OrientationManager.GetOrientationFromLayer(layer)].y / (OrientationManager.GetOrientationFromLayer(layer).Equals(UIElements.Portrait) ? 4.0f : 7.0f), 0);
        }

        // The scopone local portrait hand uses two rows of five: slots 5 to 9 shift right by a
        // tenth of a card width and up by height/1.5, and slots 0 to 4 shift left by the same
        // tenth.
        if(this == MatchManager.CurrentMatch.Me && MatchManager.CurrentMatch.Scopone && layer == OrientationManager.PortraitLayer)
        {
            if(cardIndex >= 5)
                moveBy += new Vector3(Card.CardSize[OrientationManager.GetOrientationFromLayer(layer)].x / 10, Card.CardSize[OrientationManager.GetOrientationFromLayer(layer)].y / 1.5f, 0);
            else
                moveBy -= new Vector3(Card.CardSize[OrientationManager.GetOrientationFromLayer(layer)].x / 10, 0, 0);
        }

        // Other players in scopone have avoidedLength 10, so the spacing is divided by 10 + 1 - 5
        // = 6 and their hands overlap tightly.
        if(this != MatchManager.CurrentMatch.Me && MatchManager.CurrentMatch.Scopone)
            length /= avoidedLength + 1.0f - 5.0f;

        Vector3 displacement = table.PlayersPositions[index].DisplacementVector(length);

        if(reorderHand)
        {
            // The two-row hand is centred on at most 5 cards per row, with slots 5 to 9 mapped
            // back to 0 to 4.
            if(MatchManager.CurrentMatch.Scopone && this == MatchManager.CurrentMatch.Me && layer == OrientationManager.PortraitLayer)
            {
                if(cardIndex >= 5)
                    cardIndex -= 5;
                if(total > 5)
                    total = 5;
            }
            // Offset = (cardIndex - (total-1)/2) displacements. With total 3, slots 0, 1, 2 land
            // at -1, 0 and +1.
            return pos + cardIndex * displacement - (total - 1) / 2.0f * displacement + moveBy;
        }
        else
        {
            if(MatchManager.CurrentMatch.Scopone && this == MatchManager.CurrentMatch.Me && layer == OrientationManager.PortraitLayer && cardIndex >= 5)
                cardIndex -= 5;
            // Offset = (cardIndex - (avoidedLength-1)/2) displacements. With avoidedLength 3,
            // slots are always at -1, 0, +1 whatever the hand size.
            return pos + cardIndex * displacement - (avoidedLength - 1) / 2.0f * displacement + moveBy;
        }
    }
}
