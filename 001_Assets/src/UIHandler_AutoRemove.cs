using Priralin;
using UnityEngine;

// Removes its owner from the tree once timer (seconds) has run out; a timer <= 0 never runs out
public class UIHandler_AutoRemove : UIControlHandler {
	public float timer = 0;

	public UIHandler_AutoRemove() {}

	public override bool Update() {
		if (timer <= 0) {
			return true;
		}

		timer -= Time.deltaTime;
		if (timer <= 0) {
			owner.RemoveFromTree();
			return false;
		}
		return true;
	}
}
