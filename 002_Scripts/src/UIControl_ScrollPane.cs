using UnityEngine;

namespace Priralin {
// Dragging inside the pane moves its children (along info.axis, within the extent of the children and theirs); after release
// they glide on, slowed by info.momentumFactor each frame. Realigning puts the children back and starts a new state.
public class UIControl_ScrollPane : UIControl_Container {

	public class UIScrollPaneState {
		public Vector2 allAppliedTranslation = Vector2.zero;
		public UIAxis allowedMovement = UIAxis.both;
	}

	// A drag moves nothing (and a pressed button stays pressed) until the pointer has moved this far
	public const float dragTolerance = 10.0f;

	public UIScrollPaneState scrollPaneState = new UIScrollPaneState();

	private bool dragging = false;
	private Vector2 lastPointerPosition;
	private Vector2 velocity;
	private Vector2 toleranceCumulative;
	private bool toleranceExceeded;


	// Holds the movement back until it adds up to dragTolerance, then lets it through; a still frame restarts the count
	public static Vector2 ComputeTranslationWithTolerance(Vector2 delta, ref Vector2 cumulative, ref bool exceeded) {
		// A still frame also clears exceeded, so a drag that pauses must pass the tolerance again.
		if (delta == Vector2.zero) {
			cumulative = Vector2.zero;
			exceeded = false;
			return Vector2.zero;
		}

		if (exceeded)
			return delta;

		cumulative += delta;
		if (cumulative.magnitude <= dragTolerance)
			return Vector2.zero;

		// Movement held back is released at once. Deltas of 4, 4 and 4 give 0, 0, then 12.
		exceeded = true;
		return cumulative;
	}


	public void ScrollChildren(Vector2 translation) {
		for (int i = 0; i < children.Count; i++)
			children[i].position = children[i].position + translation;

		// Only positions move. allAppliedTranslation keeps the sum until Pack starts a new state.
		scrollPaneState.allAppliedTranslation += translation;
	}


	public override void Pack() {
		base.Pack();

		// Any other axis value, null included, leaves movement on both axes.
		scrollPaneState = new UIScrollPaneState();
		if (info.axis == "horizontal" || info.axis == "x")
			scrollPaneState.allowedMovement = UIAxis.horizontal;
		else if (info.axis == "vertical" || info.axis == "y")
			scrollPaneState.allowedMovement = UIAxis.vertical;

		velocity = Vector2.zero;
	}


	public override void Update() {
		base.Update();

		// A press inside the visible, interactable pane starts a drag. An invalid axis never
		// starts one.
		if (UI.pointerPressed && scrollPaneState.allowedMovement != UIAxis.invalid && BranchVisible() && CanInteract()
		    && ComputeScreenRect().Contains(UI.pointerPosition)) {
			dragging = true;
			lastPointerPosition = UI.pointerPosition;
			toleranceCumulative = Vector2.zero;
			toleranceExceeded = false;
		}

		// On release, the last frame's velocity is kept and carries on as momentum.
		if (dragging && !UI.pointerHeld)
			dragging = false;

		if (dragging) {
			velocity = ComputeTranslationWithTolerance(UI.pointerPosition - lastPointerPosition, ref toleranceCumulative, ref toleranceExceeded);
			lastPointerPosition = UI.pointerPosition;
		}
		else {
			velocity *= info.momentumFactor;
		}

		Vector2 translation = ConstrainTranslation(velocity);
		// Below 0.01 units a frame (0.0001 squared), nothing moves, and once released the glide
		// ends.
		if (translation.sqrMagnitude > 0.0001f)
			ScrollChildren(translation);
		else if (!dragging)
			velocity = Vector2.zero;
	}


	private Vector2 ConstrainTranslation(Vector2 t) {
		UIAxis axis = scrollPaneState.allowedMovement;
		if (axis == UIAxis.invalid || children.Count == 0)
			return Vector2.zero;

		float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
		// The children and their own children (a grid's cells may reach past the grid)
		for (int i = 0; i < children.Count; i++) {
			UIControl_Container c = children[i] as UIControl_Container;
			// k = -1 is the child itself. k >= 0 are its children, shifted by its position into
			// the pane's space.
			for (int k = -1; k < ((c != null) ? c.ChildCount() : 0); k++) {
				Rect r = (k < 0) ? children[i].dimensions : c.GetChildByIndex(k).dimensions;
				if (k >= 0)
					r = new Rect(r.x + c.position.x, r.y + c.position.y, r.width, r.height);
				xMin = Mathf.Min(xMin, r.xMin);
				yMin = Mathf.Min(yMin, r.yMin);
				xMax = Mathf.Max(xMax, r.xMax);
				yMax = Mathf.Max(yMax, r.yMax);
			}
		}

		// The extents are taken from where the content sits now, so the clamp limits only further
		// movement.
		t.x = (axis == UIAxis.vertical) ? 0.0f : ClampToExtent(t.x, xMin, xMax, width);
		t.y = (axis == UIAxis.horizontal) ? 0.0f : ClampToExtent(t.y, yMin, yMax, height);
		return t;
	}


	// Content may not be pulled past either edge of the pane; content smaller than the pane stays put
	private static float ClampToExtent(float t, float contentMin, float contentMax, float paneSize) {
		// With a pane of 100, content 0..300 gives t in [-200, 0], content -50..250 gives [-150,
		// 50], and content 0..80 gives [0, 0].
		return Mathf.Clamp(t, Mathf.Min(0.0f, paneSize - contentMax), Mathf.Max(0.0f, -contentMin));
	}
}
}
