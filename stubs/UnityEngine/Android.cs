// Stand-in for Unity's Android bridge (AndroidJavaObject/Class: no Java here, calls reach nothing) and UnityEngine.Analytics.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal AndroidJavaObject() { }

        public T Call<T>(string methodName, params object[] args) => Result<T>();
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) => Result<T>();
        public T GetStatic<T>(string fieldName) => Result<T>();
        public void Dispose() { }

        static T Result<T>() => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject() : default;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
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
