/*
 * Runs a three-phase transition. The owner slides in over 0.75 unscaled seconds while map
 * navigation and object selection are blocked. Then the load screen is activated, and the handler
 * waits until a town screen's world has updated more than three times, or the boot screen is
 * current. Finally the owner slides out and removes itself from the tree.
 */
using UnityEngine;

using Priralin;

public class UIHandler_TransitionScreen : UIControlHandler
{
	private enum State
	{
		Entering,
		Waiting,
		Exiting,
	};
	
	private const float flipTime = 0.75f;
	
	float timer;
	
	State state;
	float timeStartedWaiting;
	
	public override bool Update()
	{
		switch(state)
		{
		case State.Entering:
			UIGroupState.allowUserMapNavigation = false;
			UIGroupState.allowUserObjectSelection = false;

			owner.MakeInfoUnique().interactionPriority = 60;

			timer += Time.unscaledDeltaTime;
			if(timer >= flipTime)
			{
				Game.ActivateScreen(GameScreenId.Load);
				// Clamping the timer makes the slide-in end exactly at position 0.
				timer = flipTime;
				state = State.Waiting;
				timeStartedWaiting = Time.realtimeSinceStartup;
			}
			
			SetScreenPosition(DE.SInterpolate(-1,0,timer/flipTime));
			break;
			
		case State.Waiting:

			float waitTime = Time.realtimeSinceStartup - timeStartedWaiting;

			var loadTownScreen = Game.currentScreen as GameScreen_Town;
			if (loadTownScreen != null && loadTownScreen.world != null && loadTownScreen.world.updateCount > 3) {
				Resources.UnloadUnusedAssets();
				timer = 0;
				state = State.Exiting;

				// The wait is logged in whole seconds, truncated by the int cast.
				Analytics.LogEvent("performance", "loadScreen " + GameScreen_Load.nextScreenId.ToString(), ((int)waitTime).ToString(), 1);
			}
			// Don't wait for exit from Boot screen since it's a black transition screen
			if (Game.currentScreen is GameScreen_Boot) {
				timer = 0;
				state = State.Exiting;
			}
			break;
			
		case State.Exiting:
			// Capping each step at 1/30 second stops one long frame after loading from skipping
			// most of the slide-out.
			timer += Mathf.Min(Time.unscaledDeltaTime, 1f/30f);
			SetScreenPosition(DE.SInterpolate(0,1,timer/flipTime));
			
			if(timer>flipTime)
			{
				owner.RemoveFromTree();
			}
			
			break;
		}
		
		return true;
	}

	private void SetScreenPosition(float pos)
	{
		// A pos of -1 gives an offset of -150%sw, 0 gives 0, and 1 gives 150%sw.
		owner.MakeInfoUnique().offset = (pos*150) + "%sw,0";
		owner.Realign();
	}
}
