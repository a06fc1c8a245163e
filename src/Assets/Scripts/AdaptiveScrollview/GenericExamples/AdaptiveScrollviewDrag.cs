/*
 * Turns each vertical drag delta into the panel's two drag flags, setting at most one of them.
 */
using UnityEngine;

public class AdaptiveScrollviewDrag : MonoBehaviour {
    public LeaderboardPanel panel;
	
	void OnDrag(Vector2 delta)
	{
        // A delta.y of 0.5 sets DraggingDown; anything from -0.2 to 0.2 clears both.
        if(delta.y > 0.2f)
        {
            panel.DraggingUp = false;
            panel.DraggingDown = true;
        }
        else if(delta.y < -0.2f)
        {
            panel.DraggingDown = false;
            panel.DraggingUp = true;
        }
        else
        {
            panel.DraggingDown = false;
            panel.DraggingUp = false;
        }
	}
}
