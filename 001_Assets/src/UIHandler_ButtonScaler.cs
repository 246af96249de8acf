using Priralin;
using UnityEngine;

// On a button: shrinks its DrawCall to smallScale while pressed, pops it to largeScale on a click, and eases back to 1
public class UIHandler_ButtonScaler : UIControlHandler {
	public float smallScale = 0.9f;
	public float largeScale = 1.1f;

	private float scale = 1.0f;

	public UIHandler_ButtonScaler() {}

	public override void OnClick() {
		scale = largeScale;
	}

	public override bool Update() {
		UIControl_Button button = owner as UIControl_Button;
		UIControl_DrawCall drawCall = owner.FindParent<UIControl_DrawCall>();
		if (button == null || drawCall == null) {
			return true;
		}

		float target = button.IsPressed() ? smallScale : 1.0f;
		if (Mathf.Abs(scale - target) > 0.001f) {
			scale += (target - scale) * 0.3f;
			drawCall.GetGameObject().transform.localScale = new Vector3(scale, scale, 1.0f);
		}
		return true;
	}
}
