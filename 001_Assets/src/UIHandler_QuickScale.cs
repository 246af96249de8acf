/*
 * Pulses the nearest draw call's game object scale from 1 up to 1.2 and back over 0.25 seconds,
 * then sets it to exactly 1 and returns false. Reset sets the timer back to zero.
 */
using Priralin;
using UnityEngine;

public class UIHandler_QuickScale : UIControlHandler {
	const float	totalTime = 0.25f;

	private UIControl_DrawCall		drawCall;
	private float					timer = 0;

	public UIHandler_QuickScale() {}

	public void Reset() {
		timer = 0;
	}

	public override bool Update() {
		if (drawCall == null) {
			if (owner is UIControl_DrawCall) {
				drawCall = owner as UIControl_DrawCall;
			} else {
				drawCall = owner.FindParent<UIControl_DrawCall>();
			}
		}

		if (drawCall != null) {
			timer += Time.deltaTime;

			if (timer < totalTime) {
				// At timer 0.125, the midpoint, p is 1.2; at timer 0 it is 1.0.
				float p = 1.0f + ((1.0f - Mathf.Abs(timer - totalTime / 2.0f) / (totalTime / 2.0f)) * 0.2f);
				drawCall.GetGameObject().transform.localScale = new Vector3(p, p, p);
				return true;
			} else {
				drawCall.GetGameObject().transform.localScale = Vector3.one;
				return false;
			}
		}

		return true;
	}
}
