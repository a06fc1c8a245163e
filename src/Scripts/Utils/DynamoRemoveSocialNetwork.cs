using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Daltebex.Dynamo;

/// <summary>
/// Utility class to handle the process of dropping support for a social networks
/// Not as easy as simply killing the connection since it might have been the only one
/// authorized on the device, in which case this is to eliminate stuff from the server
/// </summary>
public class DynamoRemoveSocialNetwork {
	/// <summary>
	/// Zero and positive codes mean success; negative codes mean failure.
	/// </summary>
	public const int RESULT_SUCCESS = 0;

	/// <summary>
	/// It was successful, stats have been cleared, the current ID is being used now
	/// </summary>
	public const int RESULT_SUCCESS_REUSE_ID = 1;

	/// <summary>
	/// It was successful, stats have been cleared, a new device-based is number is being used now
	/// </summary>
	public const int RESULT_SUCCESS_NEW_ID = 2;

	/// <summary>
	/// It was successful, stats have been cleared, the current device has been removed
	/// </summary>
	public const int RESULT_SUCCESS_DELETE = 3;

	public const int RESULT_FAIL_SN_NOT_FOUND = -15;

	public const int RESULT_FAIL_GENERIC_ERROR = -20;

	/// <summary>
	/// The process was cancelled by the user
	/// </summary>
	public const int RESULT_FAIL_CANCELED = -25;

	/// <summary>
	/// Just a default time out
	/// </summary>
	public const int RESULT_FAIL_TIMEOUT = -30;
	
	System.Action<int> callback;
	SocialProfile toRemove;

	/// <summary>
	/// True only when this device was the last one listed for the network on the account. It
	/// selects RESULT_SUCCESS_DELETE and decides whether the server mapping is removed.
	/// </summary>
	bool totalRemoval;

	/// <summary>
	/// The process starts right away. With a null profile nothing runs and the callback is never
	/// invoked.
	/// </summary>
	public DynamoRemoveSocialNetwork(SocialProfile toRemove, System.Action<int> callback) {
		this.toRemove = toRemove;
		this.callback = callback;
		if (toRemove != null) {
			totalRemoval = false;
			SyncManager.Instance.StartCoroutine(_RemoveSocialNetwork());
		}
	}

	/// <summary>
	/// Every path, success, failure or cancel, ends here exactly once, and this is where the
	/// callback is invoked.
	/// </summary>
	void FinalizeAndInvokeCallback(int resultCode) {

		// Clear the online score data
		LeaderboardsManager.onlineData.Clear();

		// A cancel only clears online data and saves. The network stays in the device list and
		// buddies are kept.
		if (resultCode != DynamoRemoveSocialNetwork.RESULT_FAIL_CANCELED) {
			

			if (toRemove != null && SyncManager.SocialNetworksOnDevice != null && SyncManager.SocialNetworksOnDevice.Contains(toRemove)) {
				SyncManager.SocialNetworksOnDevice.Remove(toRemove);
			}

			// Pulisci la cache degli amici dalla quale dovrebbe andarsene
			for (int i = SyncManager.Buddies.Count - 1; i >= 0; i--) {
				// Buddies whose score equals the network's enum value belong to this network. The
				// loop walks backwards so RemoveAt does not skip an entry.
				if (SyncManager.Buddies[i].score == (int)toRemove.network) {
					SyncManager.Buddies.RemoveAt(i);
				}
			}

			// Finalizzazione del multiplayer
			if (UIManager.CurrentSubPage == UIManager.SubPage.MultiDetails) {
				// The cards are refreshed only while the multiplayer details page is showing.
				foreach (GameObject details in UIElements.MultiplayerDetailsCards) {
					details.GetComponent<MultiplayerCardUI>().Refresh();
				}
			}
		}



		// Save sn data
		SyncManager.SaveSocialNetworksOnDevice();

		// On the new-ID path SyncManager is left not ready. Every other result, including failures
		// and cancel, makes it ready again.
		if (resultCode != RESULT_SUCCESS_NEW_ID) {
			SyncManager.SetReady(true);
		}

		if (callback != null) {
			callback(resultCode);
		}
	}
	
	IEnumerator _RemoveSocialNetwork() {

		/// First check that the syncmanager is not busy/ready
		float timeOut = Time.timeSinceLevelLoad;
		bool timedOut = false;
		// Waits up to about 3 seconds for SyncManager to be ready. After that it goes on anyway
		// and marks SyncManager not ready.
		while (!SyncManager.Ready && !timedOut) {
			if (Time.timeSinceLevelLoad - timeOut < 3f) {
				yield return 0;
			} else {
				timedOut = true;
			}
		}
		// It's busy. Set its value to not-ready
		SyncManager.SetReady(false);
		
		// PROCESS STARTED
		SyncManager.Instance.Log("Starting remove social network process");


		
		// 1. Controlla se l'utente è registrato su server
		UsersManager.GetMe(delegate(bool s) {
			if (s) {
				GotMe(UsersManager.Me);
			} else {
				FinalizeAndInvokeCallback(DynamoRemoveSocialNetwork.RESULT_FAIL_GENERIC_ERROR);
			}
		}, true);
	}

	void GotMe(StorageUser me) {

		// 1.1 Controlla che me sia esistente
		if (me != null) {


			// Controlla se questo device è consentito su server per la sn che stiamo rimuovendo
			switch (toRemove.network) {
			// Facebook maps to the Social1 fields, Twitter to Social2 and GooglePlus to Social3.
			case SocialNetwork.Facebook:
				if (me.Social1Devices == null || !me.Social1Devices.Contains(SyncManager.DeviceID)) {
					SyncManager.Instance.Log("For some reason this device is not in the list for this network");
				} else {
					// Every occurrence of this device ID is removed, so duplicates in the list are
					// dropped too.
					for (int i = me.Social1Devices.Count - 1; i >= 0; i--) {
						if (me.Social1Devices[i].Equals(SyncManager.DeviceID)) {
							me.Social1Devices.RemoveAt(i);
						}
					}

					// This is the only one, remove network
					if (me.Social1Devices.Count == 0) {
						totalRemoval = true;
						SyncManager.Instance.Log("Removed devices from devices list and no devices left, removed network from account");
						me.Social1Devices = null;
						me.si1 = null;
						me.Social1Name = null;
						me.Social1Pic = null;
					} else {
						totalRemoval = false;
						SyncManager.Instance.Log("Removed devices from devices list");
					}
				}

				break;
			case SocialNetwork.Twitter:
				if (me.Social2Devices == null || !me.Social2Devices.Contains(SyncManager.DeviceID)) {
					SyncManager.Instance.Log("For some reason this device is not in the list for this network");
				} else {
					for (int i = me.Social2Devices.Count - 1; i >= 0; i--) {
						if (me.Social2Devices[i].Equals(SyncManager.DeviceID)) {
							me.Social2Devices.RemoveAt(i);
						}
					}
					
					// This is the only one, remove network
					if (me.Social2Devices.Count == 0) {
						totalRemoval = true;
						SyncManager.Instance.Log("Removed devices from devices list and no devices left, removed network from account");
						me.Social2Devices = null;
						me.si2 = null;
						me.Social2Name = null;
						me.Social2Pic = null;
					} else {
						totalRemoval = false;
						SyncManager.Instance.Log("Removed devices from devices list");
					}
				}

				break;
			case SocialNetwork.GooglePlus:
				if (me.Social3Devices == null || !me.Social3Devices.Contains(SyncManager.DeviceID)) {
					SyncManager.Instance.Log("For some reason this device is not in the list for this network");
				} else {
					for (int i = me.Social3Devices.Count - 1; i >= 0; i--) {
						if (me.Social3Devices[i].Equals(SyncManager.DeviceID)) {
							me.Social3Devices.RemoveAt(i);
						}
					}
					
					// This is the only one, remove network
					if (me.Social3Devices.Count == 0) {
						totalRemoval = true;
						SyncManager.Instance.Log("Removed devices from devices list and no devices left, removed network from account");
						me.Social3Devices = null;
						me.si3 = null;
						me.Social3Name = null;
						me.Social3Pic = null;
					} else {
						totalRemoval = false;
						SyncManager.Instance.Log("Removed devices from devices list");
					}
				}

				break;
			}

			// 2. Verifica se ci sono dispositivi sullo store
			if (SyncManager.SocialNetworksOnDevice.Count > 1) {
				SyncManager.Instance.Log("I have other networks on this device, updating data on server and I'm done");
				

				// In questo caso devono essere cancellati i punteggi di questo device
				if (totalRemoval) {
					UsersManager.RemoveSocialMapping(toRemove);
				}


				// update me
				UsersManager.SaveUser(me, delegate(bool s) {
					if (s) {
						// Set me
						UsersManager.SetMe(me);

						// Delete my scores
						var leaderboardsTemp = new List<string>(LeaderboardsManager.MyScores.Keys);

						// count thme
						int toDelete = 0;
						// Count every call first and only then issue them, so a callback that
						// fires at once cannot bring toDelete to zero before all calls are sent.
						foreach (string leaderboard in leaderboardsTemp) {
							DynamoScoreData d = LeaderboardsManager.MyScores[leaderboard];
							if (d != null && d.scoreAll > 0) {
								toDelete++;
							}
						}

						if (toDelete > 0) {
							foreach (string leaderboard in leaderboardsTemp) {
								DynamoScoreData d = LeaderboardsManager.MyScores[leaderboard];
								if (d != null && d.scoreAll > 0) {
									LeaderboardsManager.SetScore(leaderboard, d.scoreAll, d.scoreDay, d.scoreWeek, delegate(bool ss) {
										toDelete--;
										if (toDelete == 0) {
											// Finalizes once, when the last SetScore callback
											// arrives. The per-call result ss does not change the
											// code returned.
											FinalizeAndInvokeCallback((totalRemoval ? DynamoRemoveSocialNetwork.RESULT_SUCCESS_DELETE : DynamoRemoveSocialNetwork.RESULT_SUCCESS));
										}
									}, d.lastSent);
								}
							}
						} else {
							FinalizeAndInvokeCallback((totalRemoval ? DynamoRemoveSocialNetwork.RESULT_SUCCESS_DELETE : DynamoRemoveSocialNetwork.RESULT_SUCCESS));
						}

					} else {
						FinalizeAndInvokeCallback(RESULT_FAIL_GENERIC_ERROR);
					}
				});
			} else {
				

				// Verifica se ci sono dispositivi registrati su server con altri device id.
				// Ovvero se è sta connesso in precedenza anche su altri device e si è registrato sul server.
				// Se non ci sono altri device, allora il devide id verrà generato di nuovo
				// Se ci sono device, verificare come propagare le modifiche
				bool otherDevices = false;

				// Check on every network
				if (me.Social1Devices != null) {
					foreach (string i in me.Social1Devices) {
						if (!i.Equals(SyncManager.DeviceID)) {
							otherDevices = true;
							break;
						}
					}
				}
				if (!otherDevices && me.Social2Devices != null) {
					foreach (string i in me.Social2Devices) {
						if (!i.Equals(SyncManager.DeviceID)) {
							otherDevices = true;
							break;
						}
					}
				}
				if (!otherDevices && me.Social3Devices != null) {
					foreach (string i in me.Social3Devices) {
						if (!i.Equals(SyncManager.DeviceID)) {
							otherDevices = true;
							break;
						}
					}
				}
				if (!otherDevices && me.Social4Devices != null) {
					foreach (string i in me.Social4Devices) {
						if (!i.Equals(SyncManager.DeviceID)) {
							otherDevices = true;
							break;
						}
					}
				}
				
				// Declining leads to RESULT_FAIL_CANCELED, which leaves the local network list and
				// buddies as they are.
				if (otherDevices) {
					// Avvisa che c'è un problema e presenta due scelte, cancellare me e rigenerarmi, oppure ritirarsi ed eliminare il social network
					UIManager.ShowConfirm("QUESTO SOCIAL E' CONNESSO ANCHE SU ALTRI DISPOSITIVI. SE DISCONNETTI, I TUOI PUNTEGGI RESTERANNO SALVATI SULL'ACCOUNT SOCIAL E SARANNO AZZERATI SU QUESTO DISPOSITIVO. SEI SICURO?", new EventDelegate(delegate() {

						// Questo elimina il mapping server di un social network
						if (totalRemoval) {
							UsersManager.RemoveSocialMapping(toRemove);
						}

						// N.B.: Aggiornando me anche il device corrente verrà eliminato dal server se è l'ultimo
						UsersManager.SaveUser(me, delegate(bool s) {
							// The save result is not checked. This path always goes on to a fresh
							// local identity.
							SavedUser(true);
						});
					}), new EventDelegate(delegate() {
						FinalizeAndInvokeCallback(DynamoRemoveSocialNetwork.RESULT_FAIL_CANCELED);
					}));
				} else {
					// Cancella me dal server e riparti da capo
					if (totalRemoval) {
						UsersManager.RemoveSocialMapping(toRemove);
					}

					SavedUser(false);
				}
			}
		} else {
			// Can't be, it should... Anyway, rescue.
			SyncManager.Instance.Log("For some reason I wasn't in the db");
			FinalizeAndInvokeCallback(RESULT_FAIL_GENERIC_ERROR);
		}
		
	}

	void SavedUser(bool otherDevices) {
		
		if (otherDevices) {
			SyncManager.Instance.Log("I don't have any other networks on this device, there are other devices on this account. Just separating me w/o storage");
			// The score deletes below use DeviceID, the identity just initialised, and
			// CallbackNewID then wipes all local progress.
			SyncManager.Instance.InitUser(SyncManager.DeviceID);

			// Conteggia quanti score ho da cancellare
			int toDelete = 0;
			if (LeaderboardsManager.MyScores != null) {
				var leaderboardsTemp = new List<string>(LeaderboardsManager.MyScores.Keys);
				foreach (string leaderboard in leaderboardsTemp) {
					DynamoScoreData d = LeaderboardsManager.MyScores[leaderboard];
					if (d != null && d.scoreAll > 0) {
						toDelete++;
					}
				}
			}
			var tournamentsTemp = new List<string>(TournamentsManager.myTournamentsData.Keys);
			foreach (string tournamentCode in tournamentsTemp) {
				MyTournamentData d = TournamentsManager.myTournamentsData[tournamentCode];
				if (d != null && d.score > 0) {
					toDelete++;
				}
			}

			if (toDelete > 0) {
				if (LeaderboardsManager.MyScores != null) {
					var leaderboardsTemp = new List<string>(LeaderboardsManager.MyScores.Keys);
					foreach (string leaderboard in leaderboardsTemp) {
						DynamoScoreData d = LeaderboardsManager.MyScores[leaderboard];
						if (d != null && d.scoreAll > 0) {
							LeaderboardsManager.DeleteScore(SyncManager.DeviceID, leaderboard, delegate(bool rs) {
								toDelete--;
								if (toDelete == 0) {
									CallbackNewID();
								}
							});
						}
					}
				}
				foreach (string tournamentCode in tournamentsTemp) {
					MyTournamentData d = TournamentsManager.myTournamentsData[tournamentCode];
					if (d != null && d.score > 0) {
						LeaderboardsManager.DeleteScore(SyncManager.DeviceID, tournamentCode, delegate(bool rs) {
							toDelete--;
							if (toDelete == 0) {
								CallbackNewID();
							}
						});
					}
				}
			} else {
				CallbackNewID();
			}
			return;
		}


		SyncManager.Instance.Log("I don't have any other networks on this device, and there are no other devices on this account. Reusing this account by deleting storage");
				

		// Reset SN list
		SyncManager.SocialNetworksOnDevice.Clear();
		SyncManager.SaveSocialNetworksOnDevice();
		UsersManager.SetMe(null);

				
		SyncManager.Instance.Log("Deleting user " + SyncManager.MyUsername);
		// Captured before InitUser runs so the DeleteScore calls below target the account being
		// deleted, not whatever MyUsername holds afterwards.
		string oldUsername = SyncManager.MyUsername;
		// Cancellazione dati server
		UsersManager.DeleteUser(SyncManager.MyUsername, delegate(bool s) {
					
			SyncManager.Instance.Log("Deleted, initing " + SyncManager.DeviceID);
			// Init
			SyncManager.Instance.InitUser(SyncManager.DeviceID);

			// Conteggia quanti score ho da esportare
			int toUpdate = 0;
			try {
				if (LeaderboardsManager.MyScores != null) {
					var leaderboardsTemp = new List<string>(LeaderboardsManager.MyScores.Keys);
					foreach (string leaderboard in leaderboardsTemp) {
						DynamoScoreData d = LeaderboardsManager.MyScores[leaderboard];
						if (d != null && d.scoreAll > 0) {
							// Each counted entry later issues two calls, a DeleteScore for the old
							// username and a SetScore, so it adds 2. For example, 3 scored
							// leaderboards plus 1 live tournament means 8 callbacks before
							// finalizing.
							toUpdate += 2;
						}
					}
				}
				if (TournamentsManager.myTournamentsData != null) {
					var tournamentsTemp = new List<string>(TournamentsManager.myTournamentsData.Keys);
					foreach (string tournamentCode in tournamentsTemp) {		
						MyTournamentData d = TournamentsManager.myTournamentsData[tournamentCode];
						// Expired tournaments are skipped here and again at the issuing loop. The
						// two filters must stay identical or toUpdate never reaches zero.
						if (d != null && d.score > 0 && !TournamentsManager.IsExpired(tournamentCode)) {
							toUpdate += 2;
						}
					}
				}

				if (toUpdate > 0) {
					if (LeaderboardsManager.MyScores != null) {
						var leaderboardsTemp = new List<string>(LeaderboardsManager.MyScores.Keys);
						foreach (string leaderboard in leaderboardsTemp) {
							DynamoScoreData d = LeaderboardsManager.MyScores[leaderboard];
							if (d != null && d.scoreAll > 0) {
								LeaderboardsManager.DeleteScore(oldUsername, leaderboard, delegate(bool rs) {
									toUpdate--;
									if (toUpdate == 0) {
										// s is the DeleteUser result. The per-call rs values are
										// ignored, so the final code reflects only whether the
										// user was deleted.
										FinalizeAndInvokeCallback(s ? RESULT_SUCCESS_REUSE_ID : RESULT_FAIL_GENERIC_ERROR);
									}
								});
								LeaderboardsManager.SetScore(leaderboard, d.scoreAll, d.scoreDay, d.scoreWeek, delegate(bool rs) {
									toUpdate--;
									if (toUpdate == 0) {
										FinalizeAndInvokeCallback(s ? RESULT_SUCCESS_REUSE_ID : RESULT_FAIL_GENERIC_ERROR);
									}
								}, d.lastSent);
							}
						}
					}
					if (TournamentsManager.myTournamentsData != null) {
						var tournamentsTemp = new List<string>(TournamentsManager.myTournamentsData.Keys);
						foreach (string tournamentCode in tournamentsTemp) {		
							MyTournamentData d = TournamentsManager.myTournamentsData[tournamentCode];
							if (d != null && d.score > 0 && !TournamentsManager.IsExpired(tournamentCode)) {
								LeaderboardsManager.DeleteScore(oldUsername, tournamentCode, delegate(bool rs) {
									toUpdate--;
									if (toUpdate == 0) {
										FinalizeAndInvokeCallback(s ? RESULT_SUCCESS_REUSE_ID : RESULT_FAIL_GENERIC_ERROR);
									}
								});
								LeaderboardsManager.SetScore(tournamentCode, d.score, 0, 0, delegate(bool rs) {
									toUpdate--;
									if (toUpdate == 0) {
										FinalizeAndInvokeCallback(s ? RESULT_SUCCESS_REUSE_ID : RESULT_FAIL_GENERIC_ERROR);
									}
								});
							}
						}
					}
				} else {
					FinalizeAndInvokeCallback(s ? RESULT_SUCCESS_REUSE_ID : RESULT_FAIL_GENERIC_ERROR);
				}
			} catch {
				FinalizeAndInvokeCallback(RESULT_FAIL_GENERIC_ERROR);
			}
		});
	}

	void CallbackNewID() {
		
		// 1. Resetta le statistiche e le achievement e riparti da capo
		StatisticsManager.MyStatistics.SinglePlayed2p = 0;
		StatisticsManager.MyStatistics.SinglePlayed4p = 0;
		StatisticsManager.MyStatistics.SingleScoponePlayed = 0;
		StatisticsManager.MyStatistics.MultiPlayed2p = 0;
		StatisticsManager.MyStatistics.MultiPlayed4p = 0;
		StatisticsManager.MyStatistics.MultiScoponePlayed = 0;
		StatisticsManager.MyStatistics.BTPlayed2p = 0;
		StatisticsManager.MyStatistics.BTPlayed4p = 0;
		StatisticsManager.MyStatistics.SingleWins2p = 0;
		StatisticsManager.MyStatistics.SingleWins4p = 0;
		StatisticsManager.MyStatistics.SingleScoponeWins = 0;
		StatisticsManager.MyStatistics.MultiWins2p = 0;
		StatisticsManager.MyStatistics.MultiWins4p = 0;
		StatisticsManager.MyStatistics.MultiScoponeWins = 0;
		StatisticsManager.MyStatistics.BTWins2p = 0;
		StatisticsManager.MyStatistics.BTWins4p = 0;
		StatisticsManager.MyStatistics.SingleRe = 0;
		StatisticsManager.MyStatistics.MultiRe = 0;
		StatisticsManager.MyStatistics.SingleScope = 0;
		StatisticsManager.MyStatistics.MultiScope = 0;
		StatisticsManager.MyStatistics.BTScope = 0;
		StatisticsManager.MyStatistics.SingleSette = 0;
		StatisticsManager.MyStatistics.MultiSette = 0;
		StatisticsManager.MyStatistics.BTSette = 0;
		StatisticsManager.MyStatistics.SingleDenari = 0;
		StatisticsManager.MyStatistics.MultiDenari = 0;
		StatisticsManager.MyStatistics.BTDenari = 0;
		StatisticsManager.MyStatistics.SinglePrimiera = 0;
		StatisticsManager.MyStatistics.MultiPrimiera= 0;
		StatisticsManager.MyStatistics.BTPrimiera= 0;
		StatisticsManager.MyStatistics.SingleCarte = 0;
		StatisticsManager.MyStatistics.MultiCarte= 0;
		StatisticsManager.MyStatistics.BTCarte = 0;
		StatisticsManager.MyStatistics.SingleDrawn = 0;
		StatisticsManager.MyStatistics.MultiDrawn= 0;
		StatisticsManager.MyStatistics.SingleWonHard = 0;
		StatisticsManager.MyStatistics.PlayedT = 0;
		StatisticsManager.MyStatistics.ChatSent = 0;

		StatisticsManager.MyStatistics.SingleHandsPlayed2p = 0;
		StatisticsManager.MyStatistics.SingleHandsPlayed4p = 0;
		StatisticsManager.MyStatistics.SingleHandsWon2p = 0;
		StatisticsManager.MyStatistics.SingleHandsWon4p = 0;
		StatisticsManager.MyStatistics.MultiHandsPlayed2p = 0;
		StatisticsManager.MyStatistics.MultiHandsPlayed4p = 0;
		StatisticsManager.MyStatistics.MultiHandsWon2p = 0;
		StatisticsManager.MyStatistics.MultiHandsWon4p = 0;
		StatisticsManager.MyStatistics.BTHandsPlayed2p = 0;
		StatisticsManager.MyStatistics.BTHandsPlayed4p = 0;
		StatisticsManager.MyStatistics.BTHandsWon2p = 0;
		StatisticsManager.MyStatistics.BTHandsWon4p = 0;

		// The keys are copied first because assigning through the indexer while enumerating Keys
		// invalidates the enumerator.
		var achievementsTemp = new List<Achievement>(AchievementsManager.Progress.Keys);
		foreach (Achievement a in achievementsTemp) {
			AchievementsManager.Progress[a] = 0f;
		}
		LeaderboardsManager.MyScores.Clear();
		LeaderboardsManager.SaveScoresDataOnDevice();
		LeaderboardsManager.onlineData.Clear();
				
		// Tournaments
		TournamentsManager.myTournamentsData.Clear();
		TournamentsManager.SaveMyTournamentData();
		UsersManager.SetMe(null);
						
		// Local stats, achievements, scores and tournaments are all zeroed and saved before the
		// new-ID result is reported.
		FinalizeAndInvokeCallback(RESULT_SUCCESS_NEW_ID);
	}
	
}
