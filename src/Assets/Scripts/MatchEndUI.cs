/*
 * Runs the end-of-match screen across every MatchEndUI instance registered in
 * UIElements.EndGameUI. ShowEndUI computes the match points and starts each instance. Once the
 * overlay is up, the portrait-layer instance plays the shared EndTween, and its finish callback
 * makes every instance fill the category rows, lay out the titles and count the totals up.
 * ShowDetails then picks the share text, the won/lost/drawn/partial banner and the total colours.
 * Static SelectedTaunt and setLandscape are shared between instances, so whichever instance runs
 * first decides the taunt, and the portrait banner tween waits for the landscape one. Category
 * buttons toggle a card strip filled by FillCards, and OnDisable restores the colours, depths and
 * texts changed here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Quaternion = UnityEngine.Quaternion;
using Color = UnityEngine.Color;

using System;
using Object = UnityEngine.Object;

using Daltebex;

public class MatchEndUI : MonoBehaviour
{
    /// <summary>
    /// Colour pairs for the total labels, applied by SetPointsColors: the plain colour goes to
    /// UILabel.color and the B variant to effectColor, for the winning side, the losing side and a
    /// draw or unfinished multi-match.
    /// </summary>
    public Color Won;
    public Color WonB;

    public Color Lost;
    public Color LostB;

    public Color Drawn;
    public Color DrawnB;

    /// <summary>
    /// Bottom anchors of the home and new-match buttons; StartEndUI lifts both when a native ad is
    /// loaded so the buttons clear it.
    /// </summary>
    public UIWidget homeAnchor;
    public UIWidget newMatchAnchor;

    /// <summary>
    /// Labels recoloured by SetPointsColors, kept so OnDisable can put them back to white text with
    /// a black effect.
    /// </summary>
    private List<UILabel> coloredLabels = new List<UILabel>();
    /// <summary>
    /// Scroll panels raised to depth 5 by FillCards; OnDisable pushes each back to -2 and empties
    /// the list.
    /// </summary>
    private List<UIPanel> shownScrolls = new List<UIPanel>();

    /// <summary>
    /// -2 means no choice has been made for the current screen yet, and -1 means no taunt. Because
    /// the field is static, the first instance to reach ShowDetails picks the value and later
    /// instances take the branch for an already chosen value.
    /// </summary>
    public static int SelectedTaunt = -2;

    /// <summary>
    /// Cached title of the card strip; its text, compared with a localized key, tells the _Show*
    /// methods which category is on screen so a second press on the same button closes the strip.
    /// </summary>
    private UILabel cardsTitle;
    private Transform main;

    /// <summary>
    /// Shared tween taken from UIElements.EndGameTween. It is played with tweenGroup 1499 to reveal
    /// the points and 1500 once the banner is ready.
    /// </summary>
    private OptimizedPlayTween EndTween;

    /// <summary>
    /// Copied from ShowEndUI; null, true and false each select a different label key for the
    /// new-match button in SetButtons.
    /// </summary>
    private bool? sfida;
    /// <summary>
    /// Static handshake between _ShowDetails runs: the landscape instance sets it after fixing its
    /// banner tween, and the portrait instance polls it before playing group 1500.
    /// </summary>
    private static bool setLandscape;

    /// <summary>
    /// Entry point for the end screen: it activates every non-null EndGame root, then for each
    /// non-null instance lazily caches the tween and the strip title, stores wasSfida and calls
    /// StartEndUI.
    /// </summary>
    public static void ShowEndUI(bool? wasSfida){
        foreach(Transform t in UIElements.EndGame){
            if(t != null){
                t.gameObject.SetActive(true);
            }
        }

        // Runs once before any instance starts, because DoBaseAndCount, CountPoints and
        // ShowDetails all read the Teams[i].Points and MultiMatchData it produces.
        MatchManager.CalculatePoints(MatchManager.CurrentMatch);

        foreach(MatchEndUI m in UIElements.EndGameUI){
            if(m != null){
                if(m.EndTween == null){
                    m.EndTween = UIElements.EndGameTween;
                }
                // The title lives at Cards/Title under this instance; it is looked up only once
                // and reused on later end screens.
                if(m.cardsTitle == null){
                    m.cardsTitle = m.transform.Find("Cards").Find("Title").GetComponent<UILabel>();
                }

                m.sfida = wasSfida;

                m.StartEndUI();
            }
        }
    }

    /// <summary>
    /// Resets this instance for a new end screen. It empties the colour and scroll bookkeeping,
    /// hides the cup block and the card strip, and re-shows the total rows. It also sets the button
    /// texts and resets SelectedTaunt so ShowDetails chooses again, then starts the overlay
    /// sequence if a match exists.
    /// </summary>
    private void StartEndUI(){
        coloredLabels.Clear();
        shownScrolls.Clear();

        main = transform;

        Transform points = main.Find("Points");

        // The cup block stays hidden until DoBaseAndCount shows it for a 2- or 4-player match.
        points.Find("Cup").gameObject.SetActive(false);

        main.Find("Cards").gameObject.SetActive(false);

        // The total rows live under Cup, so they are re-enabled here while Cup itself is still
        // inactive and appear as soon as it is shown.
        ShowTotals(true);

        SetButtons();

        SelectedTaunt = -2;

        if(MatchManager.CurrentMatch != null)
            ShowOverlay();

        // On screens 960 pixels tall or less the share button container is hidden to save room.
        if(transform != null && transform.Find("Share") != null && transform.Find("Share").Find("Button Container") != null && transform.Find("Share").Find("Button Container").gameObject != null && Screen.height <= 960)
            transform.Find("Share").Find("Button Container").gameObject.SetActive(false);

        if(AdsManager.Instance != null && homeAnchor != null && newMatchAnchor != null){
            if(AdsManager.Instance.isNativeLoaded){
                // Margin is 40 dp, or 80 dp on screens at most 960 px tall, converted to pixels
                // and added to a base of 6. If DpToPixel(40) gave 60, both anchors would sit 66 px
                // from the bottom.
                float dpAmount = 40f;
                if(Screen.height <= 960)
                    dpAmount = 80;

                homeAnchor.bottomAnchor.absolute = 6 + ScreenHelper.DpToPixel(dpAmount);
                newMatchAnchor.bottomAnchor.absolute = 6 + ScreenHelper.DpToPixel(dpAmount);

                AdsManager.Instance.ShowNative();
            }
        }
    }

    /// <summary>
    /// Disables the button, waits 1.5 s of real time (Time.realtimeSinceStartup ignores timeScale),
    /// then sets isEnabled to value. Every button is briefly blocked, and for Bluetooth only the
    /// host ends up with an enabled button.
    /// </summary>
    private IEnumerator SetButton(UIButton b, bool value){
        b.isEnabled = false;

        float t = Time.realtimeSinceStartup;

        while(Time.realtimeSinceStartup - t < 1.5f)
            yield return 0;

        b.isEnabled = value;
    }

    private void SetButtons(){
        // Chooses the new-match label. When the multi-match is over, single player shows sfidaT,
        // sfidaF or nuova depending on sfida, and other types show rivincita. When it is not over,
        // single player shows sfidaT, sfidaF or continua, and other types show continua.
        Transform t = main.Find("New Match Container").Find("New Match");

        if(MatchManager.CurrentMatch.Type == MatchManager.Type.Bluetooth){
            StartCoroutine(SetButton(t.GetComponent<UIButton>(), LocalMultiplayerManager.ImHost));
        }else{
            t.GetComponent<UIButton>().isEnabled = true;
        }

        if(MatchManager.IsMultiMatchOver()){
            if(MatchManager.CurrentMatch.Type == MatchManager.Type.SinglePlayer){
                if(sfida != null){
                    if((bool)sfida)
                        t.GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("sfidaT");
                    else
                        t.GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("sfidaF");
                }else{
                    t.GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("nuova");
                }
            }else{
                t.GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("rivincita");
            }
        }else{
            if(MatchManager.CurrentMatch.Type == MatchManager.Type.SinglePlayer){
                if(sfida != null){
                    if((bool)sfida)
                        t.GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("sfidaT");
                    else
                        t.GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("sfidaF");
                }else{
                    t.GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("continua");
                }
            }else{
                t.GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("continua");
            }
        }
    }

    /// <summary>
    /// Undoes the screen's changes when the object is disabled. GameUI elements are reset with the
    /// 1499–1501 groups, label colours and scroll depths are restored, and the share label is
    /// cleared. An exception is only logged, and every step after the throwing one is skipped.
    /// </summary>
    void OnDisable(){
        try{
            foreach(Transform elem in UIElements.GameUI){
                UIManager.ResetElement(elem, 1499, 1500, 1501);
            }

            foreach(UILabel label in coloredLabels){
                label.color = Color.white;
                label.effectColor = Color.black;
            }

            foreach(UIPanel s in shownScrolls){
                s.depth = -2;
            }

            shownScrolls.Clear();

            coloredLabels.Clear();

            Transform b = transform.Find("Share").Find("Label");

            b.GetComponent<UILabel>().text = string.Empty;
        }catch(Exception e){
            Debug.LogError(e.StackTrace);
        }
    }

    /// <summary>
    /// Closes the in-game settings and chat before the overlay appears. The coroutine runs on
    /// UIManager.Instance, so it is not stopped when this object's GameObject is deactivated.
    /// </summary>
    private void ShowOverlay(){
        if(UIManager.Instance.inGameSettingsOpen)
            UIManager.Instance.InGameResume();

        if(UIManager.Instance.chatOpen)
            UIManager.Instance.ForceCloseChat();

        UIManager.Instance.StartCoroutine(_ShowOverlay());
    }

    /// <summary>
    /// Waits for any running EndTween to end, shows the overlay and waits 0.1 s of level time. Only
    /// the portrait-layer instance then hooks the points fill and plays group 1499, so the fill is
    /// started once for all instances.
    /// </summary>
    private IEnumerator _ShowOverlay(){
        while(EndTween.IsPlaying){
            yield return 0;
        }

        transform.Find("Overlay").gameObject.SetActive(true);

        float t = Time.timeSinceLevelLoad;

        while(Time.timeSinceLevelLoad - t < 0.1f){
            yield return 0;
        }

        if(gameObject.layer == OrientationManager.PortraitLayer){
            // The trailing true makes the delegate one-shot, so BaseAndCountPoints is removed
            // after it fires once and does not repeat on later plays of the tween.
            EventDelegate.Add(EndTween.onFinished, new EventDelegate(BaseAndCountPoints), true);
            EndTween.tweenGroup = 1499;
            EndTween.Play(true);
        }
    }

    /// <summary>
    /// Button handler that forwards to every instance so the strip stays in step across all
    /// end-screen copies.
    /// </summary>
    public void ShowCards(){
        foreach(MatchEndUI end in UIElements.EndGameUI){
            end._ShowCards();
        }
    }

    /// <summary>
    /// Toggle: if the strip is open on this category it is closed and the totals return; otherwise
    /// the totals are hidden, the title becomes end_carte and FillCards repopulates the strip.
    /// </summary>
    private void _ShowCards(){
        Transform cards = transform.Find("Cards");

        if(cards.gameObject.activeSelf && cardsTitle.text.Equals(LocalizationManager.GetString("end_carte"))){
            cards.gameObject.SetActive(false);
            ShowTotals(true);
        }else{
            ShowTotals(false);

            cardsTitle.text = LocalizationManager.GetString("end_carte");

            StartCoroutine(FillCards("Cards"));
        }
    }

    /// <summary>
    /// Same fan-out as ShowCards, for the Denari category.
    /// </summary>
    public void ShowDenari(){
        foreach(MatchEndUI end in UIElements.EndGameUI){
            end._ShowDenari();
        }
    }

    /// <summary>
    /// Same toggle as _ShowCards, keyed on end_den and filled from the own team's Denari list.
    /// </summary>
    private void _ShowDenari(){
        Transform cards = transform.Find("Cards");

        if(cards.gameObject.activeSelf && cardsTitle.text.Equals(LocalizationManager.GetString("end_den"))){
            cards.gameObject.SetActive(false);
            ShowTotals(true);
        }else{
            ShowTotals(false);

            cardsTitle.text = LocalizationManager.GetString("end_den");

            StartCoroutine(FillCards("Denari"));
        }
    }

    /// <summary>
    /// Same fan-out as ShowCards, for the Napola category.
    /// </summary>
    public void ShowNapola(){
        foreach(MatchEndUI end in UIElements.EndGameUI){
            end._ShowNapola();
        }
    }

    /// <summary>
    /// Same toggle as _ShowCards, keyed on end_napola and filled from the own team's Napola list.
    /// </summary>
    private void _ShowNapola(){
        Transform cards = transform.Find("Cards");

        if(cards.gameObject.activeSelf && cardsTitle.text.Equals(LocalizationManager.GetString("end_napola"))){
            cards.gameObject.SetActive(false);
            ShowTotals(true);
        }else{
            ShowTotals(false);

            cardsTitle.text = LocalizationManager.GetString("end_napola");

            StartCoroutine(FillCards("Napola"));
        }
    }

    /// <summary>
    /// Same fan-out as ShowCards, for the Primiera category.
    /// </summary>
    public void ShowPrimiera(){
        foreach(MatchEndUI end in UIElements.EndGameUI){
            end._ShowPrimiera();
        }
    }

    /// <summary>
    /// Same toggle as _ShowCards, keyed on end_primiera and filled from the own team's Primiera
    /// list.
    /// </summary>
    private void _ShowPrimiera(){
        Transform cards = transform.Find("Cards");

        if(cards.gameObject.activeSelf && cardsTitle.text.Equals(LocalizationManager.GetString("end_primiera"))){
            cards.gameObject.SetActive(false);
            ShowTotals(true);
        }else{
            ShowTotals(false);

            cardsTitle.text = LocalizationManager.GetString("end_primiera");

            StartCoroutine(FillCards("Primiera"));
        }
    }

    /// <summary>
    /// Same fan-out as ShowCards, for the Scope category.
    /// </summary>
    public void ShowScope(){
        foreach(MatchEndUI end in UIElements.EndGameUI){
            end._ShowScope();
        }
    }

    /// <summary>
    /// Same toggle as _ShowCards, keyed on end_scope and filled from the own team's Scope list.
    /// </summary>
    private void _ShowScope(){
        Transform cards = transform.Find("Cards");

        if(cards.gameObject.activeSelf && cardsTitle.text.Equals(LocalizationManager.GetString("end_scope"))){
            cards.gameObject.SetActive(false);
            ShowTotals(true);
        }else{
            ShowTotals(false);

            cardsTitle.text = LocalizationManager.GetString("end_scope");

            StartCoroutine(FillCards("Scope"));
        }
    }

    /// <summary>
    /// Shows or hides the three total rows for both sides, their three titles and the upper
    /// separator. These are the rows the card strip covers while it is open.
    /// </summary>
    private void ShowTotals(bool show){
        Transform points = transform.Find("Points");

        Transform cup = points.Find("Cup");
            Transform player = cup.Find("Player");
                player.Find("Points").gameObject.SetActive(show);
                player.Find("SubPoints").gameObject.SetActive(show);
                player.Find("PrecPoints").gameObject.SetActive(show);
            Transform opponent = cup.Find("Opponent");
                opponent.Find("Points").gameObject.SetActive(show);
                opponent.Find("SubPoints").gameObject.SetActive(show);
                opponent.Find("PrecPoints").gameObject.SetActive(show);
            Transform titles = cup.Find("Titles");
                titles.Find("Total").gameObject.SetActive(show);
                titles.Find("Partial").gameObject.SetActive(show);
                titles.Find("Precedent").gameObject.SetActive(show);

        cup.Find("SeparatorU").gameObject.SetActive(show);
        // SeparatorD exists in only some layouts, so it is toggled only when found.
        if(cup.Find("SeparatorD") != null)
            cup.Find("SeparatorD").gameObject.SetActive(show);
    }

    /// <summary>
    /// Fills the category table for both sides, lays out the row titles and starts the count-up.
    /// Team 0 always goes to the player side and team 1 to the opponent side.
    /// </summary>
    private void DoBaseAndCount(){
        Transform points = transform.Find("Points");

        Transform cup = points.Find("Cup");
            Transform player = cup.Find("Player");
            Transform opponent = cup.Find("Opponent");
            Transform titles = cup.Find("Titles");

            // The cup block is shown only for 2 or 4 players; the side titles use io/lui for two
            // players and noi/loro for four.
            if(MatchManager.CurrentMatch.NumberOfPlayers == 2){
                cup.gameObject.SetActive(true);
                player.GetComponent<UILabel>().text = LocalizationManager.GetString("io");
                opponent.GetComponent<UILabel>().text = LocalizationManager.GetString("lui");
            }else if(MatchManager.CurrentMatch.NumberOfPlayers == 4){
                cup.gameObject.SetActive(true);
                player.GetComponent<UILabel>().text = LocalizationManager.GetString("noi");
                opponent.GetComponent<UILabel>().text = LocalizationManager.GetString("loro");
            }

        SetTeamMembers();

        // Trophy and Cock markers start hidden; ShowDetails or PartialDetails turns the right ones
        // on after the count.
        player.Find("Cup").gameObject.SetActive(false);
        opponent.Find("Cup").gameObject.SetActive(false);
        player.Find("Cock").gameObject.SetActive(false);
        opponent.Find("Cock").gameObject.SetActive(false);

        // Arrays are sized by team count; index 0 is the player side and index 1 the opponent
        // side, and CountPoints walks labels.Length entries.
        UILabel[] labels = new UILabel[MatchManager.CurrentMatch.Teams.Length];
        labels[0] = player.Find("Points").GetComponent<UILabel>();
            labels[0].color = Color.white;
            labels[0].effectColor = Color.black;
        labels[1] = opponent.Find("Points").GetComponent<UILabel>();
            labels[1].color = Color.white;
            labels[1].effectColor = Color.black;

        player.Find("SubPoints").gameObject.SetActive(true);
        opponent.Find("SubPoints").gameObject.SetActive(true);

        UILabel[] subLabels = new UILabel[MatchManager.CurrentMatch.Teams.Length];
        subLabels[0] = player.Find("SubPoints").GetComponent<UILabel>();
            subLabels[0].color = Color.white;
            subLabels[0].effectColor = Color.black;
        subLabels[1] = opponent.Find("SubPoints").GetComponent<UILabel>();
            subLabels[1].color = Color.white;
            subLabels[1].effectColor = Color.black;

        UILabel[] precLabels = new UILabel[MatchManager.CurrentMatch.Teams.Length];
        precLabels[0] = player.Find("PrecPoints").GetComponent<UILabel>();
        // PrecPoints labels are only looked up here; their colours are not reset.
        precLabels[1] = opponent.Find("PrecPoints").GetComponent<UILabel>();

        Match match = MatchManager.CurrentMatch;

        if(match == null)
            return;

        // winner is 0 when team 0 took more cards, 1 when team 1 did and -1 on a tie; for example
        // 22 against 18 gives 0. On a tie neither side's marker child is shown.
        int winner = match.Teams[0].Taken.Count > match.Teams[1].Taken.Count ? 0 : (match.Teams[0].Taken.Count == match.Teams[1].Taken.Count ? (-1) : 1);

        player.Find("Carte").GetComponent<UILabel>().text = match.Teams[0].Taken.Count + "";
        player.Find("Carte").GetChild(0).gameObject.SetActive(winner == 0);
        // Each category button is enabled only when the own side has at least one card in it,
        // because FillCards shows only own-team cards.
        titles.Find("Carte").GetChild(0).GetComponent<UIButton>().isEnabled = match.Teams[0].Taken.Count > 0;

        opponent.Find("Carte").GetComponent<UILabel>().text = match.Teams[1].Taken.Count + "";
        opponent.Find("Carte").GetChild(0).gameObject.SetActive(winner == 1);

        int team0Q = 0 ;
        int team1Q = 0;

        // A side's primiera value is the sum of points over its Primiera cards; cards worth 10, 12
        // and 15 would show 37.
        foreach(Card c in match.Teams[0].Primiera)
            team0Q += c.points;

        foreach(Card c in match.Teams[1].Primiera)
            team1Q += c.points;

        winner = team0Q > team1Q ? 0 : (team0Q == team1Q ? (-1) : 1);

        player.Find("Primiera").GetComponent<UILabel>().text = team0Q + "";
        player.Find("Primiera").GetChild(0).gameObject.SetActive(winner == 0);
        titles.Find("Primiera").GetChild(0).GetComponent<UIButton>().isEnabled = match.Teams[0].Primiera.Count > 0;
        opponent.Find("Primiera").GetComponent<UILabel>().text = team1Q + "";
        opponent.Find("Primiera").GetChild(0).gameObject.SetActive(winner == 1);

        // SetteBello is a per-team flag, so its row is just a marker shown or hidden, with no
        // count.
        player.Find("SetteBello").gameObject.SetActive(match.Teams[0].SetteBello);
        opponent.Find("SetteBello").gameObject.SetActive(match.Teams[1].SetteBello);

        winner = match.Teams[0].Denari.Count > match.Teams[1].Denari.Count ? 0 : (match.Teams[0].Denari.Count == match.Teams[1].Denari.Count ? (-1) : 1);

        player.Find("Denari").GetComponent<UILabel>().text = match.Teams[0].Denari.Count + "";
        player.Find("Denari").GetChild(0).gameObject.SetActive(winner == 0);
        titles.Find("Denari").GetChild(0).GetComponent<UIButton>().isEnabled = match.Teams[0].Denari.Count > 0;
        opponent.Find("Denari").GetComponent<UILabel>().text = match.Teams[1].Denari.Count + "";
        opponent.Find("Denari").GetChild(0).gameObject.SetActive(winner == 1);

        winner = match.Teams[0].Scope.Count > match.Teams[1].Scope.Count ? 0 : (match.Teams[0].Scope.Count == match.Teams[1].Scope.Count ? (-1) : 1);

        player.Find("Scope").GetComponent<UILabel>().text = match.Teams[0].Scope.Count + "";
        player.Find("Scope").GetChild(0).gameObject.SetActive(winner == 0);
        titles.Find("Scope").GetChild(0).GetComponent<UIButton>().isEnabled = match.Teams[0].Scope.Count > 0;
        opponent.Find("Scope").GetComponent<UILabel>().text = match.Teams[1].Scope.Count + "";
        opponent.Find("Scope").GetChild(0).gameObject.SetActive(winner == 1);

        // The Napola and ReBello rows appear only in single player and only when the matching
        // preference is on; otherwise their rows and titles are hidden.
        bool nap = (BetterPrefs.GetBool("Napola", false) && match.Type == MatchManager.Type.SinglePlayer);
        bool reb = (BetterPrefs.GetBool("ReBello", false) && match.Type == MatchManager.Type.SinglePlayer);

        // counter is the number of title slots plus one: the five fixed rows give 6, and each
        // enabled optional row adds 1, so titles sit at k/counter along the span.
        float counter = 6f;

        if(nap == false){
            player.Find("Napola").gameObject.SetActive(false);
            opponent.Find("Napola").gameObject.SetActive(false);
            titles.Find("Napola").gameObject.SetActive(false);
        }else{
            counter = counter + 1;

            player.Find("Napola").gameObject.SetActive(true);
            opponent.Find("Napola").gameObject.SetActive(true);
            titles.Find("Napola").gameObject.SetActive(true);

            titles.Find("Napola").GetChild(0).GetComponent<UIButton>().isEnabled = match.Teams[0].Napola.Count > 0;

            winner = match.Teams[0].Napola.Count > match.Teams[1].Napola.Count ? 0 : (match.Teams[0].Napola.Count == match.Teams[1].Napola.Count ? (-1) : 1);

            player.Find("Napola").GetComponent<UILabel>().text = match.Teams[0].Napola.Count + "";
            player.Find("Napola").GetChild(0).gameObject.SetActive(winner == 0);
            opponent.Find("Napola").GetComponent<UILabel>().text = match.Teams[1].Napola.Count + "";
            opponent.Find("Napola").GetChild(0).gameObject.SetActive(winner == 1);
        }

        if(reb == false){
            player.Find("ReBello").gameObject.SetActive(false);
            opponent.Find("ReBello").gameObject.SetActive(false);
            titles.Find("ReBello").gameObject.SetActive(false);
        }else{
            counter = counter + 1;

            player.Find("ReBello").gameObject.SetActive(true);
            opponent.Find("ReBello").gameObject.SetActive(true);
            titles.Find("ReBello").gameObject.SetActive(true);

            player.Find("ReBello").gameObject.SetActive(match.Teams[0].ReBello);
            opponent.Find("ReBello").gameObject.SetActive(match.Teams[1].ReBello);
        }

        // Titles span from 20 above the player row down to either 20 below SeparatorU in portrait,
        // or in landscape the bottom side of PointsBG, index 3 of GetSides, taken relative to the
        // landscape UI root.
        float titlesUp = player.localPosition.y + 20;
        float titlesDown;

        if(gameObject.layer == OrientationManager.PortraitLayer){
            titlesDown = cup.Find("SeparatorU").localPosition.y - 20;
        }else{
            titlesDown = cup.Find("PointsBG").GetComponent<UISprite>().GetSides(UIElements.UIRoot.Find("UI").Find(UIElements.Landscape))[3].y;
        }

        // With counter 6, titlesUp 100 and titlesDown -140, the step is 40, so Carte lands at 60,
        // Primiera 20, SetteBello -20, Denari -60 and Scope -100.
        titles.Find("Carte").SetLocalPositionY(Mathf.Lerp(titlesUp, titlesDown, 1f / counter));
        titles.Find("Primiera").SetLocalPositionY(Mathf.Lerp(titlesUp, titlesDown, 2f / counter));
        titles.Find("SetteBello").SetLocalPositionY(Mathf.Lerp(titlesUp, titlesDown, 3f / counter));
        titles.Find("Denari").SetLocalPositionY(Mathf.Lerp(titlesUp, titlesDown, 4f / counter));
        titles.Find("Scope").SetLocalPositionY(Mathf.Lerp(titlesUp, titlesDown, 5f / counter));

        // With both optional rows on, ReBello takes slot 6 and Napola slot 7 of 8; with only one,
        // it takes slot 6 of 7.
        if(nap == true && reb == true){
            titles.Find("ReBello").SetLocalPositionY(Mathf.Lerp(titlesUp, titlesDown, 6f / counter));
            titles.Find("Napola").SetLocalPositionY(Mathf.Lerp(titlesUp, titlesDown, 7f / counter));
        }else if(nap == true){
            titles.Find("Napola").SetLocalPositionY(Mathf.Lerp(titlesUp, titlesDown, 6f / counter));
        }else if(reb == true){
            titles.Find("ReBello").SetLocalPositionY(Mathf.Lerp(titlesUp, titlesDown, 6f / counter));
        }

        // The count-up runs on UIManager.Instance, so it keeps going if this instance is
        // deactivated.
        UIManager.Instance.StartCoroutine(CountPoints(labels, subLabels, precLabels));
    }

    /// <summary>
    /// One-shot callback from the portrait instance's tween; it fills every instance, not only the
    /// one whose tween finished.
    /// </summary>
    private void BaseAndCountPoints(){
        foreach(MatchEndUI m in UIElements.EndGameUI){
            m.DoBaseAndCount();
        }
    }

    /// <summary>
    /// Grid children are named by card globalID. Each is resized and re-skinned with the chosen
    /// deck, then activated only if its name matches a card in the requested list. After two frames
    /// the active cards are placed in a centred row, and the scroll is reset and raised.
    /// </summary>
    private IEnumerator FillCards(string toFill){
        Transform scroll = transform.Find("Cards").Find("Scroll View");
        UIPanel sc = scroll.GetComponent<UIPanel>();
            sc.depth = -2;

        UIGrid cgrid = (UIGrid) scroll.GetChild(0).GetComponent<UIGrid>();

        //Get the player and the cards taken
        List<Player> myTeam = MatchManager.CurrentMatch.Me.GetTeam().Players;
        List<Card> teamTaken = new List<Card>();
        for(int i = 0; i < myTeam.Count; i++){
            teamTaken.AddRange(myTeam[i].Taken);
        }

        // The outer card box is capped at 84x135 in portrait or 143x230 in landscape. Width and
        // height of PureSize are scaled separately, and if height overshoots it is recomputed from
        // width and the card ratio. A PureSize of 174x280 would give 84x135 with no correction.
        float maxW = OrientationManager.GetOrientationFromLayer(gameObject.layer) == UIElements.Portrait ? 84 : 143;
        float maxH = OrientationManager.GetOrientationFromLayer(gameObject.layer) == UIElements.Portrait ? 135 : 230;

        string deck = BetterPrefs.GetString("Deck", "Napoletane");

        // Both the outer and inner size start from the Portrait entries of PureSize and
        // InsideSize; only the caps change with the layer's orientation.
        float cardRatio = Card.PureSize[UIElements.Portrait].x / Card.PureSize[UIElements.Portrait].y;
        float h = Card.PureSize[UIElements.Portrait].y  * (maxH / 280);
        float w = Card.PureSize[UIElements.Portrait].x  * (maxW / 174);
        if(h > maxH)
            h = w / cardRatio; //Get the right height

        // The inner artwork uses the same method with caps of 66x110 or 123x205 and reference
        // sizes 136 and 226.
        maxW = OrientationManager.GetOrientationFromLayer(gameObject.layer) == UIElements.Portrait ? 66 : 123;
        maxH = OrientationManager.GetOrientationFromLayer(gameObject.layer) == UIElements.Portrait ? 110 : 205;

        float insideRatio = Card.InsideSize[UIElements.Portrait].x / Card.InsideSize[UIElements.Portrait].y;
        float hI = Card.InsideSize[UIElements.Portrait].y * (maxH / 226);
        float wI = Card.InsideSize[UIElements.Portrait].x * (maxW / 136);
        if(hI > maxH)
            hI = wI / insideRatio; //Get the right height

        Vector2 inside = new Vector2(wI, hI);
        Vector2 outside = new Vector2(w, h);

        // Cells are the card width plus a 5 px gap; this value also drives the manual centring
        // below.
        cgrid.cellWidth = outside.x + 5;

        int bs = 0;

        for(int j = 0; j < cgrid.transform.childCount; j++){
            Transform b = cgrid.transform.GetChild(j);

            UISprite bs1 = b.GetComponent<UISprite>();
            // Every child is re-skinned, including ones about to be hidden, so a deck change in
            // preferences is picked up the next time they appear.
            bs1.atlas = UIManager.GetAtlas(deck);
            bs1.SetDimensions((int) outside.x, (int) outside.y);

            bs1 = b.GetChild(0).GetComponent<UISprite>();
            bs1.atlas = UIManager.GetAtlas(deck);
            // The inner sprite is named after the child, so atlas sprite names must equal the
            // globalID strings.
            bs1.spriteName = b.name;
            bs1.SetDimensions((int) inside.x, (int) inside.y);

            bool found = false;

            if(toFill.Equals("Cards")){
                for(int i = 0; i < teamTaken.Count; i++){
                    int gID = teamTaken[i].globalID;
                    if(gID.ToString().Equals(b.name)){
                        found = true;
                        break;
                    }
                }
            }else if(toFill.Equals("Denari")){
                List<Card> denari = MatchManager.CurrentMatch.Me.GetTeam().Denari;
                for(int i = 0; i < denari.Count; i++){
                    if(denari[i].globalID.ToString().Equals(b.name)){
                        found = true;
                        break;
                    }
                }
            }else if(toFill.Equals("Napola")){
                List<Card> napola = MatchManager.CurrentMatch.Me.GetTeam().Napola;
                for(int i = 0; i < napola.Count; i++){
                    if(napola[i].globalID.ToString().Equals(b.name)){
                        found = true;
                        break;
                    }
                }
            }else if(toFill.Equals("Primiera")){
                List<Card> primiera = MatchManager.CurrentMatch.Me.GetTeam().Primiera;
                for(int i = 0; i < primiera.Count; i++){
                    if(primiera[i].globalID.ToString().Equals(b.name)){
                        found = true;
                        break;
                    }
                }
            }else if(toFill.Equals("Scope")){
                List<Card> scope = MatchManager.CurrentMatch.Me.GetTeam().Scope;
                for(int i = 0; i < scope.Count; i++){
                    if(scope[i].globalID.ToString().Equals(b.name)){
                        found = true;
                        break;
                    }
                }
            }

            // bs counts the shown cards and is used to centre the row.
            cgrid.transform.GetChild(j).gameObject.SetActive(found);

            if(found == true)
                bs++;
        }

        // Two end-of-frame waits let the activation changes settle before positions are
        // overwritten by hand.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        int tb = 0;
        for(int j = 0; j < cgrid.transform.childCount; j++){
            Transform b = cgrid.transform.GetChild(j);
            if(b.gameObject.activeSelf){
                // The x position is cellWidth times the shown index, minus half the row width.
                // With 3 cards and cellWidth 90 this gives -90, 0 and 90.
                float x = (cgrid.cellWidth * (tb++));
                x -= (cgrid.cellWidth * (bs - 1)) / 2;
                b.SetLocalPositionX(x);
            }
        }

        cgrid.transform.SetLocalPositionX(0);
        scroll.SetLocalPositionX(0);

        // The x scroll offset returns to 0 so the centred row starts in view; the y offset is
        // kept.
        sc.clipOffset = new Vector2(0, sc.clipOffset.y);

        // Depth 5 brings the strip forward; recording the panel lets OnDisable drop it back to -2.
        sc.depth = 5;
        shownScrolls.Add(sc);

        transform.Find("Cards").gameObject.SetActive(true);
    }

    /// <summary>
    /// Counts each side's points up one per 0.05 s. The sub label starts at 0 and the main label at
    /// the previous cumulative total, MultiMatchData minus this match's points, clamped at 0. With
    /// a cumulative 45 and 12 this match, the main label runs from 33 to 45 while the sub label
    /// runs from 0 to 12. A side whose points are reached stops while others keep counting.
    /// </summary>
    private IEnumerator CountPoints(UILabel[] labels, UILabel[] subLabels, UILabel[] precLabels){
        int[] labelPoints = new int[labels.Length];
        int[] labelPrecPoints = new int[labels.Length];

        if(MatchManager.CurrentMatch != null){
            for(int i = 0; i < labelPoints.Length; i++){
                labelPoints[i] = 0;
                subLabels[i].text = "0";
                labelPrecPoints[i] = MatchManager.MultiMatchData[i] - MatchManager.CurrentMatch.Teams[i].Points;
                if(labelPrecPoints[i] < 0)
                    labelPrecPoints[i] = 0;
                precLabels[i].text = labelPrecPoints[i] + "";
                labels[i].text = labelPrecPoints[i] + "";
            }
        }

        yield return new WaitForEndOfFrame();

        // The loop also ends if CurrentMatch becomes null; ShowDetails runs either way.
        while(MatchManager.CurrentMatch != null && NeedToCount(labelPoints)){
            for(int i = 0; i < labelPoints.Length; i++){
                if(labelPoints[i] < MatchManager.CurrentMatch.Teams[i].Points){
                    int r0 = ++labelPrecPoints[i];
                    labels[i].text = r0 + "";
                    int r1 = ++labelPoints[i];
                    subLabels[i].text = r1 + "";
                }
            }

            yield return new WaitForSeconds(0.05f);
        }

        ShowDetails(labels, subLabels);
    }

    /// <summary>
    /// Returns true while any team's counted value is below that team's match points; an exception
    /// is logged and treated as finished, which ends the count loop.
    /// </summary>
    private bool NeedToCount(int[] points){
        try{
            for(int i = 0; i < points.Length; i++){
                if(points[i] < MatchManager.CurrentMatch.Teams[i].Points){
                    return true;
                }
            }
            return false;
        }catch(Exception e){
            Debug.LogError(e.Message + e.StackTrace);
            return false;
        }
    }

    /// <summary>
    /// Maps the pressed button name P1–P4 to an index of Players, limited to P1–P2 for two players.
    /// Nothing happens for an unknown name or a player with no googleID; otherwise a profile URL
    /// built from googleID is opened.
    /// </summary>
    public void OnTeamMemberClick(){
        Player p = null;
        string element = UIButton.current.name;

        if(MatchManager.CurrentMatch.NumberOfPlayers == 2){
            if(element.Equals("P1")){
                p = MatchManager.CurrentMatch.Players[0];
            }else if(element.Equals("P2")){
                p = MatchManager.CurrentMatch.Players[1];
            }
        }else if(MatchManager.CurrentMatch.NumberOfPlayers == 4){
            if(element.Equals("P1")){
                p = MatchManager.CurrentMatch.Players[0];
            }else if(element.Equals("P2")){
                p = MatchManager.CurrentMatch.Players[1];
            }else if(element.Equals("P3")){
                p = MatchManager.CurrentMatch.Players[2];
            }else if(element.Equals("P4")){
                p = MatchManager.CurrentMatch.Players[3];
            }
        }

        if(p == null || p.googleID == null)
            return;

        Application.OpenURL("https://plus.google.com/" + p.googleID);
    }

    /// <summary>
    /// Player pictures are shown only for a finished multiplayer multi-match. With two players, P1
    /// is team 0 and P2 team 1, both at y 0. With four, P1 and P3 are team 0 players 0 and 1, P2
    /// and P4 are team 1, with the upper pair at +delta and the lower at -delta. Pictures load
    /// through UIManager coroutines, and each google badge shows only when a googleID exists.
    /// </summary>
    private void SetTeamMembers(){
        if(MatchManager.CurrentMatch.Type == MatchManager.Type.MultiPlayer && MatchManager.IsMultiMatchOver()){
            if(MatchManager.CurrentMatch.NumberOfPlayers == 2){
                Transform p1 = transform.Find("Teams").Find("P1");
                p1.gameObject.SetActive(true);
                UIManager.Instance.StartCoroutine(UIManager.Instance.FillTexture(p1.Find("Pic").GetComponent<UITexture>(), MatchManager.CurrentMatch.Teams[0].Players[0].pic));
                p1.Find("google").gameObject.SetActive(MatchManager.CurrentMatch.Teams[0].Players[0].googleID != null);

                p1.SetLocalPositionY(0);

                Transform p2 = transform.Find("Teams").Find("P2");
                p2.gameObject.SetActive(true);
                UIManager.Instance.StartCoroutine(UIManager.Instance.FillTexture(p2.Find("Pic").GetComponent<UITexture>(), MatchManager.CurrentMatch.Teams[1].Players[0].pic));
                p2.Find("google").gameObject.SetActive(MatchManager.CurrentMatch.Teams[1].Players[0].googleID != null);

                p2.SetLocalPositionY(0);

                transform.Find("Teams").Find("P3").gameObject.SetActive(false);
                transform.Find("Teams").Find("P4").gameObject.SetActive(false);
            }else if(MatchManager.CurrentMatch.NumberOfPlayers == 4){
                UISprite teams1 = transform.Find("Teams").Find("P1").GetComponent<UISprite>();
                // delta is half the P1 sprite height plus 2; a height of 60 gives rows at +32 and
                // -32.
                float delta = teams1.height / 2f + 2f; //2f is just some padding

                Transform p1 = transform.Find("Teams").Find("P1");
                p1.gameObject.SetActive(true);
                UIManager.Instance.StartCoroutine(UIManager.Instance.FillTexture(p1.Find("Pic").GetComponent<UITexture>(), MatchManager.CurrentMatch.Teams[0].Players[0].pic));
                p1.Find("google").gameObject.SetActive(MatchManager.CurrentMatch.Teams[0].Players[0].googleID != null);

                p1.SetLocalPositionY(delta);

                Transform p2 = transform.Find("Teams").Find("P2");
                p2.gameObject.SetActive(true);
                UIManager.Instance.StartCoroutine(UIManager.Instance.FillTexture(p2.Find("Pic").GetComponent<UITexture>(), MatchManager.CurrentMatch.Teams[1].Players[0].pic));
                p2.Find("google").gameObject.SetActive(MatchManager.CurrentMatch.Teams[1].Players[0].googleID != null);

                p2.SetLocalPositionY(delta);

                Transform p3 = transform.Find("Teams").Find("P3");
                p3.gameObject.SetActive(true);
                UIManager.Instance.StartCoroutine(UIManager.Instance.FillTexture(p3.Find("Pic").GetComponent<UITexture>(), MatchManager.CurrentMatch.Teams[0].Players[1].pic));
                p3.Find("google").gameObject.SetActive(MatchManager.CurrentMatch.Teams[0].Players[1].googleID != null);

                p3.SetLocalPositionY(-delta);

                Transform p4 = transform.Find("Teams").Find("P4");
                p4.gameObject.SetActive(true);
                UIManager.Instance.StartCoroutine(UIManager.Instance.FillTexture(p4.Find("Pic").GetComponent<UITexture>(), MatchManager.CurrentMatch.Teams[1].Players[1].pic));
                p4.Find("google").gameObject.SetActive(MatchManager.CurrentMatch.Teams[1].Players[1].googleID != null);

                p4.SetLocalPositionY(-delta);
            }
        }else{
            // In every other case all Teams children are hidden.
            foreach(Transform t in transform.Find("Teams"))
                t.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Finishes the screen after the count. It chooses SelectedTaunt and the share button text,
    /// sets the landscape button pivot, shows the matching banner and colours the totals.
    /// </summary>
    private void ShowDetails(UILabel[] labels, UILabel[] subLabels){
        UILabel shareLabel = transform.Find("Share").Find("Label").GetComponent<UILabel>();

        if(SelectedTaunt == -2){
            // A taunt is picked only when the multi-match is over, a random draw falls under 0.35
            // and the system language is Italian; otherwise SelectedTaunt becomes -1.
            if(MatchManager.IsMultiMatchOver() && UnityEngine.Random.Range(0.0f, 1.0f) < 0.35f
                && LocalizationManager.GetSystemLanguage() == SystemLanguage.Italian){
                Team win = Evaluation.GetTotalWinnerTeam(MatchManager.CurrentMatch);
                if(win == null){
                    transform.Find("Share").Find("Button Container").GetChild(0).GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("condividi");
                    SelectedTaunt = RRandom.Range(20, 22, 23, 24, 18);
                }else{
                    Team other = null;
                    // other is the highest-scoring team apart from the winner; it stays null when
                    // there is none, which sends the margin checks to their else sets.
                    foreach(Team t in MatchManager.CurrentMatch.Teams){
                        if(t == win)
                            continue;

                        if(other == null || t.Points > other.Points)
                            other = t;
                    }

                    if(win == MatchManager.CurrentMatch.Me.GetTeam()){
                        transform.Find("Share").Find("Button Container").GetChild(0).GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("vantati");
                        if(MatchManager.CurrentMatch.Type == MatchManager.Type.SinglePlayer){
                            // The margin picks the set. In single player, winning 61 to 25 (margin
                            // 36) draws from the first set and 40 to 30 from the second;
                            // multiplayer uses smaller sets.
                            if(other != null && win.Points - other.Points > 30){
                                SelectedTaunt = RRandom.Range(0, 1, 2, 3, 5, 6, 7, 10, 11, 12, 13);
                            }else{
                                SelectedTaunt = RRandom.Range(4, 5, 8, 9, 10, 11, 12, 13);
                            }
                        }else{
                            if(other != null && win.Points - other.Points > 30){
                                SelectedTaunt = RRandom.Range(0, 1, 2, 3, 6, 7, 10, 11);
                            }else{
                                SelectedTaunt = RRandom.Range(4, 8, 9, 10, 11);
                            }
                        }
                    }else{
                        transform.Find("Share").Find("Button Container").GetChild(0).GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("condividi");
                        // After a loss by under 15 points, 22 and 23 join the candidate set;
                        // larger losses use the set without them.
                        if(other != null && win.Points - other.Points < 15){
                            SelectedTaunt = RRandom.Range(14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24);
                        }else{
                            SelectedTaunt = RRandom.Range(14, 15, 16, 17, 18, 19, 20, 21, 24);
                        }
                    }
                }
                shareLabel.text = string.Empty;
            }else{
                // No taunt: the share label is emptied and the button says vantati only when the
                // own team won overall, condividi otherwise.
                SelectedTaunt = -1;
                shareLabel.text = string.Empty;
                Team win = Evaluation.GetTotalWinnerTeam(MatchManager.CurrentMatch);
                if(win != null && win == MatchManager.CurrentMatch.Me.GetTeam()){
                    transform.Find("Share").Find("Button Container").GetChild(0).GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("vantati");
                }else{
                    transform.Find("Share").Find("Button Container").GetChild(0).GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("condividi");
                }
            }
        }else{
            // Reached when SelectedTaunt is already set, for example by another instance; only the
            // share button text is refreshed, vantati for an own-team total win and condividi
            // otherwise.
            if(MatchManager.IsMultiMatchOver()){
                Team win = Evaluation.GetTotalWinnerTeam(MatchManager.CurrentMatch);
                if(win == null)
                    transform.Find("Share").Find("Button Container").GetChild(0).GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("condividi");
                else if(win == MatchManager.CurrentMatch.Me.GetTeam())
                    transform.Find("Share").Find("Button Container").GetChild(0).GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("vantati");
                else
                    transform.Find("Share").Find("Button Container").GetChild(0).GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("condividi");
            }else{
                transform.Find("Share").Find("Button Container").GetChild(0).GetChild(0).GetComponent<UILabel>().text = LocalizationManager.GetString("condividi");
            }

            if(SelectedTaunt == -1){
                shareLabel.text = string.Empty;
            }else{
                shareLabel.text = string.Empty;
            }
        }

        // In landscape the share button pivots to Top when there is no taunt and to Bottom when
        // there is one.
        if(gameObject.layer == OrientationManager.LandscapeLayer){
            UIWidget w = transform.Find("Share").Find("Button Container").GetComponent<UIWidget>();
            if(SelectedTaunt == -1)
                w.pivot = UIWidget.Pivot.Top;
            else
                w.pivot = UIWidget.Pivot.Bottom;
        }

        // Win, loss and draw use the overall winner. Own win passes 0, the player-side label; a
        // loss passes the winner's team index; a draw or an unfinished multi-match passes -1 for
        // drawn colours.
        if(MatchManager.IsMultiMatchOver()){
            Team win = Evaluation.GetTotalWinnerTeam(MatchManager.CurrentMatch);
            if(win == null){
                DrawnDetails();
                SetPointsColors(-1, labels);
            }else if(win.Players.Contains(MatchManager.CurrentMatch.Me)){
                WonDetails();
                SetPointsColors(0, labels);
            }else{
                LostDetails();
                for(int i = 0; i < MatchManager.CurrentMatch.Teams.Length; i++){
                    if(MatchManager.CurrentMatch.Teams[i] == win){
                        SetPointsColors(i, labels);
                        break;
                    }
                }
            }
        }else{
            PartialDetails();
            SetPointsColors(-1, labels);
        }

    }

    /// <summary>
    /// Used between matches of a multi-match. All three result banners are hidden, the cups stay
    /// off, and the Cock marker goes on the side of this match's winner from GetMatchWinnerTeam, or
    /// on neither for a draw. Any exception is swallowed so the Partial banner still starts.
    /// </summary>
    private void PartialDetails(){
        try{
            transform.Find("Won").gameObject.SetActive(false);
            transform.Find("Lost").gameObject.SetActive(false);
            transform.Find("Drawn").gameObject.SetActive(false);

            Team win = Evaluation.GetMatchWinnerTeam(MatchManager.CurrentMatch);
            Transform points = transform.Find("Points").Find("Cup");
            if(win == MatchManager.CurrentMatch.Me.GetTeam()){
                points.Find("Player").Find("Cup").gameObject.SetActive(false);
                points.Find("Player").Find("Cock").gameObject.SetActive(true);
                points.Find("Opponent").Find("Cup").gameObject.SetActive(false);
                points.Find("Opponent").Find("Cock").gameObject.SetActive(false);
            }else if(win != null){
                points.Find("Player").Find("Cup").gameObject.SetActive(false);
                points.Find("Player").Find("Cock").gameObject.SetActive(false);
                points.Find("Opponent").Find("Cup").gameObject.SetActive(false);
                points.Find("Opponent").Find("Cock").gameObject.SetActive(true);
            }else{
                points.Find("Player").Find("Cup").gameObject.SetActive(false);
                points.Find("Player").Find("Cock").gameObject.SetActive(false);
                points.Find("Opponent").Find("Cup").gameObject.SetActive(false);
                points.Find("Opponent").Find("Cock").gameObject.SetActive(false);
            }

        }catch{
        }

        UIManager.Instance.StartCoroutine(_ShowDetails("Partial"));
    }

    /// <summary>
    /// Overall win: gold cup on the player side, silver on the opponent, markers off, then the Won
    /// banner.
    /// </summary>
    private void WonDetails(){
        transform.Find("Lost").gameObject.SetActive(false);
        transform.Find("Drawn").gameObject.SetActive(false);
        transform.Find("Partial").gameObject.SetActive(false);
        Transform points;
        Transform cup;

        points = transform.Find("Points").Find("Cup");

            cup = points.Find("Player").Find("Cup");
            cup.GetComponent<UISprite>().spriteName = "coppa_oro";
            cup.gameObject.SetActive(true);
            points.Find("Player").Find("Cock").gameObject.SetActive(false);
            cup = points.Find("Opponent").Find("Cup");
            cup.GetComponent<UISprite>().spriteName = "coppa_argento";
            cup.gameObject.SetActive(true);
            points.Find("Opponent").Find("Cock").gameObject.SetActive(false);
        UIManager.Instance.StartCoroutine(_ShowDetails("Won"));
    }

    /// <summary>
    /// Activates the chosen banner. The landscape instance re-anchors the banner sprite, waits two
    /// frames and pins the tween's from and to x to the settled x, so the tween leaves x unchanged,
    /// then raises setLandscape. The portrait instance waits for that flag before playing group
    /// 1500.
    /// </summary>
    private IEnumerator _ShowDetails(string toShow){
        Transform sel = transform.Find(toShow);
        setLandscape = false;
        sel.gameObject.SetActive(true);
        if(gameObject.layer == OrientationManager.LandscapeLayer){
            UISprite s = sel.GetChild(0).GetComponent<UISprite>();
            s.ResetAndUpdateAnchors();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            TweenPosition tw = s.GetComponent<TweenPosition>();
            tw.from.x = tw.transform.localPosition.x;
            tw.to.x = tw.transform.localPosition.x;
            setLandscape = true;
        }else{
            while(!setLandscape)
                yield return 0;

            EndTween.tweenGroup = 1500;
            EndTween.Play(true);
        }
    }

    /// <summary>
    /// Mirror of WonDetails: silver cup on the player side, gold on the opponent, then the Lost
    /// banner.
    /// </summary>
    private void LostDetails(){
        transform.Find("Won").gameObject.SetActive(false);
        transform.Find("Drawn").gameObject.SetActive(false);
        transform.Find("Partial").gameObject.SetActive(false);
        Transform points;
        Transform cup;

        points = transform.Find("Points").Find("Cup");

            cup = points.Find("Player").Find("Cup");
            cup.GetComponent<UISprite>().spriteName = "coppa_argento";
            cup.gameObject.SetActive(true);
            points.Find("Player").Find("Cock").gameObject.SetActive(false);
            cup = points.Find("Opponent").Find("Cup");
            cup.GetComponent<UISprite>().spriteName = "coppa_oro";
            cup.gameObject.SetActive(true);
            points.Find("Opponent").Find("Cock").gameObject.SetActive(false);
        UIManager.Instance.StartCoroutine(_ShowDetails("Lost"));
    }

    /// <summary>
    /// Overall draw: both cups and markers hidden, then the Drawn banner.
    /// </summary>
    private void DrawnDetails(){
        transform.Find("Won").gameObject.SetActive(false);
        transform.Find("Lost").gameObject.SetActive(false);
        transform.Find("Partial").gameObject.SetActive(false);
        Transform points;
        Transform cup;

        points = transform.Find("Points").Find("Cup");

            cup = points.Find("Player").Find("Cup");
            cup.gameObject.SetActive(false);
            points.Find("Player").Find("Cock").gameObject.SetActive(false);
            cup = points.Find("Opponent").Find("Cup");
            cup.gameObject.SetActive(false);
            points.Find("Opponent").Find("Cock").gameObject.SetActive(false);

        UIManager.Instance.StartCoroutine(_ShowDetails("Drawn"));
    }

    /// <summary>
    /// Records the labels for OnDisable, then colours them: -1 gives every label the drawn pair,
    /// and any other index gives that label the won pair and all others the lost pair.
    /// </summary>
    private void SetPointsColors(int winner, UILabel[] labels){
        coloredLabels.Clear();
        coloredLabels.AddRange(labels);

        if(winner == -1){
            for(int i = 0; i < labels.Length; i++){
                labels[i].color = this.Drawn;
                labels[i].effectColor = this.DrawnB;
            }
        }else{
            for(int i = 0; i < labels.Length; i++){
                labels[i].color = winner == i ? this.Won : this.Lost;
                labels[i].effectColor = winner == i ? this.WonB : this.LostB;
            }
        }
    }
}
