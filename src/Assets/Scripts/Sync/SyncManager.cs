using System;
using System.Collections;
using System.Collections.Generic;
using Daltebex;
using Daltebex.Dynamo;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Sincronizzazione dell'utente (scena Managers): username, social del device, amici e preferiti,
/// dati su DynamoDB (utente, punteggi, acquisti) e push
/// </summary>
public class SyncManager : BetterMonoBehaviour<SyncManager>
{
	/// <summary>
	/// These keys name values already stored on devices, so renaming one makes existing installs
	/// lose that value.
	/// </summary>
	const string USERNAME_PREF = "App42Username";
	const string SN_PREF = "SocialNetworksOnDevice";
	const string FAVORITES_PREF = "Favorites";
	const string NICKNAME_PREF = "Nickname";
	const string ANR_PREF = "PushANR";

	public Statistics Statistics = new Statistics();
	public Dictionary<string, LeaderboardType> OldLeaderboards = new Dictionary<string, LeaderboardType>();
	public bool joiningInvite;

	public static SocialProfile initStorageData;
	public static string MyUsername { get; set; }
	public static string DeviceID { get { return SystemInfo.deviceUniqueIdentifier; } }
	public static bool Ready { get; private set; }
	public static bool LoggedOneSN { get { return SocialNetworksOnDevice.Count > 0; } }
	public static List<SocialProfile> SocialNetworksOnDevice { get; private set; } = new List<SocialProfile>();
	public static List<LeaderboardElement> Buddies { get; private set; } = new List<LeaderboardElement>();
	public static DateTime Now { get { return AppLoader.SafeNow; } }
	public static DateTime Today { get { return Now.Date; } }

	public static string DisplayNickname
	{
		get
		{
			if (BetterPrefs.HasKey(NICKNAME_PREF))
				return BetterPrefs.GetString(NICKNAME_PREF);
			if (UsersManager.Me != null && StorageUser.IsSet(UsersManager.Me.Nickname))
				return UsersManager.Me.Nickname;
			// The fallback uses the first 8 characters, so "abcdef1234" shows as "Player
			// abcdef12". A shorter username is used whole because Substring(0, 8) would throw on
			// it.
			return "Player " + (MyUsername.Length >= 8 ? MyUsername.Substring(0, 8) : MyUsername);
		}
	}

	void Awake()
	{
		foreach (string leaderboard in new string[] { "Single Player Production", "Multiplayer Production", "Abbandoni Production", "Fortunato Production" })
			OldLeaderboards[leaderboard] = LeaderboardType.Normal;

		// Until a username has been saved, the device identifier serves as the username.
		MyUsername = BetterPrefs.GetString(USERNAME_PREF, DeviceID);
		// These lists are static, so they are cleared before loading; otherwise a second Awake
		// would add every entry twice.
		SocialNetworksOnDevice.Clear();
		// The stored array uses the keys n (network as int), i, na and p, the same ones
		// SaveSocialNetworksOnDevice writes, so both places must change together. A missing pref
		// parses "[]" and leaves the list empty.
		foreach (JSONNode n in JSON.Parse(BetterPrefs.GetString(SN_PREF, "[]")).AsArray)
			SocialNetworksOnDevice.Add(new SocialProfile((SocialNetwork)n["n"].AsInt, n["i"].Value, n["na"].Value, n["p"].Value));
		Buddies.Clear();
		foreach (JSONNode n in JSON.Parse(BetterPrefs.GetString(FAVORITES_PREF, "[]")).AsArray)
			Buddies.Add(new LeaderboardElement(-1, n["i"].Value, n["na"].Value, n["p"].Value));
	}

	public override void OnStart()
	{
		InitUser(MyUsername);
	}

	public static void SetReady(bool ready)
	{
		Ready = ready;
	}

	public static void SetDisplayData(string nickname)
	{
		BetterPrefs.SetString(NICKNAME_PREF, nickname, true);
		if (UsersManager.Me != null)
		{
			UsersManager.Me.Nickname = nickname;
			UsersManager.SaveUser(UsersManager.Me, null);
		}
	}

	public static SocialProfile GetLocalProfile(SocialNetwork network)
	{
		return SocialNetworksOnDevice.Find(p => p.network == network);
	}

	public static void SaveSocialNetworksOnDevice()
	{
		JSONArray list = new JSONArray();
		foreach (SocialProfile p in SocialNetworksOnDevice)
		{
			JSONClass n = new JSONClass();
			n["n"].AsInt = (int)p.network;
			n["i"] = p.ID;
			n["na"] = p.name;
			n["p"] = p.pic;
			// With SimpleJSON, index -1 appends to the array.
			list[-1] = n;
		}
		BetterPrefs.SetString(SN_PREF, list.ToString(), true);
	}

	#region User

	/// <summary>
	/// Carica (o crea) l'utente online e ne unisce i dati a quelli del device
	/// </summary>
	public void InitUser(string username)
	{
		SetReady(false);
		SetUsername(username);
		// Local scores are loaded before the remote fetch so ParseScoreData can merge against
		// them.
		LeaderboardsManager.LoadScoresDataFromDevice();
		UsersManager.GetMe(found =>
		{
			StorageUser me = UsersManager.Me;
			if (me != null)
			{
				// Remote statistics replace the local ones only when the local ones are not
				// better.
				if (!Statistics.IsLocalBetterThanDynamo(me.Statistics))
					Statistics.OverWriteStatsFromCompressedDictionary(me.Statistics);
				ParseScoreData(me.Scores);
				ParseAchievements(me.Achievements);
				TournamentsManager.ParseTournamentData(me.Tournaments);
				UserReady(me);
			}
			else if (found)
			{
				// The user was found but no record is loaded, so a new one is built from device
				// data. UserReady still runs if the save fails, but Me is set only on success.
				me = StorageUser.Me();
				UsersManager.SaveUser(me, saved =>
				{
					if (saved)
						UsersManager.SetMe(me);
					UserReady(me);
				});
			}
			else
				UserReady(null);
		}, true);
	}

	/// <summary>
	/// Nuovo utente con i dati del device e il social di initStorageData; i punteggi passano al nuovo username
	/// </summary>
	public void InitUserWithStorage(string username)
	{
		SetReady(false);
		// The old username is taken before SetUsername so the scores filed under it can be deleted
		// below.
		string oldUsername = MyUsername;
		SetUsername(username);
		StorageUser me = StorageUser.Me();
		if (initStorageData != null && !SocialNetworksOnDevice.Contains(initStorageData.network))
			me.SetSocialData(initStorageData, DeviceID);
		UsersManager.SaveUser(me, saved =>
		{
			if (saved)
				UsersManager.SetMe(me);
			if (initStorageData != null)
				UsersManager.AddSocialMapping(initStorageData, null);
			// initStorageData is used once and cleared whether or not the save succeeded.
			initStorageData = null;
			// The loop runs over a snapshot, so the calls inside may change the dictionary without
			// breaking the enumeration.
			foreach (KeyValuePair<string, DynamoScoreData> s in new List<KeyValuePair<string, DynamoScoreData>>(LeaderboardsManager.MyScores))
			{
				if (s.Value.scoreAll <= 0)
					continue;
				LeaderboardsManager.DeleteScore(oldUsername, s.Key, null);
				LeaderboardsManager.SetScore(s.Key, s.Value.scoreAll, s.Value.scoreDay, s.Value.scoreWeek, null, s.Value.lastSent);
			}
			foreach (KeyValuePair<string, MyTournamentData> t in new List<KeyValuePair<string, MyTournamentData>>(TournamentsManager.myTournamentsData))
			{
				// Null, zero and expired tournament entries are not moved. Moved ones keep only
				// the all-time score, with day and week set to 0.
				if (t.Value == null || t.Value.score <= 0 || TournamentsManager.IsExpired(t.Key))
					continue;
				LeaderboardsManager.DeleteScore(oldUsername, t.Key, null);
				LeaderboardsManager.SetScore(t.Key, t.Value.score, 0, 0, null);
			}
			UserReady(me);
		});
	}

	static void SetUsername(string username)
	{
		MyUsername = username;
		BetterPrefs.SetString(USERNAME_PREF, username, true);
		BetterPrefs.SetBool("App42Inited", true, true);
	}

	/// <summary>
	/// Utente pronto: carica gli acquisti di tutti i suoi device
	/// </summary>
	static void UserReady(StorageUser me)
	{
		// Purchases are loaded for the user's devices, the migrated devices and this device, each
		// added once, before Ready turns true.
		List<string> devices = me != null ? me.GetDevices() : new List<string>();
		if (me != null && me.MigratedDevices != null)
			foreach (string d in me.MigratedDevices)
				devices.AddOnce(d);
		devices.AddOnce(DeviceID);
		IAPDBManager.LoadData(devices);
		SetReady(true);
	}

	public void ParseScoreData(Dictionary<string, DynamoScoreData> scores)
	{
		if (scores == null)
			return;
		foreach (KeyValuePair<string, DynamoScoreData> s in scores)
		{
			DynamoScoreData mine;
			// A remote entry wins only if it is not null and the key is missing locally or its
			// scoreAll is higher. The result is saved to the device even when nothing changed.
			if (s.Value != null && (!LeaderboardsManager.MyScores.TryGetValue(s.Key, out mine) || mine.scoreAll < s.Value.scoreAll))
				LeaderboardsManager.MyScores[s.Key] = s.Value;
		}
		LeaderboardsManager.SaveScoresDataOnDevice();
	}

	public void ParseAchievements(Dictionary<Achievement, float> achievements)
	{
		if (achievements == null)
			return;
		foreach (KeyValuePair<Achievement, float> a in achievements)
		{
			float mine;
			// The higher progress is kept. Nothing is saved here.
			if (!AchievementsManager.Progress.TryGetValue(a.Key, out mine) || mine < a.Value)
				AchievementsManager.Progress[a.Key] = a.Value;
		}
	}

	/// <summary>
	/// Salva statistiche, achievement, punteggi e tornei sul record dell'utente
	/// </summary>
	public static void SendStatsToStorage()
	{
		StorageUser me = UsersManager.Me;
		if (me == null)
			return;
		// This does nothing until a user is loaded, and it overwrites the whole record with the
		// local state.
		me.Statistics = Instance.Statistics.CreateCompressedLocalDictionary();
		me.Achievements = AchievementsManager.Progress;
		me.Scores = LeaderboardsManager.MyScores;
		me.Tournaments = TournamentsManager.myTournamentsData;
		UsersManager.SaveUser(me, null);
	}

	#endregion

	#region Social

	public static void AddSocialNetwork(SocialNetwork network, string id, string name, string pic, Action<int> callback)
	{
		new DynamoAddSocialNetwork(new SocialProfile(network, id, name, pic), callback);
	}

	public static void RemoveSocialNetwork(SocialNetwork network, Action<int> callback)
	{
		SocialProfile profile = GetLocalProfile(network);
		if (profile == null)
		{
			// No request is made for a network missing from the device, and the callback gets the
			// fail code at once.
			if (callback != null)
				callback(DynamoRemoveSocialNetwork.RESULT_FAIL_SN_NOT_FOUND);
			return;
		}
		new DynamoRemoveSocialNetwork(profile, callback);
	}

	/// <summary>
	/// Cambiato username: le connessioni (multiplayer, push) ripartono con il nuovo
	/// </summary>
	public static void RefreshConnectionsOnChangeUsername()
	{
		if (MultiplayerManager.Instance != null && MultiplayerManager.Instance.IsConnected)
			MultiplayerManager.Instance.Disconnect();
		// Notifications count as enabled when the pref has never been set.
		if (BetterPrefs.GetBool("Notifications", true))
			SubscribeToPushService();
	}

	/// <summary>
	/// Amici dei social (score = rete) trovati tra gli utenti del gioco
	/// </summary>
	public static void AddSocialNetworkBuddies(List<SocialProfile> buddies, Action callback)
	{
		UsersManager.GetApp42IDsFromSocial(buddies, found =>
		{
			foreach (KeyValuePair<SocialProfile, string> f in found)
			{
				// A user can appear once per network and separately as a favorite, but never as
				// this player.
				if (f.Value != MyUsername && !Buddies.Exists(b => b.id == f.Value && b.score == (int)f.Key.network))
					Buddies.Add(new LeaderboardElement((int)f.Key.network, f.Value, f.Key.name, f.Key.pic));
			}
			if (callback != null)
				callback();
		});
	}

	public static void ToggleFavorites(string id, string name, string pic)
	{
		// Only favorite entries (score -1) are toggled, and only those are persisted, so a social
		// buddy with the same id stays untouched.
		LeaderboardElement fav = Buddies.Find(b => b.id == id && b.score == -1);
		if (fav != null)
			Buddies.Remove(fav);
		else
			Buddies.Add(new LeaderboardElement(-1, id, name, pic));
		JSONArray list = new JSONArray();
		foreach (LeaderboardElement b in Buddies)
		{
			if (b.score != -1)
				continue;
			JSONClass n = new JSONClass();
			n["i"] = b.id;
			n["na"] = b.name;
			n["p"] = b.picURL;
			list[-1] = n;
		}
		BetterPrefs.SetString(FAVORITES_PREF, list.ToString(), true);
	}

	#endregion

	#region Leaderboards

	public static void GetScores(string leaderboard, Action<List<LeaderboardElement>> callback, int max, LeaderboardType type)
	{
		LeaderboardsManager.GetScores(leaderboard, max, type, entries => callback(ToElements(entries)));
	}

	public static void GetScoreByUsers(string leaderboard, List<string> users, Action<List<LeaderboardElement>> callback, int max)
	{
		LeaderboardsManager.GetScores(leaderboard, max, LeaderboardType.Normal, users, entries => callback(ToElements(entries)));
	}

	static List<LeaderboardElement> ToElements(List<LeaderboardEntry> entries)
	{
		return entries.ConvertAll(e => new LeaderboardElement(e.sco, e.id, e.Name, e.Pic));
	}

	/// <summary>
	/// Aggiunge il punteggio al totale della classifica (di sempre, del giorno, della settimana);
	/// increment lo somma sul server, absolute lo invia com'e' (n15: il migliore)
	/// </summary>
	public static void SendScore(string leaderboard, long score, Action<bool> callback, bool increment = false, bool absolute = false, string name = null, long gScore = -1)
	{
		Action<bool> sent = callback;
		// The original callback is held in sent because callback is reassigned. The wrapper
		// refreshes the panel only after a successful store.
		callback = stored => { if (stored) LeaderboardPanel.ForceRefresh(leaderboard); if (sent != null) sent(stored); };
		if (increment)
		{
			LeaderboardsManager.IncrementScore(leaderboard, score, callback);
			return;
		}
		// Sent scores add up. With stored totals all 100, day 20 and week 50, last sent today, a
		// score of 10 sends 110, 30 and 60. If it was last sent earlier this week but not today,
		// day restarts at 10. With absolute set, all three totals are the score itself.
		long all = score, day = score, week = score;
		DynamoScoreData mine;
		MyTournamentData tournament;
		if (!absolute && LeaderboardsManager.MyScores.TryGetValue(leaderboard, out mine))
		{
			all += mine.scoreAll;
			if (LeaderboardsManager.IsInToday(mine.lastSent, Now))
				day += mine.scoreDay;
			if (LeaderboardsManager.IsInWeek(mine.lastSent, Now))
				week += mine.scoreWeek;
		}
		else if (!absolute && TournamentsManager.myTournamentsData.TryGetValue(leaderboard, out tournament) && tournament != null)
			all += tournament.score;
		LeaderboardsManager.SetScore(leaderboard, all, day, week, callback);
	}

	public static void SendTournamentScore(Tournament tournament, long score, Action<bool> callback, bool increment = false, bool absolute = false, string name = null)
	{
		SendScore(tournament.leaderboardID, score, callback, increment, absolute, name);
	}

	#endregion

	#region Push

	public static void SubscribeToPushService()
	{
		PushManager.RegisterDevice(anr =>
		{
			// Without a registration id nothing is stored, mapped or subscribed.
			if (anr == null)
				return;
			BetterPrefs.SetString(ANR_PREF, anr, true);
			UsersManager.AddANRMapping(MyUsername, anr, null);
			PushManager.SubscribeToTopic();
		});
	}

	public static void UnsubscribeToPushService()
	{
		PushManager.UnregisterDevice(() =>
		{
			// Without a stored id, the server mapping is left as it is.
			if (!BetterPrefs.HasKey(ANR_PREF))
				return;
			UsersManager.RemoveANRMapping(MyUsername, BetterPrefs.GetString(ANR_PREF), null);
			BetterPrefs.DeleteKey(ANR_PREF);
		});
	}

	/// <summary>
	/// Invito a un amico non in linea: push sui suoi device
	/// </summary>
	public static void SendPushInvite(Invite invite)
	{
		// The push payload is the invite's own JSON with alert and title added.
		JSONNode message = JSON.Parse(invite.ToJSON());
		message["alert"] = invite.name + " ti invita a giocare a Scopa!";
		message["title"] = "Scopa";
		PushManager.SendPushToUser(invite.toID, message.ToString(), sent =>
		{
			if (MultiplayerManager.Instance != null)
				MultiplayerManager.Instance.OnInvitePlayerDone(invite, sent);
		});
	}

	/// <summary>
	/// Invito accettato dalla push: va alla pagina multiplayer (che si collega alla lobby) e aspetta la partita dell'amico
	/// </summary>
	public IEnumerator ReceivedPushInvite(string id, int type)
	{
		Log("Push invite from " + id + " type " + type);
		joiningInvite = true;
		// The page changes only if the player is not already on a multiplayer page.
		if (UIManager.CurrentSubPage != UIManager.SubPage.MultiPlayer && UIManager.CurrentSubPage != UIManager.SubPage.MultiDetails)
			yield return StartCoroutine(UIManager.GoToSubMenu("MP"));
		float start = Time.realtimeSinceStartup;
		// This waits at most 30 s of real time, unaffected by timeScale. While joiningInvite is
		// true, UIManager keeps the push-invite spinner open on InLobby. The flag is cleared
		// whether or not a match started.
		while (MultiplayerManager.Instance.CurrentState != MultiplayerManager.State.InMatch && Time.realtimeSinceStartup - start < 30f)
			yield return null;
		joiningInvite = false;
	}

	#endregion
}
