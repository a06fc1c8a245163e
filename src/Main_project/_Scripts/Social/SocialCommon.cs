/*
 * Shares a text post to Facebook, Twitter or Google Plus, optionally with a screenshot, and
 * handles login to each network. Share builds a per-network request object; its Start method logs
 * in first when needed, then posts and calls the caller's OnPost after success. Screenshots come
 * from a coroutine on the SocialManager instance that renders the UI camera into a render texture
 * and returns PNG bytes. Each login method stores the caller's callback in a single static slot
 * that its result handler invokes, and failures close the login spinners.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using Prime31;
using SimpleJSON;

public class SocialCommon {

	public enum SocialNetwork {
		Facebook,
		Twitter,
		GooglePlus
	}

	/// <summary>
	/// Each slot holds one pending callback: a second login on the same network before the first
	/// returns replaces the earlier callback.
	/// </summary>
	private static Action FBLoginCallback;
	private static Action<string> TwitterLoginCallback;
	private static Action<string, string, string> GplusLoginCallback;

	static private Camera _NGUICamera = null; 
	/// <summary>
	/// Finds the camera under the "UI Root" object on first use and caches it, so that hierarchy
	/// must exist when a screenshot is first taken.
	/// </summary>
	static private Camera NGUICamera {
		get {
			if(_NGUICamera == null)
				_NGUICamera = GameObject.Find("UI Root").transform.Find("Camera").GetComponent<Camera>();
			return _NGUICamera;
		}
	}

	/// <summary>
	/// The capture runs as a coroutine and waits for the end of the frame, so the callback fires on
	/// a later frame, after this method has returned.
	/// </summary>
	public static void GetScreenshot(Action<byte[]> callback) {
        BetterMonoBehaviour<SocialManager>.Instance.StartCoroutine(_GetScreenshot(callback));
	} 

	private static IEnumerator _GetScreenshot(Action<byte[]> callback) {

		Camera cam = NGUICamera;

		RenderTexture rt = new RenderTexture(
			Screen.width, 
			Screen.height, 
			24 );
		// Pointing the camera at the render texture captures only what this camera draws, at full
		// screen size with a 24-bit depth buffer.
		cam.targetTexture = rt;
		
		Texture2D screenShot = new Texture2D(
			Screen.width, 
			Screen.height, 
			TextureFormat.RGB24, 
			false );

		cam.Render();
		yield return new WaitForEndOfFrame();
		
		// ReadPixels reads from the active render texture, so rt must be made active before the
		// full-screen read.
		RenderTexture.active = rt;
		screenShot.ReadPixels( 
			new Rect(0, 0, Screen.width, Screen.height), 
			0, 
			0);
		
		byte[] pic = screenShot.EncodeToPNG();

		// Returns the camera to on-screen drawing and frees the render texture; skipping this
		// would leave the UI camera rendering off-screen.
		cam.targetTexture = null;
		RenderTexture.active = null;
		GameObject.Destroy(rt);

		callback(pic);
	}

	/// <summary>
	/// The attempt time is saved under "lastShare" before anything is sent, so it is recorded even
	/// if the post fails. Only Facebook and Twitter attach a screenshot; Google Plus with withPic
	/// true falls to the else branch and posts text only.
	/// </summary>
	public static void Share(SocialNetwork to, string text = "test message", bool withPic = false, Action OnPost = null) {
		PlayerPrefs.SetString("lastShare", DateTime.Now.ToString());
	
		if(withPic && (to == SocialNetwork.Facebook || to == SocialNetwork.Twitter)) {
			// The request is built inside the callback, so posting starts only after the
			// screenshot is ready.
			GetScreenshot(delegate (byte[] pic) {
				if(to == SocialNetwork.Facebook) {
					FacebookSharingRequest request = new FacebookSharingRequest(text, pic, OnPost);
					request.Start();
				} else if(to == SocialNetwork.Twitter) {
					TwitterSharingRequest request = new TwitterSharingRequest(text, pic, OnPost);
					request.Start();
				}
			});
		}  else {
			if(to == SocialNetwork.Facebook) {
				FacebookSharingRequest request = new FacebookSharingRequest(text, null, OnPost);
				request.Start();
			} else if(to == SocialNetwork.Twitter) {
				TwitterSharingRequest request = new TwitterSharingRequest(text, null, OnPost);
				request.Start();
			} else if(to == SocialNetwork.GooglePlus) {
				GooglePlusSharingRequest request = new GooglePlusSharingRequest(text, null, OnPost);
				request.Start();
			}
		}
	}

	public class FacebookSharingRequest {

		private string text;
		private bool screen;
		private bool gotPermission;
		private Action OnPost;
		byte[] pic;

        public FacebookSharingRequest(string text, byte[] pic = null, Action OnPost = null) {
			this.text = text;
			this.pic = pic;
			this.OnPost = OnPost;
			this.gotPermission = false;
		}

		/// <summary>
		/// Start calls itself again from the login callback: with permission granted it goes on to
		/// Share, but if the result has an error, gotPermission stays false and permission is
		/// requested again.
		/// </summary>
		public void Start() {
			if(!gotPermission)
				FB.LogInWithPublishPermissions(new List<string>() {"publish_actions"}, delegate(ILoginResult result) {
					if(string.IsNullOrEmpty(result.Error)) {
						gotPermission = true;
					}
						
					Start();
				});
			else
				Share();
		}

		/// <summary>
		/// Without a picture, posts the message to the current user's feed through the Graph API,
		/// with a fixed link, image, name and caption, using the user id from the current access
		/// token.
		/// </summary>
		private void Share() {
			if(pic != null) {
            } else {
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("message", text);
                param.Add("link", "http://apps.facebook.com/YOUR_FACEBOOK_APP_ID");
                param.Add("picture", "http://files.example/Icona/192.png");
                param.Add("name", "Scarica gratis Scopa per Android");
                param.Add("caption", "Scarica anche tu questo gioco per sfidarmi!");
                FB.API("/" + AccessToken.CurrentAccessToken.UserId + "/feed", Facebook.Unity.HttpMethod.POST, CompletionHandler, param);
            }
		}

		/// <summary>
		/// OnPost runs only when the Graph call returns no error; errors are only logged.
		/// </summary>
		private void CompletionHandler(IGraphResult result) {
			if(string.IsNullOrEmpty(result.Error)) { 
				if(OnPost != null)
					OnPost();
			} else
				BetterLog.Log(result.Error);
		}
	}

	public class TwitterSharingRequest {

		private string text;
		private bool screen;
		private Action OnPost;
		byte[] pic;

        public TwitterSharingRequest(string text, byte[] pic = null, Action OnPost = null) {
			this.text = text;
			this.pic = pic;
			this.OnPost = OnPost;
		}

		/// <summary>
		/// When not logged in, Share is passed as the login callback, so it runs with the username
		/// once OnTwitterLogin fires.
		/// </summary>
		public void Start() {
			if(!TwitterCombo.isLoggedIn())
				TwitterLogin(Share);
			else
				Share();
		}

		/// <summary>
		/// Hooks CompletionHandler before posting so the finish event is not missed. A picture is
		/// written to screen.png under persistentDataPath, replacing any earlier file, and posted
		/// by its path.
		/// </summary>
		private void Share(string username = "") {
			TwitterManager.loginSucceededEvent -= Share;
			TwitterManager.requestDidFinishEvent += CompletionHandler;
			if(pic != null) {
				string path = Application.persistentDataPath + "/screen.png";
				File.WriteAllBytes(path, pic);
				TwitterCombo.postStatusUpdate(text, path);
			} else
			TwitterCombo.postStatusUpdate(text);
		}

		/// <summary>
		/// Detaches on its first call so later Twitter requests do not fire this request's OnPost;
		/// the result object is not inspected.
		/// </summary>
		private void CompletionHandler(object o) {
			TwitterManager.requestDidFinishEvent -= CompletionHandler;
			if(OnPost != null)
				OnPost();
		}
	}

	public class GooglePlusSharingRequest {

		private string text;
		private bool screen;
		private Action OnPost;

        public GooglePlusSharingRequest(string text, byte[] pic = null, Action OnPost = null) {
			this.text = text;
			this.OnPost = OnPost;
		}

		public void Start() {
			if(!GooglePlayGames.IsLoggedIn)
				GplusLogin(Share);
			else
				Share(string.Empty, string.Empty, string.Empty);
		}

		/// <summary>
		/// The three parameters let Share serve directly as the GplusLogin callback; their values
		/// are not used.
		/// </summary>
		private void Share(string i, string u, string p) {
			string link = "https://share.example/scopa";
			GooglePlayGames.Share(text, link, CompletionHandler);
		}

		/// <summary>
		/// OnPost runs only when the share reports success.
		/// </summary>
		private void CompletionHandler(bool success) {
			if(success && OnPost != null)
				OnPost();
		}
	}

	public static bool IsFacebookLoggedIn {
		get {
			return FB.IsLoggedIn;
		}
	}

	public static bool IsTwitterLoggedIn {
		get {
			return TwitterCombo.isLoggedIn();
		}
	}

	public static bool IsGooglePlusLoggedIn {
		get {
			return GooglePlayGames.IsLoggedIn;
		}
	}

    /// <summary>
    /// With no network it returns without calling back. The silent parameter is not used.
    /// </summary>
    public static void FacebookLogin(Action callback = null, bool silent = false) {
        if(Application.internetReachability == NetworkReachability.NotReachable) return; 
        FBLoginCallback = callback;
        Debug.Log("Logging FB_7: ");
        FB.LogInWithReadPermissions(new List<string> { "user_friends" }, OnFacebookLogin);
    }

    /// <summary>
    /// An empty error, or the text "null" in any letter case, counts as success. The callback then
    /// runs only if the login was not cancelled and a current access token exists; otherwise both
    /// spinners close. The slot is cleared on every path.
    /// </summary>
    private static void OnFacebookLogin(ILoginResult result) {
        Debug.Log("OnFacebookLogin noError: " + 
            (String.IsNullOrEmpty(result.Error) || result.Error.ToLowerInvariant().Equals("null")) );
        if(String.IsNullOrEmpty(result.Error) || result.Error.ToLowerInvariant().Equals("null")) {
            JSONNode rawResult = JSON.Parse( result.RawResult );
            Debug.Log("OnFacebookLogin success: " + 
                "cancelled: " + !result.Cancelled + " access token: " + result.AccessToken + " current AccessToken" + AccessToken.CurrentAccessToken);

            if(!result.Cancelled && AccessToken.CurrentAccessToken != null) {  
                if(FBLoginCallback != null) {
                    Debug.Log("Calling FBLoginCallback");
                    FBLoginCallback.Invoke();
                }
            } else {
				Debug.Log ("Something wrong?, closing spinner");
                UIManager.CloseSpinner(UIManager.SN_LOGIN_SPINNER_ID);
                UIManager.CloseSpinner(UIManager.ADD_SOCIAL_SPINNER_ID);
            }
        } else {
            UIManager.CloseSpinner(UIManager.SN_LOGIN_SPINNER_ID);
            UIManager.CloseSpinner(UIManager.ADD_SOCIAL_SPINNER_ID);
        }
		FBLoginCallback = null;
    }

	/// <summary>
	/// Both events are subscribed before the dialog opens. A null callback keeps any callback
	/// already stored.
	/// </summary>
	public static void TwitterLogin(Action<string> callback = null, bool silent = false) {
        if(Application.internetReachability == NetworkReachability.NotReachable) return;   
        TwitterManager.loginSucceededEvent += OnTwitterLogin;
		TwitterManager.loginFailedEvent += OnTwitterLoginFail;
        if(callback != null)
            TwitterLoginCallback = callback;
        TwitterCombo.showLoginDialog(); 
    }

	private static void OnTwitterLoginFail(string r) {
		UIManager.CloseSpinner(UIManager.SN_LOGIN_SPINNER_ID);
		UIManager.CloseSpinner(UIManager.ADD_SOCIAL_SPINNER_ID);
		TwitterLoginCallback = null;
		TwitterManager.loginFailedEvent -= OnTwitterLoginFail;
	}

    /// <summary>
    /// Detaching first makes the handler run once per login call.
    /// </summary>
    private static void OnTwitterLogin(string username) {
        TwitterManager.loginSucceededEvent -= OnTwitterLogin;

		if(TwitterLoginCallback != null)
			TwitterLoginCallback(username);

		TwitterLoginCallback = null;
    }

	/// <summary>
	/// Waits in real time via realtimeSinceStartup, so Time.timeScale does not stretch the delay.
	/// </summary>
	private static IEnumerator _HideSpinner(float delay) {
		float t = Time.realtimeSinceStartup;

		while(Time.realtimeSinceStartup - t < delay)
			yield return 0;
		
		UIManager.CloseSpinner(UIManager.SN_LOGIN_SPINNER_ID);
		UIManager.CloseSpinner(UIManager.ADD_SOCIAL_SPINNER_ID);
	}

	/// <summary>
	/// Unlike TwitterLogin, a null callback here clears any stored one.
	/// </summary>
	public static void GplusLogin(Action<string, string, string> callback = null, bool silent = false) {
        if(Application.internetReachability == NetworkReachability.NotReachable) return;   
		GplusLoginCallback = callback;
        GooglePlayGames.Login(OnGplusLogin);
	} 

    /// <summary>
    /// On success the callback gets the id, name and picture and is cleared. On failure it is
    /// called with three nulls and stays stored.
    /// </summary>
    private static void OnGplusLogin(bool success, string userID, string username, string pic) {
        if(success) {
			if(GplusLoginCallback != null)
				GplusLoginCallback(userID, username, pic);

			GplusLoginCallback = null;
        } else {
            BetterMonoBehaviour<SocialManager>.Instance.LogError("Gplus login error:", userID);
            UIManager.CloseSpinner(UIManager.SN_LOGIN_SPINNER_ID);
            UIManager.CloseSpinner(UIManager.ADD_SOCIAL_SPINNER_ID);
            UIManager.ShowToast("Errore di login");
            if(GplusLoginCallback != null)
                GplusLoginCallback(null, null, null);
        }
	}
}
