/*
 * Locks each drag to one axis. The first OnDrag after a release compares the movement on each axis
 * and enables only the matching scroll view and its optional centering component. setDrag holds
 * that choice until OnDragEnd, which clears it and starts ResetDrags. ResetDrags re-enables both
 * axes three end-of-frame waits later, unless a new drag has begun by then.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CrossedDragManager : MonoBehaviour
{
	public UIDragScrollView horizontal;
	public UIDragScrollView vertical;

	[Tooltip("Can be null")]
	public UICenterOnChild horizontalCenterOnChild;
	[Tooltip("Can be null")]
	public UICenterOnChild verticalCenterOnChild;

	private bool setDrag;

	void Awake()
	{
		if(horizontal == null || vertical == null)
		{
			Destroy(this);
			return;
		}
	}

	void OnDrag(Vector2 delta)
	{
		if(!setDrag)
		{
			setDrag = true;

			// When the two magnitudes are equal, for example delta (3,3), neither branch runs, so
			// both axes keep their state while setDrag still locks the drag.
			if(Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
			{
				horizontal.enabled = false;
				vertical.enabled = true;

				if(horizontalCenterOnChild != null)
					horizontalCenterOnChild.enabled = false;
				if(verticalCenterOnChild != null)
					verticalCenterOnChild.enabled = true;
			}
			else if(Mathf.Abs(delta.y) < Mathf.Abs(delta.x))
			{
				horizontal.enabled = true;
				vertical.enabled = false;

				if(horizontalCenterOnChild != null)
					horizontalCenterOnChild.enabled = true;
				if(verticalCenterOnChild != null)
					verticalCenterOnChild.enabled = false;
			}
		}
	}

	void OnDragEnd()
	{
		setDrag = false;

		StartCoroutine(ResetDrags());
	}

	IEnumerator ResetDrags()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		if(this == null || setDrag)
			yield break;

		horizontal.enabled = true;
		vertical.enabled = true;

		if(horizontalCenterOnChild != null)
			horizontalCenterOnChild.enabled = true;
		if(verticalCenterOnChild != null)
			verticalCenterOnChild.enabled = true;
	}
}
