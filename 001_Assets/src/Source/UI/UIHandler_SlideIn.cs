/*
 * Slides a draw call into place by writing a horizontal percentage offset each update. The
 * animation uses the owner itself if it is a draw call, otherwise its nearest parent draw call. It
 * keeps waiting while no draw call is found and finishes when totalTime has passed.
 */
using UnityEngine;
using Priralin;
 
public class UIHandler_SlideIn : UIControlHandler
{
	private UIControl_DrawCall drawCall;
	private float timer = 0f;
	protected float totalTime = 0.15f;

	public UIHandler_SlideIn() {}

	public override bool Update ()
	{
	    if (drawCall == null)
	    {
	        if (owner is UIControl_DrawCall)
	        {
	            drawCall = owner as UIControl_DrawCall;
	        }
	        else
	        {
	            drawCall = owner.FindParent<UIControl_DrawCall>();
	        }
	    }
		if (drawCall != null)
		{
			// Unscaled time keeps the slide moving even when Time.timeScale is 0.
			timer += Time.unscaledDeltaTime;
			if (timer < totalTime)
			{
				SetAnimationPercentage(timer/totalTime);
				return true;
			}
			else
			{
				SetAnimationPercentage(1f);
				return false;
			}
		}
		return true;
	}

	private void SetAnimationPercentage(float t) 
	{
		if (drawCall != null)
		{
			t = DE.SInterpolate(0f, 1f, t);
			// The offset string is "<x>%,0", so only the horizontal offset is animated.
			drawCall.MakeInfoUnique().offset = CalcOffset(t) + "%,0";
			drawCall.SetPositionFromInfo(drawCall.info);
		}
	}

	protected virtual float CalcOffset(float t)
	{
		// This runs from -150 at t=0 to 0 at t=1.
		return (-1f + t) * 150f;
	}
}
