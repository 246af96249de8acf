/*
 * While the touch keyboard is visible, moves Game.uiDrawCall vertically each frame toward centring
 * the owning text input in the screen area above the keyboard. After the keyboard hides, it halves
 * that offset every frame until it is zero. OnRemove snaps the offset back to zero if a shift was
 * made.
 */
using Priralin;
using UnityEngine;

public class UIHandler_TextInputCentraliser : UIControlHandler
{
	private bool wasActivated;

	public override bool Update()
	{
		if(Game.uiDrawCall != null)
		{
			if(TouchScreenKeyboard.visible == true)
			{
				Rect r = TouchScreenKeyboard.area;
				if(Application.platform == RuntimePlatform.Android)
				{
					r.height =(float)(Screen.height / 2); // not guaranteed to be correct
				}

				float heightOfScreenAboveTheKeyboard = (Screen.height - r.height - owner.height) / 2;
				float distanceFromGlobalPositionOfTextInputAndTheTopOfTheScreen = owner.globalPosition.y;
				// For example, with 400 above the keyboard and the input at y 300, the first step
				// moves 50. Each frame halves the remaining gap, so the movement eases in.
				float distanceRequiredForUICentralisation = (heightOfScreenAboveTheKeyboard - distanceFromGlobalPositionOfTextInputAndTheTopOfTheScreen)/2;

				// Below half a unit, the whole remaining gap is applied so the approach ends
				// instead of halving forever.
				if(Mathf.Abs(distanceRequiredForUICentralisation)<0.5f) 
				{
					distanceRequiredForUICentralisation = heightOfScreenAboveTheKeyboard - distanceFromGlobalPositionOfTextInputAndTheTopOfTheScreen;
				}

				Game.uiDrawCall.position = Game.uiDrawCall.position + new Vector2(0, distanceRequiredForUICentralisation);
				Game.uiDrawCall.SetNeedsRebuild();

				wasActivated = true;
			}
			else if (wasActivated)
			{
				float position = Game.uiDrawCall.position.y;
				
				// For example, 40 becomes 20, then 10, and so on down to 0.3125, which is under
				// 0.5 and is set to 0.
				if(Mathf.Abs(position)>0.5f) // close enough to 0, no need for a transition.
				{
					position /= 2;
				}
				else
				{
					position = 0;
				}

				Game.uiDrawCall.position = new Vector2(0,position);

				if(position == 0)
				{
					wasActivated = false;
				}
			}
		}

		return true;
	}
	
	public override void OnRemove()
	{
		if(wasActivated)
		{
			Game.uiDrawCall.position = new Vector2(0,0);
			Game.uiDrawCall.SetNeedsRebuild();
		}
	}
}
