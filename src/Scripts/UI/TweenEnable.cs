/*
 * Sets this object active to from when the tween factor is exactly 0 and to the to value when it
 * is exactly 1; factors in between change nothing.
 */
using UnityEngine;

public class TweenEnable : UITweener
{
    GameObject gO;
    public bool from = true;
    public bool to;

    void Awake()
    {
        this.gO = base.gameObject;
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (this.gO != null)
        {
            if (factor == 0f)
            {
                this.gO.SetActive(this.from);
            }
            else if (factor == 1f)
            {
                this.gO.SetActive(this.to);
            }
        }
    }
}
