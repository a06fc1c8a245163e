/*
 * USE EXAMPLE :
 * 		MultiWWW request = new MultiWWW(callback, "https://www.google.com/images/generic.png", "http://i.imgur.com/C1KJC83.jpg", "https://www.google.com/images/generic.png");
 * 		_callback(AssetBundle assets) OR _callback(WWW result)
 * */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Downloads from a list of URLs in order and falls back to the next URL when a request fails,
/// reporting one result through a callback. The constructor creates a persistent hidden helper
/// GameObject carrying a private MonoBehaviour to host the coroutine. Attempt and _Attempt then
/// loop, advancing index on each try. Return destroys the helper and invokes whichever callback
/// matches the constructor used. It passes null when the list is empty or used up, or when the
/// device is offline. Because StartCoroutine runs up to the first yield at once, an empty list or
/// no network makes the callback fire during the constructor.
/// </summary>
public class MultiWWW
{
	const int WWW_REQUEST = 0;
	const int ASSET_BUNDLE = 1;

	string[] urls;
	Action<WWW> callbackWWW;
	Action<AssetBundle> callbackAsset;
	MonoBehaviour mono;
	GameObject monoObject;
	int index;
	int asset_version;
	/// <summary>
	/// Each constructor sets type before the empty-list check, so even the early Return picks the
	/// right callback.
	/// </summary>
	int type = -1;
	
	public MultiWWW(Action<WWW> callback, params string[] urls)
	{
		callbackWWW = callback;
		type = WWW_REQUEST;
		if(urls == null || urls.Length == 0)
		{
			Return(null);
			return;
		}
		callbackAsset = null;
		this.urls = urls;
		monoObject = new GameObject("MultiWWWmono");
		MonoBehaviour.DontDestroyOnLoad(monoObject);
		mono = monoObject.AddComponent<MultiWWWmono>();
		index = 0;
		Attempt();
	}
	public MultiWWW(Action<AssetBundle> callback, int version, params string[] urls)
	{
		callbackAsset = callback;
		type = ASSET_BUNDLE;
		if(urls == null || urls.Length == 0)
		{
			Return(null);
			return;
		}
		callbackWWW = null;
		asset_version = version;
		this.urls = urls;
		monoObject = new GameObject("MultiWWWmono");
		MonoBehaviour.DontDestroyOnLoad(monoObject);
		mono = monoObject.AddComponent<MultiWWWmono>();
		index = 0;
		Attempt();
	}

	void Attempt()
	{
		// If the helper object was deactivated or destroyed, the search ends with null instead of
		// starting another coroutine.
		if(urls.Length > index && mono != null && monoObject.activeInHierarchy)
		{
			mono.StartCoroutine(_Attempt());
		}
		else
		{
			Return(null);
		}
	}
	IEnumerator _Attempt()
	{
		WWW w = null;
		if(type == WWW_REQUEST)
		{
			// Being offline on a plain request ends the whole search with null; the remaining URLs
			// are not tried.
			if(Application.internetReachability != NetworkReachability.NotReachable)
			{
				w = new WWW(urls[index]);
			}
			else
			{
				Return(null);
				yield break;
			}
		}
		else if(type == ASSET_BUNDLE)
		{
			// For bundles, being offline is still allowed when this URL and version are already
			// cached.
			if(Application.internetReachability != NetworkReachability.NotReachable || Caching.IsVersionCached(urls[index], asset_version))
			{
				w = WWW.LoadFromCacheOrDownload(urls[index], asset_version);
			}
			else
			{
				Return(null);
				yield break;
			}
		}
		// Index moves forward before waiting, so a retry through Attempt uses the next URL. For
		// example, with URLs A and B where both fail: A fails and index becomes 1, so B starts. B
		// fails and index becomes 2, so Attempt sees 2 > 2 is false and returns null.
		index ++;
		if(w != null)
		{
			yield return w;
			if(string.IsNullOrEmpty(w.error))
			{
				// A plain request succeeds on any error-free response, while a bundle request also
				// needs a loaded assetBundle.
				if((type == ASSET_BUNDLE && w.assetBundle != null) || type == WWW_REQUEST)
				{
					Return(w);
					yield break;
				}
			}
			Attempt();
		}
		else
		{
			Return(null);
			yield break;
		}
	}

	void Return(WWW result)
	{
		// The helper is destroyed before the callback runs, so one MultiWWW reports its result a
		// single time.
		MonoBehaviour.Destroy(monoObject);
		if(type == WWW_REQUEST && callbackWWW != null)
		{
			callbackWWW(result);
		}
		else if(type == ASSET_BUNDLE && callbackAsset != null)
		{
			if(result != null && result.assetBundle != null)
			{
				callbackAsset(result.assetBundle);
			}
			else
			{
				callbackAsset(null);
			}
		}
	}

	private class MultiWWWmono : MonoBehaviour {}
}
