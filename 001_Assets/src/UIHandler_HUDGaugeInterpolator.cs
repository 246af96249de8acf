/*
 * Animates a HUD number and its fill bar toward targetValue, which UIHandler_HUD sets. It derives
 * from UIHandler_HUD but overrides both OnAdd and Update.
 */
#pragma warning disable 109
using UnityEngine;
using Priralin;

public class UIHandler_HUDGaugeInterpolator : UIHandler_HUD
{
	public float targetValue;
	public float currentValue;
	public float maxValue;
	
	UIControl_Label label;
	UIControl_Sprite fill;
	
	public bool updateGauge = true;
	
	public override void OnAdd()
	{
		// The label is the owner itself when it is a label, otherwise a child named meterText.
		label = owner is UIControl_Label ? owner as UIControl_Label : ((UIControl_Container)owner).FindControl<UIControl_Label>("meterText", true);
		fill =  ((UIControl_Container)owner).FindControl<UIControl_Sprite>("fill", true);
	}

	public override bool Update ()
	{
		if (currentValue == targetValue) return true;
		
		// Values are cast to int before AnimInterp, then snapped to the target once within 0.1.
		currentValue = UIGroup_ResourceMeters.AnimInterp((int)currentValue, (int)targetValue);
		
		if (Mathf.Abs(currentValue-targetValue) < 0.1f)
		{
			currentValue = targetValue;
		}
		
		if (currentValue > 0f) label.text = UIGroup_ResourceMeters.FormatNumber((int)currentValue);
		else label.text = "0";
		
		if (updateGauge && fill != null)
		{
			float percentage = 0f;
			if (maxValue > 0f)
			{
				percentage = currentValue / maxValue;
			}
			
			// The fill never drops below 10 percent width: 0 gives 10%, half of the maximum gives
			// 55%, and full gives 100%. With maxValue 0 the bar stays at 10%.
			percentage = 0.1f + 0.9f*percentage;
			
			string sizeString = (percentage*100f)+"%, 100%";
			fill.MakeInfoUnique().size = sizeString;
			fill.Realign();
		}
		
		
		return true;
	}
}
#pragma warning restore 109
