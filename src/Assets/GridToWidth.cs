/*
 * Makes the UIGrid on the same object split this widget's width evenly among its children, on
 * Awake and on each orientation change; Reset unsubscribes before subscribing so repeated calls
 * keep a single handler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GridToWidth : UIWidget
{
	private int numberOfElements;
	private UIGrid grid;
    
    [ContextMenu("Execute")]
    protected new void Awake()
    {
        if(this == null || gameObject == null) return;
        base.Awake();
		Reset();
	}
	
	void Reset()
	{
		grid = GetComponent<UIGrid>();
		if(grid == null) return;
		
		Refresh();
		
		OrientationManager.OnOrientationChange -= OnOrientationChange;
		OrientationManager.OnOrientationChange += OnOrientationChange;
	}
	
	void OnOrientationChange(ScreenHelper.ScreenOrientation o)
	{
		Refresh();
	}
	
	public void Refresh()
	{
		if(this == null || gameObject == null) return;
		if(grid == null)
			Reset();
			
		if(grid == null) return;
			
		numberOfElements = grid.GetChildList().Count;
		
		if(numberOfElements > 0)
		{
			// Inactive objects cannot start coroutines, so that case sets the width and
			// repositions at once; for example, width 300 with 4 children gives cellWidth 75.
			if(gameObject.activeInHierarchy)
				StartCoroutine(_Refresh());
			else
			{
				grid.cellWidth = (float)width/(float)numberOfElements;
				grid.repositionNow = true;
			}
		}
	}
	
	IEnumerator _Refresh()
	{
		grid.cellWidth = (float)width/(float)numberOfElements;
		
		yield return new WaitForEndOfFrame();
		
		grid.repositionNow = true;
	}
}
