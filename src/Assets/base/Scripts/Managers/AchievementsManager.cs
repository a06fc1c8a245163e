/*
 * Tracks the player's progress on each Achievement value as a fraction from 0 to 1, where 1 means
 * unlocked, and keeps it in the shared static Progress dictionary. Awake fills that dictionary,
 * caches which tier each achievement opens, reads saved values from BetterPrefs and subscribes to
 * match ends. OnMatchEnd then feeds wins, hands, scope and card counts into IncreaseProgressable
 * and UnlockAchievement, which complete a tier at 1 and queue an animated popup. Tiers form chains
 * through AchievementData.lockedBy, and several methods rescale a chain's fractions so every tier
 * reflects the same raw count. When Google Play Games is among the device's social networks,
 * leaderboard scores are sent one at a time with retries, and then remote and local achievement
 * progress are reconciled. The class also acts as a DynamoDB property converter that packs
 * progress into an escaped JSON string and unpacks it again.
 */
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.DocumentModel;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using Daltebex;
using Daltebex.Dynamo;
using UnityEngine;

/// <summary>
/// Singleton MonoBehaviour, reached through the Instance member inherited from BetterMonoBehaviour,
/// that also implements DynamoDB's IPropertyConverter. ToEntry and FromEntry therefore work on
/// whatever Dictionary&lt;Achievement, float&gt; the DynamoDB object persistence layer passes in,
/// not on the static Progress.
/// </summary>
public class AchievementsManager : BetterMonoBehaviour<AchievementsManager>, IPropertyConverter
{
    /// <summary>
    /// Popup widgets are held in pairs: index 0 is the portrait popup and index 1 the landscape
    /// popup. NextPopup rebuilds all seven arrays on each call, so they hold nothing until the
    /// first popup has been prepared.
    /// </summary>
    private UILabel[] popupTitles;
    private UILabel[] popupDescriptions;
    private UILabel[] popupPercents;
    private UILabel[] popupNumbers;
    private UISprite[] popupIcons;
    private UISprite[] popupBars;
    private UISprite[] popupBacks;

    /// <summary>
    /// Parallel queues of leaderboard ids and scores. Index 0 is the request in flight,
    /// OnRequestDone removes it from both lists, and sending continues only while the two lists
    /// have the same length.
    /// </summary>
    private List<string> leaderboardsToSend;

    private List<long> scoresToSend;

    /// <summary>
    /// Failed attempts for the score at the head of the queue; set back to 0 whenever that head is
    /// dropped, whether it succeeded or ran out of attempts.
    /// </summary>
    private int retry;

    /// <summary>
    /// Set at the end of LoadFromDevice. SaveOnDevice writes nothing before then, so a pause or
    /// quit that comes early cannot overwrite stored prefs with the zeros Awake seeds.
    /// </summary>
    private bool loadedFromDevice;

    /// <summary>
    /// Fraction of each achievement's target: 0.4 on a 50-step tier means 20 steps, and 1 means
    /// unlocked. Many methods index it directly, so it must hold a key for every Achievement value,
    /// which Awake ensures.
    /// </summary>
    public static Dictionary<Achievement, float> Progress = new Dictionary<Achievement, float>();

    /// <summary>
    /// Maps an achievement to the achievement whose lockedBy names it, that is, the next tier it
    /// opens, or to null when none does. Awake fills one entry per enum value using CalculateLock.
    /// </summary>
    private static Dictionary<Achievement, Achievement?> locks = new Dictionary<Achievement, Achievement?>();

    /// <summary>
    /// True while an entry from popupsToShow is on screen. ShowPopup starts NextPopup only when
    /// this is false, so unlocks that arrive during a popup wait in the queue.
    /// </summary>
    public static bool ShowingPopup = false;

    /// <summary>
    /// Popup queue. The head stays in the list while it is displayed, and _FillPopup or _AfterPopup
    /// removes it before the next one is shown.
    /// </summary>
    private static List<AchievementData> popupsToShow = new List<AchievementData>();

    /// <summary>
    /// Converts a progress dictionary into a DynamoDB string attribute; any other value type throws
    /// ArgumentOutOfRangeException. The JSON from DBToJSON goes through Common.EscapeJSON and then
    /// has every space removed, and FromEntry undoes the escaping before it parses.
    /// </summary>
    public DynamoDBEntry ToEntry(object value)
    {
        Dictionary<Achievement, float> dictionary = value as Dictionary<Achievement, float>;
        if (dictionary == null)
        {
            throw new ArgumentOutOfRangeException();
        }
        JSONClass jSONClass = DBToJSON(dictionary);
        Primitive result = new Primitive
        {
            Value = Common.EscapeJSON(jSONClass.ToString()).Replace(" ", string.Empty)
        };
        return result;
    }

    /// <summary>
    /// Inverse of ToEntry. It accepts only a Primitive holding a non-empty string, unescapes and
    /// parses it, and rejects any result without a top-level a node. Every failure, including a
    /// parse exception whose message is logged first, surfaces as ArgumentOutOfRangeException, so
    /// callers only have to handle one exception type.
    /// </summary>
    public object FromEntry(DynamoDBEntry entry)
    {
        Primitive primitive = entry as Primitive;
        if (primitive == null || !(primitive.Value is string) || string.IsNullOrEmpty((string)primitive.Value))
        {
            throw new ArgumentOutOfRangeException();
        }
        JSONNode json = null;
        try
        {
            json = JSON.Parse(Common.UnEscapeJSON(primitive.StringValue));
        }
        catch (Exception ex)
        {
            LogError(ex.Message);
            throw new ArgumentOutOfRangeException();
        }
        if (json == null || json["a"] == null)
        {
            throw new ArgumentOutOfRangeException();
        }
        // JSONToDB rebuilds the lower tiers that DBToJSON left out and fills zeros for everything
        // else.
        return JSONToDB(json);
    }

    /// <summary>
    /// Writes only entries worth storing. An achievement is included when its progress is above 0
    /// and no other achievement names it in lockedBy, so a chain is stored through its top started
    /// tier alone. Each entry is a two-element array of the enum value as an int and its fraction,
    /// collected under the key a. GetLock reads the cache built in Awake; before Awake has run,
    /// every entry with progress is written.
    /// </summary>
    public JSONClass DBToJSON(Dictionary<Achievement, float> aData)
    {
        JSONArray jSONArray = new JSONArray();
        foreach (KeyValuePair<Achievement, float> aDatum in aData)
        {
            if (!GetLock(aDatum.Key).HasValue && aDatum.Value > 0f)
            {
                JSONArray jSONArray2 = new JSONArray();
                // Index -1 on a SimpleJSON array appends, so the inner array is [key, value] in
                // that order, and JSONToDB reads it back by position.
                jSONArray2[-1].AsInt = (int)aDatum.Key;
                jSONArray2[-1].AsFloat = aDatum.Value;
                jSONArray[-1] = jSONArray2;
            }
        }
        JSONClass jSONClass = new JSONClass();
        jSONClass["a"] = jSONArray;
        return jSONClass;
    }

    /// <summary>
    /// Builds a complete progress dictionary from the stored form, skipping items that are null or
    /// not exactly two elements long. For each stored achievement it walks the lockedBy chain
    /// downward and gives each lower tier the same raw count rescaled to that tier's own target.
    /// Example: Win100 stored at 0.3 is 30 wins, so Win50 gets 0.3*100/50 = 0.6 and Win10 gets 3,
    /// clamped to 1.
    /// </summary>
    public Dictionary<Achievement, float> JSONToDB(JSONNode json)
    {
        Dictionary<Achievement, float> dictionary = new Dictionary<Achievement, float>();
        if (json["a"] != null && json["a"].AsArray != null)
        {
            JSONArray asArray = json["a"].AsArray;
            foreach (JSONNode item in asArray)
            {
                if (item == null || item.AsArray.Count != 2)
                {
                    continue;
                }
                Achievement key = (Achievement)item.AsArray[0].AsInt;
                float asFloat = item.AsArray[1].AsFloat;
                dictionary[key] = asFloat;
                AchievementData achievementData = new AchievementData(key);
                // number and asFloat stay fixed at the stored achievement's values for the whole
                // walk, so every lower tier is scaled from the same count rather than from its
                // neighbour's clamped value.
                float number = achievementData.number;
                // An exception while walking the chain is logged and ends only this entry's walk;
                // values already written for it stay in the dictionary.
                try
                {
                    while (achievementData.lockedBy.HasValue)
                    {
                        Achievement value = achievementData.lockedBy.Value;
                        AchievementData achievementData2 = new AchievementData(value);
                        // In one-shot chains both targets are -1, so the ratio is 1: an unlocked
                        // Win10Row stored as 1 also marks Win5Row and Win3Row as 1. A lower tier
                        // whose target is 0 is set to 0 rather than divided by.
                        if (achievementData2.number != 0)
                        {
                            dictionary[value] = Mathf.Clamp01(asFloat * (number / (float)achievementData2.number));
                        }
                        else
                        {
                            dictionary[value] = 0f;
                        }
                        achievementData = achievementData2;
                    }
                }
                catch (Exception ex)
                {
                    LogError(ex.Message);
                }
            }
        }
        // Every enum value missing from the stored data gets 0, so the result has a key for each
        // Achievement, as Progress requires.
        Achievement[] array = (Achievement[])Enum.GetValues(typeof(Achievement));
        foreach (Achievement achievement in array)
        {
            if (!dictionary.ContainsKey(achievement))
            {
                dictionary[achievement] = 0f;
            }
        }
        return dictionary;
    }

    /// <summary>
    /// Pure membership test against a fixed list with no state involved. Any value not named in it,
    /// such as Win10, Play5 or the Napola achievements, returns false.
    /// </summary>
    public static bool IsNew(Achievement a)
    {
        return a == Achievement.WinH || a == Achievement.Win500H || a == Achievement.Win1000H || a == Achievement.Win5000H || a == Achievement.Win5Row || a == Achievement.Win10Row || a == Achievement.Win500H || a == Achievement.Scopa || a == Achievement.WinEasy || a == Achievement.WinEasy3 || a == Achievement.WinEasy10 || a == Achievement.WinEasy50 || a == Achievement.WinEasy100 || a == Achievement.WinMedium || a == Achievement.WinMedium3 || a == Achievement.WinMedium10 || a == Achievement.WinMedium50 || a == Achievement.WinMedium100 || a == Achievement.WinHard || a == Achievement.Sette || a == Achievement.Sette100 || a == Achievement.Primiera || a == Achievement.Primiera100 || a == Achievement.Denari || a == Achievement.Denari100 || a == Achievement.Re || a == Achievement.Re100 || a == Achievement.Draw || a == Achievement.Play21 || a == Achievement.Ruffiano || a == Achievement.FollowSocial;
    }

    /// <summary>
    /// The setup order matters. Progress gets a key for every value first, then the locks cache is
    /// built, then LoadFromDevice runs, which needs both, and only then is the match-end handler
    /// subscribed, which starts changing progress.
    /// </summary>
    private void Awake()
    {
        DebugEnabled = false;
        Achievement[] array = (Achievement[])Enum.GetValues(typeof(Achievement));
        foreach (Achievement achievement in array)
        {
            // Progress is static, so keys already present keep their values and only missing ones
            // start at 0.
            if (!Progress.ContainsKey(achievement))
            {
                Progress.Add(achievement, 0f);
            }
            // CalculateLock scans the whole enum and builds an AchievementData for each value.
            // Caching the result here means that scan happens once per achievement instead of on
            // every GetLock call.
            locks[achievement] = CalculateLock(achievement);
        }
        LoadFromDevice();
        MatchManager.OnMatchEnd += OnMatchEnd;
    }

    /// <summary>
    /// Runs the first-time chain readjustment once SyncManager is ready and then attempts the
    /// Google Play Games link as its callback.
    /// </summary>
    public override void OnStart()
    {
        StartCoroutine(CheckNew(false, false, LinkToGPG));
    }

    /// <summary>
    /// Starts the link only while the LinkedToGPG pref is false. _LinkToGPG sets that pref once
    /// Google Plus is found on the device, and after that, calls here do nothing.
    /// </summary>
    public static void LinkToGPG()
    {
        if (!BetterPrefs.GetBool("LinkedToGPG", false))
        {
            Instance.StartCoroutine(Instance._LinkToGPG());
        }
    }

    /// <summary>
    /// Waits one frame at a time until SyncManager.Ready. If the CNA pref is unset, or force is
    /// true, it sets the pref and rescales every progressable chain with Readjust so all tiers of a
    /// chain agree on one count. The spinner is closed and callback invoked in every case, whether
    /// or not any readjusting happened.
    /// </summary>
    private IEnumerator CheckNew(bool hideSpinner, bool force = false, Action callback = null)
    {
        while (!SyncManager.Ready)
        {
            yield return 0;
        }
        if (!BetterPrefs.GetBool("CNA", false) || force)
        {
            BetterPrefs.SetBool("CNA", true, false);
            Readjust(Achievement.Win10, Achievement.Win50, Achievement.Win100, Achievement.Win300);
            Readjust(Achievement.WinH, Achievement.Win10H, Achievement.Win50H, Achievement.Win100H, Achievement.Win500H, Achievement.Win1000H, Achievement.Win5000H);
            Readjust(Achievement.Scopa, Achievement.Scopa10, Achievement.Scopa50, Achievement.Scopa100);
            Readjust(Achievement.WinEasy, Achievement.WinEasy3, Achievement.WinEasy10, Achievement.WinEasy50, Achievement.WinEasy100);
            Readjust(Achievement.WinMedium, Achievement.WinMedium3, Achievement.WinMedium10, Achievement.WinMedium50, Achievement.WinMedium100);
            Readjust(Achievement.WinHard, Achievement.WinHard3, Achievement.WinHard10, Achievement.WinHard50, Achievement.WinHard100);
            Readjust(Achievement.Sette, Achievement.Sette3, Achievement.Sette10, Achievement.Sette50, Achievement.Sette100);
            Readjust(Achievement.Denari, Achievement.Denari3, Achievement.Denari10, Achievement.Denari50, Achievement.Denari100);
            Readjust(Achievement.Primiera, Achievement.Primiera3, Achievement.Primiera10, Achievement.Primiera50, Achievement.Primiera100);
            Readjust(Achievement.Re, Achievement.Re3, Achievement.Re10, Achievement.Re50, Achievement.Re100);
            Readjust(Achievement.Draw, Achievement.Draw10, Achievement.Draw50, Achievement.Draw100);
            Readjust(Achievement.Play10T, Achievement.Play50T, Achievement.Play100T);
            Readjust(Achievement.Win10Multi, Achievement.Win50Multi, Achievement.Win100Multi);
        }
        // This closes the spinner that _LinkToGPG opens under the same id, once MapAchievements
        // has run CheckNew again.
        UIManager.CloseSpinner(UIManager.ACHIEVEMENTS_SPINNER_ID);
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Waits for SyncManager.Ready and then two more seconds of real time, a clock not affected by
    /// Time.timeScale. If Google Plus is not among the device's social networks, nothing happens
    /// and the pref stays false, so a later LinkToGPG call can try again. Otherwise it sets the
    /// pref, shows the spinner, and reaches Map either as the login callback or directly.
    /// </summary>
    private IEnumerator _LinkToGPG()
    {
        while (!SyncManager.Ready)
        {
            yield return 0;
        }
        float t = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - t < 2f)
        {
            yield return 0;
        }
        if (Extension.Contains(SyncManager.SocialNetworksOnDevice, SocialNetwork.GooglePlus))
        {
            BetterPrefs.SetBool("LinkedToGPG", true, true);
            UIManager.OpenSpinner(UIManager.ACHIEVEMENTS_SPINNER_ID, null, "sinc. Google Play Games...");
            if (!GooglePlayGames.IsLoggedIn)
            {
                SocialCommon.GplusLogin(Map, true);
            }
            else
            {
                // Already logged in, so the score upload starts at once with empty strings for
                // Map's three parameters.
                Map(string.Empty, string.Empty, string.Empty);
            }
        }
    }

    /// <summary>
    /// Callback for each GooglePlayGames.SendScore. s is cast to bool, so it must be a boxed bool.
    /// On a failure, the same head item is sent again while ++retry stays below 3. That allows the
    /// first attempt plus two retries, three sends in all, before the item is dropped as if it had
    /// succeeded.
    /// </summary>
    private void OnRequestDone(string reqID, object s)
    {
        bool flag = (bool)s;
        if (!flag)
        {
            if (++retry < 3)
            {
                Instance.Log("fail & retry");
                GooglePlayGames.SendScore(leaderboardsToSend[0], scoresToSend[0], OnRequestDone);
                return;
            }
        }
        Instance.Log("success or too many attemps");
        retry = 0;
        // Both lists are popped together. The next score is sent only while the lists remain the
        // same non-zero length; otherwise the flow moves on to MapAchievements, so achievement
        // mapping follows the last score request.
        if (leaderboardsToSend.Count > 0)
        {
            leaderboardsToSend.RemoveAt(0);
        }
        if (scoresToSend.Count > 0)
        {
            scoresToSend.RemoveAt(0);
        }
        if (leaderboardsToSend.Count > 0 && scoresToSend.Count == leaderboardsToSend.Count)
        {
            Instance.Log("proceed with next one");
            GooglePlayGames.SendScore(leaderboardsToSend[0], scoresToSend[0], OnRequestDone);
        }
        else
        {
            MapAchievements();
        }
    }

    /// <summary>
    /// Collects the scores to upload from LeaderboardsManager.MyScores, adding a leaderboard only
    /// when its key exists and scoreAll is above 0. It sends the first score, and OnRequestDone
    /// sends the rest in order. With nothing to send, it goes straight to MapAchievements.
    /// </summary>
    private void Map(string i, string n, string pi)
    {
        // New lists on each call, so a second Map discards anything still queued from an earlier
        // run.
        leaderboardsToSend = new List<string>();
        scoresToSend = new List<long>();
        if (LeaderboardsManager.MyScores.ContainsKey("Single Player Production") && LeaderboardsManager.MyScores["Single Player Production"].scoreAll > 0)
        {
            leaderboardsToSend.Add("GPG_LEADERBOARD_SINGLE_PLAYER");
            scoresToSend.Add(LeaderboardsManager.MyScores["Single Player Production"].scoreAll);
        }
        if (LeaderboardsManager.MyScores.ContainsKey("Multiplayer Production") && LeaderboardsManager.MyScores["Multiplayer Production"].scoreAll > 0)
        {
            leaderboardsToSend.Add("GPG_LEADERBOARD_MULTIPLAYER");
            scoresToSend.Add(LeaderboardsManager.MyScores["Multiplayer Production"].scoreAll);
        }
        if (LeaderboardsManager.MyScores.ContainsKey("Abbandoni Production") && LeaderboardsManager.MyScores["Abbandoni Production"].scoreAll > 0)
        {
            leaderboardsToSend.Add("GPG_LEADERBOARD_ABBANDONI");
            scoresToSend.Add(LeaderboardsManager.MyScores["Abbandoni Production"].scoreAll);
        }
        if (LeaderboardsManager.MyScores.ContainsKey("n15") && LeaderboardsManager.MyScores["n15"].scoreAll > 0)
        {
            leaderboardsToSend.Add("GPG_LEADERBOARD_N15");
            // The n15 score is not sent as stored. scoreAll is subtracted from
            // DateTime.MaxValue.Ticks and the remaining tick count is converted to whole
            // milliseconds, at 10,000 ticks per millisecond, so a larger scoreAll produces a
            // smaller submitted value.
            List<long> list = scoresToSend;
            DateTime max = DateTime.MaxValue;
            list.Add((long)new TimeSpan(max.Ticks - LeaderboardsManager.MyScores["n15"].scoreAll).TotalMilliseconds);
        }
        // The equal-length check keeps the two lists paired by index before the first send.
        if (leaderboardsToSend.Count > 0 && scoresToSend.Count == leaderboardsToSend.Count)
        {
            Instance.Log("will send " + leaderboardsToSend.Count + " scores");
            GooglePlayGames.SendScore(leaderboardsToSend[0], scoresToSend[0], OnRequestDone);
        }
        else
        {
            MapAchievements();
        }
    }

    /// <summary>
    /// Fetches the remote achievements and reconciles each local one with the remote entry whose id
    /// equals its GPGid; local values with no remote match are left alone. One-shot achievements
    /// are unlocked on whichever side lacks the unlock, and progressable ones move the lower step
    /// count up to the higher one. Afterwards CheckNew runs with force so chains are rescaled
    /// against the merged values. Stats are also sent to storage when SyncManager.LoggedOneSN is
    /// true.
    /// </summary>
    private void MapAchievements()
    {
        Instance.Log("map achievements");
        GooglePlayGames.GetAchievements(delegate (List<GoogleAchievement> gAc)
        {
            Achievement[] array = (Achievement[])Enum.GetValues(typeof(Achievement));
            foreach (Achievement achievement in array)
            {
                if (!Progress.ContainsKey(achievement))
                {
                    continue;
                }
                AchievementData currentAchievementData = new AchievementData(achievement);
                GoogleAchievement googleAchievement = null;
                // Linear search; the first remote entry with a matching id is used.
                foreach (GoogleAchievement item in gAc)
                {
                    if (item.id.Equals(currentAchievementData.GPGid))
                    {
                        googleAchievement = item;
                        break;
                    }
                }
                if (googleAchievement != null)
                {
                    // Chat follows the same rule as the other one-shot achievements: a local 1
                    // pushes an unlock to the remote side, and a remote unlock is copied locally
                    // without a popup.
                    if (achievement == Achievement.Chat)
                    {
                        if (Progress[achievement] == 1f)
                        {
                            GooglePlayGames.UnlockAchievement(googleAchievement.id, null);
                        }
                        else if (googleAchievement.unlocked)
                        {
                            UnlockAchievement(achievement, false);
                        }
                    }
                    else if (currentAchievementData.number > 0)
                    {
                        // Local steps are Progress times the target. For Win50 at 0.4 the local
                        // count is 20: a remote count of 12 gets an increment of RoundToInt(20) -
                        // 12 = 8, while a remote count of 30 pulls local progress up to 30/50 =
                        // 0.6 through UpdateProgressable, which unlocks if the result reaches 1.
                        // Equal counts change nothing.
                        if (Progress[achievement] * (float)currentAchievementData.number > (float)googleAchievement.steps)
                        {
                            GooglePlayGames.IncrementAchievement(googleAchievement.id, Mathf.RoundToInt(Progress[achievement] * (float)currentAchievementData.number) - googleAchievement.steps, null);
                        }
                        else if ((float)googleAchievement.steps > Progress[achievement] * (float)currentAchievementData.number)
                        {
                            UpdateProgressable(achievement, (float)googleAchievement.steps / (float)currentAchievementData.number, false);
                        }
                    }
                    else if (Progress[achievement] == 1f)
                    {
                        GooglePlayGames.UnlockAchievement(googleAchievement.id, null);
                    }
                    else if (googleAchievement.unlocked)
                    {
                        UnlockAchievement(achievement, false);
                    }
                }
            }
            // force is true so the chains are rescaled even though the first CheckNew has already
            // set the CNA pref.
            if (SyncManager.LoggedOneSN)
            {
                StartCoroutine(CheckNew(true, true, SyncManager.SendStatsToStorage));
            }
            else
            {
                StartCoroutine(CheckNew(true, true));
            }
        });
    }

    /// <summary>
    /// Makes every tier of one counter chain agree on a single raw count. It picks the tier whose
    /// Progress times target is largest and rescales the others to that count. For Win10, Win50,
    /// Win100 and Win300 at 1, 0.3, 0.1 and 0, the counts are 10, 15, 10 and 0. Win50 is chosen,
    /// and the others become 1 (15/10 clamped), 0.15 and 0.05. An empty argument list does nothing,
    /// and every argument must be a key of Progress.
    /// </summary>
    private void Readjust(params Achievement[] achs)
    {
        if (achs.Length != 0)
        {
            Achievement achievement = achs[0];
            for (int i = 1; i < achs.Length; i++)
            {
                // Strict greater-than keeps the earliest tier when counts tie.
                if (Progress[achs[i]] * (float)new AchievementData(achs[i]).number > Progress[achievement] * (float)new AchievementData(achievement).number)
                {
                    achievement = achs[i];
                }
            }
            AchievementData achievementData = new AchievementData(achievement);
            for (int j = 0; j < achs.Length; j++)
            {
                if (achs[j] != achievement)
                {
                    Progress[achs[j]] = Mathf.Clamp01(Progress[achievement] * (float)achievementData.number / (float)new AchievementData(achs[j]).number);
                }
            }
        }
    }

    /// <summary>
    /// Reads the cache built in Awake and returns the next tier this achievement opens. It returns
    /// null for a value with no follower, and for every value before Awake has filled the cache.
    /// </summary>
    private static Achievement? GetLock(Achievement achievement)
    {
        if (locks.ContainsKey(achievement))
        {
            return locks[achievement];
        }
        return null;
    }

    /// <summary>
    /// Returns the first enum value, in declaration order, whose AchievementData.lockedBy is the
    /// given achievement, or null if there is none. The HasValue test is needed because
    /// GetValueOrDefault turns a null lockedBy into the enum's zero value, which would otherwise
    /// match whenever the argument is that value.
    /// </summary>
    private static Achievement? CalculateLock(Achievement achievement)
    {
        Achievement[] array = (Achievement[])Enum.GetValues(typeof(Achievement));
        foreach (Achievement achievement2 in array)
        {
            Achievement? lockedBy = new AchievementData(achievement2).lockedBy;
            if (lockedBy.GetValueOrDefault() == achievement && lockedBy.HasValue)
            {
                return achievement2;
            }
        }
        return null;
    }

    /// <summary>
    /// Restores progress saved by SaveOnDevice under keys made of "Achievement" plus the enum name.
    /// It then derives each value that has no saved key from a neighbouring tier. Values are
    /// handled in enum order, so a derived entry reads its neighbour as it stands at that moment,
    /// whether saved or already derived. It ends by setting loadedFromDevice, which enables saving.
    /// </summary>
    private void LoadFromDevice()
    {
        Achievement[] array = (Achievement[])Enum.GetValues(typeof(Achievement));
        foreach (Achievement achievement in array)
        {
            if (BetterPrefs.HasKey("Achievement" + achievement.ToString()))
            {
                Progress[achievement] = BetterPrefs.GetFloat("Achievement" + achievement.ToString(), 0f);
            }
        }
        Achievement[] array2 = (Achievement[])Enum.GetValues(typeof(Achievement));
        foreach (Achievement achievement2 in array2)
        {
            if (BetterPrefs.HasKey("Achievement" + achievement2.ToString()))
            {
                continue;
            }
            // If this tier has a next tier and that tier is unlocked, this one must be too.
            // Otherwise it takes the next tier's raw count rescaled to its own target. Example:
            // Win10 is missing and Win50 is at 0.4, so Win10 gets 0.4/10*50 = 2, clamped to 1.
            Achievement? achievement3 = GetLock(achievement2);
            if (achievement3.HasValue)
            {
                if (Progress[achievement3.Value] >= 1f)
                {
                    Progress[achievement2] = 1f;
                    continue;
                }
                AchievementData achievementData = new AchievementData(achievement3.Value);
                Progress[achievement2] = Mathf.Clamp01(Progress[achievement3.Value] / new AchievementData(achievement2).number * achievementData.number);
                continue;
            }
            AchievementData achievementData2 = new AchievementData(achievement2);
            // The top tier of a chain with nothing saved is derived from the tier below: Win300
            // missing with Win100 at 0.6 gives 0.6/300*100 = 0.2. In one-shot chains both targets
            // are -1, so the value is copied unchanged.
            if (achievementData2.lockedBy.HasValue)
            {
                Achievement? achievement4 = achievementData2.lockedBy;
                AchievementData achievementData3 = new AchievementData(achievement4.Value);
                Progress[achievement2] = Mathf.Clamp01(Progress[achievement4.Value] / achievementData2.number * achievementData3.number);
            }
        }
        loadedFromDevice = true;
    }

    /// <summary>
    /// Writes every Achievement value, so it relies on Progress holding all keys. Nothing is
    /// written until LoadFromDevice has finished.
    /// </summary>
    private void SaveOnDevice()
    {
        if (loadedFromDevice)
        {
            Achievement[] array = (Achievement[])Enum.GetValues(typeof(Achievement));
            foreach (Achievement achievement in array)
            {
                BetterPrefs.SetFloat("Achievement" + achievement.ToString(), Progress[achievement], true);
            }
        }
    }

    private void OnApplicationQuit()
    {
        SaveOnDevice();
    }

    /// <summary>
    /// Pausing saves as well as quitting, so progress is written whenever the application goes to
    /// the background.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            OnApplicationQuit();
        }
    }

    /// <summary>
    /// Match-end handler. winnerTeam is compared with the player's team for the hand-win counters,
    /// and a null winner counts as a draw. The whole-match win is decided separately through
    /// MatchManager.IsMultiMatchOver and Evaluation.GetTotalWinnerTeam. Nothing happens without a
    /// current match, and only the SinglePlayer and MultiPlayer types change any progress.
    /// </summary>
    private void OnMatchEnd(MatchManager.Type matchType, int numberOfPlayers, Team winnerTeam)
    {
        Match currentMatch = MatchManager.CurrentMatch;
        if (currentMatch == null)
        {
            return;
        }
        bool matchOver = MatchManager.IsMultiMatchOver();
        Team team = currentMatch.Me.GetTeam(null);
        Team opponents = null;
        // Opponents are the first team that is not the player's, so with more than two teams only
        // that one is compared for primiera.
        foreach (Team t in currentMatch.Teams)
        {
            if (t != team)
            {
                opponents = t;
                break;
            }
        }
        // A draw, with a null winner, is never a hand win for the player's team.
        bool wonHand = winnerTeam == team;
        bool wonMatch = matchOver && Evaluation.GetTotalWinnerTeam(currentMatch) == team;
        // Primiera is compared by summing the points of each team's Primiera cards; a tie does not
        // count as best.
        int myPrimiera = 0;
        int opponentsPrimiera = 0;
        foreach (Card item in team.Primiera)
        {
            myPrimiera += item.points;
        }
        foreach (Card item2 in opponents.Primiera)
        {
            opponentsPrimiera += item2.points;
        }
        bool bestPrimiera = myPrimiera > opponentsPrimiera;
        // The Denari majority needs more than 5 of the team's Denari cards, so exactly 5 does not
        // count.
        bool denariMajority = team.Denari.Count > 5;
        // Re bello counts only with the ReBello pref on and only in single player.
        bool reBello = BetterPrefs.GetBool("ReBello", false) && matchType == MatchManager.Type.SinglePlayer && team.ReBello;
        bool setteBello = team.SetteBello;
        if (matchType == MatchManager.Type.SinglePlayer || matchType == MatchManager.Type.MultiPlayer)
        {
            if (wonMatch)
            {
                // Each tier of a chain is increased separately by the same amount, and each
                // divides the increase by its own target. One win adds 0.1 to Win10 and 0.02 to
                // Win50, so all tiers follow one count.
                IncreaseProgressable(Achievement.Win10, 1, true);
                IncreaseProgressable(Achievement.Win50, 1, true);
                IncreaseProgressable(Achievement.Win100, 1, true);
                IncreaseProgressable(Achievement.Win300, 1, true);
                if (matchType == MatchManager.Type.SinglePlayer)
                {
                    // AILevel defaults to 1 when unset. Values 0, 1 and 2 feed the easy, medium
                    // and hard chains, and any other value feeds none.
                    int @int = BetterPrefs.GetInt("AILevel", 1);
                    switch (@int)
                    {
                        case 0:
                            IncreaseProgressable(Achievement.WinEasy, 1, true);
                            IncreaseProgressable(Achievement.WinEasy3, 1, true);
                            IncreaseProgressable(Achievement.WinEasy10, 1, true);
                            IncreaseProgressable(Achievement.WinEasy50, 1, true);
                            IncreaseProgressable(Achievement.WinEasy100, 1, true);
                            break;
                        case 1:
                            IncreaseProgressable(Achievement.WinMedium, 1, true);
                            IncreaseProgressable(Achievement.WinMedium3, 1, true);
                            IncreaseProgressable(Achievement.WinMedium10, 1, true);
                            IncreaseProgressable(Achievement.WinMedium50, 1, true);
                            IncreaseProgressable(Achievement.WinMedium100, 1, true);
                            break;
                        case 2:
                            IncreaseProgressable(Achievement.WinHard, 1, true);
                            IncreaseProgressable(Achievement.WinHard3, 1, true);
                            IncreaseProgressable(Achievement.WinHard10, 1, true);
                            IncreaseProgressable(Achievement.WinHard50, 1, true);
                            IncreaseProgressable(Achievement.WinHard100, 1, true);
                            break;
                    }
                }
                else if (matchType == MatchManager.Type.MultiPlayer)
                {
                    IncreaseProgressable(Achievement.Win10Multi, 1, true);
                    IncreaseProgressable(Achievement.Win50Multi, 1, true);
                    IncreaseProgressable(Achievement.Win100Multi, 1, true);
                }
            }
            if (wonHand)
            {
                IncreaseProgressable(Achievement.WinH, 1, true);
                IncreaseProgressable(Achievement.Win10H, 1, true);
                IncreaseProgressable(Achievement.Win50H, 1, true);
                IncreaseProgressable(Achievement.Win100H, 1, true);
                IncreaseProgressable(Achievement.Win500H, 1, true);
                IncreaseProgressable(Achievement.Win1000H, 1, true);
                IncreaseProgressable(Achievement.Win5000H, 1, true);
                // Exact equality, so each streak achievement unlocks only on the call where the
                // streak is exactly 3, 5 or 10. UnlockAchievement also completes a still-locked
                // predecessor, so reaching 5 with Win3Row locked unlocks both.
                if (MatchManager.WinsInARow == 3)
                {
                    UnlockAchievement(Achievement.Win3Row, true);
                }
                else if (MatchManager.WinsInARow == 5)
                {
                    UnlockAchievement(Achievement.Win5Row, true);
                }
                else if (MatchManager.WinsInARow == 10)
                {
                    UnlockAchievement(Achievement.Win10Row, true);
                }
            }
            if (matchOver)
            {
                IncreaseProgressable(Achievement.Play5, 1, true);
                IncreaseProgressable(Achievement.Play50, 1, true);
                IncreaseProgressable(Achievement.Play100, 1, true);
                IncreaseProgressable(Achievement.Play500, 1, true);
                // Play21 needs a single-player match whose selected length is
                // MatchLength.Points21.
                if (matchType == MatchManager.Type.SinglePlayer && MatchManager.SelectedMatchLength == MatchLength.Points21)
                {
                    UnlockAchievement(Achievement.Play21, true);
                }
                // The tournament counters advance only when a tournament of the matching type is
                // active and TournamentsManager.IsRightTime accepts it.
                Tournament activeTournament = TournamentsManager.GetActiveTournament((matchType == MatchManager.Type.SinglePlayer) ? TournamentType.SinglePlayer : TournamentType.Multiplayer);
                if (activeTournament != null && TournamentsManager.IsRightTime(activeTournament))
                {
                    IncreaseProgressable(Achievement.Play10T, 1, true);
                    IncreaseProgressable(Achievement.Play50T, 1, true);
                    IncreaseProgressable(Achievement.Play100T, 1, true);
                }
            }
            // The scope count is added as is to every Scopa tier, including when it is 0.
            IncreaseProgressable(Achievement.Scopa, team.Scope.Count, true);
            IncreaseProgressable(Achievement.Scopa10, team.Scope.Count, true);
            IncreaseProgressable(Achievement.Scopa50, team.Scope.Count, true);
            IncreaseProgressable(Achievement.Scopa100, team.Scope.Count, true);
            if (denariMajority)
            {
                IncreaseProgressable(Achievement.Denari, 1, true);
                IncreaseProgressable(Achievement.Denari3, 1, true);
                IncreaseProgressable(Achievement.Denari10, 1, true);
                IncreaseProgressable(Achievement.Denari50, 1, true);
                IncreaseProgressable(Achievement.Denari100, 1, true);
            }
            if (setteBello)
            {
                IncreaseProgressable(Achievement.Sette, 1, true);
                IncreaseProgressable(Achievement.Sette3, 1, true);
                IncreaseProgressable(Achievement.Sette10, 1, true);
                IncreaseProgressable(Achievement.Sette50, 1, true);
                IncreaseProgressable(Achievement.Sette100, 1, true);
            }
            if (bestPrimiera)
            {
                IncreaseProgressable(Achievement.Primiera, 1, true);
                IncreaseProgressable(Achievement.Primiera3, 1, true);
                IncreaseProgressable(Achievement.Primiera10, 1, true);
                IncreaseProgressable(Achievement.Primiera50, 1, true);
                IncreaseProgressable(Achievement.Primiera100, 1, true);
            }
            if (reBello)
            {
                IncreaseProgressable(Achievement.Re, 1, true);
                IncreaseProgressable(Achievement.Re3, 1, true);
                IncreaseProgressable(Achievement.Re10, 1, true);
                IncreaseProgressable(Achievement.Re50, 1, true);
                IncreaseProgressable(Achievement.Re100, 1, true);
            }
            // Napola needs the Napola pref and single player. A count of 5 or more unlocks Napola5
            // with a popup and the lower two without one, and 4 unlocks Napola4 and Napola3. These
            // three tiers have no lockedBy, so the lower ones are unlocked here explicitly rather
            // than by UnlockAchievement's recursion.
            if (BetterPrefs.GetBool("Napola", false) && matchType == MatchManager.Type.SinglePlayer && team.Napola.Count > 0)
            {
                if (team.Napola.Count >= 5)
                {
                    UnlockAchievement(Achievement.Napola5, true);
                    UnlockAchievement(Achievement.Napola4, false);
                    UnlockAchievement(Achievement.Napola3, false);
                }
                else if (team.Napola.Count == 4)
                {
                    UnlockAchievement(Achievement.Napola4, true);
                    UnlockAchievement(Achievement.Napola3, false);
                }
                else if (team.Napola.Count == 3)
                {
                    UnlockAchievement(Achievement.Napola3, true);
                }
            }
            // Napoleone requires the team's Denari count to be exactly 10.
            if (team.Denari.Count == 10)
            {
                UnlockAchievement(Achievement.Napoleone, true);
            }
            if (winnerTeam == null)
            {
                IncreaseProgressable(Achievement.Draw, 1, true);
                IncreaseProgressable(Achievement.Draw10, 1, true);
                IncreaseProgressable(Achievement.Draw50, 1, true);
                IncreaseProgressable(Achievement.Draw100, 1, true);
            }
            // Both checks run, so five or more scope unlock Scopa3H and then Scopa5H, each call
            // asking for its own popup.
            if (team.Scope.Count >= 3)
            {
                UnlockAchievement(Achievement.Scopa3H, true);
            }
            if (team.Scope.Count >= 5)
            {
                UnlockAchievement(Achievement.Scopa5H, true);
            }
        }
    }

    /// <summary>
    /// An achievement with no predecessor is always visible; otherwise it appears once the
    /// predecessor's progress reaches 1.
    /// </summary>
    public static bool IsVisible(Achievement a)
    {
        AchievementData achievementData = new AchievementData(a);
        if (!achievementData.lockedBy.HasValue)
        {
            return true;
        }
        return Progress[achievementData.lockedBy.Value] >= 1f;
    }

    /// <summary>
    /// Ignores one-shot achievements, whose number is -1. With Google Plus on the device, the
    /// increment is also sent to Google Play Games and the local popup is suppressed. The local
    /// fraction grows by increase/number: Scopa10 at 0.9 plus 2 scope gives 0.9 + 0.2 = 1.1, which
    /// UpdateProgressable clamps to 1 and unlocks.
    /// </summary>
    public void IncreaseProgressable(Achievement achievement, int increase, bool showPopup)
    {
        AchievementData achievementData = new AchievementData(achievement);
        if (achievementData.number != -1)
        {
            if (Extension.Contains(SyncManager.SocialNetworksOnDevice, SocialNetwork.GooglePlus))
            {
                GooglePlayGames.IncrementAchievement(new AchievementData(achievement).GPGid, increase, null);
                showPopup = false;
            }
            // The remote increment has already been sent by this point; only the local update
            // depends on the key being in Progress.
            if (Progress.ContainsKey(achievement))
            {
                UpdateProgressable(achievement, Progress[achievement] + (float)increase / (float)achievementData.number, showPopup);
            }
        }
    }

    /// <summary>
    /// Sets a progressable achievement's fraction, clamped to 0..1. If the achievement is already
    /// unlocked, the new value is ignored. In that case, with Google Plus on the device, the unlock
    /// and the reveal of the next tier are sent to Google Play Games again.
    /// </summary>
    public void UpdateProgressable(Achievement achievement, float newValue, bool showPopup)
    {
        if (!Progress.ContainsKey(achievement))
        {
            return;
        }
        bool flag = Progress[achievement] < 1f;
        if (!flag)
        {
            if (Extension.Contains(SyncManager.SocialNetworksOnDevice, SocialNetwork.GooglePlus))
            {
                GooglePlayGames.UnlockAchievement(new AchievementData(achievement).GPGid, null);
                Achievement? achievement2 = GetLock(achievement);
                if (achievement2.HasValue)
                {
                    GooglePlayGames.RevealAchievement(new AchievementData(achievement2.Value).GPGid, null);
                }
            }
            return;
        }
        newValue = Mathf.Clamp01(newValue);
        if (newValue >= 1f)
        {
            Progress[achievement] = 0f;
            UnlockAchievement(achievement, showPopup);
        }
        else
        {
            Progress[achievement] = newValue;
        }
    }

    /// <summary>
    /// With Google Plus on the device, the remote unlock and the reveal of the next tier are sent
    /// on every call, even for an achievement already unlocked locally, and the local popup is
    /// suppressed. Locally, the method stops if progress is already 1. Otherwise it logs an
    /// analytics event, completes a still-locked predecessor, stores 1 and optionally queues the
    /// popup.
    /// </summary>
    public static void UnlockAchievement(Achievement achievement, bool showPopup)
    {
        if (!Progress.ContainsKey(achievement))
        {
            return;
        }
        if (Extension.Contains(SyncManager.SocialNetworksOnDevice, SocialNetwork.GooglePlus))
        {
            GooglePlayGames.UnlockAchievement(new AchievementData(achievement).GPGid, null);
            Achievement? achievement2 = GetLock(achievement);
            if (achievement2.HasValue)
            {
                GooglePlayGames.RevealAchievement(new AchievementData(achievement2.Value).GPGid, null);
            }
            showPopup = false;
        }
        if (Progress[achievement] >= 1f)
        {
            return;
        }
        Anal.LogEvent("Achievement", "Unlocked", achievement.ToString(), 0L);
        AchievementData achievementData = new AchievementData(achievement);
        // Recursive: the predecessor's own unlock completes its predecessor in turn, each without
        // a popup, so the whole chain below ends at 1 before this tier is set.
        if (achievementData.lockedBy.HasValue)
        {
            Achievement? lockedBy;
            if (Progress[achievementData.lockedBy.Value] < 1f)
            {
                lockedBy = achievementData.lockedBy;
                UnlockAchievement(lockedBy.Value, false);
            }
        }
        Progress[achievement] = 1f;
        if (showPopup)
        {
            ShowPopup(achievement);
        }
    }

    /// <summary>
    /// Queues the achievement's data through Extensions.AddOnce and starts the display only when
    /// nothing is showing. Otherwise the running popup picks up the entry when it finishes.
    /// </summary>
    private static void ShowPopup(Achievement achievement)
    {
        Extensions.AddOnce(popupsToShow, new AchievementData(achievement));
        if (!ShowingPopup)
        {
            Instance.NextPopup();
        }
    }

    /// <summary>
    /// Looks up the popup widgets of both orientations again on every call. If the queue has an
    /// entry, it fills both orientations with the head's data at zero progress, plays tween group
    /// 9000 with the unlock sound, and starts _FillPopup. With an empty queue, it only clears
    /// ShowingPopup. The head is not removed here.
    /// </summary>
    private void NextPopup()
    {
        popupTitles = new UILabel[2];
        popupNumbers = new UILabel[2];
        popupDescriptions = new UILabel[2];
        popupPercents = new UILabel[2];
        popupIcons = new UISprite[2];
        popupBars = new UISprite[2];
        popupBacks = new UISprite[2];
        Transform transform = UIElements.Popups.Find(UIElements.Portrait).Find("Achievement");
        Transform transform2 = transform.Find("Element");
        popupTitles[0] = transform2.Find("Title").GetComponent<UILabel>();
        popupDescriptions[0] = transform2.Find("Description").GetComponent<UILabel>();
        popupPercents[0] = transform2.Find("Progress").Find("Percent").GetComponent<UILabel>();
        popupIcons[0] = transform2.Find("Icon").GetComponent<UISprite>();
        popupNumbers[0] = popupIcons[0].transform.GetChild(0).GetComponent<UILabel>();
        popupBars[0] = transform2.Find("Progress").GetComponent<UISprite>();
        popupBacks[0] = transform2.Find("Back").GetComponent<UISprite>();
        transform = UIElements.Popups.Find(UIElements.Landscape).Find("Achievement");
        transform2 = transform.Find("Element");
        popupTitles[1] = transform2.Find("Title").GetComponent<UILabel>();
        popupDescriptions[1] = transform2.Find("Description").GetComponent<UILabel>();
        popupPercents[1] = transform2.Find("Progress").Find("Percent").GetComponent<UILabel>();
        popupIcons[1] = transform2.Find("Icon").GetComponent<UISprite>();
        popupNumbers[1] = popupIcons[1].transform.GetChild(0).GetComponent<UILabel>();
        popupBars[1] = transform2.Find("Progress").GetComponent<UISprite>();
        popupBacks[1] = transform2.Find("Back").GetComponent<UISprite>();
        // transform now points at the landscape popup, so this resets that popup's Title element
        // for group 9000 before that group's tween is played.
        UIManager.ResetElement(transform.Find("Title"), new int[1] { 9000 });
        if (popupsToShow.Count > 0)
        {
            ShowingPopup = true;
            AchievementData achievementData = popupsToShow[0];
            for (int i = 0; i < 2; i++)
            {
                popupBars[i].fillAmount = 0f;
                popupBars[i].spriteName = "caricamento";
                popupDescriptions[i].text = achievementData.description;
                popupIcons[i].spriteName = achievementData.spriteName;
                // One-shot achievements have number -1, so their badge number is left blank.
                popupNumbers[i].text = ((achievementData.number > 0) ? achievementData.number.ToString() : string.Empty);
                popupPercents[i].text = "0%";
                popupPercents[i].color = new Color(0.14117648f, 0.24313726f, 0.023529412f);
                popupTitles[i].text = achievementData.title;
                popupBacks[i].color = new Color(0.9372549f, 0.9372549f, 0.9372549f);
            }
            UIElements.PopupsTween.tweenGroup = 9000;
            SoundManager.AchievementUnlocked();
            UIElements.PopupsTween.Play(true);
            StartCoroutine(_FillPopup());
        }
        else
        {
            ShowingPopup = false;
        }
    }

    /// <summary>
    /// Plays tween group 9001 and runs the same fill animation as NextPopup. It changes no text, so
    /// it relies on NextPopup having already cached and filled the widgets.
    /// </summary>
    public void FillPopup()
    {
        UIElements.PopupsTween.tweenGroup = 9001;
        UIElements.PopupsTween.Play(true);
        StartCoroutine(_FillPopup());
    }

    /// <summary>
    /// Animates both popup bars after a half-second wait. The fill grows by 0.05 per frame, about
    /// twenty frames to 100%, and the percent label is rounded from the fill. The bar then switches
    /// to its completed sprite and colours and bounces in scale from 1 to 1.2 to 0.9 to 1 over
    /// three 0.15-second phases. After 1.7 more seconds, the shown entry is dequeued and the next
    /// popup starts, or ShowingPopup is cleared.
    /// </summary>
    private IEnumerator _FillPopup()
    {
        float tt = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - tt < 0.5f)
        {
            yield return 0;
        }
        float v = 0f;
        float step = 0.05f;
        while (v < 1f)
        {
            // The last step snaps to exactly 1, so the loop ends with a full bar and a 100% label
            // despite float rounding.
            if (v + step < 1f)
            {
                v += step;
            }
            else
            {
                v = 1f;
            }
            for (int i = 0; i < 2; i++)
            {
                popupBars[i].fillAmount = v;
                popupPercents[i].text = Mathf.RoundToInt(v * 100f).ToString() + "%";
            }
            yield return 0;
        }
        for (int i = 0; i < 2; i++)
        {
            popupBars[i].spriteName = "caricamento_completo";
            popupPercents[i].color = Color.white;
            popupBacks[i].color = new Color(0.92156863f, 0.9254902f, 0.654902f);
        }
        float t = 0f;
        while (t < 1f)
        {
            // Each phase advances by frame time, so it lasts about 0.15 s whatever the frame rate.
            // t can overshoot 1 on the last frame, and Vector3.Lerp clamps it.
            t += Time.deltaTime / 0.15f;
            for (int i = 0; i < 2; i++)
            {
                popupBars[i].transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(1.2f, 1.2f, 1f), t);
            }
            yield return 0;
        }
        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / 0.15f;
            for (int i = 0; i < 2; i++)
            {
                popupBars[i].transform.localScale = Vector3.Lerp(new Vector3(1.2f, 1.2f, 1f), new Vector3(0.9f, 0.9f, 1f), t);
            }
            yield return 0;
        }
        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / 0.15f;
            for (int i = 0; i < 2; i++)
            {
                popupBars[i].transform.localScale = Vector3.Lerp(new Vector3(0.9f, 0.9f, 1f), Vector3.one, t);
            }
            yield return 0;
        }
        for (int i = 0; i < 2; i++)
        {
            popupBars[i].transform.localScale = Vector3.one;
        }
        // The waits use Time.timeSinceLevelLoad, which follows the game clock and restarts when a
        // scene loads.
        float tt2 = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - tt2 < 1.7f)
        {
            yield return 0;
        }
        if (popupsToShow.Count > 0)
        {
            popupsToShow.RemoveAt(0);
        }
        if (popupsToShow.Count > 0)
        {
            NextPopup();
        }
        else
        {
            ShowingPopup = false;
        }
    }

    /// <summary>
    /// Waits half a second and then advances the queue the same way the end of _FillPopup does: it
    /// removes the current head and shows the next entry, or clears ShowingPopup.
    /// </summary>
    public void AfterPopup()
    {
        StartCoroutine(_AfterPopup());
    }

    private IEnumerator _AfterPopup()
    {
        float tt = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - tt < 0.5f)
        {
            // Resumes at the end of each frame until the half second has passed.
            yield return new WaitForEndOfFrame();
        }
        if (popupsToShow.Count > 0)
        {
            popupsToShow.RemoveAt(0);
        }
        if (popupsToShow.Count > 0)
        {
            NextPopup();
        }
        else
        {
            ShowingPopup = false;
        }
    }

    /// <summary>
    /// Fixed definition of one achievement, built from a switch on its enum value. It holds the
    /// popup texts and icon, the Google Play Games id, the target count and the predecessor tier.
    /// number -1 marks a one-shot achievement that is only unlocked, never counted. An enum value
    /// with no case keeps -1 and null texts and lockedBy. Each construction builds a new object,
    /// and the manager creates them wherever it needs one.
    /// </summary>
    public class AchievementData
    {
        public string title;

        public string description;

        public string spriteName;

        public EventDelegate onClick;

        /// <summary>
        /// Tier that must be completed before this one is visible; UnlockAchievement completes it
        /// first. The manager's locks dictionary caches the reverse link.
        /// </summary>
        public Achievement? lockedBy;

        /// <summary>
        /// Target count for progressable tiers; Progress stores count divided by this. The default
        /// of -1 means one-shot.
        /// </summary>
        public int number = -1;

        /// <summary>
        /// Passed unchanged to the GooglePlayGames calls and matched against remote achievement ids
        /// in MapAchievements.
        /// </summary>
        public string GPGid;

        public AchievementData(Achievement a)
        {
            switch (a)
            {
                // Each counter family is a chain: the first tier has no lockedBy and each higher
                // tier names the one below. Readjust, JSONToDB and LoadFromDevice all rely on
                // these links.
                case Achievement.Win10:
                    title = "NOVELLINO";
                    number = 10;
                    description = "VINCI " + number + " PARTITE";
                    spriteName = "vinci_n_partite";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_WIN10";
                    break;
                case Achievement.Win50:
                    title = "ABILE";
                    number = 50;
                    description = "VINCI " + number + " PARTITE";
                    spriteName = "vinci_n_partite";
                    onClick = null;
                    lockedBy = Achievement.Win10;
                    GPGid = "GPG_ACHIEVEMENT_WIN50";
                    break;
                case Achievement.Win100:
                    title = "ESPERTO";
                    number = 100;
                    description = "VINCI " + number + " PARTITE";
                    spriteName = "vinci_n_partite";
                    onClick = null;
                    lockedBy = Achievement.Win50;
                    GPGid = "GPG_ACHIEVEMENT_WIN100";
                    break;
                case Achievement.Win300:
                    title = "PROFESSIONISTA";
                    number = 300;
                    description = "VINCI " + number + " PARTITE";
                    spriteName = "vinci_n_partite";
                    onClick = null;
                    lockedBy = Achievement.Win100;
                    GPGid = "GPG_ACHIEVEMENT_WIN300";
                    break;
                case Achievement.WinH:
                    title = "MATRICOLA";
                    description = "VINCI UNA MANO";
                    spriteName = "vinci_n_mani";
                    number = 1;
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_WINH";
                    break;
                case Achievement.Win10H:
                    title = "STUDENTE";
                    number = 10;
                    description = "VINCI " + number + " MANI";
                    spriteName = "vinci_n_mani";
                    onClick = null;
                    lockedBy = Achievement.WinH;
                    GPGid = "GPG_ACHIEVEMENT_WIN10H";
                    break;
                case Achievement.Win50H:
                    title = "UNIVERSITARIO";
                    number = 50;
                    description = "VINCI " + number + " MANI";
                    spriteName = "vinci_n_mani";
                    onClick = null;
                    lockedBy = Achievement.Win10H;
                    GPGid = "GPG_ACHIEVEMENT_WIN50H";
                    break;
                case Achievement.Win100H:
                    title = "DOTTORANDO";
                    number = 100;
                    description = "VINCI " + number + " MANI";
                    spriteName = "vinci_n_mani";
                    onClick = null;
                    lockedBy = Achievement.Win50H;
                    GPGid = "GPG_ACHIEVEMENT_WIN100H";
                    break;
                case Achievement.Win500H:
                    title = "PROFESSORE";
                    number = 500;
                    description = "VINCI " + number + " MANI";
                    spriteName = "vinci_n_mani";
                    onClick = null;
                    lockedBy = Achievement.Win100H;
                    GPGid = "GPG_ACHIEVEMENT_WIN500H";
                    break;
                case Achievement.Win1000H:
                    title = "RETTORE";
                    number = 1000;
                    description = "VINCI " + number + " MANI";
                    spriteName = "vinci_n_mani";
                    onClick = null;
                    lockedBy = Achievement.Win500H;
                    GPGid = "GPG_ACHIEVEMENT_WIN1000H";
                    break;
                case Achievement.Win5000H:
                    title = "GENIO";
                    number = 5000;
                    description = "VINCI " + number + " MANI";
                    spriteName = "vinci_n_mani";
                    onClick = null;
                    lockedBy = Achievement.Win1000H;
                    GPGid = "GPG_ACHIEVEMENT_WIN5000H";
                    break;
                // The row tiers also form a chain, but with number -1, so OnMatchEnd unlocks them
                // rather than counting them.
                case Achievement.Win3Row:
                    title = "FURIA";
                    description = "VINCI 3 MANI\nCONSECUTIVE";
                    spriteName = "vinci_3_mani";
                    number = -1;
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_WIN3ROW";
                    break;
                case Achievement.Win5Row:
                    title = "FURIA II";
                    description = "VINCI 5 MANI\nCONSECUTIVE";
                    spriteName = "vinci_5_mani";
                    number = -1;
                    onClick = null;
                    lockedBy = Achievement.Win3Row;
                    GPGid = "GPG_ACHIEVEMENT_WIN5ROW";
                    break;
                case Achievement.Win10Row:
                    title = "FURIA III";
                    description = "VINCI 10 MANI\nCONSECUTIVE";
                    spriteName = "vinci_10_mani";
                    number = -1;
                    onClick = null;
                    lockedBy = Achievement.Win5Row;
                    GPGid = "GPG_ACHIEVEMENT_WIN10ROW";
                    break;
                case Achievement.Play5:
                    title = "APPASSIONATO";
                    number = 5;
                    description = "GIOCA " + number + " PARTITE";
                    spriteName = "gioca_n_volte";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_PLAY5";
                    break;
                case Achievement.Play50:
                    title = "APPASSIONATO II";
                    number = 50;
                    description = "GIOCA " + number + " PARTITE";
                    spriteName = "gioca_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Play5;
                    GPGid = "GPG_ACHIEVEMENT_PLAY50";
                    break;
                case Achievement.Play100:
                    title = "APPASSIONATO III";
                    number = 100;
                    description = "GIOCA " + number + " PARTITE";
                    spriteName = "gioca_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Play50;
                    GPGid = "GPG_ACHIEVEMENT_PLAY100";
                    break;
                case Achievement.Play500:
                    title = "APPASSIONATO IV";
                    number = 500;
                    description = "GIOCA " + number + " PARTITE";
                    spriteName = "gioca_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Play100;
                    GPGid = "GPG_ACHIEVEMENT_PLAY500";
                    break;
                case Achievement.Scopa:
                    title = "SCOPA";
                    number = 1;
                    description = "FAI SCOPA UNA VOLTA";
                    spriteName = "scopa_n_volte_tot";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_SCOPA";
                    break;
                case Achievement.Scopa10:
                    title = "SCOPA II";
                    number = 10;
                    description = "FAI SCOPA " + number + " VOLTE";
                    spriteName = "scopa_n_volte_tot";
                    onClick = null;
                    lockedBy = Achievement.Scopa;
                    GPGid = "GPG_ACHIEVEMENT_SCOPA10";
                    break;
                case Achievement.Scopa50:
                    title = "SCOPA III";
                    number = 50;
                    description = "FAI SCOPA " + number + " VOLTE";
                    spriteName = "scopa_n_volte_tot";
                    onClick = null;
                    lockedBy = Achievement.Scopa10;
                    GPGid = "GPG_ACHIEVEMENT_SCOPA50";
                    break;
                case Achievement.Scopa100:
                    title = "SCOPA IV";
                    number = 100;
                    description = "FAI SCOPA " + number + " VOLTE";
                    spriteName = "scopa_n_volte_tot";
                    onClick = null;
                    lockedBy = Achievement.Scopa50;
                    GPGid = "GPG_ACHIEVEMENT_SCOPA100";
                    break;
                case Achievement.Scopa3H:
                    title = "COLPACCIO";
                    number = -1;
                    description = "FAI SCOPA 3 VOLTE\nIN UNA MANO";
                    spriteName = "scopa_3";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_SCOPA3H";
                    break;
                case Achievement.Scopa5H:
                    title = "COLPACCIO II";
                    number = -1;
                    description = "FAI SCOPA 5 VOLTE\nIN UNA MANO";
                    spriteName = "scopa_5";
                    onClick = null;
                    lockedBy = Achievement.Scopa3H;
                    GPGid = "GPG_ACHIEVEMENT_SCOPA5H";
                    break;
                case Achievement.WinEasy:
                    title = "VINCI FACILE";
                    number = 1;
                    description = "VINCI UNA PARTITA\nCONTRO FACILE";
                    spriteName = "vinci_facile_n_volte";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_WINEASY";
                    break;
                case Achievement.WinEasy3:
                    title = "VINCI FACILE II";
                    number = 3;
                    description = "VINCI " + number + " PARTITE\nCONTRO FACILE";
                    spriteName = "vinci_facile_n_volte";
                    onClick = null;
                    lockedBy = Achievement.WinEasy;
                    GPGid = "GPG_ACHIEVEMENT_WINEASY3";
                    break;
                case Achievement.WinEasy10:
                    title = "VINCI FACILE III";
                    number = 10;
                    description = "VINCI " + number + " PARTITE\nCONTRO FACILE";
                    spriteName = "vinci_facile_n_volte";
                    onClick = null;
                    lockedBy = Achievement.WinEasy3;
                    GPGid = "GPG_ACHIEVEMENT_WINEASY10";
                    break;
                case Achievement.WinEasy50:
                    title = "VINCI FACILE IV";
                    number = 50;
                    description = "VINCI " + number + " PARTITE\nCONTRO FACILE";
                    spriteName = "vinci_facile_n_volte";
                    onClick = null;
                    lockedBy = Achievement.WinEasy10;
                    GPGid = "GPG_ACHIEVEMENT_WINEASY50";
                    break;
                case Achievement.WinEasy100:
                    title = "VINCI FACILE V";
                    number = 100;
                    description = "VINCI " + number + " PARTITE\nCONTRO FACILE";
                    spriteName = "vinci_facile_n_volte";
                    onClick = null;
                    lockedBy = Achievement.WinEasy50;
                    GPGid = "GPG_ACHIEVEMENT_WINEASY100";
                    break;
                case Achievement.WinMedium:
                    title = "MEDIANO";
                    number = 1;
                    description = "VINCI UNA PARTITA\nCONTRO MEDIO";
                    spriteName = "vinci_medio_n_volte";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_WINMEDIUM";
                    break;
                case Achievement.WinMedium3:
                    title = "MEDIANO II";
                    number = 3;
                    description = "VINCI " + number + " PARTITE\nCONTRO MEDIO";
                    spriteName = "vinci_medio_n_volte";
                    onClick = null;
                    lockedBy = Achievement.WinMedium;
                    GPGid = "GPG_ACHIEVEMENT_WINMEDIUM3";
                    break;
                case Achievement.WinMedium10:
                    title = "MEDIANO III";
                    number = 10;
                    description = "VINCI " + number + " PARTITE\nCONTRO MEDIO";
                    spriteName = "vinci_medio_n_volte";
                    onClick = null;
                    lockedBy = Achievement.WinMedium3;
                    GPGid = "GPG_ACHIEVEMENT_WINMEDIUM10";
                    break;
                case Achievement.WinMedium50:
                    title = "MEDIANO IV";
                    number = 50;
                    description = "VINCI " + number + " PARTITE\nCONTRO MEDIO";
                    spriteName = "vinci_medio_n_volte";
                    onClick = null;
                    lockedBy = Achievement.WinMedium10;
                    GPGid = "GPG_ACHIEVEMENT_WINMEDIUM50";
                    break;
                case Achievement.WinMedium100:
                    title = "MEDIANO V";
                    number = 100;
                    description = "VINCI " + number + " PARTITE\nCONTRO MEDIO";
                    spriteName = "vinci_medio_n_volte";
                    onClick = null;
                    lockedBy = Achievement.WinMedium50;
                    GPGid = "GPG_ACHIEVEMENT_WINMEDIUM100";
                    break;
                case Achievement.WinHard:
                    title = "INVINCIBILE";
                    number = 1;
                    description = "VINCI UNA PARTITA\nCONTRO DIFFICILE";
                    spriteName = "vinci_difficile_n_volte";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_WINHARD";
                    break;
                case Achievement.WinHard3:
                    title = "INVINCIBILE II";
                    number = 3;
                    description = "VINCI " + number + " PARTITE\nCONTRO DIFFICILE";
                    spriteName = "vinci_difficile_n_volte";
                    onClick = null;
                    lockedBy = Achievement.WinHard;
                    GPGid = "GPG_ACHIEVEMENT_WINHARD3";
                    break;
                case Achievement.WinHard10:
                    title = "INVINCIBILE III";
                    number = 10;
                    description = "VINCI " + number + " PARTITE\nCONTRO DIFFICILE";
                    spriteName = "vinci_difficile_n_volte";
                    onClick = null;
                    lockedBy = Achievement.WinHard3;
                    GPGid = "GPG_ACHIEVEMENT_WINHARD10";
                    break;
                case Achievement.WinHard50:
                    title = "INVINCIBILE IV";
                    number = 50;
                    description = "VINCI " + number + " PARTITE\nCONTRO DIFFICILE";
                    spriteName = "vinci_difficile_n_volte";
                    onClick = null;
                    lockedBy = Achievement.WinHard10;
                    GPGid = "GPG_ACHIEVEMENT_WINHARD50";
                    break;
                case Achievement.WinHard100:
                    title = "INVINCIBILE V";
                    number = 100;
                    description = "VINCI " + number + " PARTITE\nCONTRO DIFFICILE";
                    spriteName = "vinci_difficile_n_volte";
                    onClick = null;
                    lockedBy = Achievement.WinHard50;
                    GPGid = "GPG_ACHIEVEMENT_WINHARD100";
                    break;
                case Achievement.Sette:
                    title = "SETTEBELLO";
                    number = 1;
                    description = "VINCI SETTEBELLO UNA VOLTA";
                    spriteName = "vinci_settebello_n_volte";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_SETTE";
                    break;
                case Achievement.Sette3:
                    title = "SETTEBELLO II";
                    number = 3;
                    description = "VINCI SETTEBELLO " + number + " VOLTE";
                    spriteName = "vinci_settebello_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Sette;
                    GPGid = "GPG_ACHIEVEMENT_SETTE3";
                    break;
                case Achievement.Sette10:
                    title = "SETTEBELLO III";
                    number = 10;
                    description = "VINCI SETTEBELLO " + number + " VOLTE";
                    spriteName = "vinci_settebello_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Sette3;
                    GPGid = "GPG_ACHIEVEMENT_SETTE10";
                    break;
                case Achievement.Sette50:
                    title = "SETTEBELLO IV";
                    number = 50;
                    description = "VINCI SETTEBELLO " + number + " VOLTE";
                    spriteName = "vinci_settebello_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Sette10;
                    GPGid = "GPG_ACHIEVEMENT_SETTE50";
                    break;
                case Achievement.Sette100:
                    title = "SETTEBELLO V";
                    number = 100;
                    description = "VINCI SETTEBELLO " + number + " VOLTE";
                    spriteName = "vinci_settebello_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Sette50;
                    GPGid = "GPG_ACHIEVEMENT_SETTE100";
                    break;
                case Achievement.Primiera:
                    title = "PRIMIERA";
                    number = 1;
                    description = "VINCI PRIMIERA UNA VOLTA";
                    spriteName = "vinci_primiera_n_volte";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_PRIMIERA";
                    break;
                case Achievement.Primiera3:
                    title = "PRIMIERA II";
                    number = 3;
                    description = "VINCI PRIMIERA " + number + " VOLTE";
                    spriteName = "vinci_primiera_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Primiera;
                    GPGid = "GPG_ACHIEVEMENT_PRIMIERA3";
                    break;
                case Achievement.Primiera10:
                    title = "PRIMIERA III";
                    number = 10;
                    description = "VINCI PRIMIERA " + number + " VOLTE";
                    spriteName = "vinci_primiera_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Primiera3;
                    GPGid = "GPG_ACHIEVEMENT_PRIMIERA10";
                    break;
                case Achievement.Primiera50:
                    title = "PRIMIERA IV";
                    number = 50;
                    description = "VINCI PRIMIERA " + number + " VOLTE";
                    spriteName = "vinci_primiera_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Primiera10;
                    GPGid = "GPG_ACHIEVEMENT_PRIMIERA50";
                    break;
                case Achievement.Primiera100:
                    title = "PRIMIERA V";
                    number = 100;
                    description = "VINCI PRIMIERA " + number + " VOLTE";
                    spriteName = "vinci_primiera_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Primiera50;
                    GPGid = "GPG_ACHIEVEMENT_PRIMIERA100";
                    break;
                case Achievement.Denari:
                    title = "DENARI";
                    number = 1;
                    description = "VINCI DENARI UNA VOLTA";
                    spriteName = "vinci_denari_n_volte";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_DENARI";
                    break;
                case Achievement.Denari3:
                    title = "DENARI II";
                    number = 3;
                    description = "VINCI DENARI " + number + " VOLTE";
                    spriteName = "vinci_denari_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Denari;
                    GPGid = "GPG_ACHIEVEMENT_DENARI3";
                    break;
                case Achievement.Denari10:
                    title = "DENARI III";
                    number = 10;
                    description = "VINCI DENARI " + number + " VOLTE";
                    spriteName = "vinci_denari_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Denari3;
                    GPGid = "GPG_ACHIEVEMENT_DENARI10";
                    break;
                case Achievement.Denari50:
                    title = "DENARI IV";
                    number = 50;
                    description = "VINCI DENARI " + number + " VOLTE";
                    spriteName = "vinci_denari_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Denari10;
                    GPGid = "GPG_ACHIEVEMENT_DENARI50";
                    break;
                case Achievement.Denari100:
                    title = "DENARI V";
                    number = 100;
                    description = "VINCI DENARI " + number + " VOLTE";
                    spriteName = "vinci_denari_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Denari50;
                    GPGid = "GPG_ACHIEVEMENT_DENARI100";
                    break;
                case Achievement.Re:
                    title = "REBELLO";
                    number = 1;
                    description = "VINCI REBELLO UNA VOLTA";
                    spriteName = "vinci_re_bello_n_volte";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_RE";
                    break;
                case Achievement.Re3:
                    title = "REBELLO II";
                    number = 3;
                    description = "VINCI REBELLO " + number + " VOLTE";
                    spriteName = "vinci_re_bello_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Re;
                    GPGid = "GPG_ACHIEVEMENT_RE3";
                    break;
                case Achievement.Re10:
                    title = "REBELLO III";
                    number = 10;
                    description = "VINCI REBELLO " + number + " VOLTE";
                    spriteName = "vinci_re_bello_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Re3;
                    GPGid = "GPG_ACHIEVEMENT_RE10";
                    break;
                case Achievement.Re50:
                    title = "REBELLO IV";
                    number = 50;
                    description = "VINCI REBELLO " + number + " VOLTE";
                    spriteName = "vinci_re_bello_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Re10;
                    GPGid = "GPG_ACHIEVEMENT_RE50";
                    break;
                case Achievement.Re100:
                    title = "REBELLO V";
                    number = 100;
                    description = "VINCI REBELLO " + number + " VOLTE";
                    spriteName = "vinci_re_bello_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Re50;
                    GPGid = "GPG_ACHIEVEMENT_RE100";
                    break;
                // The three Napola tiers have no lockedBy and are not linked to each other, so
                // OnMatchEnd unlocks the lower ones explicitly.
                case Achievement.Napola3:
                    title = "NAPOLA 3";
                    number = -1;
                    description = "FAI NAPOLA CON 3 PUNTI";
                    spriteName = "napola_3pt";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_NAPOLA3";
                    break;
                case Achievement.Napola4:
                    title = "NAPOLA 4";
                    number = -1;
                    description = "FAI NAPOLA CON 4 PUNTI";
                    spriteName = "napola_4pt";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_NAPOLA4";
                    break;
                case Achievement.Napola5:
                    title = "NAPOLA 5";
                    number = -1;
                    description = "FAI NAPOLA CON 5 PUNTI";
                    spriteName = "napola_5pt";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_NAPOLA5";
                    break;
                case Achievement.Napoleone:
                    title = "NAPOLEONE";
                    number = -1;
                    description = "PRENDI TUTTI I DENARI\nIN UNA MANO";
                    spriteName = "napoleone";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_NAPOLEONE";
                    break;
                case Achievement.Draw:
                    title = "PAREGGIONE";
                    number = 1;
                    description = "PAREGGIA UNA VOLTA";
                    spriteName = "pareggio";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_DRAW";
                    break;
                case Achievement.Draw10:
                    title = "PAREGGIONE II";
                    number = 10;
                    description = "PAREGGIA " + number + " VOLTE";
                    spriteName = "pareggio";
                    onClick = null;
                    lockedBy = Achievement.Draw;
                    GPGid = "GPG_ACHIEVEMENT_DRAW10";
                    break;
                case Achievement.Draw50:
                    title = "PAREGGIONE III";
                    number = 50;
                    description = "PAREGGIA " + number + " VOLTE";
                    spriteName = "pareggio";
                    onClick = null;
                    lockedBy = Achievement.Draw10;
                    GPGid = "GPG_ACHIEVEMENT_DRAW50";
                    break;
                case Achievement.Draw100:
                    title = "PAREGGIONE IV";
                    number = 100;
                    description = "PAREGGIA " + number + " VOLTE";
                    spriteName = "pareggio";
                    onClick = null;
                    lockedBy = Achievement.Draw50;
                    GPGid = "GPG_ACHIEVEMENT_DRAW100";
                    break;
                case Achievement.Tournament:
                    title = "COMPETITIVO";
                    number = -1;
                    description = "PARTECIPA A UN TORNEO";
                    spriteName = "partecipa_torneo";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_TOURNAMENT";
                    break;
                // Play10T has no lockedBy and starts the tournament chain that Play50T and
                // Play100T build on.
                case Achievement.Play10T:
                    title = "COMPETITIVO I";
                    number = 10;
                    description = "GIOCA " + number + " PARTITE\nIN UN TORNEO";
                    spriteName = "gioca_n_partite_torneo";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_PLAY10T";
                    break;
                case Achievement.Play50T:
                    title = "COMPETITIVO II";
                    number = 50;
                    description = "GIOCA " + number + " PARTITE\nIN UN TORNEO";
                    spriteName = "gioca_n_partite_torneo";
                    onClick = null;
                    lockedBy = Achievement.Play10T;
                    GPGid = "GPG_ACHIEVEMENT_PLAY50T";
                    break;
                case Achievement.Play100T:
                    title = "COMPETITIVO III";
                    number = 100;
                    description = "GIOCA " + number + " PARTITE\nIN UN TORNEO";
                    spriteName = "gioca_n_partite_torneo";
                    onClick = null;
                    lockedBy = Achievement.Play50T;
                    GPGid = "GPG_ACHIEVEMENT_PLAY100T";
                    break;
                case Achievement.Play21:
                    title = "DURATA";
                    number = -1;
                    description = "GIOCA UNA PARTITA A 21 PUNTI";
                    spriteName = "gioca_21";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_PLAY21";
                    break;
                case Achievement.Win10Multi:
                    title = "TEMIBILE";
                    number = 10;
                    description = "VINCI " + number + " PARTITE\nIN MULTIPLAYER";
                    spriteName = "vinci_multi_n_volte";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_WIN10MULTI";
                    break;
                case Achievement.Win50Multi:
                    title = "TEMIBILE II";
                    number = 50;
                    description = "VINCI " + number + " PARTITE\nIN MULTIPLAYER";
                    spriteName = "vinci_multi_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Win10Multi;
                    GPGid = "GPG_ACHIEVEMENT_WIN50MULTI";
                    break;
                case Achievement.Win100Multi:
                    title = "TEMIBILE III";
                    number = 100;
                    description = "VINCI " + number + " PARTITE\nIN MULTIPLAYER";
                    spriteName = "vinci_multi_n_volte";
                    onClick = null;
                    lockedBy = Achievement.Win50Multi;
                    GPGid = "GPG_ACHIEVEMENT_WIN100MULTI";
                    break;
                case Achievement.Socialize:
                    title = "SOCIEVOLE";
                    number = -1;
                    description = "COLLEGATI AD UN\nSOCIAL NETWORK";
                    spriteName = "social";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_SOCIALIZE";
                    break;
                // Chat is one-shot here; MapAchievements gives it its own branch when reconciling
                // with Google Play Games.
                case Achievement.Chat:
                    title = "PORTINAIA";
                    number = -1;
                    description = "INVIA 50 MESSAGGI\nIN CHAT";
                    spriteName = "invia_50_mex_chat";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_CHAT";
                    break;
                case Achievement.Ruffiano:
                    title = "RUFFIANO";
                    number = -1;
                    description = "SOSTIENICI LASCIANDO UN\nCOMMENTO NELLO STORE";
                    spriteName = "ruffiano";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_RUFFIANO";
                    break;
                case Achievement.FollowSocial:
                    title = "SEGUICI";
                    number = -1;
                    description = "SEGUICI SU FACEBOOK";
                    spriteName = "segui_social";
                    onClick = null;
                    lockedBy = null;
                    GPGid = "GPG_ACHIEVEMENT_FOLLOWSOCIAL";
                    break;
            }
        }
    }
}
