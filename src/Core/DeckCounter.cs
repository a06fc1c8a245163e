/*
 * Shows how many cards remain in the match deck; each instance takes its orientation from its
 * layer and registers in a static list. Deck's constructor calls InitCounter on every instance to
 * place it beside the deck's LocalPosition, and RefreshPanel then lets the panel update moved
 * widgets briefly. UpdateCounter, given to the base class with an UpdateRate of 0.1, shows or
 * hides the frame from the match state.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Daltebex;

public class DeckCounter : BetterMonoBehaviour<DeckCounter> {
    public static List<DeckCounter> Instances = null;

    GameObject frame;
    UILabel counter;

    private void Awake() {
        if (Instances == null) Instances = new List<DeckCounter>();
        // AddOnce keeps an instance from being listed twice.
        Instances.AddOnce(this);
        frame = transform.Find("Frame").gameObject;
        counter = frame.transform.Find("Counter").GetComponent<UILabel>();

        UpdateRate = 0.1f;
        UpdateMethod = UpdateCounter;
    }

    private void OnDestroy() {
        Instances.Remove(this);
    }

    public void InitCounter(Deck d) {
        if (MatchManager.CurrentMatch == null) return;
        string orientation = OrientationManager.GetOrientationFromLayer(gameObject.layer);
        d.RefreshPosition();
        Vector3 pos = d.LocalPosition[orientation];
        if (OrientationManager.GetOrientationFromLayer(gameObject.layer).Equals(UIElements.Landscape)) {
            if (MatchManager.CurrentMatch.NumberOfPlayers == 4) {
                transform.localRotation = Quaternion.Euler(0, 0, 90f);
                frame.transform.SetLocalRotationZ(-transform.localEulerAngles.z);
                // The counter is rotated 90° here, and the frame is turned back by the same angle
                // so its contents stay unrotated; the offsets use 280 minus the card height, for
                // example 40 when the card height is 200.
                transform.localPosition = pos + new Vector3(-(280f - Card.PureSize[orientation].y) / 2, -Card.PureSize[orientation].x / 3, 0);
            } else if (MatchManager.CurrentMatch.NumberOfPlayers == 2 || MatchManager.CurrentMatch.NumberOfPlayers == 3) {
                transform.SetLocalRotationZ(0);
                frame.transform.SetLocalRotationZ(0);
                transform.localPosition = pos + new Vector3(-Card.PureSize[orientation].x / 3, (280f - Card.PureSize[orientation].y) / 2, 0);
            }
        } else {
            transform.localPosition = pos + new Vector3(-Card.PureSize[orientation].x / 3, (280f - Card.PureSize[orientation].y) / 2, 0);
        }
        counter.ResetAndUpdateAnchors();
        UIManager.Instance.StartCoroutine(RefreshPanel());
    }

    /// <summary>
    /// Turning widgetsAreStatic off for about 0.1 seconds lets the panel notice the moved counter
    /// before it is made static again.
    /// </summary>
    private IEnumerator RefreshPanel() {
        UIPanel p = TableManager.Static.Find(OrientationManager.GetOrientationFromLayer(gameObject.layer)).GetComponent<UIPanel>();
        p.widgetsAreStatic = false;
        float t = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - t < 0.1f) {
            yield return new WaitForEndOfFrame();
        }
        p.widgetsAreStatic = true;
    }

    private void UpdateCounter() {
        if (counter == null) {
            frame = transform.Find("Frame").gameObject;
            counter = frame.transform.Find("Counter").GetComponent<UILabel>();
        }
        if (frame == null || counter == null) {
            return;
        }
        if (MatchManager.CurrentMatch == null || MatchManager.CurrentMatch.Deck == null || !MatchManager.CurrentMatch.HasStarted) {
            frame.SetActive(false);
            counter.enabled = false;
            counter.text = string.Empty;
        } else if (MatchManager.CurrentMatch.Deck.CardsLeft > 1) {
            frame.SetActive(true);
            counter.enabled = true;
            counter.text = MatchManager.CurrentMatch.Deck.CardsLeft.ToString();
        } else {
            frame.SetActive(false);
            counter.enabled = false;
        }

    }
}
