/*
 * Decides, per drag gesture, which scroll view moves. The first delta of a drag picks an axis, and
 * OnCenter keeps enabled only the inner view whose child is centered, pairing objects[i] with
 * drags[i] by child index. Three frames after a drag ends, mainDrag and centering come back unless
 * a new drag has begun.
 */
using System.Collections;
using UnityEngine;

public class StatsDragManager : MonoBehaviour
{
    public UIDragScrollView mainDrag;

    public UICenterOnChild center;

    public UIDragScrollView[] drags;

    GameObject[] objects;

    bool setDrag;

    void Start()
    {
        objects = new GameObject[drags.Length];

        Transform td = center.transform;
        for (int i = 0; i < td.childCount; i++)
        {
            objects[i] = td.GetChild(i).gameObject;
        }

        center.onCenter += OnCenter;
    }

    void OnCenter(GameObject centered)
    {
        for (int i = 0; i < objects.Length; i++)
        {
            drags[i].enabled = (centered == objects[i]);
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (!setDrag)
        {
            setDrag = true;

            // A mostly vertical delta disables mainDrag and centering; a mostly horizontal one
            // enables them and disables every inner view. Equal magnitudes change nothing, yet the
            // axis stays locked until OnDragEnd.
            if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
            {
                mainDrag.enabled = false;
                center.enabled = false;
            }
            else if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            {
                mainDrag.enabled = true;
                center.enabled = true;

                for (int i = 0; i < objects.Length; i++)
                {
                    drags[i].enabled = false;
                }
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

		// this == null is Unity's check for a destroyed component; setDrag being true means a new
		// drag has already chosen its axis.
		if (this == null || setDrag)
		{
            yield break;
		}

        mainDrag.enabled = true;
        center.enabled = true;
    }
}
