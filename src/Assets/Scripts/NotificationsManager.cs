/*
 * Calls static methods of the game's Android notification plugin class through JNI to schedule a
 * notification after a delay, cancel notifications by id, and read the data the app was launched
 * with, parsed into a NotificationData.
 */
using System;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Notifiche locali attraverso il plugin Android del gioco
/// </summary>
public static class NotificationsManager
{
    public enum Type { Generic = 0, Analytics = 3, CustomSection = 4 }

    public enum NotificationID { Merry = 4, HappyNewYear = 5 }

    const string PLUGIN = "com.VelteVio.VelteVioNotifications.LocalNotifications";

    public static void ScheduleNotification(string json, DateTime when, int id, bool repeat)
    {
        // Milliseconds from local now to the target; a time already past gives zero or less, and
        // nothing is scheduled.
        long delay = (long)(when - DateTime.Now).TotalMilliseconds;
        if (delay > 0)
        {
            new AndroidJavaClass(PLUGIN).CallStatic("schedule", id, json, delay, repeat);
        }
    }

    public static void ClearAll(int[] ids)
    {
        AndroidJavaClass plugin = new AndroidJavaClass(PLUGIN);
        foreach (int id in ids)
        {
            plugin.CallStatic("cancel", id);
        }
    }

    /// <summary>
    /// La notifica che ha aperto l'app, se c'e'; clear la consuma
    /// </summary>
    public static NotificationData GetNotificationData(bool clear)
    {
        string json = new AndroidJavaClass(PLUGIN).CallStatic<string>("getLaunchData", clear);
        // No launch data gives null, so callers must check before use.
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }
        JSONNode n = JSON.Parse(json);
        return new NotificationData(n["title"].Value, n["message"].Value, n["data"].Value, n["type"].AsInt);
    }
}
