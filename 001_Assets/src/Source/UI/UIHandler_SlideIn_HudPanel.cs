/*
 * The same slide-in animation, lasting 0.3 s instead of 0.15 s.
 */
using UnityEngine;
using Priralin;
 
public class UIHandler_SlideIn_HudPanel : UIHandler_SlideIn
{
	public UIHandler_SlideIn_HudPanel()
	{
		totalTime = 0.3f;
	}
}
