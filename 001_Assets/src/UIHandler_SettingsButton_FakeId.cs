/*
 * Settings button that offers a paid name change. On click it starts the closing animation of any
 * open "popUpWindow", then makes a currency offer whose action opens the enter-name dialog. On the
 * first Update it fills the button's cost display.
 */
using UnityEngine;

using Priralin;

public class UIHandler_SettingsButton_FakeId : UIHandler_SettingsButton
{
	private bool initialised;

	public override void OnClick_Impl()
	{
		UIControl_Container tutorialDialog = Game.uiDrawCall.FindControl<UIControl_Container>("popUpWindow");
		if(tutorialDialog != null)
		{
			UIHandler_PopUpCloser closeHandler = tutorialDialog.FindHandler<UIHandler_PopUpCloser>();
			if(closeHandler != null)
			{
				closeHandler.StartClosingAnimation();
			}
		}

		DECurrencyAmount costToChangeName = Game.lastKnownHomeTown.ComputeCostToChangeName();
		PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, costToChangeName, delegate { UIHandler_TutorialController.DisplayEnterNameDialog("fake_id_title", "enter_new_name"); }, "changeName");
	}

	public override bool Update()
	{
		if(!initialised)
		{
			// The cost is read only once, because initialised stays true after the first frame.
			SetupTextCurrencyButton(this.owner as UIControl_Container, Game.lastKnownHomeTown.ComputeCostToChangeName(), string.Empty);
			initialised = true;
		}

		return base.Update();
	}

	/// <summary>
	/// An amount of zero hides the icon and shows the "free" text; otherwise, for example, amount
	/// 50 with prefix "x" shows "x50". A null container is ignored.
	/// </summary>
	public static void SetupTextCurrencyButton(UIControl_Container c, DECurrencyAmount ca, string mainText, string currencyPrefix = "")
	{
		if(c != null)
		{
			UIControl_Sprite currency = c.FindControl<UIControl_Sprite>("currencyIcon");
			currency.MakeInfoUnique().spriteId = ca.amount != 0 ? ca.iconName : null;
			c.FindControl<UIControl_Label>("currencyText").text = currencyPrefix + (ca.amount != 0 ? ca.amount.ToString() : UIText.Get("free"));
			c.FindControl<UIControl_Label>("mainText").text = mainText;
		}
	}
}
