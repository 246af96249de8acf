/*
 * Moves the owner to the screen position of a map unit on every update and sets its z offset from
 * the unit's 3D position. Once the unit's hit points drop to zero or below, the owner is removed
 * from the tree.
 */
using Priralin;
using UnityEngine;

public class UIHandler_FollowUnit : UIControlHandler {
	public UIHandler_FollowUnit(DEObject_Unit unit) {
		this.unit = unit;
		if (unit == null) {
			DEDebug.LogError("o is null");
		}
	}

	public override bool Update() {
		if (owner != null && unit != null) {
			owner.position = Map.MapToUI(unit.position3D);
			owner.MakeInfoUnique().zOffset = RenderObject.ComputeZOffset(unit.position3D);
		} else {
			DEDebug.LogError("Onwer is null or not a draw call!");
		}

		if (unit != null && unit.hitPoints <= 0) {
			owner.RemoveFromTree();
		}

		return true;
	}

	private DEObject_Unit unit;
}
