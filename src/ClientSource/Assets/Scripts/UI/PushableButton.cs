/*
 * Moves the button's child transforms, except those tagged NonPushable, by offset while pressed
 * and back on release. ForcePress holds the pushed state independent of touches; while forced,
 * OnPress changes nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using Daltebex;

public class PushableButton : BetterMonoBehaviour<PushableButton> {

    public Vector3 offset;

    List<Transform> _transforms;
    /// <summary>
    /// The child list is gathered once, on first use, so children added later are never moved.
    /// </summary>
    List<Transform> transforms {
        get {
            if (_transforms == null) {
                _transforms = new List<Transform>();
                foreach(Transform t in transform) {
                    if(!t.CompareTag("NonPushable"))
                        _transforms.Add(t);
                }
            }
            return _transforms;
        }
    }

    private bool forced;

    public void ForcePress(bool value) {
        // The offset is applied only when the forced state changes, so repeated calls never shift
        // twice.
        if(forced != value) {
            forced = value;
            if(forced) {
                foreach(Transform t in transforms)
                    t.localPosition += offset;
            } else {
                foreach(Transform t in transforms)
                    t.localPosition -= offset;
            }
        }
    }

	public void OnPress(bool pressed) {
        if(!forced) {
            if(pressed) {
                foreach(Transform t in transforms)
                    t.localPosition += offset;
            } else {
                foreach(Transform t in transforms)
                    t.localPosition -= offset;
            }
        }
	}
}
