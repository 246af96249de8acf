/*
 * A slide-out whose offset grows from 0 at t=0 to 100% at t=1.
 */
using UnityEngine;
using Priralin;

public class UIHandler_SlideOut_ToRight : UIHandler_SlideOut
{
	public UIHandler_SlideOut_ToRight() : base(true) {}

	protected override float CalcOffset(float t)
	{
		return t * 100f;
	}
}
