// Stand-in for NGUI's layout: UIGrid, UITable, UIScrollView, UIDragScrollView, UICenterOnChild, SpringPanel, BetterList.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unlike NGUI's BetterList, which exposes a buffer array and a size field, this is a plain
/// List&lt;T&gt;, so callers read Count and index it directly.
/// </summary>
public class BetterList<T> : List<T> { }

public class UIGrid : MonoBehaviour
{
    public delegate void OnReposition();
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public float cellWidth = 200f, cellHeight = 200f;
    public bool hideInactive;
    public OnReposition onReposition;

    // As in NGUI: the grid repositions at Start and in the Update after repositionNow, then disables itself.
    public bool repositionNow { set { if (value) enabled = true; } }

    protected void Start() { Reposition(); enabled = false; }
    protected void Update() { Reposition(); enabled = false; }

    public List<Transform> GetChildList() => NGUITools.Children(transform, hideInactive);

    public virtual void Reposition()
    {
        List<Transform> list = GetChildList();
        for (int i = 0; i < list.Count; i++)
        {
            float z = list[i].localPosition.z;
            list[i].localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * i, 0f, z) : new Vector3(0f, -cellHeight * i, z);
        }
        onReposition?.Invoke();
    }
}

public class UITable : MonoBehaviour
{
    public delegate void OnReposition();

    public int columns;
    public Vector2 padding;
    public bool hideInactive = true;
    public OnReposition onReposition;

    protected void Start() => Reposition();

    public List<Transform> GetChildList() => NGUITools.Children(transform, hideInactive);

    // Rows downwards, each child's widget bounds top-left at its cell's corner; cells as wide and tall as their column and row.
    public virtual void Reposition()
    {
        List<Transform> list = GetChildList();
        int n = list.Count, cols = columns > 0 ? columns : Math.Max(n, 1);
        var min = new Vector2[n];
        var max = new Vector2[n];
        var colW = new float[cols];
        var rowH = new float[(n + cols - 1) / cols];
        for (int i = 0; i < n; i++)
        {
            NGUITools.WidgetBounds(list[i], list[i], out min[i], out max[i]);
            colW[i % cols] = Math.Max(colW[i % cols], max[i].x - min[i].x);
            rowH[i / cols] = Math.Max(rowH[i / cols], max[i].y - min[i].y);
        }
        float x = 0f, y = 0f;
        for (int i = 0; i < n; i++)
        {
            list[i].localPosition = new Vector3(x - min[i].x + padding.x, -y - max[i].y - padding.y, list[i].localPosition.z);
            x += colW[i % cols] + padding.x * 2f;
            if (i % cols == cols - 1) { x = 0f; y += rowH[i / cols] + padding.y * 2f; }
        }
        onReposition?.Invoke();
    }
}

// Scrolling moves the panel's transform and shifts its clip offset the other way, as NGUI does.
[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }
    public enum DragEffect { None, Momentum, MomentumAndSpring }
    public enum ShowCondition { Always, OnlyIfNeeded, WhenDragging }

    /// <summary>
    /// Nothing in this stub adds to or removes from this list; NGUI's UIScrollView adds itself when
    /// enabled and removes itself when disabled.
    /// </summary>
    public static BetterList<UIScrollView> list = new BetterList<UIScrollView>();

    public Movement movement = Movement.Horizontal;
    /// <summary>
    /// dragEffect, disableDragIfFits and showScrollBars are only stored: this stub handles no
    /// dragging or momentum and never hides its scroll bars, both of which NGUI's UIScrollView
    /// does.
    /// </summary>
    public DragEffect dragEffect = DragEffect.MomentumAndSpring;
    public bool restrictWithinPanel = true;
    public bool disableDragIfFits;
    public ShowCondition showScrollBars = ShowCondition.OnlyIfNeeded;
    public UIProgressBar horizontalScrollBar, verticalScrollBar;
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

    UIPanel mPanel;
    bool mIgnoreCallbacks;

    public UIPanel panel => mPanel != null ? mPanel : mPanel = GetComponent<UIPanel>();

    internal bool canMoveHorizontally => movement != Movement.Vertical;
    internal bool canMoveVertically => movement != Movement.Horizontal;

    bool Bounds(out Vector2 min, out Vector2 max) => NGUITools.WidgetBounds(transform, transform, out min, out max);

    public virtual bool shouldMoveHorizontally => Bounds(out Vector2 min, out Vector2 max) && Mathf.RoundToInt(max.x - min.x - panel.width) > 0;
    public virtual bool shouldMoveVertically => Bounds(out Vector2 min, out Vector2 max) && Mathf.RoundToInt(max.y - min.y - panel.height) > 0;

    public void ResetPosition()
    {
        Vector2 o = UIWidget.PivotOffset(contentPivot);
        SetDragAmount(o.x, 1f - o.y);
    }

    // Shows the content at x (0 left .. 1 right) and y (0 top .. 1 bottom) of its scrollable range.
    void SetDragAmount(float x, float y)
    {
        if (!Bounds(out Vector2 min, out Vector2 max)) return;
        Vector4 cr = panel.region;
        float hx = cr.z * 0.5f, hy = cr.w * 0.5f;
        float ox = Mathf.Lerp(min.x + hx, max.x - hx, x), oy = Mathf.Lerp(max.y - hy, min.y + hy, y);
        MoveRelative(new Vector3(canMoveHorizontally ? cr.x - ox : 0f, canMoveVertically ? cr.y - oy : 0f, 0f));
    }

    public virtual void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        Vector2 co = panel.clipOffset;
        co.x -= relative.x;
        co.y -= relative.y;
        panel.clipOffset = co;
        UpdateScrollbars();
    }

    public bool RestrictWithinBounds(bool instant)
    {
        if (!Bounds(out Vector2 min, out Vector2 max)) return false;
        Vector4 cr = panel.region;
        Vector3 off = new Vector3(canMoveHorizontally ? Constrain(min.x, max.x, cr.x - cr.z * 0.5f, cr.x + cr.z * 0.5f) : 0f,
            canMoveVertically ? Constrain(min.y, max.y, cr.y - cr.w * 0.5f, cr.y + cr.w * 0.5f) : 0f, 0f);
        if (off.x * off.x + off.y * off.y <= 0.1f) return false;
        if (instant) MoveRelative(off);
        else SpringPanel.Begin(gameObject, transform.localPosition + off, 8f);
        return true;
    }

    // The move that brings content [lo, hi] inside view [vlo, vhi] (or the view inside the content when it is larger).
    static float Constrain(float lo, float hi, float vlo, float vhi)
    {
        float extra = (hi - lo) - (vhi - vlo);
        if (extra > 0f) { vlo -= extra; vhi += extra; }
        float off = 0f;
        if (lo < vlo) off += vlo - lo;
        if (hi > vhi) off -= hi - vhi;
        return off;
    }

    void UpdateScrollbars()
    {
        if ((horizontalScrollBar == null && verticalScrollBar == null) || !Bounds(out Vector2 min, out Vector2 max)) return;
        Vector4 cr = panel.region;
        mIgnoreCallbacks = true;
        if (horizontalScrollBar != null) horizontalScrollBar.value = Amount(cr.x - cr.z * 0.5f - min.x, (max.x - min.x) - cr.z);
        if (verticalScrollBar != null) verticalScrollBar.value = Amount(max.y - (cr.y + cr.w * 0.5f), (max.y - min.y) - cr.w);
        mIgnoreCallbacks = false;
    }

    static float Amount(float scrolled, float range) => range > 0f ? Mathf.Clamp01(scrolled / range) : 0f;

    public void OnScrollBar()
    {
        if (mIgnoreCallbacks) return;
        mIgnoreCallbacks = true;
        SetDragAmount(horizontalScrollBar != null ? horizontalScrollBar.value : 0f, verticalScrollBar != null ? verticalScrollBar.value : 0f);
        mIgnoreCallbacks = false;
    }
}

public class UIDragScrollView : MonoBehaviour
{
    /// <summary>
    /// Only the reference is held; NGUI's UIDragScrollView forwards presses, drags and scroll-wheel
    /// input to this scroll view, which nothing here does.
    /// </summary>
    public UIScrollView scrollView;
}

// Moves a panel's transform towards a target (and its clip offset the other way), then calls onFinished.
public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target;
    public float strength = 10f;
    public OnFinished onFinished;

    internal static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }

    protected void Update()
    {
        Vector3 before = transform.localPosition;
        // This uses the scaled Time.deltaTime, where NGUI's SpringPanel advances with unscaled
        // real time; it also stops within 0.1 units of the target, while NGUI's stopping threshold
        // scales with the starting distance.
        float f = 1f - (float)Math.Pow(1.0 - 0.001 * strength, Math.Round(Math.Min(Time.deltaTime, 1f) * 1000f));
        Vector3 after = Vector3.Lerp(before, target, f), left = target - after;
        bool done = left.x * left.x + left.y * left.y + left.z * left.z < 0.01f;
        if (done) after = target;
        transform.localPosition = after;
        UIPanel p = GetComponent<UIPanel>();
        if (p != null)
        {
            Vector2 co = p.clipOffset;
            co.x -= after.x - before.x;
            co.y -= after.y - before.y;
            p.clipOffset = co;
        }
        if (!done) return;
        enabled = false;
        onFinished?.Invoke();
    }
}

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);

    public float springStrength = 8f;
    public float nextPageThreshold;
    public OnCenterCallback onCenter;
    public SpringPanel.OnFinished onFinished;

    GameObject mCenteredObject;

    public GameObject centeredObject => mCenteredObject;

    // Brings target to the centre of the scroll view's panel: at once when instant, else with a spring that calls onFinished.
    public void CenterOn(Transform target, bool instant)
    {
        UIScrollView sv = null;
        for (Transform t = transform; t != null && sv == null; t = t.parent) sv = t.GetComponent<UIScrollView>();
        mCenteredObject = target != null && sv != null ? target.gameObject : null;
        if (mCenteredObject != null)
        {
            Transform pt = sv.panel.transform;
            Vector4 cr = sv.panel.region;
            Vector3 cp = pt.InverseTransformPoint(target.position);
            Vector3 off = new Vector3(sv.canMoveHorizontally ? cr.x - cp.x : 0f, sv.canMoveVertically ? cr.y - cp.y : 0f, 0f);
            if (!instant) SpringPanel.Begin(pt.gameObject, pt.localPosition + off, springStrength).onFinished = onFinished;
            else sv.MoveRelative(off);
        }
        onCenter?.Invoke(mCenteredObject);
        if (instant && mCenteredObject != null) onFinished?.Invoke();
    }
}
