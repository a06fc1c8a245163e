/*
 * Shows each sync network's first child only while SyncManager.SocialNetworksOnDevice lists that
 * network, polling every 0.2 s from 0.2 s after Awake.
 */
using UnityEngine;

public class SyncMenu : MonoBehaviour
{
    GameObject fbActive;

    GameObject twitterActive;

    GameObject gpActive;

    void Awake()
    {
        // A missing Facebook, Twitter or Gplus entry, or one with no children, throws here; the
        // exception is swallowed and the field stays null, so Check skips that network.
        try
        {
            fbActive = transform.Find("Facebook").GetChild(0).gameObject;
        }
        catch
        {
        }

        try
        {
            twitterActive = transform.Find("Twitter").GetChild(0).gameObject;
        }
        catch
        {
        }

        try
        {
            gpActive = transform.Find("Gplus").GetChild(0).gameObject;
        }
        catch
        {
        }

        InvokeRepeating("Check", 0.2f, 0.2f);
    }

    void Check()
    {
        if (fbActive != null)
        {
            fbActive.SetActive(SyncManager.SocialNetworksOnDevice.Contains(SocialNetwork.Facebook));
        }

        if (twitterActive != null)
        {
            twitterActive.SetActive(SyncManager.SocialNetworksOnDevice.Contains(SocialNetwork.Twitter));
        }

        if (gpActive != null)
        {
            gpActive.SetActive(SyncManager.SocialNetworksOnDevice.Contains(SocialNetwork.GooglePlus));
        }
    }
}
