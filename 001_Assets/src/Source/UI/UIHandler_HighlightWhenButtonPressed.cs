/*
 * Flashes the owning control while its nearest parent button is pressed. Alpha targets 1 for the
 * first 0.08 s of a press and 0 after that, then eases toward that target. The color is only
 * rewritten when alpha actually changes.
 */
using UnityEngine;
using Priralin;
 
public class UIHandler_HighlightWhenButtonPressed : UIControlHandler
{
	private UIControl_Button button;

	public float lastAlpha = 0f;
	public float timer = 0f;
	public float interpolationCountdown = 0f;

	public UIHandler_HighlightWhenButtonPressed() {}
	public override bool Update ()
	{
		if (button == null)
		{
			button = owner.FindParent<UIControl_Button>();
		}

		if (button != null)
		{
			float newAlpha = 0f;

			if (button.IsPressed())
			{
				newAlpha = 1f;
				timer += Time.deltaTime;
				if (timer > 0.08f)
				{
					newAlpha = 0f;
				}
			}
			else
			{
				timer = 0f;
			}

			// While interpolationCountdown is positive, alpha is held at 1 and the countdown runs
			// down.
			if (interpolationCountdown <= 0f)
			{
				// Moves 20% of the way each frame, so going from 0 toward 1 gives 0.2, 0.36,
				// 0.488.
				newAlpha = lastAlpha + (newAlpha - lastAlpha) * 0.2f;
			}
			else
			{
				interpolationCountdown -= Time.deltaTime;
				newAlpha = 1f;
			}

			if (Mathf.Abs(newAlpha - lastAlpha) > 0.0001f)
			{
				owner.MakeInfoUnique().SetColor(new Color(1f, 1f, 1f, newAlpha));
				owner.DrawCallChanged();
				lastAlpha = newAlpha;
			}
		}

		return true;
	}
}
