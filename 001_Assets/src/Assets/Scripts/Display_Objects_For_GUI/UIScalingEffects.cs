/*
 * Transform effects timed with unscaled time, so they are unaffected by Time.timeScale. ScaleIn
 * eases its draw call from startScale to endScale, and ScaleUp grows its draw call without end.
 * ScrollInEffect slides a draw call back to its place from one screen height away. ScrollOutAndDie
 * slides its draw call one screen height the other way and then removes the owner. Each one
 * captures its draw call and starting state on its first update.
 */
using Priralin;
using UnityEngine;

public class UIHandler_ScaleIn : UIControlHandler
{
    private UIControl_DrawCall drawCall;

    public float timer;

    public float startScale = 1.5f;

    public float endScale = 1f;

    public float totalTime = 0.25f;

    private void Init()
    {
        this.drawCall = (base.owner as UIControl_DrawCall);
        if (this.drawCall == null)
        {
            DEDebug.LogError("Couldn't find drawcall!");
        }
    }

    public override bool Update()
    {
        // If the owner is not a draw call, Init and its error log repeat on every update, and the
        // timer is reset each time.
        if (this.drawCall == null)
        {
            this.Init();
            this.timer = 0f;
        }
        this.timer += Time.unscaledDeltaTime;
        float progress = Mathf.Clamp01(this.timer / this.totalTime);
        // The square-root curve starts fast and ends slowly. With the defaults (1.5 to 1 over 0.25
        // s), timer 0.0625 gives progress 0.25, sqrt 0.5 and a scale of 1.25.
        float scale = this.startScale + (this.endScale - this.startScale) * Mathf.Sqrt(progress);
        if (this.drawCall != null)
        {
            this.drawCall.GetGameObject().transform.localScale = new Vector3(scale, scale, scale);
        }
        // Returns false once progress reaches 1, at which point the scale equals endScale exactly.
        return progress < 1f;
    }
}

public class UIHandler_ScaleUp : UIControlHandler
{
    private UIControl_DrawCall drawCall;

    public float speed = 2f;

    private void Init()
    {
        this.drawCall = (base.owner as UIControl_DrawCall);
        if (this.drawCall == null)
        {
            DEDebug.LogError("Couldn't find drawcall!");
        }
    }

    public override bool Update()
    {
        if (this.drawCall == null)
        {
            this.Init();
        }
        if (this.drawCall != null)
        {
            // Adds speed × delta to the current x scale and applies it uniformly, so the default
            // speed of 2 grows the draw call by 2 per second. It always returns true.
            float scale = this.drawCall.GetGameObject().transform.localScale.x;
            float scaleStep = Time.unscaledDeltaTime * this.speed;
            scale += scaleStep;
            this.drawCall.GetGameObject().transform.localScale = new Vector3(scale, scale, scale);
        }
        return true;
    }
}

public class UIHandler_ScrollInEffect : UIControlHandler
{
    private const float totalTime = 0.5f;
    private UIControl_DrawCall drawCall;
    private float timer;
    private Vector2 originalPosition;
    private Vector2 initialPosition;

    public override bool Update()
    {
        // A draw call without a game object is discarded, so the search and position capture
        // repeat on later updates.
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
            if (this.drawCall != null && this.drawCall.GetGameObject() == null)
            {
                this.drawCall = null;
            }
            if (this.drawCall != null)
            {
                this.originalPosition = this.drawCall.position;
                // The draw call is moved to the offset start at once, so it never shows a frame at
                // its final place.
                this.initialPosition = this.drawCall.position + new Vector2(0f, (float)Screen.height);
                this.drawCall.position = this.initialPosition;
            }
        }
        if (this.drawCall != null)
        {
            this.timer += Time.unscaledDeltaTime;
            if (this.timer < totalTime)
            {
                // Cubic ease-out: at timer 0.25 of 0.5, remaining is 0.5, so the draw call is 1 −
                // 0.125 = 0.875 of the way home.
                float remaining = 1f - this.timer / totalTime;
                this.SetScrollPercentage(1f - remaining * remaining * remaining);
                return true;
            }
            // Snaps exactly to the original position and returns false.
            this.SetScrollPercentage(1f);
            return false;
        }
        return true;
    }

    private void SetScrollPercentage(float alpha)
    {
        if (this.drawCall != null && this.drawCall.GetGameObject() != null)
        {
            this.drawCall.position = this.initialPosition + (this.originalPosition - this.initialPosition) * alpha;
        }
    }
}

public class UIHandler_ScrollOutAndDie : UIControlHandler
{
    private const float totalTime = 0.35f;
    private UIControl_DrawCall drawCall;
    private float timer;
    private Vector2 targetPosition;
    private Vector2 initialPosition;

    public override bool Update()
    {
        if (this.drawCall == null)
        {
            // The owner itself must be a draw call; otherwise the handler logs an error and
            // returns false.
            this.drawCall = (base.owner as UIControl_DrawCall);
            if (this.drawCall == null)
            {
                DEDebug.LogError("Not attached to a drawcall");
                return false;
            }
            this.timer = 0f;
            this.targetPosition = this.drawCall.position + new Vector2(0f, -(float)Screen.height);
            this.initialPosition = this.drawCall.position;
            this.drawCall.position = this.initialPosition;
        }
        this.timer += Time.unscaledDeltaTime;
        if (this.drawCall != null)
        {
            this.timer += Time.unscaledDeltaTime;
            // Movement is linear with no easing. The position is set exactly to the target before
            // Die removes the owner.
            if (this.timer < totalTime)
            {
                this.SetScrollPercentage(this.timer / totalTime);
                return true;
            }
            this.SetScrollPercentage(1f);
            this.Die();
            return false;
        }
        return true;
    }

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

    private void SetScrollPercentage(float alpha)
    {
        if (this.drawCall != null && this.drawCall.GetGameObject() != null)
        {
            this.drawCall.position = this.initialPosition + (this.targetPosition - this.initialPosition) * alpha;
        }
    }
}
