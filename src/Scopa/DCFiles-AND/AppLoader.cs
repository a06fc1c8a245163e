using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

using Daltebex;


public class AppLoader : BetterMonoBehaviour<AppLoader>
{
    public static bool LoadingDone = false;

    #region VIP

    private const string PREF_KEY_DEFAULT_VIP_SKU = "pref_default_sku_offer";
    private const string PREF_KEY_DEFAULT_VIP_DAYS = "pref_default_days_offer";

    private const string DEFAULT_VIP_SKU_FALLBACK = "com.veltevio.scopa.vip1month";
    private const int DEFAULT_VIP_ADS_DAYS = 45;

    public static string DefaultVIPsku
    {
        get
        {
            return PlayerPrefs.GetString(PREF_KEY_DEFAULT_VIP_SKU, DEFAULT_VIP_SKU_FALLBACK);
        }

        set
        {
            PlayerPrefs.SetString(PREF_KEY_DEFAULT_VIP_SKU, value);
        }
    }

    public static int DefaultVIPdays
    {
        get
        {
            return PlayerPrefs.GetInt(PREF_KEY_DEFAULT_VIP_DAYS, DEFAULT_VIP_ADS_DAYS);
        }

        set
        {
            PlayerPrefs.SetInt(PREF_KEY_DEFAULT_VIP_DAYS, value);
        }
    }

    private IEnumerator GetDefaultVIPSku()
    {
        string platform = "Android";
#if UNITY_IOS		
		platform = "iOS";
#endif
        string url = string.Format("https://storage.cardgame.example/config/vipSku{0}", platform);

        WWW www = new WWW(url);
        yield return www;

        if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
        {
            string[] data = www.text.Split(',');

            if (data.Length == 2)
            {
                DefaultVIPsku = data[0];
                try
                {
                    DefaultVIPdays = int.Parse(data[1]);
                }
                catch
                {
                    // DefaultVIPdays unchanged
                }
            }
        }

        Debug.Log("Default VIP sku " + DefaultVIPsku + " days " + DefaultVIPdays);

    }
    #endregion

    #region NATALE expiration datetime
    private const string PREF_KEY_NATALE_EXP = "pref_natale_exp";
    private static readonly long NATALE_EXP_FALLBACK = new DateTime(2016, 1, 10).Ticks;

    public static DateTime NataleExpireDate
    {
        get
        {
            try
            {
                long natale_date = 0;
                long default_natale_date = NATALE_EXP_FALLBACK;
                if (!long.TryParse(PlayerPrefs.GetString(PREF_KEY_NATALE_EXP, default_natale_date.ToString()), out natale_date))
                {
                    natale_date = NATALE_EXP_FALLBACK;
                }
                
                var ret = new DateTime(natale_date);
                return ret.Date;
            }
            catch
            {
                PlayerPrefs.SetString(PREF_KEY_NATALE_EXP, NATALE_EXP_FALLBACK.ToString());
                return new DateTime(NATALE_EXP_FALLBACK).Date;
            }
        }
        set
        {
            PlayerPrefs.SetString(PREF_KEY_NATALE_EXP, value.Ticks.ToString());
        }
    }

    private IEnumerator GetNataleExpiration()
    {
        WWW www = new WWW("https://storage.cardgame.example/config/expNatale");
        yield return www;

        try
        {
            var natale_exp_datetime = new DateTime(NATALE_EXP_FALLBACK);
            if (string.IsNullOrEmpty(www.error)
                && DateTime.TryParseExact(www.text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out natale_exp_datetime))
            {
                NataleExpireDate = natale_exp_datetime.Date;
            }
        }
        catch
        {
            // NataleExpiration unchanged (using hardcoded or previously on the server value)
        }

        Debug.Log("Natale Expiry Date " + NataleExpireDate.ToString("dd/MM/yyyy"));
    }
    #endregion

    #region Safe date
    private static TimeSpan safeDelay;

    public static DateTime SafeNow
    {
        get
        {
            return DateTime.Now + safeDelay;
        }
        private set
        {
            safeDelay = value - DateTime.Now;
            Debug.LogFormat("Set SafeNow {0}", DateTime.Now + safeDelay);
        }
    }

    private bool gotSafeDate = false;

    private IEnumerator GetSafeDate()
    {
        WWW www = new WWW("https://google.com");
        yield return www;
        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                DateTime dt = DateTime.Parse(www.responseHeaders.ContainsKey("DATE") ? www.responseHeaders["DATE"] : www.responseHeaders["EXPIRES"], CultureInfo.InvariantCulture);
                SafeNow = dt;
            }
            else
            {
                SafeNow = DateTime.Now;
            }
        }
        catch (Exception ex)
        {
            SafeNow = DateTime.Now;
            Debug.LogError(ex.Message + ex.StackTrace);
        }
        gotSafeDate = true;
    }
    #endregion

    #region PRESAGE CONFIG
    private IEnumerator CheckPresage()
    {
        WWW w = new WWW("https://storage.cardgame.example/config/presage.json");
        yield return w;
        if (string.IsNullOrEmpty(w.error))
        {
            PresageConfig.ParsePresageData(w.text);
        }
        else
        {
            PresageConfig.PresageEnabled = false;
        }
        Debug.LogFormat("[PRESAGE] isEnabled: {0} from config:{1}", PresageConfig.PresageEnabled, w.text);
    }
    #endregion

    #region BUNDLES VERSIONING
    public static bool LoadedBundleVersion = false;
    private const string BUNDLES_VERSION_URL = "https://storage.cardgame.example/config/asset_bundles/bundlesVersion";

    private IEnumerator GetBundlesVersion()
    {
        WWW w = new WWW(BUNDLES_VERSION_URL);
        yield return w;

        int v = 0;
        if(string.IsNullOrEmpty(w.error) && int.TryParse(w.text, out v))
        {
            DeckSelection.BundleVersion = v;
        }

        LoadedBundleVersion = true;
    }
    #endregion

    // Use this for initialization
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        LoadingDone = false;

        try
        {
            StartCoroutine(CheckPresage());
        }
        catch
        {
        }

        root = transform;

        rootPanel = GetComponent<UIPanel>();

        SetSplash();

        Threader.Init();

        StartCoroutine(GetSafeDate());

        StartCoroutine(GetDefaultVIPSku());
        StartCoroutine(GetNataleExpiration());

        StartCoroutine(GetWWWAnalyticsURLs());

        StartCoroutine(GetBundlesVersion());

        StartCoroutine(Load());
    }

    private IEnumerator GetWWWAnalyticsURLs()
    {
        string url = "https://storage.cardgame.example/config/wwwAnal";
        WWW www = new WWW(url);
        yield return www;

        try
        {
            if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
            {
                // Valid response
                string[] urls = www.text.Split(',');

                if (urls.Length >= 2)
                {
                    // Valid response
                    Anal.WWW_ANALYTICS_URL_EVENTS = urls[0];
                    Anal.WWW_ANALYTICS_URL_USERDATA = urls[1];
                }
            }
        }
        catch { }

        Debug.Log("Analytics Events URL " + Anal.WWW_ANALYTICS_URL_EVENTS);
        Debug.Log("Analytics UserData URL " + Anal.WWW_ANALYTICS_URL_USERDATA);
    }

    private bool Is4_3
    {
        get
        {
            if (this._Is4_3 == null)
            {
                var ratio = (float)Math.Round((float)Screen.width / (float)Screen.height, 2);
                this._Is4_3 = Mathf.Approximately(ratio, (float)Math.Round(4f / 3f, 2)) ||
                              Mathf.Approximately(ratio, (float)Math.Round(3f / 4f, 2)) ||
                              Mathf.Approximately(ratio, (float)Math.Round(2f / 3f, 2)) ||
                              Mathf.Approximately(ratio, (float)Math.Round(3f / 2f, 2));
            }
            return this._Is4_3.Value;
        }
    }

    private void SetSplash()
    {
        this.splash.mainTexture = this.Is4_3 ? this.splash4_3 : this.splash16_9;
        var ratio = this.splash.mainTexture.height / 1280f;
        this.splash.SetDimensions(Mathf.CeilToInt(this.splash.mainTexture.width / ratio), 1280);
    }

    private UIPanel rootPanel;
    private GameObject managers;
    public UITexture splash;
    public Texture2D splash16_9, splash4_3;
    private Transform root;
    private bool? _Is4_3 = null;

    private IEnumerator Load()
    {
        yield return new WaitForEndOfFrame();
        var u = Application.LoadLevelAdditiveAsync(this.Is4_3 ? "UI_4_3" : "UI_16_9");
        var t = Application.LoadLevelAdditiveAsync("Table");
        var m = Application.LoadLevelAdditiveAsync("Managers");

        yield return u;
        yield return t;
        yield return m;

        Transform added = GameObject.Find("Ts").transform;
        added.Find("Table").parent = root;
        added.Find("Moving").parent = root;
        Destroy(added.gameObject);
        added = GameObject.Find("UIs").transform;
        added.Find("UI").parent = root;
        added.Find("Popups").parent = root;
        Destroy(added.gameObject);

        FillParameters1();

        StartMainApp();

        StartCoroutine(HideSplash());
    }
    private void FillParameters1()
    {
        this.table = this.root.Find("Table");
        this.moving = this.root.Find("Moving");
        this.ui = this.root.Find("UI");
        this.popups = this.root.Find("Popups");

        Transform Ms = GameObject.Find("Ms").transform.GetChild(0);
        this.uiManager = Ms.Find("UI Manager").GetComponent<UIManager>();
        this.uiManager.MainMenuPanels = new List<GameObject>();
        this.uiManager.MainMenuPanels.Add(UIElements.MainMenu[0].gameObject);
        this.uiManager.MainMenuPanels.Add(UIElements.MainMenu[1].gameObject);
        this.uiManager.GameplayPanels = new List<GameObject>();
        this.uiManager.GameplayPanels.Add(this.table.gameObject);
        this.uiManager.GameplayPanels.Add(this.moving.gameObject);
        this.uiManager.GameplayPanels.Add(UIElements.GameUI[0].gameObject);
        this.uiManager.GameplayPanels.Add(UIElements.GameUI[1].gameObject);

        this.oManager = Ms.Find("Orientation Manager").GetComponent<OrientationManager>();
        this.oManager.PortraitContainer = this.root.Find("Portrait Container").GetComponent<UIWidget>();
        this.oManager.LandscapeContainer = this.root.Find("Landscape Container").GetComponent<UIWidget>();

        List<UIPanel> ps = new List<UIPanel>();
        ps.Add(this.table.Find(UIElements.Portrait).GetComponent<UIPanel>());
        ps.Add(this.moving.Find(UIElements.Portrait).GetComponent<UIPanel>());
        ps.Add(this.ui.Find(UIElements.Portrait).GetComponent<UIPanel>());
        ps.Add(this.popups.Find(UIElements.Portrait).GetComponent<UIPanel>());
        this.oManager.Portraits = ps.ToArray();
        this.oManager.Landscapes = new List<UIPanel>();
        this.oManager.Landscapes.Add(this.table.Find(UIElements.Landscape).GetComponent<UIPanel>());
        this.oManager.Landscapes.Add(this.moving.Find(UIElements.Landscape).GetComponent<UIPanel>());
        this.oManager.Landscapes.Add(this.ui.Find(UIElements.Landscape).GetComponent<UIPanel>());
        this.oManager.Landscapes.Add(this.popups.Find(UIElements.Landscape).GetComponent<UIPanel>());
        Transform p = this.oManager.PortraitContainer.transform;
        Transform l = this.oManager.LandscapeContainer.transform;
        foreach (UIPanel panel in this.oManager.Portraits)
        {
            panel.leftAnchor.Set(p, 0f, 0f);
            panel.rightAnchor.Set(p, 1f, 0f);
            panel.bottomAnchor.Set(p, 0f, 0f);
            panel.topAnchor.Set(p, 1f, 0f);
        }
        foreach (UIPanel panel in this.oManager.Landscapes)
        {
            panel.leftAnchor.Set(l, 0f, 0f);
            panel.rightAnchor.Set(l, 1f, 0f);
            panel.bottomAnchor.Set(l, 0f, 0f);
            panel.topAnchor.Set(l, 1f, 0f);
        }

        Transform cam = Camera.main.transform;
        foreach (Transform t in UIElements.MainMenu)
        {
            UISprite bg = t.Find("BackgroundTL").GetComponent<UISprite>();
            bg.leftAnchor.Set(cam, 0f, 0f);
            bg.rightAnchor.Set(cam, 0.5f, 3f);
            bg.bottomAnchor.Set(cam, 0.5f, -3f);
            bg.topAnchor.Set(cam, 1f, 0f);
            bg = t.Find("BackgroundTR").GetComponent<UISprite>();
            bg.leftAnchor.Set(cam, 0.5f, 0f);
            bg.rightAnchor.Set(cam, 1f, 0f);
            bg.bottomAnchor.Set(cam, 0.5f, -3f);
            bg.topAnchor.Set(cam, 1f, 0f);
            bg = t.Find("BackgroundBL").GetComponent<UISprite>();
            bg.leftAnchor.Set(cam, 0f, 0f);
            bg.rightAnchor.Set(cam, 0.5f, 3f);
            bg.bottomAnchor.Set(cam, 0f, 0f);
            bg.topAnchor.Set(cam, 0.5f, 0f);
            bg = t.Find("BackgroundBR").GetComponent<UISprite>();
            bg.leftAnchor.Set(cam, 0.5f, 0f);
            bg.rightAnchor.Set(cam, 1f, 0f);
            bg.bottomAnchor.Set(cam, 0f, 0f);
            bg.topAnchor.Set(cam, 0.5f, 0f);
        }

        UISprite g = this.table.Find(UIElements.Portrait).Find("Background").GetComponent<UISprite>();
        g.leftAnchor.Set(cam, 0f, 0f);
        g.rightAnchor.Set(cam, 1f, 0f);
        g.bottomAnchor.Set(cam, 0f, 0f);
        g.topAnchor.Set(cam, 1f, 0f);
        g = this.table.Find(UIElements.Landscape).Find("Background").GetComponent<UISprite>();
        g.leftAnchor.Set(cam, 0f, 0f);
        g.rightAnchor.Set(cam, 1f, 0f);
        g.bottomAnchor.Set(cam, 0f, 0f);
        g.topAnchor.Set(cam, 1f, 0f);

        this.tmP = Ms.Find("Table Manager Portrait").GetComponent<TableManager>();
        this.tmL = Ms.Find("Table Manager Landscape").GetComponent<TableManager>();
        this.tmP.TablePanel = this.table;
        this.tmP.MovingPanel = this.moving;
        this.tmP.InterfacePanel = UIElements.GameUI[0];
        this.tmP.Overlay = this.moving.Find(UIElements.Portrait).Find("Overlay").GetComponent<UISprite>();
        this.tmL.TablePanel = this.table;
        this.tmL.MovingPanel = this.moving;
        this.tmL.InterfacePanel = UIElements.GameUI[1];
        this.tmL.Overlay = this.moving.Find(UIElements.Landscape).Find("Overlay").GetComponent<UISprite>();

    }

    #region Varie

    private void StartMainApp()
    {
        GameObject Ms = GameObject.Find("Ms").transform.GetChild(0).gameObject;
        Ms.transform.parent = null;
        Destroy(GameObject.Find("Ms"));

        Ms.transform.Find("GAv3").GetComponent<GoogleAnalyticsV3>().bundleVersion = AppVersion.GetCurrentVersion();
        Ms.transform.Find("GAv3").GetComponent<Analytics>().appVersion = AppVersion.GetCurrentVersion(); /// new analytics

        Ms.transform.Find("Local Multiplayer Manager").gameObject.AddComponent<NetworkView>();

        Ms.SetActive(true);
        this.table.gameObject.SetActive(true);
        this.moving.gameObject.SetActive(true);
        this.ui.gameObject.SetActive(true);
        this.popups.gameObject.SetActive(true);
        if (!BetterPrefs.GetBool("App42Inited", false))
        {
            BetterPrefs.SetBool("ReorderHand", false, true);
            BetterPrefs.SetBool("RotateOnTable", false, true);
        }
        StartCoroutine(OrientationManager.Instance.SetPanels(ScreenHelper.ScreenOrientation.Portrait));
        StartCoroutine(OrientationManager.Instance.SetPanels(ScreenHelper.ScreenOrientation.Landscape));
    }
    private Transform table, moving, ui, popups;
    private UIManager uiManager;
    private OrientationManager oManager;
    private TableManager tmP, tmL;

    private IEnumerator HideSplash()
    {
        float t = Time.realtimeSinceStartup;
        while (!gotSafeDate && Time.realtimeSinceStartup - t < 3.0f)
        {
            //Wait till we achieved safe now/ or timeout for slow connection
            yield return null;
        }
        this.rootPanel.enabled = false;
        this.Done();
    }
    #endregion

    #region Load
    public static bool Leaderboards = false;
    public static void LoadLeaderboards(System.Action callback)
    {
        if (AppLoader.Leaderboards)
        {
            if (callback != null) callback();
            return;
        }
        AppLoader.Instance.StartCoroutine(AppLoader.Instance._LoadLeaderboards(callback));
    }
    private IEnumerator _LoadLeaderboards(System.Action callback)
    {
        var u = Application.LoadLevelAdditiveAsync(AppLoader.Instance.Is4_3 ? "Leaderboard_4_3" : "Leaderboard_16_9");

        yield return u;

        Transform added = GameObject.Find("UIs").transform;
        Transform mainP = AppLoader.Instance.ui.Find(UIElements.Portrait).Find("Main Menu");
        Transform mainL = AppLoader.Instance.ui.Find(UIElements.Landscape).Find("Main Menu");
        for (int i = added.childCount - 1; i >= 0; i--)
        {
            Transform c = added.GetChild(i);

            Transform sync = c.Find("Sync");

            if (sync != null)
            {
                if (!AppData.Capabilities.GooglePlus && AppData.Capabilities.Twitter)
                {
                    Destroy(sync.Find("Gplus").gameObject);
                    sync.Find("Facebook").SetLocalPositionX(-73f);
                    sync.Find("Twitter").SetLocalPositionX(73f);
                }
                else if (!AppData.Capabilities.GooglePlus && !AppData.Capabilities.Twitter)
                {
                    Destroy(sync.Find("Gplus").gameObject);
                    Destroy(sync.Find("Twitter").gameObject);
                    sync.Find("Facebook").SetLocalPositionX(0f);
                }
                UISprite sprite = sync.GetComponent<UISprite>();
                sprite.updateAnchors = UIRect.AnchorUpdate.OnEnable;
                if (sprite != null)
                {
                    sprite.leftAnchor.Set(c.gameObject.layer == OrientationManager.PortraitLayer ? AppLoader.Instance.ui.Find(UIElements.Portrait) : AppLoader.Instance.ui.Find(UIElements.Landscape), 1f, -457f);
                    sprite.rightAnchor.Set(c.gameObject.layer == OrientationManager.PortraitLayer ? AppLoader.Instance.ui.Find(UIElements.Portrait) : AppLoader.Instance.ui.Find(UIElements.Landscape), 1f, -15f);
                }
            }

            c.parent = c.gameObject.layer == OrientationManager.PortraitLayer ? mainP : mainL;
            c.localEulerAngles = Vector3.zero;
            c.localScale = Vector3.one;
            c.localPosition = new Vector3(0f, 3000f, 0f);

            LeaderboardPanel[] panel = c.Find("Leaderboard").Find("Scroll View").GetComponents<LeaderboardPanel>();
            foreach (LeaderboardPanel p in panel)
            {
                if (p.LeaderboardName.Equals("SP"))
                    p.LeaderboardName = "Single Player Production";
                if (p.LeaderboardName.Equals("MP"))
                    p.LeaderboardName = "Multiplayer Production";
                if (p.LeaderboardName.Equals("F"))
                    p.LeaderboardName = "Abbandoni Production";
                if (p.LeaderboardName.Equals("A"))
                    p.LeaderboardName = "n15";
            }
            c.gameObject.SetActive(true);
        }

        Destroy(added.gameObject);

        AppLoader.Leaderboards = true;
        if (callback != null) callback();
    }

    public static bool Storie = false;
    public static void LoadStorie(System.Action callback)
    {
        if (AppLoader.Storie)
        {
            if (callback != null) callback();
            return;
        }
        AppLoader.Instance.StartCoroutine(AppLoader.Instance._LoadStorie(callback));
    }
    private IEnumerator _LoadStorie(System.Action callback)
    {
        var u = Application.LoadLevelAdditiveAsync(AppLoader.Instance.Is4_3 ? "Storie_4_3" : "Storie_16_9");

        yield return u;

        Transform added = GameObject.Find("UIs").transform;
        Transform mainP = AppLoader.Instance.ui.Find(UIElements.Portrait).Find("Main Menu");
        Transform mainL = AppLoader.Instance.ui.Find(UIElements.Landscape).Find("Main Menu");
        for (int i = added.childCount - 1; i >= 0; i--)
        {
            Transform c = added.GetChild(i);

            c.parent = c.gameObject.layer == OrientationManager.PortraitLayer ? mainP : mainL;
            c.localEulerAngles = Vector3.zero;
            c.localScale = Vector3.one;
            c.localPosition = new Vector3(0f, 0f, 0f);

            UIWidget learboardButton = c.Find("Leaderboard").GetComponent<UIWidget>();
            learboardButton.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
            if (c.gameObject.layer == OrientationManager.PortraitLayer)
            {
                Transform target = AppLoader.Instance.ui.Find(UIElements.Portrait);
                learboardButton.bottomAnchor.Set(target, 0f, 5f);
                learboardButton.topAnchor.Set(target, 0f, 121f);
                learboardButton.leftAnchor.Set(target, 1f, -115f);
                learboardButton.rightAnchor.Set(target, 1f, -14f);
            }
            else
            {
                Transform target = UIElements.BackButtons[1].transform;
                learboardButton.bottomAnchor.Set(target, 1f, 15f);
                learboardButton.topAnchor.Set(target, 1f, 221f);
                learboardButton.leftAnchor.Set(target, 0f, 0f);
                learboardButton.rightAnchor.Set(target, 1f, 1f);
            }

            c.gameObject.SetActive(true);
        }

        Destroy(added.gameObject);

        AppLoader.Storie = true;
        if (callback != null) callback();
    }

    public static bool Achievements = false;
    public static void LoadAchievements(System.Action callback)
    {
        if (AppLoader.Achievements)
        {
            if (callback != null) callback();
            return;
        }
        AppLoader.Instance.StartCoroutine(AppLoader.Instance._LoadAchievements(callback));
    }
    private IEnumerator _LoadAchievements(System.Action callback)
    {
        var u = Application.LoadLevelAdditiveAsync(AppLoader.Instance.Is4_3 ? "Achievements_4_3" : "Achievements_16_9");

        yield return u;

        Transform added = GameObject.Find("UIs").transform;
        Transform mainP = AppLoader.Instance.ui.Find(UIElements.Portrait).Find("Main Menu");
        Transform mainL = AppLoader.Instance.ui.Find(UIElements.Landscape).Find("Main Menu");
        for (int i = added.childCount - 1; i >= 0; i--)
        {
            Transform c = added.GetChild(i);

            Transform sync = c.Find("Sync");

            if (sync != null)
            {
                if (!AppData.Capabilities.GooglePlus && AppData.Capabilities.Twitter)
                {
                    Destroy(sync.Find("Gplus").gameObject);
                    sync.Find("Facebook").SetLocalPositionX(-73f);
                    sync.Find("Twitter").SetLocalPositionX(73f);
                }
                else if (!AppData.Capabilities.GooglePlus && !AppData.Capabilities.Twitter)
                {
                    Destroy(sync.Find("Gplus").gameObject);
                    Destroy(sync.Find("Twitter").gameObject);
                    sync.Find("Facebook").SetLocalPositionX(0f);
                }
                UISprite sprite = sync.GetComponent<UISprite>();
                sprite.updateAnchors = UIRect.AnchorUpdate.OnEnable;
                if (sprite != null)
                {
                    sprite.leftAnchor.Set(c.gameObject.layer == OrientationManager.PortraitLayer ? AppLoader.Instance.ui.Find(UIElements.Portrait) : AppLoader.Instance.ui.Find(UIElements.Landscape), 1f, -457f);
                    sprite.rightAnchor.Set(c.gameObject.layer == OrientationManager.PortraitLayer ? AppLoader.Instance.ui.Find(UIElements.Portrait) : AppLoader.Instance.ui.Find(UIElements.Landscape), 1f, -15f);
                }
            }

            c.parent = c.gameObject.layer == OrientationManager.PortraitLayer ? mainP : mainL;
            c.localEulerAngles = Vector3.zero;
            c.localScale = Vector3.one;
            c.localPosition = new Vector3(0f, 3000f, 0f);

            c.gameObject.SetActive(true);
        }

        Destroy(added.gameObject);

        AppLoader.Achievements = true;
        if (callback != null) callback();
    }

    public static bool Statistics = false;
    public static void LoadStatistics(System.Action callback)
    {
        if (AppLoader.Statistics)
        {
            if (callback != null) callback();
            return;
        }
        AppLoader.Instance.StartCoroutine(AppLoader.Instance._LoadStatistics(callback));
    }
    private IEnumerator _LoadStatistics(System.Action callback)
    {
        var u = Application.LoadLevelAdditiveAsync(AppLoader.Instance.Is4_3 ? "Statistics_4_3" : "Statistics_16_9");

        yield return u;

        Transform added = GameObject.Find("UIs").transform;
        Transform mainP = AppLoader.Instance.ui.Find(UIElements.Portrait).Find("Main Menu");
        Transform mainL = AppLoader.Instance.ui.Find(UIElements.Landscape).Find("Main Menu");
        for (int i = added.childCount - 1; i >= 0; i--)
        {
            Transform c = added.GetChild(i);
            if (!AppData.Capabilities.Bluetooth)
            {
                Destroy(c.Find("Horizontal").Find("Bluetooth").gameObject);
            }
            Transform sync = c.Find("Sync");

            if (sync != null)
            {
                if (!AppData.Capabilities.GooglePlus && AppData.Capabilities.Twitter)
                {
                    Destroy(sync.Find("Gplus").gameObject);
                    sync.Find("Facebook").SetLocalPositionX(-73f);
                    sync.Find("Twitter").SetLocalPositionX(73f);
                }
                else if (!AppData.Capabilities.GooglePlus && !AppData.Capabilities.Twitter)
                {
                    Destroy(sync.Find("Gplus").gameObject);
                    Destroy(sync.Find("Twitter").gameObject);
                    sync.Find("Facebook").SetLocalPositionX(0f);
                }
                UISprite sprite = sync.GetComponent<UISprite>();
                sprite.updateAnchors = UIRect.AnchorUpdate.OnEnable;
                if (sprite != null)
                {
                    sprite.leftAnchor.Set(c.gameObject.layer == OrientationManager.PortraitLayer ? AppLoader.Instance.ui.Find(UIElements.Portrait) : AppLoader.Instance.ui.Find(UIElements.Landscape), 1f, -457f);
                    sprite.rightAnchor.Set(c.gameObject.layer == OrientationManager.PortraitLayer ? AppLoader.Instance.ui.Find(UIElements.Portrait) : AppLoader.Instance.ui.Find(UIElements.Landscape), 1f, -15f);
                }
            }

            c.parent = c.gameObject.layer == OrientationManager.PortraitLayer ? mainP : mainL;
            c.localEulerAngles = Vector3.zero;
            c.localScale = Vector3.one;
            c.localPosition = new Vector3(0f, 3000f, 0f);

            c.gameObject.SetActive(true);
        }

        Destroy(added.gameObject);

        AppLoader.Statistics = true;
        if (callback != null) callback();
    }

    public static bool Settings = false;
    public static void LoadSettings(System.Action callback)
    {
        if (AppLoader.Settings)
        {
            if (callback != null) callback();
            return;
        }
        AppLoader.Instance.StartCoroutine(AppLoader.Instance._LoadSettings(callback));
    }
    private IEnumerator _LoadSettings(System.Action callback)
    {
        var u = Application.LoadLevelAdditiveAsync(AppLoader.Instance.Is4_3 ? "Settings_4_3" : "Settings_16_9");

        yield return u;

        Transform added = GameObject.Find("UIs").transform;
        Transform mainP = AppLoader.Instance.ui.Find(UIElements.Portrait).Find("Main Menu");
        Transform mainL = AppLoader.Instance.ui.Find(UIElements.Landscape).Find("Main Menu");
        for (int i = added.childCount - 1; i >= 0; i--)
        {
            Transform c = added.GetChild(i);

            Vector3 lp = c.localPosition;
            c.parent = c.gameObject.layer == OrientationManager.PortraitLayer ? mainP : mainL;
            c.localEulerAngles = Vector3.zero;
            c.localScale = this.Is4_3 && (c.gameObject.layer == OrientationManager.LandscapeLayer) ? new Vector3(0.9f, 0.9f, 0.9f) : Vector3.one;
            c.localPosition = lp;

            Transform gen = c.Find("General Card").Find("Scroll View");
            if (gen == null)
            {
                gen = c.Find("General Card");
            }

            if (!AppData.Capabilities.Notifications)
            {
                gen.Find("Notifications").gameObject.SetActive(false);
            }
            gen.Find("Keyboard").gameObject.SetActive(false);
            if (Mathf.Approximately(Screen.width, Screen.height))
            {
                gen.Find("Orientation").gameObject.SetActive(false);
            }

            UITable tab = gen.GetComponent<UITable>();
            if (tab != null)
            {
                tab.Reposition();
            }

            c.gameObject.SetActive(true);
        }

        List<TableSelection> centers = new List<TableSelection>();
        centers.Add(UIElements.MainMenu[0].Find("Settings").Find("Graphics Card").Find("Scroll View").Find("Table").Find("Table Main P").GetComponent<TableSelection>());
        centers.Add(UIElements.MainMenu[1].Find("Settings").Find("Graphics Card").Find("Table").Find("Table Main L").GetComponent<TableSelection>());
        centers.Add(UIElements.GameUI[0].Find("InGame Settings").Find("Card").Find("Table").Find("Table Game P").GetComponent<TableSelection>());
        centers.Add(UIElements.GameUI[1].Find("InGame Settings").Find("Card").Find("Table").Find("Table Game L").GetComponent<TableSelection>());
        for (int i = 0; i < centers.Count; i++)
        {
            centers[i].centersOnChild = new List<UICenterOnChild>();
            for (int j = 0; j < centers.Count; j++)
            {
                if (i != j)
                    centers[i].centersOnChild.Add(centers[j].GetComponent<UICenterOnChild>());
            }
        }

        Destroy(added.gameObject);

        AppLoader.Settings = true;
        if (callback != null) callback();
    }

    public static bool Info = false;
    public static void LoadInfo(System.Action callback)
    {
        if (AppLoader.Info)
        {
            if (callback != null) callback();
            return;
        }
        AppLoader.Instance.StartCoroutine(AppLoader.Instance._LoadInfo(callback));
    }
    private IEnumerator _LoadInfo(System.Action callback)
    {
        var u = Application.LoadLevelAdditiveAsync(AppLoader.Instance.Is4_3 ? "Info_4_3" : "Info_16_9");

        yield return u;

        Transform added = GameObject.Find("UIs").transform;
        Transform mainP = AppLoader.Instance.ui.Find(UIElements.Portrait).Find("Main Menu");
        Transform mainL = AppLoader.Instance.ui.Find(UIElements.Landscape).Find("Main Menu");
        for (int i = added.childCount - 1; i >= 0; i--)
        {
            Transform c = added.GetChild(i);

            Vector3 lp = c.localPosition;
            c.parent = c.gameObject.layer == OrientationManager.PortraitLayer ? mainP : mainL;
            c.localEulerAngles = Vector3.zero;
            c.localScale = Vector3.one;
            c.localPosition = lp;

            c.gameObject.SetActive(true);
        }

        Destroy(added.gameObject);

        AppLoader.Info = true;
        if (callback != null) callback();
    }
    #endregion

    #region Done Loading

    public static string msg = string.Empty;
    private void Done()
    {
        NotificationData nd = NotificationsManager.GetNotificationData(true);
        if (nd != null)
        {
            msg += nd.Print() + "\n";
        }
        else
        {
            msg += "NULL\n";
        }
        if (nd != null && nd.type == 5)
        {
            string[] datas = nd.data.Split(',');
            if (datas.Length == 2)
            {
                StorieNatale.offerSKU = datas[0];
                try
                {
                    StorieNatale.offerDays = int.Parse(datas[1]);
                }
                catch
                {
                    // Someone could have forgotten
                    StorieNatale.offerDays = AppLoader.DefaultVIPdays;
                }
                StartCoroutine(UIManager.GoToSubMenu("VIP", false));

            }
            else
            {
                StorieNatale.offerSKU = null;
                StorieNatale.offerDays = -1;
            }
        }
        else
        {
            StorieNatale.offerSKU = null;
            StorieNatale.offerDays = -1;
        }

        LoadingDone = true;
        Destroy(this.splash.gameObject);
    }

    #endregion
}
