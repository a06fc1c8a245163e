/*
 * Enables this object's collider whenever the tween factor is above zero and disables it at
 * exactly zero.
 */
using UnityEngine;

public class TweenCollider : UITweener
{
    Collider component;

    void Awake()
    {
        this.component = base.GetComponent<Collider>();
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (this.component != null)
        {
            this.component.enabled = factor > 0f;
        }
    }
}
