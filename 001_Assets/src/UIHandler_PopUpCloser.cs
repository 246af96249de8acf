/*
 * Closes a pop-up on an outside tap or the Escape key. StartClosingAnimation fades and removes the
 * root draw call, plays a scale-out clip and a cancel sound, fires the cancel delegate, and strips
 * button, fade-in and highlight handlers. Update tracks whether a press began outside the window,
 * so only a press and release both outside will close it.
 */
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class UIHandler_PopUpCloser : UIControlHandler {
	public bool 			closeOnOutsideTap = true;
	public bool				isClosing;

	public UIButtonClickHandler_Delegate.OnClickHandlerDelegate		onCancelDelegate;
	public UIButtonClickHandler_Delegate.OnClickHandlerDelegate		onCloseDelegate;

	public string			rootControlId = "popUpWindow";

	private UIControl_Container		popUp;
	/// <summary>
	/// Counts updates so that input during the first two frames is ignored.
	/// </summary>
	private int						updateCount = 0;
	private bool					startedOut = false;
	
	public void StartClosingAnimation(bool canceled = true) {
		// isClosing stops a second close from starting another fade.
		if (isClosing) {
			return;
		}

		isClosing = true;
		UIControl_DrawCall root = popUp as UIControl_DrawCall;
		if (root == null) {
			// If the owner is not itself a draw call, the nearest ancestor draw call with
			// rootControlId is the one faded.
			root = popUp.FindParent<UIControl_DrawCall>(rootControlId);
		}
		                 
		UIHandler_FadeOutSubtreeAndDie fade = root.AddHandler<UIHandler_FadeOutSubtreeAndDie>();
		fade.totalTime = 0.15f;
		// onCloseDelegate runs when the fade removes the root.
		fade.onRemoved = onCloseDelegate;
		
		// The scale-out animation targets an animatedFrame descendant if there is one, otherwise
		// the root.
		UIControl_Container animatedFrame = root.FindControl<UIControl_Container>("animatedFrame", true);
		if (animatedFrame == null) {
			animatedFrame = root;
		}
		animatedFrame.AddHandler(new UIControlHandler_AttachAnimation("AnimClips/ScaleOutWindows"));
		AudioManager.Play("ui_button_cancel");

		// Passing false skips onCancelDelegate, but onCloseDelegate still fires after the fade.
		if (canceled && onCancelDelegate != null) {
			onCancelDelegate();
		}

		List<UIControl_Button> buttons = root.FindControls<UIControl_Button>();
		for (int i = 0; buttons != null && i < buttons.Count; i++) {
			buttons[i].RemoveAllHandlers();
		}

		root.RemoveHandlersOfTypeRecursively<UIHandler_AlphaFadeIn>();
		root.RemoveHandlersOfTypeRecursively<UIHandler_HighlightWhenButtonPressed>();
	}

	public override bool Update() {
		if (popUp == null) {
			popUp = owner as UIControl_Container;
			if (popUp == null) {
				DEDebug.LogError("Invalid owner?");
			}
		}

		updateCount++;
		if (updateCount > 2 && closeOnOutsideTap && !isClosing && popUp != null) {
			if (Input.GetMouseButtonUp(0)) {
				// Release is checked before press in the same frame; a release closes the pop-up
				// only if the press also started outside.
				if (startedOut && IsTouchOrMouseCollidingOutsideWindow()) {
					StartClosingAnimation(true);
				}
				startedOut = false;
			}

			// Start here if we're outside the window
			if (Input.GetMouseButtonDown(0)) {
				if (IsTouchOrMouseCollidingOutsideWindow()) {
					startedOut = true;
				}
			} else if (!Input.GetMouseButton(0)) {
				startedOut = false;
			}
		}

		// Escape works even when closeOnOutsideTap is false, but only while the owner can
		// interact.
		if (updateCount > 2 && Input.GetKeyUp(KeyCode.Escape) && this.owner.CanInteract()) {
			StartClosingAnimation(true);
		}

		return true;
	}

	private bool IsTouchOrMouseCollidingOutsideWindow() {
		// Outside taps count only when this pop-up's interaction priority is at least the current
		// UI priority.
		if (owner.CalcInteractionPriority() >= Game.uiCurrentInteractionPriority) {
			Vector2 mousePosition = Input.mousePosition;
			// Input.mousePosition measures y from the bottom; flipping it gives the top-down
			// position passed to Collide.
			mousePosition.y = Screen.height - mousePosition.y;
			if (!popUp.Collide(mousePosition)) {
				return true;
			}
		}
				
		return false;
	}
}
