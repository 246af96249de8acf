/*
 * Sets up the home HUD resource meters. The button inside "meterA" offers a Currency0 top-up. The
 * "meterB" group, with a LifeForce top-up button, is shown only when the game state holds a
 * DEObject_Warehouse. If meterB can't be shown when the handler is added, a
 * UIHandler_BadBlueBarDisplayChecker for the same container goes on the UI draw call, replacing
 * any earlier one. Each top-up offer prices a full storage fill, asks the player to confirm, and
 * takes payment in CurrencyP before sending the fill message.
 */
using UnityEngine;
using Priralin;

public class UIHandler_HUD_HomeResourceGauges : UIHandler_HUD
{
	public UIHandler_HUD_HomeResourceGauges() {}

	public override void OnAdd ()
	{
		(owner as UIControl_Container).FindControl<UIControl_Container>("meterA",true).FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl a)
		{
			OfferToTopUpCurrencyReserves(DECurrencyType.Currency0);
		});

		// A false result means meterB is hidden or the game state is not loaded yet.
		if (!UpdateBadBlueGaugeStatus(owner as UIControl_Container))
		{
			Game.uiDrawCall.RemoveHandlersOfType<UIHandler_BadBlueBarDisplayChecker>();
			Game.uiDrawCall.AddHandler(new UIHandler_BadBlueBarDisplayChecker(owner as UIControl_Container));
		}
	}

	public static bool UpdateBadBlueGaugeStatus(UIControl_Container owner)
	{
		// With no game state this returns false and leaves meterB's visibility as it was.
		if (UIHandler_HUD.GetGameState() == null)
		{
			return false;
		}
		DEObject_Warehouse life0Owner = UIHandler_HUD.GetGameState().RetrieveFirst<DEObject_Warehouse>();

		var meterBGroup = owner.FindControl<UIControl_Container>("meterB",true);

		if (life0Owner != null)
		{
			meterBGroup.FindControl<UIControl_Button>(true).AddHandler(null, delegate(UIControl a)
			{
				OfferToTopUpCurrencyReserves(DECurrencyType.LifeForce);
			});
			meterBGroup.visible = true;
		}
		else
		{
			meterBGroup.visible = false;
		}
		return meterBGroup.visible;
	}

	public static void OfferToTopUpCurrencyReserves(DECurrencyType currencyType)
	{
	    int goldCost;
	    int currencyAmount;
	    // The 1f fraction prices a complete fill: goldCost is the CurrencyP price and
	    // currencyAmount is the amount the fill would involve.
	    UIHandler_HUD.GetGameState().ComputeRunesForStorageFill(currencyType, 1f, out goldCost, out currencyAmount);
		// The name is placed between the currency's own color and the #FFFFFFFF color code.
		string reserveName = DECurrencyTypeName.GetColor(currencyType) + DECurrencyTypeName.Name(currencyType) + "#FFFFFFFF";
		// A currencyAmount of zero or less is reported as full reserves instead of opening the
		// confirm popup.
		if (currencyAmount > 0)
		{
			PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"), UIText.Get("top_up_currency_reserves", new string[]
			{
				reserveName,
				goldCost.ToString()
			}), delegate()
			{
				// The fill message is sent only from the delegate passed to
				// DoActionWithCurrencyOffer, after the CurrencyP offer goes through.
				PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, DECurrencyAmount.Create(DECurrencyType.CurrencyP, goldCost), delegate
				{
					PopupWindow_Shop.SendFillStoragesMessage(currencyType, 1f);
				}, "hudTopUpCurrency");
			}, 60, 60, "okay_exclamation", null, true, true, null);
		}
		else
		{
			UserMessages.Report(UIText.Get("reserves_full", new string[] {reserveName}));
		}
	}

	public override bool Update ()
	{
		return false;
	}
}
