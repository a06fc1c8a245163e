/*
 * Shows which of several buttons matches an integer stored in BetterPrefs under Pref, defaulting
 * to def. Awake hands Refresh to the base class as its update method with a 0.05 rate, and Refresh
 * restyles only when the stored value has changed. OnClickRadio stores the number in the clicked
 * button's name as the new value and logs orientation changes.
 */
using UnityEngine;
using Daltebex;

public class RadioButton : BetterMonoBehaviour<RadioButton> {
    public string Pref;
    public int def;

    public UISprite[] circles;
    public UIButton[] buttons;

    private int oldValue = -1;

    void Awake() {
        oldValue = -1;
        UpdateRate = 0.05f;
        // Face children are looked up for every circle when the first circle has one.
        if(circles[0].transform.Find("Face") != null) {
            hasFaces = true;
            faces = new Transform[circles.Length];
            for(int i = 0; i < circles.Length; i++) {
                faces[i] = circles[i].transform.Find("Face");
            }
        } else
            hasFaces = false;
        UpdateMethod = delegate() { Refresh(); };
    }

    private bool hasFaces;
    private Transform[] faces;

    public void Refresh() {
        // oldValue starts at -1, so the first Refresh restyles unless the stored value is itself
        // -1.
        if(BetterPrefs.GetInt(Pref, def) != oldValue) {
            oldValue = BetterPrefs.GetInt(Pref, def);
            for(int i = 0; i < circles.Length; i++) {
	            if(i == oldValue) {
					// The selected button uses its sprite name with an _p suffix for every state,
					// added only if missing; Blue becomes Blue_p, Blue_p stays.
					string cur = buttons[i].normalSprite.EndsWith("_p") ? buttons[i].normalSprite : buttons[i].normalSprite + "_p";
					buttons[i].normalSprite = cur;
					buttons[i].hoverSprite = cur;
					buttons[i].pressedSprite = cur;
					buttons[i].disabledSprite = cur;

                    circles[i].spriteName = cur;
                    circles[i].transform.localScale = new Vector3(0.9f, 0.9f, 1f);
                    if(hasFaces) {
                        faces[i].localScale = Vector3.one*1.1f;
                        faces[i].SetLocalPositionX(120f);
                    }
                    PushableButton pb = buttons[i].GetComponent<PushableButton>();
                    if(pb != null)
                        pb.ForcePress(true);
	            } else {
					// Unselected buttons strip a trailing _p to get the base name and keep the _p
					// form only for the pressed state.
					string cur = buttons[i].normalSprite.EndsWith("_p") ? buttons[i].normalSprite.Substring(0, buttons[i].normalSprite.Length-2) : buttons[i].normalSprite;
					buttons[i].normalSprite = cur;
					buttons[i].hoverSprite = cur;
	                buttons[i].pressedSprite = cur+"_p";
					buttons[i].disabledSprite = cur;

                    circles[i].spriteName = cur;
                    circles[i].transform.localScale = Vector3.one;
                    if(hasFaces) {
                        faces[i].localScale = new Vector3(.5f, .5f, 1f);
                        faces[i].SetLocalPositionX(107f);
                    }
                    PushableButton pb = buttons[i].GetComponent<PushableButton>();
                    if(pb != null)
                        pb.ForcePress(false);
	            }
	        }
        }
    }

    public void OnClickRadio() {
        if(UIButton.current == null) return;
        int value = -1;
        string name = UIButton.current.name;
        // A name that isn't a number leaves value at 0 after the failed parse, so it selects index
        // 0.
        int.TryParse(name, out value);
        if(value >= 0) {
            if(Pref.Equals("Orientation")) {
                int old = BetterPrefs.GetInt(Pref, 2);
                // For the Orientation pref, 0, 1 and anything else are logged as Portrait,
                // Landscape and Auto, with the old value defaulting to 2.
                string sOld = old == 0 ? "Portrait" : (old == 1 ? "Landscape" : "Auto");
                sOld = sOld + " -> " + (value == 0 ? "Portrait" : (value == 1 ? "Landscape" : "Auto"));
                Anal.LogEvent("Settings", "Orientation", sOld, value);
            }
            BetterPrefs.SetInt(Pref, value, false);
        }
    }
}
