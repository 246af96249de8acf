using UnityEngine;

namespace Priralin {
// A press that starts inside the button and is released inside it calls OnClick on the button's handlers once.
// Leaving it towards one of info.allowedDragOutDirections ("up,down,left,right") calls OnDragOut instead.
// Hidden, disabled or outranked (CanInteract) buttons take no input.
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
		}

		if (!pressed)
			return;

		if (!UI.pointerHeld) {
			pressed = false;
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
				autoRepeatTimer -= autoRepeatInterval;
				repeated = true;
				Click();
			}
		}
	}


	private bool IsDragOut(Rect r, Vector2 p) {
		string allowed = info.allowedDragOutDirections;
		if (allowed == null || r.Contains(p))
			return false;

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
