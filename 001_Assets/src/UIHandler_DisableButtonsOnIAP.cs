/*
 * Disables every button under the owner container while GameInAppPurchaseManager reports busy, and
 * re-enables them once it is not. isDisabled makes each switch apply once per busy-to-idle
 * transition instead of every frame.
 */
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class UIHandler_DisableButtonsOnIAP : UIControlHandler {
	private bool		isDisabled;

	public override bool Update() {
		if (GameInAppPurchaseManager.IsBusy() && !isDisabled) {
			SetEnabled(false);
			isDisabled = true;
		}

		if (!GameInAppPurchaseManager.IsBusy() && isDisabled) {
			SetEnabled(true);
			isDisabled = false;
		}

		return true;
	}

	/// <summary>
	/// Returns true only when the owner is a container with at least one button; an owner that is
	/// not a container is logged.
	/// </summary>
	private bool SetEnabled(bool enabled) {
		if (owner is UIControl_Container) {
			List<UIControl_Button> buttons = (owner as UIControl_Container).FindControls<UIControl_Button>();
			if (buttons != null && buttons.Count > 0) {
				for (int i = 0; i < buttons.Count; i++) {
					buttons[i].enabled = enabled;
				}
				return true;
			}
		} else {
			DEDebug.LogError("owner is not a container");
		}
		
		return false;
	}
}
