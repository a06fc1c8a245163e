/*
 * Drives the fill amount of this GameObject's UISprite between from and to using the update
 * factor.
 */
using UnityEngine;

public class TweenFill : UITweener {
	public float from;
	private UISprite component;
	public float to=1f;

	// Use this for initialization
	void Awake () {
		component=GetComponent<UISprite>();
		
	}
	
	protected override void OnUpdate (float factor, bool isFinished)
	{
		// Without a UISprite on this GameObject, updates do nothing.
		if(component != null)
		{
			// Mathf.Lerp clamps factor to 0..1, so with from 0 and to 1, a factor of 0.5 gives a
			// fill of 0.5.
			component.fillAmount=Mathf.Lerp(from,to,factor);
		}
	}
}
