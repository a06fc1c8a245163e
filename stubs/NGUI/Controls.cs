// Stand-in for NGUI's controls: buttons, the camera's click path, inputs, popup lists, progress bars and sliders, Localization.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public GameObject tweenTarget;
    /// <summary>
    /// This stub stores hover and pressed but never applies them, so only the normal or disabled
    /// colour is shown; NGUI's UIButtonColor tweens the target to these colours on hover and press.
    /// </summary>
    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    bool mInit;
    Color mDefaultColor = Color.white;

    public Color defaultColor
    {
        get { Init(); return mDefaultColor; }
        set { Init(); mDefaultColor = value; ShowState(); }
    }

    public virtual bool isEnabled { get => enabled; set { enabled = value; ShowState(); } }

    // First use: the target defaults to this object, the colour to its widget's.
    protected void Init()
    {
        if (mInit) return;
        mInit = true;
        if (tweenTarget == null) tweenTarget = gameObject;
        UIWidget w = tweenTarget.GetComponent<UIWidget>();
        if (w != null) mDefaultColor = w.color;
        OnInit();
    }

    protected virtual void OnInit() { }

    // Shows the normal or disabled look on the target.
    protected virtual void ShowState()
    {
        UIWidget w = tweenTarget != null ? tweenTarget.GetComponent<UIWidget>() : null;
        if (w != null) w.color = isEnabled ? mDefaultColor : disabledColor;
    }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    /// <summary>
    /// Only disabledSprite is ever shown in this stub; NGUI's UIButton also swaps to hoverSprite
    /// and pressedSprite on hover and press.
    /// </summary>
    public string hoverSprite, pressedSprite, disabledSprite;

    string mNormalSprite;

    public string normalSprite
    {
        get { Init(); return mNormalSprite; }
        set { Init(); mNormalSprite = value; ShowState(); }
    }

    // As in NGUI: enabled, and its collider (a button needs one) enabled.
    public override bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider c = GetComponent<Collider>();
            if (c != null && c.enabled) return true;
            Collider2D c2 = GetComponent<Collider2D>();
            return c2 != null && c2.enabled;
        }
        set
        {
            Init();
            if (isEnabled == value) return;
            Collider c = GetComponent<Collider>();
            Collider2D c2 = GetComponent<Collider2D>();
            if (c != null) c.enabled = value;
            else if (c2 != null) c2.enabled = value;
            else enabled = value;
            ShowState();
        }
    }

    protected override void OnInit()
    {
        UISprite s = tweenTarget.GetComponent<UISprite>();
        if (s != null) mNormalSprite = s.spriteName;
    }

    protected override void ShowState()
    {
        base.ShowState();
        UISprite s = tweenTarget != null ? tweenTarget.GetComponent<UISprite>() : null;
        if (s != null && !string.IsNullOrEmpty(mNormalSprite))
            s.spriteName = isEnabled || string.IsNullOrEmpty(disabledSprite) ? mNormalSprite : disabledSprite;
    }

    protected virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
        Init();
        current = this;
        EventDelegate.Execute(onClick);
        current = null;
    }
}

public class UICamera : MonoBehaviour
{
    public static Vector3 lastWorldPosition;
    public LayerMask eventReceiverMask = -1;

    // NGUI's delivery of an event to an object: Notify(go, "OnClick", null) is a tap, "OnPress" with true/false a press/release.
    // Like NGUI's raycast, it reaches only objects on a layer of some UICamera's eventReceiverMask (any layer when there is no UICamera).
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (!NGUITools.GetActive(go)) return;
        UICamera[] cams = FindObjectsOfType<UICamera>();
        if (cams.Length > 0 && !Array.Exists(cams, c => c.enabled && (c.eventReceiverMask & (1 << go.layer)) != 0)) return;
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }
}

public class UIInput : MonoBehaviour
{
    public static UIInput current;

    public int characterLimit;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    string mValue = "";

    /// <summary>
    /// Here this only stores the flag; in NGUI, setting isSelected selects or deselects the input
    /// through UICamera.selectedObject.
    /// </summary>
    public bool isSelected { get; set; }

    public string value
    {
        get => mValue;
        set
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (mValue == value) return;
            mValue = value;
            UIInput before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }
}

public class UIPopupList : MonoBehaviour
{
    public static UIPopupList current;

    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    string mValue;

    public string value
    {
        get => mValue;
        set
        {
            if (mValue == value) return;
            mValue = value;
            UIPopupList before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }

    public void Clear() => items.Clear();
}

public class UIProgressBar : MonoBehaviour
{
    public static UIProgressBar current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    float mValue = 1f;

    public float alpha { get; set; } = 1f;

    public float value
    {
        get => mValue;
        set
        {
            value = Mathf.Clamp01(value);
            if (mValue == value) return;
            mValue = value;
            UIProgressBar before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }
}

public class UISlider : UIProgressBar { }

public static class Localization
{
    static string[] mLanguages;

    // The languages of the header line of the "Localization" text resource ("KEY,English,Italian,..."), if there is one.
    public static string[] knownLanguages
    {
        get
        {
            if (mLanguages == null)
            {
                TextAsset t = Resources.Load<TextAsset>("Localization");
                string[] head = t != null && !string.IsNullOrEmpty(t.text) ? t.text.Split('\n')[0].Trim().Split(',') : null;
                if (head != null && head.Length > 1) mLanguages = head[1..];
            }
            return mLanguages;
        }
    }

    public static string language
    {
        get => PlayerPrefs.GetString("Language", "English");
        // The setter here only saves the choice in PlayerPrefs; NGUI's Localization.language also
        // loads that language and broadcasts OnLocalize to update localized labels.
        set => PlayerPrefs.SetString("Language", value);
    }
}
