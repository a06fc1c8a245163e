/*
 * Builds tournament records from a SimpleJSON node, keeping the node's text and mapping its fields
 * to title, a language-dependent description, player count, type, score type, leaderboard id and
 * start and end times. Dates that fail to parse are logged through TournamentsManager and replaced
 * by the current local time. MyTournamentData holds a time frame, a score and a score id, with the
 * last two defaulting to 0 and "-".
 */
using SimpleJSON;
using System;
using System.Globalization;
using UnityEngine;

public class Tournament
{
    public string title;
    public string description;
    public int number;
    public TournamentScoreType scoreType;

    public TournamentType type;

    public DateTime start, end;
    public string leaderboardID;

    string _JSON;
    public string JSON
    {
        get
        {
            return _JSON;
        }
    }

    public Tournament()
    {

    }

    public Tournament(JSONNode data)
    {
        _JSON = data.ToString();
        
        title = data["title"].Value;

        // An Italian system language reads "description"; every other language reads
        // "description_en".
        if (LocalizationManager.GetSystemLanguage() == SystemLanguage.Italian)
        {
            description = data["description"].Value;
        }
        else
        {
            description = data["description_en"].Value;
        }

        number = data["numPlayers"].AsInt;
        // This is a substring match: any type text containing "SINGLEPLAYER" gives SinglePlayer,
        // and any other text gives Multiplayer.
        type = data["type"].Value.Contains("SINGLEPLAYER") ? TournamentType.SinglePlayer : TournamentType.Multiplayer;
        int st = data["scoreType"].AsInt;
        // Only 0 maps to Score; any other value, such as 1 or 5, gives Wins.
        scoreType = st == 0 ? TournamentScoreType.Score : TournamentScoreType.Wins;
        leaderboardID = data["id_leaderboard"].Value;

        // The format needs the month first, then the day, then a 24-hour time with no seconds,
        // read with the invariant culture.
        if (!DateTime.TryParseExact(data["start"].Value, "MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
        {
            BetterMonoBehaviour<TournamentsManager>.Instance.LogError("Can't parse datetime start", data["start"].Value);
            start = DateTime.Now;
        }
        if (!DateTime.TryParseExact(data["end"].Value, "MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out end))
        {
            BetterMonoBehaviour<TournamentsManager>.Instance.LogError("Can't parse datetime end", data["end"].Value);
            end = DateTime.Now;
        }
    }
}

public class MyTournamentData
{
    public int timeFrame;
    public int score;
    public string scoreID;

    public MyTournamentData(int frame, int score = 0, string scoreID = "-")
    {
        timeFrame = frame;
        this.score = score;
        this.scoreID = scoreID;
    }
}
