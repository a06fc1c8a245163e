/*
 * Polls every 0.1 seconds, starting 0.1 seconds after Awake, and enables the button when any of
 * the ShareFB, ShareTwitter or ShareGplus preferences is true, tinting its label white or the
 * button's disabled color.
 */
using UnityEngine;

public class ShareButtonChecker : MonoBehaviour
{
    UIButton b;
    UILabel l;

    void Awake()
    {
        this.b = base.GetComponent<UIButton>();
        this.l = base.transform.Find("Label").GetComponent<UILabel>();
        InvokeRepeating("Check", 0.1f, 0.1f);
    }

    void Check()
    {
        this.b.isEnabled = ((BetterPrefs.GetBool("ShareFB", false) || BetterPrefs.GetBool("ShareTwitter", false)) || BetterPrefs.GetBool("ShareGplus", false));
        this.l.color = this.b.isEnabled ? Color.white : this.b.disabledColor;
    }
}
