/*
 * Builds the shop popup: a tabbed window whose five tabs each fill a horizontally scrolling list
 * of purchase cards. The cards cover structures, protection shields, in-app currency packs and
 * paid storage top-ups. Display opens the window and ties it to UIGroupState.shopWindow. The tab
 * content functions build their cards when called, so prices, limits and cooldowns come from the
 * home town's state at that point. The static goldSecretButtonVisibleCount is shared by the
 * currency tab's hidden button and the currency-pack buttons, and it steps through a multi-stage
 * secret sequence that ends with a "gold_secret" message.
 */
using System;
using Priralin;
using UnityEngine;
using Object = UnityEngine.Object;

public class PopupWindow_Shop : PopUpWindow_HorizontalScroll<DEObject_Structure>
{
	/// <summary>
	/// Progress through the secret sequence, kept for the life of the process. At 0 the hidden
	/// button is invisible, at 1 it shows at half alpha, and at 2 it is no longer added while the
	/// next currency-pack click triggers the final step. A successful "gold_secret" message resets
	/// it to 0.
	/// </summary>
	private static int goldSecretButtonVisibleCount;

	/// <summary>
	/// The tab that opens first is production, unless one of the two go-to flags picks protection
	/// or currency. Both flags are cleared after the window is built, so the next plain open lands
	/// on production again.
	/// </summary>
	public static void Display()
	{
		PopUpWindow_HorizontalScroll<DEObject_Structure>.Display_Start();
		var a = PopupWindow_Tabbed.Display(
			UIText.Get("build"),
			new[]
		{
			PopUpTab.Create (UIText.Get("build_production"), ProductionContentFunc, "22%ss,100%", !UIGroupState.shopWindowGoToRunes && !UIGroupState.shopWindowGoToProtection, "productionTabButton"),
			PopUpTab.Create (UIText.Get("build_defensive"), DefensiveContentFunc, "22%ss,100%", false, "defensiveTabButton"),
			PopUpTab.Create (UIText.Get("build_extras"), ExtrasContentFunc, "15%ss,100%", false, "extrasTabButton"),
			PopUpTab.Create (UIText.Get("build_protection"), ProtectionContentFunc, "20%ss,100%", UIGroupState.shopWindowGoToProtection, null),
			PopUpTab.Create (UIText.Get("build_currency"), CurrencyContentFunc, "20%ss,100%", UIGroupState.shopWindowGoToRunes, null)
		}

		);

		// FindControl is repeated for each edit because MakeInfoUnique is called on the returned
		// control before each property is changed.
		a.FindControl<UIControl_Container>("topBar", true).MakeInfoUnique().size = "120%ss,11.0%ss";
		a.FindControl<UIControl_Container>("topBar", true).MakeInfoUnique().offset = "0,-2%ss";
		a.FindControl<UIControl_Container>("popUpHeadingBg", true).MakeInfoUnique().offset = "0,-4%ss";
		// Binds the window to UIGroupState.shopWindow; the click handlers below close the shop by
		// setting that flag to false.
		PopupWindows.BindPopupToVariable(a, () => UIGroupState.shopWindow, (bool b) => UIGroupState.shopWindow = b);
		PopUpWindow_HorizontalScroll<DEObject_Structure>.Display_End(a, 50);

		UIGroupState.shopWindowGoToRunes = false;
		UIGroupState.shopWindowGoToProtection = false;
	}

	/// <summary>
	/// Each content function creates a list container, adds one card per item to its grid in the
	/// order written, then adds the fade-in effect to the cards.
	/// </summary>
	private static UIControl_Container DefensiveContentFunc()
	{
		var container = PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateHorizoltalListContainer(true);
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("cannon"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("wall"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("guardtower"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("mortar"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("bunker"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("embassy"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("trap_jaws"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("trap_mine"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("machinegun"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("missile_silo"));
		
		PopUpWindow_HorizontalScroll<DEObject_Structure>.AddFadeInCardsEffect(container);
		return container;
	}

	private static UIControl_Container ProductionContentFunc()
	{
		var container = PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateHorizoltalListContainer(true);
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("lawOffice"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("extractorSilver"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("storageSilver"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("barracks"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("connection"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("extractorLifeForce"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("storageLifeForce"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("garage"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("scrapyard"));
		PopUpWindow_HorizontalScroll<DEObject_Structure>.AddFadeInCardsEffect(container);
		return container;
	}
	
	private static UIControl_Container ExtrasContentFunc()
	{
		var container = PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateHorizoltalListContainer(false);
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("leaderboardStatue"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("topPlayerStatue"));
		container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseStructureButton("hutch"));

		PopUpWindow_HorizontalScroll<DEObject_Structure>.AddFadeInCardsEffect(container);
		return container;
	}

	private static UIControl_Container ProtectionContentFunc()
	{
		var container = PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateHorizoltalListContainer(false);

		// Adds one card per protection type, in index order from 0 to DEProtectionTypes.count - 1.
		for (int i = 0; i < DEProtectionTypes.count; i++)
		{
			container.FindControl<UIControl_Grid>(true).Add(CreatePurchaseProtectionButton(DEProtectionTypes.Get(i)));
		}

		PopUpWindow_HorizontalScroll<DEObject_Structure>.AddFadeInCardsEffect(container);
		return container;
	}

	private static UIControl_Container CurrencyContentFunc()
	{
		var container = PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateHorizoltalListContainer(true);
		// With more than two delivered purchases, the pack at index 3 is replaced by the one at
		// index 5. Example: three delivered purchases gives true, so index 3 is skipped and 5 is
		// shown; with zero, index 5 is skipped. Other indices are always listed.
		bool showExpensiveOption = Game.lastKnownHomeTown.CountDeliveredPurchases() > 2;

		for (int i = 0; i < DEInAppPurchases.Count(); i++)
		{
			if (i == 3 && showExpensiveOption)
				continue;
			if (i == 5 && !showExpensiveOption)
				continue;

			container.FindControl<UIControl_Grid>(true).Add(CreateBuySpecialCurrencyButton(DEInAppPurchases.GetData(i)));
		}

		// Storage top-ups for Currency0 at 10%, 50% and 100% are always offered. The LifeForce set
		// follows only if the town has a lab or a warehouse.
		container.FindControl<UIControl_Grid>(true).Add(CreateButtonForStorageFill(UIText.Get("fill_10"), "icon_cash_fill_10pc",
			DECurrencyType.Currency0, 0.1f));
		container.FindControl<UIControl_Grid>(true).Add(CreateButtonForStorageFill(UIText.Get("fill_50"), "icon_cash_fill_50pc",
			DECurrencyType.Currency0, 0.5f));
		container.FindControl<UIControl_Grid>(true).Add(CreateButtonForStorageFill(UIText.Get("fill_100"), "icon_cash_fill_100pc",
			DECurrencyType.Currency0, 1f));

		if (Game.lastKnownHomeTown.RetrieveFirst<DEObject_Lab>() != null
		    || Game.lastKnownHomeTown.RetrieveFirst<DEObject_Warehouse>() != null)
		{
			container.FindControl<UIControl_Grid>(true).Add(CreateButtonForStorageFill(UIText.Get("fill_10"), "icon_badblue_fill_10pc",
				DECurrencyType.LifeForce, 0.1f));
			container.FindControl<UIControl_Grid>(true).Add(CreateButtonForStorageFill(UIText.Get("fill_50"), "icon_badblue_fill_50pc",
				DECurrencyType.LifeForce, 0.5f));
			container.FindControl<UIControl_Grid>(true).Add(CreateButtonForStorageFill(UIText.Get("fill_100"), "icon_badblue_fill_100pc",
				DECurrencyType.LifeForce, 1f));
		}

		// The hidden button is added only during the first two secret stages (count 0 or 1).
		if (PopupWindow_Shop.goldSecretButtonVisibleCount < 2)
			container.FindControl<UIControl_Grid>(true).Add(CreateGoldHackButton());

		PopUpWindow_HorizontalScroll<DEObject_Structure>.AddFadeInCardsEffect(container);
		return container;
	}

	public static UIControl_Container CreatePurchaseStructureButton(string objectTypeId)
	{
		// Builds a template structure only to read its text, cost, limits and icon; it is never
		// placed in a world by this method.
		DEObject_Structure structure = DEObjectFactory.Create<DEObject_Structure>(objectTypeId);

		if (structure == null)
		{
			DEDebug.LogError("Unable to create button for object with type id=" + objectTypeId);
			// Callers pass this result straight to the grid's Add.
			return null;
		}
		
		// A world is attached only when the town screen is active, which lets the hutch count
		// below run; on other screens world stays null.
		if (Game.currentScreen is GameScreen_Town)
			structure.world = (Game.currentScreen as GameScreen_Town).world;
		structure.level = 1;

		// Hutch cost rises with how many exist. The level is set to one more than the existing
		// hutch count before GetCost reads it, so two hutches give level 3 and a level-3 price.
		if(objectTypeId == "hutch" && structure.world != null)
		{
			structure.level = 1 + structure.world.CountObjectsOfType<DEObject_Hutch>();
		}
		DECurrencyAmount cost = DEObject.GetCost(structure);
		var icon = PopupWindows.CreateDEObjectIconDrawCall(structure, false);
		icon.MakeInfoUnique().offset = "0,9.5%";

		// Clicking runs three steps in order: pay or be offered currency for the cost, then get or
		// free a builder, then place the structure.
		var container = PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateCardButton("card_buildings", structure.GetShopWindowText(), structure.GetBottomWindowText(), cost.amount.ToString(),
			string.Empty, cost.iconName, icon, new UIButtonClickHandler_Delegate(delegate
			{
				PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, cost, delegate
				{
					UIHandler_HUD.OfferToFreeBuilderAndPerformAction(() => BuildStructureButtonClickHandler(objectTypeId), true);
				}
                  ,"Purchase Structure");
			}));

		// The id combines the type id with "_Button", e.g. "cannon_Button".
		container.MakeInfoUnique().id = structure.objectTypeId + "_Button";

		PopUpWindow_HorizontalScroll<DEObject_Structure>.SetupButtonDimensions(container);
		PopUpWindow_HorizontalScroll<DEObject_Structure>.SetupButtonScaler(container);

		// The "text_topleft" label is hidden by default and shown again only for the mansion-level
		// hint below.
		var lowerRightLabel = container.FindControl<UIControl_Label>("text_topleft", true);
		lowerRightLabel.visible = false;

		// Cards at their quantity limit are disabled. For non-monuments, if the mansion reports a
		// later level with more room (a value above 0), the card shows that required level.
		if (structure.HasMaxQuantityBeenReached())
		{
			UIGroup.DisableButton(container, true);
			var mansion = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>();
			if (mansion != null && !(structure is DEObject_Monument))
			{
				var firstAvailable = mansion.LevelWhenMoreIsAvailable(objectTypeId);
				if (firstAvailable > 0)
				{
					lowerRightLabel.text = UIText.Get("mansion_l_n_required", firstAvailable.ToString());
					lowerRightLabel.visible = true;
				}
			}
		}
		
		structure.SetPosition(new Vector2(10, 10));

		// The info popup receives this same template structure instance, with level and world as
		// set above.
		PopUpWindow_HorizontalScroll<DEObject_Structure>.AddHandlerToInfoButton(container, delegate()
		{ PopupWindows.DisplayInfoPopUp(structure); });

		return container;
	}

	public static void BuildStructureButtonClickHandler(string objectTypeId)
	{
		// New structures are placed at the map point under the centre of the screen, then the shop
		// closes.
		Input_StructureMovement.BuildStructureAtPosition (objectTypeId, Map.ScreenToMap(new Vector2(Screen.width / 2f, Screen.height / 2f)));

		UIGroupState.shopWindow = false;
	}

	/// <summary>
	/// Wraps CreateCardButton with a sprite icon sized to 80% of the card and nudged up 6%, keeping
	/// its aspect ratio.
	/// </summary>
	private static UIControl_Container CreateCardButtonWithIcon(string cardTemplateControlId, string lowerText, string bottomText, string upperText, string currencyIcon, UIControlHandler handlerToAdd, string iconSpriteId, string atlasId, string materialPath)
	{
		var icon = CreateIconDrawCall(atlasId, iconSpriteId, materialPath);

		UIControl_Sprite iconSprite = icon.FindControl<UIControl_Sprite>(true);
		iconSprite.MakeInfoUnique().spriteId = iconSpriteId;
		iconSprite.info.preserveAspect = true;
		iconSprite.info.height = "80%";
		iconSprite.info.offset = "0,6%";
		iconSprite.info.align = "center";

		var button = PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateCardButton(cardTemplateControlId, lowerText, bottomText, upperText, string.Empty, currencyIcon,
			icon, handlerToAdd);

		return button;
	}

	/// <summary>
	/// Builds a sprite draw call from the "sprite_drawcall" template and points it at the given
	/// atlas, material and sprite. It returns null if the control, the atlas, the named sprite or
	/// the inner sprite control cannot be found.
	/// </summary>
	public static UIControl_DrawCall CreateIconDrawCall (string atlasId, string spriteId, string materialPath)
	{
		var icon = UISystem.CreateControl<UIControl_DrawCall>("sprite_drawcall");

		if (icon == null)
		{
			Debug.LogError("Unable to create drawcall");
			return null;
		}

		icon.MakeInfoUnique ();
		icon.info.atlasId = atlasId;
		icon.info.materialPath = materialPath;
		icon.info.zOffset = -0.5f;
		icon.info.zOffsetId = string.Empty;
		icon.info.offset = "0,0";
		icon.info.align = "center";

		// The atlas is read after atlasId and materialPath are set.
		var atlas = icon.atlas;
		if (atlas == null)
		{
			DEDebug.LogError("Unable to retrieve atlas");
			return null;
		}
		var sprite = atlas.FindSprite (spriteId);
		if (sprite == null)
		{
			DEDebug.LogWarning("Unable to retrieve sprite: " + spriteId);
			return null;
		}

		var iconSprite = icon.FindControl<UIControl_Sprite> (true);
		if (iconSprite == null)
		{
			Debug.Log ("Unable to find sprite control");
			return null;
		}
		iconSprite.MakeInfoUnique ();
		// The id is copied from the sprite found in the atlas, so it matches only after the lookup
		// above succeeds.
		iconSprite.info.spriteId = sprite.id;

		return icon;
	}

	
	/// <summary>
	/// Builds one shield card. When the shield can be bought, the top text shows its full cooldown
	/// in days, e.g. "… 7d". Otherwise it shows the time left on the current cooldown.
	/// </summary>
	private static UIControl_Container CreatePurchaseProtectionButton(DEProtectionType protectionType)
	{
		string topText;
		if (Game.lastKnownHomeTown.CanPurchaseShield(protectionType))
			topText = UIText.Get("cooldown_time") + " " + protectionType.coolDownDays + "d";
		else
			topText = UIText.Get("cooldown_time_left") + " " + RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(Game.lastKnownHomeTown.GetShieldCoolDown(protectionType), true);


		// The click handler is passed as null and added afterwards, because its body refers to
		// container, which exists only once this call returns.
		var container = CreateCardButtonWithIcon("card_character", UIText.Get(protectionType.textId), topText, protectionType.cost.amount.ToString(), protectionType.cost.iconName,
			null,
			"icon_protection", "UI2Atlas", "Atlases/UI2AtlasMaterial");
		
		container.FindControl<UIControl_Button>(true)
			.AddHandler(new UIButtonClickHandler_Delegate(delegate
			{
				// Purchase order: pay or be offered currency, confirm, then send "purchase_shield"
				// with the shield's id. Only a true send result greys the card, disables
				// "inner_button" and plays the spend sound.
				PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, protectionType.cost, delegate ()
				{
					PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"), UIText.Get("protection_buy_confirm", UIText.Get(protectionType.textId).ToLower(), protectionType.cost.amount.ToString()),
						delegate()
						{
							DEObjectData buyShieldMessage = new DEObjectData();
							buyShieldMessage.SetString("id", "purchase_shield");
							buyShieldMessage.SetInt("shieldId", protectionType.id);
							if(GameScreen_Town_Home.sendMessageFunc(buyShieldMessage, false))
							{
								UIHandler_BlackAndWhiteOnIAP.SetShaderRecursively(container, "UITransparentBW");
								container.FindControl<UIControl_Button>("inner_button", true).enabled = false;
								AudioManager.Play("ui_spend_gold");
                            }
						}, 60, 60, "okay_exclamation");
				}, "Protection");
			}));

		
		// Drops the "backwatched_sprite" child when the card template has one; the lookup is
		// repeated rather than stored.
		if(container.FindControl<UIControl_Container>("backwatched_sprite", true) != null)
			container.FindControl<UIControl_Container>("backwatched_sprite", true).RemoveFromTree();

		PopUpWindow_HorizontalScroll<DEObject_Structure>.SetupButtonDimensions(container);
		PopUpWindow_HorizontalScroll<DEObject_Structure>.SetupButtonScaler(container);

		// A shield still on cooldown gets a disabled card, matching the cooldown text chosen
		// above.
		if (!Game.lastKnownHomeTown.CanPurchaseShield(protectionType))
			UIGroup.DisableButton(container, true);
		
		container.FindControl<UIControl_Label>("text_topleft", true).visible = false;

		// The info button shows the same general protection description for every shield type.
		PopUpWindow_HorizontalScroll<DEObject_Structure>.AddHandlerToInfoButton(container, () =>
		{
			PopupWindows.DisplayConfirmPopUp(UIText.Get("protection_menu"), UIText.Get("protection_description"), null, 80, 80, "okay_exclamation");
		});

		return container;
	}

	private static UIControl_Container CreateBuySpecialCurrencyButton(DEInAppPurchases.IAPData data)
	{
		// A click goes to the final secret step only if the reward was never given and stage 2 is
		// reached. In that case it closes the shop and confirms, then sends "gold_secret", and
		// only on success resets the stage to 0. Every other click orders the in-app product.
		var container = CreateCardButtonWithIcon("card_gold", UIText.Get(data.titleTextId), string.Empty, string.Empty, string.Empty, new UIButtonClickHandler_Delegate(delegate
		{
			if (!Game.lastKnownHomeTown.goldSecretAwarded && PopupWindow_Shop.goldSecretButtonVisibleCount == 2)
			{
				UIGroupState.shopWindow = false;
				PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("gold_secret_step_2"), delegate
				{
					DEObjectData message = new DEObjectData();
					message.SetString("id", "gold_secret");
					if(GameScreen_Town_Home.sendMessageFunc(message, false))
					{
						AudioManager.Play ("gold_secret_step_2");
						PopupWindow_Shop.goldSecretButtonVisibleCount = 0;
					}
					
				}, 60, 60, "okay_exclamation");
			}
			else
			{
				GameInAppPurchaseManager.OrderPurchase(data.productId);
			}
		}),data.icon, "UI2Atlas", "Atlases/UI2AtlasMaterial");
		
		PopUpWindow_HorizontalScroll<DEObject_Structure>.SetLabelText(container, "text_gold_amount", BuildIAPLowerText(data));

		// Store prices may not be known yet, so this handler keeps checking. It returns true while
		// GetProductPrice gives null and returns false once it has filled the price, the "percent
		// more" label (or removed "text_old_price") and the promo text.
		container.AddHandler(new UIControlHandler_Delegate(
			delegate(UIControl c)
			{
				string priceString = GameInAppPurchaseManager.GetProductPrice(data.productId);
				if(priceString != null)
				{
					container.FindControl<UIControl_Label>("text_new_price", true).text = DECurrencySymbols.FormatPrice(priceString);
					
					var percentMore = CalcPercentMore(data);

					if(percentMore == null)
					{
						if(container.FindControl<UIControl_Container>("text_old_price", true) != null)
							container.FindControl<UIControl_Container>("text_old_price", true).RemoveFromTree();
					}
					else
					{
						PopUpWindow_HorizontalScroll<DEObject_Structure>.SetLabelText(container, "text_old_price", DECurrencySymbols.FormatPrice(percentMore));
					}
					PopUpWindow_HorizontalScroll<DEObject_Structure>.SetLabelText(container, "text_new_price_only", UIText.Get(data.promoTextId));

					return false;
				}

				return true;
			}));

		// Both IAP handlers are attached to every currency-pack card.
		container.AddHandler(new UIHandler_BlackAndWhiteOnIAP());
		container.AddHandler(new UIHandler_DisableButtonsOnIAP());


		return container;
	}

	/// <summary>
	/// Compares this pack's runes per unit of price with the pack at index 0, rounded to the
	/// nearest 5%. Example: index 0 gives 100 runes for 1.0 (100 per unit), this pack 600 for 5.0
	/// (120 per unit). The ratio minus 1 is 0.2; times 20 is 4; rounded and times 5 is 20, giving
	/// the "20%" text.
	/// </summary>
	private static string CalcPercentMore(DEInAppPurchases.IAPData data)
	{
		var cheapest = DEInAppPurchases.GetData(0);
		// Returns null for the index-0 pack itself, so it never shows a bonus.
		if(cheapest == null || data == null || data.productId == cheapest.productId)
			return null;

		float cheapestUnits, thisDataUnits;
		// Returns null when either price is unavailable or below 0.1 units, which also keeps the
		// divisions below from using a zero price.
		if(!GameInAppPurchaseManager.TryGetProductPriceUnits(cheapest.productId, out cheapestUnits) || !GameInAppPurchaseManager.TryGetProductPriceUnits(data.productId, out thisDataUnits)
			|| cheapestUnits < 0.1f || thisDataUnits < 0.1f)
			return null;
		
		
		float cheapestPerUnitCost = cheapest.runes / cheapestUnits;
		float dataPerUnitCost = data.runes / thisDataUnits;

		if(cheapestPerUnitCost <= 0.001f) 
			return null;

		int diff = (int)(Mathf.Round((dataPerUnitCost/cheapestPerUnitCost - 1) * 20) * 5);

		// Packs worth the same as or less than the index-0 pack per unit get no label.
		if(diff <= 0)
			return null;
		else
			return UIText.Get("nn_percent_more_exclamation", diff.ToString());

		
	}

	private static string BuildIAPLowerText(DEInAppPurchases.IAPData data)
	{
		return data.runes + " " + UIText.Get("crystals");
	}



	/// <summary>
	/// Builds the secret-sequence button for stage 0 or 1. Five presses on one instance close the
	/// shop and show that stage's popup. Confirming advances the shared stage and removes the
	/// handlers under the button's parent. The press count lives in this closure, so it restarts
	/// whenever the tab is rebuilt.
	/// </summary>
	private static UIControl_Container CreateGoldHackButton()
	{
		bool visible = (PopupWindow_Shop.goldSecretButtonVisibleCount == 1);
		int goldHackButtonPresses = 0;

		var container = CreateCardButtonWithIcon("card_gold", string.Empty, string.Empty, string.Empty, "icon_gold",
			new UIButtonClickHandler_Delegate(delegate(UIControl_Button owner)
			{
				if (!visible)
				{
					// The pre-increment means only the fifth press matches; later presses on the
					// same button do not reopen the popup.
					if (++goldHackButtonPresses == 5)
					{
						UIGroupState.shopWindow = false;
						PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("gold_secret_step_0"),
							delegate
							{
								AudioManager.Play ("gold_secret_step_0");
								PopupWindow_Shop.goldSecretButtonVisibleCount++;
								owner.parent.RemoveHandlersOfTypeRecursively<UIControlHandler> ();
							}, 60, 60, "okay_exclamation");
					}

				}
				else
				{
					if (++goldHackButtonPresses == 5)
					{
						UIGroupState.shopWindow = false;
						PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("gold_secret_step_1"), delegate
						{
							AudioManager.Play ("gold_secret_step_1");
							PopupWindow_Shop.goldSecretButtonVisibleCount++;
							owner.parent.RemoveHandlersOfTypeRecursively<UIControlHandler> ();
						}, 60, 60, "okay_exclamation");
					}
				}
			}), "icon_crystals_iap_4", "UI2Atlas", "Atlases/UI2AtlasMaterial");

		// Clears every label. Sprites are made fully transparent at stage 0 and half transparent
		// at stage 1, so the card carries no text either way.
		container.Accept (new UIControlVisitorDel.VisitDelegate ( (c, depth) =>
			{
				if (c is UIControl_Label)
					(c as UIControl_Label).text = string.Empty;
				if (c is UIControl_Sprite)
					c.MakeInfoUnique ().SetColor (new Color (1, 1, 1, visible ? 0.5f : 0));

				return VisitResult.searchingChildren;
			}));

		// At stage 0 the card is also narrowed to 10% of screen size, leaving only a thin target.
		if (!visible)
			container.MakeInfoUnique ().size = "10%ss,100%";

		return container;
	}

	/// <summary>
	/// Builds a top-up card for a share of storage (0.1, 0.5 or 1). The gold cost and units filled
	/// are computed once here and captured by both handlers, so the labels and popup show these
	/// values, not later ones.
	/// </summary>
	private static UIControl_Container CreateButtonForStorageFill(string title, string icon, DECurrencyType currencyType, float percentage)
	{
		int goldCost, unitsFilled;

		Game.lastKnownHomeTown.ComputeRunesForStorageFill (currencyType, percentage, out goldCost, out unitsFilled);
		var container = CreateCardButtonWithIcon (currencyType == DECurrencyType.LifeForce ? "card_badblue" : "card_cash", string.Empty, string.Empty, string.Empty, "icon_gold",
			new UIButtonClickHandler_Delegate (delegate {
				// The currency name is wrapped in its colour and followed by a white colour code,
				// so the remaining popup text returns to white.
				var text = UIText.Get ("top_up_currency_reserves_amount", DECurrencyTypeName.GetColor (currencyType) + DECurrencyTypeName.Name (currencyType) + "#FFFFFFFF", UIGroup_ResourceMeters.FormatNumber (goldCost), UIGroup_ResourceMeters.FormatNumber (unitsFilled));
                PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), text,
                    delegate ()
					{
						SendFillStoragesMessage(currencyType, percentage);
					}, 60, 60, "okay", "cancel");
			}), icon, "UI2Atlas", "Atlases/UI2AtlasMaterial"); 

		if (container == null) {
			DEDebug.LogError ("CreateButtonForStorageFill - failed to create contained");
			return null;
		}

		// Tracks whether the card is currently greyed, so the shader swap runs only on a change
		// and not on every handler call.
		bool isBlackAndWhiteShaderActive = false;

		container.AddHandler (new UIControlHandler_Delegate (delegate (UIControl c) {
			PopUpWindow_HorizontalScroll<DEObject_Structure>.SetLabelText (container, "text_title", title);
			PopUpWindow_HorizontalScroll<DEObject_Structure>.SetLabelText (container, "text_price", goldCost.ToString());
			PopUpWindow_HorizontalScroll<DEObject_Structure>.SetLabelText (container, "text_bottom", DECurrencyTypeName.GetColor (currencyType) + UIGroup_ResourceMeters.FormatNumber (unitsFilled) + " " + DECurrencyTypeName.Name (currencyType));

			// A zero cost, e.g. storage already full, greys and disables the card once the shader
			// swap succeeds. A positive cost restores the normal shader and re-enables the card,
			// but only if it was greyed.
			if(goldCost == 0 && !isBlackAndWhiteShaderActive)
			{
				if(UIHandler_BlackAndWhiteOnIAP.SetShaderRecursively(container, "UITransparentBW"))
				{
					container.FindControl<UIControl_Button>(true).MakeInfoUnique();
					container.FindControl<UIControl_Button>(true).enabled = false;
					isBlackAndWhiteShaderActive = true;
				}
			}
			else if(goldCost > 0)
			{
				if(isBlackAndWhiteShaderActive && UIHandler_BlackAndWhiteOnIAP.SetShaderRecursively(container, "UITransparent"))
				{
					container.FindControl<UIControl_Button>(true).MakeInfoUnique();
					container.FindControl<UIControl_Button>(true).enabled = true;
					isBlackAndWhiteShaderActive = false;
				}
			}
			return true;
		}));

		return container;
	}

	/// <summary>
	/// Asks the game to fill the chosen currency storage by the given share. A true send result
	/// plays the fill sound; false plays the "not enough gold" sound. If no send function is set,
	/// it logs an error and sends nothing.
	/// </summary>
	public static void SendFillStoragesMessage(DECurrencyType ct, float percentage)
	{
		DEObjectData message = new DEObjectData();
		message.SetString ("id", "fillCurrencyStorage");
		message.SetCurrencyType ("currencyType", ct);
		message.SetFloat ("percentage", percentage);

		if (GameScreen_Town_Home.sendMessageFunc != null) {
			if (GameScreen_Town_Home.sendMessageFunc (message, false))
				AudioManager.Play ("ui_fill_up_storages");
			else
				AudioManager.Play ("ui_not_enough_gold");
		} else {
			DEDebug.LogError ("Invalid sendMessageFunc");
		}
	}
}
