/*
 * Forces the assigned Root object active when this component wakes.
 */
using UnityEngine;

public class CheckRootActive : MonoBehaviour {

	public GameObject Root;

	void Awake () {
		Root.SetActive(true);
	}
}
