/*
 * Formats log messages built from any number of values and writes them to Android's logcat through
 * android.util.Log under the tag "Unity". When that Java class cannot be created, it writes them
 * to Unity's Debug console instead. Every public method takes the same path: it returns early when
 * enabled is false, builds the text with ComposeMsg, cuts it with SplitByLength, and writes each
 * piece at info, error or warning level. The Jump variants pass an extra stack depth so that
 * origin names a caller further up.
 */
using System;
using UnityEngine;
using System.Diagnostics;
using VelteVio;

public class BetterLog
{
    /// <summary>
    /// Length limit passed to SplitByLength, so a long message can be written as several log
    /// entries.
    /// </summary>
    const int MAX_LENGTH = 3500;

    /// <summary>
    /// Checked first by every public method; when it is false, nothing is composed or written.
    /// </summary>
    public static bool enabled = true;
    /// <summary>
    /// When true, ComposeMsg puts the current time in brackets at the start, e.g. "[09:05.07.250]".
    /// </summary>
    public static bool timeStamp = false;
    /// <summary>
    /// When true, ComposeMsg adds the calling method's declaring type and name, e.g. "Player.Jump",
    /// followed by a line break.
    /// </summary>
    public static bool origin = false;
    const string TAG = "Unity";
    /// <summary>
    /// Cached handle that is created lazily; while it is null, output goes to Debug.
    /// </summary>
    static AndroidJavaClass jc;

    /// <summary>
    /// Swallows any exception from creating the handle, leaving jc null, so each later piece tries
    /// again.
    /// </summary>
    static void InitJC()
    {
        try
        {
            jc = new AndroidJavaClass("android.util.Log");
        }
        catch
        {
        }
    }

    static string ComposeMsg(int originAdd, params object[] pars)
    {
        string message = string.Empty;
        if(timeStamp)
        {
            // The time is followed by " - " when origin follows on the same line, and by a line
            // break otherwise.
            message += "[" + DateTime.Now.ToString("HH:mm.ss.fff") + "]" + (origin ? " - " : "\n");
        }
        if(origin)
        {
            try
            {
                // Frame 0 is ComposeMsg and frame 1 is the public log method, so frame 2 is its
                // caller; LogJump(1, ...) skips one more frame.
                StackFrame frame = new StackFrame(2 + originAdd);
                System.Reflection.MethodBase method = frame.GetMethod();
                message += method.DeclaringType.ToString() + "." + method.Name + "\n";
            }
            catch(Exception e)
            {
                LogError(e.Message);
            }
        }
        if(pars != null && pars.Length > 0)
        {
            for(int i = 0; i < pars.Length; i ++)
            {
                // Each value is followed by a space and null prints as "NULL", so Log("a", null,
                // 3) gives "a NULL 3" after TrimEnd drops the last space.
                message += (pars[i] != null ? pars[i].ToString() : "NULL") + " ";
            }
        }
        return message.TrimEnd(' ');
    }

    public static void Log(params object[] pars)
    {
        if(!enabled)
        {
            return;
        }
        string message = ComposeMsg(0, pars);
        foreach (string output in message.SplitByLength(MAX_LENGTH))
        {
            if (jc == null)
            {
                InitJC();
            }
            if (jc != null)
            {
                jc.CallStatic<int>("i", TAG, output);
            }
            else
            {
                UnityEngine.Debug.Log(output);
            }
        }
    }
    public static void LogError(params object[] pars)
    {
        if(!enabled)
        {
            return;
        }
        string message = ComposeMsg(0, pars);
        foreach (string output in message.SplitByLength(MAX_LENGTH))
        {
            if (jc == null)
            {
                InitJC();
            }
            if (jc != null)
            {
                jc.CallStatic<int>("e", TAG, output);
            }
            else
            {
                UnityEngine.Debug.LogError(output);
            }
        }
    }
    public static void LogWarning(params object[] pars)
    {
        if(!enabled)
        {
            return;
        }
        string message = ComposeMsg(0, pars);
        foreach (string output in message.SplitByLength(MAX_LENGTH))
        {
            if (jc == null)
            {
                InitJC();
            }
            if (jc != null)
            {
                jc.CallStatic<int>("w", TAG, output);
            }
            else
            {
                UnityEngine.Debug.LogWarning(output);
            }
        }
    }

    /// <summary>
    /// Like Log, but ComposeMsg looks jump frames further up, so a logging wrapper can report its
    /// own caller.
    /// </summary>
    public static void LogJump(int jump, params object[] pars)
    {
        if(!enabled)
        {
            return;
        }
        string message = ComposeMsg(jump, pars);
        foreach (string output in message.SplitByLength(MAX_LENGTH))
        {
            if (jc == null)
            {
                InitJC();
            }
            if (jc != null)
            {
                jc.CallStatic<int>("i", TAG, output);
            }
            else
            {
                UnityEngine.Debug.Log(output);
            }
        }
    }
    public static void LogErrorJump(int jump, params object[] pars)
    {
        if (!enabled)
        {
            return;
        }
        string message = ComposeMsg(jump, pars);
        foreach (string output in message.SplitByLength(MAX_LENGTH))
        {
            if (jc == null)
            {
                InitJC();
            }
            if (jc != null)
            {
                jc.CallStatic<int>("e", TAG, output);
            }
            else
            {
                UnityEngine.Debug.LogError(output);
            }
        }
    }
    public static void LogWarningJump(int jump, params object[] pars)
    {
        if(!enabled)
        {
            return;
        }
        string message = ComposeMsg(jump, pars);
        foreach (string output in message.SplitByLength(MAX_LENGTH))
        {
            if (jc == null)
            {
                InitJC();
            }
            if (jc != null)
            {
                jc.CallStatic<int>("w", TAG, output);
            }
            else
            {
                UnityEngine.Debug.LogWarning(output);
            }
        }
    }
}
