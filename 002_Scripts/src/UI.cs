using UnityEngine;

namespace Priralin {
// Root of the control tree: screen-sized, reads the pointer (first touch, else the left mouse button) once a frame
// for the controls below it, and keeps the highest interactionPriority of the controls that updated, which
// CanInteract() compares against in the next frame (a modal popup outranks the screen behind it).
public class UI : UIControl_Container {

	// Pointer in UI coordinates (origin top-left, y down)
	public static Vector2 pointerPosition;
	public static bool pointerHeld;
	public static bool pointerPressed;
	public static bool pointerReleased;

	private int _currentInteractionPriority = 0;
	private int nextInteractionPriority = 0;


	public UI() {
		SetInfo(new UIControlInfo());
		Redimension();
	}


	public int currentInteractionPriority {
		get { return _currentInteractionPriority; }
	}


	public void UpdateCurrentInteractionPriority(int priority) {
		if (priority > nextInteractionPriority)
			nextInteractionPriority = priority;
	}


	public override void Redimension() {
		dimensions = new Rect(0, 0, Screen.width, Screen.height);
	}


	public override void Update() {
		ReadPointer();

		// A screen size change re-runs size, position and pack for the whole tree.
		if (width != Screen.width || height != Screen.height)
			Realign();

		// The priority is reset before the controls update and published after. During this frame,
		// CanInteract therefore compares against last frame's highest priority.
		nextInteractionPriority = 0;
		base.Update();
		_currentInteractionPriority = nextInteractionPriority;
	}


	private static void ReadPointer() {
		bool held;
		Vector2 screenPosition;

		if (Input.touchCount > 0) {
			Touch touch = Input.GetTouch(0);
			// Every phase except Ended and Canceled counts as held, including Began.
			held = (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled);
			screenPosition = touch.position;
		}
		else {
			held = Input.GetMouseButton(0);
			screenPosition = Input.mousePosition;
		}

		// Both edges are derived from last frame's held state, so each is true for exactly one
		// frame.
		pointerPressed = held && !pointerHeld;
		pointerReleased = !held && pointerHeld;
		pointerHeld = held;
		// Unity screen y points up, so it is flipped to the UI's y-down coordinates.
		pointerPosition = new Vector2(screenPosition.x, Screen.height - screenPosition.y);
	}
}
}
