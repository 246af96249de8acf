/*
 * Per-frame handlers for UI draw calls. UIHandler_Rotator spins the owner's draw call, or the
 * nearest draw-call parent. UIHandler_ScaleDownAndDie waits a number of updates, shrinks every
 * draw call under its container to zero over totalTime, and then detaches the owner from its
 * parent. The Slow and Slower subclasses change only the initial wait.
 */
using Priralin;
using System.Collections.Generic;
using UnityEngine;

public class UIHandler_Rotator : UIControlHandler
{
    private UIControl_DrawCall drawCall;

    public float speed = 100f;

    public Vector3 axis = Vector3.back;

    public override bool Update()
    {
        // The draw call is looked up lazily; if none is found, the lookup is retried on the next
        // update.
        if (this.drawCall == null)
        {
            if (base.owner is UIControl_DrawCall)
            {
                this.drawCall = (base.owner as UIControl_DrawCall);
            }
            else
            {
                this.drawCall = base.owner.FindParent<UIControl_DrawCall>(null);
            }
        }
        if (this.drawCall != null && this.drawCall.GetGameObject() != null)
        {
            // Turns a fixed 2 degrees per update about axis, so the turning rate follows the frame
            // rate.
            this.drawCall.GetGameObject().transform.Rotate(this.axis, 2f);
        }
        return base.Update();
    }
}

public class UIHandler_ScaleDownAndDie : UIControlHandler
{
    private List<UIControl_DrawCall> drawCalls;

    public float totalTime = 0.2f;

    /// <summary>
    /// Counts down by one per update before shrinking starts, so a value of 15 delays the start to
    /// the 16th update.
    /// </summary>
    public int waitFrames;

    protected float timer;

    public override bool Update()
    {
        if (this.waitFrames > 0)
        {
            this.waitFrames--;
            return true;
        }
        // Draw calls are gathered once. A non-container owner leaves the list null and dies at
        // once, and an empty list dies immediately.
        if (this.drawCalls == null)
        {
            UIControl_Container container = base.owner as UIControl_Container;
            if (container != null)
            {
                this.drawCalls = container.FindControls<UIControl_DrawCall>(null, true);
            }
            if (this.drawCalls != null && this.drawCalls.Count == 0)
            {
                this.Die();
                return false;
            }
            this.timer = 0f;
        }
        if (this.drawCalls != null)
        {
            this.timer += Time.unscaledDeltaTime;
            float scale;
            if (this.timer < this.totalTime)
            {
                // The scale shrinks linearly: with totalTime 0.2 and timer 0.05, the scale is
                // 0.75.
                scale = 1f - this.timer / this.totalTime;
            }
            else
            {
                scale = 0f;
            }
            for (int i = 0; i < this.drawCalls.Count; i++)
            {
                UIControl_DrawCall drawCall = this.drawCalls[i];
                this.SetScale(drawCall, scale);
            }
            // Die runs after the zero scale has been applied to every draw call.
            if (scale == 0f)
            {
                this.Die();
            }
        }
        else
        {
            this.Die();
        }
        return true;
    }

    /// <summary>
    /// Children are removed before the owner is detached. Nothing happens if the owner is already
    /// detached.
    /// </summary>
    private void Die()
    {
        if (base.owner != null && base.owner.parent != null)
        {
            if (base.owner is UIControl_Container)
            {
                (base.owner as UIControl_Container).RemoveAll();
            }
            base.owner.parent.Remove(base.owner, true);
        }
    }

    private void SetScale(UIControl_DrawCall drawCall, float scale)
    {
        drawCall.GetGameObject().transform.localScale = new Vector3(scale, scale, scale);
    }
}

public class UIHandler_ScaleDownAndDie_Slow : UIHandler_ScaleDownAndDie
{
    public UIHandler_ScaleDownAndDie_Slow()
    {
        this.waitFrames = 15;
    }
}

public class UIHandler_ScaleDownAndDie_Slower : UIHandler_ScaleDownAndDie
{
    public UIHandler_ScaleDownAndDie_Slower()
    {
        this.waitFrames = 120;
    }
}
