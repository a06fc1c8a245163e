/*
 * Keeps the in-match chat and players buttons hidden or shown according to the current match type
 * and the Chat preference. Awake collects, from each button's whole hierarchy, every UITweener
 * whose tweenGroup is one of six listed numbers, and hands Check to the base class as UpdateMethod
 * with UpdateRate 0.1f. Check moves those tweens out of their groups by adding 9999 when their
 * buttons should be unavailable, and back by subtracting 9999 when they should be available. Check
 * only ever hides buttons; showing is done by OnMatchStart, driven by static MatchManager events
 * subscribed in Awake and removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using Daltebex;

public class ButtonsChecker : BetterMonoBehaviour<ButtonsChecker> {
    public GameObject[] ChatButtons;
    /// <summary>
    /// Their active state follows whether the current match is multiplayer, and they are turned off
    /// when there is no match.
    /// </summary>
    public GameObject[] SettingsChat;
    public GameObject[] PlayersButtons;

    /// <summary>
    /// Filled once in Awake; Check shifts each tween's tweenGroup in place, so the lists only hold
    /// tweens that started in one of the six listed groups.
    /// </summary>
    List<UITweener> ChatTweens, PlayersTweens;

    void Awake() {
        UpdateRate = 0.1f;
        UpdateMethod = Check;
        ChatTweens = new List<UITweener>();
        PlayersTweens = new List<UITweener>();
        foreach (GameObject button in ChatButtons) {
            GetChatTweens(button.transform);
        }
        foreach (GameObject button in PlayersButtons) {
            GetPlayersTweens(button.transform);
        }
        // Subscribed here and removed in OnDestroy, so the static events never call into a
        // destroyed component.
        MatchManager.OnMatchStart += OnMatchStart;
        MatchManager.OnMatchEnd += OnMatchEnd;
    }

    void OnDestroy() {
        MatchManager.OnMatchStart -= OnMatchStart;
        MatchManager.OnMatchEnd -= OnMatchEnd;
    }

    void OnMatchEnd(MatchManager.Type matchType, int numberOfPlayers, Team winnerTeam) {
        foreach (GameObject button in ChatButtons) {
            button.transform.localScale = Vector3.zero;
            button.SetActive(false);
        }
        foreach (GameObject button in PlayersButtons) {
            button.transform.localScale = Vector3.zero;
            button.SetActive(false);
        }
    }

    void OnMatchStart(MatchManager.Type matchType, int numberOfPlayers) {
        // Chat needs both a multiplayer match and the "Chat" preference, while the players buttons
        // need only a multiplayer match.
        var chatActive = BetterPrefs.GetBool("Chat", true) && matchType == MatchManager.Type.MultiPlayer;
        var playersActive = matchType == MatchManager.Type.MultiPlayer;

        if(chatActive) {
            foreach (GameObject button in ChatButtons) {
                // A null entry returns from the whole method, so later entries and the players
                // buttons are left as they were.
                if(button == null) return;
                button.transform.localScale = Vector3.one;
                button.SetActive(true);
            }
        }
        else {
            foreach (GameObject button in ChatButtons) {
                if(button == null) return;
                button.transform.localScale = Vector3.zero;
                button.SetActive(false);
            }
        }
        if(playersActive) {
            foreach (GameObject button in PlayersButtons) {
                if(button == null) return;
                button.transform.localScale = Vector3.one;
                button.SetActive(true);
            }
        }
        else {
            foreach (GameObject button in PlayersButtons) {
                if(button == null) return;
                button.transform.localScale = Vector3.zero;
                button.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Both enabling and disabling leave every button hidden at scale zero; they come back only
    /// through OnMatchStart.
    /// </summary>
    void OnEnable() {
        foreach (GameObject button in ChatButtons) {
            if(button == null) return;
            button.transform.localScale = Vector3.zero;
            button.SetActive(false);
        }
        foreach (GameObject button in PlayersButtons) {
            if(button == null) return;
            button.transform.localScale = Vector3.zero;
            button.SetActive(false);
        }
    }

    void OnDisable() {
        foreach (GameObject button in ChatButtons) {
            if(button == null) return;
            button.transform.localScale = Vector3.zero;
            button.SetActive(false);
        }
        foreach (GameObject button in PlayersButtons) {
            if(button == null) return;
            button.transform.localScale = Vector3.zero;
            button.SetActive(false);
        }
    }

    /// <summary>
    /// Depth-first walk over the button and all its descendants, collecting tweens whose group is
    /// one of the six listed numbers.
    /// </summary>
    void GetChatTweens(Transform t) {
        foreach (UITweener tween in t.GetComponents<UITweener>()) {
            if(tween != null) {
                if(tween.tweenGroup == 900 || tween.tweenGroup == 950 || tween.tweenGroup == 300  || tween.tweenGroup == 350 || tween.tweenGroup == 600  || tween.tweenGroup == 650) {
                    ChatTweens.AddOnce(tween);
                }
            }
        }
        foreach (Transform child in t) {
            GetChatTweens(child);
        }
    }

    /// <summary>
    /// Same walk as GetChatTweens, filling PlayersTweens instead.
    /// </summary>
    void GetPlayersTweens(Transform t) {
        foreach (UITweener tween in t.GetComponents<UITweener>()) {
            if(tween != null) {
                if(tween.tweenGroup == 900 || tween.tweenGroup == 950 || tween.tweenGroup == 300  || tween.tweenGroup == 350 || tween.tweenGroup == 600  || tween.tweenGroup == 650) {
                    PlayersTweens.AddOnce(tween);
                }
            }
        }
        foreach (Transform child in t) {
            GetPlayersTweens(child);
        }
    }

    /// <summary>
    /// Only hides buttons; a button turned off here stays off until OnMatchStart turns it back on.
    /// </summary>
    void Check() {
        if(MatchManager.CurrentMatch != null) {
            var chatActive = BetterPrefs.GetBool("Chat", true) && MatchManager.CurrentMatch.Type == MatchManager.Type.MultiPlayer;
            var playersActive = MatchManager.CurrentMatch.Type == MatchManager.Type.MultiPlayer;

            foreach (UITweener tween in ChatTweens) {
                if(chatActive) {
                    // Any tween outside the six groups is moved down by 9999, so one pushed out
                    // earlier at 10899 returns to 900, while a tween already in a listed group is
                    // left alone and never shifted twice.
                    if(tween.tweenGroup != 900 && tween.tweenGroup != 950 && tween.tweenGroup != 300  && tween.tweenGroup != 350 && tween.tweenGroup != 600  && tween.tweenGroup != 650) {
                        tween.tweenGroup -= 9999;
                    }
                }
                else {
                    // Pushes the tween out by 9999, for example 900 becomes 10899; a tween already
                    // pushed out fails this test, so repeated checks keep its value stable.
                    if(tween.tweenGroup == 900 || tween.tweenGroup == 950 || tween.tweenGroup == 300  || tween.tweenGroup == 350 || tween.tweenGroup == 600  || tween.tweenGroup == 650) {
                        tween.tweenGroup += 9999;
                    }
                }
            }
            if(!chatActive) {
                foreach (GameObject button in ChatButtons) {
                    button.transform.localScale = Vector3.zero;
                    button.SetActive(false);
                }
            }
            // Same shifting for the players tweens, driven by the multiplayer flag alone.
            foreach (UITweener tween in PlayersTweens) {
                if(playersActive) {
                    if(tween.tweenGroup != 900 && tween.tweenGroup != 950 && tween.tweenGroup != 300  && tween.tweenGroup != 350 && tween.tweenGroup != 600  && tween.tweenGroup != 650) {
                        tween.tweenGroup -= 9999;
                    }
                }
                else {
                    if(tween.tweenGroup == 900 || tween.tweenGroup == 950 || tween.tweenGroup == 300  || tween.tweenGroup == 350 || tween.tweenGroup == 600  || tween.tweenGroup == 650) {
                        tween.tweenGroup += 9999;
                    }
                }
            }
            if(!playersActive) {
                foreach (GameObject button in PlayersButtons) {
                    button.transform.localScale = Vector3.zero;
                    button.SetActive(false);
                }
            }
            // Shown only in multiplayer matches, and re-applied on every check.
            foreach (GameObject obj in SettingsChat) {
                obj.SetActive(MatchManager.CurrentMatch.Type == MatchManager.Type.MultiPlayer);
            }
        }
        else {
            // With no current match every collected tween is pushed out of its group and all
            // buttons and SettingsChat objects are hidden.
            foreach (UITweener tween in ChatTweens) {
                if(tween.tweenGroup == 900 || tween.tweenGroup == 950 || tween.tweenGroup == 300  || tween.tweenGroup == 350 || tween.tweenGroup == 600  || tween.tweenGroup == 650) {
                    tween.tweenGroup += 9999;
                }
            }
            foreach (UITweener tween in PlayersTweens) {
                if(tween.tweenGroup == 900 || tween.tweenGroup == 950 || tween.tweenGroup == 300  || tween.tweenGroup == 350 || tween.tweenGroup == 600  || tween.tweenGroup == 650) {
                    tween.tweenGroup += 9999;
                }
            }
            foreach (GameObject button in ChatButtons) {
                button.transform.localScale = Vector3.zero;
                button.SetActive(false);
            }
            foreach (GameObject button in PlayersButtons) {
                button.transform.localScale = Vector3.zero;
                button.SetActive(false);
            }
            foreach (GameObject obj in SettingsChat) {
                obj.SetActive(false);
            }
        }
    }
}
