// Stand-in for NGUI's tweens (UITweener and the tweens the game uses) and UIPlayTween: they advance with the engine clock.
using System.Collections.Generic;
using UnityEngine;

namespace AnimationOrTween
{
    public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }
    public enum DisableCondition { DisableAfterReverse = -1, DoNotDisable = 0, DisableAfterForward = 1 }
}

public abstract class UITweener : MonoBehaviour
{
    public static UITweener current;

    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
    public float delay;
    public float duration = 1f;
    public int tweenGroup;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    bool mStarted, mForward = true;
    float mFactor, mWait;

    public AnimationOrTween.Direction direction => mForward ? AnimationOrTween.Direction.Forward : AnimationOrTween.Direction.Reverse;
    public float tweenFactor { get => mFactor; set => mFactor = Mathf.Clamp01(value); }

    protected void Update()
    {
        float delta = Time.deltaTime;
        if (!mStarted) { mStarted = true; mWait = delay; }
        else mWait -= delta;
        if (mWait > 0f) return;

        mFactor += (duration > 0f ? 1f / duration : 1000f) * (mForward ? delta : -delta);
        if (duration == 0f || (mFactor > 1f && mForward) || (mFactor < 0f && !mForward))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            if (current != this)
            {
                UITweener before = current;
                current = this;
                List<EventDelegate> list = onFinished;
                onFinished = new List<EventDelegate>();
                EventDelegate.Execute(list);
                foreach (EventDelegate d in list) if (d != null && !d.oneShot) EventDelegate.Add(onFinished, d, false);
                current = before;
            }
        }
        else Sample(mFactor, false);
    }

    void Sample(float factor, bool isFinished)
    {
        float f = Mathf.Clamp01(factor);
        OnUpdate(animationCurve != null ? animationCurve.Evaluate(f) : f, isFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void Play(bool forward)
    {
        mForward = forward;
        if (!enabled) { enabled = true; mStarted = false; }
        Update();
    }

    public void PlayForward() => Play(true);

    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mForward ? 0f : 1f;
        Sample(mFactor, false);
    }

    public void Toggle()
    {
        // Any progress above zero sends this tween in reverse; NGUI's Toggle instead flips the
        // current direction, so a tween already reversing turns forward.
        mForward = !(mFactor > 0f);
        enabled = true;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from, to;
    protected override void OnUpdate(float factor, bool isFinished) => transform.localPosition = Vector3.Lerp(from, to, factor);
}

public class TweenRotation : UITweener
{
    public Vector3 from, to;
    protected override void OnUpdate(float factor, bool isFinished) =>
        transform.localRotation = Quaternion.Euler(Mathf.Lerp(from.x, to.x, factor), Mathf.Lerp(from.y, to.y, factor), Mathf.Lerp(from.z, to.z, factor));
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one, to = Vector3.one;
    protected override void OnUpdate(float factor, bool isFinished) => transform.localScale = Vector3.Lerp(from, to, factor);
}

public class TweenAlpha : UITweener
{
    public float from = 1f, to = 1f;
    protected override void OnUpdate(float factor, bool isFinished)
    {
        // Only a UIRect on this object is faded; NGUI's TweenAlpha also falls back to a
        // SpriteRenderer or a renderer's material.
        UIRect r = GetComponent<UIRect>();
        if (r != null) r.alpha = Mathf.Lerp(from, to, factor);
    }
}

public class TweenHeight : UITweener
{
    public int from = 100, to = 100;
    protected override void OnUpdate(float factor, bool isFinished)
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.height = Mathf.RoundToInt(from * (1f - factor) + to * factor);
    }
}

public class UIPlayTween : MonoBehaviour
{
    public GameObject tweenTarget;
    public int tweenGroup;
    public bool includeChildren;
    public bool resetOnPlay;
    public AnimationOrTween.Direction playDirection = AnimationOrTween.Direction.Forward;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    int mActive;

    public void Play() => Play(true);

    public void Play(bool forward)
    {
        GameObject go = tweenTarget != null ? tweenTarget : gameObject;
        if (!NGUITools.GetActive(go)) return;
        if (playDirection == AnimationOrTween.Direction.Reverse) forward = !forward;
        var tweens = new List<UITweener>();
        foreach (UITweener tw in includeChildren ? go.GetComponentsInChildren<UITweener>() : go.GetComponents<UITweener>())
            if (tw.tweenGroup == tweenGroup) tweens.Add(tw);
        mActive = tweens.Count;
        if (mActive == 0) { mActive = 1; OnTweenFinished(); return; }
        foreach (UITweener tw in tweens)
        {
            if (playDirection == AnimationOrTween.Direction.Toggle)
            {
                EventDelegate.Add(tw.onFinished, new EventDelegate(OnTweenFinished), true);
                tw.Toggle();
                continue;
            }
            if (resetOnPlay) { tw.Play(forward); tw.ResetToBeginning(); }
            EventDelegate.Add(tw.onFinished, new EventDelegate(OnTweenFinished), true);
            tw.Play(forward);
        }
    }

    void OnTweenFinished()
    {
        if (--mActive == 0) EventDelegate.Execute(onFinished);
    }
}
