// Stands in for Prime31's Twitter plugin: no Twitter here; it answers what the run or the test set and records what it was asked,
// on the next frame as the plugin's events do.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
    public class TwitterManager
    {
        public static Action<string> loginSucceededEvent;
        public static Action<string> loginFailedEvent;
        public static Action<object> requestDidFinishEvent;
        public static Action<string> requestDidFailEvent;
    }

    public class TwitterCombo
    {
        // Control: the user name a login is granted as (null: the login fails), and the answers (JSON text) by request path,
        // raised through TwitterManager.requestDidFinishEvent; a path with no answer raises requestDidFailEvent.
        public static string LoginUsername;
        public static readonly Dictionary<string, string> Answers = new Dictionary<string, string>();
        public static readonly List<string> Calls = new List<string>();
        static bool loggedIn;

        public static void init(string consumerKey, string consumerSecret)
        {
            Calls.Add("init");
        }

        public static bool isLoggedIn()
        {
            return loggedIn;
        }

        public static void logout()
        {
            Calls.Add("logout");
            loggedIn = false;
        }

        public static void showLoginDialog()
        {
            Calls.Add("showLoginDialog");
            string username = LoginUsername;
            UnityEngine.EngineLoop.Post(() =>
            {
                loggedIn = username != null;
                if (loggedIn) TwitterManager.loginSucceededEvent?.Invoke(username);
                else TwitterManager.loginFailedEvent?.Invoke("Login cancelled");
            });
        }

        public static void performRequest(string methodType, string path, Dictionary<string, string> parameters = null)
        {
            Calls.Add(methodType + " " + path + (parameters == null ? "" : "?" + string.Join("&", parameters.Select(p => p.Key + "=" + p.Value))));
            Answer(path);
        }

        public static void postStatusUpdate(string status)
        {
            postStatusUpdate(status, null);
        }

        public static void postStatusUpdate(string status, string pathToImage)
        {
            Calls.Add("postStatusUpdate " + status + (pathToImage == null ? "" : " " + pathToImage));
            Answer("/1.1/statuses/update.json");
        }

        static void Answer(string path)
        {
            string answer;
            bool known = Answers.TryGetValue(path, out answer), ok = loggedIn;
            UnityEngine.EngineLoop.Post(() =>
            {
                if (!ok) TwitterManager.requestDidFailEvent?.Invoke("Not logged in");
                else if (known) TwitterManager.requestDidFinishEvent?.Invoke(answer);
                else TwitterManager.requestDidFailEvent?.Invoke("No answer for " + path);
            });
        }
    }
}
