using Priralin;

// Attached to UI panels: tells the map and structure input that the pointer is on the UI (reset by Game each frame before the UI update)
public class UIHandler_AnyInteraction : UIControlHandler {
	private static bool _check = false;

	public static bool check {
		get { return _check; }
	}

	public static void ResetState() {
		_check = false;
	}

	public UIHandler_AnyInteraction() {}

	public override bool Update() {
		if ((UI.pointerHeld || UI.pointerReleased) && owner.BranchVisible() && owner.ComputeScreenRect().Contains(UI.pointerPosition)) {
			_check = true;
		}
		return true;
	}
}
