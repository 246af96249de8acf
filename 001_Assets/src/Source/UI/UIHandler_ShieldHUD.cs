/*
 * Shows the home town's remaining shield time in "shield_text" and opens the shop on click. The
 * control removes itself on its first update unless the current screen is GameScreen_Town_Home.
 */
using Priralin;

public class UIHandler_ShieldHUD : UIControlHandler
{
    public UIHandler_ShieldHUD() {}

	private UIControl_Label shieldText;

	private bool doOpenShopWindow = false;

	public override bool Update ()
	{
		if (shieldText == null)
		{
			shieldText = (owner as UIControl_Container).FindControl<UIControl_Label>("shield_text", true);

			//remove shield control if not in home town
			if (!(Game.currentScreen is GameScreen_Town_Home))
			{
				owner.RemoveFromTree();
				return false;
			}
		}

		// TotalMinutes is fractional, so any positive time, even under a minute, shows the
		// countdown.
		if (Game.lastKnownHomeTown.shieldTimeLeft.TotalMinutes > 0)
		{
			shieldText.text = RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(Game.lastKnownHomeTown.shieldTimeLeft, true);
		}
		else
		{
			shieldText.text = UIText.Get("none");
		}

		// OnClick only sets this flag. The shop opens here, after shopWindowGoToProtection is set.
		if (doOpenShopWindow)
		{
			UIGroupState.shopWindowGoToProtection = true;
			PopupWindow_Shop.Display();
			doOpenShopWindow = false;
		}

		return true;
	}

	public override void OnClick ()
	{
		doOpenShopWindow = true;
	}
}
