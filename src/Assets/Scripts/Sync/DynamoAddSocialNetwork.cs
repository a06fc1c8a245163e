/*
 * Links a social-network profile to the player's cloud account and reconciles it with any account
 * already tied to that profile. The constructor starts a coroutine that waits for the sync manager
 * and then looks the profile up online. If no account has it, the profile becomes the first
 * identity or is added to the current account. If another account has it, the two are checked for
 * conflicting IDs, merged into one survivor, and the other is deleted. Scores are then re-sent and
 * stale entries removed, and a single integer result code reaches the caller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Daltebex.Dynamo;
using Daltebex;
using System;

public class DynamoAddSocialNetwork {

	/// <summary>
	/// Result codes passed to the callback; FinalizeAndInvokeCallback treats any value of zero or
	/// more as success and any negative value as failure.
	/// </summary>
	public const int RESULT_SUCCESS_MERGE_THIS = 0;
	public const int RESULT_SUCCESS_MERGE_ONLINE = 1;
	public const int RESULT_SUCCESS_NEW_ID = 2;
	public const int RESULT_SUCCESS_ADDED_SN = 3;
	public const int RESULT_SUCCESS_ADDED_DEVICE = 4;
	/// <summary>
	/// Failure codes for a conflicting ID on another network. The merge check also reports the
	/// negated enum value of the conflicting network.
	/// </summary>
	public const int RESULT_FAIL_INCOMPATIBILITY_FACEBOOK = -1;
	public const int RESULT_FAIL_INCOMPATIBILITY_TWITTER = -2;
	public const int RESULT_FAIL_INCOMPATIBILITY_GOOGLE_PLUS = -3;
	public const int RESULT_FAIL_SN_ALREADY_PRESENT = -15;
	public const int RESULT_FAIL_DIFFERENT_ID = -16;
	public const int RESULT_FAIL_GENERIC_ERROR = -20;
	public const int RESULT_FAIL_TIMEOUT = -30;

	/// <summary>
	/// Set to true by the constructor. Each finishing path in FinalizeAndInvokeCallback sets it
	/// back to false just before the callback runs.
	/// </summary>
	public static bool IsRunning = false;

	private Action<int> callback;
	private SocialProfile toAdd;
	private StorageUser onlineUser;
	private StorageUser localUser;
	/// <summary>
	/// Id of the account to delete once the surviving account is saved; ScoreUpdated clears it when
	/// all score work is done.
	/// </summary>
	private string accountToDeleteOnMerge;
	/// <summary>
	/// Pairs of [account id, leaderboard or tournament key] whose entries are to be removed after a
	/// merge. It is nulled once those deletions are issued.
	/// </summary>
	private List<string[]> scoresToRemove;
	/// <summary>
	/// scoresUpdated counts finished score calls against scoresToUpdate; ScoreUpdated finishes the
	/// flow when they match.
	/// </summary>
	private int scoresUpdated;
	private int scoresToUpdate;
	/// <summary>
	/// True when the deleted account is not the one the device was using, which selects
	/// RESULT_SUCCESS_MERGE_THIS over RESULT_SUCCESS_MERGE_ONLINE.
	/// </summary>
	private bool kept;

	/// <summary>
	/// Construction alone starts the whole operation; the result only comes back through the
	/// callback.
	/// </summary>
	public DynamoAddSocialNetwork (SocialProfile toAdd, Action<int> callback)
	{
		IsRunning = true;
		this.toAdd = toAdd;
		this.callback = callback;
		onlineUser = null;
		localUser = null;
		accountToDeleteOnMerge = null;
		scoresToRemove = new List<string[]>();
		// With no profile there is nothing to look up, so the caller gets
		// RESULT_FAIL_GENERIC_ERROR straight away and no coroutine starts.
		if (toAdd == null)
		{
			if (callback != null)
				callback(RESULT_FAIL_GENERIC_ERROR);
			return;
		}

		// The class is not a MonoBehaviour, so it borrows the sync manager's component to run its
		// coroutine.
		SyncManager.Instance.StartCoroutine(_AddSocialNetwork());
	}

	/// <summary>
	/// Reloads the current account into localUser, or sets it to null on failure, then hands
	/// control back on the UI thread so later steps can touch Unity state.
	/// </summary>
	void GetLocalUser(Action callback)
	{
		UsersManager.GetMe (success => {
			if(success) { localUser = UsersManager.Me; }
			else { localUser = null; }
		
			Threader.RunOnUIThread(() => {
				if(callback != null) callback();
			});
		}, true);
	}

	/// <summary>
	/// Single exit point for every outcome. It clears cached online leaderboard data, re-registers
	/// social mappings on success, marks sync ready, clears IsRunning and invokes the caller's
	/// callback once.
	/// </summary>
	void FinalizeAndInvokeCallback(int resultCode, string newUsername = null)
	{
		LeaderboardsManager.onlineData.Clear ();
		SyncManager.Instance.Log("DynamoAddSN FinalizeAndInvokeCallback " + resultCode + " " + newUsername);

		if (newUsername == null)
			newUsername = SyncManager.MyUsername;

		// Only successful results record the network on this device and refresh the social
		// mappings; failures skip straight to the final block.
		if (resultCode >= 0)
		{
			if (toAdd != null && SyncManager.SocialNetworksOnDevice != null)
				if(!SyncManager.SocialNetworksOnDevice.Contains(toAdd.network))
					SyncManager.SocialNetworksOnDevice.Add(toAdd);
			
			SyncManager.SaveSocialNetworksOnDevice ();

			if (UsersManager.Me != null)
			{
				// All set networks are counted before any mapping request starts, so a callback
				// that returns at once cannot bring toMap to zero early. For example, with
				// Facebook and Google+ set, toMap is 2 and only the second completion fires the
				// callback.
				int toMap = 0;
				if(StorageUser.IsSet(UsersManager.Me.si1)) toMap++;
				if(StorageUser.IsSet(UsersManager.Me.si2)) toMap++;
				if(StorageUser.IsSet(UsersManager.Me.si3)) toMap++;

				if(toMap > 0)
				{
					if(StorageUser.IsSet(UsersManager.Me.si1))
					{
						SocialProfile sp = new SocialProfile(SocialNetwork.Facebook, UsersManager.Me.si1, UsersManager.Me.Social1Name, UsersManager.Me.Social1Pic);
						UsersManager.AddSocialMapping(sp, s => {
							if(--toMap == 0) 
							{ 
								SyncManager.SetReady(true);
								IsRunning = false;
								if (callback != null)
									callback(resultCode);
							}
						}, newUsername);
					}
					if(StorageUser.IsSet(UsersManager.Me.si2))
					{
						SocialProfile sp = new SocialProfile(SocialNetwork.Twitter, UsersManager.Me.si2, UsersManager.Me.Social2Name, UsersManager.Me.Social2Pic);
						UsersManager.AddSocialMapping(sp, s => {
							if(--toMap == 0) 
							{ 
								SyncManager.SetReady(true);
								IsRunning = false;
								if (callback != null)
									callback(resultCode);
							}
						}, newUsername);
					}
					if(StorageUser.IsSet(UsersManager.Me.si3))
					{
						SocialProfile sp = new SocialProfile(SocialNetwork.GooglePlus, UsersManager.Me.si3, UsersManager.Me.Social3Name, UsersManager.Me.Social3Pic);
						UsersManager.AddSocialMapping(sp, s => {
							if(--toMap == 0) 
							{ 
								SyncManager.SetReady(true);
								IsRunning = false;
								if (callback != null)
									callback(resultCode);
							}
						}, newUsername);
					}
				}
				else
				{
					SyncManager.SetReady(true);
					IsRunning = false;
					if (callback != null)
						callback(resultCode);
				}
			}
			else
			{
				// With no current account loaded, only the profile being added is mapped, to
				// newUsername or the current username.
				UsersManager.AddSocialMapping(toAdd, s => {
					SyncManager.SetReady(true);
					IsRunning = false;
					if (callback != null)
						callback(resultCode);
				}, newUsername);
			}
		}
		else
		{
			// Failures leave device networks and mappings untouched and just release the sync
			// lock.
			SyncManager.SetReady(true);
			IsRunning = false;
			if (callback != null)
				callback(resultCode);
		}
	}

	/// <summary>
	/// Reports a conflict only when both profiles exist on the same network with different IDs
	/// after StorageUser.CleanID. A missing profile on either side always passes. For example,
	/// Twitter IDs "a" and "b" fail, while Twitter "a" against no Twitter profile passes.
	/// </summary>
	bool ProfileCheck (SocialProfile p1, SocialProfile p2)
	{
		if ((p1 != null && p2 == null) || (p2 != null && p1 == null) || (p1 == null && p2 == null))
			return true;
		if ( p1.network == p2.network && !StorageUser.CleanID(p1.ID).Equals(StorageUser.CleanID(p2.ID)) )
			return false;
		return true;
	}

	/// <summary>
	/// True when the account has no profile on any SocialNetwork value, meaning it is only a
	/// nickname.
	/// </summary>
	bool NicknameOnly(StorageUser user)
	{
		SyncManager.Instance.Log("check if nick only");
		foreach(SocialNetwork sn in Enum.GetValues(typeof(SocialNetwork)))
		{
			if(user.ToSocialProfile(sn) != null) return false;
		}
		return true;
	}

	/// <summary>
	/// Entry coroutine: waits for sync readiness, rejects a network already on the device, then
	/// looks the profile up online.
	/// </summary>
	IEnumerator _AddSocialNetwork()
	{
		float timeOut = Time.timeSinceLevelLoad; 
		
		bool timedOut = false;
		// Yields one frame at a time for at most about 3 seconds of level time. After that it
		// proceeds even if SyncManager is still not ready.
		while(!SyncManager.Ready && !timedOut)
		{
			if(Time.timeSinceLevelLoad - timeOut < 3f) yield return 0;   // Timeout
			else timedOut = true;
		};
		
		// SetReady(false) holds the sync lock for the rest of the flow. Every path later releases
		// it through FinalizeAndInvokeCallback.
		if(!SyncManager.SocialNetworksOnDevice.Contains(toAdd.network))
		{
			SyncManager.SetReady(false);
			SyncManager.Instance.Log("Starting add social network process");
			// A null user means no stored account holds this profile; otherwise that account must
			// be merged with this one.
			UsersManager.GetUserFromSocial(toAdd, (StorageUser user) => {
				if(user == null) NotFoundOnDB();
				else FoundOnDB(user);
			});
		}
		else
		{
			FinalizeAndInvokeCallback(RESULT_FAIL_SN_ALREADY_PRESENT);
		}
	}

	/// <summary>
	/// Handles a profile that belongs to no account. It is either the device's first identity or an
	/// addition to the current account.
	/// </summary>
	void NotFoundOnDB ()
	{
		SyncManager.Instance.Log("New ID not found on db, proceed");
		if (toAdd != null)
		{
			// Without a previously logged network the profile starts a new identity. If the
			// current account cannot be reloaded, the same first-identity path is used.
			if (SyncManager.LoggedOneSN == false)
			{
				// first sn
				ReinitFirstSN ();
			}
			else
			{
				SyncManager.Instance.Log("Not first SN, check if compatible");
				GetLocalUser(() => {
					if(localUser != null) 
					{
						CheckIfPresentOnAccount(localUser);
					}
					else
					{
						// first sn
						ReinitFirstSN ();
					}
				});
			}
		}
	}

	/// <summary>
	/// Deletes the current account record, queues the profile as initial storage data, and switches
	/// to a new username built from the device id and a suffix.
	/// </summary>
	void ReinitFirstSN()
	{
		SyncManager.Instance.Log("First SN, reinit user with storage");
		UsersManager.DeleteUser(SyncManager.MyUsername);
		SyncManager.initStorageData = new SocialProfile(toAdd.network, toAdd.ID, toAdd.name, toAdd.pic);

		// The suffix is the millisecond component of the current time, a value from 0 to 999.
		string newUsername = SyncManager.DeviceID + "_" + DateTime.Now.Millisecond;
		// The callback runs and the sync lock is released before InitUserWithStorage is started
		// with the new username.
		FinalizeAndInvokeCallback (RESULT_SUCCESS_NEW_ID, newUsername);
		SyncManager.Instance.InitUserWithStorage (newUsername);
	}
	
	/// <summary>
	/// Compares the account's stored ID for the added network with the new profile. An empty slot
	/// is filled, the same ID only registers this device, and a different ID fails with
	/// RESULT_FAIL_DIFFERENT_ID.
	/// </summary>
	void CheckIfPresentOnAccount (StorageUser user)
	{
		string SNid = string.Empty;
		switch (toAdd.network) 
		{
		case SocialNetwork.Facebook: SNid = user.si1; break;
		case SocialNetwork.Twitter: SNid = user.si2; break;
		case SocialNetwork.GooglePlus: SNid = user.si3; break;
		}
		
		// Filling an empty slot replaces that network's name, picture and device list with the new
		// profile and this device alone.
		if (!StorageUser.IsSet(SNid)) // will become not empty. save it on online db
		{
			SyncManager.Instance.Log("This SN was not found for this account, adding");
			switch (toAdd.network) 
			{
			case SocialNetwork.Facebook: 
				user.si1 = toAdd.ID;
				user.Social1Name = toAdd.name;
				user.Social1Pic = toAdd.pic;
				user.Social1Devices = new List<string> { SyncManager.DeviceID }; 
				break;
			case SocialNetwork.Twitter: 
				user.si2 = toAdd.ID; 
				user.Social2Name = toAdd.name;
				user.Social2Pic = toAdd.pic;
				user.Social2Devices = new List<string> { SyncManager.DeviceID }; 
				break;
			case SocialNetwork.GooglePlus: 
				user.si3 = toAdd.ID;
				user.Social3Name = toAdd.name;
				user.Social3Pic = toAdd.pic;
				user.Social3Devices = new List<string> { SyncManager.DeviceID }; 
				break;
			}

			// Keys are copied into a list, and every positive score is counted before any SetScore
			// starts. The account is then saved only after the last score callback brings toUpdate
			// to zero.
			List<string> allTournaments = new List<string>(LeaderboardsManager.MyScores.Keys);
			int toUpdate = 0;
			foreach(string s in allTournaments) 
			{
				if(LeaderboardsManager.MyScores[s].scoreAll > 0) toUpdate++;
			}

			// With no positive scores there is nothing to resend, so the account is saved at once.
			if(toUpdate > 0)
			{
				foreach(string s in allTournaments) 
				{
					if(LeaderboardsManager.MyScores[s].scoreAll > 0)
					{
						LeaderboardsManager.SetScore(s, LeaderboardsManager.MyScores[s].scoreAll, LeaderboardsManager.MyScores[s].scoreDay, LeaderboardsManager.MyScores[s].scoreWeek, ss => {
							toUpdate--;
							if(toUpdate == 0)
							{
								UsersManager.SaveUser(user, s2 => {
									if(s2) 
									{
										UsersManager.SetMe(user);
										FinalizeAndInvokeCallback(RESULT_SUCCESS_ADDED_SN);
									} 
									else FinalizeAndInvokeCallback(RESULT_FAIL_GENERIC_ERROR);
								});
							}
						}, LeaderboardsManager.MyScores[s].lastSent);
					}
				}
			}
			else
			{
				UsersManager.SaveUser(user, s2 => {
					if(s2) 
					{
						UsersManager.SetMe(user);
						FinalizeAndInvokeCallback(RESULT_SUCCESS_ADDED_SN);
					} 
					else FinalizeAndInvokeCallback(RESULT_FAIL_GENERIC_ERROR);
				});
			}
		}
		else if (SNid.Equals (toAdd.ID)) // is the same id. just add this device id
		{
			// Same ID as stored: only this device is appended, with AddOnce keeping the device
			// list free of repeats, and the account is saved.
			SyncManager.Instance.Log("This SN was found for this account with same ID, add this device");
			switch (toAdd.network) 
			{
			case SocialNetwork.Facebook: 
				if(user.Social1Devices == null) user.Social1Devices = new List<string> { SyncManager.DeviceID };
				else user.Social1Devices.AddOnce(SyncManager.DeviceID); 
				break;
			case SocialNetwork.Twitter: 
				if(user.Social2Devices == null) user.Social2Devices = new List<string> { SyncManager.DeviceID };
				else user.Social2Devices.AddOnce(SyncManager.DeviceID); 
				break;
			case SocialNetwork.GooglePlus: 
				if(user.Social3Devices == null) user.Social3Devices = new List<string> { SyncManager.DeviceID };
				else user.Social3Devices.AddOnce(SyncManager.DeviceID); 
				break;
			}

			UsersManager.SaveUser (user, s => {
				if (s) 
				{
					UsersManager.SetMe (user);
					FinalizeAndInvokeCallback (RESULT_SUCCESS_ADDED_DEVICE);

				}
				else
				{
					FinalizeAndInvokeCallback (RESULT_FAIL_GENERIC_ERROR);			
				}
			});
		}
		else // id are different, no no
		{
			// A different ID for the same network on this account is treated as a conflict and
			// nothing is saved.
			SyncManager.Instance.Log("This SN was found for this account with another ID, error");
			FinalizeAndInvokeCallback(RESULT_FAIL_DIFFERENT_ID);
		}
	}

	/// <summary>
	/// The profile already belongs to a stored account; keep it as onlineUser and reload the local
	/// account before checking compatibility.
	/// </summary>
	void FoundOnDB (StorageUser user)
	{
		SyncManager.Instance.Log("New ID found on db, start merging process");
		onlineUser = user;
		GetLocalUser(() => {
			HaveToSync_GotMyAccountData();
		});
	}


	// HAVE TO SYNC >
	void HaveToSync_GotMyAccountData()
	{
		// The local account counts as having no identity of its own when it is missing, holds only
		// a nickname, or this device has no recorded networks. In that case it is folded into the
		// online account.
		if (localUser == null || NicknameOnly (localUser) || SyncManager.SocialNetworksOnDevice.Count == 0) {
			SyncManager.Instance.Log ("This is my first SN, copying this one in the other one and deleting this one");
			HaveToSync_GotStatsFirstSN ();
		} else {
			SyncManager.Instance.Log ("Got my socials list, check if the accounts are compatible");
			List<SocialProfile> myProfiles = new List<SocialProfile> ();
			// Checks every network except the one being added. Local and online profiles on that
			// network must not carry different IDs.
			foreach (SocialNetwork sn in Enum.GetValues(typeof(SocialNetwork))) {
				if (sn != toAdd.network) {
					SocialProfile thisSP = localUser.ToSocialProfile (sn);
					SocialProfile thatSP = onlineUser.ToSocialProfile (sn);
					if (!ProfileCheck (thisSP, thatSP)) {
						SyncManager.Instance.Log ("Profile check failed with " + sn.ToString());
						// Stops at the first conflicting network and reports its negated enum
						// value as the result.
						FinalizeAndInvokeCallback (-((int)sn));
						return;
					}
					if (thisSP != null)
						myProfiles.Add (thisSP);
				}
			}
			// The local profiles are resolved to the account ids that own them. Any profile owned
			// by a third account, neither local nor online, makes the merge incompatible.
			if(myProfiles.Count == 0) 	HaveToSync_CompatibilityCheck (0);
			else {
				UsersManager.GetApp42IDsFromSocial (myProfiles, result => {
					foreach (KeyValuePair<SocialProfile,string> each in result) {
						SocialProfile sp = each.Key;
						if (!each.Value.Equals (onlineUser.id) && !each.Value.Equals (localUser.id)) {
							SyncManager.Instance.Log ("Profile check failed from id failed with local " + each.Value + " " + localUser.id);
							HaveToSync_CompatibilityCheck (-((int)sp.network));
							return;
						}
					}
					HaveToSync_CompatibilityCheck (0);
				});
			}
		}
	}

	/// <summary>
	/// Zero continues to the merge; any other value is a failure code returned to the caller.
	/// </summary>
	void HaveToSync_CompatibilityCheck(int result)
	{
		if (result == 0) {
			SyncManager.Instance.Log ("The accounts are compatible, look who has more devices");
			HaveToSync_GetBestStats ();
		} else {
			SyncManager.Instance.Log ("The accounts are not compatible");
			FinalizeAndInvokeCallback (result);
		}
	}

	/// <summary>
	/// Picks the better statistics of the two accounts and queues every positive leaderboard score
	/// and unexpired positive tournament score of both accounts for removal.
	/// </summary>
	void HaveToSync_GetBestStats()
	{
		StorageUser bestStats = StatisticsManager.MyStatistics.GetBestStats (new StorageUser[] { localUser, onlineUser });
		SyncManager.Instance.Log ("will remove scores");
		// An exception while collecting is only logged. The merge still goes ahead with whatever
		// entries were queued before it.
		try
		{
		if(localUser.Scores != null)
		foreach (KeyValuePair<string, DynamoScoreData> each in localUser.Scores) {
			if(each.Value.scoreAll > 0)
				{
					SyncManager.Instance.Log ("will remove score " + each.Key + " from account " + localUser.id);
					scoresToRemove.Add (new string[]{localUser.id, each.Key});
				}
		}
		
		if(onlineUser.Scores != null)
		foreach (KeyValuePair<string, DynamoScoreData> each in onlineUser.Scores) {
			if(each.Value.scoreAll > 0)
				{
					SyncManager.Instance.Log ("will remove score " + each.Key + " from account " + onlineUser.id);
					scoresToRemove.Add (new string[]{onlineUser.id, each.Key});
				}
		}

		if(localUser.Tournaments != null)
		foreach (KeyValuePair<string, MyTournamentData> each in localUser.Tournaments) {
			if(each.Value == null) continue;
			if (each.Value.score > 0 && !TournamentsManager.IsExpired (each.Key)) {
					SyncManager.Instance.Log ("will remove tournament score " + each.Key + " from account " + localUser.id);
					scoresToRemove.Add (new string[]{ localUser.id, each.Key});
				}
		}
		
		if(onlineUser.Tournaments != null)
		foreach (KeyValuePair<string, MyTournamentData> each in onlineUser.Tournaments) {
			if(each.Value == null) continue;
			if (each.Value.score > 0 && !TournamentsManager.IsExpired (each.Key)) {
					SyncManager.Instance.Log ("will remove tournament score " + each.Key + " from account " + onlineUser.id);
					scoresToRemove.Add (new string[]{ onlineUser.id, each.Key});
				}
		}
		}
		catch(Exception ex)
		{
			BetterLog.LogError(ex.Message);
		}

		HaveToSync_Merge (bestStats);
	}

	/// <summary>
	/// The account with more devices survives; on a tie the online account survives. For example,
	/// local 3 against online 2 keeps local and deletes online, while 2 against 2 keeps online.
	/// </summary>
	void HaveToSync_Merge(StorageUser bestStats)
	{
		int localDevices = localUser.GetDevicesCount ();
		int onlineDevices = onlineUser.GetDevicesCount ();

		SyncManager.Instance.Log ("This account has " + localDevices + " devices, the other one " + onlineDevices);	

		if (localDevices > onlineDevices) {
			SyncManager.Instance.Log ("Copying the other one in this and deleting it");
			// this becomes with both sns and stats.
			accountToDeleteOnMerge = onlineUser.id;
			// The survivor takes the other account's social data, this device joins the device
			// list of the added network, and all game data comes from bestStats.
			localUser.MergeSocialData (onlineUser, (int)toAdd.network);
			switch (toAdd.network) {
			case SocialNetwork.Facebook: 
				if(localUser.Social1Devices == null)
					localUser.Social1Devices = new List<string>();
				localUser.Social1Devices.AddOnce(SyncManager.DeviceID); 
				break;
			case SocialNetwork.Twitter: 
				if(localUser.Social2Devices == null)
					localUser.Social2Devices = new List<string>();
				localUser.Social2Devices.AddOnce(SyncManager.DeviceID); 
				break;
			case SocialNetwork.GooglePlus: 
				if(localUser.Social3Devices == null)
					localUser.Social3Devices = new List<string>();
				localUser.Social3Devices.AddOnce(SyncManager.DeviceID); 
				break;
			}
			localUser.Statistics = bestStats.Statistics;
			localUser.Tournaments = bestStats.Tournaments;
			localUser.Scores = bestStats.Scores;
			localUser.Achievements = bestStats.Achievements;
			
			SaveUser (localUser);
		} else {
			// Mirror of the branch above with roles swapped: the local account is absorbed into
			// the online one and then deleted.
			SyncManager.Instance.Log ("Copying this one in the other one and deleting this one");
			// the other one becomes with both sns and stats.
			accountToDeleteOnMerge = localUser.id;
			onlineUser.MergeSocialData (localUser, (int)toAdd.network);
			switch (toAdd.network) {
			case SocialNetwork.Facebook: 
				if(onlineUser.Social1Devices == null)
					onlineUser.Social1Devices = new List<string>();
				onlineUser.Social1Devices.AddOnce(SyncManager.DeviceID); 
				break;
			case SocialNetwork.Twitter: 
				if(onlineUser.Social2Devices == null)
					onlineUser.Social2Devices = new List<string>();
				onlineUser.Social2Devices.AddOnce(SyncManager.DeviceID); 
				break;
			case SocialNetwork.GooglePlus: 
				if(onlineUser.Social3Devices == null)
					onlineUser.Social3Devices = new List<string>();
				onlineUser.Social3Devices.AddOnce(SyncManager.DeviceID); 
				break;
			}
			onlineUser.Statistics = bestStats.Statistics;
			onlineUser.Tournaments = bestStats.Tournaments;
			onlineUser.Scores = bestStats.Scores;
			onlineUser.Achievements = bestStats.Achievements;
			
			SaveUser (onlineUser);
		}
	}

	/// <summary>
	/// First-identity merge. The online account always survives, and only the choice of statistics
	/// depends on which side has any.
	/// </summary>
	void HaveToSync_GotStatsFirstSN()
	{
		StorageUser bestStats = null;
		SyncManager.Instance.Log ("HaveToSync_GotStatsFirstSN");
		// localUser is re-read from StorageUser.Me here, so it may be null; the null checks below
		// guard each use.
		localUser = StorageUser.Me ();

		bool localHasStats = localUser != null && localUser.Statistics != null;
		bool onlineHasStats = onlineUser != null && onlineUser.Statistics != null;

		// When both sides have statistics, the better set wins. If only one side has them, that
		// side wins; if neither does, the online account is used.
		if (localHasStats && onlineHasStats) {
			bestStats = StatisticsManager.MyStatistics.GetBestStats (new StorageUser[]{ onlineUser, localUser });
		} else if (!localHasStats && onlineHasStats) {
			bestStats = onlineUser;
		} else if (localHasStats && !onlineHasStats) {
			bestStats = localUser;
		} else {
			bestStats = onlineUser;
		}

		try
		{
		if(localUser != null && localUser.Scores != null)
			foreach (KeyValuePair<string, DynamoScoreData> each in localUser.Scores) {
				if(each.Value.scoreAll > 0)
				{
					SyncManager.Instance.Log ("will remove score " + each.Key + " from account " + localUser.id);
					scoresToRemove.Add (new string[]{localUser.id, each.Key});
				}
			}
		
		if(onlineUser != null && onlineUser.Scores != null)
			foreach (KeyValuePair<string, DynamoScoreData> each in onlineUser.Scores) {
				if(each.Value.scoreAll > 0)
				{
					SyncManager.Instance.Log ("will remove score " + each.Key + " from account " + onlineUser.id);
					scoresToRemove.Add (new string[]{onlineUser.id, each.Key});
				}
			}
			
			if(localUser != null && localUser.Tournaments != null)
				foreach (KeyValuePair<string, MyTournamentData> each in localUser.Tournaments) {
					if(each.Value == null) continue;
					if (each.Value.score > 0 && !TournamentsManager.IsExpired (each.Key)) {
						SyncManager.Instance.Log ("will remove tournament score " + each.Key + " from account " + localUser.id);
						scoresToRemove.Add (new string[]{ localUser.id, each.Key});
					}
				}
			
			if(onlineUser != null && onlineUser.Tournaments != null)
				foreach (KeyValuePair<string, MyTournamentData> each in onlineUser.Tournaments) {
					if(each.Value == null) continue;
					if (each.Value.score > 0 && !TournamentsManager.IsExpired (each.Key)) {
						SyncManager.Instance.Log ("will remove tournament score " + each.Key + " from account " + onlineUser.id);
						scoresToRemove.Add (new string[]{ onlineUser.id, each.Key});
					}
				}
		}
		catch(Exception ex)
		{
			BetterLog.LogError(ex.Message);
		}
		
		HaveToSync_MergeFirstSN (bestStats);
	}

	void HaveToSync_MergeFirstSN(StorageUser bestStats)
	{
		SyncManager.Instance.Log ("Start merging this account (no cloud data) with sync account");
		// the other one becomes with both sns and stats.
		accountToDeleteOnMerge = SyncManager.MyUsername;
		onlineUser.MergeSocialData (localUser, (int)toAdd.network);
		
		switch (toAdd.network) {
		case SocialNetwork.Facebook: 
			if(onlineUser.Social1Devices == null)
				onlineUser.Social1Devices = new List<string>();
			onlineUser.Social1Devices.AddOnce(SyncManager.DeviceID); 
			break;
		case SocialNetwork.Twitter: 
			if(onlineUser.Social2Devices == null)
				onlineUser.Social2Devices = new List<string>();
			onlineUser.Social2Devices.AddOnce(SyncManager.DeviceID); 
			break;
		case SocialNetwork.GooglePlus: 
			if(onlineUser.Social3Devices == null)
				onlineUser.Social3Devices = new List<string>();
			onlineUser.Social3Devices.AddOnce(SyncManager.DeviceID); 
			break;
		}
		onlineUser.Statistics = bestStats.Statistics;
		onlineUser.Tournaments = bestStats.Tournaments;
		onlineUser.Scores = bestStats.Scores;
		onlineUser.Achievements = bestStats.Achievements;
		
		SaveUser (onlineUser);
	}

	/// <summary>
	/// Saves the surviving account, deletes the absorbed one, makes the survivor current, and
	/// reloads game data from it. Score updates are then sent, and ScoreUpdated counts them to
	/// completion.
	/// </summary>
	void SaveUser (StorageUser finalUser)
	{
		SyncManager.Instance.Log ("Saving final user " + finalUser.id);
		UsersManager.SaveUser (finalUser, saved => {
			if (saved) {
				if(accountToDeleteOnMerge != null)
				{
					// kept is worked out before MyUsername changes. It is true when the deleted
					// account is not the one the device was using.
					kept = accountToDeleteOnMerge != SyncManager.MyUsername;
					// The delete is skipped when the marked id equals the saved account, so the
					// survivor is never removed.
					if(finalUser.id != accountToDeleteOnMerge)
					{
						SyncManager.Instance.Log ("called delete user " + accountToDeleteOnMerge);
						UsersManager.DeleteUser (accountToDeleteOnMerge);
					}
				}
				else
				{
					kept = true;
				}

				// The survivor's id becomes the device username and is also written to
				// preferences.
				SyncManager.MyUsername = finalUser.id;
				BetterPrefs.SetString ("App42Username", SyncManager.MyUsername, true);
				
				UsersManager.SetMe (finalUser);

				// Local statistics, scores, achievements and tournaments are replaced from the
				// survivor before any score is resent.
				StatisticsManager.MyStatistics.OverWriteStatsFromCompressedDictionary (finalUser.Statistics);

				SyncManager.Instance.ParseScoreData (finalUser.Scores);
				SyncManager.Instance.ParseAchievements (finalUser.Achievements);
				TournamentsManager.ParseTournamentData (finalUser.Tournaments);


				// The expected count must match exactly the SetScore and DeleteScore calls below,
				// because each completion calls ScoreUpdated once.
				scoresToUpdate = 0;
				scoresUpdated = 0;
				if(UsersManager.Me.Scores != null)
				foreach(KeyValuePair<string, DynamoScoreData> ks in UsersManager.Me.Scores) {
					if(ks.Value == null) continue;
					if(ks.Value.scoreAll > 0) scoresToUpdate ++;
				}
				
				if(UsersManager.Me.Tournaments != null)
				foreach(KeyValuePair<string, MyTournamentData> ks in UsersManager.Me.Tournaments) {
					if(ks.Value == null) continue;
					if(ks.Value.score > 0 && !TournamentsManager.IsExpired(ks.Key)) scoresToUpdate ++;
				}
				
				if(scoresToRemove != null)
					foreach(string[] s in scoresToRemove)
					{
						// Removal entries are counted only when both parts are real values and the
						// account is not the survivor, whose id is now MyUsername. This keeps the
						// survivor's freshly sent scores from being deleted.
						if(s.Length == 2 && !string.IsNullOrEmpty(s[0]) && !s[0].Equals("-") && !string.IsNullOrEmpty(s[1]) && !s[1].Equals("-") && s[0] != SyncManager.MyUsername) scoresToUpdate ++;
					}
					
				SyncManager.Instance.Log ("scores to update " + scoresToUpdate);
				if (scoresToUpdate > 0) {

					if(UsersManager.Me.Scores != null)
				{
					List<string> tournamentKeys = new List<string>(UsersManager.Me.Scores.Keys);
					foreach (string tournament in tournamentKeys) {
						DynamoScoreData scoreData = UsersManager.Me.Scores [tournament];
						if(scoreData == null) continue;
						if(scoreData.scoreAll > 0L) {
							SyncManager.Instance.Log("set new score " + tournament);
							LeaderboardsManager.SetScore (tournament, scoreData.scoreAll, scoreData.scoreDay, scoreData.scoreWeek, ScoreUpdated, scoreData.lastSent);
						}
					}
				}
				
				if(UsersManager.Me.Tournaments != null)
				{
					List<string> tournamentKeys = new List<string>(UsersManager.Me.Tournaments.Keys);
					foreach (string tournament in tournamentKeys) {
						MyTournamentData scoreData = UsersManager.Me.Tournaments [tournament];
						if(scoreData == null) continue;
						if(scoreData.score > 0 && !TournamentsManager.IsExpired(tournament)) {
							SyncManager.Instance.Log("set new score T " + tournament);
							LeaderboardsManager.SetScore (tournament, scoreData.score, 0L, 0L, ScoreUpdated);
						}
					}				
				}

				// The same filter as the count above, so the number of DeleteScore calls equals
				// the removals counted.
				if(scoresToRemove != null)
					foreach(string[] s in scoresToRemove)
					{
						if(s.Length == 2)
						{
							SyncManager.Instance.Log(s[0]+" "+s[1]);
							if(!string.IsNullOrEmpty(s[0]) && !s[0].Equals("-") && !string.IsNullOrEmpty(s[1]) && !s[1].Equals("-") && s[0] != SyncManager.MyUsername)
							{
								SyncManager.Instance.Log("delete score " + s[0]);
								LeaderboardsManager.DeleteScore(s[0], s[1], ScoreUpdated);
							}
						}
					}
					// Cleared after dispatch so these removals are not queued again.
					scoresToRemove = null;
					
				} else {
					// merge done, finish up
					scoresUpdated = -1;
					scoresToUpdate = 0;
					ScoreUpdated (true);
				}
			} else {
				FinalizeAndInvokeCallback (RESULT_FAIL_GENERIC_ERROR);
			}
		});
	}

	/// <summary>
	/// Completion handler shared by every SetScore and DeleteScore call. The bool result is
	/// ignored, so failures count toward completion too.
	/// </summary>
	void ScoreUpdated (bool result)
	{
		scoresUpdated++;
		SyncManager.Instance.Log ("Score updated " + scoresUpdated + "/" + scoresToUpdate);
		// Only the call that brings the count equal to scoresToUpdate finishes. For example, with
		// 3 expected, the third completion reports MERGE_THIS or MERGE_ONLINE depending on kept.
		if (scoresUpdated == scoresToUpdate) {
			accountToDeleteOnMerge = null;
			SyncManager.Instance.Log ("All merging done, add social network operation completed successfully, storage saved and scores updated.\nadding mapping and calling callback");
			FinalizeAndInvokeCallback (kept ? RESULT_SUCCESS_MERGE_THIS : RESULT_SUCCESS_MERGE_ONLINE);
		}
	}
}
