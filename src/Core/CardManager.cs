/*
 * Animates one card's flip, movement, rotation and scale with the NGUI tweens on its own object,
 * all started by one UIPlayTween whose tweenGroup picks which tweens play. Each animated path
 * calls PreAnimation to count the animation and move the card under the moving container for its
 * orientation. ExecuteCallbacks later runs the callback and calls PostAnimation once per count,
 * returning the card to the static container at zero. On an inactive object the public methods set
 * the end state directly.
 */
using UnityEngine;
using System.Collections.Generic;
using Daltebex;

public class CardManager : BetterMonoBehaviour<CardManager> {
	
	[SerializeField]
	public UIPlayTween anim;
	[SerializeField]
	public TweenRotation rot;
	[SerializeField]
	public TweenPosition move;
	[SerializeField]
	public TweenScale scale;
	
	[SerializeField]
	public AnimationCurve Smoothed;
	[SerializeField]
	public AnimationCurve Linear;
	
	[System.NonSerialized]
	public bool ForceKeepOnMovingLayer = false;
	[System.NonSerialized]
	public bool moving = false;
	[System.NonSerialized]
	public System.Action ChangeTween;
	
	/// <summary>
	/// Pending PreAnimation calls not yet matched by PostAnimation; the card stays on the moving
	/// container while this is above zero.
	/// </summary>
	private int Animations = 0;
	
	void Awake() {
		Linear = UIManager.Instance.Linear;
		Smoothed = UIManager.Instance.Smoothed;
		anim = GetComponent<UIPlayTween>();
		rot = GetComponent<TweenRotation>();
		scale = GetComponent<TweenScale>();
		move = GetComponent<TweenPosition>();
	}
	
	private bool MovingThis { get { return Animations > 0; } }
	/// <summary>
	/// Reads the shared moving container's child count, so it covers all cards rather than this
	/// one.
	/// </summary>
	public static bool AnimationRunning { get { return TableManager.NonStatic.childCount > 1; } }
	
	private int _depth = 0;
	/// <summary>
	/// Keeps Back one below Front, e.g. depth 10 gives Back 9 and Front 10.
	/// </summary>
	public int depth {
		get {
			return _depth;
		}
		set {
			_depth = value;
			if (Back != null) {
				Back.depth = (_depth - 1);
			}
			if (Front != null) {
				Front.depth = _depth;
			}
		}
	}
	
	private UISprite _back;
	/// <summary>
	/// Found lazily by child name; a missing child returns null uncached, so later reads retry.
	/// </summary>
	public UISprite Back {
		get {
			if (_back == null) {
				if (transform == null || transform.Find("Back") == null) {
					return null;
				}
				_back = transform.Find("Back").GetComponent<UISprite>();
			}
			return _back;
		}
	}
	
	private UISprite _front;
	public UISprite Front {
		get {
			if (_front == null) {
				if (transform == null || transform.Find("Front") == null) {
					return null;
				}
				_front = transform.Find("Front").GetComponent<UISprite>();
			}
			return _front;
		}
	}
	
	/// <summary>
	/// Read from the preference on every access; unknown values fall back to 0.15 s.
	/// </summary>
	public float FlipDuration {
		get {
			switch (BetterPrefs.GetInt("AnimationSpeed", 1)) {
				// Slow
				case 0:
					return 0.3f;
				// Normal
				case 1:
					return 0.15f;
				// Fast
				case 2:
					return 0.05f;
				// Instant
				case -100:
					return 0.01f;
				default:
					return 0.15f;
			}
		}
	}
	
	public float MoveDuration {
		get {
			switch (BetterPrefs.GetInt("AnimationSpeed", 1)) {
				// Slow
				case 0:
					return 0.75f;
				// Normal
				case 1:
					return 0.5f;
				// Fast
				case 2:
					return 0.25f;
				// Instant
				case -100:
					return 0.01f;
				default:
					return 0.5f;
			}
		}
	}
	
	/// <summary>
	/// Polls level time each frame until delay passes, then runs the delegate unless Unity reports
	/// this card destroyed.
	/// </summary>
	System.Collections.IEnumerator ExecuteDelegate(EventDelegate d, float delay) {
		float t = Time.timeSinceLevelLoad;
		while ((Time.timeSinceLevelLoad - t) < delay) {
			yield return 0;
		}
		if (this != null && d != null) {
			d.Execute();
		}
	}
	
	public void TweenTransform() {
		move.from = transform.localPosition;
		rot.from = transform.localEulerAngles;
		scale.from = transform.localScale;
	}
	
	public void SetSprite(int id) {
		Front.spriteName = id.ToString();
	}
	
	/// <summary>
	/// Reparents only when the parent differs, so nested calls just add to the count.
	/// </summary>
	public void PreAnimation(bool clear = true) {
		Animations++;
		Transform p = TableManager.NonStatic.Find(OrientationManager.GetOrientationFromLayer(gameObject.layer));
		if (transform.parent != p) {
			transform.parent = p;
			RefreshParent();
		}
	}
	
	/// <summary>
	/// The guard keeps the count from going negative; ResetMoving clears moving 0.5 s later only if
	/// nothing restarted.
	/// </summary>
	public void PostAnimation() {
		if (Animations > 0) {
			Animations--;
		}
		if (!MovingThis && !ForceKeepOnMovingLayer) {
			transform.parent = TableManager.Static.Find(OrientationManager.GetOrientationFromLayer(gameObject.layer));
			RefreshParent();
			Invoke("ResetMoving", 0.5f);
		}
	}
	
	void ResetMoving() {
		if (!MovingThis) {
			moving = false;
		}
	}
	
	public void RefreshParent() {
		Back.ParentHasChanged();
		Front.ParentHasChanged();
	}
	
	public void Scale(float newScale, EventDelegate Callback = null, float duration = -1, AnimationCurve curve = null) {
		
		// Coroutines cannot run on an inactive object, so the scale is snapped and UIManager
		// delays the callback.
		if (NGUITools.GetActive(gameObject)) {
			_Scale(newScale, Callback, duration, curve);
		}
		else {
			transform.localScale = new Vector3(newScale, newScale, 1);
			if (Callback != null) {
				UIManager.Instance.StartCoroutine(ExecuteDelegate(Callback, MoveDuration * 0.75f));
			}
		}
	}
	
	private void _Scale(float newScale, EventDelegate Callback = null, float duration = -1, AnimationCurve curve = null) {
		
		PreAnimation();
		
		// Playing group 5 starts only the scale tween; move and rotation sit in group 50 and are
		// left alone.
		move.tweenGroup = 50;
		rot.tweenGroup = 50;
		scale.tweenGroup = 5;
		
		scale.from = transform.localScale;
		scale.to = new Vector3(newScale, newScale, 1);
		// -1 means default: 0.9 of MoveDuration, e.g. 0.45 s at normal speed.
		if (duration == -1) {
			scale.duration = MoveDuration * 0.9f;
		}
		else {
			scale.duration = duration;
		}
		if (curve == null) {
			curve = UIManager.Instance.Linear;
		}
		scale.animationCurve = curve;
		
		anim.tweenGroup = 5;
		anim.resetOnPlay = true;
		anim.Play();
		
		// Execute callback
		StartCoroutine(ExecuteCallbacks(scale.duration, Callback, 1));
	}
	
	public void Flip(EventDelegate Callback = null) {
		
		if (NGUITools.GetActive(gameObject)) {
			_Flip(Callback);
		}
		else {
			
			// Front being enabled is the face state: front showing turns the card to 180 and sets
			// the back sprite to "b", otherwise back to 0 and "f".
			if (Front.enabled) {
				transform.SetLocalRotationY(180);
				Front.enabled = false;
				Back.spriteName = "b";
			}
			else {
				transform.SetLocalRotationY(0);
				Front.enabled = true;
				Back.spriteName = "f";
			}
			
			if (Callback != null) {
				UIManager.Instance.StartCoroutine(ExecuteDelegate(Callback, FlipDuration));
			}
		}
	}
	
	bool startingFront;
	
	private void _Flip(EventDelegate Callback = null) {
		
		PreAnimation();
		
		// Group 1 plays only the rotation tween, toggling y between 0 and 180.
		rot.tweenGroup = 1;
		scale.tweenGroup = 50;
		move.tweenGroup = 50;
		
		rot.from = transform.localEulerAngles;
		if (Front.enabled) {
			rot.to.y = 180;
		}
		else {
			rot.to.y = 0;
		}
		
		startingFront = Front.enabled;
		// CheckFront is polled from 0.05 s at 0.03 s intervals until it swaps the face and cancels
		// itself.
		InvokeRepeating("CheckFront", 0.05f, 0.03f);
		
		anim.tweenGroup = 1;
		anim.resetOnPlay = true;
		anim.Play();
		
		// Execute callback
		StartCoroutine(ExecuteCallbacks(rot.duration, Callback));
	}
	
	public void Move(Vector3 to, List<Quaternion> rotation, bool flip = false, EventDelegate Callback = null, float? scaling = null, float duration = -1, bool linear = false) {
		
		if (NGUITools.GetActive(gameObject)) {
			// Already at the target with no flip, nothing is counted and a zero delay runs the
			// callback at once.
			if (!transform.localPosition.Approximately(to) || flip) {
				StartCoroutine(_Move(to, rotation, flip, Callback, scaling, duration, linear));
			}
			else {
				if (Callback != null) {
					UIManager.Instance.StartCoroutine(ExecuteDelegate(Callback, 0));
				}
			}
		}
		else {
			transform.localPosition = to;
			// rotation must not be null; only its last entry is applied when snapping.
			if(rotation.Count > 0) {
                transform.localRotation = rotation[rotation.Count-1];					
			}
			if (flip) {
				if(Front.enabled){
					transform.SetLocalRotationY(180);
	                Front.enabled = false;
	                Back.spriteName = "b";
				} else {
					transform.SetLocalRotationY(0);
	                Front.enabled = true;
	                Back.spriteName = "f";
				}
			}
			if (scaling != null) {
				transform.localScale = new Vector3((float)scaling, (float)scaling, (float)scaling);
			}
			if (Callback != null) {
				UIManager.Instance.StartCoroutine(ExecuteDelegate(Callback, (duration == -1 ? MoveDuration : duration)));
			}
		}
	}
	
	private System.Collections.IEnumerator _Move(Vector3 to, List<Quaternion> rotation, bool flip = false, EventDelegate Callback = null, float? scaling = null, float duration = -1, bool linear = false) {
		
		PreAnimation();
		moving = true;
		
		if (duration == -1) {
			duration = MoveDuration;
		}
		
		move.duration = duration;
		// A running tween already heading to this target is not replayed; only duration and curve
		// change.
		bool reset = !move.isActiveAndEnabled || !move.to.Approximately(to);
		if(reset) {
			move.from = transform.localPosition;
		}
		move.to = to;
		if(linear) {
			move.animationCurve = Linear;
		} else {
			move.animationCurve = Smoothed;
		}
		
		if(flip || rotation.Count > 0) {
	        
	        rot.duration = duration;
	        
	        // A second count for the rotation, matched by the 2 passed to ExecuteCallbacks below.
	        PreAnimation(false);
	        rot.tweenGroup = 0;
	        
			rot.from = transform.localEulerAngles;
			rot.to = rot.from;
			
			if (flip) {
				if (Front.enabled) {
					rot.to.y = 180;
				} else {
					rot.to.y = 0;
				}
				
				startingFront = Front.enabled;
				InvokeRepeating("CheckFront", 0.05f, 0.03f);
			}
			if (rotation.Count > 0) {
		        float angle = rotation[0].eulerAngles.z;
		        if(OrientationManager.GetOrientationFromLayer(gameObject.layer).Equals(UIElements.Landscape)) {
		            angle -= OrientationManager.LandscapeRotation;
		        }
		        // Picks the equivalent angle with the shorter turn from the current z, e.g. from
		        // 10 to 350: |350-10-360| = 20 beats 340, so the target becomes -10.
		        if(angle > 0 && Mathf.Abs(angle - rot.from.z - 360) < Mathf.Abs(angle - rot.from.z)) {
		            angle -= 360;
		        } else if(angle < 0 && Mathf.Abs(angle - rot.from.z + 360) < Mathf.Abs(angle - rot.from.z)) {
		            angle += 360;
		        }
		        rot.to.z = angle;
			}
	    }
	    else
	    {
	        rot.tweenGroup = 50;
	    }
	    
		// Group 0 plays the move tween, and the rotation only when set to group 0 above.
		move.tweenGroup = 0;
		anim.tweenGroup = 0;
				
		anim.resetOnPlay = true;
		if(reset) {
			anim.Play();
		}
		
		StartCoroutine(ExecuteCallbacks(move.duration, Callback, (flip || rotation.Count > 0 ? 2 : 1)));
		
		// A second rotation entry replaces the rotation target halfway, with x and y taken from
		// it.
		if(rotation.Count > 1) {
			float t = Time.timeSinceLevelLoad;
			while ((Time.timeSinceLevelLoad - t) < (duration * 0.5f)) {
				yield return 0;
			}
			float angle = rotation[1].eulerAngles.z;
	        if(OrientationManager.GetOrientationFromLayer(gameObject.layer).Equals(UIElements.Landscape)) {
	            angle -= OrientationManager.LandscapeRotation;
	        }
	        if(angle > 0 && Mathf.Abs(angle - rot.from.z - 360) < Mathf.Abs(angle - rot.from.z)) {
	            angle -= 360;
	        } else if(angle < 0 && Mathf.Abs(angle - rot.from.z + 360) < Mathf.Abs(angle - rot.from.z)) {
	            angle += 360;
	        }
			rot.to = new Vector3(rotation[1].eulerAngles.x, rotation[1].eulerAngles.y, angle);
		}
	}
	
	/// <summary>
	/// The extra 0.1 s after the callback delays the PostAnimation calls that may reparent the
	/// card.
	/// </summary>
	System.Collections.IEnumerator ExecuteCallbacks(float delay, EventDelegate callback, int animations = 1) {
		float t = Time.timeSinceLevelLoad;
		while ((Time.timeSinceLevelLoad - t) < delay) {
			yield return 0;
		}
		if (callback != null) {
			callback.Execute();
		}
		yield return new WaitForSeconds(0.1f);
		for (int i = 0; i < animations; i++) {
			PostAnimation();
		}
	}
	
	/// <summary>
	/// Swaps the face as the card passes 90 degrees of world y rotation: from front it hides Front
	/// and shows "b", from back the reverse.
	/// </summary>
	private void CheckFront() {
		
		if (startingFront) {
			if (Mathf.Abs(transform.eulerAngles.y) >= 90) {
				Front.enabled = false;
				Back.spriteName = "b";
				CancelInvoke("CheckFront");
			}
		}
		else {
			if (Mathf.Abs(transform.eulerAngles.y) <= 90) {
				Front.enabled = true;
				Back.spriteName = "f";
				CancelInvoke("CheckFront");
			}
		}
	}
}
