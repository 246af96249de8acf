/*
 * Shows the time left until the date stored in the owner's metadata, measured from server time
 * when available and local time otherwise.
 */
using Priralin;
using UnityEngine;
using System;

public class UIHandler_CountdownTimerText : UIControlHandler {
	public override bool Update() {
		UIControl_Label label = owner as UIControl_Label;

		if (label != null) {
			DateTime time = ServerTime.hasTime ? DE.serverNow : DateTime.Now;
			TimeSpan span = TimeSpan.Zero;
			// Metadata must parse as a date; an expiry in the past leaves the span at zero rather
			// than negative.
			DateTime expires = DateTime.Parse(owner.info.metadata);
			if (expires > time) {
				span = expires.Subtract(time);
			}

			label.text = RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(span, true);
		}
		return true;
	}
}
