/*
 * Runs one card match at a time in single-player, online or Bluetooth play. It starts matches,
 * queues played moves in move-ID order, advances turns one at a time, and scores and reports each
 * finished game. Moves reach MoveQueue through MoveReceived. SendMove calls it directly in
 * single-player, and _OnMultiMoveReceived calls it for network moves. NextTurn only sets a flag,
 * and FixedUpdate turns that flag into a _NextTurn coroutine. That coroutine collects leftover
 * table cards, ends the match, refills hands, or passes the current seat's queued move to
 * ConsumeMove. The static fields CurrentMatch, MoveQueue, LastPlayed, ProcessingTurn and canMove
 * are shared by all these coroutines.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using Daltebex;
using UnityEngine;

/// <summary>
/// Almost all match state is static and reached through Instance, so the scene holds at most one
/// running match at a time.
/// </summary>
public class MatchManager : BetterMonoBehaviour<MatchManager>
{
    public static bool IsScopone = false;

    /// <summary>
    /// MatchEnd increments this when my team is the winner. It resets it to zero on a loss and also
    /// when there is no single winner, because Winners is then null.
    /// </summary>
    public static int WinsInARow = 0;

    /// <summary>
    /// Running point totals per team across consecutive games, indexed like CurrentMatch.Teams.
    /// MatchEnd adds to it, and SetMatchLength clears it once a series is over. It holds two
    /// entries, or three for a three-player match.
    /// </summary>
    public static int[] MultiMatchData = null;

    /// <summary>
    /// Null between matches. Most static helpers here return early or do nothing while it is null.
    /// </summary>
    public static Match CurrentMatch = null;

    /// <summary>
    /// Seat index of the player who moved last. CurrentTurn is computed from it on every read, so
    /// updating this field is what moves the turn on.
    /// </summary>
    public static int LastPlayed = 0;

    /// <summary>
    /// Written by the CurrentTurn getter on every read. That getter never reads it back.
    /// </summary>
    private static int _CurrentTurn = -2;

    /// <summary>
    /// Seat that receives the cards still on the table once all cards are played. Each match start
    /// sets it to the dealer.
    /// </summary>
    public static int LastHandTaker = -1;

    /// <summary>
    /// Lock held by _NextTurn so only one turn is processed at a time. MatchEndChecker also skips
    /// its check while this is true.
    /// </summary>
    public static bool ProcessingTurn = false;

    /// <summary>
    /// Set back to false at each match start.
    /// </summary>
    public static bool ReceivedMatchEnd = false;

    /// <summary>
    /// Number of score uploads whose callback has not yet arrived. When it reaches zero, stats are
    /// pushed to storage.
    /// </summary>
    private int scoresToSend;

    /// <summary>
    /// Mirrors OnApplicationPause. The turn coroutines spin while it is true, so no turn advances
    /// while the app is paused.
    /// </summary>
    private bool bg = false;

    /// <summary>
    /// Set by NextTurn and cleared by FixedUpdate. Several NextTurn calls before one physics tick
    /// therefore start only one _NextTurn.
    /// </summary>
    private bool TurnEnded = false;

    /// <summary>
    /// Only a single-player match without story progress honours the saved preference; every other
    /// case plays to 11. Example: a preference of 1 gives 21 in single-player but 11 online.
    /// </summary>
    public static MatchLength SelectedMatchLength
    {
        get
        {
            if (CurrentMatch != null && CurrentMatch.Type != MatchManager.Type.SinglePlayer)
            {
                return MatchLength.Points11;
            }

            // A currentProgress of zero or more forces 11 points even in single-player.
            if (CurrentMatch != null && CurrentMatch.Type == MatchManager.Type.SinglePlayer && StorieNatale.currentProgress >= 0)
            {
                return MatchLength.Points11;
            }

            // Preference value 0, and any value other than 1, maps to 11 points.
            if (BetterPrefs.GetInt("MatchLength", 0) == 0)
            {
                return MatchLength.Points11;
            }
            else if (BetterPrefs.GetInt("MatchLength", 0) == 1)
            {
                return MatchLength.Points21;
            }
            return MatchLength.Points11;
        }
    }

    /// <summary>
    /// Awake subscribes SetMatchLength and then StartMatchEndChecker. InitMatch and _StartBTGame
    /// raise it before the first deal, while _StartMultiplayerGame raises it after dealing.
    /// </summary>
    public static event MatchManager.MatchStartedEvent OnMatchStart;

    /// <summary>
    /// Raised from MatchEnd after points, winners and story objectives are settled, and before any
    /// score upload.
    /// </summary>
    public static event MatchManager.MatchEndedEvent OnMatchEnd;

    /// <summary>
    /// The bot list last applied from room properties, kept with a trailing comma.
    /// OnRoomPropertyChanged compares against it so that SetBots runs only when the list really
    /// changes.
    /// </summary>
    public string lastBots = string.Empty;

    /// <summary>
    /// Gate that lets one ConsumeMove at a time apply a move. _NextTurn opens it before handing out
    /// a move. ConsumeMove closes it, and reopens it only if the requested queue index does not
    /// exist.
    /// </summary>
    public static bool canMove = false;

    /// <summary>
    /// Pause in seconds before a turn that is not mine. Preference 0 gives 0.3 s, 1 gives 0.2 s, 2
    /// gives 0.1 s and -100 gives 0.01 s. Any other value falls back to 0.2 s.
    /// </summary>
    private static float TurnDelay
    {
        get
        {
            switch (BetterPrefs.GetInt("AnimationSpeed", 1))
            {
                case 0:
                    return 0.3f;

                case 1:
                    return 0.2f;

                case 2:
                    return 0.1f;

                case -100:
                    return 0.01f;

                default:
                    return 0.2f;
            }
        }
    }

    /// <summary>
    /// Loads the decks if none are loaded, starts empty series totals, and wires the online
    /// callbacks and the match-start handlers.
    /// </summary>
    private void Awake()
    {
        if (DeckSelection.DownloadedDecks == null)
        {
            DeckSelection.LoadDecks();
        }
        DebugEnabled = false;
        // Passing 4 yields a two-entry array of zeros, because only 3 keeps three entries.
        ResetMultiMatchData(4);
        MultiplayerManager.Instance.OnMoveReceivedEvent += OnMultiMoveReceived;
        MultiplayerManager.Instance.RoomPropertiesChangedEvent += OnRoomPropertyChanged;
        MultiplayerManager.Instance.OnUserTimedOutEvent += OnUserTimedOut;
        MultiplayerManager.Instance.OnStateChangedEvent += OnMultiStateChanged;
        MultiplayerManager.Instance.OnUserPausedEvent += OnMultiUserPaused;
        MultiplayerManager.Instance.OnUserResumedEvent += OnMultiUserResumed;
        // On every match start the series totals are checked or reset first, and then the
        // end-of-match polling is scheduled.
        OnMatchStart += SetMatchLength;
        OnMatchStart += StartMatchEndChecker;
    }

    /// <summary>
    /// Starts a local match. A player count outside 2 to 4 is only logged, and no state changes.
    /// Otherwise it sizes both table layouts, builds a new Match and Deck, makes the dealer the
    /// last hand taker, raises OnMatchStart as SinglePlayer, and deals.
    /// </summary>
    public static void InitMatch(int players, int dealer = -1, int me = 0)
    {
        if (players < 2 || players > 4)
        {
            Debug.LogError("number of players error");
            return;
        }
        TableManager.Instances[UIElements.Portrait].SetTable(players);
        TableManager.Instances[UIElements.Landscape].SetTable(players);
        CurrentMatch = new Match(players, dealer, me);
        CurrentMatch.Deck = new Deck(DeckSelection.SelectedDeckPrefab);
        LastHandTaker = CurrentMatch.Dealer;
        ReceivedMatchEnd = false;
        if (OnMatchStart != null)
        {
            OnMatchStart(Type.SinglePlayer, players);
        }
        CurrentMatch.HasStarted = true;
        // Every opening deal in this class passes -1 as the start seat.
        Deal(-1);
    }

    /// <summary>
    /// Builds an online match from an INITIALIZE move. It waits for the room to fill, creates the
    /// Match, opens the match UI, and loads the shared card order from the move's "d" array. It
    /// then waits until matchOrder lists every player before asking MultiplayerManager for the next
    /// turn. Whenever the room disappears during a wait, it returns to the main menu.
    /// </summary>
    private IEnumerator InitMultiMatch(Move initMove)
    {
        if (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom == null)
        {
            UIManager.GoToMainMenu();
            yield break;
        }
        // Polls once per frame until the user count equals numberOfPlayers, or until the room is
        // gone.
        while (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom != null && BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom.numberOfPlayers != BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom.users.Count)
        {
            yield return 0;
        }
        if (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom == null)
        {
            UIManager.GoToMainMenu();
            yield break;
        }
        try
        {
            CurrentMatch = new Match(BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom, initMove);
        }
        catch (Exception e)
        {
            LogError(new object[]
            {
                e.Message + e.StackTrace
            });
        }
        // Online matches accept only 2 or 4 players. Any other count clears CurrentMatch and ends
        // the coroutine without starting the UI.
        if (CurrentMatch.NumberOfPlayers != 2 && CurrentMatch.NumberOfPlayers != 4)
        {
            LogError(new object[]
            {
                "number of players error"
            });
            CurrentMatch = null;
        }
        else
        {
            try
            {
                UIManager.StartMatch(CurrentMatch.NumberOfPlayers, MatchManager.Type.MultiPlayer, false);
            }
            catch (Exception e)
            {
                LogError(new object[]
                {
                    e.Message + e.StackTrace
                });
            }
            // Five end-of-frame waits delay configuring the deck and tables until five frames
            // after StartMatch.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            if (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom == null)
            {
                UIManager.GoToMainMenu();
                yield break;
            }
            try
            {
                // Every client builds its deck from the same ordered global IDs taken from the
                // init move. For example, {"d":[12,3,...]} puts card 12 first.
                List<int> cards = new List<int>();
                JSONNode moveData = JSON.Parse(initMove.move);
                JSONArray deck = moveData["d"].AsArray;
                for (int i = 0; i < deck.Count; i++)
                {
                    cards.Add(deck[i].AsInt);
                }
                ReceivedMatchEnd = false;
                CurrentMatch.Deck = new Deck(DeckSelection.SelectedDeckPrefab, cards);
                foreach (DeckCounter deckCounter in DeckCounter.Instances)
                {
                    deckCounter.InitCounter(CurrentMatch.Deck);
                }
                TableManager.Instances[UIElements.Portrait].SetTable(CurrentMatch.NumberOfPlayers);
                TableManager.Instances[UIElements.Landscape].SetTable(CurrentMatch.NumberOfPlayers);
                Instance.Log(new object[]
                {
                    "Init match done"
                });
            }
            catch (Exception e)
            {
                LogError(new object[]
                {
                    e.Message + e.StackTrace
                });
                // Any failure while building the deck or tables forces a disconnect; the room
                // check below then sends the user to the main menu.
                MultiplayerManager.Instance.ForceDisconnect();
            }
            if (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom == null)
            {
                UIManager.GoToMainMenu();
                yield break;
            }
            // The online turn only advances once matchOrder has one entry per player.
            while (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom != null && BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom.matchOrder.Count != BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom.numberOfPlayers)
            {
                yield return 0;
            }
            if (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom == null)
            {
                UIManager.GoToMainMenu();
                yield break;
            }
            MultiplayerManager.Instance.NextTurn();
        }
        yield break;
    }

    /// <summary>
    /// Sizes the totals by team: a three-player match gets three entries, and every other count
    /// gets two. This is because 2 and 4 players both score as two teams.
    /// </summary>
    public static void ResetMultiMatchData(int players)
    {
        // Examples: 4 becomes 2, 2 stays 2, and 3 stays 3.
        players = players == 3 ? 3 : 2;
        MultiMatchData = new int[players];
        for (int i = 0; i < players; i++)
        {
            MultiMatchData[i] = 0;
        }
    }

    /// <summary>
    /// Runs on every match start. Totals are reset only when the previous series is finished, or
    /// when there is none, so unfinished series keep accumulating game after game.
    /// </summary>
    private void SetMatchLength(MatchManager.Type type, int players)
    {
        if (IsMultiMatchOver())
        {
            ResetMultiMatchData(players);
        }
    }

    /// <summary>
    /// A series is over when exactly one team holds the highest total and that total has reached
    /// the target. Examples with target 11: [12, 9] is over, [12, 12] is not because of the tie,
    /// and [10, 3] is not. A null array counts as over.
    /// </summary>
    public static bool IsMultiMatchOver()
    {
        if (MultiMatchData == null)
        {
            return true;
        }
        int target = 11;
        if (SelectedMatchLength == MatchLength.Points21)
        {
            target = 21;
        }
        // Starting at -1 lets an all-zero array still find a leader value. An empty array leaves
        // leaders at 0 and highest at -1, so it returns false.
        int highest = -1;
        foreach (int score in MultiMatchData)
        {
            if (score > highest)
            {
                highest = score;
            }
        }
        int leaders = 0;
        foreach (int score in MultiMatchData)
        {
            if (score == highest)
            {
                leaders++;
            }
        }
        // A shared lead blocks the end even when both teams are above the target, so play
        // continues until the tie breaks.
        if (leaders > 1)
        {
            return false;
        }
        if (highest >= target)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Takes comma-separated player IDs and makes exactly the matching players of the match bots;
    /// it falls back to CurrentMatch when no match is given. Empty entries and IDs without a
    /// matching player are ignored. Setting botsSet releases the wait in _NextTurn.
    /// </summary>
    public static void SetBots(string bots, Match match = null)
    {
        if (match == null)
        {
            match = CurrentMatch;
        }
        if (match == null)
        {
            return;
        }
        Instance.Log(new object[]
        {
            "Setting bots:",
            bots
        });
        string[] ids = bots.Split(new char[]
        {
            ','
        });
        List<string> added = new List<string>();
        List<string> botIDs = new List<string>();
        foreach (string id in ids)
        {
            if (id != null && id.Length > 0)
            {
                Player player = match.GetPlayerByID(id);
                if (player != null)
                {
                    if (!match.Bots.Contains(player.ID))
                    {
                        added.AddOnce(player.ID);
                    }
                    botIDs.AddOnce(player.ID);
                }
            }
        }
        // The list is replaced, not extended, so a player missing from the string stops being a
        // bot.
        match.Bots.Clear();
        match.Bots.AddRange(botIDs);
        match.botsSet = true;
    }

    /// <summary>
    /// Plays for the bot in the current seat. Online it first waits a random 0.75 to 1.5 seconds,
    /// then asks AI.ChooseCard for a card and its captures. The choice goes through SendMove, the
    /// same path a human move takes.
    /// </summary>
    private static IEnumerator _SendBotMove()
    {
        if (CurrentMatch.Type == MatchManager.Type.MultiPlayer)
        {
            float tt = Time.timeSinceLevelLoad;
            float delay = UnityEngine.Random.Range(0.75f, 1.5f);
            while (Time.timeSinceLevelLoad - tt < delay)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        PlayCard pc = AI.ChooseCard(CurrentMatch.Players[MatchManager.CurrentTurn], CurrentMatch, false);
        MatchManager.SendMove(CurrentTurn, pc.card, pc.toTake, true);
        yield break;
    }

    /// <summary>
    /// Runs the Bluetooth start on the manager instance so it can wait across frames.
    /// </summary>
    public static void StartBTGame(int dealer)
    {
        Instance.StartCoroutine(_StartBTGame(dealer));
    }

    /// <summary>
    /// Waits one second, then until a match with a deck exists, before it sets the dealer, raises
    /// OnMatchStart as Bluetooth and deals.
    /// </summary>
    private static IEnumerator _StartBTGame(int dealer)
    {
        float t = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - t < 1f)
        {
            yield return new WaitForEndOfFrame();
        }
        while (CurrentMatch == null || CurrentMatch.Deck == null)
        {
            yield return new WaitForEndOfFrame();
        }
        CurrentMatch.Dealer = dealer;
        LastHandTaker = CurrentMatch.Dealer;
        ReceivedMatchEnd = false;
        // An empty bot list with botsSet true means _NextTurn never waits for bot data and never
        // starts a bot move in Bluetooth play.
        CurrentMatch.Bots = new List<string>();
        CurrentMatch.botsSet = true;
        if (OnMatchStart != null)
        {
            OnMatchStart(Type.Bluetooth, CurrentMatch.NumberOfPlayers);
        }
        CurrentMatch.HasStarted = true;
        Deal(-1);
        yield break;
    }

    /// <summary>
    /// Started when the online state becomes InMatch. It waits up to five real-time seconds for a
    /// live match that has a deck and has not ended; if none appears, nothing happens. The first ID
    /// in the room's matchOrder then becomes the dealer.
    /// </summary>
    private IEnumerator _StartMultiGame()
    {
        float t = Time.realtimeSinceStartup;
        while ((CurrentMatch == null || CurrentMatch.Deck == null || CurrentMatch.MatchEnded) && Time.realtimeSinceStartup - t < 5f)
        {
            yield return 0;
        }
        if (CurrentMatch != null && CurrentMatch.Deck != null && !CurrentMatch.MatchEnded && BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom != null)
        {
            while (BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom.matchOrder.Count == 0)
            {
                yield return 0;
            }
            Player cP = CurrentMatch.GetPlayerByID(BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom.matchOrder[0]);
            // Retries each frame until that first ID maps to a player of the current match.
            while (cP == null)
            {
                cP = CurrentMatch.GetPlayerByID(BetterMonoBehaviour<MultiplayerManager>.Instance.CurrentRoom.matchOrder[0]);
                yield return null;
            }
            CurrentMatch.botsSet = true;
            MatchManager.StartMultiplayerGame(cP.index);
        }
        yield break;
    }

    /// <summary>
    /// Requires CurrentMatch to exist. A dealer outside the valid seat range is silently ignored.
    /// </summary>
    public static void StartMultiplayerGame(int dealer)
    {
        if (dealer >= 0 && dealer < MatchManager.CurrentMatch.Players.Length)
        {
            Instance.StartCoroutine(_StartMultiplayerGame(dealer));
        }
    }

    /// <summary>
    /// Same waits as the Bluetooth start, but it leaves Bots alone and deals before raising
    /// OnMatchStart as MultiPlayer.
    /// </summary>
    private static IEnumerator _StartMultiplayerGame(int dealer)
    {
        float t = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - t < 1f)
        {
            yield return new WaitForEndOfFrame();
        }
        while (CurrentMatch == null || CurrentMatch.Deck == null)
        {
            yield return new WaitForEndOfFrame();
        }
        CurrentMatch.Dealer = dealer;
        LastHandTaker = CurrentMatch.Dealer;
        ReceivedMatchEnd = false;
        CurrentMatch.HasStarted = true;
        Deal(-1);
        if (OnMatchStart != null)
        {
            OnMatchStart(Type.MultiPlayer, CurrentMatch.NumberOfPlayers);
        }
        yield break;
    }

    /// <summary>
    /// Does nothing without a match; otherwise the deck deals starting from the given seat.
    /// </summary>
    public static void Deal(int from = -1)
    {
        if (CurrentMatch == null)
        {
            return;
        }
        CurrentMatch.Deck.Deal(from);
    }

    /// <summary>
    /// Recomputed from LastPlayed on every read. Example: with four players and LastPlayed 3, the
    /// turn is seat 0.
    /// </summary>
    public static int CurrentTurn
    {
        get
        {
            _CurrentTurn = NextPlayer(LastPlayed);
            return _CurrentTurn;
        }
    }

    /// <summary>
    /// Wraps around the table. With four players, 1 gives 2 and 3 gives 0, and -1 gives 0. Without
    /// a match the input is returned unchanged.
    /// </summary>
    public static int NextPlayer(int current)
    {
        if (CurrentMatch == null)
        {
            return current;
        }
        return (current >= CurrentMatch.NumberOfPlayers - 1) ? 0 : (current + 1);
    }

    /// <summary>
    /// Wraps the other way. With four players, 0 gives 3 and 2 gives 1, and any negative seat also
    /// gives 3.
    /// </summary>
    public static int PreviousPlayer(int current)
    {
        if (CurrentMatch == null)
        {
            return current;
        }
        return (current <= 0) ? (CurrentMatch.NumberOfPlayers - 1) : (current - 1);
    }

    /// <summary>
    /// Only raises a flag. The turn is processed from the next FixedUpdate, not inside this call.
    /// </summary>
    public static void NextTurn()
    {
        Instance.TurnEnded = true;
    }

    /// <summary>
    /// Counts the score uploads that MatchEnd makes, so SentScore knows when the last callback has
    /// arrived. Single-player or online play adds one, and online play while the date is within
    /// NataleExpireDate adds one more. A matching tournament adds another. Example: an online win
    /// before that date in a matching Wins tournament gives 3.
    /// </summary>
    private int GetScoresToSend()
    {
        int count = 0;
        if (MatchManager.CurrentMatch != null)
        {
            if (MatchManager.CurrentMatch.Type == MatchManager.Type.SinglePlayer || MatchManager.CurrentMatch.Type == MatchManager.Type.MultiPlayer)
            {
                count++;
                if (MatchManager.CurrentMatch.Type == MatchManager.Type.MultiPlayer)
                {
                    if (AppLoader.SafeNow.Date <= AppLoader.NataleExpireDate.Date)
                    {
                        count++;
                    }
                }
                Tournament activeTournament = TournamentsManager.GetActiveTournament((MatchManager.CurrentMatch.Type == MatchManager.Type.SinglePlayer) ? TournamentType.SinglePlayer : TournamentType.Multiplayer);
                // The tournament upload counts only without story progress and when the seat count
                // equals the tournament's number. It also needs either a Score tournament, or a
                // Wins tournament that my team has won.
                if (StorieNatale.currentProgress < 0 && activeTournament != null && MatchManager.CurrentMatch.NumberOfPlayers == activeTournament.number && ((MatchManager.CurrentMatch.Winners != null && MatchManager.CurrentMatch.Me.GetTeam(null) != null && MatchManager.CurrentMatch.Me.GetTeam(null) == MatchManager.CurrentMatch.Winners && activeTournament.scoreType == TournamentScoreType.Wins) || activeTournament.scoreType == TournamentScoreType.Score))
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Recomputes every team's points from scratch; it falls back to CurrentMatch when no match is
    /// given. One point each goes to the team with more than 20 cards, more than 5 denari, and the
    /// single best primiera sum. Each scopa and the settebello add further points. ReBello and
    /// Napola count only in single-player with their preference on. The ended checks read
    /// CurrentMatch.MatchEnded, not m's.
    /// </summary>
    public static void CalculatePoints(Match m = null)
    {
        if (m == null)
        {
            m = CurrentMatch;
        }
        if (m == null)
        {
            return;
        }
        // After the match has ended, each team's derived piles are refreshed by calling
        // UpdatePoints with an empty list before counting.
        if (MatchManager.CurrentMatch.MatchEnded)
        {
            foreach (Team team in m.Teams)
            {
                team.UpdatePoints(new List<Card>());
            }
        }
        int cardsTeam = -1;
        int denariTeam = -1;
        int primieraTeam = -1;
        int bestPrimiera = 0;
        for (int i = 0; i < m.Teams.Length; i++)
        {
            // Strictly more than 20 means a 20 to 20 split gives nobody the cards point.
            if (m.Teams[i].Taken.Count > 20)
            {
                if (MatchManager.CurrentMatch.MatchEnded)
                {
                    Instance.Log(new object[]
                    {
                        "team " + i + " carte " + m.Teams[i].Taken.Count
                    });
                }
                cardsTeam = i;
            }
            if (m.Teams[i].Denari.Count > 5)
            {
                if (MatchManager.CurrentMatch.MatchEnded)
                {
                    Instance.Log(new object[]
                    {
                        "team " + i + " denari " + m.Teams[i].Denari.Count
                    });
                }
                denariTeam = i;
            }
            // Primiera is the sum of points over the team's Primiera cards, and the best starts at
            // 0, so a team summing 0 never wins it. A tie with the current best clears the winner,
            // and only a later higher sum sets one again. Examples: 78 and 78 give no winner; 70,
            // 70, 80 give team 2; 80, 70, 80 give no winner.
            int primiera = 0;
            foreach (Card card in m.Teams[i].Primiera)
            {
                primiera += card.points;
            }
            if (primiera > bestPrimiera)
            {
                bestPrimiera = primiera;
                primieraTeam = i;
                if (MatchManager.CurrentMatch.MatchEnded)
                {
                    Instance.Log(new object[]
                    {
                        "team " + i + " primiera " + primiera
                    });
                }
            }
            else if (primiera == bestPrimiera)
            {
                primieraTeam = -1;
            }
        }
        for (int j = 0; j < m.Teams.Length; j++)
        {
            // Resetting to zero first makes repeated calls give the same result instead of piling
            // up points.
            m.Teams[j].Points = 0;
            if (MatchManager.CurrentMatch.MatchEnded)
            {
                Instance.Log(new object[]
                {
                    "point " + j
                });
            }
            if (cardsTeam == j)
            {
                m.Teams[j].Points++;
            }
            if (MatchManager.CurrentMatch.MatchEnded)
            {
                Instance.Log(new object[]
                {
                    "carte " + m.Teams[j].Points
                });
            }
            if (denariTeam == j)
            {
                m.Teams[j].Points++;
            }
            if (MatchManager.CurrentMatch.MatchEnded)
            {
                Instance.Log(new object[]
                {
                    "denari " + m.Teams[j].Points
                });
            }
            if (primieraTeam == j)
            {
                m.Teams[j].Points++;
            }
            if (MatchManager.CurrentMatch.MatchEnded)
            {
                Instance.Log(new object[]
                {
                    "primiera " + m.Teams[j].Points
                });
            }
            // Each entry in Scope adds one point.
            m.Teams[j].Points += m.Teams[j].Scope.Count;
            if (MatchManager.CurrentMatch.MatchEnded)
            {
                Instance.Log(new object[]
                {
                    "scope " + m.Teams[j].Points
                });
            }
            if (m.Teams[j].SetteBello)
            {
                m.Teams[j].Points++;
            }
            if (MatchManager.CurrentMatch.MatchEnded)
            {
                Instance.Log(new object[]
                {
                    "sette " + m.Teams[j].Points
                });
            }
            // ReBello counts only when its preference is on and the match is single-player; Napola
            // below follows the same rule and adds one point per entry.
            if (m.Teams[j].ReBello && BetterPrefs.GetBool("ReBello", false) && m.Type == MatchManager.Type.SinglePlayer)
            {
                m.Teams[j].Points++;
            }
            if (MatchManager.CurrentMatch.MatchEnded)
            {
                Instance.Log(new object[]
                {
                    "re " + m.Teams[j].Points
                });
            }
            if (BetterPrefs.GetBool("Napola", false) && m.Type == MatchManager.Type.SinglePlayer)
            {
                m.Teams[j].Points += m.Teams[j].Napola.Count;
            }
            if (MatchManager.CurrentMatch.MatchEnded)
            {
                Instance.Log(new object[]
                {
                    "napola " + m.Teams[j].Points
                });
            }
        }
    }

    /// <summary>
    /// Closes a finished game. It scores the teams, picks the winner and updates the streak, then
    /// adds this game's team points to the series totals. It updates tournament and story progress,
    /// raises OnMatchEnd and uploads scores. Finally it shows the end screen and stops the polling
    /// checker. It returns early if my team cannot be found.
    /// </summary>
    private void MatchEnd()
    {
        MatchManager.CurrentMatch.MatchEnded = true;
        if (CurrentMatch == null)
        {
            LogError(new object[]
            {
                "Match null in MatchEnd()"
            });
            return;
        }
        Team team = CurrentMatch.Me.GetTeam(null);
        if (team == null)
        {
            LogError(new object[]
            {
                "Can't find my team MatchEnd()"
            });
            return;
        }
        Instance.Log(new object[]
        {
            "Match Ended"
        });
        CalculatePoints(null);
        CurrentMatch.Winners = Evaluation.GetMatchWinnerTeam(CurrentMatch);
        if (CurrentMatch.Winners != null && team == CurrentMatch.Winners)
        {
            WinsInARow++;
        }
        else
        {
            WinsInARow = 0;
        }
        // Missing totals are created from the player count, so a four-player match gets two
        // entries.
        if (MultiMatchData == null)
        {
            ResetMultiMatchData(CurrentMatch.NumberOfPlayers);
        }
        // Team i's points go into entry i. Example: totals [8, 5] plus this game's [3, 2] become
        // [11, 7], which IsMultiMatchOver treats as finished at target 11.
        for (int i = 0; i < CurrentMatch.Teams.Length; i++)
        {
            if (CurrentMatch.Teams[i] != null)
            {
                MultiMatchData[i] += CurrentMatch.Teams[i].Points;
            }
        }
        Tournament activeTournament = TournamentsManager.GetActiveTournament((MatchManager.CurrentMatch.Type == MatchManager.Type.SinglePlayer) ? TournamentType.SinglePlayer : TournamentType.Multiplayer);
        // A tournament game is counted only when the series has just finished, the tournament is
        // neither expired nor out of its time window, and the seat count matches.
        if (activeTournament != null && IsMultiMatchOver() && !TournamentsManager.IsExpired(activeTournament) && TournamentsManager.IsRightTime(activeTournament) && CurrentMatch.NumberOfPlayers == activeTournament.number)
        {
            StatisticsManager.MyStatistics.PlayedT++;
        }
        Team totalWinnerTeam = Evaluation.GetTotalWinnerTeam(CurrentMatch);
        if (StorieNatale.currentProgress >= 0)
        {
            // Stays null while the series goes on or has no overall winner. Once decided, it tells
            // the story check whether my team won the series.
            bool? totalMatch = null;
            if (IsMultiMatchOver() && totalWinnerTeam != null)
            {
                totalMatch = new bool?(totalWinnerTeam == team);
            }
            bool matchWin = CurrentMatch.Winners != null && CurrentMatch.Winners == team;
            StorieNatale.CheckObjective(matchWin, totalMatch, team);
        }
        if (OnMatchEnd != null)
        {
            OnMatchEnd(CurrentMatch.Type, CurrentMatch.NumberOfPlayers, CurrentMatch.Winners);
        }
        // Computed before any upload starts. With nothing to send, stats are stored right away,
        // since no SentScore callback will come.
        this.scoresToSend = this.GetScoresToSend();
        if (this.scoresToSend == 0)
        {
            SyncManager.SendStatsToStorage();
        }
        if (CurrentMatch.Type == MatchManager.Type.SinglePlayer)
        {
            SyncManager.SendScore("Single Player Production", team.Points, new Action<bool>(this.SentScore), false, false, null, -1L);
        }
        else if (CurrentMatch.Type == MatchManager.Type.MultiPlayer)
        {
            SyncManager.SendScore("Multiplayer Production", team.Points, new Action<bool>(this.SentScore), false, false, null, -1L);
            if (AppLoader.SafeNow.Date <= AppLoader.NataleExpireDate.Date)
            {
                SyncManager.SendScore("Fortunato Production", team.Points, new Action<bool>(this.SentScore), false, false, null, -1L);
            }
        }
        if (StorieNatale.currentProgress < 0 && activeTournament != null && CurrentMatch.NumberOfPlayers == activeTournament.number && activeTournament.scoreType == TournamentScoreType.Score)
        {
            SyncManager.SendTournamentScore(activeTournament, team.Points, new Action<bool>(this.SentScore), false, false, string.Empty);
        }
        if (StorieNatale.currentProgress < 0 && CurrentMatch.Winners != null && team == CurrentMatch.Winners && activeTournament != null && CurrentMatch.NumberOfPlayers == activeTournament.number && activeTournament.scoreType == TournamentScoreType.Wins && (CurrentMatch.Type == MatchManager.Type.SinglePlayer || CurrentMatch.Type == MatchManager.Type.MultiPlayer))
        {
            SyncManager.SendTournamentScore(activeTournament, 1, new Action<bool>(this.SentScore), false, false, string.Empty);
        }
        MatchEndUI.ShowEndUI(StorieNatale.lastResult);
        // Stops the repeating MatchEndChecker scheduled at match start.
        base.CancelInvoke(new Action(this.MatchEndChecker));
    }

    /// <summary>
    /// Callback for each score upload, whether or not it succeeded. The call that brings the count
    /// to zero pushes stats to storage.
    /// </summary>
    private void SentScore(bool success)
    {
        SyncManager.Instance.Log(new object[]
        {
            "Sent score,",
            this.scoresToSend - 1,
            "to go"
        });
        this.scoresToSend--;
        if (this.scoresToSend == 0)
        {
            SyncManager.SendStatsToStorage();
        }
    }

    /// <summary>
    /// Unity calls this with true on pause and false on resume.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        this.bg = paused;
    }

    /// <summary>
    /// Polls for the end of the match every 2 seconds, starting 5 seconds after the match starts.
    /// </summary>
    private void StartMatchEndChecker(MatchManager.Type matchType, int numberOfPlayers)
    {
        base.InvokeRepeating(new Action(this.MatchEndChecker), 5f, 2f);
    }

    /// <summary>
    /// Backup path for ending a match: it runs only when no turn is being processed, and sets
    /// MatchEnded before MatchEnd so the _NextTurn path will not end it again. Any exception, for
    /// example with no current match, is swallowed.
    /// </summary>
    private void MatchEndChecker()
    {
        try
        {
            if (!ProcessingTurn && Evaluation.MatchOver(CurrentMatch) && !CurrentMatch.MatchEnded)
            {
                CurrentMatch.MatchEnded = true;
                Instance.Log(new object[]
                {
                    "Proceed Match End"
                });
                this.MatchEnd();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Moves waiting to be applied, kept in ascending moveID order by MoveReceived and drained by
    /// ConsumeMove and CleanQueue.
    /// </summary>
    public static List<MatchManager.MoveQ> MoveQueue = new List<MatchManager.MoveQ>();

    public static List<Move> AllMoves = new List<Move>();

    public static Card LastSentMoveCard = null;

    public static List<TableCard> LastSentTakeCards = new List<TableCard>();

    public static int LastSentMovePlayer = -1;

    /// <summary>
    /// Only the host forces a move for a user whose time ran out, so one client submits it.
    /// </summary>
    private void OnUserTimedOut(MultiplayerUser user, float time)
    {
        if (MultiplayerManager.Instance.CurrentRoom != null && MultiplayerManager.Instance.CurrentRoom.AmIHost())
        {
            this.SendRandomMoveForPlayer(user.ID);
        }
    }

    /// <summary>
    /// Reacts to room updates. It applies bot-list changes, hides the turn timers when the turn
    /// changes, and shows my countdown during my turn. After the game ends, it drives the rematch
    /// buttons from the same timeout value.
    /// </summary>
    private void OnRoomPropertyChanged(MultiplayerRoom oldProperties, MultiplayerRoom newProperties)
    {
        string botList = string.Empty;
        // Builds a string such as "a,b,". The trailing comma is kept in lastBots and trimmed
        // before SetBots.
        foreach (string bot in newProperties.bots)
        {
            botList = botList + bot + ",";
        }
        if (!this.lastBots.Equals(botList))
        {
            this.lastBots = botList;
            MatchManager.SetBots(botList.TrimEnd(new char[]
            {
                ','
            }), null);
        }
        if (oldProperties.currentTurn != newProperties.currentTurn)
        {
            foreach (UILabel timer in UIElements.Timers)
            {
                if (timer.gameObject.activeSelf)
                {
                    timer.gameObject.SetActive(false);
                }
            }
        }
        if (MatchManager.CurrentMatch != null && MatchManager.CurrentMatch.HasStarted && newProperties.turnTimeout != oldProperties.turnTimeout)
        {
            // The countdown is shown only on my own turn, while 1 to 10 seconds remain in a
            // running match.
            if (MatchManager.CurrentMatch.Players[CurrentTurn] == MatchManager.CurrentMatch.Me && MatchManager.CurrentMatch.HasStarted && !MatchManager.CurrentMatch.MatchEnded && newProperties.turnTimeout <= 10 && newProperties.turnTimeout > 0)
            {
                bool active = true;
                try
                {
                    // A first portrait indicator set to "turno_off", as SendMove does after
                    // sending, keeps the timers updating without being shown. Any error here is
                    // ignored and leaves them shown.
                    if (TableManager.Instances[UIElements.Portrait].PlayerIndicators[0][0].spriteName.Equals("turno_off"))
                    {
                        active = false;
                    }
                }
                catch
                {
                }
                foreach (UILabel timer in UIElements.Timers)
                {
                    if (!timer.gameObject.activeSelf)
                    {
                        timer.gameObject.SetActive(active);
                    }
                    timer.text = newProperties.turnTimeout.ToString();
                }
            }
            else
            {
                foreach (UILabel timer in UIElements.Timers)
                {
                    if (timer.gameObject.activeSelf)
                    {
                        timer.gameObject.SetActive(false);
                    }
                }
            }
            if (MatchManager.CurrentMatch.MatchEnded)
            {
                for (int j = 0; j < UIElements.RematchButtons.Length; j++)
                {
                    UILabel buttonLabel = UIElements.RematchLabels[j];
                    UIButton button = UIElements.RematchButtons[j];
                    // Two seconds are held back and the value is capped at 30. A timeout of 12
                    // shows 10, 40 shows 30, and 2 or less shows 0, which disables the button.
                    int secondsLeft = Mathf.Clamp(newProperties.turnTimeout - 2, 0, 30);
                    if (secondsLeft == 0)
                    {
                        if (button.isEnabled)
                        {
                            button.isEnabled = false;
                        }
                    }
                    else if (!button.isEnabled)
                    {
                        button.isEnabled = true;
                    }
                    // A finished series offers a fresh rematch label; an unfinished one offers to
                    // continue the series.
                    if (MatchManager.IsMultiMatchOver())
                    {
                        buttonLabel.text = LocalizationManager.GetString("rivincita") + " (" + secondsLeft + ")";
                    }
                    else
                    {
                        buttonLabel.text = LocalizationManager.GetString("continua") + " (" + secondsLeft + ")";
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the turn coroutine from the physics tick, once per raised flag, and only while a
    /// match exists.
    /// </summary>
    private void FixedUpdate()
    {
        if (CurrentMatch == null)
        {
            return;
        }
        if (this.TurnEnded)
        {
            this.TurnEnded = false;
            base.StartCoroutine(this._NextTurn());
        }
    }

    /// <summary>
    /// Compares two lists by size and membership, ignoring order, and throws on a null list.
    /// Membership is checked one position at a time, so ["a","a","b"] and ["a","b","b"] compare
    /// equal.
    /// </summary>
    public bool SameLists(List<string> list1, List<string> list2)
    {
        if (list1.Count != list2.Count)
        {
            return false;
        }
        for (int i = 0; i < list1.Count; i++)
        {
            if (!list2.Contains(list1[i]) || !list1.Contains(list2[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Processes one turn under the ProcessingTurn lock. It waits for pause, settings, bot data and
    /// online recovery, checking after the waits that the match still exists. When all cards are
    /// played, it gives the remaining table cards to the last taker or ends the match. When every
    /// hand is empty it deals again. Otherwise it applies the current seat's queued move or waits
    /// for one.
    /// </summary>
    private IEnumerator _NextTurn()
    {
        while (ProcessingTurn)
        {
            yield return null;
        }
        ProcessingTurn = true;
        while (this.bg)
        {
            yield return 0;
        }
        if (CurrentMatch != null && CurrentMatch.Deck != null)
        {
            float t = Time.timeSinceLevelLoad;
            // Only turns of other seats are delayed, so my own turn starts at once.
            if (CurrentTurn != CurrentMatch.Me.index)
            {
                while (Time.timeSinceLevelLoad - t < TurnDelay)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            while (this.bg)
            {
                yield return 0;
            }
            if (CurrentMatch == null || CurrentMatch.Deck == null)
            {
                yield break;
            }
            // In single-player, an open settings panel pauses play, and 0.75 seconds more pass
            // after it closes.
            if (UIManager.Instance.inGameSettingsOpen && CurrentMatch.Type == MatchManager.Type.SinglePlayer)
            {
                while (UIManager.Instance.inGameSettingsOpen)
                {
                    yield return new WaitForEndOfFrame();
                }
                t = Time.timeSinceLevelLoad;
                while (Time.timeSinceLevelLoad - t < 0.75f)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            if (CurrentMatch == null || CurrentMatch.Deck == null)
            {
                yield break;
            }
            while (!CurrentMatch.botsSet)
            {
                yield return new WaitForEndOfFrame();
            }
            if (CurrentMatch == null || CurrentMatch.Deck == null)
            {
                yield break;
            }
            if (CurrentMatch.Type == MatchManager.Type.MultiPlayer)
            {
                while (MultiplayerManager.Instance.implementation.Recovering())
                {
                    yield return 0;
                }
            }
            while (this.bg)
            {
                yield return 0;
            }
            if (TableManager.Instances != null)
            {
                TableManager.Instances[UIElements.Portrait].RefreshPlayerIndicators();
                TableManager.Instances[UIElements.Landscape].RefreshPlayerIndicators();
            }
            // When all cards are played, one pass sends the cards still on the table to
            // LastHandTaker. A later pass, with the table empty, ends the match once.
            if (Evaluation.CardsOver(CurrentMatch))
            {
                if (CurrentMatch.GetTableCount() > 0)
                {
                    List<Card> OnTable = new List<Card>();
                    for (int i = 0; i < CurrentMatch.Table.Length; i++)
                    {
                        if (CurrentMatch.Table[i] != null)
                        {
                            OnTable.Add(CurrentMatch.Table[i].Card);
                        }
                    }
                    CurrentMatch.Players[LastHandTaker].TakeCards(OnTable, false);
                }
                else if (Evaluation.MatchOver(CurrentMatch))
                {
                    Instance.Log(new object[]
                    {
                        "Match Ended"
                    });
                    if (!CurrentMatch.MatchEnded)
                    {
                        CurrentMatch.MatchEnded = true;
                        if (CurrentMatch.Type == MatchManager.Type.MultiPlayer)
                        {
                            Instance.Log(new object[]
                            {
                                "Waiting to proceed"
                            });
                        }
                        Instance.Log(new object[]
                        {
                            "Proceed Match End"
                        });
                        this.MatchEnd();
                    }
                }
            }
            else if (CurrentMatch.Deck.CardsLeft != 40 && NeedRefill() && CurrentMatch.Deck.CardsLeft > 0)
            {
                Deal(CurrentTurn);
                Instance.Log(new object[]
                {
                    "Refilling - Current Turn:",
                    CurrentTurn
                });
            }
            else
            {
                if (CurrentMatch.Type == MatchManager.Type.MultiPlayer)
                {
                    while (MultiplayerManager.Instance.implementation.Recovering())
                    {
                        yield return 0;
                    }
                }
                while (this.bg)
                {
                    yield return 0;
                }
                // Opens the gate so that exactly one ConsumeMove can apply a move for this turn.
                canMove = true;
                Player currentPlayer = CurrentMatch.Players[CurrentTurn];
                if (MoveQueue.Count > 0)
                {
                    Log(new object[]
                    {
                        "first move is by " + MoveQueue[0].player + " CT " + CurrentTurn
                    });
                }
                else
                {
                    Log(new object[]
                    {
                        "No moves in q"
                    });
                }
                // If the oldest queued move belongs to the seat in turn, it is applied right away.
                if (MoveQueue.Count > 0 && CurrentTurn == MoveQueue[0].player)
                {
                    Instance.Log(new object[]
                    {
                        "Playing Card - Consuming Move:",
                        CurrentTurn
                    });
                    Instance.StartCoroutine(ConsumeMove(0));
                }
                else
                {
                    Instance.Log(new object[]
                    {
                        "Playing Card - Current Turn:",
                        CurrentTurn
                    });
                    // Otherwise it searches the whole queue for a move by this seat. If there is
                    // none, my own seat enables input. A bot seat starts a bot move, but online
                    // only on the host. Any other seat just waits for its move to arrive.
                    int nextM = GetCurrentPlayerNextMove();
                    if (CurrentMatch == null || currentPlayer == null)
                    {
                        yield break;
                    }
                    if (nextM < 0)
                    {
                        if (currentPlayer == CurrentMatch.Me && currentPlayer.type == Player.Type.Me)
                        {
                            GameInput.WaitingForCard = true;
                        }
                        else if (currentPlayer.type == Player.Type.AI || currentPlayer.type == Player.Type.Human)
                        {
                            if (CurrentMatch.Bots != null && CurrentMatch.Bots.Contains(currentPlayer.ID) && (CurrentMatch.Type != MatchManager.Type.MultiPlayer || (MultiplayerManager.Instance != null && MultiplayerManager.Instance.CurrentRoom != null && MultiplayerManager.Instance.CurrentRoom.AmIHost())))
                            {
                                base.StartCoroutine(_SendBotMove());
                            }
                        }
                    }
                    if (CurrentMatch.Type == MatchManager.Type.MultiPlayer)
                    {
                        while (MultiplayerManager.Instance.implementation.Recovering())
                        {
                            yield return 0;
                        }
                    }
                    Instance.Log(new object[]
                    {
                        "Wait bg:",
                        CurrentTurn
                    });
                    while (this.bg)
                    {
                        yield return 0;
                    }
                    Instance.Log(new object[]
                    {
                        "Wait user next move:",
                        CurrentTurn
                    });
                    // Polls every frame until a move from the current seat is queued, whether from
                    // input, a bot or the network. The lock stays held meanwhile, so
                    // MatchEndChecker stays idle.
                    while (nextM < 0)
                    {
                        yield return new WaitForEndOfFrame();
                        nextM = MatchManager.GetCurrentPlayerNextMove();
                    }
                    if (CurrentMatch == null || CurrentMatch.Deck == null)
                    {
                        yield break;
                    }
                    Instance.Log(new object[]
                    {
                        "Playing Card - Consuming Move After Wait:",
                        CurrentTurn
                    });
                    // The lock is released once ConsumeMove is started, not when it finishes;
                    // canMove keeps a second move from being applied first.
                    Instance.StartCoroutine(ConsumeMove(nextM));
                }
            }
        }
        ProcessingTurn = false;
        yield break;
    }

    /// <summary>
    /// Returns the queue index of the first move by the seat in turn, or -1. Example: queued
    /// players [2, 0, 1] with seat 0 in turn gives 1.
    /// </summary>
    private static int GetCurrentPlayerNextMove()
    {
        for (int i = 0; i < MoveQueue.Count; i++)
        {
            if (MoveQueue[i].player == CurrentTurn)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Online only. Plays a random card from the player's hand and takes the first capture option,
    /// or nothing if there is none, sending it as that player. Local input is switched off first.
    /// </summary>
    public void SendRandomMoveForPlayer(string playerID)
    {
        if (CurrentMatch == null)
        {
            return;
        }
        if (CurrentMatch.Type != MatchManager.Type.MultiPlayer)
        {
            return;
        }
        Player player = CurrentMatch.GetPlayerByID(playerID);
        if (player != null && (Daltebex.Extensions.Contains<Player>(CurrentMatch.Players, player) && !CurrentMatch.MatchEnded && player.Hand.Count > 0))
        {
            Instance.Log(new object[]
            {
                "Forcing move, timeout over"
            });
            GameInput.WaitingForCard = false;
            Card card = player.Hand[UnityEngine.Random.Range(0, player.Hand.Count)];
            List<List<TableCard>> possibilities = Evaluation.GetPossibilities(card);
            List<TableCard> toTake = new List<TableCard>();
            if (possibilities.Count > 0)
            {
                toTake = new List<TableCard>(possibilities[0]);
            }
            MatchManager.SendMove(player.index, card, toTake, true);
        }
    }

    /// <summary>
    /// Linear search of room users by player ID. It returns null when no match, room or user list
    /// exists.
    /// </summary>
    public static MultiplayerUser PlayerToMultiplayerUser(Player p)
    {
        if (CurrentMatch == null || CurrentMatch.Players == null || MultiplayerManager.Instance.CurrentRoom == null || MultiplayerManager.Instance.CurrentRoom.users == null)
        {
            return null;
        }
        foreach (MultiplayerUser multiplayerUser in MultiplayerManager.Instance.CurrentRoom.users)
        {
            if (multiplayerUser.ID.Equals(p.ID))
            {
                return multiplayerUser;
            }
        }
        return null;
    }

    /// <summary>
    /// The reverse lookup: it searches the match's players by user ID, with the same null result.
    /// </summary>
    public static Player MultiplayerUserToPlayer(MultiplayerUser user)
    {
        if (CurrentMatch == null || CurrentMatch.Players == null || MultiplayerManager.Instance.CurrentRoom == null || MultiplayerManager.Instance.CurrentRoom.users == null)
        {
            return null;
        }
        foreach (Player player in CurrentMatch.Players)
        {
            if (player.ID.Equals(user.ID))
            {
                return player;
            }
        }
        return null;
    }

    /// <summary>
    /// Routes a chosen move by match type. Single-player, or a match switched to single, queues it
    /// locally at once. Online play sends it to the server. Bluetooth hands it to
    /// LocalMultiplayerManager.
    /// </summary>
    public static void SendMove(int player, Card card, List<TableCard> toTake, bool moveCard = true)
    {
        if (CurrentMatch.Type == MatchManager.Type.SinglePlayer || CurrentMatch.SwitchedToSingle)
        {
            Instance.Log(new object[]
            {
                "Sending Move SP " + ((toTake != null) ? toTake.Count.ToString() : "null")
            });
            List<int> takeIDs = new List<int>();
            if (toTake != null)
            {
                foreach (TableCard tableCard in toTake)
                {
                    takeIDs.Add(tableCard.Card.globalID);
                }
            }
            // The queued move takes the current LastMoveID, which then increases. Example: with
            // LastMoveID 5, the move is queued as 5 and LastMoveID becomes 6; ConsumeMove later
            // sets it to the consumed ID.
            int moveID = CurrentMatch.LastMoveID;
            CurrentMatch.LastMoveID = moveID + 1;
            MatchManager.MoveReceived(player, card.globalID, takeIDs, moveID, -1);
            return;
        }
        if (CurrentMatch.Type == MatchManager.Type.MultiPlayer)
        {
            Player sender = CurrentMatch.Players[player];
            // Payload is a JSON array of global IDs, played card first and then the captures, for
            // example [17,4,9]. Index -1 appends an element in SimpleJSON.
            JSONArray moveCards = new JSONArray();
            moveCards[-1].AsInt = card.globalID;
            if (toTake != null)
            {
                foreach (TableCard tableCard in toTake)
                {
                    moveCards[-1].AsInt = tableCard.Card.globalID;
                }
            }
            Move sendMove = new Move(CurrentMatch.LastMoveID + 1, Move.Type.PLAY_CARD, sender.ID, moveCards.ToString(), "-");
            // Every turn indicator is switched off on both layouts once the move is sent.
            foreach (KeyValuePair<string, TableManager> pair in TableManager.Instances)
            {
                if (pair.Value != null)
                {
                    foreach (UISprite[] indicators in pair.Value.PlayerIndicators)
                    {
                        indicators[0].spriteName = "turno_off";
                        indicators[1].spriteName = "turno_off";
                    }
                }
            }
            // This path does not queue the move; it enters MoveQueue only when MoveReceived is
            // called for it.
            MultiplayerManager.Instance.SendMove(sendMove);
            return;
        }
        if (CurrentMatch.Type == MatchManager.Type.Bluetooth)
        {
            LocalMultiplayerManager.SendMove(player, card, toTake);
        }
    }

    private void OnMultiStateChanged(MultiplayerManager.State state)
    {
        if (state == MultiplayerManager.State.InMatch)
        {
            base.StartCoroutine(this._StartMultiGame());
        }
    }

    /// <summary>
    /// Pausing my own user stops local card input.
    /// </summary>
    private void OnMultiUserPaused(MultiplayerUser user)
    {
        if (CurrentMatch != null && user.ID.Equals(MultiplayerManager.Instance.MyID) && GameInput.WaitingForCard)
        {
            GameInput.WaitingForCard = false;
        }
    }

    private void OnMultiUserResumed(MultiplayerUser user)
    {
        if (CurrentMatch != null && user.ID.Equals(MultiplayerManager.Instance.MyID))
        {
            base.StartCoroutine(this._OnMultiResumed());
        }
    }

    /// <summary>
    /// Keeps input off while recovering and for one more real second. Then, if the room says it is
    /// my turn, it waits until the local turn reaches my seat with no queued move of mine, and
    /// turns input back on.
    /// </summary>
    private IEnumerator _OnMultiResumed()
    {
        while (MultiplayerManager.Instance.IsRecovering)
        {
            GameInput.WaitingForCard = false;
            yield return 0;
        }
        float t = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - t < 1f)
        {
            GameInput.WaitingForCard = false;
            yield return 0;
        }
        if (MultiplayerManager.Instance.CurrentRoom.GetUserIndex(MultiplayerManager.Instance.MyID) == MultiplayerManager.Instance.CurrentRoom.UserInTurnIndex)
        {
            while (CurrentTurn != MatchManager.CurrentMatch.Me.index || GetCurrentPlayerNextMove() >= 0)
            {
                GameInput.WaitingForCard = false;
                yield return 0;
            }
            if (CurrentTurn == MatchManager.CurrentMatch.Me.index && GetCurrentPlayerNextMove() < 0)
            {
                GameInput.WaitingForCard = true;
            }
        }
        yield break;
    }

    private void OnMultiMoveReceived(Move move)
    {
        base.StartCoroutine(this._OnMultiMoveReceived(move));
    }

    /// <summary>
    /// Handles a network move. INITIALIZE builds the match. Any other type first waits for a match
    /// to exist. PLAY_CARD parses [card, captures...] and queues it for the sender's seat, ignoring
    /// senders who are not in the match. BOT passes its quote-trimmed text to SetBots.
    /// </summary>
    private IEnumerator _OnMultiMoveReceived(Move move)
    {
        if (move == null)
        {
            yield break;
        }
        if (CurrentMatch == null && move.type != Move.Type.INITIALIZE)
        {
            while (CurrentMatch == null)
            {
                yield return 0;
            }
        }
        if (move.type == Move.Type.INITIALIZE)
        {
            base.StartCoroutine(this.InitMultiMatch(move));
        }
        else if (move.type == Move.Type.PLAY_CARD)
        {
            JSONArray cardsJ = JSON.Parse(move.move).AsArray;
            int card = cardsJ[0].AsInt;
            List<int> cards = new List<int>();
            for (int i = 1; i < cardsJ.Count; i++)
            {
                cards.Add(cardsJ[i].AsInt);
            }
            if (CurrentMatch.GetPlayerByID(move.sender_id) != null)
            {
                MoveReceived(CurrentMatch.GetPlayerByID(move.sender_id).index, card, cards, move.id, -1);
            }
        }
        else if (move.type == Move.Type.BOT)
        {
            if (move.move != null)
            {
                MatchManager.SetBots(move.move.Trim(new char[]
                {
                    '"'
                }), null);
            }
        }
        yield break;
    }

    /// <summary>
    /// Adds a move to MoveQueue. Into an empty queue, or with moveID -10, it is appended as is.
    /// Otherwise a duplicate ID is dropped, and so is an ID not above LastMoveID. A newer ID goes
    /// right after the last queued move with a smaller ID.
    /// </summary>
    public static void MoveReceived(int player, int card, List<int> toTake, int moveID, int lastHandTaker = -1)
    {
        Instance.Log(new object[]
        {
            "Received move ID",
            moveID + " by player " + player
        });
        // A move from my own seat ends any wait for my input.
        if (player == CurrentMatch.Me.index)
        {
            GameInput.WaitingForCard = false;
        }
        MatchManager.MoveQ move = new MatchManager.MoveQ(player, card, toTake, moveID, lastHandTaker);
        if (MoveQueue.Count != 0 && moveID != -10)
        {
            foreach (MatchManager.MoveQ m in MoveQueue)
            {
                if (m.moveID == move.moveID)
                {
                    return;
                }
            }
            if (CurrentMatch != null && moveID > CurrentMatch.LastMoveID)
            {
                // Example: queue [7, 9], LastMoveID 6, incoming 8. The scan from the end skips 9
                // and stops at 7, giving [7, 8, 9]. An incoming 5 would be dropped.
                for (int i = MoveQueue.Count - 1; i >= 0; i--)
                {
                    if (MoveQueue[i].moveID < moveID)
                    {
                        MoveQueue.Insert(i + 1, move);
                        return;
                    }
                }
                MoveQueue.Insert(0, move);
            }
            return;
        }
        MoveQueue.Add(move);
    }

    /// <summary>
    /// Applies the queued move at the given index. Online it waits for connection, room and
    /// foreground, then claims canMove. It removes the move and records its ID as LastMoveID. It
    /// resolves the card in the player's hand and the captures on the table by global ID, then
    /// plays the card. Outside Bluetooth, older moves are cleared afterwards.
    /// </summary>
    private static IEnumerator ConsumeMove(int move = 0)
    {
        if (CurrentMatch.Type == MatchManager.Type.MultiPlayer)
        {
            while (MatchManager.Instance.bg || !MultiplayerManager.Instance.IsConnected || MultiplayerManager.Instance.CurrentRoom == null)
            {
                yield return 0;
            }
        }
        while (!canMove)
        {
            yield return 0;
        }
        canMove = false;
        if (MoveQueue.Count > move)
        {
            MatchManager.MoveQ data = MoveQueue[move];
            Instance.Log(new object[]
            {
                "Consume Move",
                data.ToString()
            });
            MoveQueue.RemoveAt(move);
            // LastMoveID advances even if the card is not found in the hand; in that case nothing
            // is played.
            CurrentMatch.LastMoveID = data.moveID;
            Card selCard = null;
            List<TableCard> toTake = new List<TableCard>();
            foreach (Card card in CurrentMatch.Players[data.player].Hand)
            {
                if (card.globalID == data.card)
                {
                    selCard = card;
                    break;
                }
            }
            if (data.toTake != null)
            {
                foreach (int g in data.toTake)
                {
                    foreach (TableCard tableCard in CurrentMatch.Table)
                    {
                        if (tableCard != null && tableCard.Card.globalID == g)
                        {
                            toTake.Add(tableCard);
                            break;
                        }
                    }
                }
            }
            if (selCard != null)
            {
                MatchManager.CurrentMatch.Players[data.player].PlayCard(selCard, toTake);
            }
            if (CurrentMatch.Type != MatchManager.Type.Bluetooth)
            {
                MatchManager.CleanQueue();
            }
        }
        else
        {
            // An index past the queue's end applies nothing and reopens the gate for the next
            // attempt.
            canMove = true;
        }
        yield break;
    }

    /// <summary>
    /// Drops every queued move whose ID is at or below LastMoveID, walking backwards so removals do
    /// not shift unvisited entries. Example: LastMoveID 8 and queue [8, 10] leave [10]. Errors are
    /// swallowed.
    /// </summary>
    private static void CleanQueue()
    {
        try
        {
            for (int i = MoveQueue.Count - 1; i >= 0; i--)
            {
                MatchManager.MoveQ moveQ = MoveQueue[i];
                if (moveQ.moveID <= MatchManager.CurrentMatch.LastMoveID)
                {
                    MoveQueue.Remove(moveQ);
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// True only when every player's hand is empty, and also when there are no players.
    /// </summary>
    private static bool NeedRefill()
    {
        foreach (Player player in CurrentMatch.Players)
        {
            if (player.Hand.Count > 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Two instances are equal when seat index and card global ID both match.
    /// </summary>
    private class TimeoutData : IEquatable<MatchManager.TimeoutData>
    {
        bool IEquatable<TimeoutData>.Equals(MatchManager.TimeoutData other)
        {
            return this.playerIndex == other.playerIndex && this.playedCard == other.playedCard;
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(null, obj))
            {
                return false;
            }
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact same runtime type, so a subclass instance is never equal.
            if (obj.GetType() != base.GetType())
            {
                return false;
            }
            return ((IEquatable<MatchManager.TimeoutData>)this).Equals((MatchManager.TimeoutData)obj);
        }

        /// <summary>
        /// Returns 0 for every instance, so equal objects always share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        public TimeoutData(int i, Card c)
        {
            this.playerIndex = i;
            // Only the card's global ID is kept.
            this.playedCard = c.globalID;
        }

        public TimeoutData(int i, int c)
        {
            this.playerIndex = i;
            this.playedCard = c;
        }

        public int playerIndex;

        public int playedCard;
    }

    /// <summary>
    /// A queued move: the seat that plays, the played card's global ID, the capture IDs and the
    /// moveID used for ordering. nextInTurn holds the lastHandTaker value passed to MoveReceived.
    /// </summary>
    public class MoveQ
    {
        public MoveQ(int player, int card, List<int> toTake, int moveID, int nextInTurn = -1)
        {
            this.player = player;
            this.card = card;
            this.toTake = toTake;
            this.moveID = moveID;
            this.nextInTurn = nextInTurn;
        }

        public override string ToString()
        {
            // Each value is left-aligned in an eight-character column for log output.
            return string.Format("MoveQ ID: {0, -8} Player: {1, -8} Card: {2, -8} ToTake (Count): {3, -8}", new object[]
            {
                this.moveID,
                this.player,
                this.card,
                this.toTake.Count
            });
        }

        public int player;

        public int card;

        public int moveID;

        public int nextInTurn = -1;

        public List<int> toTake;
    }

    public enum Type
    {
        SinglePlayer,
        MultiPlayer,
        Bluetooth
    }

    public delegate void MatchStartedEvent(MatchManager.Type matchType, int numberOfPlayers);

    public delegate void MatchEndedEvent(MatchManager.Type matchType, int numberOfPlayers, Team winnerTeam);

    public delegate void HandFinishedEvent(List<TableCard> cardsTaken, Player winnerPlayer);
}
