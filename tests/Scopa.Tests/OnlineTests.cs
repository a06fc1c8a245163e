using System;
using System.Collections.Generic;
using System.Linq;
using Daltebex.Dynamo;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using ExitGames.Client.Photon.LoadBalancing;
using SimpleJSON;
using UnityEngine;
using Scopa.Host;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Scopa.Tests
{
    /// <summary>
    /// The other player: a second client of the stand-in Photon server, speaking the game's Move JSON.
    /// </summary>
    public sealed class Peer : LoadBalancingClient, IChatClientListener
    {
        /// <summary>
        /// Separate chat connection; private messages and friend statuses arrive through this
        /// client's listener callbacks below.
        /// </summary>
        public readonly ChatClient Chat;
        /// <summary>
        /// Every Move carried by an event of code 0, including the peer's own, since Send raises
        /// them to all receivers.
        /// </summary>
        public readonly List<Move> Moves = new List<Move>();
        public readonly List<EventData> Events = new List<EventData>();
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Friend status updates stored as "user:status"; the tests wait for the player's id with a
        /// given status number.
        /// </summary>
        public readonly List<string> Statuses = new List<string>();

        /// <summary>
        /// Identifies the peer by the given id and sets the player properties the game reads from
        /// room members, then starts connecting to both services.
        /// </summary>
        public Peer(string id)
        {
            UserId = id;
            LocalPlayer.SetCustomProperties(new Hashtable { { "i", id }, { "f", id }, { "n", "Peer " + id }, { "p", "-" }, { "v", "5.2" }, { "s", new string[3] } });
            Chat = new ChatClient(this);
            Connect();
        }

        /// <summary>
        /// Connects to the region master and to chat under the same user id; it is also called
        /// again after a dropped connection to rejoin.
        /// </summary>
        public void Connect()
        {
            ConnectToRegionMaster("eu");
            Chat.Connect("app", "10", new AuthenticationValues { UserId = UserId });
        }

        /// <summary>
        /// Both clients only process network traffic when serviced, so this must be called on each
        /// frame, as Run does.
        /// </summary>
        public void Pump()
        {
            Service();
            Chat.Service();
        }

        /// <summary>
        /// Cached in the room so a player joining later still gets the move; with ReceiverGroup.All
        /// the sender also receives it, which is how the peer's own plays reach Moves and the
        /// Tally.
        /// </summary>
        public void Send(Move m) => OpRaiseEvent(0, m.JSON.ToString(), true, new RaiseEventOptions { CachingOption = EventCaching.AddToRoomCache, Receivers = ReceiverGroup.All });

        public void Say(string to, string message) => Chat.SendPrivateMessage(to, message);

        /// <summary>
        /// The latest INITIALIZE, so after a rematch this is the second deal.
        /// </summary>
        public JSONNode Init => JSON.Parse(Moves.Last(m => m.type == Move.Type.INITIALIZE).move);

        /// <summary>
        /// True if any event with this code carries a dictionary whose "u" entry equals the user,
        /// for example pause and resume notices about "me".
        /// </summary>
        public bool Got(byte code, string user) => Events.Any(e => e.Code == code && e[ParameterCode.CustomEventContent] is Dictionary<string, object> d && user.Equals(d["u"]));

        public override void OnEvent(EventData e)
        {
            base.OnEvent(e);
            Events.Add(e);
            // Only code 0 with string content is parsed as a Move; other event codes are recorded
            // in Events alone.
            if (e.Code == 0 && e[ParameterCode.CustomEventContent] is string s) Moves.Add(Move.FromJson(s));
        }

        /// <summary>
        /// Skips messages the peer sent itself; the stored form is "sender:message", which is why
        /// the tests strip the first three characters of a message from "me".
        /// </summary>
        public void OnPrivateMessage(string sender, object message, string channelName) { if (sender != UserId) Messages.Add(sender + ":" + message); }
        public void OnStatusUpdate(string user, int status, bool gotMessage, object message) => Statuses.Add(user + ":" + status);
        public void OnChatStateChange(ChatState state) { }
        /// <summary>
        /// Marks the peer online as soon as chat connects, so the game's friends list can show it.
        /// </summary>
        public void OnConnected() => Chat.SetOnlineStatus(ChatUserStatus.Online, null);
        public void OnDisconnected() { }
        public void OnGetMessages(string channelName, string[] senders, object[] messages) { }
        public void OnSubscribed(string[] channels, bool[] results) { }
        public void OnUnsubscribed(string[] channels) { }
    }

    /// <summary>
    /// The peers' view of a match: INITIALIZE's order and deck dealt as the table deals them, each PLAY_CARD applied once,
    /// scored by the rules of Scopa (cards, denari, primiera, settebello, scope); teams are the seats of o taken alternately.
    /// </summary>
    public sealed class Tally
    {
        /// <summary>
        /// Primiera value by rank index (card % 10): index 6, the seven, is worth 21, the highest.
        /// </summary>
        static readonly int[] Primiera = { 16, 12, 13, 14, 15, 18, 21, 10, 10, 10 };
        readonly List<string> order;
        readonly List<int> deck;
        readonly bool scopone;
        readonly Dictionary<string, List<int>> hands = new Dictionary<string, List<int>>();
        /// <summary>
        /// Cards taken by each team, indexed by Team.
        /// </summary>
        readonly List<int>[] taken = { new List<int>(), new List<int>() };
        /// <summary>
        /// Scope counted per team.
        /// </summary>
        readonly int[] scope = new int[2];
        readonly List<int> table = new List<int>();
        /// <summary>
        /// Team that made the last capture; it receives whatever is left on the table at the end.
        /// </summary>
        int lastTaker;
        /// <summary>
        /// Number of plays applied so far; it is also the id the next PLAY_CARD must carry and
        /// selects the seat in turn.
        /// </summary>
        public int Plays;

        /// <summary>
        /// Takes the seat order and the deck as INITIALIZE lists them; cards are numbers whose tens
        /// digit is the suit and whose units digit is the rank index.
        /// </summary>
        public Tally(JSONNode init, bool scopone)
        {
            order = OnlineTests.Values(init["o"]);
            deck = OnlineTests.Values(init["d"]).Select(int.Parse).ToList();
            this.scopone = scopone;
            foreach (string id in order) hands[id] = new List<int>();
            // The classic game then puts four cards on the table after the hands; scopone deals
            // all forty to the hands and starts with an empty table.
            Deal();
            if (!scopone) Take(table, 4);
        }

        /// <summary>
        /// Seats play in order, wrapping around: with two seats the play count 5 gives order[1].
        /// </summary>
        public string InTurn => order[Plays % order.Count];
        /// <summary>
        /// Ends once the deck is dealt out and every hand has been played out.
        /// </summary>
        public bool Over => deck.Count == 0 && hands.Values.All(h => h.Count == 0);
        /// <summary>
        /// Seats in even positions of the order form team 0, odd ones team 1, so in four-player
        /// games partners sit opposite.
        /// </summary>
        public int Team(string id) => order.IndexOf(id) % 2;

        /// <summary>
        /// Moves the first n cards of the deck to the given list, keeping the deck's order.
        /// </summary>
        void Take(List<int> to, int n)
        {
            to.AddRange(deck.Take(n));
            deck.RemoveRange(0, n);
        }

        /// <summary>
        /// Deals one card at a time around the table, starting with the seat in turn: 3 cards each
        /// in the classic game, 10 in scopone.
        /// </summary>
        void Deal()
        {
            for (int j = 0; j < (scopone ? 10 : 3); j++)
                for (int i = 0; i < order.Count; i++) Take(hands[order[(Plays + i) % order.Count]], 1);
        }

        /// <summary>
        /// Applies one play; the move's list holds the played card first, then the table cards it
        /// captures.
        /// </summary>
        public void Apply(Move m)
        {
            // Ignores other move types and any play whose id is not the next expected one, so
            // echoes and repeated moves in the feed are applied only once.
            if (m.type != Move.Type.PLAY_CARD || m.id != Plays) return;
            List<int> cards = OnlineTests.Values(JSON.Parse(m.move)).Select(int.Parse).ToList();
            int team = Team(m.sender_id);
            hands[m.sender_id].Remove(cards[0]);
            // A single card is laid on the table.
            if (cards.Count == 1) table.Add(cards[0]);
            else
            {
                // Captured table cards leave the table; the team takes them together with the card
                // played.
                table.RemoveAll(cards.Contains);
                taken[team].AddRange(cards);
                lastTaker = team;
                // Clearing the table is a scopa except on the very last play, when Over is already
                // true because the last hand card has just been removed.
                if (table.Count == 0 && !Over) scope[team]++;
            }
            Plays++;
            // A new hand is dealt only after every seat has played out.
            if (hands.Values.Any(h => h.Count > 0)) return;
            if (deck.Count > 0) Deal();
            else
            {
                // No cards left to deal: the match is over and the remaining table cards go to the
                // last team to capture.
                taken[lastTaker].AddRange(table);
                table.Clear();
            }
        }

        // The seat in turn plays its first card that takes one of the same value, else its first card.
        public Move Choose()
        {
            List<int> hand = hands[InTurn];
            // The first card whose rank index matches a table card, else the first card in hand;
            // only single captures of an equal card are tried.
            int card = hand.FirstOrDefault(c => table.Any(t => t % 10 == c % 10), hand[0]);
            // At most one table card of the same rank; empty when nothing matches, so the move
            // just lays the card.
            int[] take = table.Where(t => t % 10 == card % 10).Take(1).ToArray();
            // Builds the move with the current play count as its id, in the list form Apply reads
            // back.
            return new Move(Plays, Move.Type.PLAY_CARD, InTurn, "[" + string.Join(",", new[] { card }.Concat(take)) + "]", "-");
        }

        /// <summary>
        /// Points for teams 0 and 1 by the scoring named in the class summary; a tie on any count
        /// scores for neither team.
        /// </summary>
        public int[] Points()
        {
            // Primiera per team: for each of the four suits the best Primiera value among its
            // captured cards, or 0 for a missing suit, summed.
            int[] primiera = taken.Select(l => Enumerable.Range(0, 4).Sum(s => l.Where(c => c / 10 == s).Select(c => Primiera[c % 10]).DefaultIfEmpty(0).Max())).ToArray();
            // One point each for more than 20 of the 40 cards, more than 5 of the 10 cards of suit
            // 2, holding card 26, and the better primiera, plus the team's scope.
            return Enumerable.Range(0, 2).Select(t => (taken[t].Count > 20 ? 1 : 0) + (taken[t].Count(c => c / 10 == 2) > 5 ? 1 : 0)
                + (taken[t].Contains(26) ? 1 : 0) + scope[t] + (primiera[t] > primiera[1 - t] ? 1 : 0)).ToArray();
        }
    }

    /// <summary>
    /// Online play from the start and the menu's taps: the Multiplayer card connects, a match kind opens the details card with
    /// the friends list, RandomOpponent or a friend's row starts the match; in game the chat panel and the players' info;
    /// the user's record on dynalite.
    /// </summary>
    public class OnlineTests : DynamoTest, IDisposable
    {
        /// <summary>
        /// Peers serviced on each frame by Run; removing one stops its traffic, so its connection
        /// goes quiet.
        /// </summary>
        protected readonly List<Peer> Peers = new List<Peer>();
        /// <summary>
        /// Milliseconds added to the server clock, which lets a test move time forward, as in the
        /// pause test.
        /// </summary>
        protected long Offline;
        protected readonly ButtonsRelay Menu;
        protected readonly MultiplayerManager Manager;
        /// <summary>
        /// The game's multiplayer events as readable strings, such as "paused peer1", which the
        /// tests wait for.
        /// </summary>
        protected readonly List<string> Seen = new List<string>();
        /// <summary>
        /// Every Move the game reports receiving, used as the Tally feed when the peers are not the
        /// ones to follow.
        /// </summary>
        protected readonly List<Move> Received = new List<Move>();

        public OnlineTests(Dynalite dynalite) : base(dynalite)
        {
            Debug.Quiet = true;
            // A fixed seed keeps the engine's random choices the same from run to run.
            UnityEngine.Random.InitState(7);
            PhotonServer.Reset();
            // The server's time follows the engine's real time plus the Offline shift.
            PhotonServer.Clock = () => (long)(Time.realtimeSinceStartup * 1000) + Offline;
            Program.ReturningPlayer();
            PlayerPrefs.SetString("App42Username", "me");
            PlayerPrefs.SetString("Nickname", "Mario");
            BetterPrefs.SetBool("ShownNickPopup", true);
            // Bob is a stored favourite, so his row appears in the friends list on the details
            // card.
            BetterPrefs.SetString("Favorites", "[{\"i\":\"bob\",\"na\":\"Bob\",\"p\":\"-\"}]");
            Scenes.BuildStart();
            Menu = Program.Menu();
            Manager = MultiplayerManager.Instance;
            Manager.OnUserPausedEvent += u => Seen.Add("paused " + u.ID);
            Manager.OnUserResumedEvent += u => Seen.Add("resumed " + u.ID);
            Manager.OnUserLeftEvent += u => Seen.Add("left " + u.ID);
            Manager.OnUserTimedOutEvent += (u, t) => Seen.Add("timed out " + u.ID);
            Manager.OnInviteReceivedEvent += i => Seen.Add("invited by " + i.fromID);
            Manager.OnInviteRefusedEvent += i => Seen.Add("refused by " + i.toID);
            Manager.OnInviteCanceledEvent += i => Seen.Add("canceled by " + i.fromID);
            // The same event feeds both the readable log and the move list.
            Manager.OnMoveReceivedEvent += m => Seen.Add(m.type + " " + m.sender_id + " " + m.move);
            Manager.OnMoveReceivedEvent += Received.Add;
        }

        /// <summary>
        /// Resets the server after the test so peers and rooms do not carry over.
        /// </summary>
        public void Dispose()
        {
            PhotonServer.Reset();
        }

        protected Peer AddPeer(string id)
        {
            var p = new Peer(id);
            Peers.Add(p);
            // Waits until the peer is in the lobby and able to chat before a test uses it.
            Run(() => p.State == ClientState.JoinedLobby && p.Chat.CanChat);
            return p;
        }

        // Runs frames (the peers are serviced each one) until done; false if it took longer than the given seconds.
        protected bool Run(Func<bool> done, float seconds = 30) => EngineLoop.RunUntil(() =>
        {
            foreach (var p in Peers) p.Pump();
            return done();
        }, seconds);

        // The player taps a button once it shows
        protected void Tap(Transform button)
        {
            // Fails the test if the button never becomes active within Run's time.
            Assert.True(Run(() => button.gameObject.activeInHierarchy));
            UICamera.Notify(button.gameObject, "OnClick", null);
        }

        protected static Transform Popup(string name) => UIElements.Popups.Find(UIElements.Portrait + "/" + name);

        protected static Transform GameUI(string path) => UIElements.GameUI[0].Find(path);

        /// <summary>
        /// Turns a JSON array into the string value of each element, in order.
        /// </summary>
        public static List<string> Values(JSONNode array)
        {
            var l = new List<string>();
            foreach (JSONNode n in array.AsArray) l.Add(n.Value);
            return l;
        }

        // The player taps the menu's Multiplayer card (it connects), then a kind of match: the details card with the friends list.
        protected void OpenMultiplayer(Action kind)
        {
            TapCard("Multiplayer");
            Assert.True(Run(() => Manager.CurrentState == MultiplayerManager.State.InLobby));
            kind();
            // Waits for the details card and for the menu's transition to finish, so taps land on
            // a settled page.
            Assert.True(Run(() => UIElements.MultiplayerDetailsCards[0].activeInHierarchy && !UIElements.MainMenuTween.IsPlaying));
            Assert.Equal(UIManager.SubPage.MultiDetails, UIManager.CurrentSubPage);
        }

        // The friend's row on the details card, once listed
        protected static Transform Row(string id) => UIElements.MultiplayerDetailsCards[0].transform.Find("Friends/Scroll View/Grid").Cast<Transform>()
            .FirstOrDefault(r => r.gameObject.activeSelf && r.Find("ID").GetChild(0).name == id);

        /// <summary>
        /// Starts a random match with the given number of seats; scopone takes the scopone entry
        /// whatever the count.
        /// </summary>
        protected Peer StartRandomMatch(int players = 2, bool scopone = false)
        {
            OpenMultiplayer(scopone ? Menu.MultiScopone : players == 2 ? Menu.Multiplayer2 : Menu.Multiplayer4);
            Menu.RandomOpponent();
            Assert.True(Run(() => Manager.CurrentState == MultiplayerManager.State.WaitingForMatch));
            Peer last = null;
            // The player fills the first seat; peers named peer1, peer2, ... fill the rest, each
            // searching for a room with the same properties and size.
            for (int i = 1; i < players; i++)
            {
                last = AddPeer("peer" + i);
                last.OpJoinRandomRoom(new Hashtable { { "n", players }, { "s", scopone }, { "t", -1 } }, (byte)players);
            }
            // Returns only after the game and every peer have an INITIALIZE; with two players the
            // returned peer is peer1, the only opponent.
            Assert.True(Run(() => Seen.Any(s => s.StartsWith("INITIALIZE")) && Peers.All(p => p.Moves.Any(m => m.type == Move.Type.INITIALIZE))));
            return last;
        }

        // Runs the match until done: the peers play their seats from the tally (fed by the given moves), the game's seat is tapped as a player taps it.
        protected void Play(Tally tally, List<Move> feed, Func<bool> done, bool peersPlay = true, float seconds = 600)
        {
            // seen is how far the feed has been applied; sent is the play count of the last move a
            // peer sent, starting below 0.
            int seen = 0, sent = -1;
            Assert.True(Run(() =>
            {
                // Catches the tally up on every move that arrived since the last frame.
                for (; seen < feed.Count; seen++) tally.Apply(feed[seen]);
                Peer seat = Peers.FirstOrDefault(p => p.UserId == tally.InTurn);
                // With peersPlay false the peers stay silent and their turns run out.
                if (seat != null && peersPlay && sent < tally.Plays && !tally.Over)
                {
                    // A peer sends at most one move per play count, as its move must come back
                    // through the feed before Plays moves on.
                    sent = tally.Plays;
                    seat.Send(tally.Choose());
                }
                Match m = MatchManager.CurrentMatch;
                Transform choices = TableManager.NonStatic.Find(UIElements.Portrait + "/Possibilities");
                // When the game offers several captures, the first is chosen; otherwise the first
                // card in hand is played when the game waits for a card.
                if (choices != null && choices.childCount > 0) UICamera.Notify(choices.GetChild(0).gameObject, "OnClick", null);
                else if (m != null && GameInput.WaitingForCard && m.Me.Hand.Count > 0) UICamera.Notify(m.Me.Hand[0].gameObject[0], "OnClick", null);
                return done();
            }, seconds));
        }

        /// <summary>
        /// Both the game's match and the peers' tally must have finished.
        /// </summary>
        protected bool Ended(Tally tally) => MatchManager.CurrentMatch != null && MatchManager.CurrentMatch.MatchEnded && tally.Over;

        [Theory]
        [InlineData(2, false)]
        [InlineData(4, true)]
        public void An_online_match_ends_with_the_same_score_on_both_sides(int players, bool scopone)
        {
            // Two players play the classic game, four play scopone.
            Peer peer = StartRandomMatch(players, scopone);
            Tally tally = new Tally(peer.Init, scopone);
            // The game keeps the seat order of the deal it received.
            Assert.Equal(Values(peer.Init["o"]), Manager.CurrentRoom.matchOrder);
            // The room is closed once all seats are filled.
            Assert.False(peer.CurrentRoom.IsOpen);

            AppLoader.NataleExpireDate = DateTime.Now.AddDays(1);

            Play(tally, peer.Moves, () => Ended(tally));

            Match m = MatchManager.CurrentMatch;
            int[] points = tally.Points();
            int mine = tally.Team("me");
            Assert.Equal(MatchManager.Type.MultiPlayer, m.Type);
            Assert.Equal(scopone, m.Scopone);
            // Every card is played once: 40 in scopone, 36 in the classic game since four start on
            // the table.
            Assert.Equal(scopone ? 40 : 36, tally.Plays);
            Assert.Equal(tally.Plays, Manager.CurrentRoom.currentTurn);
            // Each side's score must match the tally, teams matched through the player's seat.
            Assert.Equal(points[mine], m.Me.GetTeam(null).Points);
            Assert.Equal(points[1 - mine], m.Teams.Single(t => t != m.Me.GetTeam(null)).Points);
            Assert.Equal(new[] { points[mine], points[1 - mine] }, MatchManager.MultiMatchData);
            // in the Christmas days too, the statistics are stored once the scores are sent
            Dictionary<string, int> mineStats = SyncManager.Instance.Statistics.CreateCompressedLocalDictionary();
            // The stored statistics are read again until each local value matches.
            Assert.True(Run(() => Await<StorageUser>(cb => UsersManager.GetUser("me", cb))?.Statistics is { } stored && mineStats.All(s => stored.GetValueOrDefault(s.Key) == s.Value)));
        }

        [Fact]
        public void A_player_who_times_out_is_played_by_the_host()
        {
            Peer peer = StartRandomMatch();
            Tally tally = new Tally(peer.Init, false);

            // its turn runs out: the host plays a card for it
            Play(tally, Received, () => Seen.Contains("timed out peer1") && Received.Any(m => m.type == Move.Type.PLAY_CARD && m.sender_id == "peer1"), false);
            Assert.True(Manager.CurrentRoom.AmIHost());

            // its connection times out: the host plays its seat as a bot to the end of the match
            Peers.Clear();
            Play(tally, Received, () => Ended(tally));
            Assert.Contains("paused peer1", Seen);
            Assert.Contains("peer1", MatchManager.CurrentMatch.Bots);
            // All 36 plays of the classic match arrive, whether played by the peer, the host or
            // the bot.
            Assert.Equal(36, Received.Count(m => m.type == Move.Type.PLAY_CARD));
        }

        [Fact]
        public void Going_online_connects_to_the_lobby_and_shows_friends_online()
        {
            // Bob's row already shows him online.
            Peer bob = OnlineFriend();

            bob.Chat.AddFriends(new[] { "me" });

            // Bob follows the player's status and waits until he reports "me" with status 2.
            Assert.True(Run(() => bob.Statuses.Contains("me:2")));
            Assert.True(Manager.IsConnected);
            Assert.Contains("me connect", PhotonServer.Requests);
            // The row shows the favourite's name upper-cased.
            Assert.Equal("BOB", Row("bob").Find("Name").GetComponent<UILabel>().text);
            Assert.Equal(LocalizationManager.GetString("play"), Row("bob").Find("Button/Label").GetComponent<UILabel>().text);

            // back to the multiplayer card, then to the menu: the friend sees the player offline
            Menu.BackSubPage();
            Assert.True(Run(() => UIManager.CurrentSubPage == UIManager.SubPage.MultiPlayer && !UIElements.MultiplayerDetailsCards[0].activeInHierarchy));
            Tap(UIElements.MainMenu[0].Find("Back Container/Back"));
            // After leaving the multiplayer pages the player's last status is 0.
            Assert.True(Run(() => bob.Statuses.Last() == "me:0"));
        }

        // Bob, a favourite of the player, is online; the player opens the two-player details card: Bob's row shows him online.
        Peer OnlineFriend()
        {
            Peer bob = AddPeer("bob");
            OpenMultiplayer(Menu.Multiplayer2);
            // Bob must be online for the game and his row's online marker must be green.
            Assert.True(Run(() => Manager.IsPlayerOnline("bob") && Row("bob")?.Find("Pic/Frame Online/Online").GetComponent<UISprite>().color == Color.green));
            return bob;
        }

        [Fact]
        public void An_invite_from_a_friends_row_takes_the_player_to_the_room_the_friend_makes()
        {
            Peer bob = OnlineFriend();

            Tap(Row("bob").Find("Button"));

            Assert.True(Run(() => bob.Messages.Count == 1));
            // Bob received the invite as a private message from "me"; the "me:" prefix is stripped
            // before parsing.
            Assert.True(Invite.TryParseInvite(bob.Messages[0].Substring(3), out Invite sent));
            Assert.Equal(("Mario", 2), (sent.name, sent.numberOfPlayers));
            // Bob creates a hidden room named from the invite plus a suffix, then tells the player
            // its name as an "r" message.
            bob.OpCreateRoom(sent.RoomName() + "12345", new RoomOptions { MaxPlayers = 2, IsVisible = false, CustomRoomProperties = new Hashtable { { "n", 2 }, { "s", false }, { "t", -1 } } }, TypedLobby.Default);
            Assert.True(Run(() => bob.State == ClientState.Joined));
            bob.Say("me", "{\"r\":\"i-_mebob12345\"}");
            Assert.True(Run(() => Manager.CurrentState == MultiplayerManager.State.WaitingForMatch));
            // The game joins exactly the room Bob announced.
            Assert.Equal("i-_mebob12345", Manager.CurrentRoom.ID);
        }

        [Fact]
        public void On_the_four_player_card_a_friends_row_asks_friends_or_opponents_and_its_star_unfavours_him()
        {
            Peer bob = AddPeer("bob");
            OpenMultiplayer(Menu.Multiplayer4);
            Assert.True(Run(() => Manager.IsPlayerOnline("bob")));
            // The same friend is also listed on the second details card, whose first row is
            // checked along with this one.
            Transform row = Row("bob"), twin = UIElements.MultiplayerDetailsCards[1].transform.Find("Friends/Scroll View/Grid").GetChild(0);

            Tap(row.Find("Button"));
            // On the four-player card the row's button reveals the choices C and A and hides the
            // picture.
            Assert.True(row.Find("C").gameObject.activeSelf && twin.Find("A").gameObject.activeSelf && !row.Find("Pic").gameObject.activeSelf);
            Tap(row.Find("C"));
            // Choosing C sends the invite and hides the choice on both cards.
            Assert.True(Run(() => bob.Messages.Count == 1 && !row.Find("C").gameObject.activeSelf && !twin.Find("C").gameObject.activeSelf));
            Assert.True(Invite.TryParseInvite(bob.Messages[0].Substring(3), out Invite sent));
            Assert.Equal((4, true), (sent.numberOfPlayers, sent.friends));

            // Tapping the row's star removes Bob from favourites, so his row disappears and the
            // stored list no longer names him.
            Tap(row.Find("Pic/Fav"));
            Assert.True(Run(() => Row("bob") == null));
            Assert.DoesNotContain("bob", BetterPrefs.GetString("Favorites"));
        }

        [Fact]
        public void An_invite_accepted_on_the_popup_brings_the_friend_to_a_hidden_room_and_the_host_deals()
        {
            Peer bob = OnlineFriend();

            // Bob invites to scopone: the popup asks, the player taps Yes; the game makes the room and says so, Bob joins, the game deals
            bob.Say("me", new Invite("bob", "me", "Bob", "-", 2, false, true).ToJSON());
            Tap(Popup("Invite/Yes"));
            Assert.True(Run(() => bob.Messages.Any(m => m.StartsWith("me:{\"r\":\"i-_bobme"))));
            // Bob joins the room named in the game's last message.
            bob.OpJoinRoom(JSON.Parse(bob.Messages.Last().Substring(3))["r"].Value);
            Assert.True(Run(() => bob.Moves.Any(m => m.type == Move.Type.INITIALIZE)));
            Assert.Equal(MultiplayerManager.State.InMatch, Manager.CurrentState);
            Assert.True(Manager.CurrentRoom.isScopone);
            // The room made for an invite is not visible to random matchmaking.
            Assert.False(bob.CurrentRoom.IsVisible);
            Assert.True(Run(() => !Popup("Invite").gameObject.activeSelf));
        }

        [Fact]
        public void An_invite_refused_or_canceled_returns_to_the_lobby()
        {
            Peer bob = OnlineFriend();

            Tap(Row("bob").Find("Button"));
            Assert.True(Run(() => bob.Messages.Count == 1));
            // Bob answers with REFUSE, which the game reports as a refusal and returns to the
            // lobby.
            bob.Say("me", "{\"r\":\"REFUSE\"}");
            Assert.True(Run(() => Seen.Contains("refused by bob")));
            Assert.Equal(MultiplayerManager.State.InLobby, Manager.CurrentState);

            // the player cancels from the spinner
            Tap(Row("bob").Find("Button"));
            Tap(Popup("Spinner/Cancel"));
            // Cancelling from the spinner sends CANCEL to the invited friend.
            Assert.True(Run(() => bob.Messages.Contains("me:{\"r\":\"CANCEL\"}")));
            Assert.Equal(MultiplayerManager.State.InLobby, Manager.CurrentState);
            Assert.False(Popup("Spinner").gameObject.activeSelf);

            bob.Say("me", new Invite("bob", "me", "Bob", "-", 2, false, false).ToJSON());
            Assert.True(Run(() => Seen.Contains("invited by bob")));
            // An invite cancelled by its sender clears the pending invite and hides the popup.
            bob.Say("me", "{\"r\":\"CANCEL\"}");
            Assert.True(Run(() => Seen.Contains("canceled by bob")));
            Assert.Null(Manager.CurrentInvite);
            Assert.False(Popup("Invite/Yes").gameObject.activeSelf);
        }

        [Fact]
        public void A_chat_line_shows_in_the_panel_and_a_typed_one_reaches_the_other()
        {
            Peer peer = StartRandomMatch();
            Transform chat = GameUI("Chat/Frame");
            UIInput input = chat.Find("Background/Text Area/Label").GetComponent<UIInput>();
            // Chat lines the player sent, as seen by the peer.
            IEnumerable<string> Said() => peer.Moves.Where(m => m.type == Move.Type.CHAT_MESSAGE && m.sender_id == "me").Select(m => m.move);
            // Text of every line in the chat panel.
            List<string> Lines() => chat.Find("Background/Scroll View/Lines").Cast<Transform>().Select(l => l.Find("Text").GetComponent<UILabel>().text).ToList();

            // a line from the other shows in the closed panel, and the chat button counts it
            peer.Send(new Move(0, Move.Type.CHAT_MESSAGE, "peer1", "ciao", "-"));
            Assert.True(Run(() => Lines().Contains("ciao")));
            Assert.True(GameUI("Chat Button Container/Chat/Counter").gameObject.activeSelf);

            Tap(GameUI("Chat Button Container/Chat"));
            Assert.True(Run(() => chat.gameObject.activeInHierarchy && chat.GetComponent<UIPanel>().alpha == 1f));
            Tap(chat.Find("Background/Send"));  // an empty line sends nothing
            input.value = "buongiorno";
            Tap(chat.Find("Background/Send"));
            Assert.True(Run(() => Said().Any() && Lines().Contains("buongiorno")));
            // Exactly one line reached the peer, so the empty send produced no move.
            Assert.Equal(new[] { "buongiorno" }, Said());
            Assert.Equal("", input.value);

            Tap(chat.Find("Overlay"));
            Assert.True(Run(() => !chat.gameObject.activeSelf));
            // The counter is cleared once the panel has been opened and closed.
            Assert.False(GameUI("Chat Button Container/Chat/Counter").gameObject.activeSelf);
        }

        [Fact]
        public void The_players_info_shows_the_opponent_to_report_or_favour()
        {
            StartRandomMatch();
            Tap(GameUI("Players Button Container/Players"));
            // The opponent is shown in slot P3.
            Transform p3 = Popup("Players Info/P3");
            Assert.True(p3.gameObject.activeInHierarchy);
            Assert.Equal("Peer peer1", p3.Find("Name").GetComponent<UILabel>().text);

            Tap(p3.Find("Report"));
            Tap(p3.Find("Add Button"));
            // Report opens a mail link naming the opponent; Add stores him as a buddy with score
            // -1 and as a favourite.
            Assert.Contains(Application.OpenedURLs, u => u.StartsWith("mailto:") && u.Contains("peer1"));
            Assert.Contains(SyncManager.Buddies, b => b.id == "peer1" && b.score == -1);
            Assert.Contains("peer1", BetterPrefs.GetString("Favorites"));

            Tap(Popup("Players Info/Close"));
            Assert.False(Popup("Players Info").gameObject.activeSelf);
        }

        [Fact]
        public void A_paused_player_resumes_within_the_time()
        {
            Peer peer = StartRandomMatch();

            // the game goes to the background and comes back: the other player is told both
            EngineLoop.SendApplicationPause(true);
            // Three seconds pass on the server clock while the game is paused.
            Offline += 3000;
            peer.Pump();
            EngineLoop.SendApplicationPause(false);
            Assert.True(Run(() => Seen.Contains("resumed me") && !Manager.IsRecovering));
            // The peer received both event 1 and event 2 about "me".
            Assert.True(peer.Got(1, "me") && peer.Got(2, "me"));

            // the other player loses its connection and rejoins its seat
            int seat = peer.LocalPlayer.ID;
            PhotonServer.Drop(peer);
            Assert.True(Run(() => Seen.Contains("paused peer1")));
            // While peer1 is away the game treats its seat as a bot.
            Assert.Contains("peer1", Manager.CurrentRoom.bots);
            Assert.True(Run(() => peer.State == ClientState.Disconnected));
            peer.Connect();
            Assert.True(Run(() => peer.State == ClientState.JoinedLobby));
            // Rejoins with its former actor number so it takes its own seat back.
            peer.OpJoinRoom(Manager.CurrentRoom.ID, seat);
            Assert.True(Run(() => Seen.Contains("resumed peer1")));
            Assert.DoesNotContain("peer1", Manager.CurrentRoom.bots);
            Assert.Equal(MultiplayerManager.State.InMatch, Manager.CurrentState);
        }

        [Fact]
        public void Leaving_the_room_returns_to_the_lobby_and_the_other_sees_it()
        {
            // Four players; the first peer added, peer1, is the one that leaves.
            Peer peer = StartRandomMatch(4);
            Peer other = Peers[0];

            // one leaves the match: the host plays its seat
            other.OpLeaveRoom(false);
            Assert.True(Run(() => Seen.Contains("left " + other.UserId) && Manager.CurrentRoom.ContainsBot(other.UserId)));

            Menu.InGameSettings();
            Menu.InGameHome();
            Assert.True(Run(() => Manager.CurrentState == MultiplayerManager.State.InLobby));
            Assert.Null(Manager.CurrentRoom);
            Assert.Equal(UIManager.SubPage.MultiDetails, UIManager.CurrentSubPage);
            // The remaining peer sees the player's leave as final, not as an inactive player.
            Assert.Contains(peer.Events, e => e.Code == EventCode.Leave && e[ParameterCode.IsInactive] is false);
        }

        [Fact]
        public void A_rematch_is_dealt_when_every_player_asks_it()
        {
            Peer peer = StartRandomMatch();
            Tally tally = new Tally(peer.Init, false);
            Play(tally, peer.Moves, () => Ended(tally));
            Match first = MatchManager.CurrentMatch;

            UIButton again = UIElements.EndGame[0].Find("New Match Container/New Match").GetComponent<UIButton>();
            Assert.True(Run(() => again.gameObject.activeInHierarchy && again.isEnabled));
            // Asking for a rematch sends RESTART and waits for the other players.
            UICamera.Notify(again.gameObject, "OnClick", null);
            Assert.True(Run(() => peer.Moves.Any(m => m.type == Move.Type.RESTART)));
            Assert.Equal(MultiplayerManager.State.WaitingForRematch, Manager.CurrentState);
            Assert.True(Manager.WantedRematch);
            // The peer asks too, and only then is a new match dealt.
            peer.Send(new Move(-1, Move.Type.RESTART, "peer1", "-", "-"));

            Assert.True(Run(() => MatchManager.CurrentMatch != first && MatchManager.CurrentMatch.HasStarted));
            // The peer has now received a second deal.
            Assert.Equal(2, peer.Moves.Count(m => m.type == Move.Type.INITIALIZE));
            Assert.Equal(MultiplayerManager.State.InMatch, Manager.CurrentState);
            Assert.False(MatchManager.CurrentMatch.MatchEnded);
        }
    }
}
