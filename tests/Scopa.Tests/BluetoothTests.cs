/*
 * Plays Bluetooth matches against a NetworkPeer on port 28000. In the first test the game hosts,
 * and Phone plays the other seat only from the host's InitMatch, StartMatch and GotMove messages;
 * it answers on each of its turns and keeps its own score, which must match the game's at the end.
 * In the second test the test plays the host by hand and checks the joined game's deal and its
 * reaction to the host leaving. The constructor seeds Random and builds a returning player's
 * start; Dispose resets the plugin's static picked device and call record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LostPolygon.AndroidBluetoothMultiplayer;
using Scopa.Host;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Scopa.Tests
{
    /// <summary>
    /// Bluetooth play between two phones (LocalMultiplayerManager over the plugin and the legacy networking): the other phone is a NetworkPeer.
    /// </summary>
    public class BluetoothTests : DynamoTest, IDisposable
    {
        readonly ButtonsRelay menu;

        public BluetoothTests(Dynalite dynalite) : base(dynalite)
        {
            Debug.Quiet = true;
            // A fixed seed makes the game's own choices repeat from run to run.
            UnityEngine.Random.InitState(11);
            Program.ReturningPlayer();
            Scenes.BuildStart();
            menu = Program.Menu();
        }

        public void Dispose()
        {
            AndroidBluetoothMultiplayer.PickedDevice = null;
            AndroidBluetoothMultiplayer.Calls.Clear();
        }

        /// <summary>
        /// The other phone: plays its seat from the host's messages alone, tracking the deal, the table and the takes
        /// from the deck order and the dealer the host sent; it answers with GotMove and keeps its own score.
        /// </summary>
        sealed class Phone
        {
            public readonly NetworkPeer Peer = new NetworkPeer("other-phone");
            public readonly int[] Totals = new int[2];
            string[] seats;
            List<int> deck, table;
            List<int>[] hands, taken;
            int[] scope;
            /// <summary>
            /// turn and lastTaker are indexes into seats; read counts the Peer.Received messages
            /// already handled, so each Step looks only at new ones.
            /// </summary>
            int turn, lastTaker, read;

            /// <summary>
            /// Own seat index; read only once hands is set, which needs an earlier InitMatch to
            /// have filled seats.
            /// </summary>
            int Me => Array.IndexOf(seats, Peer.player.guid);

            public void Step()
            {
                while (read < Peer.Received.Count)
                {
                    var (name, args) = Peer.Received[read++];
                    if (name == "InitMatch")
                    {
                        // The InitMatch move text is the match data: "ts" teams, each with "ps"
                        // players, flattened into seats in that order, and "d", the deck order.
                        JSONNode dat = JSON.Parse(Move.FromJson((string)args[0]).move);
                        seats = Items(dat["ts"]).SelectMany(t => Items(t["ps"]).Select(p => p["id"].Value)).ToArray();
                        deck = Items(dat["d"]).Select(c => c.AsInt).ToList();
                    }
                    else if (name == "StartMatch")
                    {
                        // The argument is the guid of the seat dealt to first, which plays first;
                        // it also starts as last taker.
                        turn = lastTaker = Array.IndexOf(seats, (string)args[0]);
                        hands = new[] { new List<int>(), new List<int>() };
                        taken = new[] { new List<int>(), new List<int>() };
                        scope = new int[2];
                        // Six cards go out alternately from the top, then the next four form the
                        // table; with deck 0..39 and the first seat at 0, seat 0 holds 0, 2, 4,
                        // seat 1 holds 1, 3, 5, and the table is 6..9.
                        Deal();
                        table = deck.GetRange(0, 4);
                        deck.RemoveRange(0, 4);
                    }
                    else if (name == "GotMove")
                    {
                        Move m = Move.FromJson((string)args[0]);
                        // The move text is a JSON array: the card played, then the cards it takes;
                        // the sender's guid gives the seat.
                        List<int> cards = Items(JSON.Parse(m.move)).Select(c => c.AsInt).ToList();
                        Apply(Array.IndexOf(seats, m.sender_id), cards[0], cards.Skip(1).ToList());
                    }
                }
                // Plays only on its own turn and while it holds cards; hands is null between the
                // end of a hand and the next StartMatch.
                if (hands != null && turn == Me && hands[Me].Count > 0)
                {
                    // The first card that can take something, or else the first card, which then
                    // goes to the table.
                    int card = hands[Me].FirstOrDefault(c => Takes(c).Count > 0, hands[Me][0]);
                    List<int> take = Takes(card);
                    JSONArray dat = new JSONArray();
                    // Index -1 appends in SimpleJSON, so the array is the played card followed by
                    // the taken ones, the shape parsed from GotMove.
                    foreach (int c in take.Prepend(card)) dat[-1].AsInt = c;
                    Peer.RPC("GotMove", new Move(-10, Move.Type.PLAY_CARD, Peer.player.guid, dat.ToString(), "-").JSON.ToString());
                    // Its own move is applied here rather than from a received message, keeping
                    // its state in step with what it sent.
                    Apply(Me, card, take);
                }
            }

            static IEnumerable<JSONNode> Items(JSONNode a) => Enumerable.Range(0, a.AsArray.Count).Select(i => a[i]);

            void Deal()
            {
                // The update clause removes the dealt card after each Add; the seat at turn gets
                // the cards at even i, so each seat gets three.
                for (int i = 0; i < 6; i++, deck.RemoveAt(0)) hands[(turn + i) % 2].Add(deck[0]);
            }

            // As the game offers them: a card of the same value, else cards that add up to it
            List<int> Takes(int card)
            {
                int v = new Card(card).value;
                // A table card of equal value is taken alone, ahead of any sum.
                if (table.Any(c => new Card(c).value == v)) return new List<int> { table.First(c => new Card(c).value == v) };
                // Tries each subset of the table as a bitmask in increasing order and returns the
                // first whose values sum to the card's; a 7 on a table of 2, 5, 3 takes 2 and 5 at
                // mask 3.
                for (int mask = 1; mask < 1 << table.Count; mask++)
                {
                    List<int> s = table.Where((c, i) => (mask >> i & 1) == 1).ToList();
                    if (s.Sum(c => new Card(c).value) == v) return s;
                }
                return new List<int>();
            }

            void Apply(int seat, int card, List<int> take)
            {
                // Moves must come in turn order, alternating seats.
                Assert.Equal(turn, seat);
                hands[seat].Remove(card);
                if (take.Count == 0) table.Add(card);
                else
                {
                    table.RemoveAll(take.Contains);
                    taken[seat].AddRange(take.Append(card));
                    lastTaker = seat;
                    // Clearing the table scores a scopa, except on the last play of the hand, when
                    // deck and hands are all empty.
                    if (table.Count == 0 && (deck.Count > 0 || hands.Any(h => h.Count > 0))) scope[seat]++;
                }
                turn = 1 - seat;
                // Play goes on while anyone holds cards; once both hands are empty, the next six
                // come from the same deck order the host sent.
                if (hands.Any(h => h.Count > 0)) return;
                if (deck.Count > 0)
                {
                    Deal();
                    return;
                }
                // At the end, the cards left on the table go to the last seat that took.
                taken[lastTaker].AddRange(table);
                Team[] teams = taken.Select(ids => new Team("", new Player[0]) { Taken = ids.Select(i => new Card(i)).ToList() }).ToArray();
                // UpdatePoints runs on each team before Denari, SetteBello and Primiera are read
                // below.
                foreach (Team t in teams) t.UpdatePoints(new List<Card>());
                for (int s = 0; s < 2; s++)
                {
                    Team t = teams[s], o = teams[1 - s];
                    // One point each for more than 20 cards, more than 5 Denari, the SetteBello,
                    // each scopa, and the higher Primiera sum; a tie scores nothing, and Totals
                    // add up over the hands.
                    Totals[s] += (t.Taken.Count > 20 ? 1 : 0) + (t.Denari.Count > 5 ? 1 : 0) + (t.SetteBello ? 1 : 0) + scope[s]
                        + (t.Primiera.Sum(c => c.points) > o.Primiera.Sum(c => c.points) ? 1 : 0);
                }
                // A null hands stops play until the next StartMatch.
                hands = null;
            }
        }

        [Fact]
        public void A_match_hosted_for_another_phone_ends_with_the_same_score_on_both_sides()
        {
            menu.HostGame();
            LocalMultiplayerUI lobby = LocalMultiplayerUI.Instances[0];
            // One frame lets the lobby show the host panel before it is checked.
            EngineLoop.Run(1);
            Assert.True(lobby.host.activeSelf);
            Assert.False(lobby.playButton.isEnabled);   // alone: nobody to play with

            Phone phone = new Phone();
            // Connects to the hosting game; SetClientData then gives the lobby this phone's guid
            // and display name.
            Assert.Equal(NetworkConnectionError.NoError, phone.Peer.Connect(28000));
            phone.Peer.RPC("SetClientData", phone.Peer.player.guid, "Other phone");
            EngineLoop.Run(1);
            Assert.Equal("Other phone", lobby.connectedItems[1].transform.GetChild(0).GetComponent<UILabel>().text);
            // With a second device listed, the play button starts the match.
            UICamera.Notify(lobby.playButton.gameObject, "OnClick", null);

            // On each frame the phone handles new messages and plays its turns, and Program.Tap
            // gets the current match; the wait gives up after 600.
            Assert.True(EngineLoop.RunUntil(() =>
            {
                phone.Step();
                Match m = MatchManager.CurrentMatch;
                Program.Tap(m);
                return m != null && m.MatchEnded && MatchManager.IsMultiMatchOver();
            }, 600));
            // One more Step takes in the closing moves of the last hand, so Totals is final.
            phone.Step();

            Assert.Equal(phone.Totals, MatchManager.MultiMatchData);
            Assert.True(phone.Totals.Max() >= 11);
            Assert.True(phone.Peer.Received.Count(r => r.name == "InitMatch") > 1);   // several hands, each started by the host

            // Going home from the game must close the connection, empty the device list and stop
            // the plugin.
            menu.InGameHome();
            EngineLoop.Run(2);
            Assert.False(phone.Peer.Connected);
            Assert.Empty(LocalMultiplayerManager.Instance.connectedDevices);
            Assert.Contains("Stop", AndroidBluetoothMultiplayer.Calls);
        }

        [Fact]
        public void Joining_a_phone_gets_its_deal_and_its_leaving_ends_the_match()
        {
            NetworkPeer host = new NetworkPeer("host-phone");
            // The test listens as the host; with PickedDevice set, JoinGame connects to that
            // device's address on the port without a picker.
            host.Listen(28000);
            AndroidBluetoothMultiplayer.PickedDevice = new BluetoothDevice("Host phone", "00:00:00:00:00:02");
            menu.JoinGame();
            Assert.Contains("Connect 00:00:00:00:00:02 28000", AndroidBluetoothMultiplayer.Calls);
            // So far the joining game has sent one message: SetClientData with its guid and device
            // name.
            var (name, args) = Assert.Single(host.Received);
            Assert.Equal("SetClientData", name);
            Assert.Equal(new object[] { Network.player.guid, AndroidBluetoothMultiplayer.CurrentDevice.Name }, args);

            // This phone is the only player of the second team and the deck is 0..39 in order,
            // which makes the deal predictable.
            string teams = "{\"ts\":[{\"ps\":[{\"id\":\"host-phone\",\"name\":\"Host phone\"}]},{\"ps\":[{\"id\":\"" + Network.player.guid + "\",\"name\":\"This phone\"}]}],\"d\":[" + string.Join(",", Enumerable.Range(0, 40)) + "]}";
            host.RPC("InitMatch", new Move(0, Move.Type.INITIALIZE, "HOST", teams, "0").JSON.ToString());
            host.RPC("StartMatch", "host-phone");
            Assert.True(EngineLoop.RunUntil(() => MatchManager.CurrentMatch.Me.Hand.Count == 3, 10));
            Match m = MatchManager.CurrentMatch;
            // The local player is Players[0] even though its team is listed second.
            Assert.Equal(Network.player.guid, m.Players[0].ID);
            Assert.Equal(new[] { 1, 3, 5 }, m.Me.Hand.Select(c => c.globalID).OrderBy(i => i));   // the host deals first to itself

            // A PlayerDisconnected for the host must leave the game page with a toast, drop every
            // connection and stop the plugin.
            host.RPC("PlayerDisconnected", "host-phone");
            EngineLoop.Run(2);
            Assert.NotEqual(UIPage.Game, UIManager.CurrentPage);
            Assert.Equal("Un giocatore ha lasciato\nla partita", UIElements.Toasts[0].text);
            Assert.Empty(Network.connections);
            Assert.Contains("Stop", AndroidBluetoothMultiplayer.Calls);
        }
    }
}
