/*
 * Over 1.5 seconds, pulses the red and green of the owning draw call's shared material between 0.5
 * and 1 while blue stays at 1. It then sets the final tint and returns false.
 */
using UnityEngine;
using Priralin;

public class UIHandler_UnitHealEffect : UIControlHandler {

	const float totalTime = 1.5f;

	UIControl_DrawCall drawCall;
	float timer;

	public override bool Update()
	{
		if (drawCall == null)
		{

			drawCall = owner as UIControl_DrawCall;

			if (drawCall == null)
			{
				DEDebug.LogError("Not attached to a drawcall");
				return false;
			}
			timer = 0;
		}

		timer += Time.deltaTime;

		if(drawCall!=null)
		{		
			timer += Time.deltaTime;
			if(0<=timer && timer<totalTime)
			{
				SetEffectPercentage(timer/totalTime);
				return true;
			}
			else
			{
				SetEffectPercentage(1);
				
				return false;
			}
		}

		return true;
	}

	private void SetEffectPercentage(float p)
	{
		if (drawCall != null)
		{
			// At p=0, colT is 1 (white); at p=0.25 it is 0.5; at p=0.5 it is 1 again. So the tint
			// dips twice and ends white at p=1.
			float colT = 0.5f + Mathf.Abs(Mathf.Sin(Mathf.PI * 0.5f + p * Mathf.PI * 2)) * 0.5f;
			drawCall.sharedMaterial.color = new Color(colT, colT, 1f, 1f);
		}
	}
}
