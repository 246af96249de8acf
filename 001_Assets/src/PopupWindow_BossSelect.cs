/// <summary>
/// Builds the henchman pop-ups: a scrolling list of hireable henchmen, an info pop-up for each
/// henchman, and a hire pop-up that pays the cost and sends a hire message. Display follows the
/// base-class order: Display_Start, then build the window with its list and cards, add it to
/// Game.uiDrawCall, and finally call Display_End. Clicking a card opens DisplayBossHirePopUp, and
/// its info button opens DisplayBossInfoPopUp. Both pop-ups go through CreateBossInfoPopUpBase,
/// which lays out the bonuses, the icon and a bottom panel. When showHireNewButton is set, the info
/// pop-up instead offers to fire the current henchman or to reopen the list.
/// </summary>
public class PopupWindow_BossSelect : PopUpWindow_HorizontalScroll<DEObject_Structure>
{
	public static DEObject_Mansion highCommand
	{
		get
		{
			return Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>();
		}
	}
	
	public static void Display()
	{
		// Must come first so an earlier list window is closed and the fade-in flag is armed before
		// the cards are built.
		PopUpWindow_HorizontalScroll<DEObject_Structure>.Display_Start();
		Priralin.UIControl_Container window = PopupWindows.CreateWindowWithTopBar(Priralin.UIText.Get("henchmen"));
		window.FindControl<Priralin.UIControl_Container>("popUpContents", true).Add<Priralin.UIControl_Container>(PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateHorizoltalListContainer(true), true);

		// The top bar height and the contents' size deduction are both 17.5%ss, so the contents
		// fill exactly the space below the bar.
		window.FindControl<Priralin.UIControl_Container>("topBar", true).MakeInfoUnique().size = "100%ss,17.5%ss";
		window.FindControl<Priralin.UIControl_Container>("popUpContents", true).MakeInfoUnique().sizeDeduction = "0,17.5%ss";
		window.FindControl<Priralin.UIControl_Container>("topBarContents", true).Add<Priralin.UIControl_Label>(PopupWindow_BossSelect.CreateDescriptionLabel(), true);

		PopupWindow_BossSelect.CreateAndAddCards(window.FindControl<Priralin.UIControl_Grid>("horizontal_list_grid", true));

		// Ties the window's open state to UIGroupState.selectBossWindow in both directions.
		PopupWindows.BindPopupToVariable(window, () => UIGroupState.selectBossWindow, delegate(bool b)
		{
			UIGroupState.selectBossWindow = b;
		});

		Game.uiDrawCall.Add<Priralin.UIControl_Container>(window, true);
		// Called after the window is in the draw tree; a height of 65 gives an 85%ss closer area.
		PopUpWindow_HorizontalScroll<DEObject_Structure>.Display_End(window, 65);
	}
	
	private static Priralin.UIControl_Label CreateDescriptionLabel()
	{
		Priralin.UIControl_Label descriptionLabel = Priralin.UISystem.CreateControl<Priralin.UIControl_Label>("mediumCleanText");
		descriptionLabel.MakeInfoUnique().fitToParentWidth = true;
		descriptionLabel.info.align = "centre";
		descriptionLabel.info.textAlign = "centre";
		descriptionLabel.info.textId = "henchmen_description";
		descriptionLabel.text = Priralin.UIText.Get("henchmen_description");
		return descriptionLabel;
	}
	
	private static void CreateAndAddCards(Priralin.UIControl_Grid grid)
	{
		// The grid is cleared first, so calling this again rebuilds the cards rather than adding
		// duplicates.
		grid.RemoveAll();
		for(int i = 0; i < DEHenchmen.count; i++)
		{
			// The henchman the home town already has is left out of the list.
			if(DEHenchmen.Get(i) != Game.lastKnownHomeTown.henchman)
			{
				grid.Add<Priralin.UIControl_Container>(PopupWindow_BossSelect.CreateBossInfoButton(DEHenchmen.Get(i)), true);
			}
		}
		grid.Realign();
		// The effect searches by id from the list container, which is why the grid's parent is
		// passed and not the grid itself.
		PopUpWindow_HorizontalScroll<DEObject_Structure>.AddFadeInCardsEffect(grid.parent);
	}
	
	public static Priralin.UIControl_Container CreateBossInfoButton(DEHenchman boss)
	{
		// A click on the card opens the hire pop-up; the top-right and bottom texts are empty, and
		// the price shows the cost amount with its currency icon.
		Priralin.UIControl_Container bossButton = PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateCardButton("card_henchmen", Priralin.UIText.Get(boss.nameTextId), string.Empty, boss.cost.amount.ToString(), string.Empty, boss.cost.iconName, PopupWindows.CreateUnitIconDrawCall(boss.iconSpriteId), new UIButtonClickHandler_Delegate(delegate
		{
			PopupWindow_BossSelect.DisplayBossHirePopUp(boss);
		}), true);
		// Run after creation so the template's own fade-in handlers are removed before
		// AddFadeInCardsEffect adds staggered ones.
		PopUpWindow_HorizontalScroll<DEObject_Structure>.SetupButtonDimensions(bossButton);
		PopUpWindow_HorizontalScroll<DEObject_Structure>.SetupButtonScaler(bossButton);

		// Re-checks the unlock condition each time it runs and enables or disables the button only
		// when its state no longer matches.
		bossButton.AddHandler(delegate(Priralin.UIControl control)
		{
			bool unlocked = boss.UnlockConditionMet(Game.lastKnownHomeTown);
			if(!bossButton.FindControl<Priralin.UIControl_Button>(true).enabled && unlocked)
			{
				UIGroup.EnableButton(bossButton);
			}
			if(bossButton.FindControl<Priralin.UIControl_Button>(true).enabled && !unlocked)
			{
				UIGroup.DisableButton(bossButton, true);
			}
			return true;
		}, null, null);
		PopUpWindow_HorizontalScroll<DEObject_Structure>.AddHandlerToInfoButton(bossButton, delegate()
		{
			PopupWindow_BossSelect.DisplayBossInfoPopUp(boss, false, false);
		});
		// Gives each card an id derived from the henchman's name text id.
		bossButton.MakeInfoUnique().id = boss.nameTextId + "_button";
		return bossButton;
	}
	
	private static string PercentageStringFromMultiplier(float multiplier)
	{
		string sign = string.Empty;
		if(multiplier > 0f)
		{
			sign = "+";
		}
		if(multiplier < 0f)
		{
			sign = "-";
		}
		// Subtracts 1 from the multiplier to get a change: 1.25 gives "+" + round(25) + "%" =
		// "+25%". The callers below only pass multipliers above 1, so the sign is always "+".
		return sign + (int)System.Math.Round((double)((multiplier - 1f) * 100f)) + "%";
	}
	
	private static Priralin.UIControl_Grid CreateBossInfoGridControl(DEHenchman boss)
	{
		Priralin.UIControl_Grid bonusGrid = Priralin.UISystem.CreateControl<Priralin.UIControl_Grid>("double_column_grid");
		bonusGrid.MakeInfoUnique().align = "top left";
		// A bonus line is added only for multipliers above 1 or a positive armor bonus. Each value
		// is passed as a lambda that reads from the henchman.
		if(boss.cashProductionBonusMultiplier > 1f)
		{
			PopupWindows.AddContentLine(bonusGrid, Priralin.UIText.Get("henchmaninfo_cash_collections"), () => PopupWindow_BossSelect.PercentageStringFromMultiplier(boss.cashProductionBonusMultiplier));
		}
		if(boss.badBlueProductionBonusMultiplier > 1f)
		{
			PopupWindows.AddContentLine(bonusGrid, Priralin.UIText.Get("henchmaninfo_bad_blue_production"), () => PopupWindow_BossSelect.PercentageStringFromMultiplier(boss.badBlueProductionBonusMultiplier));
		}
		if(boss.goldProductionBonusMultiplier > 1f)
		{
			PopupWindows.AddContentLine(bonusGrid, Priralin.UIText.Get("henchmaninfo_golden_luck"), () => PopupWindow_BossSelect.PercentageStringFromMultiplier(boss.goldProductionBonusMultiplier));
		}
		if(boss.armorBonus > 0)
		{
			PopupWindows.AddContentLine(bonusGrid, Priralin.UIText.Get("henchmaninfo_health_bonus"), () => boss.armorBonus.ToString());
		}
		string objectsUnlocked = string.Empty;
		for(int i = 0; i < boss.objectsUnlocked.Length; i++)
		{
			// Creates a throwaway object for each unlocked id to read its display name. The names
			// are joined with newlines, so two ids give "A\nB".
			objectsUnlocked = objectsUnlocked + ((i > 0) ? "\n" : string.Empty) + DEObjectFactory.Create<DEObject>(boss.objectsUnlocked[i]).spreadsheet.niceName;
		}
		// An empty unlock list adds no line.
		if(objectsUnlocked.Length > 0)
		{
			PopupWindows.AddContentLine(bonusGrid, Priralin.UIText.Get("henchmaninfo_unlock_units"), () => objectsUnlocked);
		}
		return bonusGrid;
	}

	public static Priralin.UIControl_Container DisplayBossInfoPopUp(DEHenchman boss, bool showHireNewButton, bool forceDisplayUnlockedText = false)
	{
		// The info pop-up's bottom area shows only the henchman's description text.
		Priralin.UIControl_Container bottomText = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("info_bottom_text");
		bottomText.SetTextInChildLabels(Priralin.UIText.Get(boss.descriptionTextId));
		return Game.uiDrawCall.Add<Priralin.UIControl_Container>(PopupWindow_BossSelect.CreateBossInfoPopUpBase(boss, bottomText, showHireNewButton, forceDisplayUnlockedText), true);
	}
	
	public static Priralin.UIControl_Container DisplayBossHirePopUp(DEHenchman boss)
	{
		Priralin.UIControl_Container bottomPanel = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("upgrade_panel_bottom");
		bottomPanel.FindControl<Priralin.UIControl_Button>(true).AddHandler(null, delegate(Priralin.UIControl c)
		{
			// The offer is made against the home town for the henchman's cost; the callback sends
			// a hire_henchman message that carries the henchman id.
			PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, boss.cost, delegate
			{
				DEObjectData hireMessage = new DEObjectData();
				hireMessage.SetString("id", "hire_henchman");
				hireMessage.SetInt("henchmanId", boss.id);
				// The report, sound and analytics event happen only when the message send returns
				// true.
				if(GameScreen_Town_Home.sendMessageFunc(hireMessage, false))
				{
					UserMessages.Report(Priralin.UIText.Get("you_have_hired_henchman_name", Priralin.UIText.Get(boss.nameTextId)));
					AudioManager.Play("hired_henchman");
					Analytics.LogEvent("featureUsage", "henchmanHired", boss.nameTextId, 1L);
				}
				// The list flag is cleared whether or not the send succeeded.
				UIGroupState.selectBossWindow = false;
			}, "Hire Henchman");
		}, null);
		// A second handler on the same button starts this pop-up's own closing animation.
		bottomPanel.FindControl<Priralin.UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
		{
			bottomPanel.FindParent<Priralin.UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
		}));
		Priralin.UIControl_Container hireButton = bottomPanel.FindControl<Priralin.UIControl_Container>("upgradeButton", true);
		hireButton.SetTextIdInChildLabels("hire");
		hireButton.MakeInfoUnique().id = "hire_henchman_button";
		bottomPanel.FindControl<Priralin.UIControl_Label>("time", true).text = Priralin.UIText.Get("cost_to_hire");
		// The bottom panel shows the cost's currency icon and amount next to the "cost_to_hire"
		// label.
		bottomPanel.FindControl<Priralin.UIControl_Sprite>("currency", true).MakeInfoUnique().spriteId = boss.cost.iconName;
		bottomPanel.FindControl<Priralin.UIControl_Label>("cost", true).text = boss.cost.amount.ToString();
		return Game.uiDrawCall.Add<Priralin.UIControl_Container>(PopupWindow_BossSelect.CreateBossInfoPopUpBase(boss, bottomPanel, false, false), true);
	}
	
	public static Priralin.UIControl_Container CreateBossInfoPopUpBase(DEHenchman boss, Priralin.UIControl_Container bottomContents, bool showHireNewButton, bool forceDisplayUnlockedText)
	{
		Priralin.UIControl_Container rightContents = PopupWindow_BossSelect.CreateBossInfoGridControl(boss);
		Priralin.UIControl iconDrawCall = PopupWindows.CreateUnitIconDrawCall(boss.iconSpriteId);
		iconDrawCall.info.zOffset = -0.5f;
		iconDrawCall.MakeInfoUnique().size = "75%,75%";
		string popupWindowTemplateName = "popup_contents_infolayout";
		// The title reads "henchman_current" when the pop-up is for the henchman the town already
		// has, and "henchman" otherwise.
		Priralin.UIControl_Container popUp = PopupWindows.CreateInfoLayoutPopUp((!showHireNewButton) ? Priralin.UIText.Get("henchman") : Priralin.UIText.Get("henchman_current"), 99, 95, rightContents, iconDrawCall, bottomContents, popupWindowTemplateName, Priralin.UIText.Get(boss.nameTextId));
		Priralin.UIControl_Container bottomPanel = popUp.FindControl<Priralin.UIControl_Container>("bottom_panel", true);
		// The bottom panel is resized and aligned only if the info layout template contains one.
		if(bottomPanel != null)
		{
			bottomPanel.MakeInfoUnique();
			bottomPanel.info.size = "80%,40%";
			bottomPanel.info.align = "bottom";
		}
		Priralin.UIControl_Container rightPanel = popUp.FindControl<Priralin.UIControl_Container>("right_panel", true);
		// This branch shows the current henchman, with fire and hire-new buttons placed side by
		// side from the bottom left of the right panel.
		if(showHireNewButton)
		{
			Priralin.UIControl_Container fireButton = UIGroup.CreateTextButton(Priralin.UIText.Get("henchman_fire"), UnityEngine.Color.red, "20%ss, 6%ss");
			Priralin.UIControl_Container hireNewButton = UIGroup.CreateTextButton(Priralin.UIText.Get("henchman_hire_new"), UnityEngine.Color.cyan, "20%ss, 6%ss");
			fireButton.MakeInfoUnique().align = "left bottom";
			hireNewButton.MakeInfoUnique().align = "left bottom";
			fireButton.info.offset = "0,    -2%ss";
			hireNewButton.info.offset = "22%ss,-2%ss";
			rightPanel.Add<Priralin.UIControl_Container>(fireButton, true);
			rightPanel.Add<Priralin.UIControl_Container>(hireNewButton, true);
			fireButton.FindControl<Priralin.UIControl_Button>(true).AddHandler(null, delegate(Priralin.UIControl owner)
			{
				PopupWindows.DisplayConfirmPopUp(Priralin.UIText.Get("confirm"), Priralin.UIText.Get("henchman_fire_confirm", Priralin.UIText.Get(boss.nameTextId)), delegate()
				{
					DEObjectData fireMessage = new DEObjectData();
					fireMessage.SetString("id", "fire_henchman");
					// The pop-up closes only when the fire message is sent successfully; after a
					// failed send it stays open.
					if(GameScreen_Town_Home.sendMessageFunc(fireMessage, false))
					{
						UserMessages.Report(Priralin.UIText.Get("henchman_fired", Priralin.UIText.Get(boss.nameTextId)));
						AudioManager.Play("fired_henchman");
						rightContents.FindParent<Priralin.UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
					}
				}, 60, 60, "okay_exclamation", null, true, true, null);
			}, null);
			hireNewButton.FindControl<Priralin.UIControl_Button>(true).AddHandler(null, delegate(Priralin.UIControl owner)
			{
				// Closes this pop-up and reopens the selection list, which itself closes any list
				// window already open.
				rightContents.FindParent<Priralin.UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
				PopupWindow_BossSelect.Display();
			}, null);
		}
		else if(Game.currentScreen is GameScreen_Town_Home || forceDisplayUnlockedText)
		{
			// The unlock status appears only on the home town screen or when forced; forcing it
			// always shows the unlocked text.
			if(boss.UnlockConditionMet(Game.lastKnownHomeTown) || forceDisplayUnlockedText)
			{
				PopupWindows.AddHighlightTextToRightPanel(rightPanel, Priralin.UIText.Get("henchman_unlocked"), Priralin.UIColor.green);
			}
			else if(boss.unlockOnLevel >= 0)
			{
				// A non-negative unlockOnLevel names a level title key, so level 3 looks up
				// "level_3_title".
				PopupWindows.AddHighlightTextToRightPanel(rightPanel, Priralin.UIText.Get("henchman_found_in_town", Priralin.UIText.Get("level_" + boss.unlockOnLevel + "_title")), UnityEngine.Color.yellow);
			}
			else
			{
				// A negative unlockOnLevel with the condition unmet shows the "whereabouts
				// unknown" text.
				PopupWindows.AddHighlightTextToRightPanel(rightPanel, Priralin.UIText.Get("henchman_whereabouts_unknown"), UnityEngine.Color.yellow);
			}
		}
		return popUp;
	}
}
