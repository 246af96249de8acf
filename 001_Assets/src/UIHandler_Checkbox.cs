/*
 * Toggles a checked flag on each click and, on every update, shows either the checkbox_enabled or
 * the checkbox_disabled sprite to match it. The owner is realigned only when visibility actually
 * flips.
 */
using Priralin;
using UnityEngine;

public class UIHandler_Checkbox : UIControlHandler {
	public bool		isChecked;

	private UIControl_Sprite		enabledSprite;
	private UIControl_Sprite		disabledSprite;

	public override void OnClick() {
		isChecked = !isChecked;
	}

	public override bool Update() {
		// Both sprites are looked up lazily on the first update, so the owner must be a container
		// holding both of them.
		if (enabledSprite == null) {
			enabledSprite = (owner as UIControl_Container).FindControl<UIControl_Sprite>("checkbox_enabled");
			disabledSprite = (owner as UIControl_Container).FindControl<UIControl_Sprite>("checkbox_disabled");
		}

		if (isChecked && !enabledSprite.visible) {
			enabledSprite.visible = true;
			disabledSprite.visible = false;
			owner.Realign();
		} else if (isChecked == false && enabledSprite.visible) {
			enabledSprite.visible = false;
			disabledSprite.visible = true;
			owner.Realign();
		}
			
		return true;
	}
}
