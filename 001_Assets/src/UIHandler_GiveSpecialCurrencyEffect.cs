/*
 * Floats a currency reward label upward and sets its text once, then fades it out through the base
 * handler. The base fade is held at full alpha for the first second.
 */
using Priralin;
using UnityEngine;

public class UIHandler_GiveSpecialCurrencyEffect : UIHandler_FadeOutSubtreeAndDie {
	public string	stringPrefix = string.Empty;
	public int		amount;

	private bool	amountSet;
	private float	myTime;

	public UIHandler_GiveSpecialCurrencyEffect() {
		totalTime = 3.0f;
		myTime = 0;
		amountSet = false;
	}

	public override bool Update() {
		UIControl_DrawCall dc = owner as UIControl_DrawCall;

		if (dc != null) {
			// Rises by 10% of the screen height per second.
			dc.position = new Vector2(dc.position.x, dc.position.y - Time.deltaTime * Screen.height * 0.1f);
		}

		if (!amountSet && dc != null) {
			// For example, amount 5 gives two spaces and +5, while zero or a negative amount gives
			// three spaces and no plus sign.
			dc.SetTextInChildLabels(stringPrefix + (amount <= 0 ? "   " : "  +") + amount);
			amountSet = true;
		}

		myTime += Time.deltaTime;

		// Resetting the base timer during the first second starts the 3-second fade after about
		// one second.
		if (myTime < 1) {
			timer = 0;
		}

		return base.Update();
	}
}
