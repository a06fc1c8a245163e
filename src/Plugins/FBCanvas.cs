/*
 * Destroys its own GameObject on Awake, so nothing carrying it persists.
 */
using UnityEngine;

public class FBCanvas : MonoBehaviour {

	void Awake () {
        Destroy(gameObject);
	}	

}
