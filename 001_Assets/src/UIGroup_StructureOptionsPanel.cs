/*
 * Builds and maintains the panel of action buttons shown for the current structure selection. Each
 * frame, Update checks ShouldBeVisible and rebuilds through RepopulateMenu when the selection no
 * longer contains the structure the panel was built for. Show also rebuilds, and Hide fades the
 * old panel out. RepopulateMenu creates a container from the "structureOptionsPanel" template and
 * fills its grid with whatever the Create*Button factories return; each factory returns null when
 * its button does not apply. The number of buttons is published in UIGroupState, and many click
 * handlers send a message through GameScreen_Town_Home.sendMessageFunc and then call
 * RepopulateMenu so the buttons match the new structure state.
 */
using System;
using System.Collections.Generic;

public class UIGroup_StructureOptionsPanel : UIGroup
{
	public UIGroup_StructureOptionsPanel()
	{}

	/// <summary>
	/// The first selected structure at the last rebuild, or null. Update checks whether the live
	/// selection still contains it to decide when a rebuild is due.
	/// </summary>
	protected DEObject_Structure currentStructure;
	/// <summary>
	/// The panel currently on screen. Null means no panel, which is exactly what IsVisible reports,
	/// so every place that replaces or drops the panel also changes visibility.
	/// </summary>
	protected Priralin.UIControl_Container currentPanel;

	/// <summary>
	/// Removes the panel from the tree at once instead of fading it as Hide and RepopulateMenu do.
	/// </summary>
	public override void Shutdown()
	{
		if(currentPanel != null)
			currentPanel.RemoveFromTree();

		currentStructure = null;
	}

	/// <summary>
	/// Returns true only when no blocking window flag is set, the options bar is allowed, and at
	/// least one structure is selected. The combined condition must also have held for more than
	/// one frame. This method has a side effect: every false result stamps lastInvisibleFrame, so
	/// callers that poll it each frame keep the delay counter current.
	/// </summary>
	public override bool ShouldBeVisible()
	{
		bool shouldBeVisible = !UIGroupState.popUpWindowOpen
			&& !UIGroupState.chatPanelOpen
			&& !UIGroupState.fullScreenUIOpen
		    && !UIGroupState.populateBuildingPanelOpen
       		&& !UIGroupState.allianceWindow
       		&& !UIGroupState.leaderboardWindow
		    && !UIGroupState.trainWindow
		    && !UIGroupState.shopWindow
		    && !UIGroupState.researchWindow
		    && !UIGroupState.selectBossWindow
			&& UIGroupState.allowOptionsBar
		    && Input_StructureMovement.GetSelectedStructures().Count > 0;

		if(shouldBeVisible)
		{
			//Hack to prevent a flash of the options screen when a structure is ungrabbed
			//Need to delay one frame to do this right, but need to start changing prematurely to avoid
			//a frame of appearing wrong - let the button system solve the issue
			int invisFrames = UnityEngine.Time.frameCount - lastInvisibleFrame;
			if(invisFrames > 1)
				return true;
			else return false;
		}

		// The frame is stamped only on the false path, so the difference computed above always
		// measures frames since the conditions last failed.
		lastInvisibleFrame = UnityEngine.Time.frameCount;

		return false;
	}

	/// <summary>
	/// Defaults to 0, so conditions that hold from startup pass as soon as frameCount exceeds 1.
	/// </summary>
	int lastInvisibleFrame;

	/// <summary>
	/// Visibility follows the existence of the panel, not the ShouldBeVisible result. Hide and
	/// RepopulateMenu null or replace currentPanel, and that is what flips this.
	/// </summary>
	public override bool IsVisible()
	{
		return currentPanel != null;
	}

	public override void Update()
	{
		base.Update();

		// A rebuild happens only when currentStructure has left the selection entirely. Adding
		// structures while it stays selected does not trigger one here, which is why the
		// multi-select handlers call RepopulateMenu themselves.
		if(ShouldBeVisible() && !Input_StructureMovement.GetSelectedStructures().Contains(currentStructure))
			RepopulateMenu();
	}

	public override void Show()
	{
		// The base group is shown before the buttons are built.
		base.Show();

		RepopulateMenu();
	}

	public override void Hide()
	{
		if(currentPanel != null)
		{
			// The click handlers are stripped before the fade starts, so the fading panel no
			// longer reacts to presses. UIHandler_FadeOutSubtreeAndDie then takes over removal of
			// the old control.
			currentPanel.RemoveHandlersOfTypeRecursively<UIButtonClickHandler>();
			currentPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			// Dropping the reference leaves the old control to its fade handler and makes
			// IsVisible return false.
			currentPanel = null;
		}
		currentStructure = null;
		// Resets the shared count so other UI reading UIGroupState sees no buttons while the panel
		// is hidden.
		UIGroupState.structureOptionsPanelButtonCount = 0;
		base.Hide();
	}

	/// <summary>
	/// Discards any current panel and builds a fresh one for the first selected structure. It is
	/// public and called from many click handlers after they change game or selection state. With
	/// an empty selection, the count stays 0 and no panel is created, so IsVisible becomes false.
	/// </summary>
	public virtual void RepopulateMenu()
	{
		UIGroupState.structureOptionsPanelButtonCount = 0;
		// Only the first selected structure decides which buttons appear. Handlers that act on
		// several structures loop over the selection themselves.
		currentStructure =  Input_StructureMovement.GetSelectedStructures().Count > 0
						  ? Input_StructureMovement.GetSelectedStructures()[0]
						  : null;

		// This is the same fade-out as Hide, so a replaced panel stops taking clicks while it
		// disappears.
		if(currentPanel != null)
		{
			currentPanel.RemoveHandlersOfTypeRecursively<UIButtonClickHandler>();
			currentPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			currentPanel = null;
		}

		if(currentStructure != null)
		{
			currentPanel = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("structureOptionsPanel");
			// The template root may itself be the grid. Otherwise the first grid found by
			// recursive search is used. AddToGrid relies on a grid being found.
			Priralin.UIControl_Grid grid = currentPanel as Priralin.UIControl_Grid;
			if(grid == null)
				grid = currentPanel.FindControl<Priralin.UIControl_Grid>(true);

			// The name label is optional in the template. With several structures selected, it is
			// removed because a name and level describe only one structure.
			Priralin.UIControl_Label structureName = currentPanel.FindControl<Priralin.UIControl_Label>("structureName", true);
			if(structureName != null)
			{
				if(Input_StructureMovement.GetSelectedStructures().Count == 1)
				{
					string text = currentStructure.spreadsheet.niceName == null
						? currentStructure.objectTypeId
						: currentStructure.spreadsheet.niceName;

					// A level suffix is added only for upgradable types that are already built.
					// Worked example: at level 3 with upgrading true, it shows level 4, the level
					// being upgraded to. A type with maxLevel 1 shows no suffix.
					if(currentStructure.spreadsheet.maxLevel > 1 && currentStructure.level > 0)
						text += " " + Priralin.UIText.Get("level") + " " + (currentStructure.level + (currentStructure.upgrading ? 1 : 0));

					structureName.text = text;
				}
				else
				{
					structureName.RemoveFromTree();
				}
			}

			// AddToGrid returns 1 for a created button and 0 for a null one, so this sum counts
			// the buttons actually shown.
			int numButtonsCreated = 0;

			// The order of these calls is the order of the buttons in the grid. On any screen
			// other than the home town, only info, henchman and remote party buttons are offered.
			if(Game.currentScreen is GameScreen_Town_Home)
			{
				numButtonsCreated += AddToGrid(grid, CreateInfoButton(currentStructure));
				numButtonsCreated += AddToGrid(grid, CreateHenchmanButton(currentStructure));
				numButtonsCreated += AddToGrid(grid, CreateUpgradeButton(currentStructure));
				numButtonsCreated += AddToGrid(grid, CreateCollectButton(currentStructure));
				numButtonsCreated += AddToGrid(grid, CreateTrainButton(currentStructure));
	    		numButtonsCreated += AddToGrid(grid, CreateResearchButton(currentStructure));
	    		numButtonsCreated += AddToGrid(grid, CreateFinishUpgradeNowButton(currentStructure));
	    		numButtonsCreated += AddToGrid(grid, CreateFinishTrainingNowButton(currentStructure));
	    		numButtonsCreated += AddToGrid(grid, CreateFinishResearchNowButton(currentStructure));
	    		numButtonsCreated += AddToGrid(grid, CreateAlliancesButton(currentStructure));
	   			numButtonsCreated += AddToGrid(grid, CreateRemoveButton(currentStructure));
	    		numButtonsCreated += AddToGrid(grid, CreatePopulateMenu(currentStructure));
	    		numButtonsCreated += AddToGrid(grid, CreateEmptyMenu(currentStructure));
	    		numButtonsCreated += AddToGrid(grid, CreateRequestTroopsButton(currentStructure));
	    		numButtonsCreated += AddToGrid(grid, CreateRearmButton(currentStructure));
				numButtonsCreated += AddToGrid(grid, CreateRearmAllButton(currentStructure));
				numButtonsCreated += AddToGrid(grid, CreateSelectMultipleVerticalButton(currentStructure));
				numButtonsCreated += AddToGrid(grid, CreateSelectMultipleHorizontalButton(currentStructure));
				numButtonsCreated += AddToGrid(grid, CreateFinishRearmingNowButton(currentStructure, this));
				numButtonsCreated += AddToGrid(grid, CreateRearmMissileButton(currentStructure, this));
				numButtonsCreated += AddToGrid(grid, CreateThrowPartyButton(currentStructure, this));
			}
			else
			{
				numButtonsCreated += AddToGrid(grid, CreateInfoButton(currentStructure));
				numButtonsCreated += AddToGrid(grid, CreateHenchmanButton(currentStructure));
				numButtonsCreated += AddToGrid(grid, CreateThrowPartyOnAnotherTownButton(currentStructure, this));
			}

			// Publishes the count through shared state for other UI groups to read.
			UIGroupState.structureOptionsPanelButtonCount = numButtonsCreated;

			// The panel is registered for drawing only after every button has been added.
			Game.uiDrawCall.Add(currentPanel);
		}
	}

	/// <summary>
	/// Inserts a "smallPadding" control before the new button whenever the grid already has
	/// children. With an empty grid, three buttons give button, pad, button, pad, button. A null
	/// control adds nothing and returns 0. A non-null grid is required whenever the control is
	/// non-null.
	/// </summary>
	public static int AddToGrid(Priralin.UIControl_Grid grid, Priralin.UIControl control)
	{
		if(control == null)
			return 0;

		if(grid.ChildCount() > 0)
			grid.Add(Priralin.UISystem.CreateControl("smallPadding"));

		grid.Add(control);

		return 1;
	}

	public static Priralin.UIControl CreateInfoButton(DEObject_Structure structure)
    {
        // Info is offered only for a single selection.
        if(structure == null || Input_StructureMovement.GetSelectedStructures().Count > 1)
            return null;

        var handler = new UIButtonClickHandler_Delegate(()=> PopupWindows.DisplayInfoPopUp(structure));

        return UIGroup.CreateIconButton(Priralin.UIText.Get("info"), null, "icon_info", null, handler, UnityEngine.Color.white);
    }

    /// <summary>
    /// Shown only for a silo that is mid-rearm, has housing space left, and is not upgrading.
    /// CreateRearmMissileButton requires isRearming to be false, so at most one of the two silo
    /// buttons appears at a time.
    /// </summary>
    public static Priralin.UIControl_Container CreateFinishRearmingNowButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel)
    {
    	var silo = structure as DEObject_MissileSilo;
    	if(silo == null || silo.GetHousingSpaceLeft() == 0 || !silo.isRearming || silo.upgrading)
    		return null;

    	// The price is fixed when the button is built. Clicking always rebuilds the panel, which
    	// produces a button with a freshly computed price.
    	var cost = silo.CalcCostToRearmNow();
        return UIGroup.CreateIconButton(Priralin.UIText.Get("acquire_now"), cost.amount.ToString(), "icon_finish", cost.iconName,
            new UIButtonClickHandler_Delegate(() =>
            {
            	// The rearm_now message is sent only from the callback handed to
            	// DoActionWithCurrencyOffer. The sound plays only when sendMessageFunc reports
            	// success.
            	PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, cost, ()=>
            	{
					var data = new DEObjectData();
					data.SetString("id", "rearm_now");
		            data.SetInt("objectId", structure.id);
		            if(GameScreen_Town_Home.sendMessageFunc(data))
		                AudioManager.Play("ui_rearm_missile_silo");
            	}, "Acquire Missile");

            	// even if they didn't have the crystals
            	panel.RepopulateMenu();
            	
	        }), UnityEngine.Color.red);
    }

    /// <summary>
    /// Starts a rearm on an idle silo that has housing space left. It uses the normal
    /// CalcCostToRearm price and the rearm_silo message, instead of the immediate price used by the
    /// button above.
    /// </summary>
    public static Priralin.UIControl_Container CreateRearmMissileButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel)
    {
    	var silo = structure as DEObject_MissileSilo;
    	if(silo == null || silo.GetHousingSpaceLeft() == 0 || silo.isRearming || silo.upgrading)
    		return null;

    	var cost = silo.CalcCostToRearm();
        return UIGroup.CreateIconButton(Priralin.UIText.Get("acquire_missile"), cost.amount.ToString(), "icon_rearm_missile_silo", cost.iconName,
            new UIButtonClickHandler_Delegate(() =>
            {
            	PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, cost, ()=>
            	{
					var data = new DEObjectData();
					data.SetString("id", "rearm_silo");
		            data.SetInt("objectId", structure.id);
		            if(GameScreen_Town_Home.sendMessageFunc(data))
		                AudioManager.Play("ui_rearm_missile_silo");
            	}, "Acquire Missile");

            	// even if they didn't have the crystals
            	panel.RepopulateMenu();
            	
	        }), UnityEngine.Color.red);
    }

    /// <summary>
    /// Offered only when the structure's world belongs to a group (groupId not negative) and that
    /// group matches the home town's group. The party cost is taken from the home town locally
    /// before the request is queued. The building starts its party only when the server answers
    /// with status "OK"; any other status shows a message. On GameScreen_Town_Visit, the partyCost
    /// passed in has already been halved by _CreateThrowPartyButton.
    /// </summary>
    public static Priralin.UIControl_Container CreateThrowPartyOnAnotherTownButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel)
    {
		if(structure == null || structure.world == null || structure.world.groupId < 0 || Game.lastKnownHomeTown == null || Game.lastKnownHomeTown.groupId != structure.world.groupId)
			return null;

		return _CreateThrowPartyButton(structure, panel, (DEObject_UnitStorage building, DECurrencyAmount partyCost)=>
		{
			if(Game.lastKnownHomeTown.DeductCurrency(partyCost, "throw_party", "another_city"))
			{
				var request = new DEServerRequest();

				request.SetString("action", "group_throw_remote_party");
				request.SetString("id", "group_throw_remote_party");
				request.SetInt("targetGameStateId", building.world.worldId);
				request.SetInt("objectId", building.id);
				request.SetString("actorName", Game.lastKnownHomeTown.playerName);

				request.SetResponseCallback((DEObjectData responseData) =>
		        {
		            var resultStatus = responseData.GetString("status");

		            if(resultStatus == "OK")
		                building.StartParty();
		            else
						UserMessages.ReportId("sorry_couldnt_start_party");
		        });

				Game.serverConnection.Enqueue(request);

				// Clearing the selection means the RepopulateMenu call made after this action in
				// _CreateThrowPartyButton builds no panel.
				Input_StructureMovement.CancelStructureActions(); // deselect this structure
            	Input_StructureMovement.SelectStructure(null, false);
			}
			else
			{
				// Reached when DeductCurrency fails. Nothing is sent to the server in that case.
				PopupWindows.DisplayConfirmPopUp(Priralin.UIText.Get("info"), 
	                                             Priralin.UIText.Get("party_you_need_more_moolah") , null);
			}
		});
    }

    public static Priralin.UIControl_Container CreateThrowPartyButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel)
    {
    	// The currency offer uses building.costToThrowParty rather than the partyCost argument.
    	// The start_party message goes out only from the offer's callback.
    	return _CreateThrowPartyButton(structure, panel, (DEObject_UnitStorage building, DECurrencyAmount partyCost)=>
    	{
    		// if the player doesn't have enough crystals, this call will ask them to buy crystals
			PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, building.costToThrowParty, ()=>
			{
				var data = new DEObjectData();
				data.SetString("id", "start_party");
	            data.SetInt("objectId", structure.id);
	            GameScreen_Town_Home.sendMessageFunc(data);
			}, "Start Party");
        });
    }

    /// <summary>
    /// Returns null unless the structure is a party-capable unit storage that is not upgrading and
    /// parties are enabled in settings. The caller's throwPartyAction runs only after the tip popup
    /// has been dealt with and the two-option confirmation has been accepted. The panel is rebuilt
    /// right after the action.
    /// </summary>
    public static Priralin.UIControl_Container _CreateThrowPartyButton(DEObject_Structure structure, UIGroup_StructureOptionsPanel panel,
    	Action<DEObject_UnitStorage, DECurrencyAmount> throwPartyAction)
    {
    	var building = structure as DEObject_UnitStorage;
    	if(building == null || !building.canThrowParty || building.upgrading || !DE.settings.enableParty)
    		return null;

    	var cost = building.costToThrowParty;
    	// Worked example: a cost of 40 becomes 20 when visiting another town. This halved amount
    	// is both displayed on the button and passed to throwPartyAction.
    	if(Game.currentScreen is GameScreen_Town_Visit) // Half Off!
    	{
    		cost = DECurrencyAmount.Create(cost.currencyType, cost.amount/2);
    	}

    	// Each button captures its own wasEnabled flag. It starts true to match the freshly
    	// created button, so SetButtonEnabled changes nothing until a party is running.
    	bool wasEnabled = true;
        var button =  UIGroup.CreateIconButton(Priralin.UIText.Get("party"), cost.amount.ToString(), "icon_party", cost.iconName,
        	new UIControlHandler_Delegate(control =>
        	{
				// Each time this delegate is invoked, it checks whether a party is already going
				// on and dims and disables the button while one is. It re-enables the button once
				// the party ends.
				SetButtonEnabled(control as Priralin.UIControl_Container, 
					!building.isThereAPartyGoingOn, ref wasEnabled);

				return true;
			}, control=>
            {
            	// are they aware of how party works?
            	PopupWindows.DisplayDismissableTipPopUp("throw_party", Priralin.UIText.Get("tip"), Priralin.UIText.Get("party_tip"), ()=>
            	{
            		PopupWindows.DisplayConfirmPopUpWithTwoOptions(Priralin.UIText.Get("party"), 
	                                                               Priralin.UIText.Get("party_confirm", cost.ToUIString()), 
	                                                               ()=>
	                                                               {
	                                                               		throwPartyAction(building, cost);
	                                                               		panel.RepopulateMenu();
	                                                               });
            	});
            }), UnityEngine.Color.cyan);

        // Enlarges the party icon to 115% width, shifts it left by 2%, lifts its max size limits,
        // and keeps its aspect ratio.
        button.FindControl<Priralin.UIControl_Sprite>("icon", true).MakeInfoUnique().width = "115%";
        button.FindControl<Priralin.UIControl_Sprite>("icon", true).MakeInfoUnique().offset = "-2%,0";
        button.FindControl<Priralin.UIControl_Sprite>("icon", true).MakeInfoUnique().maxHeight = null;
        button.FindControl<Priralin.UIControl_Sprite>("icon", true).MakeInfoUnique().maxWidth = null;
        button.FindControl<Priralin.UIControl_Sprite>("icon", true).MakeInfoUnique().preserveAspect = true;

        return button;
    }

    public static Priralin.UIControl CreateUpgradeButton(DEObject_Structure structure)
    {
        // No upgrade button for a missing, destroyed or worldless structure, for roads, or when
        // several structures are selected.
        if(structure == null || structure.hitPoints <= 0 || structure.world == null || structure is DEObject_Road || Input_StructureMovement.GetSelectedStructures().Count > 1)
            return null;

        int maxLevel = structure.spreadsheet.maxLevel;
        // A maxLevel of -1 marks a type that cannot be upgraded. A structure that is at its cap or
        // already upgrading gets no button either.
        if(maxLevel == -1 || structure.level >= maxLevel || structure.upgrading)
            return null;

        if(structure is DEObject_ResearchFacility && (structure as DEObject_ResearchFacility).researching)
            return null;
        
        int currentLevel = structure.level;
        // The level is raised temporarily so GetCost prices the next level, then restored at once.
        // Worked example: at level 2, the button shows the level 3 cost while the structure stays
        // at level 2.
        structure.level = structure.level+1;
        DECurrencyAmount cost = DEObject.GetCost(structure);
        structure.level = currentLevel;

        var button = UIGroup.CreateIconButton(Priralin.UIText.Get("upgrade"), cost.amount.ToString(), "icon_upgrade", cost.iconName, new UIButtonClickHandler_Delegate
        	(()=> PopupWindows.DisplayStructureUpgradePopUp(structure)));

        // Gives the button a fixed id so other code can look it up.
        button.MakeInfoUnique().id = "upgradeButton";

        var mansion = structure.world.RetrieveFirst<DEObject_Mansion>();
        // When the mansion forbids the next level, the button is still shown but dimmed and
        // disabled. No handler re-enables it later; only a rebuild would.
        if(mansion != null && !mansion.CanUpgrade(structure.objectTypeId, structure.level+1))
        {
        	bool wasEnabled = true;

			SetButtonEnabled(button, false, ref wasEnabled);
        }

        return button;
    }

    public static Priralin.UIControl CreateRemoveButton(DEObject_Structure structure)
    {
    	// Only removable structure types that are not upgrading get this button.
    	if(!(structure is DEObject_Removable))
    		return null;

        if(structure.upgrading)
            return null;

        // The displayed cost is GetCost at the current level, unlike the upgrade button, which
        // prices the next level.
        DECurrencyAmount cost = DEObject.GetCost(structure);

        return UIGroup.CreateIconButton(Priralin.UIText.Get("remove"), cost.amount.ToString(), "icon_close", cost.iconName, new UIButtonClickHandler_Upgrade
                    ( true), UnityEngine.Color.white, false, null, UnityEngine.Color.red, "-3%,0");
    }

    public Priralin.UIControl CreatePopulateMenu(DEObject_Structure structure)
    {
        var building = structure as DEObject_PopulatableStructure;
        // Requires a populatable structure with room for at least one more occupant that is
        // connected to the network. Clubs are excluded unless the "Debug.PopulateClubs" player
        // pref is 1.
        if(building == null || !building.HasHousingSpace(1) ||
        	(building is DEObject_Club && UnityEngine.PlayerPrefs.GetInt("Debug.PopulateClubs", 0) != 1) || !structure.IsConnectedToNetwork())
            return null;

        if(building.upgrading)
            return null;

        // Setting populateBuildingPanelOpen makes ShouldBeVisible return false, which hides this
        // panel while the populate panel is open.
        var handler = new UIButtonClickHandler_Delegate(()=> UIGroupState.populateBuildingPanelOpen = true );

        return UIGroup.CreateIconButton(Priralin.UIText.Get("populate"), null, "icon_defend", null, handler);
    }

    public Priralin.UIControl CreateEmptyMenu(DEObject_Structure structure)
    {
    	DEObject_PopulatableStructure populatableStructure = structure as DEObject_PopulatableStructure;
    	// Offered only when the structure has occupants, is connected, and is not upgrading.
    	if(populatableStructure == null || populatableStructure.usedHousingSpace <= 0 || !structure.IsConnectedToNetwork())
    		return null;

        if(populatableStructure.upgrading)
            return null;

    	UIGroup_StructureOptionsPanel panel = this;
    	var handler = new UIButtonClickHandler_Delegate(() =>
		{
			var data = new DEObjectData();
			data.SetString("id", "empty");
            data.SetInt("objectId", populatableStructure.id);

            // Whether there was room is captured before the message is sent, because sending it
            // can change the housing figures.
            bool wasHousingSpaceLeft = populatableStructure.GetHousingSpaceLeft() > 0;

            GameScreen_Town_Home.sendMessageFunc(data);

            // The panel is rebuilt only when the button set can change. Either the structure now
            // reads as empty, so Disperse no longer applies, or it had been full, so Populate was
            // hidden. Worked example: with 10 of 10 spaces used, wasHousingSpaceLeft is false, so
            // the panel rebuilds after the send.
            if(populatableStructure.usedHousingSpace == 0 || !wasHousingSpaceLeft)
				panel.RepopulateMenu();
		});
        return UIGroup.CreateIconButton(Priralin.UIText.Get("disperse"), null, "icon_unguard", null, handler);
    }

    public Priralin.UIControl CreateFinishUpgradeNowButton(DEObject_Structure structure)
    {
        if(structure == null)
            return null;

        // Hidden when there is no upgrade or less than one second remains.
        if(!structure.upgrading || structure.timeLeftToUpgrade.TotalSeconds < 1)
            return null;

        var button = UIGroup.CreateIconButton(Priralin.UIText.Get("finish"), structure.ComputeRunesForFinishingUpgradeNow().ToString(), "icon_finish", "icon_gold", new UIButtonClickHandler_FinishNow()
		            , Priralin.UIColor.green);

        button.MakeInfoUnique().id = "finishNowButton";

        // This extra handler watches the structure. When the upgrade ends, the whole menu is
        // rebuilt, which fades this panel out and creates a fresh set without the finish button.
        button.AddHandler(new UIControlHandler_Delegate(owner=>
        {
            if(!structure.upgrading) // dynamic redraw
            {
                RepopulateMenu();

                return false;
            }
            
            return true;
        }));

        return button;
    }

    public Priralin.UIControl CreateFinishTrainingNowButton(DEObject_Structure structure)
    {
        // The price comes from the first selected structure. The click, however, sends a finish
        // message for every selected structure.
        var building = structure as DEObject_UnitProducer;
        if(building == null || !structure.IsConnectedToNetwork() || structure.upgrading)
            return null;

        int cost = building.CalcGoldToFinishProducingNow();
        if(cost <= 0)
            return null;

        return UIGroup.CreateIconButton(Priralin.UIText.Get("finish"), cost.ToString(), "icon_finish", "icon_gold"
            , new UIButtonClickHandler_Delegate(()=>
            {
                //finish producing all units that have been queued for processing
                for(int i = 0; i < Input_StructureMovement.GetSelectedStructures().Count; ++i)
                    SendFinishNowMessage(Input_StructureMovement.GetSelectedStructures()[i] as DEObject_UnitProducer);
                
                RepopulateMenu();
            }), Priralin.UIColor.green);
    }

    /// <summary>
    /// Sends finishTrainingNow for one producer and plays the spend sound only when sendMessageFunc
    /// reports success. A null producer is ignored.
    /// </summary>
    public static void SendFinishNowMessage(DEObject_UnitProducer producer)
    {
        if(producer != null)
        {
            DEObjectData data = new DEObjectData();

            data.SetString("id", "finishTrainingNow");
            data.SetInt("objectId", producer.id);
            if(GameScreen_Town_Home.sendMessageFunc(data))
                AudioManager.Play("ui_spend_gold");
        }
    }

    public Priralin.UIControl CreateFinishResearchNowButton(DEObject_Structure structure)
    {
        if(structure == null || !structure.IsConnectedToNetwork())
            return null;

        var building = structure as DEObject_ResearchFacility;
        // Offered only while the first selected structure is a research facility with research in
        // progress. The displayed price is that facility's.
        if(building != null && building.researching)
        {   
            return UIGroup.CreateIconButton(Priralin.UIText.Get("finish"), building.ComputeGoldForFinishingResearchNow().ToString(), "icon_finish", "icon_gold"
            , new UIButtonClickHandler_Delegate(()=>
            {
                // A finishResearch message is sent for each selected structure's id, and the panel
                // is rebuilt afterwards.
                for(int i = 0; i < Input_StructureMovement.GetSelectedStructures().Count; ++i)
                {
                    DEObjectData data = new DEObjectData();

                    data.SetString("id", "finishResearch");
                    data.SetInt("objectId", Input_StructureMovement.GetSelectedStructures()[i].id);

                    if(GameScreen_Town_Home.sendMessageFunc(data))
                        AudioManager.Play("ui_spend_gold");
                }

                RepopulateMenu();
            }), Priralin.UIColor.green);
        }

        return null;
    }

    public static Priralin.UIControl CreateAlliancesButton(DEObject_Structure structure)
    {
    	// Unbuilt (level 0) or unconnected structures get no alliance button, and only clubs get
    	// one at all.
    	if(structure == null || structure.level == 0 || !structure.IsConnectedToNetwork()) return null;

    	var club = structure as DEObject_Club;
    	if(club != null)
    	{
    		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate
    		(
    			()=>
	    		{
					// Opens the group view for the home town's group, not for the world the
					// structure is in.
					PopupWindow_GroupView.Display(Game.lastKnownHomeTown.groupId);
	    		}
    		);
			
			return UIGroup.CreateIconButton(Priralin.UIText.Get("alliance"), null, "icon_mafia", null, handler);
    	}

    	return null;
    }

    public static Priralin.UIControl CreateResearchButton(DEObject_Structure structure)
    {
    	var building = structure as DEObject_ResearchFacility;
        // Opens the research window for a connected research facility that is not upgrading. No
        // structure is passed to the window.
        if(building == null || building.upgrading || !structure.IsConnectedToNetwork())
            return null;

		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate
		(
			()=>
    		{
				PopupWindow_Research.Display();
    		}
		);
    	
    	return UIGroup.CreateIconButton(Priralin.UIText.Get("research"), string.Empty, "icon_research", null, handler, new UnityEngine.Color(0.8f,0.8f,1,1));
    }

	public static Priralin.UIControl CreateHenchmanButton(DEObject_Structure structure)
    {
    	// Only connected mansions get this button.
    	DEObject_Mansion mansion = structure as DEObject_Mansion;
    	if(mansion == null || !structure.IsConnectedToNetwork())
    		return null;

		// The henchman is read once at build time from the current town screen's world, and the
		// click handler captures that value.
		DEHenchman henchman = (Game.currentScreen as GameScreen_Town).world.henchman;
    	UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(
    		() =>
    		{
				// Without a henchman, the home screen opens boss selection, while other towns show
				// a notice naming that world's player. With a henchman, its info popup opens,
				// flagged by whether the player is at home.
				if(henchman == null)
				{
					if(Game.currentScreen is GameScreen_Town_Home)
						PopupWindow_BossSelect.Display();
					else
					{
	                    PopupWindows.DisplayConfirmPopUp(Priralin.UIText.Get("info"), 
		                                                 Priralin.UIText.Get("henchmen_none_hired", (Game.currentScreen as GameScreen_Town).world.playerName), null);
	                }
				}
				else
				{
					PopupWindow_BossSelect.DisplayBossInfoPopUp(henchman, Game.currentScreen is GameScreen_Town_Home);
				}
    		});

		Priralin.UIControl_Container control = null;

		// Uses the henchman's own sprite from the "unitConceptsAtlas" atlas when one is hired,
		// otherwise the generic henchman icon.
		if(henchman != null)
			control = UIGroup.CreateIconButton(Priralin.UIText.Get("henchman"), string.Empty, henchman.iconSpriteId, null, handler, new UnityEngine.Color(0.8f,0.8f,1,1), 
				false, "unitConceptsAtlas");
		else
			control = UIGroup.CreateIconButton(Priralin.UIText.Get("henchman"), string.Empty, "icon_henchman", null, handler, new UnityEngine.Color(0.8f,0.8f,1,1),
				false);

		control.MakeInfoUnique().id = "henchmenButton";
		return control;
    }

    public static Priralin.UIControl CreateCollectButton(DEObject_Structure structure)
    {
        var extractor = structure as DEObject_Extractor;
        // Offered for connected extractors that are not upgrading. Shops use the cash icon tinted
        // yellow instead of the default icon and colour.
        if(extractor == null || extractor.upgrading || !structure.IsConnectedToNetwork())
            return null;

        string spriteId = "icon_badblue";
        UnityEngine.Color iconColor = new UnityEngine.Color(1,0.5f,0.5f,1);

        if(extractor is DEObject_Shop)
        {
            spriteId = "icon_cash";
            iconColor = UnityEngine.Color.yellow;
        }

        UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(() => SendCollectMessage(extractor));

        // The upper text shows the stored amount at build time. The handler added to the
        // "upperText" label keeps it current afterwards.
        var cont = UIGroup.CreateIconButton(Priralin.UIText.Get("collect_currency"), extractor.GetCurrentStorage().ToString(), spriteId, spriteId, handler, iconColor);

        bool wasEnabled = true;
        // Dims the button whenever storage is empty and restores it once something has
        // accumulated. The captured wasEnabled flag means the look is changed only on transitions.
        cont.AddHandler(new UIControlHandler_Delegate(c=>
        {
            SetButtonEnabled (cont, (extractor.GetCurrentStorage() > 0), ref wasEnabled);

            return true;
        }));

        cont.FindControl<Priralin.UIControl_Label>("upperText", true).AddHandler(new UIControlHandler_Delegate(c=>
        {
        	Priralin.UIControl_Label text = c as Priralin.UIControl_Label;
            string currency = extractor.GetCurrentStorage().ToString();

            // The label is written only when the amount has actually changed.
            if(text.text != currency)
                text.text = currency;

            return true;
        }));

		// kind of a hack, because it's grabbed by the expression to scroll structures, but this button isn't supossed to do that at all
		cont.RemoveHandlersOfTypeRecursively<UIHandler_ButtonClickSound>();

        return cont;
    }

    /// <summary>
    /// Dims or restores a button and records the new state in the caller's wasEnabled flag. Callers
    /// keep that flag in a captured local that starts true, matching a new button. Worked example:
    /// with wasEnabled true and enabled false, every child gets alpha 0.5, except
    /// "square_button_shadow", which gets 0. Labels get a faint drop shadow, the inner button is
    /// disabled, and wasEnabled becomes false.
    /// </summary>
    private static void SetButtonEnabled(Priralin.UIControl_Container button, bool enabled, ref bool wasEnabled)
    {
        if(button == null)
            return;

        // no change
        if(enabled && wasEnabled || !enabled && !wasEnabled)
            return;

        var controls = button.FindControls<Priralin.UIControl>();
        for(int i = 0; i < controls.Count; ++i)
        {
			// Each control keeps its own base colour, white when none is set, and only the alpha
			// is changed.
			UnityEngine.Color targetColor = controls[i].info.GetColor(UnityEngine.Color.white);
            if(enabled)
                targetColor.a = 1;
            else
            {
            	// this control should be intirely invisible
            	if(controls[i].id == "square_button_shadow")
            		targetColor.a = 0;
            	else
	                targetColor.a = 0.5f;
            }

            controls[i].MakeInfoUnique().SetColor(targetColor);
        }

        // Besides the visual dimming, the first inner button control is actually switched on or
        // off.
        button.FindControl<Priralin.UIControl_Button>(true).enabled = enabled;

        // Visits every descendant. Labels get their drop shadow alpha set to 255 or 50, followed
        // by DrawCallChanged.
        button.Accept((control, depth) => 
        {
            if (control is Priralin.UIControl_Label)
            {
                control.MakeInfoUnique().dropShadowColor = "0,0,0," + (enabled ? "255" : "50");
                control.DrawCallChanged();
            }

            // keep on going
            return Priralin.VisitResult.Continue;
        });

        // The flag is updated only after the changes are applied, so an unchanged state returns
        // early on the next call.
        wasEnabled = enabled;

        // The nearest grid is realigned when there is one, so the whole button row is laid out
        // again. Otherwise only the button itself is realigned.
        Priralin.UIControl_Grid grid = button.FindParent<Priralin.UIControl_Grid>();
        if (grid != null)
            grid.Realign();
        else
            button.Realign();
    }

    public static void SendCollectMessage(DEObject_Extractor extractor)
    {
        // Guards the click path as well, so nothing is sent even if the button is pressed before
        // its enable handler has dimmed it.
        if(extractor.GetCurrentStorage() == 0) // nothing to collect anyway
        	return;

        var data = new DEObjectData();
        data.SetString("id", "collect");
        data.SetInt("objectId", extractor.id);



        GameScreen_Town_Home.sendMessageFunc(data);
    }

    public static Priralin.UIControl CreateTrainButton(DEObject_Structure structure)
    {
        // Offered for connected unit producers that are not upgrading. Scrapyards get the vehicle
        // text and icon instead of the units ones.
        var building = structure as DEObject_UnitProducer;

        if(building == null || building.upgrading || !structure.IsConnectedToNetwork())
            return null;

        var buttonAction = new UIButtonClickHandler_Delegate(()=> 
        	{
				PopupWindow_Train.Display();
        	});

        string iconText = "train_units";
		string iconSpriteId = "icon_bailout";

		if(building is DEObject_Scrapyard)
		{
	    	iconText = "train_vehicles";
	    	iconSpriteId = "icon_order_vehicle";
		}

        var button = UIGroup.CreateIconButton(Priralin.UIText.Get(iconText), null, 
			iconSpriteId, null, buttonAction);

        // The fixed id lets other code find this button.
        button.MakeInfoUnique().id = "trainButton";
        
        return button;
    }

    public Priralin.UIControl CreateRearmButton(DEObject_Structure structure)
    {
    	var trap = structure as DEObject_Trap;
        // Only spent traps, with hitPoints at 0 or below, that are not upgrading can be rearmed.
        if(trap == null || trap.upgrading || trap.hitPoints > 0)
            return null;

        var buttonAction = new UIButtonClickHandler_Delegate(()=> 
        	{
	        	// The offer is made against the structure's own world. The panel is rebuilt only
	        	// when the rearm message was sent successfully.
	        	PopupWindows.DoActionWithCurrencyOffer(structure.world, DECurrencyAmount.Create(DECurrencyType.Currency0, trap.CalcCostToRearm()), ()=>
				{
					if(SendRearmMessage(trap))
						RepopulateMenu();
				}, "Rearm Trap");
        	});

        return UIGroup.CreateIconButton(Priralin.UIText.Get("rearm"), trap.CalcCostToRearm().ToString(), "icon_rearm", "icon_cash", buttonAction);
    }

    public Priralin.UIControl CreateRearmAllButton(DEObject_Structure structure)
    {
    	if(!(structure is DEObject_Trap))
    		return null;

    	int totalCost = 0;

    	// Sums the rearm cost of every trap in the world. Worked example: traps costing 0, 50 and
    	// 30 give a total of 80. A total of 0 shows no button.
    	var allTraps = structure.world.GetObjects<DEObject_Trap>();
    	for(int i = 0; allTraps != null && i < allTraps.Length; ++i)
    	{
    		if(allTraps[i] != null)
    			totalCost += allTraps[i].CalcCostToRearm();
    	}

    	if(totalCost <= 0)
    		return null;

        var buttonAction = new UIButtonClickHandler_Delegate(()=> 
        	{
	        	// The total is fixed at build time. The callback sends a rearm message only for
	        	// traps that still need rearming when it runs.
	        	PopupWindows.DoActionWithCurrencyOffer(structure.world, DECurrencyAmount.Create(DECurrencyType.Currency0, totalCost), ()=>
				{
					// no errors checking to follow
		        	for(int i = 0; allTraps != null && i < allTraps.Length; ++i)
		        	{
		        		if(allTraps[i] != null && allTraps[i].CalcCostToRearm() > 0)
		        			SendRearmMessage(allTraps[i]);
		        	}

		        	RepopulateMenu();
				}, "Rearm All Traps");
        	});

        return UIGroup.CreateIconButton(Priralin.UIText.Get("rearm_all"), totalCost.ToString(), "icon_rearm_all", "icon_cash", buttonAction);
    }

    /// <summary>
    /// Returns whether sendMessageFunc accepted the rearm message, and false for a null trap.
    /// </summary>
    private static bool SendRearmMessage(DEObject_Trap trap)
    {
        if(trap != null)
        {
            DEObjectData data = new DEObjectData();

            data.SetString("id", "rearm");
            data.SetInt("objectId", trap.id);
            return GameScreen_Town_Home.sendMessageFunc(data);
        }

        return false;
    }

    public static Priralin.UIControl CreateRequestTroopsButton(DEObject_Structure structure)
    {
        var embassy = structure as DEObject_Club;
        // Offered for a connected, built club that has housing space left and is not upgrading.
        if(embassy == null || embassy.upgrading || embassy.GetHousingSpaceLeft() == 0 || embassy.upgrading || embassy.level == 0 || !structure.IsConnectedToNetwork())
            return null;

        var buttonAction = new UIButtonClickHandler_Delegate(()=> 
        	{
			    // Players without a group only get a message. A non-zero immediate cost is
			    // confirmed first, and then DoTroopRequest runs.
			    if(Game.lastKnownHomeTown.groupId < 0)
				{
			    	UserMessages.ReportId("request_troops_needtobelong", false);
				}
				else
				{
					if(embassy.totalCostToRequestNow > 0)
					{
				        PopupWindows.DisplayConfirmPopUp(Priralin.UIText.Get("request_troops_nobreak"), 
				                                         Priralin.UIText.Get("request_troops_confirmnow", embassy.totalCostToRequestNow.ToString()),
				                                         DoTroopRequest, 60, 60, "okay_exclamation");
					}
					else
					{
						DoTroopRequest();
					}
				}
        	});

		// When the immediate cost is 0, the cost text and gold icon are left off the button.
		string cost = embassy.totalCostToRequestNow != 0 ? embassy.totalCostToRequestNow.ToString() : null;
		string costSprite = cost == null ? null : "icon_gold";
        return UIGroup.CreateIconButton(Priralin.UIText.Get("request_troops"), cost, "icon_trooprequest", costSprite, buttonAction);
    }

    private static void DoTroopRequest()
    {
    	// Always uses the home town's first club, whichever structure the button was built for.
    	DEObject_Club embassy = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Club>();
    	string defaultText = UnityEngine.PlayerPrefs.GetString("request_troops_default_text", null);
		// Falls back to the localized default when the saved player pref is missing or empty.
		if(defaultText == null || defaultText.Length == 0)
			defaultText = Priralin.UIText.Get("request_troops_default_text");

		PopupWindows.DisplayTextEntryPopUp(Priralin.UIText.Get("request_troops_nobreak"), 
			Priralin.UIText.Get("request_troops_text"), 
			defaultText, 
			delegate(string requestText)
		    {
                // An empty submission is replaced by the localized default text.
                if(requestText == null || requestText.Length == 0)
                    requestText = Priralin.UIText.Get("request_troops_default_text");

		        // Checks gold only after the text is entered. Worked example: a cost of 30 against
		        // 10 gold shows a popup for the 20 that is missing, and nothing is sent.
		        if(embassy.totalCostToRequestNow > Game.lastKnownHomeTown.gold)
		        {
		            PopupWindows.DisplayNeedMoreCrystalsPopUp(embassy.totalCostToRequestNow-Game.lastKnownHomeTown.gold);

		            return;
		        }

		        DEObjectData messageData = new DEObjectData();

		        messageData.SetString("id", "request_troops");
		        messageData.SetInt("objectId", embassy.id);
		        messageData.SetString("requestText", requestText);

		        if(GameScreen_Town_Home.sendMessageFunc(messageData))
		            AudioManager.Play(embassy.spreadsheet.upgradeAudioId, embassy);

                // The entered text becomes the next default, whether or not sendMessageFunc
                // reported success.
                UnityEngine.PlayerPrefs.SetString("request_troops_default_text", requestText);
		    },
		    null, 30, 
		    "okay_exclamation", 75, 75);
    }

    public Priralin.UIControl CreateSelectMultipleVerticalButton(DEObject_Structure structure)
    {
        // Offered only for types that allow multiple selection, and only while a single structure
        // is selected.
        if(!structure.spreadsheet.allowMultipleSelection || Input_StructureMovement.GetSelectedStructures().Count > 1)
            return null;

		// start from top
		List<DEObject_Structure> list = new List<DEObject_Structure>();

    	// Walks down and then up the column: the offset is one row per step, taken from
    	// Map.tilesPerRow. Contains keeps the start structure from being added twice.
    	SelectMultipleContiguous(list, structure, (step)=> step*Map.tilesPerRow);
    	SelectMultipleContiguous(list, structure, (step)=> -step*Map.tilesPerRow);

    	// A run of only the selected structure itself does not justify the button.
    	if(list.Count <= 1)
    		return null;


        var buttonAction = new UIButtonClickHandler_Delegate(()=> 
        	{
        		// The list is captured at build time, selected, and followed by a rebuild, because
        		// the selection changed while still containing currentStructure.
        		Input_StructureMovement.SelectMany(list);
	            RepopulateMenu();
        	});

        return UIGroup.CreateIconButton(Priralin.UIText.Get("select_multiple"), null, "icon_multipleselect_vertical", null, buttonAction);
    }

    public Priralin.UIControl CreateSelectMultipleHorizontalButton(DEObject_Structure structure)
    {
        if(!structure.spreadsheet.allowMultipleSelection || Input_StructureMovement.GetSelectedStructures().Count > 1)
            return null;

		// start from left
		List<DEObject_Structure> list = new List<DEObject_Structure>();

    	// Same walk as the vertical button, but with a stride of one tile in each direction.
    	SelectMultipleContiguous(list, structure, (step)=> step);
    	SelectMultipleContiguous(list, structure, (step)=> -step);

    	if(list.Count <= 1)
    		return null;


        var buttonAction = new UIButtonClickHandler_Delegate(()=> 
        	{
        		Input_StructureMovement.SelectMany(list);
	            RepopulateMenu();
			});

        return UIGroup.CreateIconButton(Priralin.UIText.Get("select_multiple"), null, "icon_multipleselect_horizontal", null, buttonAction);
    }

    public Priralin.UIControl CreateSelectAllButton(DEObject_Structure structure)
    {
        // Offered only for a single selected or moving structure of a multi-selectable type that
        // is not a road. It collects every structure in the world with the same objectTypeId.
        if(!structure.spreadsheet.allowMultipleSelection || structure is DEObject_Road || Input_StructureMovement.GetSelectedOrMovingStructures().Count != 1)
            return null;

		List<DEObject_Structure> list = new List<DEObject_Structure>();

    	for(int i = 0; i < structure.world.ObjectCount(); ++i)
    	{
    		var obj = (structure.world.GetObjectByIndex(i) as DEObject_Structure);

    		if(obj != null && obj.objectTypeId == structure.objectTypeId)
    			list.Add(obj);
    	}

    	if(list.Count <= 1)
    		return null;


        var buttonAction = new UIButtonClickHandler_Delegate(()=> 
        	{
        		Input_StructureMovement.SelectMany(list);
	            RepopulateMenu();
			});

        return UIGroup.CreateIconButton(Priralin.UIText.Get("select_all"), null, "icon_select_all", null, buttonAction);
    }

    /// <summary>
    /// Maps a step count, 1, 2, 3 and so on, to a tile offset from the start tile, which fixes the
    /// direction of the walk.
    /// </summary>
    delegate int SelectMultipleContiguousIndex(int step);

    /// <summary>
    /// Adds s if it is missing, then walks outward from its tile and adds each structure of exactly
    /// the same runtime type. The walk stops at the first index outside 0 to 2500, an empty tile, a
    /// tile still occupied by s, or a different type. Structures already in the list are not added
    /// again, so both directions can share one list.
    /// </summary>
    void SelectMultipleContiguous(List<DEObject_Structure> list, DEObject_Structure s, SelectMultipleContiguousIndex selectIndex)
    {
    	var objects = s.world.navigationGrid;

		if(!list.Contains(s))
        	list.Add(s);

        int sIndex = Map.PositionToTileIndex(s.position2D);

        // look for next
        int step = 1;

        while(true)
        {
            int nextIndex = sIndex + selectIndex(step);

            if(0 <= nextIndex && nextIndex < 2500 &&
                objects[nextIndex] != null && objects[nextIndex] != s && objects[nextIndex].GetType() == s.GetType())
            {
                // A road with an ownerId of 0 or more ends the run and is not added to it.
                if(objects[nextIndex] is DEObject_Road && (objects[nextIndex] as DEObject_Road).ownerId >= 0)
                {
                	DEDebug.Log("reached dead end");
                    break; // dead ends here
                }

                if(!list.Contains(objects[nextIndex]))
                    list.Add(objects[nextIndex]);
            }
            else
                break;

            step++;
        }
    }
}
