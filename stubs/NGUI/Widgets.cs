// Stand-in for NGUI's rectangles: UIRect (anchors), UIWidget, sprites, labels, textures, UIPanel, UIRoot. Sizes and sides, no rendering.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public enum AnchorUpdate { OnEnable, OnUpdate, OnStart }

    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint(float relative) { this.relative = relative; }

        public void Set(float relative, float absolute) { this.relative = relative; this.absolute = Mathf.FloorToInt(absolute + 0.5f); }
        public void Set(Transform target, float relative, float absolute) { this.target = target; Set(relative, absolute); }

        // The anchored edge in relativeTo's space: along x when horizontal, else along y.
        internal float Edge(Transform relativeTo, bool horizontal)
        {
            UIRect rect = target.GetComponent<UIRect>();
            Vector3[] s = rect != null ? rect.GetSides(relativeTo) : target.GetComponent<Camera>() != null ? ScreenSides(target, relativeTo) : null;
            if (s == null)
            {
                Vector3 p = relativeTo != null ? relativeTo.InverseTransformPoint(target.position) : target.position;
                return (horizontal ? p.x : p.y) + absolute;
            }
            return (horizontal ? Mathf.Lerp(s[0].x, s[2].x, relative) : Mathf.Lerp(s[3].y, s[1].y, relative)) + absolute;
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

    bool mAnchorNow;

    public abstract float alpha { get; set; }
    public abstract Vector3[] GetSides(Transform relativeTo);
    protected abstract void OnAnchor();

    protected virtual void Awake() { }
    protected void OnEnable() { if (updateAnchors == AnchorUpdate.OnEnable) mAnchorNow = true; }
    protected void Start() { if (updateAnchors == AnchorUpdate.OnStart) mAnchorNow = true; }

    protected void Update()
    {
        if (updateAnchors != AnchorUpdate.OnUpdate && !mAnchorNow) return;
        mAnchorNow = false;
        UpdateAnchors();
    }

    internal bool isAnchored => leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null;

    public void UpdateAnchors() { if (isAnchored) OnAnchor(); }
    public void ResetAndUpdateAnchors() => UpdateAnchors();

    // Left, top, right, bottom mid-points of a local rectangle of t, in world space or relativeTo's space.
    internal static Vector3[] Sides(Transform t, float x0, float y0, float x1, float y1, Transform relativeTo)
    {
        float cx = (x0 + x1) * 0.5f, cy = (y0 + y1) * 0.5f;
        Vector3[] s = { new Vector3(x0, cy, 0f), new Vector3(cx, y1, 0f), new Vector3(x1, cy, 0f), new Vector3(cx, y0, 0f) };
        for (int i = 0; i < 4; i++)
        {
            if (t != null) s[i] = t.TransformPoint(s[i]);
            if (relativeTo != null) s[i] = relativeTo.InverseTransformPoint(s[i]);
        }
        return s;
    }

    // The screen seen by a camera: Screen.width x Screen.height units of the camera's local space.
    internal static Vector3[] ScreenSides(Transform cam, Transform relativeTo) =>
        Sides(cam, -Screen.width * 0.5f, -Screen.height * 0.5f, Screen.width * 0.5f, Screen.height * 0.5f, relativeTo);
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    int mWidth = 100, mHeight = 100;
    Pivot mPivot = Pivot.Center;
    Color mColor = Color.white;

    public int depth { get; set; }
    /// <summary>
    /// No minimum is enforced here, so zero or negative sizes are stored as given; NGUI clamps a
    /// widget's width and height to minWidth and minHeight, which is 2 for a plain widget.
    /// </summary>
    public int width { get => mWidth; set => SetDimensions(value, mHeight); }
    public int height { get => mHeight; set => SetDimensions(mWidth, value); }
    public virtual Vector2 localSize => new Vector2(mWidth, mHeight);
    public Color color { get => mColor; set => mColor = value; }
    public override float alpha { get => mColor.a; set => mColor.a = value; }

    public Pivot pivot
    {
        get => mPivot;
        set
        {
            if (mPivot == value) return;
            Vector3 before = Corners()[0];
            mPivot = value;
            transform.position += before - Corners()[0];
        }
    }

    internal static Vector2 PivotOffset(Pivot p) => new Vector2((int)p % 3 * 0.5f, 1f - (int)p / 3 * 0.5f);

    // Keeps the pivot in place; an anchored edge keeps the new size by moving its offset.
    public void SetDimensions(int w, int h)
    {
        Vector3 p = transform.localPosition;
        Vector2 o = PivotOffset(mPivot);
        int dl = Mathf.RoundToInt(o.x * (mWidth - w)), db = Mathf.RoundToInt(o.y * (mHeight - h));
        if (leftAnchor.target != null) leftAnchor.absolute += dl;
        if (rightAnchor.target != null) rightAnchor.absolute += dl + w - mWidth;
        if (bottomAnchor.target != null) bottomAnchor.absolute += db;
        if (topAnchor.target != null) topAnchor.absolute += db + h - mHeight;
        mWidth = w;
        mHeight = h;
    }

    /// <summary>
    /// Both are empty in this stub; in NGUI, MarkAsChanged flags the widget for a geometry rebuild
    /// and ParentHasChanged looks up its panel again after reparenting.
    /// </summary>
    public void MarkAsChanged() { }
    public void ParentHasChanged() { }

    internal Vector3[] Corners()
    {
        Vector2 o = PivotOffset(mPivot);
        float x0 = -o.x * mWidth, y0 = -o.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
        Transform t = transform;
        return new[] { t.TransformPoint(x0, y0, 0f), t.TransformPoint(x0, y1, 0f), t.TransformPoint(x1, y1, 0f), t.TransformPoint(x1, y0, 0f) };
    }

    public override Vector3[] GetSides(Transform relativeTo)
    {
        Vector2 o = PivotOffset(mPivot);
        float x0 = -o.x * mWidth, y0 = -o.y * mHeight;
        return Sides(transform, x0, y0, x0 + mWidth, y0 + mHeight, relativeTo);
    }

    protected override void OnAnchor()
    {
        Transform parent = transform.parent;
        Vector3 pos = transform.localPosition;
        Vector2 o = PivotOffset(mPivot);
        float lt = pos.x - o.x * mWidth, rt = lt + mWidth, bt = pos.y - o.y * mHeight, tt = bt + mHeight;
        if (leftAnchor.target != null) lt = leftAnchor.Edge(parent, true);
        if (rightAnchor.target != null) rt = rightAnchor.Edge(parent, true);
        if (bottomAnchor.target != null) bt = bottomAnchor.Edge(parent, false);
        if (topAnchor.target != null) tt = topAnchor.Edge(parent, false);
        Vector3 np = new Vector3((float)Math.Round(Mathf.Lerp(lt, rt, o.x)), (float)Math.Round(Mathf.Lerp(bt, tt, o.y)), pos.z);
        if (np != pos) transform.localPosition = np;
        mWidth = Math.Max(2, Mathf.FloorToInt(rt - lt + 0.5f));
        mHeight = Math.Max(2, Mathf.FloorToInt(tt - bt + 0.5f));
    }
}

public class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }

    float mFill = 1f;

    public Type type { get; set; }
    public float fillAmount { get => mFill; set => mFill = Mathf.Clamp01(value); }
    public bool invert { get; set; }
}

[Serializable]
public class UISpriteData
{
    public string name;
    public int width, height;
}

// Holds its sprites' names and sizes (the art itself is not here); the host fills spriteList.
public class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> spriteList = new List<UISpriteData>();
    internal UISpriteData GetSprite(string name) => spriteList.Find(s => s.name == name);
}

public class UISprite : UIBasicSprite
{
    public UIAtlas atlas { get; set; }
    public string spriteName { get; set; }

    public UISpriteData GetAtlasSprite() => atlas != null && !string.IsNullOrEmpty(spriteName) ? atlas.GetSprite(spriteName) : null;

    public void MakePixelPerfect()
    {
        UISpriteData sp = GetAtlasSprite();
        if (sp == null || type == Type.Tiled) return;
        // The size here uses only the sprite's width and height, rounded up to even; NGUI also
        // adds the sprite's padding, scales by the atlas pixel size and leaves a bordered sliced
        // sprite unsized.
        SetDimensions(sp.width + (sp.width & 1), sp.height + (sp.height & 1));
    }
}

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    string mText = "";

    public string text { get => mText; set => mText = value ?? ""; }
    public Overflow overflowMethod { get; set; }
    public Color effectColor { get; set; } = Color.black;

    // Lays the text out as its lines over the label's rectangle, each character an equal share of its line.
    public string GetUrlAtPosition(Vector3 worldPos)
    {
        Vector3 p = transform.InverseTransformPoint(worldPos);
        Vector2 o = PivotOffset(pivot);
        float fx = (p.x + o.x * width) / width, fy = 1f - (p.y + o.y * height) / height;
        if (fx < 0f || fx >= 1f || fy < 0f || fy >= 1f) return null;
        string[] lines = mText.Split('\n');
        string line = lines[(int)(fy * lines.Length)];
        int target = (int)(fx * Regex.Replace(line, @"\[[^\]]*\]", "").Length), n = 0;
        string url = null;
        for (int i = 0; i < line.Length; i++)
        {
            int end = line[i] == '[' ? line.IndexOf(']', i) : -1;
            if (end > i)
            {
                string tag = line.Substring(i + 1, end - i - 1);
                if (tag.StartsWith("url=")) url = tag.Substring(4);
                else if (tag == "/url") url = null;
                i = end;
            }
            else if (n++ == target) return url;
        }
        return null;
    }
}

public class UITexture : UIWidget
{
    public Texture mainTexture { get; set; }
}

public class UIDrawCall
{
    public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }
}

public class UIPanel : UIRect
{
    float mAlpha = 1f;

    public bool widgetsAreStatic;
    public int depth { get; set; }
    public override float alpha { get => mAlpha; set => mAlpha = Mathf.Clamp01(value); }
    public UIDrawCall.Clipping clipping { get; set; }
    public Vector4 baseClipRegion { get; set; } = new Vector4(0f, 0f, 300f, 200f);
    public Vector2 clipOffset { get; set; }

    // Centre and size of what the panel shows, in its own space: the clip region, or the screen when not clipped.
    internal Vector4 region => clipping != UIDrawCall.Clipping.None
        ? new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w)
        : new Vector4(0f, 0f, Screen.width, Screen.height);

    /// <summary>
    /// For an unclipped panel these are the raw Screen.width and Screen.height; NGUI scales the
    /// screen size by the UIRoot's pixel size adjustment.
    /// </summary>
    public float width => region.z;
    public float height => region.w;

    public override Vector3[] GetSides(Transform relativeTo)
    {
        if (clipping == UIDrawCall.Clipping.None)
        {
            Camera cam = Camera.main;
            return ScreenSides(cam != null ? cam.transform : null, relativeTo);
        }
        Vector4 r = region;
        return Sides(transform, r.x - r.z * 0.5f, r.y - r.w * 0.5f, r.x + r.z * 0.5f, r.y + r.w * 0.5f, relativeTo);
    }

    // As in NGUI, anchors move the clip region of a clipped panel and do nothing to an unclipped one.
    protected override void OnAnchor()
    {
        if (clipping == UIDrawCall.Clipping.None) return;
        Transform parent = transform.parent;
        Vector3 pos = transform.localPosition;
        Vector4 r = region;
        float lt = pos.x + r.x - r.z * 0.5f, rt = lt + r.z, bt = pos.y + r.y - r.w * 0.5f, tt = bt + r.w;
        if (leftAnchor.target != null) lt = leftAnchor.Edge(parent, true);
        if (rightAnchor.target != null) rt = rightAnchor.Edge(parent, true);
        if (bottomAnchor.target != null) bt = bottomAnchor.Edge(parent, false);
        if (topAnchor.target != null) tt = topAnchor.Edge(parent, false);
        baseClipRegion = new Vector4((lt + rt) * 0.5f - pos.x - clipOffset.x, (bt + tt) * 0.5f - pos.y - clipOffset.y, Math.Max(2f, rt - lt), Math.Max(2f, tt - bt));
    }
}

/// <summary>
/// Empty here; NGUI's UIRoot scales its transform so that the screen maps to its chosen virtual
/// height, which nothing in this stub does.
/// </summary>
public class UIRoot : MonoBehaviour { }
