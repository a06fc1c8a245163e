/*
 * Sets a slider from the MatchLength pref and shows only the sibling Selected and Unselected
 * children whose numeric names fit that value; FixedUpdate re-enables the widget whenever it is
 * disabled.
 */
using UnityEngine;

public class SetFirstTime : MonoBehaviour {
    private UIWidget w;
    private void Awake() {
        if(gameObject != null) {
            w = GetComponent<UIWidget>();
            int value = BetterPrefs.GetInt("MatchLength");
            GetComponent<UISlider>().value = value;

            Transform t = transform.parent.Find("Selected");
            // Under Selected only the child named after the value is shown; under Unselected every
            // other child is.
            foreach(Transform t2 in t)
                t2.gameObject.SetActive(int.Parse(t2.name) == value);

            t = transform.parent.Find("Unselected");
            foreach(Transform t2 in t)
                t2.gameObject.SetActive(!(int.Parse(t2.name) == value));
        }
    }

    private void FixedUpdate() {
        if(w != null)
            if(!w.enabled)
                w.enabled = true;
    }
}
