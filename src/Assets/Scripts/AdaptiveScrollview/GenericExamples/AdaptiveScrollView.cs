/*
 * Recycles a fixed pool of child transforms under a scroll view to display a longer data list.
 * Each child's name holds the zero-padded data index it currently shows, and that name is both the
 * record of which item sits where and the sort key for the element list. Awake caches the children
 * and computes edge thresholds, and Reset binds the first items and lays them out. During drags,
 * OnDrag recomputes the thresholds; when a probe element crosses one, MoveDown or MoveUp rebinds a
 * batch of elements to the next or previous indices. Subclasses supply SetItem to fill an element
 * and SetLayout to position the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Daltebex;

public class AdaptiveScrollView<T> : MonoBehaviour
{
    /// <summary>
    /// Nine-digit zero padding keeps names parseable by int.Parse and keeps their text order in
    /// line with numeric order, e.g. index 12 becomes 000000012.
    /// </summary>
    public const string ZEROS = "000000000";

    /// <summary>
    /// Number of elements rebound per shift; it is also the offset used to pick the probe element
    /// that decides when a shift is due.
    /// </summary>
    public int movingElements = 5;
    public Transform scrollview;
    /// <summary>
    /// Cell size along the scroll axis; it is transformed through the root and divided by 1.5 to
    /// pull both thresholds inward from the panel sides.
    /// </summary>
    public float gridHeight;
    public List<T> data = new  List<T>();
    
    protected UIScrollView scroll;
    /// <summary>
    /// Kept sorted by the index parsed from each name after every shift, so elements[0] shows the
    /// lowest index and the last entry the highest.
    /// </summary>
    protected List<Transform> elements;
    /// <summary>
    /// Fixed at the child count in Awake; the pool never grows, so data beyond it is reached only
    /// by rebinding.
    /// </summary>
    protected int availableElements;

    private UIPanel swp;
    private Transform myMain;

    private float moveUpBase;
    private float moveDownBase;
    /// <summary>
    /// Stops OnDrag from starting a new shift while one is still rebinding elements.
    /// </summary>
    private bool Updating;
    /// <summary>
    /// Selects world y (portrait) or world x as the scroll axis for positions and thresholds.
    /// </summary>
    private bool portrait;

    /// <summary>
    /// Must run before Reset or any drag, since both index into elements and read the thresholds.
    /// </summary>
    void Awake()
    {
        availableElements = scrollview.childCount;
        swp = scrollview.GetComponent<UIPanel>();
        scroll = scrollview.GetComponent<UIScrollView>();
        
        SetThresholds();
        
        elements = new List<Transform>();
        for(int i = 0; i < availableElements; i++)
        {      
            elements.Add(scrollview.GetChild(i));
        }

    }
    /// <summary>
    /// Binds child i to data[i] and hides children past data.Count. With 3 items and 8 children,
    /// children 3..7 are hidden but still named 3..7, and the shift methods take inactive children
    /// as free slots first.
    /// </summary>
    public  void Reset()
    {
        for(int i = 0; i  < availableElements; i++)
        {       
            elements[i].name = i.ToString(ZEROS);
            elements[i].gameObject.SetActive(i < data.Count);
            if(i < data.Count)
            {
                SetItem(elements[i], data[i]);
            }
        }
        SetLayout();
        scroll.ResetPosition();
    }
    /// <summary>
    /// Computes world-space trigger lines from the panel sides relative to the root: moveUpBase
    /// starts from sides[1] and moveDownBase from sides[3], each moved inward by the transformed
    /// grid height / 1.5. The root lookup runs once and is cached in myMain.
    /// </summary>
    void SetThresholds()
    {
        
        if(myMain == null)
        {
            myMain = UIElements.UIRoot.Find("UI").Find(OrientationManager.GetOrientationFromLayer(this.gameObject.layer));
        }
        Transform t = myMain;
        Vector3[] sides = swp.GetSides(t);

        // Orientation comes from the cached root's layer, so ElementPosition and both move checks
        // switch axis with it.
        portrait = myMain.gameObject.layer == OrientationManager.PortraitLayer;
        if(portrait)
        {
            moveUpBase = t.TransformPoint(sides[1]).y - t.TransformPoint(0f,gridHeight, 0f).y/1.5f;
            moveDownBase = t.TransformPoint(sides[3]).y; 
            moveDownBase = moveDownBase + t.TransformPoint(0f,gridHeight, 0f).y/1.5f;
        }
        else if(OrientationManager.InternalOrientation == DeviceOrientation.LandscapeLeft)
        {
            moveUpBase = t.TransformPoint(sides[1]).x - t.TransformPoint(gridHeight,0f, 0f).y/1.5f;
            moveDownBase = t.TransformPoint(sides[3]).x; 
            moveDownBase = moveDownBase + t.TransformPoint(gridHeight,0, 0f).y/1.5f;
        }
        else
        {
            moveUpBase = t.TransformPoint(sides[1]).x - t.TransformPoint(gridHeight,0f, 0f).y/1.5f;
            moveDownBase = t.TransformPoint(sides[3]).x; 
            moveDownBase = moveDownBase + t.TransformPoint(gridHeight,0, 0f).y/1.5f;
        }
    }

    public virtual void SetLayout()
    {
    }
    public virtual void SetItem(Transform t, T o)
    {
    }

    /// <summary>
    /// Returns the coordinate along the scroll axis, which the move checks compare against the
    /// thresholds.
    /// </summary>
    float ElementPosition(Transform element)
    {
        if(portrait)
        {
            return element.position.y;
        }
        return element.position.x;
    }
    /// <summary>
    /// True when data exists past the last shown index and the probe element has crossed
    /// moveUpBase. The probe is elements[movingElements+2] when the pool is big enough, else
    /// elements[movingElements]. The crossing direction flips with orientation; e.g. with
    /// movingElements 5 and 10 children, the probe is elements[7].
    /// </summary>
    bool HaveToMoveDown
    {
        get
        {
            
            if(portrait)
            {
                if(elements.Count > movingElements+2)
                {
                    return int.Parse(elements[availableElements - 1].name) < data.Count - 1 && ElementPosition(elements[movingElements + 2]) > moveUpBase;
                }
                return int.Parse(elements[availableElements - 1].name) < data.Count - 1 && ElementPosition(elements[movingElements]) > moveUpBase;
            }
            else if(DeviceOrientation.LandscapeLeft == OrientationManager.InternalOrientation)
            {
                if(elements.Count > movingElements+2)
                {
                    return int.Parse(elements[availableElements - 1].name) < data.Count - 1 && ElementPosition(elements[movingElements+2]) < moveUpBase;
                }
                return int.Parse(elements[availableElements - 1].name) < data.Count - 1 && ElementPosition(elements[movingElements]) < moveUpBase;
            }
            else if(DeviceOrientation.LandscapeRight == OrientationManager.InternalOrientation)
            {
                if(elements.Count > movingElements+2)
                {
                    return int.Parse(elements[availableElements - 1].name) < data.Count - 1 && ElementPosition(elements[movingElements+2]) > moveUpBase;
                }
                return int.Parse(elements[availableElements - 1].name) < data.Count - 1 && ElementPosition(elements[movingElements]) > moveUpBase;
            }

            return false;
        }
    }
    
    /// <summary>
    /// Mirror of HaveToMoveDown: it requires elements[0] to show an index above 0 and probes
    /// elements[availableElements-1-movingElements-2] against moveDownBase. With 10 children and
    /// movingElements 5, that is elements[2].
    /// </summary>
    bool HaveToMoveUp
    {
        get
        {
            if(portrait)
            {

                int movingElement = availableElements - 1 - movingElements - 2;
                if(elements.Count > movingElement && movingElement >=0)
                {
                    return int.Parse(elements[0].name) > 0 && ElementPosition(elements[movingElement]) < moveDownBase;
                }
                return int.Parse(elements[0].name) > 0 && ElementPosition(elements[movingElement+2]) < moveDownBase;
            }
            else if(DeviceOrientation.LandscapeLeft == OrientationManager.InternalOrientation)
            {
                int movingElement = availableElements - 1 - movingElements - 2;
                if(elements.Count > movingElement && movingElement >=0)
                {
                    return int.Parse(elements[0].name) > 0 && ElementPosition(elements[movingElement]) > moveDownBase;
                }
                return int.Parse(elements[0].name) > 0 && ElementPosition(elements[movingElement+2]) > moveDownBase;
            }
            else if(DeviceOrientation.LandscapeRight == OrientationManager.InternalOrientation)
            {
                int movingElement = availableElements - 1 - movingElements - 2;
                if(elements.Count > movingElement && movingElement >= 0)
                {
                    return int.Parse(elements[0].name) > 0 && ElementPosition(elements[movingElement]) < moveDownBase;
                }
                return int.Parse(elements[0].name) > 0 && ElementPosition(elements[movingElement + 2]) < moveDownBase;
            }
            return false;
        }
    }
   
    /// <summary>
    /// Thresholds are recomputed on each drag, so an orientation change since the last drag is
    /// picked up. A positive delta.y tries to bring in later items and a negative one earlier
    /// items.
    /// </summary>
    void OnDrag(Vector2 delta)
    {
        if(Updating || data == null || data.Count == 0)
            return;

        SetThresholds();

        if(delta.y > 0 && HaveToMoveDown)
        {
            MoveDown();
        }
        else if(delta.y < 0 && HaveToMoveUp)
        {
            MoveUp();
        }
    }
   
      
    /// <summary>
    /// Rebinds a batch of elements to the indices that follow the highest shown one.
    /// </summary>
    void MoveDown()
    {
        Updating = true;
        int maxIndex = int.MinValue;
        
        List<Transform> movingElementsIndex = new List<Transform>();
        
        // First pass takes every inactive element as free and finds the highest index among the
        // active ones.
        for(int i = availableElements-1; i >= 0; i--)
        {      
            if(!elements[i].gameObject.activeSelf)
            {
                movingElementsIndex.AddOnce(elements[i]);
            }
            else
            {
                int curred = int.Parse(elements[i].name);
                if(curred > maxIndex)
                {
                    maxIndex = curred;
                }
            }
        }
        
        // Tops the batch up to movingElements from the front of the sorted list, which holds the
        // lowest shown indices.
        for(int i = 0; i < availableElements && movingElementsIndex.Count <movingElements; i++)
        {
            movingElementsIndex.AddOnce(elements[i]);
        }
        
        // Example: indices 0..9 are shown, movingElements is 5 and there are 20 items, so elements
        // 0..4 become 10..14. Once maxIndex reaches data.Count, the remaining batch elements are
        // hidden instead.
        maxIndex++;
        for(int i = 0; i < movingElementsIndex.Count; i++)
        {
            if(data.Count > maxIndex)
            {
                movingElementsIndex[i].name = maxIndex.ToString(ZEROS);
                movingElementsIndex[i].gameObject.SetActive(true);
                SetItem(movingElementsIndex[i], data[maxIndex]);
            }
            else
            {
                movingElementsIndex[i].gameObject.SetActive(false);
            }
            maxIndex++;
        }

        // Re-sorting by the new names restores the order that HaveToMoveDown and HaveToMoveUp
        // index into.
        elements = elements.OrderBy(x=>int.Parse(x.name)).ToList();
        SetLayout();
        
        Updating = false;
    }     

    /// <summary>
    /// Rebinds a batch to the indices before the lowest shown one, taking free elements first and
    /// then the highest-indexed ones from the back of the list.
    /// </summary>
    void MoveUp()
    {
        Updating = true;
        int minIndex = int.MaxValue;
        
        List<Transform> movingElementsIndex = new List<Transform>();
        
        for(int i = availableElements-1; i >= 0; i--)
        {  
            if(!elements[i].gameObject.activeSelf)
            {
                movingElementsIndex.Add(elements[i]);
            }
            else
            {
                int curred = int.Parse(elements[i].name);
                if(curred < minIndex)
                {
                    minIndex = curred;
                }
            }
        }
        
        for(int i = availableElements-1; i >= 0 && movingElementsIndex.Count < movingElements; i--)
        {
            movingElementsIndex.AddOnce(elements[i]);
        }
        
        // Example: indices 10..19 are shown and movingElements is 5, so the elements holding
        // 19..15 become 9..5. Indices below 0 hide the element.
        minIndex--;
        for(int i = 0; i < movingElementsIndex.Count; i++)
        {

            if(minIndex >= 0)
            {
                movingElementsIndex[i].name = minIndex.ToString(ZEROS);
                movingElementsIndex[i].gameObject.SetActive(true);
                SetItem(movingElementsIndex[i], data[minIndex]);
            }
            else
            {
                movingElementsIndex[i].gameObject.SetActive(false);
            }
            minIndex--;
        }

        elements = elements.OrderBy(x=>int.Parse(x.name)).ToList();
        SetLayout();
        
        Updating = false;
    }
}
