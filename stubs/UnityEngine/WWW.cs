// Stand-in for UnityEngine.WWW and WWWForm: real HTTP (GET, or url-encoded POST) on a background task, polled through isDone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    /// <summary>
    /// Sends real HTTP requests, GET or form POST, to loopback hosts only, on a background task. It
    /// counts pending requests so Pace can hold a frame until one finishes or its time runs out.
    /// </summary>
    public class WWW
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        static readonly AutoResetEvent finished = new AutoResetEvent(false);
        static int pending;
        volatile bool done;
        string err;
        Texture2D tex;
        AssetBundle bundle;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            // Only this machine is reached: any other host fails at once, as an unreachable one does.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.IsLoopback)
            {
                err = "Cannot resolve destination host";
                done = true;
                return;
            }
            Interlocked.Increment(ref pending);
            Task.Run(async () =>
            {
                try
                {
                    using var req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
                    if (form != null)
                    {
                        req.Content = new ByteArrayContent(form.data);
                        req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    }
                    using var resp = await http.SendAsync(req);
                    bytes = await resp.Content.ReadAsByteArrayAsync();
                    foreach (var h in resp.Headers.Concat(resp.Content.Headers)) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
                catch (Exception e) { err = e.Message; }
                done = true;
                Interlocked.Decrement(ref pending);
                finished.Set();
            });
        }

        // While requests are in flight a frame lasts up to its deltaTime of wall-clock time (less if one finishes),
        // so network latency and the game's clock move together; otherwise frames run at full speed.
        internal static void Pace(float deltaTime)
        {
            if (Volatile.Read(ref pending) > 0) finished.WaitOne(TimeSpan.FromSeconds(deltaTime));
        }

        public bool isDone => done;
        public string error => done ? err : null;
        public byte[] bytes { get; private set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Always a blank 8 by 8 texture here, not the downloaded image that Unity would decode.
        /// </summary>
        public Texture2D texture => tex ??= new Texture2D(8, 8);
        public AssetBundle assetBundle => done && err == null ? bundle ??= new AssetBundle() : null;

        public static string EscapeURL(string s) => HttpUtility.UrlEncode(s);
        /// <summary>
        /// The version is ignored and nothing is cached, so every call downloads again.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
    }

    public class WWWForm
    {
        readonly StringBuilder fields = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (fields.Length > 0) fields.Append('&');
            fields.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value ?? ""));
        }

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        internal byte[] data => Encoding.UTF8.GetBytes(fields.ToString());
    }
}
