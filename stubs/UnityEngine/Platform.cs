// Stand-in for Unity's device and player services: Application, Screen, Input, SystemInfo, PlayerPrefs (a JSON file), Debug, attributes and enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Plays Unity's device, player and logging services inside the process. Each service keeps
    /// static state that its Clear method resets. Input changes only when NewFrame runs.
    /// Preferences live in a JSON file that is read on first use and written only by Save.
    /// </summary>
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum KeyCode { Escape = 27 }
    public enum TextureFormat { RGB24 = 3 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        static Application() => Clear();

        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// Here the platform is always Android and isEditor is always false, whatever the host runs
        /// on, unlike Unity, which reports the real player.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static string persistentDataPath { get; } = DataPath();
        public static NetworkReachability internetReachability { get; set; }
        public static SystemLanguage systemLanguage { get; set; }
        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }
        public static readonly List<string> OpenedURLs = new List<string>();
        public static bool QuitRequested { get; private set; }

        /// <summary>
        /// The url is only recorded, and Quit only sets QuitRequested, whereas Unity opens the
        /// browser and closes the player.
        /// </summary>
        public static void OpenURL(string url) => OpenedURLs.Add(url);
        public static void Quit() => QuitRequested = true;
        // The scenes by name: the host hands the stand-in a builder per scene (scenes are not written); loading one runs it.
        public static readonly Dictionary<string, Action> Levels = new Dictionary<string, Action>();

        /// <summary>
        /// Here the builder runs at once and the returned operation is already done, while Unity
        /// loads the scene over later frames.
        /// </summary>
        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            if (Levels.TryGetValue(levelName, out Action build)) build();
            return new AsyncOperation { isDone = true };
        }

        static string DataPath()
        {
            var p = Environment.GetEnvironmentVariable("SCOPA_DATA");
            if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "scopa-data");
            Directory.CreateDirectory(p);
            return p;
        }

        internal static void Clear()
        {
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            systemLanguage = SystemLanguage.Italian;
            targetFrameRate = -1;
            runInBackground = false;
            OpenedURLs.Clear();
            Levels.Clear();
            QuitRequested = false;
        }
    }

    public static class Screen
    {
        static Screen() => Clear();

        public static int width { get; set; }
        public static int height { get; set; }
        public static ScreenOrientation orientation { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static int sleepTimeout { get; set; }
        public static float dpi { get; set; }

        internal static void Clear()
        {
            width = 720;
            height = 1280;
            dpi = 320;
            orientation = ScreenOrientation.Portrait;
            autorotateToPortrait = autorotateToLandscapeLeft = autorotateToLandscapeRight = true;
            sleepTimeout = -2;
        }
    }

    public class SleepTimeout { public const int NeverSleep = -1; }

    // Button and key state is set by the host or a test (SetMouseButton, SetKey); Down/Up compare this frame with the last.
    public static class Input
    {
        static readonly bool[] held = new bool[3], now = new bool[3], prev = new bool[3];
        static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysNow = new HashSet<KeyCode>(), keysPrev = new HashSet<KeyCode>();

        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;
        public static void SetMouseButton(int button, bool down) => held[button] = down;
        public static void SetKey(KeyCode key, bool down) { if (down) keysHeld.Add(key); else keysHeld.Remove(key); }

        public static bool GetMouseButton(int button) => now[button];
        public static bool GetMouseButtonDown(int button) => now[button] && !prev[button];
        public static bool GetMouseButtonUp(int button) => !now[button] && prev[button];
        public static bool GetKeyUp(KeyCode key) => !keysNow.Contains(key) && keysPrev.Contains(key);

        /// <summary>
        /// Button and key states change only when this runs, while Unity advances them itself each
        /// frame.
        /// </summary>
        internal static void NewFrame()
        {
            Array.Copy(now, prev, 3);
            Array.Copy(held, now, 3);
            keysPrev.Clear();
            keysPrev.UnionWith(keysNow);
            keysNow.Clear();
            keysNow.UnionWith(keysHeld);
        }

        internal static void Clear()
        {
            Array.Clear(held); Array.Clear(now); Array.Clear(prev);
            keysHeld.Clear(); keysNow.Clear(); keysPrev.Clear();
            deviceOrientation = DeviceOrientation.Portrait;
        }
    }

    public static class SystemInfo
    {
        static SystemInfo() => Clear();

        public static string deviceModel { get; set; }
        public static string deviceUniqueIdentifier { get; set; }

        internal static void Clear()
        {
            deviceModel = "Stand-in Android device";
            var h = MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
            deviceUniqueIdentifier = Convert.ToHexString(h).ToLowerInvariant();
        }
    }

    public class TouchScreenKeyboard { public static bool visible { get; set; } }

    /// <summary>
    /// Always false here, so nothing counts as cached, unlike Unity, which checks its download
    /// cache.
    /// </summary>
    public static class Caching { public static bool IsVersionCached(string url, int version) => false; }

    public static class PlayerPrefs
    {
        class Data
        {
            public Dictionary<string, int> Int { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Float { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> String { get; set; } = new Dictionary<string, string>();
        }

        static Data d;
        static Data D => d ??= Read();

        public static string FilePath = Default();

        static string Default()
        {
            var p = Environment.GetEnvironmentVariable("SCOPA_PREFS");
            return string.IsNullOrEmpty(p) ? Path.Combine(Application.persistentDataPath, "prefs.json") : p;
        }

        static Data Read() => File.Exists(FilePath) ? JsonSerializer.Deserialize<Data>(File.ReadAllText(FilePath)) : new Data();

        public static void Reload() => d = Read();

        /// <summary>
        /// Changes reach the file only here, whereas Unity also writes preferences when the player
        /// quits.
        /// </summary>
        public static void Save()
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
            Directory.CreateDirectory(dir);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(D));
        }

        public static int GetInt(string key, int defaultValue = 0) => D.Int.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => D.Float.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => D.String.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) { DeleteKey(key); D.Int[key] = value; }
        public static void SetFloat(string key, float value) { DeleteKey(key); D.Float[key] = value; }
        public static void SetString(string key, string value) { DeleteKey(key); D.String[key] = value; }
        public static bool HasKey(string key) => D.Int.ContainsKey(key) || D.Float.ContainsKey(key) || D.String.ContainsKey(key);
        public static void DeleteKey(string key) { D.Int.Remove(key); D.Float.Remove(key); D.String.Remove(key); }
        public static void DeleteAll() => d = new Data();
    }

    public static class Debug
    {
        public static bool Quiet = Environment.GetEnvironmentVariable("SCOPA_QUIET") == "1";

        static string Text(object message) => message?.ToString() ?? "Null";
        public static void Log(object message) { if (!Quiet) Console.WriteLine(Text(message)); }
        public static void LogWarning(object message) { if (!Quiet) Console.WriteLine("Warning: " + Text(message)); }
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + Text(message));
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    public class ExecuteInEditMode : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }
    public class SpaceAttribute : Attribute { }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        internal readonly Type type;
        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }
}
