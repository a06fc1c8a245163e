/*
 * Keeps this object's Collider2D enabled for any tween factor above zero, such as 0.01, and
 * disables it only at exactly zero.
 */
using UnityEngine;

public class TweenCollider2D : UITweener
{
    Collider2D component;

    void Awake()
    {
        this.component = base.GetComponent<Collider2D>();
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (this.component != null)
        {
            this.component.enabled = factor > 0f;
        }
    }
}
