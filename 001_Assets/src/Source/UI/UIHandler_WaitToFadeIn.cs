/*
 * Keeps the draw call's material fully transparent for about 30 updates, counting a fixed 1/60 s
 * each, then attaches UIHandler_AlphaFadeIn and stops.
 */
using UnityEngine;
using Priralin;
 
public class UIHandler_WaitToFadeIn : UIControlHandler
{
	private float timer = .5f;
	public UIHandler_WaitToFadeIn() {}

	public override bool Update ()
	{
		Color c = (owner as UIControl_DrawCall).uniqueMaterial.color;
		c.a = 0f;
		(owner as UIControl_DrawCall).uniqueMaterial.color = c;

		// The fixed step ignores real frame time, so the wait is counted in updates, not seconds.
		timer -= .016666668f;
		if (timer < 0)
		{
			(owner as UIControl_DrawCall).AddHandler <UIHandler_AlphaFadeIn>();
			return false;
		}

		return true;
	}
}
