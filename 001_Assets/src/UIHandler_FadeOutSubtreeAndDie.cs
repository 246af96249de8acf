/*
 * After an optional delay in frames, fades every draw call under the owner container to zero alpha
 * over totalTime seconds. It then clears the owner's children, detaches the owner and calls
 * onRemoved. Draw calls are collected once on the first update after the delay, and alpha is only
 * ever lowered.
 */
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class UIHandler_FadeOutSubtreeAndDie : UIControlHandler {
	public float								totalTime = 0.2f;
	/// <summary>
	/// Protected so subclasses can hold back the fade by resetting it.
	/// </summary>
	protected float								timer = 0;
	/// <summary>
	/// Frames to skip before the fade starts; one is used up per update.
	/// </summary>
	public int									waitFrames = 0;
	public UIButtonClickHandler_Delegate.OnClickHandlerDelegate 		onRemoved;

	private List<UIControl_DrawCall>			drawCalls;

	public override bool Update() {
		if (waitFrames > 0) {
			waitFrames--;
			return true;
		}

		if (drawCalls == null) {
			UIControl_Container container = owner as UIControl_Container;
			if (container != null) {
				drawCalls = container.FindControls<UIControl_DrawCall>();
			}
			// With no draw calls, the subtree is removed at once.
			if (drawCalls.Count == 0) {
				Die();
				return false;
			}
			timer = 0;
		}

		if (drawCalls != null) {
			timer += Time.deltaTime;
			float remainingAlpha = 0.0f;
			if (timer < totalTime) {
				// For example, totalTime 0.2 and timer 0.05 give alpha 0.75; at 0.2 or later,
				// alpha is 0.
				remainingAlpha = 1.0f - (timer / totalTime);  
			} else {
				remainingAlpha = 0;
			}
		
			for (int i = 0; i < drawCalls.Count; i++) {
				UIControl_DrawCall drawCall = drawCalls[i];
				SetMaxAlpha(drawCall, remainingAlpha);
			}

			// Alpha is exactly zero only in the else branch, so removal happens on the first frame
			// the timer reaches totalTime.
			if (remainingAlpha == 0) {
				Die();
			}
		} else {
			Die();
		}

		return true;
	}

	private void Die() {
		if (owner != null && owner.parent != null) {
			// Children are removed before the owner leaves its parent, and onRemoved runs only
			// when there was a parent to leave.
			if (owner as UIControl_Container != null) {
				(owner as UIControl_Container).RemoveAll();
			}
			owner.parent.Remove(owner);
			if (onRemoved != null) {
				onRemoved();
			}
		}
	}

	private void SetMaxAlpha(UIControl_DrawCall drawCall, float alpha) {
		if (drawCall.uniqueMaterial != null) {
			Color c = drawCall.uniqueMaterial.color;
			// Only lowers alpha, so a draw call that is already more transparent keeps its own
			// value; draw calls without a unique material are skipped.
			if (c.a > alpha) {
				c.a = alpha;
			}
			drawCall.uniqueMaterial.color = c;
		}
	}
}
