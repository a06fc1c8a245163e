// Stands in for the Facebook SDK for Unity: no Facebook here; it answers what the run or the test set and records what it was asked,
// on the next frame as the SDK's plugin does.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST }

    public interface IResult
    {
        bool Cancelled { get; }
        string Error { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IGraphResult : IResult { }
    public interface IAppRequestResult : IResult { }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public AccessToken(string userId) { UserId = userId; }
        public string UserId { get; private set; }
        public static AccessToken CurrentAccessToken { get; internal set; }
    }

    public sealed class FB
    {
        // Control: the user id a login is granted as (null: the user cancels), and the Graph answers by query ("/me?fields=...").
        public static string LoginUserId;
        public static readonly Dictionary<string, string> GraphAnswers = new Dictionary<string, string>();
        public static readonly List<string> Calls = new List<string>();

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>
        /// onInitComplete runs inside the call, before Init returns, not on a later frame as the
        /// other answers here do. onHideUnity is never called, because no Facebook UI is shown.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Calls.Add("Init");
            if (onInitComplete != null) onInitComplete();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn("LogInWithReadPermissions", permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn("LogInWithPublishPermissions", permissions, callback);
        }

        static void LogIn(string what, IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Calls.Add(what + " " + string.Join(",", permissions ?? new string[0]));
            string userId = LoginUserId;
            UnityEngine.EngineLoop.Post(() =>
            {
                var r = new Result();
                if (userId == null) r.Cancelled = true;
                else
                {
                    AccessToken.CurrentAccessToken = new AccessToken(userId);
                    r.Token = AccessToken.CurrentAccessToken;
                    r.Set("{\"user_id\":\"" + userId + "\"}");
                }
                if (callback != null) callback(r);
            });
        }

        public static void LogOut()
        {
            Calls.Add("LogOut");
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// formData is only recorded. The answer depends on the query alone, for GET and POST
        /// alike.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Calls.Add("API " + method + " " + query + (formData == null ? "" : " " + MiniJSON.Json.Serialize(formData)));
            var r = new Result();
            string raw;
            if (!IsLoggedIn) r.Error = "Not logged in";
            else if (GraphAnswers.TryGetValue(query, out raw)) r.Set(raw);
            else r.Error = "No answer for " + query;
            if (callback != null) UnityEngine.EngineLoop.Post(() => callback(r));
        }

        /// <summary>
        /// No dialog is shown and nothing is sent. Every callback gets a cancelled result, whatever
        /// the arguments, while the SDK lets the player pick recipients.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            Calls.Add("AppRequest " + title + ": " + message);
            if (callback != null) UnityEngine.EngineLoop.Post(() => callback(new Result { Cancelled = true }));
        }
    }

    sealed class Result : IGraphResult, ILoginResult, IAppRequestResult
    {
        public bool Cancelled { get; set; }
        public string Error { get; set; }
        public string RawResult { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public AccessToken Token;
        AccessToken ILoginResult.AccessToken { get { return Token; } }

        public void Set(string raw)
        {
            RawResult = raw;
            ResultDictionary = MiniJSON.Json.Deserialize(raw) as Dictionary<string, object>;
        }
    }
}
