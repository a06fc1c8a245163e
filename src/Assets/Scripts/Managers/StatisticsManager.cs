/*
 * Keeps game statistics in one static Statistics object, which Awake creates and MatchManager's
 * match-end event updates. The handler reads the current match, finds the local player's team and
 * the first other team, and works out which scoring points that team took in the hand. It then
 * raises counters in two tiers: whole-match counters only when IsMultiMatchOver reports the series
 * has ended, and per-hand counters on every call. The match type and player count choose which
 * counters change.
 */
using System;
using UnityEngine;

public class StatisticsManager : BetterMonoBehaviour<StatisticsManager> {
	/// <summary>
	/// Awake replaces this with a fresh instance, so any counts it held before are dropped.
	/// </summary>
	public static Statistics MyStatistics;

	void Awake() {
		MyStatistics = new Statistics();

		// Once subscribed, MatchEnd runs for every match end that MatchManager raises afterwards.
		MatchManager.OnMatchEnd += MatchEnd;
	}

	private void MatchEnd(MatchManager.Type type, int numberOfPlayers, Team winnerTeam) {
		if(MatchManager.CurrentMatch == null) {
			return;
		}
		Match match = MatchManager.CurrentMatch;
		Team myTeam = match.Me.GetTeam();
		// Only the first team that is not the player's is kept, so primiera is compared against
		// that one team alone.
		Team otherTeam = null;
		foreach(var team in match.Teams) {
			if(team != myTeam) {
				otherTeam = team;
				break;
			}
		}
		if(myTeam == null) {
			return;
		}
		// Carte needs more than 20 taken cards and denari more than 5; at exactly 20 or 5 the flag
		// stays false.
		bool carte = myTeam.Taken.Count > 20;
		bool denari = myTeam.Denari.Count > 5;
		int primieraPoints = 0;
		int otherPrimieraPoints = 0;
		foreach(Card card in myTeam.Primiera) {
			primieraPoints += card.points;
		}
		foreach(Card card in otherTeam.Primiera) {
			otherPrimieraPoints += card.points;
		}
		// Strict comparison, so equal totals such as 78 against 78 leave primiera false and the
		// tie counts for no one.
		bool primiera = primieraPoints > otherPrimieraPoints;
		bool sette = myTeam.SetteBello;
		bool re = myTeam.ReBello;
		if(MatchManager.IsMultiMatchOver()) {
			// Match wins are decided by comparing this team with myTeam by reference.
			Team winnerMulti = Evaluation.GetTotalWinnerTeam(match);
			if(type == MatchManager.Type.SinglePlayer) {
				if(numberOfPlayers == 2) {
					++MyStatistics.SinglePlayed2p;
					if(winnerMulti == myTeam) {
						++MyStatistics.SingleWins2p;
					}
				}
				else if(numberOfPlayers == 4) {
					++MyStatistics.SinglePlayed4p;
					if(winnerMulti == myTeam) {
						++MyStatistics.SingleWins4p;
					}
				}
				if(match.Scopone) {
					++MyStatistics.SingleScoponePlayed;
					if(winnerMulti == myTeam) {
						++MyStatistics.SingleScoponeWins;
					}
				}
				// A hard win counts only when the stored AILevel preference is 2; when the
				// preference is unset it reads as 1 and counts nothing.
				if(winnerMulti == myTeam && BetterPrefs.GetInt("AILevel", 1) == 2) {
					++MyStatistics.SingleWonHard;
				}
			}
			else if(type == MatchManager.Type.MultiPlayer) {
				if(numberOfPlayers == 2) {
					++MyStatistics.MultiPlayed2p;
					if(winnerMulti == myTeam) {
						++MyStatistics.MultiWins2p;
					}
				}
				else if(numberOfPlayers == 4) {
					++MyStatistics.MultiPlayed4p;
					if(winnerMulti == myTeam) {
						++MyStatistics.MultiWins4p;
					}
				}
				if(match.Scopone) {
					++MyStatistics.MultiScoponePlayed;
					if(winnerMulti == myTeam) {
						++MyStatistics.MultiScoponeWins;
					}
				}
			}
			else if(type == MatchManager.Type.Bluetooth) {
				if(numberOfPlayers == 2) {
					++MyStatistics.BTPlayed2p;
					if(winnerMulti == myTeam) {
						++MyStatistics.BTWins2p;
					}
				}
				else if(numberOfPlayers == 4) {
					++MyStatistics.BTPlayed4p;
					if(winnerMulti == myTeam) {
						++MyStatistics.BTWins4p;
					}
				}
			}
		}
		// These per-hand counters run on every call, whether or not the series ended. A null
		// winnerTeam counts as a draw, and hands played are counted only for 2 or 4 players.
		if(type == MatchManager.Type.SinglePlayer) {
			if(winnerTeam == null) {
				++MyStatistics.SingleDrawn;
			}
			if(numberOfPlayers == 2) {
				++MyStatistics.SingleHandsPlayed2p;
				if(winnerTeam == myTeam) {
					++MyStatistics.SingleHandsWon2p;
				}
			}
			else if(numberOfPlayers == 4) {
				++MyStatistics.SingleHandsPlayed4p;
				if(winnerTeam == myTeam) {
					++MyStatistics.SingleHandsWon4p;
				}
			}
			if(carte) {
				++MyStatistics.SingleCarte;
			}
			if(denari) {
				++MyStatistics.SingleDenari;
			}
			if(primiera) {
				++MyStatistics.SinglePrimiera;
			}
			if(sette) {
				++MyStatistics.SingleSette;
			}
			if(re) {
				++MyStatistics.SingleRe;
			}
			// Adds the number of scope taken, so 3 scope add 3.
			if(myTeam.Scope.Count > 0) {
				MyStatistics.SingleScope += myTeam.Scope.Count;
			}
		}
		else if(type == MatchManager.Type.MultiPlayer) {
			if(winnerTeam == null) {
				++MyStatistics.MultiDrawn;
			}
			if(numberOfPlayers == 2) {
				++MyStatistics.MultiHandsPlayed2p;
				if(winnerTeam == myTeam) {
					++MyStatistics.MultiHandsWon2p;
				}
			}
			else if(numberOfPlayers == 4) {
				++MyStatistics.MultiHandsPlayed4p;
				if(winnerTeam == myTeam) {
					++MyStatistics.MultiHandsWon4p;
				}
			}
			if(carte) {
				++MyStatistics.MultiCarte;
			}
			if(denari) {
				++MyStatistics.MultiDenari;
			}
			if(primiera) {
				++MyStatistics.MultiPrimiera;
			}
			if(sette) {
				++MyStatistics.MultiSette;
			}
			if(re) {
				++MyStatistics.MultiRe;
			}
			if(myTeam.Scope.Count > 0) {
				MyStatistics.MultiScope += myTeam.Scope.Count;
			}
		}
		else if(type == MatchManager.Type.Bluetooth) {
			if(numberOfPlayers == 2) {
				++MyStatistics.BTHandsPlayed2p;
				if(winnerTeam == myTeam) {
					++MyStatistics.BTHandsWon2p;
				}
			}
			else if(numberOfPlayers == 4) {
				++MyStatistics.BTHandsPlayed4p;
				if(winnerTeam == myTeam) {
					++MyStatistics.BTHandsWon4p;
				}
			}
			if(carte) {
				++MyStatistics.BTCarte;
			}
			if(denari) {
				++MyStatistics.BTDenari;
			}
			if(primiera) {
				++MyStatistics.BTPrimiera;
			}
			if(sette) {
				++MyStatistics.BTSette;
			}
			if(myTeam.Scope.Count > 0) {
				MyStatistics.BTScope += myTeam.Scope.Count;
			}
		}
	}
}
