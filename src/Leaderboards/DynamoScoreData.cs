/*
 * Holds all-time, daily and weekly score values with the time they were last sent, and converts
 * them to and from a SimpleJSON object under short keys, each value a decimal string; the time is
 * stored as a timestamp number.
 */
using System;
using SimpleJSON;
using VelteVio;

public class DynamoScoreData
{
    public long scoreAll;
    public long scoreDay;
    public long scoreWeek;
    public DateTime lastSent;

    public DynamoScoreData(long scoreAll, long scoreDay, long scoreWeek, DateTime lastSent)
    {
        this.scoreAll = scoreAll;
        this.scoreDay = scoreDay;
        this.scoreWeek = scoreWeek;
        this.lastSent = lastSent;
    }

    /// <summary>
    /// long.Parse throws on any empty or non-numeric value.
    /// </summary>
    public DynamoScoreData(JSONNode json)
        : this(long.Parse(json["all"].Value), long.Parse(json["day"].Value), long.Parse(json["wee"].Value), long.Parse(json["dat"].Value).FromTimeStamp())
    {
    }

    public JSONClass ToJSON()
    {
        JSONClass json = new JSONClass();
        json["all"] = scoreAll.ToString();
        json["day"] = scoreDay.ToString();
        json["wee"] = scoreWeek.ToString();
        json["dat"] = lastSent.ToTimeStamp().ToString();
        return json;
    }
}
