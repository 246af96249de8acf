/*
 * Fades a draw call's shared material color from flashColor to white over the timer's starting
 * value, and returns false once the timer has run out.
 */
using Priralin;
using UnityEngine;

public class UIHandler_ColorFlashEffect : UIControlHandler {
	public float 		timer = 0.5f;
	public Color		flashColor = Color.blue;

	private UIControl_DrawCall	drawCall;
	private float 				startTime;

	public override bool Update () {
		if (drawCall == null) {
			drawCall = owner as UIControl_DrawCall;
			if (drawCall == null) {
				DEDebug.LogError("Not attached to a drawcall");
				return false;
			}

			// The starting countdown is kept as the divisor: with timer 0.5, a frame with 0.25
			// left gives progress 1 - 0.25/0.5 = 0.5.
			startTime = timer;
		}

		timer -= Time.deltaTime;

		if (drawCall != null) {
			if (timer > 0) {
				SetEffectPercentage(1.0f - timer / startTime);
				return true;
			} else {
				SetEffectPercentage(1.0f);
				return false;
			}
		}

		return true;
	}

	private void SetEffectPercentage(float p) {
		if (drawCall != null) {
			// Linear blend where p 0 gives flashColor and p 1 gives white; alpha blends the same
			// way.
			Color c = flashColor + (Color.white - flashColor) * p;
			drawCall.sharedMaterial.color = new Color(c.r, c.g, c.b, c.a);
		}
	}
}
