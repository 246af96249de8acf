/*
 * Rebuilds its owner control whenever the device orientation differs from the one seen on the
 * previous update, clearing a container's children before reinitialising and realigning it.
 */
using UnityEngine;
using Priralin;

public class UIHandler_RebuildOnDeviceOrientationChange : UIControlHandler
{
	string currentOrientation;

	public UIHandler_RebuildOnDeviceOrientationChange() {}

	public override bool Update ()
	{
		// The first update only records the orientation, so no rebuild happens at start.
		if (currentOrientation != null)
		{
			if (currentOrientation != UIControlInfo.deviceOrientation)
			{
				UIControl_Container container = owner as UIControl_Container;
				if (container != null)
				{
					container.RemoveAll();
				}
				owner.Init(owner.info);
				owner.Realign();
				currentOrientation = UIControlInfo.deviceOrientation;
			}
		}
		else
		{
			currentOrientation = UIControlInfo.deviceOrientation;
		}
		return true;
	}
}
