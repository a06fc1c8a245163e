// Stand-in for Unity's Android bridge (AndroidJavaObject/Class: no Java here, calls reach nothing; Calls records them;
// Answers holds what the device answers, set by the host or a test) and UnityEngine.Analytics.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        // "class.method(arg, ...)" for every call made, in order.
        public static readonly List<string> Calls = new List<string>();
        // The device's answer by "class.member" path, as Calls names them (e.g. "java/util/Locale.getDefault.getDisplayLanguage").
        public static readonly Dictionary<string, object> Answers = new Dictionary<string, object>();
        internal string className = "object";

        internal AndroidJavaObject() { }

        public T Call<T>(string methodName, params object[] args) => Result<T>(methodName, args);
        public void CallStatic(string methodName, params object[] args) => Result<object>(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Result<T>(methodName, args);
        public T GetStatic<T>(string fieldName) => Result<T>(fieldName, null);
        public void Dispose() { }

        T Result<T>(string member, object[] args)
        {
            Calls.Add(className + "." + member + "(" + string.Join(", ", args ?? new object[0]) + ")");
            // A call with no answer set gives default (or an object for the path), not a Java
            // result.
            if (Answers.TryGetValue(className + "." + member, out var a)) return (T)a;
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject { className = className + "." + member } : default;
        }
    }

    public class AndroidJavaException : Exception { }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { this.className = className; }
    }
}

namespace UnityEngine.Analytics
{
    public enum Gender { Male, Female, Unknown }
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        public static Gender? UserGender { get; internal set; }

        public static AnalyticsResult SetUserGender(Gender gender)
        {
            UserGender = gender;
            return AnalyticsResult.Ok;
        }
    }
}
