/*
 * Pulses the nearest draw call's unique material between 70% and 100% grey once per second, until
 * RemoveSelf sets it back to white.
 */
using Priralin;
using UnityEngine;

public class UIHandler_ItemSelectedColorAnim : UIControlHandler
{
	bool			removeSelf;
	float			timer;

	private UIControl_DrawCall GetDrawCall() {
		if (owner is UIControl_DrawCall) {
			return owner as UIControl_DrawCall;
		} else {
			return owner.FindParent<UIControl_DrawCall>();
		}
	}

	public override bool Update () {
		if (removeSelf) {
			return false;
		}

		timer = (timer + Time.deltaTime) % 1.0f;

		// Triangle wave: timer 0 gives 0.7 and timer 0.5 gives 1.0.
		float k = 0.7f + ((1.0f - Mathf.Abs(timer - 0.5f) / 0.5f) * 0.3f);

		GetDrawCall().uniqueMaterial.color = new Color(k, k, k, 1);

		return true;
	}

	public void RemoveSelf() {
		// The flag makes the next update return false.
		GetDrawCall().uniqueMaterial.color = Color.white;
		removeSelf = true;
	}
}
