/*
 * Validates the name typed into the input label on every update. It writes a message to the error
 * label and enables the create button only when the trimmed name passes every check. Controls are
 * found once and cached; if any of them is missing, the handler logs an error and returns false.
 */
using Priralin;
using UnityEngine;
using System;

public class UIHandler_DataEntry_NameValidator : UIControlHandler {
	private UIControl_Label			inputLabel;
	private UIControl_Label			errorLabel;
	private UIControl_Container		button;

	private void SetButtonEnabled(bool enabled) {
		// The cached control may be the button itself or a container holding one.
		UIControl_Button b = button is UIControl_Button ? button as UIControl_Button : button.FindControl<UIControl_Button>();

		if (b != null) {
			b.enabled = enabled;
		}
	}
	
	public override bool Update() {
		if (inputLabel == null) {
			UIControl_Container container = owner as UIControl_Container;
			inputLabel = container.FindControl<UIControl_Container>("inputText", true).FindControl<UIControl_Label>("input");
			errorLabel = container.FindControl<UIControl_Label>("error");
			button = container.FindControl<UIControl_Container>("createButton", true).FindControl<UIControl_Container>();
		}

		if (inputLabel == null || errorLabel == null || button == null) {
			DEDebug.LogError("UIHandler_DataEntry_NameValidator - unable to locate controls.");
			return false;
		}

		string name = inputLabel.text;
		if (name != null) {
			// Trimming first means surrounding spaces do not count toward the length, so " a " is
			// rejected as one character.
			name = name.Trim();
		}

		// Checks run in order: invalid characters, then a length under two (with no message
		// shown), then vulgarity. The first check that fails decides the message, and the button
		// stays disabled.
		if (!DEGameState.AreAllCharactersValid(name)) {
			errorLabel.text = "Sorry, text includes invalid characters";
			SetButtonEnabled(false);
		} else if (name == null || name.Length < 2) {
			errorLabel.text = string.Empty;
			SetButtonEnabled(false);
		} else if (DEVulgarityFilter.HasVulgarity(name)) {
			errorLabel.text = "Invalid name";
			SetButtonEnabled(false);
		} else {
			errorLabel.text = string.Empty;
			SetButtonEnabled(true);
		}

		return true;
	}
}
