/*
 * On click, takes the label URL nearest UICamera.lastWorldPosition: VIDEO1 to VIDEO5 call
 * UIManager's video methods, INFO_MAIL opens a mailto with the escaped username, others open
 * directly.
 */
using UnityEngine;

public class ClickedURL : MonoBehaviour {

	public UILabel lbl;

	void OnClick () {

		if(lbl==null) return;

		// Get the URL closest to the mouse position
		var url = lbl.GetUrlAtPosition(UICamera.lastWorldPosition);

		// If the URL is valid (not null and not empty)
		if (url != null && !url.Equals(string.Empty))
		{
			if(url.Equals("VIDEO1")) BetterMonoBehaviour<UIManager>.Instance.Video1();
			else if(url.Equals("VIDEO2")) BetterMonoBehaviour<UIManager>.Instance.Video2();
			else if(url.Equals("VIDEO3")) BetterMonoBehaviour<UIManager>.Instance.Video3();
			else if(url.Equals("VIDEO4")) BetterMonoBehaviour<UIManager>.Instance.Video4();
			else if(url.Equals("VIDEO5")) BetterMonoBehaviour<UIManager>.Instance.Video5();
			else if(url.Equals("INFO_MAIL")) {
				// EscapeURL turns spaces into plus signs, which the Replace turns into %20 for the
				// mailto body.
				var param = WWW.EscapeURL("Vi contatto per \n\nID Utente: " + SyncManager.MyUsername).Replace("+","%20");
				Application.OpenURL("mailto:info@cardstudio.example?subject=Info%20Scopa&body=" + param);
			}
			else Application.OpenURL(url);
		}
	}
}
