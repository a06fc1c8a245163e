/*
 * Scroll view that adds itself to the shared UIScrollView.list while enabled and, with
 * ResetOnDisable on, calls ResetPosition on the first enable after a disable.
 */
using UnityEngine;

public class BetterUIScrollView : UIScrollView {
    public bool ResetOnDisable;

    /// <summary>
    /// Set by OnDisable only when ResetOnDisable is on, then consumed and cleared by the next
    /// OnEnable.
    /// </summary>
    private bool res;

    private void OnDisable() {
        UIScrollView.list.Remove(this);
        if(ResetOnDisable) {
        	res = true;
        }
    }

    private void OnEnable() {
        UIScrollView.list.Add(this);
        
        // In play mode only, each bar gets OnScrollBar and alpha 1 when bars always show or that
        // axis's shouldMove flag holds, else 0.
        if (Application.isPlaying) {
            if (horizontalScrollBar != null) {
                EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
                horizontalScrollBar.alpha = ((showScrollBars == ShowCondition.Always) || shouldMoveHorizontally) ? 1f : 0f;
            }
            if (verticalScrollBar != null) {
                EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
                verticalScrollBar.alpha = ((showScrollBars == ShowCondition.Always) || shouldMoveVertically) ? 1f : 0f;
            }
        }

        if(res) {
        	res = false;
        	ResetPosition();
        }
    }
}
