/*
 * Tints a button's background and shadow sprites to follow whether its UIControl_Button is
 * enabled. When enabled, the background gets its original color and the shadow white; when
 * disabled, both become opaque white. Colors are rewritten, and DrawCallChanged is called, only
 * when the enabled state differs from the last one applied.
 */
using Priralin;
using UnityEngine;

public class UIHandler_ColorEnableButton : UIControlHandler {
	private UIControl_Button				button;
	private UIControl_Sprite				shadow;
	private UIControl_Sprite				sprite;
	private Color							originalButtonColor = UIColor.green;
	/// <summary>
	/// -1 matches neither 0 nor 1, so the first update with a button and sprite always applies a
	/// tint.
	/// </summary>
	private int								state = -1;

	public override bool Update() {
		if (button == null) {
			sprite = (owner as UIControl_Container).FindControl<UIControl_Sprite>("button_background");
			shadow = (owner as UIControl_Container).FindControl<UIControl_Sprite>("button_shadow");
			button = (owner as UIControl_Container).FindControl<UIControl_Button>();
			
			if (sprite != null) {
				// Read once, before any recoloring, so the enabled tint is the sprite's configured
				// color, with UIColor.green passed as the default.
				originalButtonColor = sprite.info.GetColor(UIColor.green);
			}
		}

		if (button != null && sprite != null) {
			int newState = button.enabled ? 1 : 0;
			if (state != newState) {
				if (newState == 1) {
					sprite.MakeInfoUnique().SetColor(originalButtonColor);
					if (shadow != null) {
						shadow.MakeInfoUnique().SetColor(Color.white);
					}
				} else {
					Color disabledButtonColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
					sprite.MakeInfoUnique().SetColor(disabledButtonColor);
					if (shadow != null) {
						shadow.MakeInfoUnique().SetColor(disabledButtonColor);
					}
				}

				owner.DrawCallChanged();
				state = newState;
			}
		}

		return true;
	}
}
