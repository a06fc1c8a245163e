/*
 * Ties a button to the boolean preference named by Pref. Clicking flips the preference and applies
 * its side effect, and Refresh repaints the button, circle and icon when the stored value differs
 * from the last one painted. Awake hands Refresh to the base class as its update method, with a
 * 0.05 rate.
 */
using UnityEngine;

public class ToggleButton : BetterMonoBehaviour<ToggleButton>
{
    public UIButton button;
    public UISprite circle;
    public Color circleOffColor;
    public Color circleOnColor;
    public UIWidget icon;
    public string iconOffSprite;
    public string iconOnSprite;
    bool oldValue;
    public string Pref;

    void Awake()
    {
        // Starting oldValue as the inverse of the stored value makes the first Refresh see a
        // change and paint the initial state.
        this.oldValue = !BetterPrefs.GetBool(this.Pref, true);
        base.UpdateRate = 0.05f;
        base.UpdateMethod = new System.Action(this.Refresh);
    }

    public void OnClick()
    {
        BetterPrefs.ToggleBool(this.Pref, false);
        // Turning music off stops the background at once; turning it on restarts it only while the
        // Game page is showing.
        if (this.Pref.Equals("SoundMusic"))
        {
            if (!BetterPrefs.GetBool(this.Pref, true))
            {
                SoundManager.StopBackground();
            }
            else if (UIManager.CurrentPage == UIPage.Game)
            {
                SoundManager.StartBackground();
            }
        }
        else if (this.Pref.Equals("Notifications"))
        {
            if (!BetterPrefs.GetBool(this.Pref, true))
            {
                SyncManager.UnsubscribeToPushService();
            }
            else
            {
                SyncManager.SubscribeToPushService();
            }
        }
    }

    public void Refresh()
    {
        if (BetterPrefs.GetBool(this.Pref, true) != this.oldValue)
        {
            this.oldValue = BetterPrefs.GetBool(this.Pref, true);
            if (BetterPrefs.GetBool(this.Pref, true))
            {
                // All four button state colors get the same value, so hover, press and disabled
                // states keep the circle's look.
                this.button.defaultColor = this.circleOnColor;
                this.button.hover = this.circleOnColor;
                this.button.disabledColor = this.circleOnColor;
                this.button.pressed = this.circleOnColor;
                this.circle.color = this.circleOnColor;
                // An empty iconOnSprite, checked in both branches, means icon must be a UILabel
                // that shows ON or OFF; otherwise it must be a UISprite, or the cast throws.
                if (this.iconOnSprite.Equals(string.Empty))
                {
                    ((UILabel) this.icon).text = "ON";
                }
                else
                {
                    ((UISprite) this.icon).spriteName = this.iconOnSprite;
                }
            }
            else
            {
                this.button.defaultColor = this.circleOffColor;
                this.button.hover = this.circleOffColor;
                this.button.disabledColor = this.circleOffColor;
                this.button.pressed = this.circleOffColor;
                this.circle.color = this.circleOffColor;
                if (this.iconOnSprite.Equals(string.Empty))
                {
                    ((UILabel) this.icon).text = "OFF";
                }
                else
                {
                    ((UISprite) this.icon).spriteName = this.iconOffSprite;
                }
            }
        }
    }
}
