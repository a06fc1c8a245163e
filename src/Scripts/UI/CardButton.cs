/*
 * On press, restarts the helper's PressedTween tweens from zero; on release, sends UIManager the
 * transforms it maps back from this card's sub page.
 */
using UnityEngine;

public class CardButton : BetterMonoBehaviour<CardButton> {

	MenuAnimationHelper helper;

	void Awake () {
		helper = GetComponent<MenuAnimationHelper>();
	}

	void OnPress(bool pressed) {
		if(pressed) {
			foreach(var tween in helper.PressedTween) {
				tween.tweenFactor = 0f;
				tween.PlayForward();
			}
		}
		else {
			BetterMonoBehaviour<UIManager>.Instance.SelectedElement(UIManager.TransformfromSubPage(UIManager.SubPageFromTransform(transform)));
		}
	}
}
