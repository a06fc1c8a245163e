/*
 * Plays every UITweener of one group on a target, optionally with its children, and reports
 * completion through onFinished and an optional SendMessage receiver. Play starts a coroutine that
 * waits for any earlier run to end, skips tweens already at their end value, animates those whose
 * orientation panel is active, and snaps the rest to their to or from value. mActive counts
 * started tweens; each scheduled OnFinished call, and each tweened object that turns inactive in
 * Update, decrements it, and zero fires the callbacks. Panels with static widgets are unfrozen for
 * the run and refrozen half a second after.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Daltebex;

[ExecuteInEditMode]
public class OptimizedPlayTween : MonoBehaviour
{
	public AnimationOrTween.Direction playDirection = AnimationOrTween.Direction.Forward;
	public GameObject tweenTarget;
	public int tweenGroup;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public bool resetOnPlay = false;
	public bool resetIfDisabled = false;
	public AnimationOrTween.DisableCondition disableWhenFinished = AnimationOrTween.DisableCondition.DoNotDisable;
	public bool includeChildren = false;
	public bool blockInteraction = false;

	[SerializeField]
	[HideInInspector]
	GameObject eventReceiver;
	[SerializeField]
	[HideInInspector]
	string callWhenFinished;

	UITweener[] mTweens;
	List<UIPanel> mPanels;
	List<GameObject> mObjects;
	int mActive = 0;
	UICamera cam;

	public bool IsPlaying
	{
		get { return mActive > 0; }
	}

	void Awake ()
	{
		// When the onFinished list is valid, the serialized receiver and method name are dropped
		// so completion is reported one way only.
		if (eventReceiver != null && EventDelegate.IsValid(onFinished)) 
		{
			eventReceiver = null;
			callWhenFinished = null;
		}
		if(Camera.main != null)
			cam = Camera.main.GetComponent<UICamera>();
	}

	void Start ()
	{
		if (tweenTarget == null) tweenTarget = gameObject;
	}

	void Update ()
	{
		// Runs only when disableWhenFinished is set: once no group tween is still enabled, the
		// target is deactivated if the stopped tweens ended in the direction named by
		// disableWhenFinished, and mTweens is cleared so this check stops.
		if (disableWhenFinished != AnimationOrTween.DisableCondition.DoNotDisable && mTweens != null)
		{
			bool isFinished = true;
			bool properDirection = true;
			
			for (int i = 0, imax = mTweens.Length; i < imax; ++i)
			{
				UITweener tw = mTweens[i];
				
				if (tw.tweenGroup != tweenGroup) continue;
				
				if (tw.enabled)
				{
					isFinished = false;
					break;
				}
				else if (tw.direction != (AnimationOrTween.Direction)disableWhenFinished)
				{
					properDirection = false;
				}
			}
			
			if (isFinished)
			{
				if (properDirection) NGUITools.SetActive(tweenTarget, false);
				mTweens = null;
			}
		}
		
		// A tweened object that became inactive counts as finished: it is removed from the list
		// and OnFinished is called for it.
		if (mTweens != null && mObjects.Count > 0)
			for (int i = mObjects.Count - 1; i >= 0; --i)
				if (!NGUITools.GetActive(mObjects [i])) {
					mObjects.RemoveAt (i);
					OnFinished ();
				}
	}

	public bool Play (bool forward)
	{
		StartCoroutine(_Play(forward));
		return true;
	}

	private bool OrientationPanelIsActive(UITweener tw) {
		try {
			// Picks the Portrait or Landscape child of this object by the tween's layer and
			// reports whether it is active; a missing child is logged and counts as active.
			return tw.gameObject.layer == OrientationManager.PortraitLayer ? transform.Find(UIElements.Portrait).gameObject.activeSelf : transform.Find(UIElements.Landscape).gameObject.activeSelf;
		} catch(Exception e) {
			Debug.LogError(e.StackTrace);
			return true;
		}
	}

	IEnumerator _Play (bool forward)
	{
		while(mActive > 0) yield return 0;
		if(blockInteraction) cam.eventReceiverMask = 0;

		mActive = 0;
		GameObject go = (tweenTarget == null) ? gameObject : tweenTarget;
		mTweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();
		UIPanel[] ps = includeChildren ? go.GetComponentsInChildren<UIPanel>() : go.GetComponents<UIPanel>();
		mPanels = new List<UIPanel>();
		mObjects = new List<GameObject>();
		
		foreach (UIPanel p in ps) {
			// Static panels don't follow moving widgets, so they are unfrozen and remembered for
			// _OnFinished to refreeze.
			if(p.widgetsAreStatic) {
				p.widgetsAreStatic = false;
				mPanels.AddOnce(p);
			}
		}
		
		if (mTweens.Length > 0)
		{
			if (playDirection == AnimationOrTween.Direction.Reverse)
				forward = !forward;
			
			int i = 0, imax = mTweens.Length;
			for (; i < imax; ++i)
			{
				UITweener tw = mTweens [i];

				if (tw.tweenGroup == tweenGroup)
				{
					Transform tr = tw.transform;
					
					UIWidget w = tr.GetComponent<UIWidget>();
					BoxCollider c3D = tr.GetComponent<BoxCollider>();
					BoxCollider2D c2D = tr.GetComponent<BoxCollider2D>();

					// A tween whose target already equals its to value is skipped in either
					// direction; the rotation, fill, height and alpha checks below follow the same
					// rule.
					if(tw.GetType() == typeof(TweenPosition) && tw.transform.localPosition == ((TweenPosition)tw).to)
						continue;
					if(tw.GetType() == typeof(TweenScale) && tr.localScale == ((TweenScale)tw).to)
						continue;
					if(tw.GetType() == typeof(TweenRotation)) {
						if(tr.localEulerAngles == ((TweenRotation)tw).to)
							continue;
					} else if(tw.GetType() == typeof(TweenFill)) {
						UISprite s = tr.GetComponent<UISprite>();
						if(s != null && s.fillAmount == ((TweenFill)tw).to)
							continue;
					} else {
						if(tw.GetType() == typeof(TweenHeight) && w != null && w.height == ((TweenHeight)tw).to)
							continue;
						if(tw.GetType() == typeof(TweenAlpha) && w != null && w.alpha == ((TweenAlpha)tw).to) 
							continue;
					}

					IgnorePlayTweenEnable ignoreEnable = tw.GetComponent<IgnorePlayTweenEnable>();
					// Animates only when the orientation panel is active and, for objects with
					// IgnorePlayTweenEnable, only when already active; otherwise the end value is
					// set at once below.
					if(OrientationPanelIsActive(tw) && (ignoreEnable == null || tw.gameObject.activeSelf)) {
						tw.gameObject.SetActive(true);
						mObjects.AddOnce(tw.gameObject);
						mActive++;
						if (playDirection == AnimationOrTween.Direction.Toggle) {
							// Completion is scheduled from duration plus delay; a 0.3 s duration
							// with a 0.1 s delay calls OnFinished at 0.4 s.
							Invoke("OnFinished", tw.duration+tw.delay);
							tw.Toggle();
						} else {
							// Playing and then resetting puts the tween at the start of the
							// requested direction before the real Play.
							if (resetOnPlay || (resetIfDisabled && !tw.enabled)) {
								tw.Play(forward);
								tw.ResetToBeginning();
							}
							Invoke("OnFinished", tw.duration+tw.delay);
							tw.Play(forward);
						}
					} else {
						if(tw.GetType() == typeof(TweenPosition))
							tw.transform.localPosition = forward ? ((TweenPosition)tw).to : ((TweenPosition)tw).from;
						else if(tw.GetType() == typeof(TweenScale))
							tr.localScale = forward ? ((TweenScale)tw).to : ((TweenScale)tw).from;
						else if(tw.GetType() == typeof(TweenRotation)) {
							// Certain named objects and tween groups get zero rotation instead of
							// their from or to angle.
							if(tr.name.Equals("Settings") && tr.parent != null && tr.parent.name.Equals("Main Menu"))
								tr.localEulerAngles = Vector3.zero;
							else if(tw.tweenGroup == 7700 || tw.tweenGroup == 7800 || tw.tweenGroup == 7701 || tw.tweenGroup == 7801)
								tr.localEulerAngles = Vector3.zero;
							else 
								tr.localEulerAngles = forward ? ((TweenRotation)tw).to : ((TweenRotation)tw).from;
						} else if(tw.GetType() == typeof(TweenFill)) {
							UISprite s = tr.GetComponent<UISprite>();
							if(s != null)
								s.fillAmount = forward ? ((TweenFill)tw).to : ((TweenFill)tw).from;
						}
						else if(tw.GetType() == typeof(TweenHeight)) {
							if(w != null)
								w.height = forward ? ((TweenHeight)tw).to : ((TweenHeight)tw).from;
						}
						else if(tw.GetType() == typeof(TweenAlpha)) {
							if(w != null)
								w.alpha = forward ? ((TweenAlpha)tw).to : ((TweenAlpha)tw).from;
						}
						else if(tw.GetType() == typeof(TweenCollider)) {
							if(c3D != null) c3D.enabled = forward ? true : false;
						}
						else if(tw.GetType() == typeof(TweenCollider2D)) {
							if(c2D != null) c2D.enabled = forward ? true : false;
						}
					}
				}
			}
		}

		// With nothing animating, the count is set to one so the single OnFinished call brings it
		// to zero and fires completion at once.
		if (mActive == 0)
		{
			mActive = 1;
			OnFinished();
		}
	}

	void OnFinished ()
	{
			if ((--mActive) == 0)
			{
				EventDelegate.Execute (onFinished);

				if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
					eventReceiver.SendMessage (callWhenFinished, SendMessageOptions.DontRequireReceiver);

				// The receiver is cleared after its first use, so SendMessage is sent at most once
				// per component.
				eventReceiver = null;
                if (blockInteraction) cam.eventReceiverMask = 1792;
                StartCoroutine(_OnFinished());
			}
	}

    private IEnumerator _OnFinished() {
        // Deactivates tweened objects whose widget or panel ended at zero alpha.
        foreach (GameObject g in mObjects) {
            UIWidget w = g.GetComponent<UIWidget>();
            if (w != null && w.alpha == 0f) {
                g.SetActive(false);
            }
            UIPanel p = g.GetComponent<UIPanel>();
            if (p != null && p.alpha == 0f) {
                g.SetActive(false);
            }
        }

        float t = Time.timeSinceLevelLoad;
        // Waits half a second of level time; if no new run has started, mTweens is cleared and the
        // unfrozen panels are made static again.
        while(Time.timeSinceLevelLoad - t < 0.5f) {
            yield return new WaitForEndOfFrame();
        }

        if (mActive == 0) {
            mTweens = null;
            foreach (UIPanel p in mPanels)
                p.widgetsAreStatic = true;
        }
    }
}
