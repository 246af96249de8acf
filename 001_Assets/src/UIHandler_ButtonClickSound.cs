using Priralin;

public class UIHandler_ButtonClickSound : UIControlHandler {
	public UIHandler_ButtonClickSound() {}

	public override void OnClick() {
		AudioManager.Play("ui_button_click");
	}
}
