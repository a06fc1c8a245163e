// Stand-in for NGUI's NGUITools: adding children, active state and layers, widget bounds.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    public static GameObject AddChild(GameObject parent) => Attach(parent, new GameObject("New Game Object"));

    public static GameObject AddChild(GameObject parent, GameObject prefab) => Attach(parent, (GameObject)UnityEngine.Object.Instantiate(prefab));

    static GameObject Attach(GameObject parent, GameObject go)
    {
        if (go == null || parent == null) return go;
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
        return go;
    }

    // The children a grid or table lays out: all of them, or the active ones when it hides the inactive.
    internal static List<Transform> Children(Transform parent, bool hideInactive)
    {
        var list = new List<Transform>();
        foreach (Transform t in parent) if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        return list;
    }

    public static bool GetActive(GameObject go) => go != null && go.activeInHierarchy;

    // As NGUI: activating also activates the children, all the way down, when none of them is active.
    public static void SetActive(GameObject go, bool state)
    {
        if (go == null) return;
        go.SetActive(state);
        if (!state) return;
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; i++) if (t.GetChild(i).gameObject.activeSelf) return;
        for (int i = 0; i < t.childCount; i++) SetActive(t.GetChild(i).gameObject, true);
    }

    public static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; i++) SetLayer(t.GetChild(i).gameObject, layer);
    }

    // Bounds of the enabled, active widgets under root, in relativeTo's space; false (and zero) when there are none.
    internal static bool WidgetBounds(Transform root, Transform relativeTo, out Vector2 min, out Vector2 max)
    {
        min = new Vector2(float.MaxValue, float.MaxValue);
        max = new Vector2(float.MinValue, float.MinValue);
        foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            foreach (Vector3 c in w.Corners())
            {
                Vector3 p = relativeTo.InverseTransformPoint(c);
                min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
                max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
            }
        }
        if (min.x <= max.x) return true;
        min = max = new Vector2(0f, 0f);
        return false;
    }
}
