using System;
using Priralin;

public class UIButtonClickHandler_Delegate : UIButtonClickHandler {
	public delegate void OnClickHandlerDelegate();

	private OnClickHandlerDelegate onClick;
	private Action<UIControl_Button> onClickWithButton;

	public UIButtonClickHandler_Delegate(OnClickHandlerDelegate onClick) {
		this.onClick = onClick;
	}

	// For callbacks that take the clicked button: new UIButtonClickHandler_Delegate((UIControl_Button button) => ...).
	// Typed Delegate so that parameterless "delegate { }" callbacks still bind to the constructor above unambiguously.
	public UIButtonClickHandler_Delegate(Delegate onClickWithButton) {
		this.onClickWithButton = (Action<UIControl_Button>)onClickWithButton;
	}

	public override void OnClick_Impl() {
		if (onClick != null) {
			onClick();
		}
		if (onClickWithButton != null) {
			onClickWithButton(owner as UIControl_Button);
		}
	}
}
