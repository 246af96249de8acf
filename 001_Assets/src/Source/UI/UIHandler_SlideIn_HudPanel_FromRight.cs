/*
 * Mirrors the 0.3 s slide-in, with the offset running from 150% down to 0.
 */
using UnityEngine;
using Priralin;
 
public class UIHandler_SlideIn_HudPanel_FromRight : UIHandler_SlideIn_HudPanel
{
	public UIHandler_SlideIn_HudPanel_FromRight() {}

	protected override float CalcOffset(float t)
	{
		return (1f - t) * 150f;
	}
}
