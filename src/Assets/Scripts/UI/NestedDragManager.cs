/*
 * Lets one horizontally paged scroll view hold several vertically scrolling panels and sends each
 * drag to one of them. Awake sizes the main grid's cells to the outer panel width, adds a drag
 * forwarder for the outer view and one per inner panel on this object, and centers the first page
 * after the grid repositions. OnDrag locks a gesture to one axis on its first delta, OnDragEnd
 * re-enables outer paging a few frames later, and OnCenter enables only the centered page's inner
 * drag and dot; Next and Previous step one page.
 */
using UnityEngine;
using System.Collections;

public class NestedDragManager : MonoBehaviour {
	public UICenterOnChild center;

	private UIGrid mainGrid;

	public UIScrollView mainScrollview;
	public UIPanel[] scrollviews;

	public Transform dotsMain;

	private GameObject[] scrollviewsO;

	private UIDragScrollView mainDrag;
	private UIDragScrollView[] drags;

	private GameObject thisObject;

	private GameObject[] dots;

	private GameObject left;
	private GameObject right;

	private bool hasDots;
	private bool enableMain;
	public bool forceCellWidth = true;
	public float switchFactor = 8f;

	private bool setDrag;
	private void Awake() {
		thisObject = gameObject;
		UIPanel p = mainScrollview.GetComponent<UIPanel>();
		if(dotsMain != null) {
			hasDots = true;
			dots = new GameObject[scrollviews.Length];
			left = dotsMain.Find("Left").gameObject;
			right = dotsMain.Find("Right").gameObject;
		}
		mainGrid = center.GetComponent<UIGrid>();
		mainDrag = thisObject.AddComponent<UIDragScrollView>();
		mainDrag.scrollView = mainScrollview;
		drags = new UIDragScrollView[scrollviews.Length];
		scrollviewsO = new GameObject[scrollviews.Length];
		if(forceCellWidth) mainGrid.cellWidth = p.width;
		Transform aux = mainGrid.transform;
		for(int i = 0; i < aux.childCount; i++) {
			UIWidget w = aux.GetChild(i).GetComponent<UIWidget>();
			if(w != null)
				w.width = (int)mainGrid.cellWidth;
		}
		for(int i = 0; i < scrollviews.Length; i++) {
			// Each inner panel's page root is its grandparent, the object the centering works on;
			// Next, Previous and OnCenter compare against these.
			scrollviewsO[i] = scrollviews[i].transform.parent.parent.gameObject;
			Vector4 v = scrollviews[i].baseClipRegion;
			// Widens each inner clip region to the outer panel width so one page fills one cell.
			scrollviews[i].baseClipRegion = new Vector4(v.x, v.y, p.width, v.w);
			drags[i] = thisObject.AddComponent<UIDragScrollView>();
			drags[i].scrollView = scrollviews[i].GetComponent<UIScrollView>();
			if(hasDots)
				dots[i] = dotsMain.Find(i.ToString()).Find("Selected").gameObject;
		}
		// A drag past this fraction of a cell flips the page; with cellWidth 800 and switchFactor
		// 8 that is 100 units.
		center.nextPageThreshold = mainGrid.cellWidth/switchFactor;
		// OnCenter is hooked inside the reposition callback, so it runs only for centering after
		// layout, beginning with the page-zero centering below.
		mainGrid.onReposition += delegate() {
			center.onCenter += OnCenter;
			enableMain = true;
			center.CenterOn(scrollviewsO[0].transform, false);
		};
		mainGrid.Reposition();
	}

	private void OnDrag(Vector2 delta) {
		if(!setDrag) {
			setDrag = true;
			// The axis is chosen from the first delta of a drag: mostly vertical stops outer
			// paging, mostly horizontal stops every inner scroll, and an exact diagonal leaves
			// both as they are.
			if(Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) {
				mainDrag.enabled = false;
				center.enabled = false;
			} else if(Mathf.Abs(delta.y) < Mathf.Abs(delta.x)) {
				mainDrag.enabled = true;
				center.enabled = true;
				for(int i = 0; i < drags.Length; i++) drags[i].enabled = false;
			}
		}
	}
	private void OnDragEnd() {
		setDrag = false;
		StartCoroutine(ResetDrags());
	}
	private IEnumerator ResetDrags() {
		// Waits three frame ends, then re-enables outer paging unless a new drag has begun or this
		// object was destroyed.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		if(this == null || setDrag) yield break;
		mainDrag.enabled = true;
		center.enabled = true;
	}

	private void OnCenter(GameObject centeredOn) {
		if(enableMain) {
			enableMain = false;
			mainScrollview.GetComponent<UIPanel>().enabled = true;
		}
		for(int i = 0; i < scrollviews.Length; i++) {
			scrollviews[i].enabled = ShouldActivatePanel(centeredOn, i);
			drags[i].enabled = (centeredOn == scrollviewsO[i]);
			if(hasDots)
				dots[i].SetActive(centeredOn == scrollviewsO[i]);
		}
		if(hasDots) {
			left.SetActive(centeredOn != scrollviewsO[0]);
			right.SetActive(centeredOn != scrollviewsO[scrollviewsO.Length-1]);
		}
	}

	private bool ShouldActivatePanel(GameObject centered, int i) {
		return true;
	}

	public void Next() {
		for(int i = 0; i < scrollviewsO.Length - 1; i++) {
			if(center.centeredObject == scrollviewsO[i]) {
				center.CenterOn(scrollviewsO[i+1].transform, false);
				break;
			}
		}
	}

	public void Previous() {
		for(int i = 1; i < scrollviewsO.Length; i++) {
			if(center.centeredObject == scrollviewsO[i]) {
				center.CenterOn(scrollviewsO[i-1].transform, false);
				break;
			}
		}
	}
}
