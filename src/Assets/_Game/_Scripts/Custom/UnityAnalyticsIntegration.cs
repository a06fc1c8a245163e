/*
 * Component whose Awake is empty, so attaching it does nothing.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class UnityAnalyticsIntegration : MonoBehaviour {
	void Awake() 
	{
	}
}
