using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Daltebex;

public class OrientationManager : BetterMonoBehaviour<OrientationManager>
{
#region Consts
    const bool DisableOtherOrientation = false;
#endregion

    public enum OrientationType { Portrait, Landscape }

    public UIWidget PortraitContainer;
    public UIWidget LandscapeContainer;

    public delegate void OrientationChangedEvent(ScreenHelper.ScreenOrientation Orientation);
    public static event OrientationChangedEvent OnOrientationChange;

    public static bool ChangingOrientation = false;
    public static string DeviceSize = string.Empty;
    public static ScreenHelper.ScreenOrientation CurrentOrientation;
    public static bool UIready = false;
    public static bool FirstRotationDone = false;

    public static DeviceOrientation InternalOrientation = DeviceOrientation.Portrait;
    public static float LandscapeRotation = 90;
    private static Vector2 PortraitSize = new Vector2(-1, -1);
    private static Vector2 LandscapeSize = new Vector2(-1, -1);

    private bool canChange = false;

    public static bool RotatedToLandscape = false;

    private Camera MainCamera;

    public static int CommonLayer, PortraitLayer, LandscapeLayer;
    public UIPanel[] Portraits;
    public List<UIPanel> Landscapes;

    private UISprite LandscapeHeader;

    private bool IsIpad()
    {
        return false;
    }

    public void Awake()
    {
        RotatedToLandscape = false;
        UIready = false;

        CommonLayer = LayerMask.NameToLayer("Common");
        PortraitLayer = LayerMask.NameToLayer(UIElements.Portrait);
        LandscapeLayer = LayerMask.NameToLayer(UIElements.Landscape);

        #if UNITY_ANDROID
                AndroidJavaClass pluginClass = new AndroidJavaClass("com.VelteVio.Screen.ScreenSize");
                AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
                DeviceSize = pluginClass.CallStatic<string>("GetScreenCategory", activity);
        #endif

        #if UNITY_IOS
                IOSGetDeviceGeneration.GetDeviceGeneration();
        #endif

        CurrentOrientation = ScreenHelper.ScreenOrientation.Unsupported;
        LandscapeRotation = 90;

        ScreenHelper.AspectRatio = ((float)Screen.width) / ((float)Screen.height);

        PortraitContainer.SetDimensions((int)ScreenHelper.ScreenWidth, (int)(ScreenHelper.ScreenHeight - (ScreenHelper.GetBannerHeight(ScreenHelper.ScreenOrientation.Portrait) / Screen.height) * (ScreenHelper.ScreenHeight)));

        StartCoroutine(Reset());

        LandscapeHeader = UIElements.UIRoot.Find("UI").Find(UIElements.Landscape).Find("Main Menu").Find("Header").Find("Logo").GetComponent<UISprite>();

        MainCamera = Camera.main;
        UpdateRate = .005f;
        UpdateMethod = CheckOrientationChange;

        ChangingOrientation = false;
        DebugEnabled = false;

        StartCoroutine(First());
        Invoke(EnableRotation, 1.5f);
    }

    private IEnumerator Reset()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        UIElements.Reset();

        foreach (UIPanel p in Landscapes)
        {
            if (p == null) continue;
            foreach (UIWidget w in p.GetComponentsInChildren<UIWidget>())
            {
                if (w.updateAnchors == UIRect.AnchorUpdate.OnEnable)
                {
                    w.updateAnchors = UIRect.AnchorUpdate.OnStart;
                }
            }
        }

        foreach (UIPanel p in Portraits)
        {
            if (p == null) continue;
            foreach (UIWidget w in p.GetComponentsInChildren<UIWidget>())
            {
                if (w.updateAnchors == UIRect.AnchorUpdate.OnEnable)
                {
                    w.updateAnchors = UIRect.AnchorUpdate.OnStart;
                }
            }
        }

        UIready = true;
    }

    private IEnumerator First()
    {
        float t = Time.timeSinceLevelLoad;

        while (Time.timeSinceLevelLoad - t < .1f)
        {
            yield return 0;
        }

        UIElements.Reset();

        if (Mathf.Approximately(Screen.width, Screen.height))
        {
            BetterPrefs.SetInt("Orientation", 0);
        }

        Screen.orientation = ScreenOrientation.Portrait;
        yield return StartCoroutine(OrientationChanged(ScreenHelper.ScreenOrientation.Portrait));

        FirstRotationDone = true;

        StartCoroutine(SetPanels(ScreenHelper.ScreenOrientation.Landscape));
    }

    private void EnableRotation()
    {
        if (BetterPrefs.GetInt("Orientation", 2) == (int)ScreenBehaviour.Automatic)
        {
            Screen.orientation = ScreenOrientation.AutoRotation;
            Screen.autorotateToPortrait = true;
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;
        }

        canChange = true;
    }

    public static string GetOrientationFromLayer(int layer)
    {
        return LayerMask.LayerToName(layer);
    }

    public static int GetLayerFromOrientation(string orientation)
    {
        return LayerMask.NameToLayer(orientation);
    }

    public static int GetLayerFromOrientation(ScreenHelper.ScreenOrientation orientation)
    {
        return LayerMask.NameToLayer(orientation == ScreenHelper.ScreenOrientation.Portrait ? UIElements.Portrait : UIElements.Landscape);
    }

    public static bool IsSupported(DeviceOrientation o)
    {
        return o == DeviceOrientation.Portrait || o == DeviceOrientation.LandscapeLeft || o == DeviceOrientation.LandscapeRight;
    }

    private void CheckOrientationChange()
    {
        if (!ChangingOrientation && canChange)
        {
            if (BetterPrefs.GetInt("Orientation", 2) == (int)ScreenBehaviour.Portrait)
            {
                Screen.orientation = ScreenOrientation.Portrait;
            }
            else if (BetterPrefs.GetInt("Orientation", 2) == (int)ScreenBehaviour.Landscape)
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }
            else if (BetterPrefs.GetInt("Orientation", 2) == (int)ScreenBehaviour.Automatic)
            {
                Screen.orientation = ScreenOrientation.AutoRotation;
                Screen.autorotateToPortrait = true;
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToLandscapeRight = true;
            }

            if (ChangedOrientation() && ScreenHelper.CurrentOrientation != ScreenHelper.ScreenOrientation.Unsupported)
            {
                if (BetterPrefs.GetInt("Orientation", 2) == (int)ScreenBehaviour.Portrait)
                {
                    InternalOrientation = DeviceOrientation.Portrait;
                }
                else if (BetterPrefs.GetInt("Orientation", 2) == (int)ScreenBehaviour.Landscape)
                {
                    InternalOrientation = DeviceOrientation.LandscapeLeft;
                }
                else if (BetterPrefs.GetInt("Orientation", 2) == (int)ScreenBehaviour.Automatic)
                {
                    InternalOrientation = Input.deviceOrientation;
                }

                if (!coroutineRunning)
                {
                    if (BetterPrefs.GetInt("Orientation", 2) == (int)ScreenBehaviour.Portrait)
                    {
                        StartCoroutine(OrientationChanged(ScreenHelper.ScreenOrientation.Portrait));
                    }
                    else if (BetterPrefs.GetInt("Orientation", 2) == (int)ScreenBehaviour.Landscape)
                    {
                        StartCoroutine(OrientationChanged(ScreenHelper.ScreenOrientation.Landscape));
                    }
                    else if (BetterPrefs.GetInt("Orientation", 2) == (int)ScreenBehaviour.Automatic)
                    {
                        StartCoroutine(OrientationChanged(ScreenHelper.CurrentOrientation));
                    }
                }
            }
        }
    }

    private bool ChangedOrientation()
    {
        if (BetterPrefs.GetInt("Orientation", 2) == (int)ScreenBehaviour.Portrait)
        {
            return InternalOrientation != DeviceOrientation.Portrait;
        }

        if (BetterPrefs.GetInt("Orientation", 2) == (int)ScreenBehaviour.Landscape)
        {
            return InternalOrientation != DeviceOrientation.LandscapeLeft;
        }

        return !ScreenHelper.CurrentOrientation.Equals(CurrentOrientation);
    }

    public static void ForceOrientationChange(ScreenHelper.ScreenOrientation newOrientation)
    {
        Instance.StartCoroutine(Instance.OrientationChanged(newOrientation, true));
    }

    bool coroutineRunning = false;
    IEnumerator OrientationChanged(ScreenHelper.ScreenOrientation newOrientation, bool force = false)
    {
        coroutineRunning = true;

        if (!ChangingOrientation && (CurrentOrientation != newOrientation || force))
        {
            ChangingOrientation = true;

            Screen.autorotateToPortrait = false;
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;

            bool pausedMatch = false;

            if (MatchManager.CurrentMatch != null && MatchManager.CurrentMatch.Deck != null)
            {
                pausedMatch = MatchManager.CurrentMatch.Deck.PauseDeal;
                MatchManager.CurrentMatch.Deck.PauseDeal = true;
            }

            CurrentOrientation = newOrientation;
            UIManager.HideBanners(CurrentOrientation);

            if (newOrientation == ScreenHelper.ScreenOrientation.Portrait)
            {
                MainCamera.transform.rotation = Quaternion.identity;
                MainCamera.cullingMask = (1 << CommonLayer) | (1 << PortraitLayer);

                yield return new WaitForEndOfFrame();

                yield return new WaitForEndOfFrame();

                int x = Mathf.Min(Screen.width, Screen.height);
                int y = Mathf.Max(Screen.width, Screen.height);

                PortraitSize = new Vector2(x, y);

                ScreenHelper.AspectRatio = ((float)x) / ((float)y);

                float contSize = ScreenHelper.GetBannerHeight(CurrentOrientation) / y * ScreenHelper.ScreenHeight;
                PortraitContainer.SetDimensions((int)ScreenHelper.ScreenWidth, (int)(ScreenHelper.ScreenHeight - contSize));

                yield return new WaitForEndOfFrame();

                bool staticWasInactive = false;
                bool nonStaticWasInactive = false;
                bool c = false;
                bool p = false;

                if (TableManager.Static != null && !TableManager.Static.gameObject.activeSelf)
                {
                    staticWasInactive = true;
                    TableManager.Static.transform.SetLocalPositionZ(-999999);
                    TableManager.Static.gameObject.SetActive(true);
                }

                if (TableManager.NonStatic != null && !TableManager.NonStatic.gameObject.activeSelf)
                {
                    nonStaticWasInactive = true;
                    TableManager.NonStatic.transform.SetLocalPositionZ(-999999);
                    TableManager.NonStatic.gameObject.SetActive(true);
                }

                GameObject ui = UIElements.UIRoot.Find("UI").gameObject;
                if (!ui.activeSelf)
                {
                    c = true;
                    ui.transform.SetLocalPositionZ(-999999);
                    ui.gameObject.SetActive(true);
                }

                GameObject popups = UIElements.UIRoot.Find("Popups").gameObject;
                if (!popups.activeSelf)
                {
                    p = true;
                    popups.transform.SetLocalPositionZ(-999999);
                    popups.gameObject.SetActive(true);
                }

                foreach (UIPanel p1 in Portraits)
                {
                    foreach (UIPanel p2 in p1.GetComponentsInChildren<UIPanel>())
                    {
                        p2.ResetAndUpdateAnchors();
                    }
                }

                yield return new WaitForEndOfFrame();

                foreach (UIPanel p1 in Portraits)
                {
                    foreach (UIWidget p2 in p1.GetComponentsInChildren<UIWidget>())
                    {
                        p2.ResetAndUpdateAnchors();
                        p2.MarkAsChanged();
                    }
                }

                yield return new WaitForEndOfFrame();

                if (TableManager.Instances != null && TableManager.Instances.Count > 0)
                {
                    foreach (KeyValuePair<string, TableManager> t in TableManager.Instances)
                    {
                        t.Value.RefreshPositions();
                    }
                }

                if (staticWasInactive)
                {
                    TableManager.Static.gameObject.SetActive(false);
                    TableManager.Static.transform.SetLocalPositionZ(0);
                }

                if (nonStaticWasInactive)
                {
                    TableManager.NonStatic.gameObject.SetActive(false);
                    TableManager.NonStatic.transform.SetLocalPositionZ(0);
                }

                if (c)
                {
                    ui.SetActive(false);
                    ui.transform.SetLocalPositionZ(0);
                }

                if (p)
                {
                    popups.SetActive(false);
                    popups.transform.SetLocalPositionZ(0);
                }
            }
            else
            {
                OrientationManager.RotatedToLandscape = true;

                MainCamera.cullingMask = (1 << CommonLayer) | (1 << LandscapeLayer);

                LandscapeRotation = InternalOrientation == DeviceOrientation.LandscapeLeft ? 90 : -90;

                foreach (UIPanel panel in Landscapes)
                {
                    panel.transform.SetRotationZ(LandscapeRotation);
                }

                MainCamera.transform.rotation = Quaternion.Euler(0, 0, LandscapeRotation);

                yield return new WaitForEndOfFrame();

                int x = Mathf.Max(Screen.width, Screen.height);
                int y = Mathf.Min(Screen.width, Screen.height);

                ScreenHelper.AspectRatio = ((float)y) / ((float)x);
                LandscapeSize = new Vector2(x, y);

                float contSize = 0;

                if (PortraitSize.x == LandscapeSize.y && PortraitSize.y == LandscapeSize.x)
                {
                    contSize = ScreenHelper.GetBannerHeight(CurrentOrientation) / y * ScreenHelper.ScreenHeight;
                    LandscapeContainer.SetDimensions(Mathf.RoundToInt(ScreenHelper.ScreenHeight / ScreenHelper.AspectRatio), (int)(ScreenHelper.ScreenHeight - contSize));
                }
                else if (PortraitSize.x == LandscapeSize.y)
                {
                    contSize = ScreenHelper.GetBannerHeight(CurrentOrientation) / y * ScreenHelper.ScreenHeight;
                    LandscapeContainer.SetDimensions(Mathf.RoundToInt(ScreenHelper.ScreenHeight / ScreenHelper.AspectRatio - Mathf.Abs(LandscapeSize.x - PortraitSize.y) / 2), (int)(ScreenHelper.ScreenHeight - contSize));
                }
                else
                {
                    contSize = ScreenHelper.GetBannerHeight(CurrentOrientation) / y * ScreenHelper.ScreenHeight;
                    LandscapeContainer.SetDimensions(Mathf.RoundToInt(ScreenHelper.ScreenHeight / ScreenHelper.AspectRatio), (int)(ScreenHelper.ScreenHeight - contSize));
                }

                yield return new WaitForEndOfFrame();

                yield return new WaitForEndOfFrame();

                bool staticWasInactive = false;
                bool nonStaticWasInactive = false;
                bool c = false;
                bool p = false;

                if (TableManager.Static != null && !TableManager.Static.gameObject.activeSelf)
                {
                    staticWasInactive = true;
                    TableManager.Static.transform.SetLocalPositionZ(-999999);
                    TableManager.Static.gameObject.SetActive(true);
                }

                if (TableManager.NonStatic != null && !TableManager.NonStatic.gameObject.activeSelf)
                {
                    nonStaticWasInactive = true;
                    TableManager.NonStatic.transform.SetLocalPositionZ(-999999);
                    TableManager.NonStatic.gameObject.SetActive(true);
                }

                GameObject ui = UIElements.UIRoot.Find("UI").gameObject;
                if (!ui.activeSelf)
                {
                    c = true;
                    ui.transform.SetLocalPositionZ(-999999);
                    ui.gameObject.SetActive(true);
                }

                GameObject popups = UIElements.UIRoot.Find("Popups").gameObject;
                if (!popups.activeSelf)
                {
                    p = true;
                    popups.transform.SetLocalPositionZ(-999999);
                    popups.gameObject.SetActive(true);
                }

                foreach (UIPanel p3 in Landscapes)
                {
                    foreach (UIPanel p2 in p3.GetComponentsInChildren<UIPanel>())
                    {
                        p2.ResetAndUpdateAnchors();
                    }
                }

                yield return new WaitForEndOfFrame();

                foreach (UIPanel p3 in Landscapes)
                {
                    foreach (UIWidget p2 in p3.GetComponentsInChildren<UIWidget>())
                    {
                        p2.ResetAndUpdateAnchors();
                        p2.MarkAsChanged();
                    }
                }

                LandscapeHeader.width = Mathf.RoundToInt(LandscapeContainer.width / 1.7f + 10);

                yield return new WaitForEndOfFrame();

                if (TableManager.Instances != null && TableManager.Instances.Count > 0)
                {
                    foreach (KeyValuePair<string, TableManager> t in TableManager.Instances)
                    {
                        t.Value.RefreshPositions();
                    }
                }

                if (staticWasInactive)
                {
                    TableManager.Static.gameObject.SetActive(false);
                    TableManager.Static.transform.SetLocalPositionZ(0);
                }

                if (nonStaticWasInactive)
                {
                    TableManager.NonStatic.gameObject.SetActive(false);
                    TableManager.NonStatic.transform.SetLocalPositionZ(0);
                }

                if (c)
                {
                    ui.SetActive(false);
                    ui.transform.SetLocalPositionZ(0);
                }

                if (p)
                {
                    popups.SetActive(false);
                    popups.transform.SetLocalPositionZ(0);
                }

                yield return new WaitForEndOfFrame();
            }

            UIManager.ShowBanner(CurrentOrientation);

            yield return new WaitForEndOfFrame();

            yield return new WaitForEndOfFrame();

            yield return new WaitForEndOfFrame();

            yield return new WaitForEndOfFrame();

            OrientationChangedEvent evt = OnOrientationChange;

            if (evt != null)
            {
                evt(CurrentOrientation);
            }

            if (MatchManager.CurrentMatch != null && MatchManager.CurrentMatch.Deck != null)
            {
                if (!pausedMatch)
                {
                    MatchManager.CurrentMatch.Deck.PauseDeal = false;
                }
            }

            ChangingOrientation = false;

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
        }

        coroutineRunning = false;

        yield break;
    }

    void UpdateAllAnchors(Transform t)
    {
        foreach (UIWidget p2 in t.GetComponentsInChildren<UIWidget>())
        {
            p2.ResetAndUpdateAnchors();
            p2.MarkAsChanged();
        }

        foreach (Transform port in t)
        {
            UpdateAllAnchors(port);
        }
    }

    public IEnumerator SetPanels(ScreenHelper.ScreenOrientation orientation)
    {
        if (orientation == ScreenHelper.ScreenOrientation.Portrait)
        {
            yield return new WaitForSecondsRealtime(0.25f);

            int x = Mathf.Min(Screen.width, Screen.height);
            int y = Mathf.Max(Screen.width, Screen.height);

            PortraitSize = new Vector2(x, y);

            float contSize = ScreenHelper.GetBannerHeight(orientation) / y * ScreenHelper.ScreenHeight;
            PortraitContainer.SetDimensions((int)ScreenHelper.ScreenWidth, (int)(ScreenHelper.ScreenHeight - contSize));

            if (TableManager.Instances != null && TableManager.Instances.Count > 0)
            {
                foreach (KeyValuePair<string, TableManager> t in TableManager.Instances)
                {
                    t.Value.RefreshPositions();
                }
            }

            bool staticWasInactive = false;
            bool nonStaticWasInactive = false;
            bool c = false;
            bool p = false;

            if (TableManager.Static != null && !TableManager.Static.gameObject.activeSelf)
            {
                staticWasInactive = true;
                TableManager.Static.transform.SetLocalPositionZ(-999999);
                TableManager.Static.gameObject.SetActive(true);
            }

            if (TableManager.NonStatic != null && !TableManager.NonStatic.gameObject.activeSelf)
            {
                nonStaticWasInactive = true;
                TableManager.NonStatic.transform.SetLocalPositionZ(-999999);
                TableManager.NonStatic.gameObject.SetActive(true);
            }

            GameObject ui = UIElements.UIRoot.Find("UI").gameObject;
            if (!ui.activeSelf)
            {
                c = true;
                ui.transform.SetLocalPositionZ(-999999);
                ui.gameObject.SetActive(true);
            }

            GameObject popups = UIElements.UIRoot.Find("Popups").gameObject;
            if (!popups.activeSelf)
            {
                p = true;
                popups.transform.SetLocalPositionZ(-999999);
                popups.gameObject.SetActive(true);
            }

            foreach (UIPanel p1 in Portraits)
            {
                foreach (UIPanel p2 in p1.GetComponentsInChildren<UIPanel>())
                {
                    p2.ResetAndUpdateAnchors();
                }
            }

            yield return new WaitForEndOfFrame();

            foreach (UIPanel p1 in Portraits)
            {
                foreach (UIWidget p2 in p1.GetComponentsInChildren<UIWidget>())
                {
                    p2.ResetAndUpdateAnchors();
                    p2.MarkAsChanged();
                }
            }

            yield return new WaitForEndOfFrame();

            foreach (UIPanel p1 in Portraits)
            {
                foreach (UIWidget p2 in p1.GetComponentsInChildren<UIWidget>())
                {
                    p2.ResetAndUpdateAnchors();
                    p2.MarkAsChanged();
                }
            }

            if (TableManager.Instances != null && TableManager.Instances.Count > 0)
            {
                foreach (KeyValuePair<string, TableManager> t in TableManager.Instances)
                {
                    t.Value.RefreshPositions();
                }
            }

            if (staticWasInactive)
            {
                TableManager.Static.gameObject.SetActive(false);
                TableManager.Static.transform.SetLocalPositionZ(0);
            }

            if (nonStaticWasInactive)
            {
                TableManager.NonStatic.gameObject.SetActive(false);
                TableManager.NonStatic.transform.SetLocalPositionZ(0);
            }

            if (c)
            {
                ui.SetActive(false);
                ui.transform.SetLocalPositionZ(0);
            }

            if (p)
            {
                popups.SetActive(false);
                popups.transform.SetLocalPositionZ(0);
            }
        }
        else
        {
            yield return new WaitForSecondsRealtime(0.25f);

            foreach (UIPanel panel in Landscapes)
            {
                panel.transform.SetRotationZ(LandscapeRotation);
            }

            int x = Mathf.Max(Screen.width, Screen.height);
            int y = Mathf.Min(Screen.width, Screen.height);

            ScreenHelper.AspectRatio = ((float)y) / ((float)x);
            LandscapeSize = new Vector2(x, y);

            float aspectRatio = ((float)Screen.width) / ((float)Screen.height);

            float contSize = 0;

            contSize = ScreenHelper.GetBannerHeight(orientation) / y * ScreenHelper.ScreenHeight;
            LandscapeContainer.SetDimensions(Mathf.RoundToInt(ScreenHelper.ScreenHeight / aspectRatio), (int)(ScreenHelper.ScreenHeight - contSize));


            if (TableManager.Instances != null && TableManager.Instances.Count > 0)
            {
                foreach (KeyValuePair<string, TableManager> t in TableManager.Instances)
                {
                    t.Value.RefreshPositions();
                }
            }

            bool staticWasInactive = false;
            bool nonStaticWasInactive = false;
            bool c = false;
            bool p = false;

            if (TableManager.Static != null && !TableManager.Static.gameObject.activeSelf)
            {
                staticWasInactive = true;
                TableManager.Static.transform.SetLocalPositionZ(-999999);
                TableManager.Static.gameObject.SetActive(true);
            }

            if (TableManager.NonStatic != null && !TableManager.NonStatic.gameObject.activeSelf)
            {
                nonStaticWasInactive = true;
                TableManager.NonStatic.transform.SetLocalPositionZ(-999999);
                TableManager.NonStatic.gameObject.SetActive(true);
            }

            GameObject ui = UIElements.UIRoot.Find("UI").gameObject;
            if (!ui.activeSelf)
            {
                c = true;
                ui.transform.SetLocalPositionZ(-999999);
                ui.gameObject.SetActive(true);
            }

            GameObject popups = UIElements.UIRoot.Find("Popups").gameObject;
            if (!popups.activeSelf)
            {
                p = true;
                popups.transform.SetLocalPositionZ(-999999);
                popups.gameObject.SetActive(true);
            }

            foreach (UIPanel p3 in Landscapes)
            {
                foreach (UIPanel p2 in p3.GetComponentsInChildren<UIPanel>())
                {
                    p2.ResetAndUpdateAnchors();
                }
            }

            yield return new WaitForEndOfFrame();

            foreach (UIPanel p3 in Landscapes)
            {
                foreach (UIWidget p2 in p3.GetComponentsInChildren<UIWidget>())
                {
                    p2.ResetAndUpdateAnchors();
                    p2.MarkAsChanged();
                }
            }

            LandscapeHeader.width = Mathf.RoundToInt(LandscapeContainer.width / 1.7f + 10);

            yield return new WaitForEndOfFrame();

            foreach (UIPanel p3 in Landscapes)
            {
                foreach (UIWidget p2 in p3.GetComponentsInChildren<UIWidget>())
                {
                    p2.ResetAndUpdateAnchors();
                    p2.MarkAsChanged();
                }
            }

            if (TableManager.Instances != null && TableManager.Instances.Count > 0)
            {
                foreach (KeyValuePair<string, TableManager> t in TableManager.Instances)
                {
                    t.Value.RefreshPositions();
                }
            }

            if (staticWasInactive)
            {
                TableManager.Static.gameObject.SetActive(false);
                TableManager.Static.transform.SetLocalPositionZ(0);
            }

            if (nonStaticWasInactive)
            {
                TableManager.NonStatic.gameObject.SetActive(false);
                TableManager.NonStatic.transform.SetLocalPositionZ(0);
            }

            if (c)
            {
                ui.SetActive(false);
                ui.transform.SetLocalPositionZ(0);
            }

            if (p)
            {
                popups.SetActive(false);
                popups.transform.SetLocalPositionZ(0);
            }
        }
    }
}
