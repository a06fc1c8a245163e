/*
 * Static helpers and extension methods for Unix timestamps, one-pixel textures, string chunking,
 * remote images, the network date, vector comparison, canvas and camera lookup, query parameters,
 * and reading SimpleJSON values with defaults. For images, GetFacebookImage asks the Graph API for
 * a picture URL. _FillImage then downloads it and stores the texture, or the fallback on failure,
 * in the shared static picsCache. Helpers that run coroutines need a caller-supplied MonoBehaviour
 * to host them.
 */
using System;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using SimpleJSON;

namespace VelteVio
{
	public static class Utils
	{
        /// <summary>
        /// Returns whole seconds since 1970-01-01, truncated toward zero. Subtract ignores
        /// DateTime.Kind, so a local time gives a stamp offset by the local zone. For example,
        /// 1970-01-02 00:00:30 gives 86430.
        /// </summary>
        public static long ToTimeStamp(this DateTime date)
        {
            return (long)date.Subtract(
                new DateTime(1970, 1, 1)).TotalSeconds;
        }
        public static DateTime FromTimeStamp(this long timestamp)
        {
            return new DateTime(1970, 1, 1).AddSeconds(timestamp);
        }

		/// <summary>
		/// Created lazily and shared by every image helper. An entry may hold the fallback while
		/// its download is still running.
		/// </summary>
		private static Dictionary<string, Texture> picsCache = null;

        /// <summary>
        /// Builds a new 1×1 texture filled with the colour on every call; nothing is reused.
        /// </summary>
        public static Texture2D ToTexture(this Color col)
        {
            Color[] pix = new Color[1];
            for(int i = 0; i < pix.Length; i++)
            {
                pix[i] = col;
            }
            Texture2D result = new Texture2D(1, 1);
            result.SetPixels(pix);
            result.Apply();
            return result;
        }

        /// <summary>
        /// Yields chunks of maxLength characters, with the last chunk holding the remainder. For
        /// example, "abcdefg" with 3 gives "abc", "def", "g", and "abcdef" with 3 gives "abc",
        /// "def". The final chunk is always yielded, so an empty string gives one empty string.
        /// </summary>
        public static IEnumerable<string> SplitByLength(this string str, int maxLength)
        {
            int index = 0;
            while (index + maxLength < str.Length)
            {
                yield return str.Substring(index, maxLength);
                index += maxLength;
            }
            yield return str.Substring(index);
        }

		public static void FillImage(RawImage image, string url, Texture fallback, MonoBehaviour mono, string cache = null)
		{
			if(image == null)
			{
				return;
			}
			// The fallback is shown immediately and replaced once the download finishes.
			image.texture = fallback;
			mono.StartCoroutine(_FillImage(image, url, fallback, cache));
		}

		private static IEnumerator _FillImage(RawImage image, string url, Texture fallback, string cache = null)
		{
			WWW w = new WWW(url);
			yield return w;
			// An error text of exactly "null", in any case, is treated as success.
			if(w.error == null || w.error.ToLowerInvariant().Equals("null"))
			{
				if(w.texture != null)
				{
					if(cache != null)
					{
						if(picsCache == null)
						{
							picsCache = new Dictionary<string, Texture>();
						}
						if(picsCache.ContainsKey(cache))
						{
							picsCache[cache] = w.texture;
						}
						else
						{
							picsCache.Add(cache, w.texture);
						}
					}
					// The image is checked again because the RawImage may have been destroyed
					// while the download ran.
					if(image != null)
					{
						image.texture = w.texture;
					}
					yield break;
				}
			}
			// On failure, or when no texture came back, the cache entry for this key becomes the
			// fallback.
			if(cache != null)
			{
				if(picsCache == null)
				{
					picsCache = new Dictionary<string, Texture>();
				}
				if(picsCache.ContainsKey(cache))
				{
					picsCache[cache] = fallback;
				}
				else
				{
					picsCache.Add(cache, fallback);
				}
			}
		}
		/// <summary>
		/// A non-null cached texture is used directly. Otherwise the fallback is shown and cached
		/// at once under friendID. With a non-null fallback, later calls for the same id then find
		/// that entry and make no further request. The cache entry is only upgraded when this
		/// request's download succeeds.
		/// </summary>
		public static void GetFacebookImage(RawImage image, string friendID, Texture fallback, MonoBehaviour mono)
		{
			if(image == null)
			{
				return;
			}
			if(picsCache == null)
			{
				picsCache = new Dictionary<string, Texture>();
			}
			if(picsCache.ContainsKey(friendID) && picsCache[friendID] != null)
			{
				image.texture = picsCache[friendID];
			}
			else
			{
				image.texture = fallback;
				if(picsCache.ContainsKey(friendID))
				{
					picsCache[friendID] = fallback;
				}
				else
				{
					picsCache.Add(friendID, fallback);
				}
				// With redirect=false, the Graph API returns JSON holding data.url instead of the
				// image bytes.
				FB.API("/" + friendID + "/picture?width=100&height=100&redirect=false", HttpMethod.GET, (IGraphResult result) =>
				{
					if(result != null)
					{
						if(string.IsNullOrEmpty(result.Error) || result.Error.ToLowerInvariant().Equals("null"))
						{
							JSONNode data = JSON.Parse(result.RawResult);
							// Only a response that contains data.url starts the download; any
							// other response leaves the fallback in place.
							if(data["data"]["url"] != null)
							{
								mono.StartCoroutine(_FillImage(image, data["data"]["url"].Value, fallback, friendID));
							}
						}
					}
				});
			}
		}
		/// <summary>
		/// When offline, the callback runs synchronously with the device clock. Otherwise it runs
		/// later, from the coroutine.
		/// </summary>
		public static void GetDate(Action<DateTime> callback, MonoBehaviour mono)
		{
			if(Application.internetReachability != NetworkReachability.NotReachable)
			{
				mono.StartCoroutine(_GetDate(callback));
			}
			else
			{
				if(callback != null)
				{
					callback(DateTime.Now);
				}
			}
		}
		private static IEnumerator _GetDate(Action<DateTime> callback)
		{
			// The page is fetched only for its Date header. Waiting stops after 5 seconds of real
			// time, unaffected by timeScale.
			WWW w = new WWW("https://www.google.com");
			DateTime date = DateTime.Now;
			float t = Time.realtimeSinceStartup;
			while(!w.isDone && Time.realtimeSinceStartup - t < 5)
			{
				yield return 0;
			}
			// Errors while reading headers are swallowed, so the callback always runs. A timeout
			// or a missing header leaves date at DateTime.Now.
			try
			{
				if(w.isDone && w.responseHeaders != null)
				{
					if(w.responseHeaders.ContainsKey("DATE"))
					{
						DateTime.TryParse(w.responseHeaders["DATE"], out date);
					}
				}
			}
			catch
			{
			}
			if(callback != null)
			{
				callback(date);
			}
		}
		/// <summary>
		/// A negative round compares each component with Mathf.Approximately. Otherwise each
		/// component is first rounded to round decimal places with Math.Round (midpoints go to
		/// even). For example, with round 2, 1.231 and 1.234 both become 1.23 and match, while
		/// 1.234 and 1.236 become 1.23 and 1.24 and do not.
		/// </summary>
		public static bool Approximately(this Vector3 a, Vector3 b, int round = -1)
		{
			if(round < 0)
			{
				return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z);
			}
			else
			{
				return Mathf.Approximately((float)Math.Round((double)a.x, round), (float)Math.Round((double)b.x, round)) && Mathf.Approximately((float)Math.Round((double)a.y, round), (float)Math.Round((double)b.y, round)) && Mathf.Approximately((float)Math.Round((double)a.z, round), (float)Math.Round((double)b.z, round));
			}
		}
		public static Canvas FindCanvas(Transform t)
		{
			return _FindCanvas(t);
		}
		/// <summary>
		/// Returns the nearest Canvas on t itself or any of its ancestors, or null when none has
		/// one.
		/// </summary>
		private static Canvas _FindCanvas(Transform t)
		{
			Canvas canvas = t.GetComponent<Canvas>();
			if(canvas != null)
			{
				return canvas;
			}
			if(t.parent != null)
			{
				return _FindCanvas(t.parent);
			}
			return null;
		}
		/// <summary>
		/// new Uri throws for a relative string. Pairs without exactly one '=' are skipped, values
		/// are not URL-decoded, and the first matching key wins. For example, the query
		/// ?a=1&amp;b=2 with key b gives "2".
		/// </summary>
		public static string GetUriParam(string uri, string key, string fallback)
		{
			Uri myUri = new Uri(uri);
			string[] parms = myUri.Query.TrimStart('?').Split('&');
			foreach(string r in parms)
			{
				string[] kv = r.Split('=');
				if(kv.Length == 2 && kv[0].Equals(key))
				{
					return kv[1];
				}
			}
			return fallback;
		}
		/// <summary>
		/// The return value reports whether node ended up non-null.
		/// </summary>
		public static bool TryParseJSON(string json, out JSONNode var)
		{
			JSONNode node = new JSONNode();
			try
			{
				node = JSON.Parse(json);
			}
			catch
			{}
			var = node;
			return (node != null);
		}

		/// <summary>
		/// Each out overload returns true when it read the node and false when it used the
		/// fallback. Conversions that throw are caught, so they also yield the fallback.
		/// </summary>
		public static bool TryReadJSON(JSONNode value, string fallback, out string var)
		{
			if(value != null)
			{
				var = value.Value;
				return true;
			}
			else
			{
				var = fallback;
				return false;
			}
		}
		public static bool TryReadJSON(JSONNode value, int fallback, out int var)
		{
			if(value != null)
			{
				try
				{
					var = value.AsInt;
					return true;
				}
				catch
				{
					var = fallback;
					return false;
				}
			}
			else
			{
				var = fallback;
				return false;
			}
		}
		public static bool TryReadJSON(JSONNode value, float fallback, out float var)
		{
			if(value != null)
			{
				try
				{
					var = value.AsFloat;
					return true;
				}
				catch
				{
					var = fallback;
					return false;
				}
			}
			else
			{
				var = fallback;
				return false;
			}
		}
		public static bool TryReadJSON(JSONNode value, bool fallback, out bool var)
		{
			if(value != null)
			{
				try
				{
					var = value.AsBool;
					return true;
				}
				catch
				{
					var = fallback;
					return false;
				}
			}
			else
			{
				var = fallback;
				return false;
			}
		}

		public static string TryReadJSON(JSONNode value)
		{
			return TryReadJSON(value, (string)null);
		}
		public static string TryReadJSON(JSONNode value, string fallback)
		{
			if(value != null)
			{
				return value.Value;
			}
			else
			{
				return fallback;
			}
		}
		public static int TryReadJSON(JSONNode value, int fallback)
		{
			if(value != null)
			{
				try
				{
					return value.AsInt;
				}
				catch
				{
					return fallback;
				}
			}
			else
			{
				return fallback;
			}
		}
		/// <summary>
		/// Unlike the other overloads, this one parses the node's text with long.TryParse. Text
		/// that is non-numeric or out of range gives the fallback; "12345678901" gives 12345678901.
		/// </summary>
		public static long TryReadJSON(JSONNode value, long fallback)
		{
			long ret;
			return value != null && long.TryParse(value.Value, out ret) ? ret : fallback;
		}
		public static float TryReadJSON(JSONNode value, float fallback)
		{
			if(value != null)
			{
				try
				{
					return value.AsFloat;
				}
				catch
				{
					return fallback;
				}
			}
			else
			{
				return fallback;
			}
		}
		public static bool TryReadJSON(JSONNode value, bool fallback)
		{
			if(value != null)
			{
				try
				{
					return value.AsBool;
				}
				catch
				{
					return fallback;
				}
			}
			else
			{
				return fallback;
			}
		}
		
		/// <summary>
		/// The layer becomes a one-bit mask (layer 5 gives 32) that is tested against each camera's
		/// cullingMask. The first matching camera found is returned. FindObjectsOfType does not
		/// define an order, so with several matching cameras any one of them may come back.
		/// </summary>
		public static Camera GetRenderingCamera(GameObject obj)
		{
			Camera[] cams = GameObject.FindObjectsOfType<Camera>();
			int lay = 1 << obj.layer;
			for(int i = 0; i < cams.Length; i ++)
			{
				if((lay & cams[i].cullingMask) != 0)
				{
					return cams[i];
				}
			}
			return null;
		}
	}
}
