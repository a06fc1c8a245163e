/*
 * Shows a story-objective panel during matches. On enable, if there is an objective sprite, it
 * anchors each character sprite near the top-right corner of its orientation container, shows an
 * intro message and pauses dealing once the deck starts dealing. At each match start it hooks
 * player events, which update the objective counters and sometimes show a random challenge line. A
 * message stays up until a mouse-button release at least 2 real seconds after it appeared; that
 * fades it out and resumes dealing. The flags isActive, showingMessage and fading are shared by
 * every path and gate what each handler may do.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Daltebex;

public class StorieObjectivePopup : MonoBehaviour
{
    /// <summary>
    /// Each entry needs a UISprite and a child named "Label" with a UILabel, because ShowMessage
    /// and Fade look that child up by name.
    /// </summary>
    public GameObject[] characters;
    /// <summary>
    /// Each entry needs a UILabel; _UpdateObjectiveCount writes the same progress text into every
    /// one.
    /// </summary>
    public GameObject[] objectives;

    /// <summary>
    /// Set only after OnEnable finds an objective sprite, and cleared by DisableAll and OnDisable.
    /// ShowMessage and the counter updates do nothing while it is false.
    /// </summary>
    bool isActive;

    /// <summary>
    /// Uses realtimeSinceStartup, so the 2-second minimum in Update does not depend on
    /// Time.timeScale.
    /// </summary>
    float messageAt;
    /// <summary>
    /// While set, the three event handlers return early, so a new challenge line never overwrites a
    /// message that is still open.
    /// </summary>
    bool showingMessage;
    /// <summary>
    /// True while a Fade coroutine runs; a new Fade waits for it to clear, so a fade-in and a
    /// fade-out never change the alpha at the same time.
    /// </summary>
    bool fading;

    void OnEnable()
    {
        StopAllCoroutines();

        // On match start SetListeners runs before UpdateObjectiveCount; OnDisable removes all
        // three subscriptions.
        MatchManager.OnMatchStart += SetListeners;
        MatchManager.OnMatchStart += UpdateObjectiveCount;
        MatchManager.OnMatchEnd += RemoveListeners;

        // A null or empty sprite name means there is no objective, so the panel stays hidden and
        // isActive stays false.
        string objectiveSprite = StorieNatale.GetObjectiveSprite();
        if (string.IsNullOrEmpty(objectiveSprite))
        {
            isActive = false;
            DisableAll();
        }
        else
        {
            for (int i = 0; i < characters.Length; i++)
            {
                UISprite characterSprite = characters[i].GetComponent<UISprite>();
                characterSprite.spriteName = objectiveSprite;
                UISpriteData spriteData = characterSprite.GetAtlasSprite();

                // Landscape sprites are drawn 1.5 times larger, so an 80x100 sprite fills 120x150
                // units there.
                float scale = characters[i].layer == OrientationManager.PortraitLayer ? 1f : 1.5f;

                Transform tr = characters[i].layer == OrientationManager.PortraitLayer ? UIElements.UIRoot.Find("UI").Find(UIElements.Portrait) : UIElements.UIRoot.Find("UI").Find(UIElements.Landscape);
                // A relative value of 1 ties every edge to the container's top or right edge, and
                // the negative offsets pull the edges inward: the top sits 15 units below the top
                // edge and the bottom sits 15 + height * scale below it. For a landscape height of
                // 80 that is -15 and -135.
                characterSprite.bottomAnchor.Set(tr, 1f, -(15f + (spriteData.height * scale)));
                characterSprite.topAnchor.Set(tr, 1f, -15f);
                characterSprite.leftAnchor.Set(tr, 1f, -(15f + (spriteData.width * scale)));
                characterSprite.rightAnchor.Set(tr, 1f, -15f);
                // Applies the new anchors at once, so the layout is already right when the first
                // message fades in.
                characterSprite.UpdateAnchors();

                characters[i].SetActive(true);
            }

            for (int i = 0; i < objectives.Length; i++)
            {
                // Left blank until _UpdateObjectiveCount fills it on match start.
                objectives[i].GetComponent<UILabel>().text = string.Empty;
                // The objective labels are shown only when AdsDisabled is true at the moment of
                // enabling.
                objectives[i].SetActive(Daltebex.Dynamo.IAPDBManager.AdsDisabled);
            }

            // Must be set before ShowMessage, which ignores calls while isActive is false.
            isActive = true;

            // For progress 3 this joins the localized texts for "obj3D", "obiettivo" and "obj3";
            // the bracket tags are label markup that color the objective part.
            ShowMessage(string.Format("{0}\n\n[c][C80000]{1}:\n{2}[-][/c]", LocalizationManager.GetString("obj" + StorieNatale.currentProgress + "D"), LocalizationManager.GetString("obiettivo"), LocalizationManager.GetString("obj" + StorieNatale.currentProgress)));

            StartCoroutine(PauseDeal());
        }
    }

    /// <summary>
    /// Polls each frame until Deck.dealing turns true, then pauses the current deck so the intro
    /// message can be read; Update or OnDisable clears the pause. If there is no match or deck when
    /// dealing begins, nothing is paused.
    /// </summary>
    IEnumerator PauseDeal()
    {
        while (!Deck.dealing)
            yield return null;

        if (MatchManager.CurrentMatch != null && MatchManager.CurrentMatch.Deck != null)
            MatchManager.CurrentMatch.Deck.PauseDeal = true;
    }

    /// <summary>
    /// Ignores its arguments, which only match the OnMatchEnd signature; OnDisable calls it
    /// directly to unhook the current players as well.
    /// </summary>
    void RemoveListeners(MatchManager.Type matchType, int numberOfPlayers, Team winnerTeam)
    {
        if (MatchManager.CurrentMatch != null && MatchManager.CurrentMatch.Players != null)
        {
            for (int i = 0; i < MatchManager.CurrentMatch.Players.Length; i++)
            {
                MatchManager.CurrentMatch.Players[i].GotCards -= HandleGotCards;
                MatchManager.CurrentMatch.Players[i].GotDenari -= HandleGotDenari;
                MatchManager.CurrentMatch.Players[i].GotScopa -= HandleGotScopa;
            }
        }
    }

    /// <summary>
    /// Hooks every player of the match that is starting; players of a match that started while this
    /// component was disabled stay unhooked.
    /// </summary>
    void SetListeners(MatchManager.Type matchType, int numberOfPlayers)
    {
        if (MatchManager.CurrentMatch != null && MatchManager.CurrentMatch.Players != null)
        {
            for (int i = 0; i < MatchManager.CurrentMatch.Players.Length; i++)
            {
                MatchManager.CurrentMatch.Players[i].GotCards += HandleGotCards;
                MatchManager.CurrentMatch.Players[i].GotDenari += HandleGotDenari;
                MatchManager.CurrentMatch.Players[i].GotScopa += HandleGotScopa;
            }
        }
    }

    void UpdateObjectiveCount(MatchManager.Type matchType, int numberOfPlayers)
    {
        _UpdateObjectiveCount();
    }

    void UpdateObjectiveCountE(MatchManager.Type matchType, int numberOfPlayers, Team winnerTeam)
    {
        _UpdateObjectiveCount();
    }

    /// <summary>
    /// Picks the text from which targets are above zero: both counters, wins only, scope only, or
    /// else the localized objective with its line breaks turned into spaces. For example, 1 of 3
    /// wins with a scope target of 0 gives "PARTITE VINTE CONSECUTIVE: 1/3".
    /// </summary>
    void _UpdateObjectiveCount()
    {
        if (isActive)
        {
            for (int i = 0; i < objectives.Length; i++)
            {
                if (StorieNatale.currentObjectiveMatchesWon > 0 && StorieNatale.currentObjectiveScope > 0)
                    objectives[i].GetComponent<UILabel>().text = string.Format("PARTITE VINTE CONSECUTIVE: {0}/{1} SCOPE: {2}/{3}", StorieNatale.currentSubProgressMatchesWon, StorieNatale.currentObjectiveMatchesWon, StorieNatale.currentSubprogressScope, StorieNatale.currentObjectiveScope);
                else if (StorieNatale.currentObjectiveMatchesWon > 0)
                    objectives[i].GetComponent<UILabel>().text = string.Format("PARTITE VINTE CONSECUTIVE: {0}/{1}", StorieNatale.currentSubProgressMatchesWon, StorieNatale.currentObjectiveMatchesWon);
                else if (StorieNatale.currentObjectiveScope > 0)
                    objectives[i].GetComponent<UILabel>().text = string.Format("SCOPE: {0}/{1}", StorieNatale.currentSubprogressScope, StorieNatale.currentObjectiveScope);
                else
                    objectives[i].GetComponent<UILabel>().text = LocalizationManager.GetString("obj" + StorieNatale.currentProgress).Replace("\n", " ");
            }
        }
    }

    void HandleGotScopa(int id)
    {
        // Counts before any message gating, so player 0's scope count still rises while a message
        // is open or after the deck has run out.
        if (id == 0 && isActive)
        {
            StorieNatale.currentSubprogressScope++;
            _UpdateObjectiveCount();
        }

        // No challenge line is shown while a message is open, without a match, once the deck has
        // no cards left, or outside single-player.
        if (showingMessage || MatchManager.CurrentMatch == null || MatchManager.CurrentMatch.Deck.CardsLeft == 0 || MatchManager.CurrentMatch.Type != MatchManager.Type.SinglePlayer)
            return;

        // Shows a line with 70% chance: the "sfidaU" set for player 0 and the "sfidaO" set for
        // player 1; any other id gets no line.
        if (isActive && UnityEngine.Random.value < 0.7f)
        {
            if (id == 0)
                ShowMessage(GetRandomMessage("sfidaU"));
            else if (id == 1)
                ShowMessage(GetRandomMessage("sfidaO"));
        }
    }

    void HandleGotDenari(int id)
    {
        if (showingMessage || MatchManager.CurrentMatch == null || MatchManager.CurrentMatch.Deck.CardsLeft == 0 || MatchManager.CurrentMatch.Type != MatchManager.Type.SinglePlayer)
            return;

        // Same gating and keys as HandleGotScopa, but with a 50% chance.
        if (isActive && UnityEngine.Random.value < 0.5f)
        {
            if (id == 0)
                ShowMessage(GetRandomMessage("sfidaU"));
            else if (id == 1)
                ShowMessage(GetRandomMessage("sfidaO"));
        }
    }

    void HandleGotCards(int id, List<Card> cards)
    {
        if (showingMessage || MatchManager.CurrentMatch == null || MatchManager.CurrentMatch.Deck.CardsLeft == 0 || MatchManager.CurrentMatch.Type != MatchManager.Type.SinglePlayer)
            return;

        if (isActive)
        {
            // Captured cards that include ID 26 give a 70% chance of a line.
            if (Card.ListContainsID(cards, 26) && UnityEngine.Random.value < 0.7f)
            {
                if (id == 0)
                    ShowMessage(GetRandomMessage("sfidaU"));
                else if (id == 1)
                    ShowMessage(GetRandomMessage("sfidaO"));
            }
            else
            {
                // Reached both when card 26 is absent and when the roll fails. Each listed
                // progress value then checks one card ID with no random roll; progress 11 and 12,
                // and any value not listed, show nothing.
                switch (StorieNatale.currentProgress)
                {
                    case 11:
                    case 12:
                        break;
                    case 3:
                        if (Card.ListContainsID(cards, 0))
                        {
                            if (id == 0)
                                ShowMessage(GetRandomMessage("sfidaU"));
                            else if (id == 1)
                                ShowMessage(GetRandomMessage("sfidaO"));
                        }
                        break;
                    case 6:
                        if (Card.ListContainsID(cards, 10))
                        {
                            if (id == 0)
                                ShowMessage(GetRandomMessage("sfidaU"));
                            else if (id == 1)
                                ShowMessage(GetRandomMessage("sfidaO"));
                        }
                        break;
                    case 10:
                        if (Card.ListContainsID(cards, 20))
                        {
                            if (id == 0)
                                ShowMessage(GetRandomMessage("sfidaU"));
                            else if (id == 1)
                                ShowMessage(GetRandomMessage("sfidaO"));
                        }
                        break;
                    case 13:
                        if (Card.ListContainsID(cards, 30))
                        {
                            if (id == 0)
                                ShowMessage(GetRandomMessage("sfidaU"));
                            else if (id == 1)
                                ShowMessage(GetRandomMessage("sfidaO"));
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Undoes everything OnEnable and SetListeners set up, so the deck is not left paused and no
    /// hidden panel keeps receiving events.
    /// </summary>
    void OnDisable()
    {
        RemoveListeners(MatchManager.Type.SinglePlayer, 2, null);
        MatchManager.OnMatchStart -= UpdateObjectiveCount;
        MatchManager.OnMatchStart -= SetListeners;
        MatchManager.OnMatchEnd -= RemoveListeners;

        if (this != null)
        {
            StopAllCoroutines();
        }

        if (MatchManager.CurrentMatch != null && MatchManager.CurrentMatch.Deck != null)
            MatchManager.CurrentMatch.Deck.PauseDeal = false;

        // StopAllCoroutines can stop a Fade before its last line, leaving fading true; without
        // this reset, every later Fade would wait forever.
        fading = false;
        isActive = false;

        DisableAll();
    }

    /// <summary>
    /// Only active characters get the new text, and nothing happens while isActive is false.
    /// </summary>
    public void ShowMessage(string message)
    {
        if (isActive)
        {
            for (int i = 0; i < characters.Length; i++)
            {
                if (characters[i].activeSelf)
                {
                    characters[i].transform.Find("Label").GetComponent<UILabel>().text = message;
                }
            }

            // The fade-in waits behind any fade still running.
            StartCoroutine(Fade(0f, 1f));
            showingMessage = true;
            messageAt = Time.realtimeSinceStartup;
        }
    }

    void Update()
    {
        // Dismissal needs a mouse-button release at least 2 real seconds after the message: with a
        // message at 10.0 s, a click at 11.5 s is ignored and one at 12.1 s closes it.
        if (showingMessage && Input.GetMouseButtonUp(0) && (Time.realtimeSinceStartup - messageAt) >= 2f)
        {
            showingMessage = false;
            StartCoroutine(Fade(1f, 0f));

            // Also releases the pause that PauseDeal set for the intro message.
            if (MatchManager.CurrentMatch != null && MatchManager.CurrentMatch.Deck != null)
                MatchManager.CurrentMatch.Deck.PauseDeal = false;
        }
    }

    /// <summary>
    /// Reads key0, key1, and so on until the lookup returns "ID NOT FOUND" or 25 strings are
    /// collected, then picks one at random. With sfidaU0 to sfidaU3 present, Range(0, 4) picks from
    /// four strings. A missing number stops the scan early, and "!!" comes back when key0 is
    /// missing.
    /// </summary>
    string GetRandomMessage(string key)
    {
        int i = 0;
        List<string> strings = new List<string>();

        while (LocalizationManager.GetString(string.Format("{0}{1}", key, i)) != "ID NOT FOUND" && i < 25)
        {
            strings.Add(LocalizationManager.GetString(string.Format("{0}{1}", key, i)));
            i++;
        }

        if (strings.Count > 0)
            return strings[UnityEngine.Random.Range(0, strings.Count)];
        else
            return "!!";
    }

    /// <summary>
    /// Changes every character label's alpha over 0.5 seconds of scaled game time; at 60 fps, t
    /// grows by about 0.033 per frame, so the fade takes roughly 30 frames. Mathf.Lerp clamps t,
    /// and the loop after it sets the exact end value.
    /// </summary>
    IEnumerator Fade(float from, float to)
    {
        while (fading)
            yield return null;

        fading = true;

        float t = 0f;
        UIWidget[] toFade = new UIWidget[characters.Length];
        for (int i = 0; i < toFade.Length; i++)
            toFade[i] = characters[i].transform.Find("Label").GetComponent<UILabel>();

        while (t < 1f)
        {
            t += Time.deltaTime / 0.5f;
            for (int i = 0; i < toFade.Length; i++)
                toFade[i].alpha = Mathf.Lerp(from, to, t);

            yield return null;
        }

        for (int i = 0; i < toFade.Length; i++)
            toFade[i].alpha = to;

        fading = false;
    }

    /// <summary>
    /// Skips unassigned arrays and null or destroyed entries, so it can run in any enable or
    /// disable state.
    /// </summary>
    void DisableAll()
    {
        isActive = false;

        if (characters != null)
        {
            for (int i = 0; i < characters.Length; i++)
            {
                if (characters[i] != null) characters[i].SetActive(false);
            }
        }

        if (objectives != null)
        {
            for (int i = 0; i < objectives.Length; i++)
            {
                if (objectives[i] != null) objectives[i].SetActive(false);
            }
        }
    }
}
