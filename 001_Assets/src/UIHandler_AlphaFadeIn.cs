using System.Collections.Generic;
using Priralin;
using UnityEngine;

// Fades the DrawCalls of the owner's subtree from transparent to opaque after delay (the reverse of UIHandler_FadeOutSubtreeAndDie)
public class UIHandler_AlphaFadeIn : UIControlHandler {
	public float								totalTime = 0.2f;
	public float								delay = 0;
	protected float								timer = 0;

	private List<UIControl_DrawCall>			drawCalls;

	public UIHandler_AlphaFadeIn() {}

	public override bool Update() {
		if (drawCalls == null) {
			UIControl_Container container = owner as UIControl_Container;
			drawCalls = (container != null) ? container.FindControls<UIControl_DrawCall>() : new List<UIControl_DrawCall>();
		}

		float alpha = Mathf.Clamp01((timer - delay) / totalTime);
		timer += Time.deltaTime;

		for (int i = 0; i < drawCalls.Count; i++) {
			Color c = drawCalls[i].uniqueMaterial.color;
			c.a = alpha;
			drawCalls[i].uniqueMaterial.color = c;
		}

		return alpha < 1.0f;
	}
}
