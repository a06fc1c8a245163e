/*
 * Turns off every BoxCollider2D on this object and its children when enabled and back on at the
 * end of that frame; disabling cancels the wait and re-enables them at once.
 */
using UnityEngine;
using System.Collections;

public class ColliderCheck : MonoBehaviour {

	BoxCollider2D[] colliders;
	
	void OnEnable() {
		colliders = GetComponentsInChildren<BoxCollider2D>();
		if (colliders != null) {
			foreach (var cl in colliders) {
				if (cl != null) {
					cl.enabled = false;
				}
			}
		}
		StopAllCoroutines();
		StartCoroutine(_OnEnable());
	}
	
	void OnDisable() {
		StopAllCoroutines();
		if (colliders != null) {
			foreach (var cl in colliders) {
				if (cl != null) {
					cl.enabled = true;
				}
			}
		}
	}
	
	IEnumerator _OnEnable() {
		yield return new WaitForEndOfFrame();
		if (colliders != null) {
			foreach (var cl in colliders) {
				if (cl != null) {
					cl.enabled = true;
				}
			}
		}
	}
}
