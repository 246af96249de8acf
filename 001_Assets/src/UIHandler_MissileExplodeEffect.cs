/*
 * Plays a one-second white flash on the owner draw call, with alpha following a sine arch that
 * peaks at 0.8, then removes the owner.
 */
using Priralin;
using UnityEngine;

public class UIHandler_MissileExplodeEffect : UIControlHandler {
	private UIControl_DrawCall drawCall;
	private float			timer;
	
	public override bool Update () {
		if (drawCall == null) {
			drawCall = owner as UIControl_DrawCall;
			drawCall.FindControl<UIControl_Sprite>().MakeInfoUnique().SetColor(Color.white);
		}

		// Alpha uses the time before this frame's step, and the timer runs on unscaled time; timer
		// 0.5 gives sin(π/2) = 1, times 0.8.
		float alp = Mathf.Sin(timer * Mathf.PI);

		timer += Time.unscaledDeltaTime;

		if (timer >= 1.0f) {
			owner.RemoveFromTree();
		} else {
			drawCall.uniqueMaterial.color = new Color(1, 1, 1, alp * 0.8f);
		}

		return base.Update();
	}
}
