/*
 * Periodically asks the HUD resource gauge code to update the bad blue gauge for another
 * container, but only while the home town screen is shown and that container has a parent.
 */
#pragma warning disable 109

using UnityEngine;
using Priralin;

internal class UIHandler_BadBlueBarDisplayChecker : UIControlHandler
{
	private UIControl_Container otherOwner;
	private int updateCount = 0;
	
	public UIHandler_BadBlueBarDisplayChecker(UIControl_Container otherOwner)
	{
		this.otherOwner = otherOwner;
	}
	public override bool Update ()
	{
		if (Game.currentScreenId != GameScreenId.Town_Home || otherOwner.parent == null)
			return false;
		
		// The post-increment compares the old count, so the check runs on every 130th update.
		// Update returns false when UpdateBadBlueGaugeStatus returns true.
		if (updateCount++ > 128)
		{
			updateCount = 0;
			if (UIHandler_HUD_HomeResourceGauges.UpdateBadBlueGaugeStatus(otherOwner))
			{
				return false;
			}
		}
		return true;
	}
}
#pragma warning restore 109
