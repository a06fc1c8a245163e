/*
 * Shows this button only on the achievements or leaderboard sub-page, checking every half second,
 * and clicking it opens the matching Google Play Games screen.
 */
using UnityEngine;
using System;
using System.Linq;
using Daltebex;

public class GPGButton : MonoBehaviour
{
	void Start()
	{
		// Lines up horizontally with the main menu's Back Container, using menu 0 for the portrait
		// layer and menu 1 otherwise.
		transform.SetLocalPositionX(UIElements.MainMenu[gameObject.layer == OrientationManager.PortraitLayer ? 0 : 1].Find("Back Container").localPosition.x);

        InvokeRepeating("Check", 0.2f, 0.5f);
    }

    void OnClick()
	{
		if(UIManager.CurrentSubPage == UIManager.SubPage.Achievements)
		{
			GooglePlayGames.ShowAchievementsUI();
		}
		else if(UIManager.CurrentSubPage == UIManager.SubPage.Leaderboard)
		{
			GooglePlayGames.ShowLeaderboardUI(GooglePlayGames.App42IDtoGPGID(BetterMonoBehaviour<UIManager>.Instance.CurrentLeaderboard()));
		}
	}

    #region Update
    void Check()
    {
        if(UIManager.CurrentSubPage != UIManager.SubPage.Achievements && UIManager.CurrentSubPage != UIManager.SubPage.Leaderboard)
        {
            gameObject.SetActive(false);
            return;
        }

        // Even on those sub-pages, the button stays hidden until sync is ready and Google Plus is
        // on the device.
        gameObject.SetActive(SyncManager.Ready && SyncManager.SocialNetworksOnDevice.Contains(SocialNetwork.GooglePlus));
    }
    #endregion
}
