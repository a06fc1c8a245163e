/*
 * Rotates its own transform by a fixed Euler step every frame.
 */
using UnityEngine;

public class Spinner : MonoBehaviour {

	Transform me;
	public Vector3 rotation = new Vector3(0,0,-5);

	void Awake(){
		me = transform;
	}

	void Update () {
		me.Rotate(rotation);
	}
}
