using System;
using System.Collections;
using System.Collections.Generic;
using Daltebex.Dynamo;
using UnityEngine;

public class SyncManager : BetterMonoBehaviour<SyncManager>
{
	public Statistics Statistics;
	public Dictionary<string, LeaderboardType> OldLeaderboards = new Dictionary<string, LeaderboardType>();
	public bool joiningInvite;

	public static SocialProfile initStorageData;
	public static string MyUsername { get; set; }
	public static string DeviceID { get { return SystemInfo.deviceUniqueIdentifier; } }
	public static string DisplayNickname { get { throw new NotImplementedException(); } }
	public static bool Ready { get; private set; }
	public static bool LoggedOneSN { get { return SocialNetworksOnDevice.Count > 0; } }
	public static List<SocialProfile> SocialNetworksOnDevice { get; private set; } = new List<SocialProfile>();
	public static List<LeaderboardElement> Buddies { get; private set; } = new List<LeaderboardElement>();
	public static DateTime Now { get { throw new NotImplementedException(); } }
	public static DateTime Today { get { return Now.Date; } }

	public static void SetReady(bool ready) { Ready = ready; }
	public static void SetDisplayData(string nickname) { throw new NotImplementedException(); }
	public static void SaveSocialNetworksOnDevice() { throw new NotImplementedException(); }
	public static SocialProfile GetLocalProfile(SocialNetwork network) { return SocialNetworksOnDevice.Find(p => p.network == network); }
	public static void AddSocialNetworkBuddies(List<SocialProfile> buddies, Action callback) { throw new NotImplementedException(); }
	public static void ToggleFavorites(string id, string name, string pic) { throw new NotImplementedException(); }
	public static void AddSocialNetwork(SocialNetwork network, string id, string name, string pic, Action<int> callback) { throw new NotImplementedException(); }
	public static void RemoveSocialNetwork(SocialNetwork network, Action<int> callback) { throw new NotImplementedException(); }
	public static void RefreshConnectionsOnChangeUsername() { throw new NotImplementedException(); }
	public static void GetScores(string leaderboard, Action<List<LeaderboardElement>> callback, int max, LeaderboardType type) { throw new NotImplementedException(); }
	public static void GetScoreByUsers(string leaderboard, List<string> users, Action<List<LeaderboardElement>> callback, int max) { throw new NotImplementedException(); }
	public static void SendScore(string leaderboard, long score, Action<bool> callback, bool increment = false, bool forceDynamo = false, string name = null, long gScore = -1) { throw new NotImplementedException(); }
	public static void SendTournamentScore(Tournament tournament, long score, Action<bool> callback, bool increment = false, bool forceDynamo = false, string name = null) { throw new NotImplementedException(); }
	public static void SendStatsToStorage() { throw new NotImplementedException(); }
	public static void SubscribeToPushService() { throw new NotImplementedException(); }
	public static void UnsubscribeToPushService() { throw new NotImplementedException(); }
	public static void SendPushInvite(Invite invite) { throw new NotImplementedException(); }

	public void InitUser(string username) { throw new NotImplementedException(); }
	public void InitUserWithStorage(string username) { throw new NotImplementedException(); }
	public void ParseScoreData(Dictionary<string, DynamoScoreData> scores) { throw new NotImplementedException(); }
	public void ParseAchievements(Dictionary<Achievement, float> achievements) { throw new NotImplementedException(); }
	public IEnumerator ReceivedPushInvite(string id, int type) { throw new NotImplementedException(); }
}
