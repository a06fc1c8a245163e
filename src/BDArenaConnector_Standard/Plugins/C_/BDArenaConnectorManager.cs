/*
 * Receives callback payloads as strings, turns them into typed values and raises static C# events,
 * all from one persistent Unity component. Awake keeps the first configured instance alive across
 * scene loads, gives its GameObject a fixed name, initializes BDArenaConnectorCore and, if
 * enabled, requests authentication. Each callback follows one pattern: parse the string with
 * MiniJSON or hand it straight to a data-class constructor, convert fields with Convert, build
 * lists where the payload has arrays, map integer codes to enums, and raise the matching event
 * only when it has subscribers. Game code subscribes to the static events, and the Inspector
 * fields hold the key, the flags and the console styling.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// BDArenaConnector manager.
/// Put a script bound to this class in your first opened scene and set all the parameters that you need.
/// </summary>
public class BDArenaConnectorManager : MonoBehaviour
{
	// delegates
	public delegate void Action<T1, T2, T3, T4, T5>(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5);
	/// <summary>
	/// This six-parameter delegate and the five-parameter one above it are the types for the events
	/// that carry five or six values, such as challenge creation, highscore results and challenge
	/// invitations. C# picks a type by name and generic arity, so fewer type arguments still
	/// resolve to System.Action. Outside code names these delegates as
	/// BDArenaConnectorManager.Action when it needs the type.
	/// </summary>
	public delegate void Action<T1, T2, T3, T4, T5, T6>(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5, T6 p6);

	// BDArenaConnector version
	const string sdkVersion = "4.2.4";

	/// <summary>
	/// Holds the one surviving manager; Awake sets it and compares against it. UnityEngine.Object
	/// overloads ==, so once this instance's GameObject is destroyed the field compares equal to
	/// null, and a later manager's Awake would then become the new instance.
	/// </summary>
	static BDArenaConnectorManager	instance;

	/// Interface orientation mask.
	public enum InterfaceOrientationMask
	{
		/// <summary>
		/// The members are the sequential integers 0 through 4, so the field stores exactly one
		/// choice rather than OR-able bit flags. A new field of this type defaults to Portrait, the
		/// zero value.
		/// </summary>
		Portrait = 0,
		LandscapeLeft,
		LandscapeRight,
		Landscape,
		All
	}

	// general settings
	[Header("General Settings")]
	public string		appKey				= "<YOUR APP KEY HERE>";
    /// <summary>
    /// Of the general settings, this class reads only appKey, in the placeholder check in Awake,
    /// and authenticateUserOnLaunch; the sandbox and notification-panel flags are plain serialized
    /// values for other code to read.
    /// </summary>
    public bool			runInSandboxEnvironment = true;
    public bool			showNotificationPanel = true;
	/// <summary>
	/// Decides whether Awake calls RequestAuth right after Initialize; when false, the auth events
	/// fire only after some other code requests authentication.
	/// </summary>
	public bool			authenticateUserOnLaunch = true;

	// arena console settings
	[Header("Arena Console")]
	public InterfaceOrientationMask	preferredInterfaceOrientation;
	/// <summary>
	/// Inserts a gap in the Inspector between the orientation choice and the image slots below it;
	/// it has no runtime effect.
	/// </summary>
	[Space]
	public Texture2D		meBackgroundImage;
	/// <summary>
	/// These image slots start empty (null) until assigned in the Inspector; nothing in this class
	/// loads or checks them.
	/// </summary>
	public Texture2D		leaderboardsBackgroundImage;
	public Texture2D		achievementsBackgroundImage;
	public Texture2D		loginLogoutButtonImage;
	public Texture2D		editRegisterButtonImage;
	public Texture2D		dialogConfirmButtonImage;
	public Texture2D		dialogCancelButtonImage;
	public Texture2D		passwordEditChangeButtonImage;
	public Texture2D		ageButtonImage;
	public Texture2D		genderButtonImage;

	// arena console setting
	[Header("Arena Console UI Settings (Optional)")]
	public Color		baseColor		= new Color(0.854902f, 0.168627f, 0.156863f);
	/// <summary>
	/// The three-argument Color constructor sets alpha to 1, so every color default here is fully
	/// opaque; Color.white and Color.black are also opaque.
	/// </summary>
	public Color		buttonColor		= new Color(0.854902f, 0.168627f, 0.156863f);
	public Color		avatarImageBorderColor = new Color(0.4f, 0.4f, 0.4f);
	public Color		buttonTextColor	= Color.white;
	public Color		textColor		= Color.white;
	public Color		privacyPolicyTextColor	= Color.white;
	public Color		textFieldFontColor	= Color.black;
	/// <summary>
	/// Four-argument form with alpha spelled out; the value equals opaque black, the same as
	/// Color.black.
	/// </summary>
	public Color		textFieldBorderColor	= new Color(0.0f, 0.0f, 0.0f, 1.0f);
	public Color		achievementsPercentageRingColor = new Color(0.854902f, 0.168627f, 0.156863f);

	// events
	
	// arena connector events
	public static event Action<BDArenaPlayerData, bool, bool> ArenaConnectorAuthReceivedForLocalPlayerEvent;
	/// <summary>
	/// Every event here is static, so subscribers need no reference to the component, and handlers
	/// stay attached across scene loads until removed with -=. Each event is raised only from the
	/// callback method of the same name without the Event suffix.
	/// </summary>
	public static event Action<BDArenaError> ArenaConnectorAuthFailedForLocalPlayerEvent;
	public static event Action<BDArenaPlayerData> ArenaConnectorProfileDidChangeForPlayerEvent;
	public static event Action<BDArenaPlayerData> ArenaConnectorGetPlayerDataSuccessfullyCompletedEvent;
	public static event Action<BDArenaError> ArenaConnectorGetPlayerDataFailedEvent;
	/// <summary>
	/// Raised with a freshly built list per callback; the list holds one BDArenaPlayerData per
	/// element of the incoming array and may be empty.
	/// </summary>
	public static event Action<List<BDArenaPlayerData>> ArenaConnectorGetPlayersDataSuccessfullyCompletedEvent;
	public static event Action<BDArenaError> ArenaConnectorGetPlayersDataFailedEvent;

	// connector advertising events
	public static event Action ArenaAdvConnectorClipReadyToPlayEvent;
	/// <summary>
	/// The clip and interstitial ad events carry no data; their callbacks ignore the string
	/// argument completely.
	/// </summary>
	public static event Action ArenaAdvConnectorClipDidFailToReceiveAdEvent;
	public static event Action ArenaAdvConnectorClipDidFinishPlaybackEvent;
	public static event Action ArenaAdvConnectorInterstitialDidFailEvent;
	public static event Action ArenaAdvConnectorInterstitialDidShowEvent;

	/// <summary>
	/// The only ghost-over event that carries an error; the other ghost-over events pass plain
	/// numbers or a flag.
	/// </summary>
	public static event Action<BDArenaError> ArenaAdvConnectorGhostOverDidFailToReceiveAdEvent;
	public static event Action ArenaAdvConnectorGhostOverReadyToPlayEvent;
	public static event Action<int> ArenaAdvConnectorGhostOverDidStartPlaybackAdEvent;
	/// <summary>
	/// Argument order is (playbackTime, duration), even though the callback parses duration first;
	/// subscribers must follow the signature, not the JSON key order.
	/// </summary>
	public static event Action<int, int> ArenaAdvConnectorGhostOverDidUpdateAdPlaybackTimeEvent;
	public static event Action<int> ArenaAdvConnectorGhostOverDidReachCompletionEvent;
	public static event Action<int> ArenaAdvConnectorGhostOverDidBreakEvent;
	public static event Action<int> ArenaAdvConnectorGhostOverPauseOnUnsupportedOrientationTimedOutEvent;
	public static event Action<bool> ArenaAdvConnectorGhostOverDidChangeMuteStateEvent;

	// connector chat events
	public static event Action<BDArenaError> ArenaChatRequestDidFailEvent;
	/// <summary>
	/// Connection open and close carry no data, while failures carry a BDArenaError parsed from the
	/// whole payload.
	/// </summary>
	public static event Action ArenaChatConnectionEstabilishedEvent;
	public static event Action ArenaChatConnectionDidCloseEvent;
	public static event Action<BDArenaError> ArenaChatConnectionFailedEvent;
	/// <summary>
	/// Carries the room name, the player count reported in the payload and the parsed player list;
	/// the count is passed as sent and is not derived from the list's length.
	/// </summary>
	public static event Action<string, int, List<BDArenaPlayerData>> ArenaChatRoomJoinedEvent;
	public static event Action<string> ArenaChatRoomLeftEvent;
	public static event Action<string> ArenaChatRoomAlreadyJoinedEvent;
	public static event Action<BDArenaPlayerData, string> ArenaChatPlayerJoinedRoomEvent;
	public static event Action<BDArenaPlayerData, string> ArenaChatPlayerLeftRoomEvent;
	public static event Action<string> ArenaChatMessageSuccessfullySentInRoomEvent;
	/// <summary>
	/// The int is parsed from the raw callback string, not from JSON; see the callback below for
	/// how text becomes the number.
	/// </summary>
	public static event Action<int /* target auid */> ArenaChatMessageSuccessfullySentToPlayerEvent;
	public static event Action<int /* target auid */> ArenaChatMessageFailedToSendBecauseLocalPlayerIsIgnoredByTargetPlayerEvent;
	public static event Action<string, string, BDArenaPlayerData> ArenaChatNewMessageReceivedInRoomFromPlayerEvent;
	public static event Action<string, BDArenaPlayerData> ArenaChatNewPrivateMessageReceivedFromPlayerEvent;
	public static event Action<List<BDArenaRoomData>> ArenaChatRoomsListReceivedEvent;
	public static event Action<List<BDArenaRoomData>, int /* target auid */> ArenaChatRoomsListReceivedForPlayerEvent;
	public static event Action<string, List<BDArenaPlayerData>> ArenaChatPlayersListReceivedForRoomEvent;
	public static event Action<int, string> ArenaChatNumberOfPlayersInRoomEvent;
	public static event Action<int> ArenaChatNumberOfPlayersGlobalEvent;
	/// <summary>
	/// The status is reduced to one of two enum values; any code other than 0 arrives as online.
	/// </summary>
	public static event Action<int, ARENA_PLAYER_STATUS> ArenaChatStatusReceivedForPlayerEvent;
	
	// connector play events
	public static event Action<BDArenaError> ArenaPlayRequestDidFailEvent;
	/// <summary>
	/// Match-play connection events follow the chat ones: open and close carry nothing, failure
	/// carries a BDArenaError.
	/// </summary>
	public static event Action ArenaPlayConnectionEstabilishedEvent;
	public static event Action ArenaPlayConnectionDidCloseEvent;
	public static event Action<BDArenaError> ArenaPlayConnectionFailedEvent;
	/// <summary>
	/// The two ints after the table list are, in order, the active match count and then the active
	/// player count, matching the callback's arguments.
	/// </summary>
	public static event Action<List<BDArenaTableData>, int, int> ArenaPlayTablesListReceivedEvent;
	public static event Action<string, string> ArenaPlayParamReceivedForTableEvent;
	public static event Action<string, int> ArenaPlayRegistrationToTableSuccessfullyCompletedEvent;
	public static event Action<string> ArenaPlayAlreadyRegisteredToTableEvent;
	public static event Action<string> ArenaPlayUnregistrationSuccessfullyCompletedFromTableEvent;
	public static event Action<string> ArenaPlayUnregistrationFailedFromTableEvent;
	public static event Action<string> ArenaPlayNotRegisteredToTableEvent;
	public static event Action<List<BDArenaPlayerData>, string> ArenaPlayPlayersListReceivedEvent;
	public static event Action<BDArenaMatchData> ArenaPlayMatchDidStartEvent;
	public static event Action<string, int> ArenaPlayMessageSuccessfullySentInMatchEvent;
	public static event Action<string, int, int> ArenaPlayMessageSuccessfullySentInMatchToPlayerEvent;
	public static event Action<string, BDArenaPlayerData, int> ArenaPlayNewMessageReceivedInMatchEvent;
	public static event Action<int> ArenaPlayMatchSuccessfullyLeftEvent;
	public static event Action<int, BDArenaError> ArenaPlayLeaveMatchWithIdDidFailEvent;
	public static event Action<int, int> ArenaPlayPlayerLeftMatchEvent;
	public static event Action<List<BDArenaPlayerData>, int> ArenaPlayPlayersListReceivedForMatchEvent;

	// challenge system
	public static event Action<string, string, string, List<BDArenaPlayerData>, int> ArenaPlayChallengeCreationSuccessfullyCompletedEvent;
	/// <summary>
	/// Challenge-creation failure carries only the error, while the cancellation, leave, refusal,
	/// acceptance and start failures pass the challenge id string alongside it.
	/// </summary>
	public static event Action<BDArenaError> ArenaPlayChallengeCreationFailedEvent;
	public static event Action<string> ArenaPlayChallengeCancellationSuccessfullyCompletedEvent;
	public static event Action<string, BDArenaError> ArenaPlayChallengeCancellationFailedEvent;
	public static event Action<string, ARENA_CHALLENGE_CANCELLATION_REASON> ArenaPlayChallengeCancelledEvent;
	/// <summary>
	/// Six values: the organizer first, then challenge id, challenge name, param, the player list
	/// and the match id last. The ready-to-start event below orders similar data differently.
	/// </summary>
	public static event Action<BDArenaPlayerData, string, string, string, List<BDArenaPlayerData>, int> ArenaPlayChallengeInvitationReceivedFromPlayerEvent;
	public static event Action<int, string> ArenaPlayPlayerLeftChallengeEvent;
	public static event Action<string, BDArenaError> ArenaPlayLeaveChallengeDidFailEvent;
	public static event Action<string> ArenaPlayChallengeSuccessfullyLeftEvent;
	public static event Action<string, int> ArenaPlayInvitationToChallengeRefusedByPlayerEvent;
	public static event Action<string, int> ArenaPlayInvitationToChallengeAcceptedByPlayerEvent;
	public static event Action<string> ArenaPlayInvitationToChallengeSuccessfullyRefusedEvent;
	public static event Action<string, BDArenaError> ArenaPlayInvitationRefusalToChallengeDidFailEvent;
	public static event Action<string> ArenaPlayInvitationToChallengeSuccessfullyAcceptedEvent;
	public static event Action<string, BDArenaError> ArenaPlayInvitationAcceptanceToChallengeDidFailEvent;
	/// <summary>
	/// Order here is challenge id, name, match id, param, players, then organizer last, unlike the
	/// invitation event, which puts the organizer first and the match id last.
	/// </summary>
	public static event Action<string, string, int, string, List<BDArenaPlayerData>, BDArenaPlayerData> ArenaPlayReadyToStartChallengeEvent;
	public static event Action<string, BDArenaError> ArenaPlayStartChallengeDidFailEvent;

	/// <summary>
	/// Same two-value status mapping as the chat status event, but raised from the play callback.
	/// </summary>
	public static event Action<int, ARENA_PLAYER_STATUS> ArenaPlayStatusReceivedForPlayerEvent;
	public static event Action ArenaPlayLocalPlayerDidLoginFromDifferentDeviceEvent;
	public static event Action<string> ArenaPlayDidRemoveTableEvent;

	// connector leaderboards events
	public static event Action<BDArenaError> ArenaLeaderboardsGetLeaderboardsDidFailEvent;
	/// <summary>
	/// Raised with a list built one entry per element of the incoming array; an empty array gives
	/// an empty list, not null.
	/// </summary>
	public static event Action<List<BDArenaLeaderboardData>> ArenaLeaderboardsGetLeaderboardsSuccessfullyCompletedEvent;
	public static event Action<int, BDArenaError> ArenaLeaderboardsPostScoreToLeaderboardDidFailEvent;
	/// <summary>
	/// Four ints in order: leaderboard id, posted score, new score, placement; posted and new score
	/// come from separate JSON keys and may differ.
	/// </summary>
	public static event Action<int, int, int, int> ArenaLeaderboardsPostScoreSuccessfullyCompletedEvent;
	public static event Action<int, BDArenaError> ArenaLeaderboardsSetScoreToLeaderboardDidFailEvent;
	public static event Action<int, int, int> ArenaLeaderboardsSetScoreSuccessfullyCompletedEvent;
	public static event Action<int, BDArenaError> ArenaLeaderboardsSetHighscoreToLeaderboardDidFailEvent;
	/// <summary>
	/// Order is leaderboard id, old highscore, score, placement, didOverwrite; the old highscore
	/// comes before the new score even though the callback parses score first.
	/// </summary>
	public static event Action<int, int, int, int, bool> ArenaLeaderboardsSetHighscoreSuccessfullyCompletedEvent;
	public static event Action<int, BDArenaError> ArenaLeaderboardsGetScoreForLeaderboardDidFailEvent;
	public static event Action<int, List<BDArenaScoreData>> ArenaLeaderboardsGetScoreForLeaderboardSuccessfullyCompletedEvent;
	public static event Action<int, int, BDArenaError> ArenaLeaderboardsGetScoreForPlayerDidFailEvent;
	/// <summary>
	/// Order is auid, score, placement, player data, leaderboard id; the leaderboard id comes last
	/// here but first in the other leaderboard events.
	/// </summary>
	public static event Action<int, int, int, BDArenaPlayerData, int> ArenaLeaderboardsGetScoreForPlayerSuccessfullyCompletedEvent;

	// connector achievements events
	public static event Action<BDArenaError> ArenaAchievementsLoadAchievementsDidFailEvent;
	/// <summary>
	/// Achievement load and report events mirror the leaderboard ones: the list-level failure
	/// carries only an error, the per-item failure carries the achievement id with it.
	/// </summary>
	public static event Action<List<BDArenaAchievementData>> ArenaAchievementsLoadAchievementsSuccessfullyCompletedEvent;
	public static event Action<int, BDArenaError> ArenaAchievementsReportAchievementDidFailEvent;
	public static event Action<BDArenaAchievementData> ArenaAchievementsReportAchievementSuccessfullyCompletedEvent;

	// connector push events
	public static event Action<string /* regID */, BDArenaError>ArenaPushRegisterDeviceTokenDidFailEvent;
	/// <summary>
	/// Push events pass string identifiers through as received; the bool on the channel success
	/// events is read straight from the payload.
	/// </summary>
	public static event Action<string /* regID */> ArenaPushRegisterDeviceDidSucceedEvent;
	public static event Action<string /* channelName */, BDArenaError>ArenaPushSubscriptionToChannelDidFailEvent;
	/// <summary>
	/// The bool is the payload's "alreadySubscribed" value, so success is raised both for a new
	/// subscription and for one that already existed.
	/// </summary>
	public static event Action<string /* channelName */, bool>ArenaPushSubscriptionToChannelDidSucceedEvent;
	public static event Action<string /* channelName */, BDArenaError>ArenaPushUnsubscriptionFromChannelDidFailEvent;
	/// <summary>
	/// The bool here is read from the "didSubscribe" key of the unsubscription payload.
	/// </summary>
	public static event Action<string /* channelName */, bool>ArenaPushUnsubscriptionFromChannelDidSucceedEvent;
	public static event Action<BDArenaError>ArenaPushGetSubcriptionsDidFailEvent;
	public static event Action<List<string> /* channels */>ArenaPushGetSubcriptionsDidSucceedEvent;
	public static event Action<string /* pushIdentifier */, int /* target auid */, BDArenaError>ArenaPushSendPushToPlayerDidFailEvent;
	public static event Action<string /* pushIdentifier */, int /* target auid */>ArenaPushSendPushToPlayerDidSucceedEvent;
	public static event Action<string /* pushIdentifier */, string /* channelName */, BDArenaError>ArenaPushSendPushToChannelDidFailEvent;
	public static event Action<string /* pushIdentifier */, string /* channelName */>ArenaPushSendPushToChannelDidSucceedEvent;

	/// <summary>
	/// Runs once when the component loads. The key check comes before the singleton check, so a
	/// placeholder key destroys even a first manager, and neither initialization nor authentication
	/// happens then.
	/// </summary>
	void Awake()
	{
		// Plain ordinal string equality with the default placeholder; any other text, even a near
		// copy, passes this check.
		if (this.appKey == "<YOUR APP KEY HERE>")
		{
			Debug.LogError ("You need to set your own App Key to use BDArenaConnector!");
			// Destroys the whole GameObject, not just this component, so any other scripts on the
			// same object go with it.
			Destroy(this.gameObject);
			return;
		}

		// Only the first manager to reach this point initializes; a duplicate, for example from
		// reloading the starting scene, takes the else branch and destroys its own GameObject
		// without touching the running one.
		if (instance == null)
		{
			instance = this;
			
			// Keeps the object, and so the events' source, alive when scenes change; without it,
			// loading another scene would destroy the manager and no further callbacks would be
			// raised.
			DontDestroyOnLoad(this.gameObject);
			
			// Gives the GameObject a fixed, known name whatever it was called in the scene, so
			// anything that finds this object by name, such as Unity's name-based messaging,
			// reaches it.
			this.name = "BDArenaConnectorManager";
			
			// Call initalize
			BDArenaConnectorCore.Initialize();

			// Initialize has already run on the line above, so authentication is requested only
			// after the core has been set up.
			if (this.authenticateUserOnLaunch)
			{
				BDArenaConnectorCore.RequestAuth();
			}
		}
		else
		{
			// Discard double call
			Destroy(this.gameObject);
		}
	}
	
	// native callbacks
	
	// Arena connector callbacks
	void ArenaConnectorAuthReceivedForLocalPlayer(string json)
	{
		// The auth payload is a JSON object whose "playerData" must be a JSON-encoded string. If
		// it were a nested object, MiniJSON would yield a Dictionary and Convert.ToString would
		// hand its type name to BDArenaPlayerData instead of JSON.
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string playerDataJson = Convert.ToString (obj["playerData"]);
		BDArenaPlayerData playerData = new BDArenaPlayerData(playerDataJson);
		// MiniJSON returns JSON true/false as bool, which Convert.ToBoolean passes through; a
		// numeric value would convert as nonzero is true, for example 1 gives true and 0 gives
		// false.
		bool alreadyMet = Convert.ToBoolean (obj["alreadyMet"]);
		bool isOffline = Convert.ToBoolean (obj["isOffline"]);

		// When nobody is subscribed the payload is still fully parsed, so a malformed payload
		// still throws here, but no event is raised.
		if (ArenaConnectorAuthReceivedForLocalPlayerEvent != null)
			ArenaConnectorAuthReceivedForLocalPlayerEvent (playerData, alreadyMet, isOffline);
	}
	
	void ArenaConnectorAuthFailedForLocalPlayer(string json)
	{
		// The whole callback string is the error JSON, with no wrapping object; other failures
		// below extract it from an "error" key first.
		BDArenaError error = new BDArenaError (json);
		
		if (ArenaConnectorAuthFailedForLocalPlayerEvent != null)
			ArenaConnectorAuthFailedForLocalPlayerEvent (error);
	}

	void ArenaConnectorProfileDidChangeForPlayer(string json)
	{
		// The entire string is a single player's JSON and goes straight to the constructor, with
		// no MiniJSON step in this method.
		BDArenaPlayerData playerData = new BDArenaPlayerData (json);

		if (ArenaConnectorProfileDidChangeForPlayerEvent != null)
			ArenaConnectorProfileDidChangeForPlayerEvent (playerData);
	}

	void ArenaConnectorGetPlayerDataSuccessfullyCompleted(string json)
	{
		BDArenaPlayerData playerData = new BDArenaPlayerData (json);

		if (ArenaConnectorGetPlayerDataSuccessfullyCompletedEvent != null)
			ArenaConnectorGetPlayerDataSuccessfullyCompletedEvent (playerData);
	}

	void ArenaConnectorGetPlayerDataFailed(string json)
	{
		BDArenaError error = new BDArenaError (json);
		
		if (ArenaConnectorGetPlayerDataFailedEvent != null)
			ArenaConnectorGetPlayerDataFailedEvent (error);
	}

	void ArenaConnectorGetPlayersDataSuccessfullyCompleted(string json)
	{
		// Expects a top-level JSON array. If the text parses to anything else, `as` gives null and
		// the foreach below throws NullReferenceException.
		List<object> playersArray = Json.Deserialize(json) as List<object>;

		List<BDArenaPlayerData> playersList = new List<BDArenaPlayerData>();

		// The foreach casts each element to string, so every array entry must be a JSON string
		// holding one player's JSON; an object or number element throws InvalidCastException. For
		// example ["{...}","{...}"] yields two players.
		foreach (string playerJSStr in playersArray)
		{
			BDArenaPlayerData tmpPlayerData = new BDArenaPlayerData(playerJSStr);
			playersList.Add(tmpPlayerData);
		}
		
		if (ArenaConnectorGetPlayersDataSuccessfullyCompletedEvent != null)
			ArenaConnectorGetPlayersDataSuccessfullyCompletedEvent (playersList);
	}

	void ArenaConnectorGetPlayersDataFailed (string json)
	{
		BDArenaError error = new BDArenaError (json);
		
		if (ArenaConnectorGetPlayersDataFailedEvent != null)
			ArenaConnectorGetPlayersDataFailedEvent (error);
	}

	// Arena connector advertising callsbacks

	void ArenaAdvConnectorClipReadyToPlay(string empty)
	{
		// The string argument carries nothing for this group and is never read; the callback only
		// forwards the signal.
		if (ArenaAdvConnectorClipReadyToPlayEvent != null)
			ArenaAdvConnectorClipReadyToPlayEvent ();
	}

	void ArenaAdvConnectorClipDidFailToReceiveAd(string empty)
	{
		if (ArenaAdvConnectorClipDidFailToReceiveAdEvent != null)
			ArenaAdvConnectorClipDidFailToReceiveAdEvent ();
	}

	void ArenaAdvConnectorClipDidFinishPlayback(string empty)
	{
		if (ArenaAdvConnectorClipDidFinishPlaybackEvent != null)
			ArenaAdvConnectorClipDidFinishPlaybackEvent ();
	}

	void ArenaAdvConnectorInterstitialDidFail(string empty)
	{
		if (ArenaAdvConnectorInterstitialDidFailEvent != null)
			ArenaAdvConnectorInterstitialDidFailEvent ();
	}

	void ArenaAdvConnectorInterstitialDidShow(string empty)
	{
		if (ArenaAdvConnectorInterstitialDidShowEvent != null)
			ArenaAdvConnectorInterstitialDidShowEvent ();
	}

	/// <summary>
	/// The whole payload is the error JSON, as with the other bare-error failures.
	/// </summary>
	void ArenaAdvConnectorGhostOverDidFailToReceiveAd(string json)
	{
		BDArenaError error = new BDArenaError(json);

		if (ArenaAdvConnectorGhostOverDidFailToReceiveAdEvent != null)
			ArenaAdvConnectorGhostOverDidFailToReceiveAdEvent(error);
	}

	void ArenaAdvConnectorGhostOverReadyToPlay (string empty)
	{
		if (ArenaAdvConnectorGhostOverReadyToPlayEvent != null)
			ArenaAdvConnectorGhostOverReadyToPlayEvent();
	}

	void ArenaAdvConnectorGhostOverDidStartPlaybackAd (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		// MiniJSON returns whole numbers as long, and Convert.ToInt32 narrows them; a value
		// outside the int range throws OverflowException, and a fractional value is rounded to the
		// nearest integer, ties to even.
		int duration = Convert.ToInt32 (obj["duration"]);

		if (ArenaAdvConnectorGhostOverDidStartPlaybackAdEvent != null)
			ArenaAdvConnectorGhostOverDidStartPlaybackAdEvent(duration);
	}

	void ArenaAdvConnectorGhostOverDidUpdateAdPlaybackTime (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int duration = Convert.ToInt32 (obj["duration"]);
		int playbackTime = Convert.ToInt32 (obj["playbackTime"]);

		// The parse order (duration, then playbackTime) and the raise order differ; for
		// {"duration":30,"playbackTime":12} subscribers receive (12, 30).
		if (ArenaAdvConnectorGhostOverDidUpdateAdPlaybackTimeEvent != null)
			ArenaAdvConnectorGhostOverDidUpdateAdPlaybackTimeEvent(playbackTime, duration);
	}

	void ArenaAdvConnectorGhostOverDidReachCompletion (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int playbackTime = Convert.ToInt32 (obj["playbackTime"]);

		if (ArenaAdvConnectorGhostOverDidReachCompletionEvent != null)
			ArenaAdvConnectorGhostOverDidReachCompletionEvent(playbackTime);
	}

	void ArenaAdvConnectorGhostOverDidBreak (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int playbackTime = Convert.ToInt32 (obj["playbackTime"]);

		if (ArenaAdvConnectorGhostOverDidBreakEvent != null)
			ArenaAdvConnectorGhostOverDidBreakEvent(playbackTime);
	}

	void ArenaAdvConnectorGhostOverPauseOnUnsupportedOrientationTimedOut (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		// The payload key is "timeout" and its int is passed on unchanged; this class applies no
		// unit conversion.
		int timeout = Convert.ToInt32 (obj["timeout"]);

		if (ArenaAdvConnectorGhostOverPauseOnUnsupportedOrientationTimedOutEvent != null)
			ArenaAdvConnectorGhostOverPauseOnUnsupportedOrientationTimedOutEvent(timeout);
	}

	void ArenaAdvConnectorGhostOverDidChangeMuteState (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		// Mute state is read from the "isMuted" key and passed on as the event's only value.
		bool isMuted = Convert.ToBoolean(obj["isMuted"]);
		
		if (ArenaAdvConnectorGhostOverDidChangeMuteStateEvent != null)
			ArenaAdvConnectorGhostOverDidChangeMuteStateEvent(isMuted);
	}

	// Arena connector chat callbacks
	void ArenaChatRequestDidFail(string json)
	{
		// Chat request failures use the whole string as error JSON, like the connector and play
		// request failures.
		BDArenaError error = new BDArenaError(json);
		
		if (ArenaChatRequestDidFailEvent != null)
			ArenaChatRequestDidFailEvent(error);
	}

	void ArenaChatConnectionEstabilished (string empty)
	{
		if (ArenaChatConnectionEstabilishedEvent != null)
			ArenaChatConnectionEstabilishedEvent ();
	}

	void ArenaChatConnectionDidClose (string empty)
	{
		if (ArenaChatConnectionDidCloseEvent != null)
			ArenaChatConnectionDidCloseEvent ();
	}

	void ArenaChatConnectionFailed (string json)
	{
		BDArenaError error = new BDArenaError (json);
		
		if (ArenaChatConnectionFailedEvent != null)
			ArenaChatConnectionFailedEvent (error);
	}

	void ArenaChatRoomJoined (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		// The room name, the count and the player array all come from one object; "players" must
		// be an array, or `as` yields null and the foreach throws.
		string roomName = Convert.ToString (obj["roomName"]);
		int noOfPlayers = Convert.ToInt32 (obj["numberOfPlayers"]);
		List<object> playersObj = obj["players"] as List<object>;

		List<BDArenaPlayerData> list = new List<BDArenaPlayerData>();

		// As elsewhere, each player entry must itself be a JSON string; the list keeps the
		// payload's order.
		foreach (string playerJSStr in playersObj)
		{
			BDArenaPlayerData tmpPlayer = new BDArenaPlayerData(playerJSStr);
			list.Add(tmpPlayer);
		}

		if (ArenaChatRoomJoinedEvent != null)
			ArenaChatRoomJoinedEvent (roomName, noOfPlayers, list);
	}

	/// <summary>
	/// Here the callback string is the room name itself, not JSON, and is forwarded untouched,
	/// including an empty string.
	/// </summary>
	void ArenaChatRoomLeft (string roomName)
	{
		if (ArenaChatRoomLeftEvent != null)
			ArenaChatRoomLeftEvent (roomName);
	}

	void ArenaChatRoomAlreadyJoined (string roomName)
	{
		if (ArenaChatRoomAlreadyJoinedEvent != null)
			ArenaChatRoomAlreadyJoinedEvent (roomName);
	}

	void ArenaChatPlayerJoinedRoom (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string playerJSStr = Convert.ToString (obj["playerData"]);
		BDArenaPlayerData playerData = new BDArenaPlayerData(playerJSStr);
		string roomName = Convert.ToString (obj["roomName"]);
		
		if (ArenaChatPlayerJoinedRoomEvent != null)
			ArenaChatPlayerJoinedRoomEvent (playerData, roomName);
	}
	
	void ArenaChatPlayerLeftRoom (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string playerJSStr = Convert.ToString (obj["playerData"]);
		BDArenaPlayerData playerData = new BDArenaPlayerData(playerJSStr);
		string roomName = Convert.ToString (obj["roomName"]);
		
		if (ArenaChatPlayerLeftRoomEvent != null)
			ArenaChatPlayerLeftRoomEvent (playerData, roomName);
	}

	void ArenaChatMessageSuccessfullySentInRoom (string roomName)
	{
		if (ArenaChatMessageSuccessfullySentInRoomEvent != null)
			ArenaChatMessageSuccessfullySentInRoomEvent (roomName);
	}

	void ArenaChatMessageSuccessfullySentToPlayer(string auid)
	{
		// The argument is the auid as plain text; Convert.ToInt32(string) parses it, so "42" gives
		// 42, a null string gives 0, and non-numeric text throws FormatException.
		if (ArenaChatMessageSuccessfullySentToPlayerEvent != null)
			ArenaChatMessageSuccessfullySentToPlayerEvent (Convert.ToInt32 (auid));
    }

    void ArenaChatMessageFailedToSendBecauseLocalPlayerIsIgnoredByTargetPlayer(string targetAuid)
    {
        if (ArenaChatMessageFailedToSendBecauseLocalPlayerIsIgnoredByTargetPlayerEvent != null)
            ArenaChatMessageFailedToSendBecauseLocalPlayerIsIgnoredByTargetPlayerEvent(Convert.ToInt32(targetAuid));
    }
		
	void ArenaChatNewMessageReceivedInRoomFromPlayer(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string playerJSStr = Convert.ToString (obj["playerData"]);
		BDArenaPlayerData playerData = new BDArenaPlayerData(playerJSStr);
		string roomName = Convert.ToString (obj["roomName"]);
		string message = Convert.ToString (obj["message"]);

		// Raised as (message, roomName, playerData), although the JSON is read in the order
		// player, room, message.
		if (ArenaChatNewMessageReceivedInRoomFromPlayerEvent != null)
			ArenaChatNewMessageReceivedInRoomFromPlayerEvent(message, roomName, playerData);
	}

	void ArenaChatNewPrivateMessageReceivedFromPlayer(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string playerJSStr = Convert.ToString (obj["playerData"]);
		BDArenaPlayerData playerData = new BDArenaPlayerData(playerJSStr);
		string message = Convert.ToString (obj["message"]);

		if (ArenaChatNewPrivateMessageReceivedFromPlayerEvent != null)
			ArenaChatNewPrivateMessageReceivedFromPlayerEvent (message, playerData);
	}

	void ArenaChatRoomsListReceived(string json)
	{
		List<object> roomsArray = Json.Deserialize(json) as List<object>;

		List<BDArenaRoomData> roomsList = new List<BDArenaRoomData>();
		
		foreach (string jsStr in roomsArray)
		{
			BDArenaRoomData tmpRoomData = new BDArenaRoomData(jsStr);
			roomsList.Add(tmpRoomData);
		}

		if (ArenaChatRoomsListReceivedEvent != null)
			ArenaChatRoomsListReceivedEvent (roomsList);
	}

	void ArenaChatRoomsListReceivedForPlayer(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int playerAuid = Convert.ToInt32 (obj["playerAuid"]);
		List<object> roomsObj = obj["rooms"] as List<object>;
		
		List<BDArenaRoomData> list = new List<BDArenaRoomData>();

		// Unlike the other room list, these entries are bare room names, so each becomes a
		// BDArenaRoomData made with the parameterless constructor and only its name set.
		foreach (string roomName in roomsObj)
		{
			// Fields other than name keep whatever the parameterless constructor gives them, since
			// only name is assigned here.
			BDArenaRoomData tmpRoomData = new BDArenaRoomData ();
			tmpRoomData.name = roomName;
			list.Add(tmpRoomData);
		}

		if (ArenaChatRoomsListReceivedForPlayerEvent != null)
			ArenaChatRoomsListReceivedForPlayerEvent (list, playerAuid);
	}

	void ArenaChatPlayersListReceivedForRoom(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string roomName = Convert.ToString (obj["roomName"]);
		List<object> playersObj = obj["players"] as List<object>;
		
		List<BDArenaPlayerData> list = new List<BDArenaPlayerData>();
		
		foreach (string playerJSStr in playersObj)
		{
			BDArenaPlayerData tmpPlayer = new BDArenaPlayerData(playerJSStr);
			list.Add(tmpPlayer);
		}

		if (ArenaChatPlayersListReceivedForRoomEvent != null)
			ArenaChatPlayersListReceivedForRoomEvent (roomName, list);
	}

	void ArenaChatNumberOfPlayersInRoom(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int noOfPlayers = Convert.ToInt32 (obj["numberOfPlayers"]);
		string roomName = Convert.ToString (obj["roomName"]);

		if (ArenaChatNumberOfPlayersInRoomEvent != null)
			ArenaChatNumberOfPlayersInRoomEvent (noOfPlayers, roomName);
	}

	void ArenaChatNumberOfPlayersGlobal(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int noOfPlayers = Convert.ToInt32 (obj["numberOfPlayers"]);

		if (ArenaChatNumberOfPlayersGlobalEvent != null)
			ArenaChatNumberOfPlayersGlobalEvent (noOfPlayers);
	}

	void ArenaChatStatusReceivedForPlayer(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		// Only the exact code 0 maps to not connected and every other value to online; for example
		// status 0 gives NOT_CONNECTED, while 1, 2 or -1 give ONLINE.
		int auid = Convert.ToInt32 (obj["auid"]);
		int status = Convert.ToInt32 (obj["status"]);
		ARENA_PLAYER_STATUS arenaStatus;

		// This is the whole mapping, so any further status the payload might carry collapses into
		// ONLINE.
		if (status == 0)
			arenaStatus = ARENA_PLAYER_STATUS.ARENA_PLAYER_STATUS_NOT_CONNECTED;
		else
			arenaStatus = ARENA_PLAYER_STATUS.ARENA_PLAYER_STATUS_ONLINE;

		if (ArenaChatStatusReceivedForPlayerEvent != null)
			ArenaChatStatusReceivedForPlayerEvent (auid, arenaStatus);
	}
	
	// Arena connector play proxy callbacks
	void ArenaPlayRequestDidFail(string json)
	{
		BDArenaError error = new BDArenaError(json);
		
		if (ArenaPlayRequestDidFailEvent != null)
			ArenaPlayRequestDidFailEvent(error);
	}
	
	void ArenaPlayConnectionEstabilished(string empty)
	{
		if (ArenaPlayConnectionEstabilishedEvent != null)
			ArenaPlayConnectionEstabilishedEvent ();
	}
	
	void ArenaPlayConnectionDidClose(string empty)
	{
		if (ArenaPlayConnectionDidCloseEvent != null)
			ArenaPlayConnectionDidCloseEvent ();
	}
	
	void ArenaPlayConnectionFailed(string json)
	{
		BDArenaError error = new BDArenaError (json);
		
		if (ArenaPlayConnectionFailedEvent != null)
			ArenaPlayConnectionFailedEvent (error);
	}
	
	void ArenaPlayTablesListReceived (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		// Both counters are read before the table array; the event passes them after the list,
		// matches first, then players.
		int activeMatches = Convert.ToInt32 (obj["activeMatches"]);
		int activePlayers = Convert.ToInt32 (obj["activePlayers"]);
		List<object> tablesObj = obj["tables"] as List<object>;
		
		List<BDArenaTableData> tablesList = new List<BDArenaTableData>();
		
		// Each table entry must be a JSON string parsed by BDArenaTableData; an entry of another
		// type throws InvalidCastException.
		foreach (string jsStr in tablesObj)
		{
			BDArenaTableData tmpTableData = new BDArenaTableData(jsStr);
			tablesList.Add(tmpTableData);
		}
		
		if (ArenaPlayTablesListReceivedEvent != null)
			ArenaPlayTablesListReceivedEvent (tablesList, activeMatches, activePlayers);
	}
	
	void ArenaPlayParamReceivedForTable (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string param = Convert.ToString (obj["param"]);
		string tableId = Convert.ToString (obj["tableId"]);

		if (ArenaPlayParamReceivedForTableEvent != null)
			ArenaPlayParamReceivedForTableEvent (param, tableId);
	}

	void ArenaPlayRegistrationToTableSuccessfullyCompleted (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string tableId = Convert.ToString (obj["tableId"]);
		// The match id assigned on registration comes back as a number and is narrowed to int like
		// every other id here.
		int matchId = Convert.ToInt32 (obj["matchId"]);
		
		if (ArenaPlayRegistrationToTableSuccessfullyCompletedEvent != null)
			ArenaPlayRegistrationToTableSuccessfullyCompletedEvent (tableId, matchId);
	}

	void ArenaPlayAlreadyRegisteredToTable (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string tableId = Convert.ToString (obj["tableId"]);
		
		if (ArenaPlayAlreadyRegisteredToTableEvent != null)
			ArenaPlayAlreadyRegisteredToTableEvent (tableId);
	}

	void ArenaPlayUnregistrationSuccessfullyCompletedFromTable (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string tableId = Convert.ToString (obj["tableId"]);
		
		if (ArenaPlayUnregistrationSuccessfullyCompletedFromTableEvent != null)
			ArenaPlayUnregistrationSuccessfullyCompletedFromTableEvent (tableId);
	}

	void ArenaPlayUnregistrationFailedFromTable (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string tableId = Convert.ToString (obj["tableId"]);
		
		if (ArenaPlayUnregistrationFailedFromTableEvent != null)
			ArenaPlayUnregistrationFailedFromTableEvent (tableId);
	}

	void ArenaPlayNotRegisteredToTable (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string tableId = Convert.ToString (obj["tableId"]);
		
		if (ArenaPlayNotRegisteredToTableEvent != null)
			ArenaPlayNotRegisteredToTableEvent (tableId);
	}

	void ArenaPlayPlayersListReceived (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string tableId = Convert.ToString (obj["tableId"]);
		List<object> playersObj = obj["players"] as List<object>;
		
		List<BDArenaPlayerData> list = new List<BDArenaPlayerData>();
		
		foreach (string playerJSStr in playersObj)
		{
			BDArenaPlayerData tmpPlayer = new BDArenaPlayerData(playerJSStr);
			list.Add(tmpPlayer);
		}

		if (ArenaPlayPlayersListReceivedEvent != null)
			ArenaPlayPlayersListReceivedEvent (list, tableId);
	}

	void ArenaPlayMatchDidStart (string json)
	{
		// The whole payload is match JSON handed to BDArenaMatchData without a MiniJSON step in
		// this class.
		BDArenaMatchData matchData = new BDArenaMatchData (json);

		if (ArenaPlayMatchDidStartEvent != null)
			ArenaPlayMatchDidStartEvent (matchData);
	}

	void ArenaPlayMessageSuccessfullySentInMatch (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string message = Convert.ToString (obj["message"]);
		int matchId = Convert.ToInt32 (obj["matchId"]);

		if (ArenaPlayMessageSuccessfullySentInMatchEvent != null)
			ArenaPlayMessageSuccessfullySentInMatchEvent (message, matchId);
	}

	void ArenaPlayNewMessageReceivedInMatch (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string message = Convert.ToString (obj["message"]);
		// "fromPlayer" must be an encoded JSON string, the same rule as "playerData" in the other
		// callbacks.
		string fromPlayerJSStr = Convert.ToString (obj["fromPlayer"]);
		BDArenaPlayerData fromPlayer = new BDArenaPlayerData(fromPlayerJSStr);
		int matchId = Convert.ToInt32 (obj["matchId"]);
		
		if (ArenaPlayNewMessageReceivedInMatchEvent != null)
			ArenaPlayNewMessageReceivedInMatchEvent (message, fromPlayer, matchId);
	}

	void ArenaPlayMessageSuccessfullySentInMatchToPlayer (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string message = Convert.ToString (obj["message"]);
		int toPlayerAuid = Convert.ToInt32 (obj["toPlayerAuid"]);
		int matchId = Convert.ToInt32 (obj["matchId"]);
		
		if (ArenaPlayMessageSuccessfullySentInMatchToPlayerEvent != null)
			ArenaPlayMessageSuccessfullySentInMatchToPlayerEvent (message, toPlayerAuid, matchId);
	}

	void ArenaPlayMatchSuccessfullyLeft (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int matchId = Convert.ToInt32 (obj["matchId"]);
		
		if (ArenaPlayMatchSuccessfullyLeftEvent != null)
			ArenaPlayMatchSuccessfullyLeftEvent (matchId);
	}

	void ArenaPlayLeaveMatchWithIdDidFail (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int matchId = Convert.ToInt32 (obj["matchId"]);
		// The error sits under an "error" key as a JSON-encoded string; a JSON null there becomes
		// "" through Convert.ToString, and that empty text goes to BDArenaError.
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);

		if (ArenaPlayLeaveMatchWithIdDidFailEvent != null)
			ArenaPlayLeaveMatchWithIdDidFailEvent (matchId, error);
	}

	void ArenaPlayPlayerLeftMatch (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int playerAuid = Convert.ToInt32 (obj["playerAuid"]);
		int matchId = Convert.ToInt32 (obj["matchId"]);

		if (ArenaPlayPlayerLeftMatchEvent != null)
			ArenaPlayPlayerLeftMatchEvent (playerAuid, matchId);
	}

	void ArenaPlayPlayersListReceivedForMatch (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int matchId = Convert.ToInt32 (obj["matchId"]);
		List<object> playersObj = obj["players"] as List<object>;

		List<BDArenaPlayerData> list = new List<BDArenaPlayerData>();

		foreach (string playerJSStr in playersObj)
		{
			BDArenaPlayerData tmpPlayer = new BDArenaPlayerData(playerJSStr);
			list.Add(tmpPlayer);
		}

		if (ArenaPlayPlayersListReceivedForMatchEvent != null)
			ArenaPlayPlayersListReceivedForMatchEvent (list, matchId);
	}

	void ArenaPlayChallengeCreationSuccessfullyCompleted(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string challengeId = Convert.ToString (obj["challengeId"]);
		string challengeName = Convert.ToString (obj["challengeName"]);
        string param = Convert.ToString(obj["param"]);
        int matchId = Convert.ToInt32 (obj["matchId"]);
		List<object> playersObj = obj["players"] as List<object>;
		
		List<BDArenaPlayerData> list = new List<BDArenaPlayerData>();
		
		foreach (string playerJSStr in playersObj)
		{
			BDArenaPlayerData tmpPlayer = new BDArenaPlayerData(playerJSStr);
			list.Add(tmpPlayer);
		}

		if (ArenaPlayChallengeCreationSuccessfullyCompletedEvent != null)
			ArenaPlayChallengeCreationSuccessfullyCompletedEvent (challengeId, challengeName, param, list, matchId);
	}

	void ArenaPlayChallengeCreationFailed(string json)
	{
		BDArenaError error = new BDArenaError (json);
		
		if (ArenaPlayChallengeCreationFailedEvent != null)
			ArenaPlayChallengeCreationFailedEvent (error);
	}

	void ArenaPlayChallengeCancellationSuccessfullyCompleted (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string challengeId = Convert.ToString (obj["challengeId"]);

		if (ArenaPlayChallengeCancellationSuccessfullyCompletedEvent != null)
			ArenaPlayChallengeCancellationSuccessfullyCompletedEvent (challengeId);
	}

	void ArenaPlayChallengeCancellationFailed (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string challengeId = Convert.ToString (obj["challengeId"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);

		if (ArenaPlayChallengeCancellationFailedEvent != null)
			ArenaPlayChallengeCancellationFailedEvent (challengeId, error);
	}

	void ArenaPlayChallengeCancelled (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string challengeId = Convert.ToString (obj["challengeId"]);
		int reason = Convert.ToInt32 (obj["reason"]);
		ARENA_CHALLENGE_CANCELLATION_REASON arenaReason;

		// Two explicit codes are checked and everything else falls through: 1000 gives
		// ORGANIZER_DID_CANCEL, 1001 gives ORGANIZER_DID_DISCONNECT, and any other number, for
		// example 0 or 1002, gives ALL_PLAYERS_GONE.
		if (reason == 1000)
			arenaReason = ARENA_CHALLENGE_CANCELLATION_REASON.ARENA_CHALLENGE_CANCELLATION_REASON_ORGANIZER_DID_CANCEL;
		else if (reason == 1001)
			arenaReason = ARENA_CHALLENGE_CANCELLATION_REASON.ARENA_CHALLENGE_CANCELLATION_REASON_ORGANIZER_DID_DISCONNECT;
		else
			arenaReason = ARENA_CHALLENGE_CANCELLATION_REASON.ARENA_CHALLENGE_CANCELLATION_REASON_ALL_PLAYERS_GONE;

		if (ArenaPlayChallengeCancelledEvent != null)
			ArenaPlayChallengeCancelledEvent (challengeId, arenaReason);
	}

	void ArenaPlayChallengeInvitationReceivedFromPlayer (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		// The organizer is parsed first from its own encoded string; the participants follow from
		// the "players" array.
		string organizerJSStr = Convert.ToString (obj["organizer"]);
		BDArenaPlayerData organizerData = new BDArenaPlayerData (organizerJSStr);
		string challengeId = Convert.ToString (obj["challengeId"]);
		string challengeName = Convert.ToString (obj["challengeName"]);
        string param = Convert.ToString(obj["param"]);
        int matchId = Convert.ToInt32 (obj["matchId"]);
		List<object> playersObj = obj["players"] as List<object>;
		
		List<BDArenaPlayerData> list = new List<BDArenaPlayerData>();
		
		foreach (string playerJSStr in playersObj)
		{
			BDArenaPlayerData tmpPlayer = new BDArenaPlayerData(playerJSStr);
			list.Add(tmpPlayer);
		}

		if (ArenaPlayChallengeInvitationReceivedFromPlayerEvent != null)
			ArenaPlayChallengeInvitationReceivedFromPlayerEvent (organizerData, challengeId, challengeName, param, list, matchId);
	}

	void ArenaPlayPlayerLeftChallenge (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int playerAuid = Convert.ToInt32 (obj["playerAuid"]);
		string challengeId = Convert.ToString (obj["challengeId"]);

		if (ArenaPlayPlayerLeftChallengeEvent != null)
			ArenaPlayPlayerLeftChallengeEvent (playerAuid, challengeId);
	}

	void ArenaPlayLeaveChallengeDidFail (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string challengeId = Convert.ToString (obj["challengeId"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaPlayLeaveChallengeDidFailEvent != null)
			ArenaPlayLeaveChallengeDidFailEvent (challengeId, error);
	}

	void ArenaPlayChallengeSuccessfullyLeft (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string challengeId = Convert.ToString (obj["challengeId"]);
		
		if (ArenaPlayChallengeSuccessfullyLeftEvent != null)
			ArenaPlayChallengeSuccessfullyLeftEvent (challengeId);
    }

	void ArenaPlayInvitationToChallengeRefusedByPlayer (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string challengeId = Convert.ToString (obj["challengeId"]);
		int playerAuid = Convert.ToInt32 (obj["playerAuid"]);
		
		if (ArenaPlayInvitationToChallengeRefusedByPlayerEvent != null)
			ArenaPlayInvitationToChallengeRefusedByPlayerEvent (challengeId, playerAuid);
	}

	void ArenaPlayInvitationToChallengeAcceptedByPlayer (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string challengeId = Convert.ToString (obj["challengeId"]);
		int playerAuid = Convert.ToInt32 (obj["playerAuid"]);
		
		if (ArenaPlayInvitationToChallengeAcceptedByPlayerEvent != null)
			ArenaPlayInvitationToChallengeAcceptedByPlayerEvent (challengeId, playerAuid);
	}

	void ArenaPlayInvitationToChallengeSuccessfullyRefused (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string challengeId = Convert.ToString (obj["challengeId"]);
		
		if (ArenaPlayInvitationToChallengeSuccessfullyRefusedEvent != null)
			ArenaPlayInvitationToChallengeSuccessfullyRefusedEvent (challengeId);
	}

	void ArenaPlayInvitationRefusalToChallengeDidFail (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string challengeId = Convert.ToString (obj["challengeId"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaPlayInvitationRefusalToChallengeDidFailEvent != null)
			ArenaPlayInvitationRefusalToChallengeDidFailEvent (challengeId, error);
	}

	void ArenaPlayInvitationToChallengeSuccessfullyAccepted (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string challengeId = Convert.ToString (obj["challengeId"]);
		
		if (ArenaPlayInvitationToChallengeSuccessfullyAcceptedEvent != null)
			ArenaPlayInvitationToChallengeSuccessfullyAcceptedEvent (challengeId);    
	}

	void ArenaPlayInvitationAcceptanceToChallengeDidFail (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string challengeId = Convert.ToString (obj["challengeId"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaPlayInvitationAcceptanceToChallengeDidFailEvent != null)
			ArenaPlayInvitationAcceptanceToChallengeDidFailEvent (challengeId, error);    
	}

	void ArenaPlayReadyToStartChallenge (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string organizerJSStr = Convert.ToString (obj["organizer"]);
		BDArenaPlayerData organizerData = new BDArenaPlayerData (organizerJSStr);
		string challengeId = Convert.ToString (obj["challengeId"]);
		string challengeName = Convert.ToString (obj["challengeName"]);
        string param = Convert.ToString(obj["param"]);
        int matchId = Convert.ToInt32 (obj["matchId"]);
		List<object> playersObj = obj["players"] as List<object>;
		
		List<BDArenaPlayerData> list = new List<BDArenaPlayerData>();
		
		foreach (string playerJSStr in playersObj)
		{
			BDArenaPlayerData tmpPlayer = new BDArenaPlayerData(playerJSStr);
			list.Add(tmpPlayer);
		}

		// The event gets (challengeId, challengeName, matchId, param, list, organizerData), so the
		// organizer moves to the end relative to the invitation event.
		if (ArenaPlayReadyToStartChallengeEvent != null)
			ArenaPlayReadyToStartChallengeEvent (challengeId, challengeName, matchId, param, list, organizerData);
	}

	void ArenaPlayStartChallengeDidFail (string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string challengeId = Convert.ToString (obj["challengeId"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);

		if (ArenaPlayStartChallengeDidFailEvent != null)
			ArenaPlayStartChallengeDidFailEvent (challengeId, error);
    }

	void ArenaPlayStatusReceivedForPlayer(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int auid = Convert.ToInt32 (obj["auid"]);
		int status = Convert.ToInt32 (obj["status"]);
		ARENA_PLAYER_STATUS arenaStatus;
		
		// Same rule as the chat status callback: 0 means not connected and any other code means
		// online.
		if (status == 0)
			arenaStatus = ARENA_PLAYER_STATUS.ARENA_PLAYER_STATUS_NOT_CONNECTED;
		else
			arenaStatus = ARENA_PLAYER_STATUS.ARENA_PLAYER_STATUS_ONLINE;
		
		if (ArenaPlayStatusReceivedForPlayerEvent != null)
			ArenaPlayStatusReceivedForPlayerEvent (auid, arenaStatus);
	}

	/// <summary>
	/// Carries no data; the argument is ignored and only the signal is forwarded.
	/// </summary>
	void ArenaPlayLocalPlayerDidLoginFromDifferentDevice(string empty)
	{
		if (ArenaPlayLocalPlayerDidLoginFromDifferentDeviceEvent != null)
			ArenaPlayLocalPlayerDidLoginFromDifferentDeviceEvent ();
	}

	void ArenaPlayDidRemoveTable(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string tableId = Convert.ToString (obj["tableId"]);
		
		if (ArenaPlayDidRemoveTableEvent != null)
			ArenaPlayDidRemoveTableEvent (tableId);
	}

	// Arena connector leaderboards callbacks
	void ArenaLeaderboardsGetLeaderboardsDidFail(string json)
	{
		BDArenaError error = new BDArenaError(json);
		
		if (ArenaLeaderboardsGetLeaderboardsDidFailEvent != null)
			ArenaLeaderboardsGetLeaderboardsDidFailEvent(error);
	}
	
	void ArenaLeaderboardsGetLeaderboardsSuccessfullyCompleted(string json)
	{
		// Top-level array of encoded leaderboard strings, one BDArenaLeaderboardData per entry, in
		// payload order.
		List<object> leaderboardsArray = Json.Deserialize(json) as List<object>;
		
		List<BDArenaLeaderboardData> leaderboardsList = new List<BDArenaLeaderboardData>();
		
		foreach (string jsStr in leaderboardsArray)
		{
			BDArenaLeaderboardData tmpLeaderboardData = new BDArenaLeaderboardData(jsStr);
			leaderboardsList.Add(tmpLeaderboardData);
		}
		
		if (ArenaLeaderboardsGetLeaderboardsSuccessfullyCompletedEvent != null)
			ArenaLeaderboardsGetLeaderboardsSuccessfullyCompletedEvent (leaderboardsList);
	}	
	
	void ArenaLeaderboardsPostScoreToLeaderboardDidFail(string json)
	{
		// Per-leaderboard failures wrap the id and the nested error string in one object, unlike
		// the list-level failure, which sends bare error JSON.
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int leaderboardId = Convert.ToInt32 (obj["leaderboardId"]);
		string jsStr = Convert.ToString (obj["error"]);
        BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaLeaderboardsPostScoreToLeaderboardDidFailEvent != null)
			ArenaLeaderboardsPostScoreToLeaderboardDidFailEvent(leaderboardId, error);
	}
	
	void ArenaLeaderboardsPostScoreSuccessfullyCompleted(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int leaderboardId = Convert.ToInt32 (obj["leaderboardId"]);
		// The posted score and the resulting new score are separate keys; this class only relays
		// them and does not compare them.
		int postedScore = Convert.ToInt32 (obj["postedScore"]);
		int newScore = Convert.ToInt32 (obj["newScore"]);
		int placement = Convert.ToInt32 (obj["placement"]);
		
		if (ArenaLeaderboardsPostScoreSuccessfullyCompletedEvent != null)
			ArenaLeaderboardsPostScoreSuccessfullyCompletedEvent (leaderboardId, postedScore, newScore, placement);
	}

	void ArenaLeaderboardsSetScoreToLeaderboardDidFail(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int leaderboardId = Convert.ToInt32 (obj["leaderboardId"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaLeaderboardsSetScoreToLeaderboardDidFailEvent != null)
			ArenaLeaderboardsSetScoreToLeaderboardDidFailEvent(leaderboardId, error);
	}
	
	void ArenaLeaderboardsSetScoreSuccessfullyCompleted(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int leaderboardId = Convert.ToInt32 (obj["leaderboardId"]);
		int score = Convert.ToInt32 (obj["score"]);
		int placement = Convert.ToInt32 (obj["placement"]);

		if (ArenaLeaderboardsSetScoreSuccessfullyCompletedEvent != null)
			ArenaLeaderboardsSetScoreSuccessfullyCompletedEvent (leaderboardId, score, placement);
	}

	void ArenaLeaderboardsSetHighscoreToLeaderboardDidFail(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int leaderboardId = Convert.ToInt32 (obj["leaderboardId"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaLeaderboardsSetHighscoreToLeaderboardDidFailEvent != null)
			ArenaLeaderboardsSetHighscoreToLeaderboardDidFailEvent(leaderboardId, error);
	}
	
	void ArenaLeaderboardsSetHighscoreSuccessfullyCompleted(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int leaderboardId = Convert.ToInt32 (obj["leaderboardId"]);
		int score = Convert.ToInt32 (obj["score"]);
		int oldHighscore = Convert.ToInt32 (obj["oldHighscore"]);
		int placement = Convert.ToInt32 (obj["placement"]);
		// didOverwrite comes from the payload, not from comparing score and oldHighscore in this
		// class.
		bool didOverwrite = Convert.ToBoolean (obj["didOverwrite"]);
		
		// Parse order is score, oldHighscore, placement, while the event order is oldHighscore
		// then score; for {"score":90,"oldHighscore":80} subscribers get (id, 80, 90, placement,
		// flag).
		if (ArenaLeaderboardsSetHighscoreSuccessfullyCompletedEvent != null)
			ArenaLeaderboardsSetHighscoreSuccessfullyCompletedEvent (leaderboardId, oldHighscore, score, placement, didOverwrite);
	}

	void ArenaLeaderboardsGetScoreForLeaderboardDidFail(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int leaderboardId = Convert.ToInt32 (obj["leaderboardId"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaLeaderboardsGetScoreForLeaderboardDidFailEvent != null)
			ArenaLeaderboardsGetScoreForLeaderboardDidFailEvent(leaderboardId, error);
	}
	
	void ArenaLeaderboardsGetScoreForLeaderboardSuccessfullyCompleted(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int leaderboardId = Convert.ToInt32 (obj["leaderboardId"]);
		// "scores" must be an array of encoded score strings, each turned into a BDArenaScoreData.
		List<object> scores = obj["scores"] as List<object>;
		
		List<BDArenaScoreData> list = new List<BDArenaScoreData>();
		
		foreach (string jsStr in scores)
		{
			BDArenaScoreData tmpScoreData = new BDArenaScoreData(jsStr);
			list.Add(tmpScoreData);
		}

		if (ArenaLeaderboardsGetScoreForLeaderboardSuccessfullyCompletedEvent != null)
			ArenaLeaderboardsGetScoreForLeaderboardSuccessfullyCompletedEvent (leaderboardId, list);
	}

	void ArenaLeaderboardsGetScoreForPlayerDidFail(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int auid = Convert.ToInt32 (obj["auid"]);
		int leaderboardId = Convert.ToInt32 (obj["leaderboardId"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaLeaderboardsGetScoreForPlayerDidFailEvent != null)
			ArenaLeaderboardsGetScoreForPlayerDidFailEvent(auid, leaderboardId, error);
	}
	
	void ArenaLeaderboardsGetScoreForPlayerSuccessfullyCompleted(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int auid = Convert.ToInt32 (obj["auid"]);
		int score = Convert.ToInt32 (obj["score"]);
		int placement = Convert.ToInt32 (obj["placement"]);
		// The player data nested in a score result follows the same encoded-string rule as the
		// other player fields.
		string playerJSStr = Convert.ToString (obj["playerData"]);
		BDArenaPlayerData playerData = new BDArenaPlayerData(playerJSStr);
		int leaderboardId = Convert.ToInt32 (obj["leaderboardId"]);
		
		if (ArenaLeaderboardsGetScoreForPlayerSuccessfullyCompletedEvent != null)
			ArenaLeaderboardsGetScoreForPlayerSuccessfullyCompletedEvent (auid, score, placement, playerData, leaderboardId);
	}

	// Arena connector achievements callbacks
	void ArenaAchievementsLoadAchievementsDidFail(string json)
	{
		BDArenaError error = new BDArenaError(json);
		
		if (ArenaAchievementsLoadAchievementsDidFailEvent != null)
			ArenaAchievementsLoadAchievementsDidFailEvent(error);
	}

	void ArenaAchievementsLoadAchievementsSuccessfullyCompleted(string json)
	{
		List<object> achievementsArray = Json.Deserialize(json) as List<object>;

		List<BDArenaAchievementData> achievementsList = new List<BDArenaAchievementData>();
		
		foreach (string jsStr in achievementsArray)
		{
			BDArenaAchievementData tmpAchievementData = new BDArenaAchievementData(jsStr);
			achievementsList.Add(tmpAchievementData);
		}
		
		if (ArenaAchievementsLoadAchievementsSuccessfullyCompletedEvent != null)
			ArenaAchievementsLoadAchievementsSuccessfullyCompletedEvent(achievementsList);
	}

	void ArenaAchievementsReportAchievementDidFail(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		int achievementId = Convert.ToInt32 (obj["achievementId"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaAchievementsReportAchievementDidFailEvent != null)
			ArenaAchievementsReportAchievementDidFailEvent(achievementId, error);
	}

	void ArenaAchievementsReportAchievementSuccessfullyCompleted(string json)
	{
		// A successful report sends the achievement JSON as the whole payload, parsed directly by
		// BDArenaAchievementData.
		BDArenaAchievementData ach = new BDArenaAchievementData(json);
		
		if (ArenaAchievementsReportAchievementSuccessfullyCompletedEvent != null)
			ArenaAchievementsReportAchievementSuccessfullyCompletedEvent(ach);
	}

	void ArenaPushRegisterDeviceTokenDidFail(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		// Push failures carry the identifier being acted on plus a nested error string, so
		// subscribers can tell which request failed.
		string regID = Convert.ToString (obj["regID"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaPushRegisterDeviceTokenDidFailEvent != null)
			ArenaPushRegisterDeviceTokenDidFailEvent(regID, error);
	}

	void ArenaPushRegisterDeviceDidSucceed(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string regID = Convert.ToString (obj["regID"]);
		
		if (ArenaPushRegisterDeviceDidSucceedEvent != null)
			ArenaPushRegisterDeviceDidSucceedEvent(regID);
	}

	void ArenaPushSubscriptionToChannelDidFail(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string channelName = Convert.ToString (obj["channelName"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaPushSubscriptionToChannelDidFailEvent != null)
			ArenaPushSubscriptionToChannelDidFailEvent(channelName, error);
	}

	void ArenaPushSubscriptionToChannelDidSucceed(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string channelName = Convert.ToString (obj["channelName"]);
        // A JSON true here means the channel was subscribed before this request; the event still
        // reports success.
        bool alreadySubscribed = Convert.ToBoolean (obj["alreadySubscribed"]);
		
		if (ArenaPushSubscriptionToChannelDidSucceedEvent != null)
			ArenaPushSubscriptionToChannelDidSucceedEvent(channelName, alreadySubscribed);
	}

	void ArenaPushUnsubscriptionFromChannelDidFail(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string channelName = Convert.ToString (obj["channelName"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaPushUnsubscriptionFromChannelDidFailEvent != null)
			ArenaPushUnsubscriptionFromChannelDidFailEvent(channelName, error);
	}

	void ArenaPushUnsubscriptionFromChannelDidSucceed(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string channelName = Convert.ToString (obj["channelName"]);
        // The flag is read from the "didSubscribe" key and passed through unchanged.
        bool didSubscribe = Convert.ToBoolean (obj["didSubscribe"]);
		
		if (ArenaPushUnsubscriptionFromChannelDidSucceedEvent != null)
			ArenaPushUnsubscriptionFromChannelDidSucceedEvent(channelName, didSubscribe);
	}

	void ArenaPushGetSubcriptionsDidFail(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		// Unlike the other bare-error failures, this one wraps the error under an "error" key
		// inside an object.
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaPushGetSubcriptionsDidFailEvent != null)
			ArenaPushGetSubcriptionsDidFailEvent(error);
	}
	
	void ArenaPushGetSubcriptionsDidSucceed(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		List<object> subsObj = obj["channels"] as List<object>;
		
		List<string> subsList = new List<string>();
		
		// Each channel entry must be a JSON string and is copied as is; a non-string entry throws
		// InvalidCastException, and an empty array gives an empty list.
		foreach (string jsStr in subsObj)
		{
			subsList.Add(jsStr);
		}
		
		if (ArenaPushGetSubcriptionsDidSucceedEvent != null)
			ArenaPushGetSubcriptionsDidSucceedEvent(subsList);
	}

	void ArenaPushSendPushToPlayerDidFail(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string pushIdentifier = Convert.ToString (obj["pushIdentifier"]);
		// The target auid arrives as a JSON number and is narrowed to int; the push identifier is
		// kept as text.
		int targetPlayerAuid = Convert.ToInt32 (obj["targetPlayerAuid"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaPushSendPushToPlayerDidFailEvent != null)
			ArenaPushSendPushToPlayerDidFailEvent(pushIdentifier, targetPlayerAuid, error);
	}
	
	void ArenaPushSendPushToPlayerDidSucceed(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string pushIdentifier = Convert.ToString (obj["pushIdentifier"]);
		int targetPlayerAuid = Convert.ToInt32 (obj["targetPlayerAuid"]);
		
		if (ArenaPushSendPushToPlayerDidSucceedEvent != null)
			ArenaPushSendPushToPlayerDidSucceedEvent(pushIdentifier, targetPlayerAuid);
	}

	void ArenaPushSendPushToChannelDidFail(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		// Channel pushes pair the push identifier with the channel name instead of an auid; both
		// are read as strings.
		string pushIdentifier = Convert.ToString (obj["pushIdentifier"]);
		string channelName = Convert.ToString (obj["channelName"]);
		string jsStr = Convert.ToString (obj["error"]);
		BDArenaError error = new BDArenaError (jsStr);
		
		if (ArenaPushSendPushToChannelDidFailEvent != null)
			ArenaPushSendPushToChannelDidFailEvent(pushIdentifier, channelName, error);
	}
	
	void ArenaPushSendPushToChannelDidSucceed(string json)
	{
		Dictionary<string, object> obj = Json.Deserialize(json) as Dictionary<string, object>;
		string pushIdentifier = Convert.ToString (obj["pushIdentifier"]);
		string channelName = Convert.ToString (obj["channelName"]);
		
		if (ArenaPushSendPushToChannelDidSucceedEvent != null)
			ArenaPushSendPushToChannelDidSucceedEvent(pushIdentifier, channelName);
	}
}
