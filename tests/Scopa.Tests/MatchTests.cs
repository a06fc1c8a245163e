/*
 * Tests of single-player Scopa: one full match against the computer through Program.Play, then
 * short cases that lay cards on a table by hand and check takes, scope, denari, the last taker's
 * sweep, points, the end of a match and the computer's choice. Every case builds on the static
 * game state that the base constructor resets, so Table only has to make its match
 * MatchManager.CurrentMatch for the rule code to use it. Card ids are written as in the inline
 * notes, where for example 4 is a 5 and 12 is a 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scopa.Host;
using UnityEngine;
using Xunit;

namespace Scopa.Tests
{
    /// <summary>
    /// A single-player match against the computer, as the host plays it, and the rules it rests on.
    /// </summary>
    public class MatchTests : DynamoTest
    {
        /// <summary>
        /// The random generator is seeded with a fixed value so that deals repeat from run to run,
        /// and the game is brought to its menu as a returning player before each case.
        /// </summary>
        public MatchTests(Dynalite dynalite) : base(dynalite)
        {
            Debug.Quiet = true;
            UnityEngine.Random.InitState(7);
            Program.ReturningPlayer();
            Scenes.BuildStart();
            Program.Menu();
        }

        [Theory]
        [InlineData(2, false)]
        [InlineData(4, false)]
        [InlineData(4, true)]
        public void A_match_against_the_computer_runs_to_its_end(int players, bool scopone)
        {
            // The callback overwrites hands with each hand number it is given, so after the match
            // it holds the last one reported.
            int hands = 0;
            Match m = Program.Play(players, scopone, (match, hand) => hands = hand);

            Assert.NotNull(m);
            Assert.Equal(scopone, m.Scopone);
            // MultiMatchData holds one running total per team: one team must reach at least 11, no
            // other team may share that total, and that team must be the one Evaluation names as
            // winner.
            Assert.Equal(2, MatchManager.MultiMatchData.Length);
            int best = MatchManager.MultiMatchData.Max();
            Assert.True(best >= 11);
            Assert.Single(MatchManager.MultiMatchData, best);
            Assert.Same(m.Teams[Array.IndexOf(MatchManager.MultiMatchData, best)], Evaluation.GetTotalWinnerTeam(m));
            Assert.True(hands >= 1);
        }

        /// <summary>
        /// Builds a two-player match with a new deck, makes it current, and puts each given card id
        /// on the next free table position.
        /// </summary>
        Match Table(params int[] table)
        {
            Match m = new Match(2, 0, 0);
            m.Deck = new Deck();
            MatchManager.CurrentMatch = m;
            foreach (int id in table)
            {
                m.Table[m.GetFirstTablePosition()] = new TableCard(new Card(id), 1);
            }
            return m;
        }

        /// <summary>
        /// Sorted ids let a take be compared with an expected set whatever order the cards came in.
        /// </summary>
        static int[] Ids(List<TableCard> cards) => cards.Select(c => c.Card.globalID).OrderBy(i => i).ToArray();

        [Fact]
        public void An_equal_card_is_taken_before_a_sum_and_several_sums_give_a_choice()
        {
            Table(4, 12, 22);                                   // 5, 3 and 3 on the table
            var equal = Evaluation.GetPossibilities(new Card(14));   // a 5: the 5, not 3 + ...
            Assert.Equal(new[] { 4 }, Ids(Assert.Single(equal)));

            Table(12, 22, 1, 31);                               // 3, 3, 2, 2
            // Each 3 can pair with each 2 to make 5, so there are four takes: {1,12}, {1,22},
            // {12,31} and {22,31}.
            var sums = Evaluation.GetPossibilities(new Card(34)).Select(Ids).ToList();  // a 5
            Assert.Equal(4, sums.Count);
            Assert.Contains(new[] { 1, 12 }, sums);
            Assert.Contains(new[] { 22, 31 }, sums);

            Table(0, 13, 30, 33);                               // 1, 4, 1, 4: 1 + 4 twice over, in four pairs
            Assert.Equal(4, Evaluation.GetPossibilities(new Card(4)).Count);   // a 5
        }

        [Fact]
        public void A_scopa_counts_but_not_with_the_last_card_of_the_last_hand()
        {
            Match m = Table();
            Team team = m.Teams[0];
            team.UpdatePoints(new List<Card> { new Card(3), new Card(13) });
            // The table is empty and the deck still has cards, so taking both 4s counts as a
            // scopa.
            Assert.Single(team.Scope);

            while (m.Deck.CardsLeft > 0) m.Deck.Cards.RemoveAt(0);
            // Once the deck is emptied this take counts as the last one of the match, so the scope
            // count stays at one.
            team.UpdatePoints(new List<Card> { new Card(5), new Card(15) });
            Assert.Single(team.Scope);
        }

        [Fact]
        public void Taking_a_sixth_denari_wins_their_majority()
        {
            Match m = Table(29);
            Player me = m.Players[0];
            me.GetTeam().UpdatePoints(new[] { 20, 21, 22, 23, 24 }.Select(i => new Card(i)).ToList());   // five denari
            int got = -1;
            me.GotDenari += i => got = i;

            me.TakeCards(new List<Card> { new Card(29) }, false);
            // GotDenari is raised during engine frames, so the loop runs frames for up to 5 s; got
            // stays -1 until the event fires.
            EngineLoop.RunUntil(() => got >= 0, 5);

            Assert.Equal(me.index, got);
        }

        [Fact]
        public void The_last_taker_takes_the_cards_left_on_the_table()
        {
            Match m = Table(0, 11);
            while (m.Deck.CardsLeft > 0) m.Deck.Cards.RemoveAt(0);
            MatchManager.LastHandTaker = 1;
            m.botsSet = true;

            // The deck and all hands are empty, so this turn ends the hand; the two cards left on
            // the table must go to team 1 as the last taker, and without a scopa.
            MatchManager.NextTurn();
            EngineLoop.RunUntil(() => m.GetTableCount() == 0, 10);

            Assert.Equal(new[] { 0, 11 }, m.Teams[1].Taken.Select(c => c.globalID).OrderBy(i => i));
            Assert.Empty(m.Teams[1].Scope);
        }

        [Fact]
        public void Cards_denari_primiera_and_settebello_score_a_point_each()
        {
            // team 1: 21 cards, 6 denari and the settebello, the sevens; team 2 the rest
            int[] mine = { 26, 6, 16, 36, 20, 21, 22, 23, 24, 0, 1, 2, 3, 4, 5, 7, 8, 9, 10, 11, 12 };

            // Team 2 holds the other 19 ids, so it scores in no category.
            Assert.Equal(new[] { 4, 0 }, Points(mine, Enumerable.Range(0, 40).Except(mine).ToArray()));
        }

        // The points of a hand that ended with the teams holding these cards
        int[] Points(int[] team1, int[] team2)
        {
            Match m = Table();
            m.MatchEnded = true;
            m.Teams[0].Taken = team1.Select(i => new Card(i)).ToList();
            m.Teams[1].Taken = team2.Select(i => new Card(i)).ToList();
            // CalculatePoints writes each team's Points, which are read back in team order.
            MatchManager.CalculatePoints(m);
            return m.Teams.Select(t => t.Points).ToArray();
        }

        [Fact]
        public void Primiera_tied_scores_for_nobody()
        {
            Assert.Equal(new[] { 0, 1 }, Points(new[] { 6, 16, 25, 35 }, new[] { 36, 26, 5, 15 }));   // 7, 7, 6, 6 against 7, 7 (settebello), 6, 6
        }

        [Fact]
        public void The_match_ends_at_its_length_with_a_single_leader()
        {
            Match m = Table();
            MatchManager.MultiMatchData = new[] { 11, 10 };
            // At 11 to 10 the single leader wins, but a 12 to 12 tie names no winner and does not
            // end the match.
            Assert.Same(m.Teams[0], Evaluation.GetTotalWinnerTeam(m));
            MatchManager.MultiMatchData = new[] { 12, 12 };
            Assert.Null(Evaluation.GetTotalWinnerTeam(m));
            Assert.False(MatchManager.IsMultiMatchOver());
            // With MatchLength set to 1 the target rises: 20 no longer wins, while 21 ends the
            // match.
            BetterPrefs.SetInt("MatchLength", 1);
            MatchManager.MultiMatchData = new[] { 20, 12 };
            Assert.Null(Evaluation.GetTotalWinnerTeam(m));
            MatchManager.MultiMatchData = new[] { 21, 12 };
            Assert.True(MatchManager.IsMultiMatchOver());
        }

        [Fact]
        public void The_computer_takes_when_it_can()
        {
            Match m = Table(4, 12);                                  // 5 and 3
            Player ai = m.Players[1];
            ai.Hand.AddRange(new[] { new Card(9), new Card(27) });   // a king (no take) and an 8 (takes 5 + 3)

            PlayCard play = AI.ChooseCard(ai, m, false);

            Assert.Equal(27, play.card.globalID);
            Assert.Equal(new[] { 4, 12 }, Ids(play.toTake));
        }
    }
}
