/*
 * Gives UI button events a single component to target: each public method forwards to the
 * same-named method on the UIManager instance, passing along any argument it receives. The manager
 * is looked up through BetterMonoBehaviour<UIManager>.Instance and cached, and every call is
 * skipped while no manager is found, so a press made then does nothing instead of throwing. The
 * three numbered single-player start methods also notify AdsManager after forwarding, and
 * CloseChooser supplies a null argument itself.
 */
using UnityEngine;

public class ButtonsRelay : MonoBehaviour {

	/// <summary>
	/// Cache for the manager; it stays null until a lookup succeeds.
	/// </summary>
	private UIManager _ui = null;
	/// <summary>
	/// Repeats the Instance lookup on every access while the cache is still null, so a manager that
	/// appears after this component starts is still picked up.
	/// </summary>
	private UIManager ui {
		get {
			if(_ui == null) {
				_ui = BetterMonoBehaviour<UIManager>.Instance;
			}
			return _ui;
		}
	}

	/// <summary>
	/// Message panel entries; like every method here they do nothing while ui is null.
	/// </summary>
	public void OpenMessages () {
        if(ui != null) ui.OpenMessages();
    }

	public void CloseMessages () {
        if(ui != null) ui.CloseMessages();
    }

    public void StorieEvent () {
        if(ui != null) ui.StorieEvent();
    }

    public void Storie () {
        if(ui != null) ui.Storie();
    }

    public void ButtonRAction () {
        if(ui != null) ui.ButtonRAction();
    }

    public void Rate () {
        if(ui != null) ui.Rate();
    }

	public void LaterRate () {
        if(ui != null) ui.LaterRate();
    }

    public void SetNickname () {
        if(ui != null) ui.SetNickname();
    }

    public void NickLogFB () {
        if(ui != null) ui.NickLogFB();
    }
    public void PlayTournament () {
        if(ui != null) ui.PlayTournament();
    }

    public void NickLogT () {
        if(ui != null) ui.NickLogT();
    }

    public void NickLogG () {
        if(ui != null) ui.NickLogG();
    }

    public void InfoOK () {
        if(ui != null) ui.InfoOK();
    }

    public void InfoAgain () {
        if(ui != null) ui.InfoAgain();
    }

    public void OnNickChanged () {
        if(ui != null) ui.OnNickChanged();
    }

	public void FacebookHome () {
        if(ui != null) ui.FacebookHome();
    }
    
    public void FacebookShareForFriends () {
        if(ui != null) ui.FacebookShareForFriends();
    }

    public void SelectMatchLength () {
        if(ui != null) ui.SelectMatchLength();
    }

	public void TwitterHome () {
        if(ui != null) ui.TwitterHome();
    }

    public void GooglePlusHome () {
        if(ui != null) ui.GooglePlusHome();
    }

    public void UnderstoodNew () {
        if(ui != null) ui.UnderstoodNew();
    }

    public void AgainNew () {
        if(ui != null) ui.AgainNew();
    }

    /// <summary>
    /// The same five video methods are also reached from ClickedURL link tags, which call the
    /// manager directly rather than through this relay.
    /// </summary>
    public void Video1 () {
        if(ui != null) ui.Video1();
    }

    public void Video2 () {
        if(ui != null) ui.Video2();
    }

    public void Video3 () {
        if(ui != null) ui.Video3();
    }

    public void Video4 () {
        if(ui != null) ui.Video4();
    }

    public void Video5 () {
        if(ui != null) ui.Video5();
    }

    public void Info () {
        if(ui != null) ui.Info();
    }

    public void Quit () {
        if(ui != null) ui.Quit();
    }

    public void Statistics () {
        if(ui != null) ui.Statistics();
    }

    public void Achievements () {
        if(ui != null) ui.Achievements();
    }

    public void LeaderboardsList () {
        if(ui != null) ui.LeaderboardsList();
    }

    public void LeaderboardsSwitch () {
        if(ui != null) ui.LeaderboardsSwitch();
    }

    public void LeaderboardsFriends () {
        if(ui != null) ui.LeaderboardsFriends();
    }

    public void LeaderboardsAll () {
        if(ui != null) ui.LeaderboardsAll();
    }

    public void LeaderboardsSingle () {
        if(ui != null) ui.LeaderboardsSingle();
    }

    public void LeaderboardsMulti () {
        if(ui != null) ui.LeaderboardsMulti();
    }

    public void LeaderboardsFortunato () {
        if(ui != null) ui.LeaderboardsFortunato();
    }

    public void LeaderboardsAbbandoni () {
        if(ui != null) ui.LeaderboardsAbbandoni();
    }

	/// <summary>
	/// Forwards only; unlike SinglePlayer2 to SinglePlayer4 it sends no match-started notice to
	/// AdsManager.
	/// </summary>
	public void RepeatMatch () {
        if(ui != null) ui.RepeatMatch();
    }

	public void ShowPlayersInfo () {
        if(ui != null) ui.ShowPlayersInfo();
    }

	public void HidePlayersInfo () {
        if(ui != null) ui.HidePlayersInfo();
    }

	public void AddToFavorites () {
        if(ui != null) ui.AddToFavorites();
    }

    public void AddToFavoritesRecents () {
        if(ui != null) ui.AddToFavoritesRecents();
    }

	public void AILevelEasy () {
        if(ui != null) ui.AILevelEasy();
    }
	
	public void AILevelMid () {
        if(ui != null) ui.AILevelMid();
    }
	
	public void AILevelHard () {
        if(ui != null) ui.AILevelHard();
    }
	
	/// <summary>
	/// The UI is updated first and the ad manager is told afterwards; the two null checks are
	/// independent, so the ad notice is still sent when no UI manager is found.
	/// </summary>
	public void SinglePlayer2 () {
        if(ui != null) ui.SinglePlayer2();
        if(AdsManager.Instance != null) AdsManager.Instance.MatchStarted();
    }

    /// <summary>
    /// Unlike the numbered single-player entries, SingleScopone forwards without notifying
    /// AdsManager.
    /// </summary>
    public void SingleScopone () {
        if(ui != null) ui.SingleScopone();
    }

	public void SinglePlayer3 () {
        if(ui != null) ui.SinglePlayer3();
        if(AdsManager.Instance != null) AdsManager.Instance.MatchStarted();
    }
	
	public void SinglePlayer4 () {
        if(ui != null) ui.SinglePlayer4();
        if(AdsManager.Instance != null) AdsManager.Instance.MatchStarted();
    }

	/// <summary>
	/// The multiplayer entries only forward; none of them notifies AdsManager.
	/// </summary>
	public void MultiScopone () {
        if(ui != null) ui.MultiScopone();
    }

	public void Multiplayer2 () {
        if(ui != null) ui.Multiplayer2();
    }
	
	public void Multiplayer3 () {
        if(ui != null) ui.Multiplayer3();
    }
	
	public void Multiplayer4 () {
        if(ui != null) ui.Multiplayer4();
    }

    public void FacebookLogin () {
        if(ui != null) ui.FacebookLogin();
    }

    public void TwitterLogin () {
        if(ui != null) ui.TwitterLogin();
    }

    public void GooglePlusLogin () {
        if(ui != null) ui.GooglePlusLogin();
    }

    public void HideInvitePopup () {
        if(ui != null) ui.HideInvitePopup();
    }

    public void AcceptInvite () {
        if(ui != null) ui.AcceptInvite();
    }

    public void RefuseInvite () {
        if(ui != null) ui.RefuseInvite();
    }

    /// <summary>
    /// The push-invite accept and refuse entries are separate from AcceptInvite and RefuseInvite,
    /// and each forwards to its own manager method.
    /// </summary>
    public void AcceptPushInvite () {
        if(ui != null) ui.AcceptPushInvite();
    }
    
    public void RefusePushInvite () {
        if(ui != null) ui.RefusePushInvite();
    }

	public void HostGame () {
        if(ui != null) ui.HostGame();
	}

	public void JoinGame () {
        if(ui != null) ui.JoinGame();
	}

	public void StartBTGame () {
        if(ui != null) ui.StartBTGame();
	}

    public void HideError () {
        if(ui != null) ui.HideError();
    }

    public void LinkClose () {
        if(ui != null) ui.LinkClose();
    }

    public void LinkOK () {
        if(ui != null) ui.LinkOK();
    }

	public void GraphicSettings () {
        if(ui != null) ui.GraphicSettings();
    }

	public void GeneralSettings () {
        if(ui != null) ui.GeneralSettings();
    }

    public void GameSettings () {
        if(ui != null) ui.GameSettings();
    }

    public void BackSubPage () {
        if(ui != null) ui.BackSubPage();
    }
    
    public void TournamentButton () {
        if(ui != null) ui.TournamentButton();
    }
    
    public void BackTournamentPopup () {
        if(ui != null) ui.BackTournamentPopup();
    }
    
    public void Participate () {
        if(ui != null) ui.Participate();
    }
    
    /// <summary>
    /// Passes the caller's Transform through unchanged; a null argument reaches the manager as is.
    /// </summary>
    public void SetTournamentTime (Transform time) {
        if(ui != null) ui.SetTournamentTime(time);
    }

	public void InGameSettings () {
        if(ui != null) ui.InGameSettings();
    }

    public void InGameResume () {
        if(ui != null) ui.InGameResume();
    }

    public void InGameHome () {
        if(ui != null) ui.InGameHome();
    }

    /// <summary>
    /// The share window entries take no argument, except SelectShare below.
    /// </summary>
    public void OpenShareWindow () {
        if(ui != null) ui.OpenShareWindow();
    }

    public void CloseShareWindow () {
        if(ui != null) ui.CloseShareWindow();
    }

    public void ShareSubmit () {
        if(ui != null) ui.ShareSubmit();
    }

    public void OnShareChanged () {
        if(ui != null) ui.OnShareChanged();
    }

    /// <summary>
    /// The share and chat selectors receive the UIInput from the caller instead of finding it
    /// themselves.
    /// </summary>
    public void SelectShare (UIInput s) {
        if(ui != null) ui.SelectShare(s);
    }

    public void ShareActivateFB () {
        if(ui != null) ui.ShareActivateFB();
    }
    
    public void ShareActivateTwitter () {
        if(ui != null) ui.ShareActivateTwitter();
    }
    
    public void ShareActivateGplus () {
        if(ui != null) ui.ShareActivateGplus();
    }

    public void OnShareSubmit () {
        if(ui != null) ui.OnShareSubmit();
    }

    public void ChatButton () {
        if(ui != null) ui.ChatButton();
    }

    public void ForceCloseChat () {
        if(ui != null) ui.ForceCloseChat();
    }

    /// <summary>
    /// The chat field is passed in by the caller, as with SelectShare.
    /// </summary>
    public void SelectChat (UIInput chat) {
        if(ui != null) ui.SelectChat(chat);
    }

    public void ChatInputOnChange () {
        if(ui != null) ui.ChatInputOnChange();
    }

    public void ChatSubmit () {
        if(ui != null) ui.ChatSubmit();
    }

    public void ChatSendButton () {
        if(ui != null) ui.ChatSendButton();
    }

    public void DeselectedElement () {
        if(ui != null) ui.DeselectedElement();
    }

    /// <summary>
    /// Passes the caller's array straight through without checking it for null or empty; CardButton
    /// calls the manager's SelectedElement directly, bypassing this relay.
    /// </summary>
    public void SelectedElement (Transform[] element) {
        if(ui != null) ui.SelectedElement(element);
    }

    public void MultiplayerDetails () {
        if(ui != null) ui.MultiplayerDetails();
    }

    public void MultiplayerMain () {
        if(ui != null) ui.MultiplayerMain();
    }

	public void RandomOpponent  () {
        if(ui != null) ui.RandomOpponent();
    }

	public void InvitePlayer  () {
        if(ui != null) ui.InvitePlayer();
    }

    public void ReportPlayer () {
        if(ui != null) ui.ReportPlayer();
    }

    public void InviteFriends () {
        if(ui != null) ui.InviteFriends();
    }

	public void InviteOpponents  () {
        if(ui != null) ui.InviteOpponents();
    }

	/// <summary>
	/// The public signature has no parameter, and from here the manager's CloseChooser is always
	/// called with null.
	/// </summary>
	public void CloseChooser () {
        if(ui != null) ui.CloseChooser(null);
    }

    public void CloseDisclaimer () {
        if(ui != null) ui.CloseDisclaimer();
    }

    /// <summary>
    /// New handlers follow the same pattern of a one-line forward guarded by the ui null check.
    /// </summary>
    public void DisclaimerDetails() {
        if(ui != null) ui.DisclaimerDetails();
    }
}
