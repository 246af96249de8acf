/*
 * Every frame, writes the localized prefix and the time left until the shared static endingTime,
 * measured from DE.serverNow, into the owning label.
 */
using System;
using Priralin;

public class UIHandler_TournamentCountdown : UIControlHandler {

	public static DateTime endingTime;

	public override bool Update()
	{
		base.Update();
		
		UIControl_Label label = owner as UIControl_Label;
		
		if(label != null)
		{	
			TimeSpan remaining = endingTime - DE.serverNow;
			// A deadline that has passed shows zero rather than a negative span.
			if(remaining.TotalSeconds < 0)
			{
				remaining = TimeSpan.Zero;
			}
			label.text = UIText.Get("tournament_ends_in") + RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(remaining, true);
		}
		return true;
	}
}
