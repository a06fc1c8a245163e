/*
 * Keeps the tournament schedule and the player's per-tournament entries in static state, with the
 * singleton instance used only to run coroutines and log. Awake either downloads the schedule or
 * reads the cached copy, depending on a stored expiry, and then waits for GotTournamentData before
 * loading the player's saved entries from prefs. Cloud status passed to the ParseTournament
 * methods waits for both readiness flags before it replaces or merges entries. As an
 * IPropertyConverter, the class turns the entry dictionary into a compact escaped JSON string for
 * DynamoDB and back. Unexpired entries are saved to prefs on pause or quit, and lookup helpers
 * choose active, past or upcoming tournaments by type against SyncManager.Today.
 */
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.DocumentModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class TournamentsManager: BetterMonoBehaviour<TournamentsManager>, IPropertyConverter
{
    const string DATE_FORMAT = "d/M/yyyy";
    /// <summary>
    /// Read from an environment variable when it is set; otherwise a local default is used.
    /// </summary>
    public static string TournamentsURL = Environment.GetEnvironmentVariable("SCOPA_TOURNAMENTS") ?? "http://127.0.0.1:8080/game_data/tournaments.json";

    /// <summary>
    /// Set once the player's saved entries have been read or found absent; the cloud parse
    /// coroutines wait on it.
    /// </summary>
    private static bool LoadedLocal = false;
    /// <summary>
    /// Set when a schedule is in place, including the failure paths that leave an empty list.
    /// </summary>
    public static bool GotTournamentData = false;
    public static List<Tournament> tournaments = new List<Tournament>();
    /// <summary>
    /// Keyed by tournament leaderboardID.
    /// </summary>
    public static Dictionary<string,MyTournamentData> myTournamentsData = new Dictionary<string, MyTournamentData>();

    /// <summary>
    /// Serializes the dictionary into the short-key form built by DBToJSON and stores it escaped as
    /// a single string primitive. Any other value type throws.
    /// </summary>
    public DynamoDBEntry ToEntry(object value)
    {
        Dictionary<string, MyTournamentData> data = value as Dictionary<string, MyTournamentData>;
        if (data == null) 
        {
            throw new ArgumentOutOfRangeException();
        }
        
        SimpleJSON.JSONClass json = DBToJSON(data);
        
        DynamoDBEntry entry = new Primitive{ Value = Daltebex.Dynamo.Common.EscapeJSON(json.ToString())} as DynamoDBEntry;
        return entry;
    }

    /// <summary>
    /// Non-string or empty primitives, unparsable text and JSON without a t key each throw
    /// ArgumentOutOfRangeException; parse errors are logged first.
    /// </summary>
    public object FromEntry(DynamoDBEntry entry)
    {
        Primitive primitive = entry as Primitive;
        if (primitive == null || !(primitive.Value is string) || string.IsNullOrEmpty((string) primitive.Value)) 
        {
            throw new ArgumentOutOfRangeException();
        }
        
        SimpleJSON.JSONNode json = null;
        try
        {
            json = SimpleJSON.JSON.Parse(Daltebex.Dynamo.Common.UnEscapeJSON(primitive.StringValue));
        }
        catch(Exception e)
        {
            BetterLog.LogError(e.Message);
            throw new ArgumentOutOfRangeException();
        }

        if(json == null || json["t"] == null)
        {
            throw new ArgumentOutOfRangeException();
        }

        return JSONToDB(json);
    }

    /// <summary>
    /// Uses short keys: l is the leaderboard ID, i the score ID, v the score and f the time frame,
    /// all gathered under t. Assigning to index -1 appends to the SimpleJSON array.
    /// </summary>
    public SimpleJSON.JSONClass DBToJSON(Dictionary<string,MyTournamentData> aData)
    {
        SimpleJSON.JSONArray array = new SimpleJSON.JSONArray();
        foreach(KeyValuePair<string,MyTournamentData> kvp in aData)
        {
            SimpleJSON.JSONClass obj = new SimpleJSON.JSONClass();
            obj["l"]= kvp.Key;
            obj["i"]= kvp.Value.scoreID;
            obj["v"].AsInt = kvp.Value.score;
            obj["f"].AsInt = kvp.Value.timeFrame;
            array[-1] = obj;
        }
        SimpleJSON.JSONClass value = new SimpleJSON.JSONClass();
        value["t"] = array;
        return value;
    }
    /// <summary>
    /// Inverse of DBToJSON. A missing t yields an empty dictionary, entries lacking any of the four
    /// keys are skipped, and a repeated l overwrites the earlier entry.
    /// </summary>
    public Dictionary<string,MyTournamentData> JSONToDB(SimpleJSON.JSONNode json)
    {
        Dictionary<string,MyTournamentData> data = new Dictionary<string, MyTournamentData>();

        if(json == null || json["t"] == null || json["t"].AsArray == null)
        {
            return data;
        }

        var array = json["t"].AsArray;
        foreach(SimpleJSON.JSONNode node in array)
        {
            if(node == null || node["l"] == null || node["i"] == null || node["v"] == null || node["f"] == null )
            {
                continue;
            }
            data[node["l"].Value] = new MyTournamentData(node["f"].AsInt, node["v"].AsInt, node["i"].Value);
        }
        return data;
    }

    void Awake()
    {
        DebugEnabled = false;
        // The default of four months ago counts as expired, so a run with no stored expiry
        // downloads.
        if( BetterPrefs.GetDateTime("TournamentExpiry", DateTime.Now.AddMonths(-4)) < DateTime.Now)
        {
            Log("Tournament data reached expiration date, downloading");
            TournamentsManager.GetTournamentData();
        }
        else
        {
            Log("Loading tournament data from device");
            TournamentsManager.LoadTournamentData();
        }
        StartCoroutine(LoadMyData());
    }

    /// <summary>
    /// Resets LoadedLocal so the cloud parse coroutines wait until this load finishes, then polls
    /// each frame until the schedule is ready.
    /// </summary>
    IEnumerator LoadMyData()
    {
        LoadedLocal = false;
        while(!GotTournamentData)
            yield return 0;
        LoadMyTournamentData();
    }

    /// <summary>
    /// Pausing runs the same save as quitting.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if(paused)
        {
            OnApplicationQuit();
        }
    }
    
    void OnApplicationQuit()
    {
        // The save waits for the schedule because CreateTournamentJSON filters entries through
        // IsExpired, which treats every id as expired while the list is empty.
        if(GotTournamentData)
        {
            SaveMyTournamentData();
        }
    }

    public static void SaveMyTournamentData()
    {
        SimpleJSON.JSONClass json = CreateTournamentJSON();
        BetterPrefs.SetString("MyTournamentData",json.ToString());
    }
    /// <summary>
    /// Empty prefs still set LoadedLocal so waiting coroutines can proceed. When ids repeat, the
    /// first occurrence is kept.
    /// </summary>
    public static void LoadMyTournamentData()
    {
        string data = BetterPrefs.GetString("MyTournamentData", string.Empty);
        if(data.Equals(string.Empty))
        {
            LoadedLocal = true;
            return;
        }
        Instance.Log("Loading my local tournament status",data);
        myTournamentsData.Clear();
        SimpleJSON.JSONArray array =  SimpleJSON.JSON.Parse(data)["tournaments"].AsArray;
        foreach(SimpleJSON.JSONNode node in array)
        {
            string id =  node["id"].Value;
            if(!myTournamentsData.ContainsKey(id))
            {
                int timeFrame = node["timeFrame"].AsInt;
                int score = node["score"].AsInt;
                string scoreID = node["scoreID"].Value;
                myTournamentsData.Add(id, new MyTournamentData(timeFrame, score, scoreID));
            }
        }
        LoadedLocal = true;
        Instance.Log("Loaded my local tournament status");
    }

    /// <summary>
    /// Loads the cached schedule and stores its expiry. If TryParseExact fails, the out value
    /// becomes DateTime.MinValue, so the next Awake downloads.
    /// </summary>
    public static void LoadTournamentData()
    {
        GotTournamentData = false;
        string json = BetterPrefs.GetString("TournamentsList", string.Empty);
        if (!json.Equals(string.Empty))
        {
            SimpleJSON.JSONNode data = SimpleJSON.JSON.Parse(json);

            DateTime expiry = DateTime.Now;
            DateTime.TryParseExact(data["expiry"].Value, "MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry);

            BetterPrefs.SetDateTime("TournamentExpiry",expiry, false);

            SimpleJSON.JSONArray array = data["tournaments"].AsArray;
            tournaments.Clear();
            foreach (SimpleJSON.JSONNode node in array)
            {
                tournaments.Add(new Tournament(node));
            }
            Instance.Log("Loaded tournament data from device",json);
            GotTournamentData = true;
        }
        else
        {
            // With nothing cached, a download is started; GotTournamentData stays false until it
            // finishes.
            GetTournamentData();
        }
    }

    /// <summary>
    /// Cloud status uses the same id/timeFrame/score/scoreID layout as the local save and replaces
    /// all local entries once both flags are set.
    /// </summary>
    public static void ParseTournamentsData(SimpleJSON.JSONNode j)
    {
        if(j == null)
            return;
        Instance.StartCoroutine(_ParseTournamentData(j));
    }
    static IEnumerator _ParseTournamentData(SimpleJSON.JSONNode json)
    {
        while (!GotTournamentData || !LoadedLocal)
        {
            yield return 0;
        }
        // The instance may be gone after the frames spent waiting.
        if(Instance == null)
            yield break;
        Instance.Log("Parsing my cloud tournament status " + json.ToString());

        myTournamentsData.Clear();
        SimpleJSON.JSONArray array =  json["tournaments"].AsArray;
        foreach(SimpleJSON.JSONNode node in array)
        {
            string id =  node["id"].Value;
            if(!myTournamentsData.ContainsKey(id))
            {
                int timeFrame = node["timeFrame"].AsInt;
                int score = node["score"].AsInt;
                string scoreID = node["scoreID"].Value;
                myTournamentsData.Add(id, new MyTournamentData(timeFrame, score, scoreID));
            }
        }
        Instance.Log("Loaded my cloud tournament status");
    }

    /// <summary>
    /// Unlike the JSON variant, this merges: incoming ids overwrite matching entries and all other
    /// entries are kept.
    /// </summary>
    public static void ParseTournamentData(Dictionary<string,MyTournamentData> data)
    {
        if(data == null)
            return;
        Instance.StartCoroutine(_ParseTournamentData(data));
    }
    static IEnumerator _ParseTournamentData(Dictionary<string,MyTournamentData> data)
    {
        
        while (!GotTournamentData || !LoadedLocal)
        {
            yield return 0;
        }

        if (myTournamentsData == null)
        {
            myTournamentsData = new Dictionary<string, MyTournamentData>();
        }
        foreach(KeyValuePair<string,MyTournamentData> kvp in data)
        {
            myTournamentsData[kvp.Key] = kvp.Value;
        }
    }


    /// <summary>
    /// Builds the local save format with unexpired entries only. Each entry is appended through
    /// index -1, then count addresses that new element to fill its other fields, so count must rise
    /// only for appended entries.
    /// </summary>
    public static SimpleJSON.JSONClass CreateTournamentJSON()
    {
        SimpleJSON.JSONClass tdata = new SimpleJSON.JSONClass();
        int count = 0;
        Instance.Log("Saving my data");
        tdata["tournaments"]= new SimpleJSON.JSONArray();
        
        foreach(KeyValuePair<string,MyTournamentData>kvp in myTournamentsData)
        {
            if(!IsExpired(kvp.Key))
            {
                tdata["tournaments"][-1]["id"] = kvp.Key;
                tdata["tournaments"][count]["timeFrame"].AsInt = kvp.Value.timeFrame;
                tdata["tournaments"][count]["score"].AsInt = kvp.Value.score;
                tdata["tournaments"][count]["scoreID"] = kvp.Value.scoreID;
                count++;
            }
        }
        return tdata;
    }

    public static void GetTournamentData()
    {
        GotTournamentData = false;
        Instance.StartCoroutine(_GetTournamentData());
    }
    static IEnumerator _GetTournamentData()
    {
        WWW w = new WWW(TournamentsURL);
        yield return w;
        // Success means no error, or an error text equal to "null" in any letter case.
        if (w != null && (w.error == null || w.error.ToLowerInvariant().Equals("null")))
        {
            if (w.text != null)
            {
                ParseTournamentJSON(w.text);
                yield break;
            }
        }
        // On failure, the cached list is used if one exists; otherwise an empty schedule is
        // published. The error is logged in both cases.
        if (!BetterPrefs.GetString("TournamentsList", string.Empty).Equals(string.Empty))
        {
            LoadTournamentData();
        }
        else
        {
            tournaments = new List<Tournament>();
            GotTournamentData = true;
        }
        UIManager.Instance.LogError("Error downloading tournament data");
    }

    /// <summary>
    /// Expiry stays at now when absent and becomes DateTime.MinValue when present but unparsable.
    /// The raw text is cached only when a tournaments key exists, and any exception leaves an empty
    /// schedule marked ready.
    /// </summary>
    static void ParseTournamentJSON(string data)
    {
        try
        {
            SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(data);
            DateTime expiry = DateTime.Now;
            if (json["expiry"] != null)
                DateTime.TryParseExact(json["expiry"].Value, "MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry);

            BetterPrefs.SetDateTime("TLastDownload",DateTime.Now, false);
            BetterPrefs.SetDateTime("TournamentExpiry",expiry, false);
            
            tournaments = new List<Tournament>();
            if(json["tournaments"] == null)
            {
                GotTournamentData = true;
                return;
            }

            SimpleJSON.JSONArray array = json["tournaments"].AsArray;
            foreach(SimpleJSON.JSONNode node in array)
            {
                if(node != null)
                    tournaments.Add(new Tournament(node));
            }
            Instance.Log("Downloaded tournament data",data);
            BetterPrefs.SetString("TournamentsList",data);
            GotTournamentData = true;
        }
        catch(Exception e)
        {
            Debug.LogError(e.Message + e.StackTrace);
            tournaments = new List<Tournament>();
            GotTournamentData = true;
        }
    }

    /// <summary>
    /// Returns the first tournament of the type whose inclusive start..end range contains today, or
    /// null while the data isn't ready.
    /// </summary>
    public static Tournament GetActiveTournament(TournamentType type)
    {
        if (!GotTournamentData  || tournaments == null)
        {
            Instance.LogError("Tournament data isn't ready yet.");
        }
        else
        {
            foreach (Tournament t in tournaments)
            {
                if (t.type == type && t.start <= SyncManager.Today && t.end >= SyncManager.Today)
                {
                    return t;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Falls back to the first ended tournament of the type in list order.
    /// </summary>
    public static Tournament GetActiveOrLastTournament(TournamentType type)
    {
        if (!GotTournamentData)
        {
            Instance.LogError("Tournament data isn't ready yet.");
        }
        else
        {
            Tournament active =  GetActiveTournament(type);
            if( active != null)
               return active;

            foreach (Tournament t in tournaments)
            {
                if (t.type == type && t.end < SyncManager.Today)
                {
                    return t;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Picks the tournament of the type with the earliest start after today.
    /// </summary>
    public static Tournament GetNextTournament(TournamentType type)
    {
        if (!GotTournamentData)
        {
            Instance.LogError("Tournament data isn't ready yet.");
        }
        else
        {
            Tournament closest = null;
            foreach (Tournament t in tournaments)
            {
                if (t.type == type && t.start > SyncManager.Today)
                {
                    if(closest == null || closest.start > t.start)
                    {
                        closest = t;
                    }
                }
            }
            return closest;
        }
        return null;
    }

    /// <summary>
    /// Adds an entry with time frame 0, score 0 and score ID "-" unless one exists. The achievement
    /// unlock waits about one second of real time, and stats are sent only when
    /// SyncManager.LoggedOneSN is set.
    /// </summary>
    public static void Participate(Tournament t)
    {
        int value = 0;
        if(!myTournamentsData.ContainsKey(t.leaderboardID))
        {
            myTournamentsData.Add(t.leaderboardID,new MyTournamentData(value,0,"-"));
        }
        Anal.LogEvent("Tournament", "participate", t.title + " " + t.type.ToString());
        TournamentsManager.Instance.StartCoroutine(_UnlockAchievement());
        if(SyncManager.LoggedOneSN)
        {
            SyncManager.SendStatsToStorage();
        }
    }

    private static IEnumerator _UnlockAchievement()
    {
        float t = Time.realtimeSinceStartup;
        while(Time.realtimeSinceStartup - t < 1f)
        {
            yield return 0;
        }
        AchievementsManager.UnlockAchievement(Achievement.Tournament, true);
    }

    public static bool IsExpired(Tournament t)
    {
        return IsExpired(t.leaderboardID);
    }
    /// <summary>
    /// An id is live if any tournament with that id ends today or later; ids not in the list count
    /// as expired.
    /// </summary>
    public static bool IsExpired(string id)
    {
        foreach (Tournament t in tournaments)
        {
            if (t.leaderboardID.Equals(id))
            {
                if(SyncManager.Today <= t.end)
                    return false;
            }
        }
        return true;
    }
    /// <summary>
    /// True only for a tournament that has an entry and has not ended.
    /// </summary>
    public static bool IsRightTime(Tournament t)
    {
        if(!myTournamentsData.ContainsKey(t.leaderboardID))
            return false;
        
        if(IsExpired(t))
            return false;

        return true;
    }
}
