// Stands in for the Google Analytics v3 plugin's component: it only keeps the version the game gives it.
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
    public string bundleVersion;
}
