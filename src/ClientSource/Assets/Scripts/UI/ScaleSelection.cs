/*
 * Highlights whichever child a UICenterOnChild centers, the children being named by their index.
 * OnCenter parses the centered child's name, shows the matching Deck.Decks name in upper case when
 * a label is set, raises the selected picture's depth and moves each child toward full alpha at
 * 1.5 scale if selected or half alpha at normal scale if not. Change animates this on the
 * UIManager instance when one exists, otherwise ForceChange applies the end state at once. With no
 * label, each picture's shadow sprites fade with it, and the edge items hide their outer shadow.
 */
using System;
using UnityEngine;
using System.Collections;

public class ScaleSelection : MonoBehaviour {
	public UICenterOnChild centerOnChild;
	public UILabel selectedName;

	private GameObject[] objects;

	private void Awake() {
		centerOnChild.onCenter += OnCenter;
		objects = new GameObject[transform.childCount];
		for(int i = 0; i < objects.Length; i++) objects[i] = transform.GetChild(i).gameObject;
	}

	private void OnCenter(GameObject obj) {
		if(obj == null || objects == null) return;
		// Any exception while handling a center event is swallowed.
		try {
			int value = -1;
			// A non-numeric name parses to 0, not -1, so it is treated as index 0.
			int.TryParse(obj.name, out value);
			if(value != -1) {
				if(selectedName != null)
					selectedName.text = ((Deck.Decks)Enum.ToObject(typeof(Deck.Decks), value)).ToString().ToUpperInvariant();
				for(int i = 0; i < objects.Length; i++) {
					if(i == value) {
						objects[i].transform.GetChild(0).GetComponent<UISprite>().depth = 3;
                        // The coroutine runs on the UIManager instance rather than on this
                        // component.
                        if(BetterMonoBehaviour<UIManager>.Instance != null)
						    BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(Change(objects[i], 1f, new Vector3(1.5f,1.5f,1.5f)));
                        else
                            ForceChange(objects[i].transform, 1f, new Vector3(1.5f,1.5f,1.5f));
					} else {
						objects[i].transform.GetChild(0).GetComponent<UISprite>().depth = 2;
                        if(BetterMonoBehaviour<UIManager>.Instance != null)
						    BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(Change(objects[i], .5f, Vector3.one));
                        else
                            ForceChange(objects[i].transform, .5f, Vector3.one);
					}
				}
			}
		} catch {}
	}

	private IEnumerator Change(GameObject obj, float alpha, Vector3 scale) {
		UIWidget w = obj.GetComponent<UIWidget>();
		// Items whose alpha is already at the target are left untouched.
		if(w != null && !Mathf.Approximately(w.alpha, alpha)) {
			float t = 0f;
			Transform tr = obj.transform;
			float startAlpha = w.alpha;
			Vector3 startScale = tr.localScale;
			UISprite shadowLeft = null;
			UISprite shadowRight = null;
			if(selectedName == null) {
				Transform pic = obj.transform.GetChild(0);
				// The first and last items, named 0 and objects.Length-1, hide their outward
				// shadow and fade only the inner one.
				if(!obj.name.Equals("0") && !obj.name.Equals((objects.Length-1).ToString())) {
					shadowLeft = pic.Find("Shadow Left").GetComponent<UISprite>();
					shadowRight = pic.Find("Shadow Right").GetComponent<UISprite>();
				} else {
					if(obj.name.Equals("0")) {
						pic.Find("Shadow Left").GetComponent<UISprite>().alpha = 0f;
						shadowRight = pic.Find("Shadow Right").GetComponent<UISprite>();
					} else {
						pic.Find("Shadow Right").GetComponent<UISprite>().alpha = 0f;
						shadowLeft = pic.Find("Shadow Left").GetComponent<UISprite>();
					}
				}
			}
			while(t < 1f) {
				// Progress grows by three per second of frame time, so the fade takes about a
				// third of a second.
				t += Time.deltaTime*3f;
				if(tr == null || w == null) break;
				tr.localScale = Vector3.Lerp(startScale, scale, t);
				w.alpha = Mathf.Lerp(startAlpha, alpha, t);
				if(shadowLeft != null)
					shadowLeft.alpha = Mathf.Lerp(alpha == 1f ? 0 : 1, alpha == 1f ? 1 : 0, t);
				if(shadowRight != null)
					shadowRight.alpha = Mathf.Lerp(alpha == 1f ? 0 : 1, alpha == 1f ? 1 : 0, t);
				yield return 0;
			}
            // Sets the final scale, alpha and shadow alphas directly.
            ForceChange(tr, alpha, scale);
		}
	}

    private void ForceChange(Transform tr, float alpha, Vector3 scale) {
        UIWidget w = tr.GetComponent<UIWidget>();
        UISprite shadowLeft = null;
        UISprite shadowRight = null;
		if(selectedName == null) {
			Transform pic = tr.GetChild(0);
			if(!tr.name.Equals("0") && !tr.name.Equals((objects.Length-1).ToString())) {
				shadowLeft = pic.Find("Shadow Left").GetComponent<UISprite>();
				shadowRight = pic.Find("Shadow Right").GetComponent<UISprite>();
			} else {
				if(tr.name.Equals("0")) {
					pic.Find("Shadow Left").GetComponent<UISprite>().alpha = 0f;
					shadowRight = pic.Find("Shadow Right").GetComponent<UISprite>();
				} else {
					pic.Find("Shadow Right").GetComponent<UISprite>().alpha = 0f;
					shadowLeft = pic.Find("Shadow Left").GetComponent<UISprite>();
				}
			}
		}
        if(tr != null && w != null) {
			tr.localScale = scale;
			w.alpha = alpha;
			if(shadowLeft != null)
				shadowLeft.alpha = alpha == 1f ? 1 : 0;
			if(shadowRight != null)
				shadowRight.alpha = alpha == 1f ? 1 : 0;
		}
    }
}
