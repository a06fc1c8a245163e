// Stand-in for NGUI's EventDelegate: a callback or a (target, method name) pair, run alone or as a list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    public bool oneShot;
    Callback mCallback;
    MonoBehaviour mTarget;
    string mMethodName;

    public EventDelegate() { }
    public EventDelegate(Callback call) { mCallback = call; }
    public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

    bool isValid => mCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName));

    public bool Execute()
    {
        if (mCallback != null) { mCallback(); return true; }
        if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
        MethodInfo m = mTarget.GetType().GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (m == null) return false;
        // Each parameter gets its type's default value, or null for a reference type; NGUI's
        // EventDelegate passes the values held in its parameters instead.
        m.Invoke(mTarget, m.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
        return true;
    }

    public override bool Equals(object obj)
    {
        if (obj is Callback cb) return mCallback != null && mCallback.Equals(cb);
        if (obj is EventDelegate d)
            return mCallback != null ? mCallback.Equals(d.mCallback) : d.mCallback == null && mTarget == d.mTarget && mMethodName == d.mMethodName;
        return false;
    }

    public override int GetHashCode() => 0;

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) => Add(list, callback, false);

    static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null || callback == null) return null;
        foreach (EventDelegate d in list) if (d != null && d.Equals(callback)) return d;
        EventDelegate ed = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(ed);
        return ed;
    }

    public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
    {
        if (list == null || ev == null) return;
        if (ev.mCallback != null) { Add(list, ev.mCallback, oneShot); return; }
        foreach (EventDelegate d in list) if (d != null && d.Equals(ev)) return;
        list.Add(new EventDelegate(ev.mTarget, ev.mMethodName) { oneShot = oneShot });
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count;)
        {
            EventDelegate d = list[i];
            if (d != null)
            {
                try { d.Execute(); }
                catch (Exception ex) { Debug.LogException(ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex); }
                if (i >= list.Count) break;
                if (list[i] != d) continue;
                if (d.oneShot) { list.RemoveAt(i); continue; }
            }
            ++i;
        }
    }

    public static bool IsValid(List<EventDelegate> list) => list != null && list.Any(d => d != null && d.isValid);
}
