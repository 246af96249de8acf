/*
 * Pulses the owner's game object scale up and back down over totalTime in unscaled time. It then
 * restores scale 1 and returns false so its owner drops it. Reset restarts the pulse.
 */
using UnityEngine;

public class RenderObjectHandler_QuickScale : RenderObjectHandler {

	private float timer = 0f;
	public float totalTime = .25f;
	public float growBy = .2f;

	public void Reset()
	{
		timer = 0f;
	}
	
	public override bool Update()
	{
		Priralin.UIControl_DrawCall drawCall = owner.GetDrawCall();
		
		if (drawCall != null)
		{		
			timer += Time.unscaledDeltaTime;
			
			if (timer < totalTime)
			{			
				// Example: with totalTime 0.1 and growBy 0.1, the scale is 1.1 at 0.05 seconds and
				// 1.0 at 0 and at 0.1.
				float t = 1f + (1f - (Mathf.Abs(timer - (totalTime/2f)) / (totalTime/2f))) * growBy;	
				drawCall.GetGameObject().transform.localScale = new Vector3(t, t, t);
				return true;
			}
			else 
			{
				drawCall.GetGameObject().transform.localScale = Vector3.one;
				return false;
			}
		}
		// Without a draw call the timer does not advance and the handler stays.
		return true;
	}
}
