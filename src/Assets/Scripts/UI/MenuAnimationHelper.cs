/*
 * Holds inspector-assigned tween arrays for a menu's pressed, entrance and selected states.
 */
using UnityEngine;

public class MenuAnimationHelper : BetterMonoBehaviour<MenuAnimationHelper> {
    public UITweener[] PressedTween;
    public UITweener[] EntranceTween;
    public UITweener[] SelectedTween;
}
