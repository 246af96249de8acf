/*
 * Runs the main town HUD: it connects HUD buttons to popups and the shop, and keeps the player,
 * group, housing, protection, builder and currency readouts current. Update refreshes the text
 * elements every 60 updates and the currency meters every 30, and both whenever the screen width
 * changes. Currency meters are not written directly; each gets a gauge interpolator whose target
 * is set here and which animates toward it. Game state comes from the current town screen's world,
 * and the refreshes and builder actions return early without it. The static
 * OfferToFreeBuilderAndPerformAction offers to finish the cheapest running upgrade for CurrencyP
 * before running an action.
 */
#pragma warning disable 109
using UnityEngine;
using System.Collections.Generic;
using Priralin;

public class UIHandler_HUD : UIControlHandler
{
	public delegate void SimpleDelegate();

	int updateCount = 0;
	int lastWidth = 0;
	bool UpdateCurrency_firstUpdate = true;
	
	public override bool Update()
	{
		// Both refreshes run on the first update, because updateCount and lastWidth both start at
		// 0.
		if (updateCount % 60 == 0 || lastWidth != Screen.width)
		{
			UpdateElements();
		}
		if (updateCount % 30 == 0 || lastWidth != Screen.width)
		{
			UpdateCurrency();
		}
		updateCount++;
		lastWidth = Screen.width;
		
		return true;
	}	
	
	public override void OnAdd()
	{
		// OnAdd returns early if mafiaInfoButton is missing, and again if playerInfoButton is
		// missing. The later buttons are wired only when both of these exist.
		UIControl_Button mafiaInfoButton = ((UIControl_Container)owner).FindControl<UIControl_Button>("mafiaInfoButton", true);
		
		if (mafiaInfoButton == null)
			return;
		mafiaInfoButton.AddHandler(null, delegate(UIControl a)
		{
			DEGameState state = GetGameState();
			if(state == null)
				return;
			// Without a club in the world, a message asking the player to build one is shown
			// instead of the group view.
			if (state.RetrieveFirst<DEObject_Club>() == null)
				PopupWindows.DisplayConfirmPopUp(UIText.Get("info"),UIText.Get("build_club_message"), null,
				                                 60, 60,"okay_exclamation", null, true, true);
			else 
				PopupWindow_GroupView.Display(state.groupId);
		}, null);
		
		UIControl_Button playerInfoButton = ((UIControl_Container)owner).FindControl<UIControl_Button>("playerInfoButton", true);
		
		if (playerInfoButton == null)
			return;
		playerInfoButton.AddHandler(null, delegate(UIControl a)
		{
			PopupWindow_PlayerStats.Display();
		}, null);
		
		UIControl_Button honourButton = ((UIControl_Container)owner).FindControl<UIControl_Button>("honourButton",true);
		honourButton.AddHandler(null, delegate(UIControl a)
		{
			PopupWindow_Leaderboards.Display(true);
		}, null);
		
		UIControl_Button housingButton = ((UIControl_Container)owner).FindControl<UIControl_Button>("housingButton", true);
		housingButton.AddHandler(null, delegate(UIControl a)
		{
			PopupWindows.DisplayAvailableTroopsWindow();
		}, null);

		UIControl_Container goldGauge = ((UIControl_Container)owner).FindControl<UIControl_Container>("goldGauge", true);
		UIControl_Button goldGaugebutton = goldGauge.FindControl<UIControl_Button>(true);
		goldGaugebutton.AddHandler(null, delegate(UIControl a)
		{
			// Sets a UIGroupState flag just before the shop opens, and the shop can read it.
			UIGroupState.shopWindowGoToRunes = true;
			PopupWindow_Shop.Display();
		}, null);

		UIControl_Button protectionButton = ((UIControl_Container)owner).FindControl<UIControl_Button>("protectionButton", true);
		protectionButton.AddHandler(null, delegate(UIControl a)
		{
			UIGroupState.shopWindowGoToProtection = true;
			PopupWindow_Shop.Display();
		}, null);

		UIControl_Button buildersButton = ((UIControl_Container)owner).FindControl<UIControl_Button>("buildersButton", true);
		buildersButton.AddHandler(null, delegate(UIControl a)
		{
			BuildersButtonPressed();
		}, null);


		//add a button click handler to all buttons on this layout, that plays a sound when clicked:
		List<UIControl_Button> buttons = ((UIControl_Container)owner).FindControls<UIControl_Button>();
		// Every button under the owner, including the ones wired above, also gets a click-sound
		// handler after its own handler.
		for (int i = 0; i < buttons.Count; i++)
		{
			buttons[i].AddHandler(null, delegate(UIControl a) 
			{
				AudioManager.Play("ui_button_click");
			}, null);	
		}		
	}		
		
	protected static DEGameState GetGameState()
	{
		GameScreen_Town townScreen = Game.currentScreen as GameScreen_Town;
		if (townScreen == null || townScreen.world == null) 
			return null;
		return townScreen.world;
	}
	
	void UpdateElements()
	{
		UIControl_Container hud = owner as UIControl_Container;
		
		DEGameState gameState = GetGameState();

		if (gameState == null) 
			return;
		
		UIControl_Label playerName = hud.FindControl<UIControl_Label>("playerName", true);
		if (playerName == null) return;
		playerName.text = gameState.playerName;
		string mafiaName = gameState.groupName;
		if (mafiaName == null || mafiaName.Length <= 0)
			mafiaName = UIText.Get("no_mafia");
		hud.FindControl<UIControl_Label>("mafiaName", true).text = mafiaName;
		
		// Housing is shown as two CalcHousingSpace results joined by a slash.
		hud.FindControl<UIControl_Label>("housingText", true).text = gameState.CalcHousingSpace(false, true) + "/" + gameState.CalcHousingSpace(true, true);

		string partA;
		string partB;
		RenderObject_TimeDisplay.SimplifiedTimeDisplay(gameState.shieldTimeLeft, out partA, out partB);
		hud.FindControl<UIControl_Label>("protectionTimePartA", true).text = partA;
		hud.FindControl<UIControl_Label>("protectionTimePartB", true).text = partB;
		
		// Builders text is upgrading buildings over hutches; for example, one running upgrade and
		// three hutches show 1/3.
		int numberOfBuilders = gameState.CountObjectsOfType<DEObject_Hutch>();
		int upgradingCount = gameState.CountUpgradingBuildings();
		hud.FindControl<UIControl_Label>("buildersText", true).text = upgradingCount + "/" + numberOfBuilders;
	}
	
	void UpdateCurrency()
	{
		UIControl_Container hud = owner as UIControl_Container;
		
		DEGameState gameState = GetGameState();

		if (gameState == null) 
			return;
		
		UpdateCurrencyHud(hud, gameState, DECurrencyType.Currency0, "maxCash", "meterA", true, UpdateCurrency_firstUpdate);
		UpdateCurrencyHud(hud, gameState, DECurrencyType.LifeForce, "maxBadBlue", "meterB", true, UpdateCurrency_firstUpdate);
		// The gold gauge has no max label and its fill is not resized.
		UpdateCurrencyHud(hud, gameState, DECurrencyType.CurrencyP, null, "goldGauge", false, UpdateCurrency_firstUpdate);
		// Only the first call seeds the interpolators' starting values.
		UpdateCurrency_firstUpdate = false;
	}
	
	void UpdateCurrencyHud(UIControl_Container container, DEGameState gameState, DECurrencyType currencyType, string maxControlName, string currentControlName, bool updateGauge, bool firstUpdate)
	{
		if (container == null)
		{
			DEDebug.LogError("Container is null");
			return;
		}
		
		int globalMax;
		int globalQty;
		gameState.CalcTotalCurrency(currencyType, out globalQty, out globalMax);
		
		if (maxControlName != null)
		{
			UIControl_Label maxLabel = container.FindControl<UIControl_Label>(maxControlName, true);
			if (maxLabel != null) maxLabel.text = UIText.Get("max_value") + " " + UIGroup_ResourceMeters.FormatNumber(globalMax);
		}
		
		UIControl_Container meter = container.FindControl<UIControl_Container>(currentControlName, true);
		if (meter != null)
		{
			UIHandler_HUDGaugeInterpolator interpolator = meter.FindHandler<UIHandler_HUDGaugeInterpolator>();
			if (interpolator == null)
				interpolator = meter.AddHandler<UIHandler_HUDGaugeInterpolator>();
			// On the first update the shown value starts one below the target, so the interpolator
			// sees a difference and draws the label at once. For example, a target of 500 starts
			// at 499.
			if (firstUpdate)
				interpolator.currentValue = globalQty - 1;
			interpolator.targetValue = globalQty;
			// CurrencyP meters use a fixed maximum of 2500; other currencies use the world's total
			// maximum.
			interpolator.maxValue = currencyType != DECurrencyType.CurrencyP ? globalMax : 2500;
			interpolator.updateGauge = updateGauge;
		}
	}
	
	void BuildersButtonPressed()
	{
		DEGameState gameState = GetGameState();
		if (gameState == null)
			return;
		
		DEObject_Mansion mansion = gameState.RetrieveFirst<DEObject_Mansion>();
		if (mansion == null) return;
		int hutchCount = gameState.CountObjectsOfType<DEObject_Hutch>();
		
		//do you have a free hutch that you can build?
		if (hutchCount < mansion.MaxNumberOfObjects("hutch"))
		{
			// A temporary hutch at the next level is created only to price it; with three hutches
			// it is level 4. Confirming the popup offers the currency purchase, then builds a
			// hutch through the shop handler.
			DEObject_Hutch hutch = DEObjectFactory.Create<DEObject_Hutch>("hutch");
			hutch.world = gameState;
			hutch.level = hutchCount + 1;
			DECurrencyAmount cost = DEObject.GetCost(hutch);
			PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("building_co_purchase_more",cost.ToUIString()), delegate() {
				PopupWindows.DoActionWithCurrencyOffer(gameState, cost, delegate() {
					PopupWindow_Shop.BuildStructureButtonClickHandler("hutch");
				},	"builderButtonPurchase");
			}, 60, 60,"okay_exclamation", null, true, true);
			return;
		}
		
		//are there any buildings building? offer to free up a slot
		if (gameState.CountUpgradingBuildings() > 0)
		{
			// With every hutch built and at least one upgrade running, the offer to free a builder
			// runs with no follow-up action.
			OfferToFreeBuilderAndPerformAction(null, false);
			return;
		}
		
		//must be free
		UserMessages.ReportId("building_co_all_free");
	}
	
	public static void OfferToFreeBuilderAndPerformAction(SimpleDelegate action, bool onlyIfNoFreeBuilders)
	{
		DEGameState gameState = GetGameState();
		if (gameState == null) return;
		
		//how much would it cost to upgrade all buildings?
		
		int costToFinishUpgrading = int.MaxValue;
		// Finds the upgrading structure that is cheapest to finish now. The first candidate always
		// replaces the int.MaxValue start.
		DEObject_Structure structureWithSmallestUpgradeCost = null;
		for (int i = 0; i < gameState.ObjectCount(); i++)
		{
			DEObject_Structure s = gameState.GetObjectByIndex(i) as DEObject_Structure;
			if (s != null && s.upgrading)
			{
				int current = s.ComputeRunesForFinishingUpgradeNow();
				if (structureWithSmallestUpgradeCost == null || current < costToFinishUpgrading)
				{
					structureWithSmallestUpgradeCost = s;
					costToFinishUpgrading = current;
				}
			}
		}
		if (structureWithSmallestUpgradeCost != null)
		{
			string stringKey = "building_co_free";
			
			int numberOfBuilders = gameState.CountObjectsOfType<DEObject_Hutch>();
			int upgradingCount = gameState.CountUpgradingBuildings();
			// When upgrades occupy every builder, the message says all are busy. Otherwise a
			// builder is free, and with onlyIfNoFreeBuilders the action runs at once with no
			// popup.
			if (upgradingCount >= numberOfBuilders)
			{
				stringKey = "building_co_all_busy_free";
			}
			else
			{
				if (onlyIfNoFreeBuilders)
				{
					action();
					return;
				}				
			}
			
			string finalMessage = UIText.Get(stringKey,costToFinishUpgrading.ToString());
			
			PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), finalMessage, delegate() {
				
				// Confirming spends the finish-now cost in CurrencyP, and the action runs only if
				// the finish message call returns true.
				PopupWindows.DoActionWithCurrencyOffer(gameState, DECurrencyAmount.Create(DECurrencyType.CurrencyP, costToFinishUpgrading), delegate() {
					if (UIButtonClickHandler_FinishNow.SendFinishUpgradeMessage(structureWithSmallestUpgradeCost.id))
					{
						if (action != null)
							action();
					}
				},"offerToFreeBuilder");
				
			}, 60, 60,"okay_exclamation", null, true, true);
		}
		else if (action != null)
		{
			// With no upgrade running, the action runs straight away.
			action();
		}
	}
}
#pragma warning restore 109
