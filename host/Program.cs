using System;
using System.Linq;
using UnityEngine;

namespace Scopa.Host
{
    /// <summary>
    /// Plays a single-player match against the computer from the menu's single-player call to its end, tapping
    /// your first card (and the first choice of cards to take) when it's your turn, and prints what happened.
    ///   scopa-host [--players 2|3|4] [--scopone] [--length 11|21] [--ai 0|1|2] [--seed N]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Arguments are read only as "--name value" pairs. A number that doesn't parse makes
        /// int.Parse throw before anything starts.
        /// </summary>
        public static int Main(string[] args)
        {
            int players = int.Parse(Arg(args, "--players", "2"));
            bool scopone = args.Contains("--scopone");
            Debug.Quiet = true;
            using Dynalite dynamo = new Dynalite();
            Daltebex.Dynamo.Common.Endpoint = dynamo.Endpoint;
            // Without --seed the tick count seeds the run, so two runs differ unless a seed is
            // given.
            UnityEngine.Random.InitState(int.Parse(Arg(args, "--seed", Environment.TickCount.ToString())));
            // Any length other than "21", including a missing flag, stores 0, the 11-point match.
            BetterPrefs.SetInt("MatchLength", Arg(args, "--length", "11") == "21" ? 1 : 0);
            BetterPrefs.SetInt("AILevel", int.Parse(Arg(args, "--ai", "1")));
            ReturningPlayer();
            Scenes.BuildStart();

            Match match = Play(players, scopone, (m, hand) =>
            {
                Console.WriteLine("Hand {0}: {1}  (totals {2})", hand, string.Join(", ", m.Teams.Select((t, i) => Describe(t, i))), string.Join(" - ", MatchManager.MultiMatchData));
            });
            if (match == null)
            {
                Console.WriteLine("The match did not end.");
                return 1;
            }
            Team winner = Evaluation.GetTotalWinnerTeam(match);
            // Teams are shown 1-based, and a null winner prints "nobody".
            Console.WriteLine("Final score: {0}. Winner: {1}", string.Join(" - ", MatchManager.MultiMatchData), winner == null ? "nobody" : "team " + (Array.IndexOf(match.Teams, winner) + 1) + (winner.Contains(match.Me) ? " (you)" : ""));
            return 0;
        }

        /// <summary>
        /// The player's own state: disclaimer accepted, messages tutorial seen, instant animations
        /// </summary>
        public static void ReturningPlayer()
        {
            BetterPrefs.SetInt("AnimationSpeed", -100);
            BetterPrefs.SetBool("Mtutorial", true);
            PlayerPrefs.SetInt("DisclaimerPopupPref", 1);
        }

        /// <summary>
        /// Runs frames until the main menu is up and the player has looked at it; returns the menu's buttons
        /// </summary>
        public static ButtonsRelay Menu()
        {
            EngineLoop.RunUntil(() => UIManager.menuReady, 30);
            EngineLoop.Run(2);
            return UIElements.UIRoot.Find("UI").GetComponent<ButtonsRelay>();
        }

        /// <summary>
        /// Starts the match as the single-player button does and runs frames, playing your turns, until one side wins
        /// </summary>
        public static Match Play(int players, bool scopone, Action<Match, int> handEnded = null, float maxSeconds = 3600)
        {
            int hands = 0;
            ButtonsRelay menu = Menu();
            // The counter starts at 0, so the first finished hand is reported as 1. The handler
            // fires on every hand end, not only at the match end.
            MatchManager.OnMatchEnd += (type, n, winner) => handEnded?.Invoke(MatchManager.CurrentMatch, ++hands);
            // --scopone takes precedence over --players. Any player count other than 2 or 3 starts
            // the four-player match.
            if (scopone) menu.SingleScopone();
            else if (players == 2) menu.SinglePlayer2();
            else if (players == 3) menu.SinglePlayer3();
            else menu.SinglePlayer4();

            Match last = null;
            bool done = EngineLoop.RunUntil(() =>
            {
                Match m = MatchManager.CurrentMatch;
                // Stops only when the shown match has ended and the whole multi-match is over.
                // Between hands, Tap presses New Match instead.
                if (m != null && m.MatchEnded && MatchManager.IsMultiMatchOver())
                {
                    last = m;
                    return true;
                }
                Tap(m);
                return false;
            }, maxSeconds);
            // null means maxSeconds ran out before the match finished.
            return done ? last : null;
        }

        /// <summary>
        /// Your turn: tap the first card of your hand; a choice of cards to take: tap the first option
        /// </summary>
        static Match continued;

        public static void Tap(Match m)
        {
            if (m == null) return;
            if (m.MatchEnded)
            {
                UIButton next = UIElements.EndGame[0].Find("New Match Container/New Match").GetComponent<UIButton>();
                // continued keeps the New Match button from being clicked again on later frames
                // for the same ended match.
                if (UIElements.EndGame[0].gameObject.activeInHierarchy && next.isEnabled && !MatchManager.IsMultiMatchOver() && continued != m)
                {
                    continued = m;
                    UICamera.Notify(next.gameObject, "OnClick", null);
                }
                return;
            }
            Transform choices = TableManager.NonStatic.Find(UIElements.Portrait + "/Possibilities");
            // A pending choice of cards to take is answered before any card is played.
            if (choices != null && choices.childCount > 0)
            {
                UICamera.Notify(choices.GetChild(0).gameObject, "OnClick", null);
                return;
            }
            // A card is played only on your own turn, while input waits for a card and your hand
            // is not empty.
            if (GameInput.WaitingForCard && MatchManager.CurrentTurn == m.Me.index && m.Me.Hand.Count > 0)
            {
                UICamera.Notify(m.Me.Hand[0].gameObject[0], "OnClick", null);
            }
        }

        static string Describe(Team t, int i)
        {
            return string.Format("team {0} {1} pts (cards {2}, denari {3}, scope {4}{5})", i + 1, t.Points, t.Taken.Count, t.Denari.Count, t.Scope.Count, t.SetteBello ? ", settebello" : "");
        }

        static string Arg(string[] args, string name, string fallback)
        {
            int i = Array.IndexOf(args, name);
            // A flag given last, with no value after it, falls back to the default.
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
        }
    }
}
