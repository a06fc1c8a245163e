/*
 * Drives the card-deck picker on the settings screen. The static LoadDecks reads the
 * semicolon-separated list of downloaded deck names and registers each one. For each deck not in
 * LocalCards, it starts a coroutine that fetches the asset bundle from the cache. Each instance
 * centres its carousel on the saved deck, then shows download buttons for decks that are not
 * available. When the player centres a deck, the choice is saved and the other carousels follow.
 * DownloadDeck fetches the bundle for the centred deck while animating the button sprites, then
 * stores and selects it.
 */
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using Daltebex;
using UnityEngine;
using Extensions = Daltebex.Extensions;

public class DeckSelection : MonoBehaviour
{
    /// <summary>
    /// Used both in the folder part of the bundle URL and appended to the file name.
    /// </summary>
    private const int ASSET_VERSION = 9;
    public UICenterOnChild centerOnChild;
    public List<UICenterOnChild> centersOnChild;
    private ScreenHelper.ScreenOrientation myOrientation;
    private List<GameObject> downloadButtons = new List<GameObject>();
    private List<UISprite> downloadSprites = new List<UISprite>();
    private List<UIButton> downloadUIButtons = new List<UIButton>();

    /// <summary>
    /// Maps deck name to its bundle. A null value means the name is known but its bundle is not
    /// loaded yet; local decks always stay null.
    /// </summary>
    public static Dictionary<string, AssetBundle> DownloadedDecks = null;
    public static readonly string[] LocalCards = { "Napoletane" };
    /// <summary>
    /// Lets Start wait until LoadDecks has finished registering every saved name.
    /// </summary>
    private static bool DecksLoaded = false;

    public static GameObject SelectedDeckPrefab
    {
        get { return Resources.Load<GameObject>("Cards/NapoletanePrefab"); }
    }

    /// <summary>
    /// Collects the download panel next to this carousel and next to each extra carousel. The three
    /// lists receive one entry per panel together, so their indices line up. Panels that are
    /// missing are skipped.
    /// </summary>
    private void Awake()
    {
        var downloadButtonTransform = transform.parent.Find("Download Button Panel");
        downloadButtons.Add(downloadButtonTransform.gameObject);
        var sprite = downloadButtonTransform.GetChild(0);
        downloadSprites.Add(sprite.GetComponent<UISprite>());
        downloadUIButtons.Add(sprite.GetComponent<UIButton>());
        foreach (var child in centersOnChild)
        {
            if(child == null)
             continue;

            downloadButtonTransform = child.transform.parent.Find("Download Button Panel");

            if (downloadButtonTransform == null)
                continue;

            downloadButtons.Add(downloadButtonTransform.gameObject);
            sprite = downloadButtonTransform.GetChild(0);
            downloadSprites.Add(sprite.GetComponent<UISprite>());
            downloadUIButtons.Add(sprite.GetComponent<UIButton>());
        }

        // Records which orientation this instance belongs to, so Selected can ignore centring
        // events from a carousel that is not currently shown.
        myOrientation =
            OrientationManager.GetOrientationFromLayer(gameObject.layer).Equals(UIElements.Portrait)
                ? ScreenHelper.ScreenOrientation.Portrait
                : ScreenHelper.ScreenOrientation.Landscape;
    }

    public static void LoadDecks()
    {
        // Clears the flag and the dictionary first, so a second call rebuilds the state from the
        // saved string.
        DecksLoaded = false;
        DownloadedDecks = new Dictionary<string, AssetBundle>();
        string saveString = BetterPrefs.GetString("DownloadedDecks", String.Empty);
        if (saveString.Equals(String.Empty))
        {
            DecksLoaded = true;
            return;
        }
        string[] decks = saveString.Split(';');
        foreach (string deck in decks)
        {
            // Skips empty pieces, such as the one after a trailing ';'.
            if(deck.Equals(String.Empty))
             continue;
            DownloadedDecks.Add(deck, null);
            if(!LocalCards.Contains(deck))
             LoadFromCache(deck);
        }
        DecksLoaded = true;
    }

    private static void LoadFromCache(string deck)
    {
        AppLoader.Instance.StartCoroutine(_LoadFromCache(deck));
    }

    private static IEnumerator _LoadFromCache(string deck)
    {
        float t = Time.realtimeSinceStartup;
        // Waits up to 3 real seconds for AppLoader to report the bundle version, so BundleVersion
        // is likely current before it is used as the cache key.
        while (!AppLoader.LoadedBundleVersion && Time.realtimeSinceStartup - t < 3f)
        {
            yield return null;
        }
        var www = WWW.LoadFromCacheOrDownload(AssetUrl(deck), BundleVersion);

        yield return www;
        if (String.IsNullOrEmpty(www.error) && www.assetBundle != null)
        {
            DownloadedDecks[deck] = www.assetBundle;
        }
        else
        {
            //Deck is bad or hasn't been loaded, remove it from List
            if (DownloadedDecks.ContainsKey(deck))
            {
                DownloadedDecks.Remove(deck);
            }
            // A deck that fails to load is dropped, and if it was the saved choice the setting
            // falls back to Napoletane.
            if (BetterPrefs.GetString("Deck", "Napoletane") == deck)
            {
                BetterPrefs.SetString("Deck", "Napoletane", false);
            }
        }
    }

    private void SaveDecks()
    {
        string saveString = String.Empty;
        foreach (var item in DownloadedDecks)
        {
            // Writes every known deck name followed by ';', which LoadDecks splits apart again.
            saveString += item.Key + ";";
        }
        saveString.TrimEnd(';');
        BetterPrefs.SetString("DownloadedDecks", saveString, true);
    }

    IEnumerator Start()
    {
        // Removes any earlier subscription so Selected is never attached twice.
        centerOnChild.onCenter -= Selected;
        float t = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - t < 0.5f) { yield return 0; }

        if (this == null || centerOnChild == null)
            yield break;

        // Selected is attached only after the first centring animation finishes. The handler then
        // clears onFinished so it runs once. This keeps the programmatic CenterOn below from
        // counting as a user choice.
        centerOnChild.onFinished += () =>
        {
            centerOnChild.onFinished = null;
            centerOnChild.onCenter += Selected;
        };
        // Carousel children are named by the integer value of the Deck.Decks enum, so a deck whose
        // value is 3 is the child named "3".
        var deckChild = transform.Find(((int)Enum.Parse(typeof(Deck.Decks), BetterPrefs.GetString("Deck", "Napoletane"))).ToString());
        centerOnChild.CenterOn(deckChild, false);
        while (!DecksLoaded) { yield return 0; }
        int asInt = -1;
        int.TryParse(deckChild.name, out asInt);
        var deck = Enum.ToObject(typeof (Deck.Decks), asInt).ToString();
        if (asInt >= 0)
        {
            // Unlike Selected, this checks only that the name is registered, so a deck whose
            // bundle is still loading counts as available here.
            if (LocalCards.Contains(deck) || DownloadedDecks.ContainsKey(deck))
            {
                Anal.LogEvent("Settings", "Deck", deck, 0);
                BetterPrefs.SetString("Deck", deck, false);
                foreach (var button in downloadButtons)
                {
                    if (button != null)
                    {
                        button.SetActive(false);
                    }
                }
            }
            else
            {
                foreach (var button in downloadButtons)
                {
                    if (button != null)
                    {
                        button.SetActive(true);    
                    }
                    
                }
                foreach (var sprite in downloadSprites)
                {
                    if (sprite != null)
                    {
                        sprite.fillAmount = 1f;
                    }
                }
                foreach (var button in downloadUIButtons)
                {
                    if (button != null)
                    {
                        button.isEnabled = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reacts only when this instance's orientation is active and the graphic settings subpage of
    /// the main menu is open. Any exception is caught and only its stack trace is logged.
    /// </summary>
    private void Selected(GameObject obj)
    {
        try
        {
            if (OrientationManager.CurrentOrientation==myOrientation && UIManager.CurrentPage == UIPage.MainMenu && UIManager.CurrentSubPage == UIManager.SubPage.GraphicSettings)
            {
                int asInt = -1;
                int.TryParse(obj.name, out asInt);
                var deck = Enum.ToObject(typeof (Deck.Decks), asInt).ToString();
                if (asInt >= 0)
                {
                    // A downloaded deck counts only once its bundle has actually loaded.
                    if (LocalCards.Contains(deck) ||(DownloadedDecks.ContainsKey(deck) && DownloadedDecks[deck] != null))
                    {
                        Anal.LogEvent("Settings", "Deck", deck, 0);
                        BetterPrefs.SetString("Deck", deck, false);
                        foreach (var button in downloadButtons)
                        {
                            if (button != null)
                            {
                                button.SetActive(false);    
                            }
                            
                        }
                    }
                    else
                    {
                        foreach (var button in downloadButtons)
                        {
                            if (button != null)
                            {
                                button.SetActive(true);    
                            }
                            
                        }
                        foreach (var sprite in downloadSprites)
                        {
                            if (sprite != null)
                            {
                                sprite.fillAmount = 1f;    
                            }
                        }
                        foreach (var button in downloadUIButtons)
                        {
                            if (button != null)
                            {
                                button.isEnabled = true;    
                            }
                        }
                    }
                    // Centres every extra carousel on the child with the same name, so all
                    // orientations show the same deck.
                    foreach (var centerOnChild in centersOnChild)
                    {
                        if(centerOnChild!=null)
                         centerOnChild.CenterOn(centerOnChild.transform.Find(obj.name), false);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.StackTrace);
        }
        
    }

    public static void HideButtons()
    {
    }

    public static void ShowButtons()
    {
    }

    public void DownloadDeck()
    {
        // Without connectivity, only a toast is shown and no download starts.
        if (Application.internetReachability==NetworkReachability.NotReachable)
        {
            UIManager.ShowToast(LocalizationManager.GetString("toast_connection"));
            return;
        }
        StartCoroutine(_DownloadDeck());
    }

    /// <summary>
    /// Acts as the cache version for LoadFromCacheOrDownload, so raising the stored value makes
    /// cached bundles be fetched again. It defaults to 7 when unset.
    /// </summary>
    public static int BundleVersion
    {
        get
        {
            return PlayerPrefs.GetInt("DeckBundleVersion", 7);
        }
        set
        {
            PlayerPrefs.SetInt("DeckBundleVersion", value);
        }
    }

    private static string AssetUrl(string deckName)
    {
        // Builds the versioned folder, then the android subfolder. Deck X becomes
        // .../v9/android/X9.unity3d because ASSET_VERSION is also appended to the file name.
        string url = String.Format("https://decks.example/asset_bundles/v{0}/", ASSET_VERSION);
        url += "android/";
        return String.Format("{0}{1}{2}.unity3d", url, deckName, ASSET_VERSION);
    }

    private IEnumerator _DownloadDeck()
    {
        // Disables the buttons and empties the sprites so the progress animation starts from zero
        // and a second tap cannot start another download.
        foreach (var button in downloadUIButtons)
        {
            if (button != null)
            {
                button.isEnabled = false;    
            }
        }
        foreach (var sprite in downloadSprites)
        {
            if (sprite != null)
            {
                sprite.fillAmount = 0f;    
            }
        }
        int asInt = -1;
        // The deck to fetch is whichever child the main carousel has centred at this moment.
        int.TryParse(centerOnChild.centeredObject.name, out asInt);
        var deckName = Enum.ToObject(typeof(Deck.Decks), asInt).ToString();
        if (asInt >= 0)
        {
            var www = WWW.LoadFromCacheOrDownload(AssetUrl(deckName), BundleVersion);
            foreach (var sprite in downloadSprites)
            {
                if (sprite != null)
                {
                    // invert true means the fill is rising, so the animation starts by filling up.
                    sprite.invert = true;    
                }
            }
            // Loops while the request is running and its error is null or the literal text "null".
            while (!www.isDone && (www.error == null || www.error.ToLowerInvariant().Equals("null")))
            {
                foreach (var sprite in downloadSprites)
                {
                    if(sprite==null)
                     continue;
                    if (sprite.invert)
                    {
                        if (sprite.fillAmount < 1f)
                        {
                            // The fill changes by 2 per second, so each rise or fall from 0 to 1
                            // takes about half a second, giving a pulsing bar.
                            sprite.fillAmount += Time.deltaTime*2f;
                        }
                        else
                        {
                            sprite.invert = false;
                        }
                    }
                    else if(sprite.fillAmount > 0f)
                    {
                        sprite.fillAmount -= Time.deltaTime*2f;
                    }
                    else
                    {
                        sprite.invert = true;
                    }    
                }
                
                

                yield return 0;
            }

            if (String.IsNullOrEmpty(www.error) && www.assetBundle!=null)
            {
                // A successful bundle is stored and the name list saved, so the deck is loaded
                // from cache on the next start.
                DownloadedDecks[deckName] = www.assetBundle;
                SaveDecks();
                foreach (var button in downloadButtons)
                {
                    if (button != null)
                    {
                        button.SetActive(false);    
                    }
                    
                }
                Anal.LogEvent("Settings", "Deck", deckName, 0);
                BetterPrefs.SetString("Deck", deckName, false);
                UIManager.ShowToast(LocalizationManager.GetString("toast_downloadok"));
            }
            else
            {
                // On failure the buttons return to their ready state, full and enabled, so the
                // player can retry.
                Debug.LogError(www.error);
                foreach (var button in downloadButtons)
                {
                    if (button != null)
                    {
                        button.SetActive(true);    
                    }
                    
                }
                foreach (var sprite in downloadSprites)
                {
                    if (sprite != null)
                    {
                        sprite.fillAmount = 1f;    
                    }
                }
                foreach (var button in downloadUIButtons)
                {
                    if (button != null)
                    {                        
                        button.isEnabled = true;    
                    }
                }
                UIManager.ShowToast(LocalizationManager.GetString("toast_downloaderror"));
            }
        }
    }
}
