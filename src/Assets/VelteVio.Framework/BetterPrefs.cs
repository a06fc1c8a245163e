/*
 * Stores typed settings in Unity's PlayerPrefs. On a missing key, every getter writes its default
 * and then returns it, so the key exists from then on; GetString skips the write when its default
 * is null. Bools go through ints (1 or 0). Longs go through invariant-culture strings, and
 * DateTimes go through those longs as Ticks, because PlayerPrefs holds only ints, floats and
 * strings. Setters call PlayerPrefs.Save only when save is true, and getters never call it.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// PlayerPrefs con i tipi usati dal gioco; una chiave assente vale il suo default, che viene salvato
/// </summary>
public static class BetterPrefs
{
    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        if (!HasKey(key)) SetInt(key, defaultValue);
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static bool GetBool(string key, bool defaultValue = false)
    {
        // Any nonzero stored int reads as true, so a stored 2 gives true.
        return GetInt(key, defaultValue ? 1 : 0) != 0;
    }

    public static float GetFloat(string key, float defaultValue = 0)
    {
        if (!HasKey(key)) SetFloat(key, defaultValue);
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static string GetString(string key, string defaultValue = null)
    {
        if (!HasKey(key))
        {
            // A null default is returned without being stored, so the key stays absent and the
            // next call takes this branch again.
            if (defaultValue != null) SetString(key, defaultValue);
            return defaultValue;
        }
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static long GetLong(string key, long defaultValue = 0)
    {
        long value;
        // A stored string that does not parse as a long, such as "abc", yields defaultValue and is
        // left in place.
        return long.TryParse(GetString(key, defaultValue.ToString(CultureInfo.InvariantCulture)), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }

    public static DateTime GetDateTime(string key, DateTime defaultValue = default(DateTime))
    {
        // With the default argument, a missing key stores "0" and returns DateTime.MinValue; the
        // Kind is always Unspecified, since only Ticks are kept.
        return new DateTime(GetLong(key, defaultValue.Ticks));
    }

    public static void SetInt(string key, int value, bool save = false)
    {
        PlayerPrefs.SetInt(key, value);
        if (save) PlayerPrefs.Save();
    }

    public static void SetBool(string key, bool value, bool save = false)
    {
        SetInt(key, value ? 1 : 0, save);
    }

    public static void SetFloat(string key, float value, bool save = false)
    {
        PlayerPrefs.SetFloat(key, value);
        if (save) PlayerPrefs.Save();
    }

    public static void SetString(string key, string value, bool save = false)
    {
        PlayerPrefs.SetString(key, value);
        if (save) PlayerPrefs.Save();
    }

    public static void SetLong(string key, long value, bool save = false)
    {
        SetString(key, value.ToString(CultureInfo.InvariantCulture), save);
    }

    public static void SetDateTime(string key, DateTime value, bool save = false)
    {
        SetLong(key, value.Ticks, save);
    }

    public static bool ToggleBool(string key, bool save = false)
    {
        // GetBool here uses the false default, so on a missing key it stores false and the first
        // toggle returns and saves true.
        bool value = !GetBool(key);
        SetBool(key, value, save);
        return value;
    }
}
