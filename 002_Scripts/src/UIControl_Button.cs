using System.Collections.Generic;
using UnityEngine;

namespace Priralin {
// A press that starts inside the button and is released inside it calls OnClick on the button's handlers once.
// Leaving it towards one of info.allowedDragOutDirections ("up,down,left,right") calls OnDragOut instead.
// Hidden, disabled or outranked (CanInteract) buttons take no input. Of the buttons under a press only the topmost one
// keeps it: the one whose DrawCalls' zOffsets add up lowest (RenderZOffsets: the lower, the nearer), then a descendant
// over its ancestors and a later sibling's branch over an earlier one's.
public class UIControl_Button : UIControl_Container {

	private const float autoRepeatDelay = 0.5f;
	private const float autoRepeatInterval = 0.1f;

	public bool enabled = true;

	private bool pressed = false;
	private bool clicked = false;
	private bool repeated = false;
	private bool autoRepeatCancelled = false;
	private float autoRepeatTimer = 0.0f;
	private Vector2 pressPosition;

	private static UIControl_Button topmostPressed;
	private static int topmostPressedFrame = -1;


	public bool IsPressed() {
		return pressed;
	}


	// True from the frame of the click until the button's next update
	public bool Clicked() {
		return clicked;
	}


	public void CancelAutoRepeat() {
		autoRepeatCancelled = true;
	}


	public override void Update() {
		base.Update();
		clicked = false;

		if (!enabled || !BranchVisible() || !CanInteract()) {
			pressed = false;
			return;
		}

		Rect r = ComputeScreenRect();
		Vector2 p = UI.pointerPosition;

		if (UI.pointerPressed && r.Contains(p)) {
			pressed = true;
			pressPosition = p;
			repeated = false;
			autoRepeatCancelled = false;
			autoRepeatTimer = 0.0f;
			// The first button pressed in a frame claims the press. A later one takes it only when
			// drawn over the holder, and an outranked button drops its press at the latest on its
			// next update.
			if (topmostPressedFrame != Time.frameCount || IsAbove(this, topmostPressed)) {
				topmostPressed = this;
				topmostPressedFrame = Time.frameCount;
			}
		}

		if (!pressed)
			return;

		if (topmostPressed != this) {
			pressed = false;
			return;
		}

		if (!UI.pointerHeld) {
			pressed = false;
			// Once auto-repeat has fired, releasing the press adds no extra click.
			if (!repeated && r.Contains(p))
				Click();
		}
		else if (IsDragOut(r, p)) {
			pressed = false;
			for (int i = 0; handlers != null && i < handlers.Count; i++)
				handlers[i].OnDragOut();
		}
		else if (FindParent<UIControl_ScrollPane>() != null && (p - pressPosition).magnitude > UIControl_ScrollPane.dragTolerance) {
			// The press became a scroll
			pressed = false;
		}
		else if (info.autoRepeat && !autoRepeatCancelled && r.Contains(p)) {
			autoRepeatTimer += Time.deltaTime;
			if (autoRepeatTimer >= autoRepeatDelay) {
				// Subtracting the interval keeps the leftover time, so after the first repeat the
				// timer restarts at 0.4. Clicks fire at 0.5 s, 0.6 s, 0.7 s and so on.
				autoRepeatTimer -= autoRepeatInterval;
				repeated = true;
				Click();
			}
		}
	}


	// True when a is drawn over b
	private static bool IsAbove(UIControl a, UIControl b) {
		float depthA = Depth(a), depthB = Depth(b);
		if (depthA != depthB)
			return depthA < depthB;

		List<UIControl> pathA = PathFromRoot(a), pathB = PathFromRoot(b);
		int i = 0;
		while (i < pathA.Count && i < pathB.Count && pathA[i] == pathB[i])
			i++;
		// If one path is a prefix of the other, the descendant counts as above its ancestor, and a
		// equal to b counts as above. Separate roots (i == 0) give false.
		if (i == pathA.Count || i == pathB.Count || i == 0)
			return i == pathB.Count;

		// The paths first differ below a shared parent, and the child that comes later in that
		// parent's list is drawn over the earlier one.
		UIControl_Container parent = pathA[i - 1] as UIControl_Container;
		for (int k = 0; k < parent.ChildCount(); k++) {
			if (parent.GetChildByIndex(k) == pathB[i])
				return true;
			if (parent.GetChildByIndex(k) == pathA[i])
				return false;
		}
		return true;
	}


	/// <summary>
	/// This includes c itself if c is a DrawCall.
	/// </summary>
	private static float Depth(UIControl c) {
		float depth = 0.0f;
		for (; c != null; c = c.parent) {
			if (c is UIControl_DrawCall)
				depth += c.info.zOffset;
		}
		return depth;
	}


	private static List<UIControl> PathFromRoot(UIControl c) {
		List<UIControl> path = new List<UIControl>();
		for (; c != null; c = c.parent)
			path.Insert(0, c);
		return path;
	}


	private bool IsDragOut(Rect r, Vector2 p) {
		string allowed = info.allowedDragOutDirections;
		if (allowed == null || r.Contains(p))
			return false;

		// Vertical exits win over horizontal ones, so a diagonal exit counts as up or down. "up"
		// means above yMin because y grows downward. The check is a substring match on the list.
		string direction = (p.y < r.yMin) ? "up" : (p.y > r.yMax) ? "down" : (p.x < r.xMin) ? "left" : "right";
		return allowed.Contains(direction);
	}


	private void Click() {
		clicked = true;
		for (int i = 0; handlers != null && i < handlers.Count; i++)
			handlers[i].OnClick();
	}
}
}
