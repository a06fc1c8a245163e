/*
 * Applies the same 0.2 dead-zone drag mapping to every enabled LeaderboardPanel on one object,
 * collected once in Awake.
 */
using UnityEngine;

public class AdaptiveScrollviewDragMultiple : MonoBehaviour {
	public Transform panelsT;
	
	LeaderboardPanel[] panels;
	
	void Awake()
	{
		// Reads only panelsT's own object, not its children; panels added later are missed.
		panels = panelsT.GetComponents<LeaderboardPanel>();
	}
	void OnDrag(Vector2 delta)
	{
		
		for(int i = 0; i < panels.Length; i++)
		{
			LeaderboardPanel panel = panels[i];
			// Destroyed or disabled panels keep their previous flags.
			if(panel == null || !panel.enabled)
				continue;
			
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
}
