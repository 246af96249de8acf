/*
 * Switches the owner's draw call to a grayscale shader while the object has hit points but is not
 * connected to the network, and back to the normal shader otherwise. Always returns true, so it is
 * never removed.
 */
using UnityEngine;
using Priralin;

public class RenderObjectHandler_BWWhenDisabled : RenderObjectHandler {

	private UIControl_DrawCall lastDrawCall;
	private bool bwStatus;
	
	public override bool Update()
	{
		base.Update();
		
		if (owner.GetDrawCall() == null)
		{
			lastDrawCall = null;
			return true;
		}
		else 
		{
			if (lastDrawCall != owner.GetDrawCall())
			{
				// A replaced draw call is assumed to use the normal shader, so only the grayscale
				// shader is forced on it.
				bwStatus = false;
			}
			lastDrawCall = owner.GetDrawCall();
		
			bool intendedBWStatus = false;
			
			if (deObject.hitPoints > 0 && !(deObject as DEObject_Structure).IsConnectedToNetwork())
			{
				intendedBWStatus = true;
			}
			
			if (bwStatus != intendedBWStatus)
			{
				if (intendedBWStatus)
				{
					owner.GetDrawCall().ForceShader("UITransparentBW");
				}
				else 
				{
					owner.GetDrawCall().ForceShader("UITransparent");
				}
				bwStatus = intendedBWStatus;
			}
			
			return true;
		}
	}
}
