/*
 * Shows the unit-training window for the structure selected in the home town: a horizontal card
 * list, plus training-queue controls in the top bar. Every handler and callback reads the
 * selection again through currentlySelectedProducer. The title, button states, costs and sent
 * messages therefore follow whichever producer is selected when they run. Player actions reach the
 * game as DEObjectData messages ("train", "clearTrainingQueue") passed to
 * GameScreen_Town_Home.sendMessageFunc, or through
 * UIGroup_StructureOptionsPanel.SendFinishNowMessage. Display builds the window between
 * Display_Start and Display_End and binds it to UIGroupState.trainWindow.
 */
using System;
using UnityEngine;
using Priralin;


public class PopupWindow_Train : PopUpWindow_HorizontalScroll<DEObject_Structure>
{
	public static DEObject_UnitProducer currentlySelectedProducer
	{
		get {
			// Only the first selected structure counts. The result is null when nothing is
			// selected or when that structure is not a DEObject_UnitProducer.
			return Input_StructureMovement.GetSelectedStructures().Count <= 0 ? null : Input_StructureMovement.GetSelectedStructures()[0] as DEObject_UnitProducer;
		}
	}

	public static void Display()
	{
		Display_Start ();
		
		UIControl_Container popUp = PopupWindows.CreateWindowWithTopBar(UIText.Get("train_units"));
		popUp.FindControl<UIControl_Container>("popUpContents", true).Add(CreateHorizoltalListContainer(true), true);
		// gotta make this bigger to allow room for the button at the top right corner
		popUp.FindControl<UIControl_Container>("topBar", true).MakeInfoUnique().size = "100%ss,17.5%ss";
		// Takes the same 17.5%ss that the enlarged top bar gained away from the contents area.
		popUp.FindControl<UIControl_Container>("popUpContents", true).MakeInfoUnique().sizeDeduction = "0,17.5%ss";
		popUp.FindControl<UIControl_Grid>("horizontal_list_grid", true).AddHandler(new UIHandler_TrainingCardList());

		AddTrainingQueueControls(popUp);
		
		// The getter and setter let PopupWindows keep UIGroupState.trainWindow in step with this
		// window.
		PopupWindows.BindPopupToVariable(popUp, () => UIGroupState.trainWindow, newValue => UIGroupState.trainWindow = newValue );
		Game.uiDrawCall.Add(popUp, true);
		
		Display_End (popUp, 65);
	}

	private static void AddTrainingQueueControls(UIControl_Container window)
	{
		// create the training queue controls
		UIControl_Container trainingQueueControls = UISystem.CreateControl<UIControl_Container>("trainingQueueControls");

		// show or hide the next/previous buttons
		UIControl_Container navigationButtons = trainingQueueControls.FindControl<UIControl_Container>("navigationButtons", true);
		// The producer count is read once, when the controls are built. Adding or removing
		// producers later does not change the navigation buttons' visibility.
		bool shouldNavigationButtonsBeEnabled = Game.lastKnownHomeTown.CountObjectsOfType<DEObject_UnitProducer>() > 1;
		navigationButtons.visible = shouldNavigationButtonsBeEnabled;
		// The visitor stops at each button without descending into it, so only the button controls
		// have their enabled flag set.
		navigationButtons.Accept(
			delegate(UIControl c, int depth)
			{
				if(c is UIControl_Button)
				{
					(c as UIControl_Button).enabled = shouldNavigationButtonsBeEnabled;
					return VisitResult.DontDescend;
				}
				return VisitResult.KeepVisiting;
			});

		// hook up buttons
		navigationButtons.FindControl<UIControl_Container>("previousButton", true).FindControl<UIControl_Button>(true)
			.AddHandler(null, delegate
			        {
						// SelectNextUnitProducer(1) selects the producer just before the current
						// one in town index order, and SelectNextUnitProducer(-1) selects the one
						// just after it.
						SelectNextUnitProducer(1);
			        }, null);
		navigationButtons.FindControl<UIControl_Container>("nextButton", true).FindControl<UIControl_Button>(true)
			.AddHandler(null, delegate
			{
				SelectNextUnitProducer(-1);
			}, null);
		
		// set the training queue controls to show/hide depending on the structure(s) that are selected!
		UIControl_Container centralControls = trainingQueueControls.FindControl<UIControl_Container>("centralControls", true);
        // The queue controls are shown and their buttons enabled only while the selected producer
        // has something queued (capacityUsed > 0).
        centralControls.AddHandler(
            delegate(UIControl a)
            {
				bool shouldBeEnabled = false;
				if(Input_StructureMovement.GetSelectedStructures().Count > 0)
				{
					if(currentlySelectedProducer != null && 
					   currentlySelectedProducer.capacityUsed > 0)
					{
						shouldBeEnabled = true;
					}
				}
				
				centralControls.visible = shouldBeEnabled;
				centralControls.Accept(
                    delegate (UIControl c, int depth)
                    {
                        if (c is UIControl_Button)
                        {
                            (c as UIControl_Button).enabled = shouldBeEnabled;
                            return VisitResult.DontDescend;
                        }
                        return VisitResult.KeepVisiting;
                    });
                
				return true;
			}, null, null);
		
		// configure clear button
		UIControl_Container clearButton = trainingQueueControls.FindControl<UIControl_Container>("clear_button", true);
		UIGroup.TintButton(clearButton, UnityEngine.Color.cyan);
		clearButton.FindControl<UIControl_Label>(true).MakeInfoUnique(); // make defensive copy to not mess with 'finish_now_button'
		clearButton.FindControl<UIControl_Label>("upperText", true).text = string.Empty;
		clearButton.FindControl<UIControl_Sprite>("currencyIcon", true).RemoveFromTree();
		// The icon's info is made unique first, so the colour and the "-3%,0" offset set next
		// change only this button's icon.
		clearButton.FindControl<UIControl_Sprite>("icon", true).MakeInfoUnique().SetColor(UnityEngine.Color.red);
		clearButton.FindControl<UIControl_Sprite>("icon", true).info.offset	= "-3%,0";
		clearButton.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate((UIControl_Button c) =>
		{
			// The producer is read again when the player confirms. The clearTrainingQueue message
			// carries its id, and the sound plays only if sendMessageFunc returns true.
			PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"),
			                                 UIText.Get("confirm_clear_training_queue"),
			                                 () =>{
													if(currentlySelectedProducer != null)
													{
														DEObjectData data = new DEObjectData();
														data.SetString("id", "clearTrainingQueue");
														data.SetInt("objectId", currentlySelectedProducer.id);
														if(GameScreen_Town_Home.sendMessageFunc(data, false))
														{
															AudioManager.Play("ui_training_cancelled");
														}
													}
												 },
			                                 60, 60, "okay_exclamation");
		}));

		// configure "finish now" button
		UIControl_Container finishNowButton = trainingQueueControls.FindControl<UIControl_Container>("finish_now_button", true);
		// The sprite id is changed on a unique copy of the icon info, so other controls that share
		// the definition keep their sprite.
		finishNowButton.FindControl<UIControl_Sprite>("icon", true).MakeInfoUnique();
		finishNowButton.FindControl<UIControl_Sprite>("icon", true).info.spriteId = "icon_finish";
		finishNowButton.FindControl<UIControl_Label>("upperText", true).AddHandler((UIControl a)=>
		{
			if(currentlySelectedProducer != null)
			{
				// While no producer is selected, the label keeps whatever cost it last showed.
				finishNowButton.FindControl<UIControl_Label>("upperText", true).text = currentlySelectedProducer.CalcGoldToFinishProducingNow().ToString ();
			}
			return true;
		}, null, null);
		finishNowButton.FindControl<UIControl_Button>(true).AddHandler(null,
		delegate(UIControl owner)
		{
			// The confirmation text is built with the current gold cost. "okay" sends the
			// finish-now message for the producer selected at that moment.
			PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"),
			                                               UIText.Get("rush_bail_confirm", currentlySelectedProducer.CalcGoldToFinishProducingNow().ToString ()),
			                                 () => UIGroup_StructureOptionsPanel.SendFinishNowMessage(currentlySelectedProducer),
			                                 60, 60, "okay", "cancel");                
		}, null);
		UIGroup.TintButton(finishNowButton, UIColor.green);

		// add controls to window
		window.FindControl<UIControl_Container>("topBarContents", true).Add(trainingQueueControls, true);

		// The title is "train_units", or "train_vehicles" for a scrapyard, with the queue fill
		// added while it is non-empty. For example, 3 used of capacity 5 gives "<title> 3/5".
		window.AddHandler(
			delegate(UIControl a)
		{
			string title = UIText.Get("train_units");
			if(currentlySelectedProducer != null)
			{
				if(currentlySelectedProducer is DEObject_Scrapyard)
					title = UIText.Get("train_vehicles");
				if(currentlySelectedProducer.capacityUsed > 0)
					title += " " + currentlySelectedProducer.capacityUsed + "/" + currentlySelectedProducer.spreadsheet.capacity;
			}
			PopupWindows.SetTitle(window, title);
			return true;
		}, null, null);

		// update the training queue entries
		window.FindControl<UIControl_Grid>("queueGrid", true).AddHandler(new UIHandler_TrainingQueue());
	}
	
	/// <summary>
	/// Walks the town's object indices from 0, stepping by increment and wrapping at both ends, and
	/// remembers the last producer seen. When the walk reaches the selected producer with a
	/// remembered one, that one is selected. Example with producers at 2, 5 and 8 and 5 selected:
	/// increment 1 visits 0, 1, 2, … and selects 2; increment -1 visits 0, then 9, 8, … and selects
	/// 8.
	/// </summary>
	private static void SelectNextUnitProducer(int increment)
	{
		DEObject_UnitProducer previousProducer = null;
		Int32 index = 0;
		while(currentlySelectedProducer != null)
		{
			DEObject_UnitProducer up = Game.lastKnownHomeTown.GetObjectByIndex(index) as DEObject_UnitProducer;
			
			if(up == currentlySelectedProducer && previousProducer != null)
			{
				// we have come back to the original selected object -- so this was the last object. Select the previous one!
				Input_StructureMovement.SelectStructure(previousProducer);
				break;
			}
				
			// The memory is updated after the equality check. If the selected producer is the
			// first one met, the walk wraps once and selects the last producer met before
			// returning to it.
			if(up != null)
				previousProducer = up;
			
			index += increment;
			if(index >= Game.lastKnownHomeTown.ObjectCount())
				index = 0;
			if(index < 0)
				index = Game.lastKnownHomeTown.ObjectCount() - 1;
		}
		
	}

	public static UIControl_Container CreateTrainUnitButton(String objectTypeId)
	{
		// Returns null and logs an error when the factory cannot create the given type id.
		DEObject obj = DEObjectFactory.Create(objectTypeId);
		if(obj == null)
		{
			DEDebug.LogError("Unable to create button for object with type id=" + objectTypeId);
			return null;
		}
		
		obj.level = 1;
		
		// The level comes from research tech, and the cost on the next line is calculated for that
		// level, not for level 1.
		obj.level = DEObject_ResearchFacility.GetTechLevel(objectTypeId, (Game.currentScreen as GameScreen_Town).world);
		DECurrencyAmount priceData = DEObject.GetCost(obj);

		UIControl_Container trainUnitButton = 
			PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateCardButton("card_character", obj.spreadsheet.niceName, UIText.Get("level") + " " + obj.level,
			                                                                  priceData.amount.ToString(), 
			                                                                  string.Empty, priceData.iconName, 
			                                                                  PopupWindows.CreateUnitIconDrawCall(obj),
		             														  new UIButtonClickHandler_Delegate(delegate 
						{
					   		// The click goes through the currency offer for priceData. The train
					   		// message is sent only from its callback.
					   		PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, priceData, () => TrainUnitButtonClickHandler(objectTypeId), "trainUnit");
						}));
		PopUpWindow_HorizontalScroll<DEObject_Structure>.SetupButtonDimensions(trainUnitButton);
		PopUpWindow_HorizontalScroll<DEObject_Structure>.SetupButtonScaler(trainUnitButton);
						
		// set up auto-repeat button functionality
		trainUnitButton.FindControl<UIControl_Button>(true).MakeInfoUnique();
        // Auto-repeat is set on a unique copy of the button info, so other buttons made from the
        // same definition do not repeat.
        trainUnitButton.FindControl<UIControl_Button>(true).info.autoRepeat = true;
						
		// set up button enabled state
		trainUnitButton.AddHandler(
			delegate(UIControl a)
			{
				// only turn on buttons that we actually can train!
				Boolean shouldReallyBeEnabled = false;
				// The button is enabled only if the producer selected now can produce this unit
				// type. Enable and disable are called only when the state actually changes.
				if(currentlySelectedProducer != null && 
					currentlySelectedProducer.CanProduceUnit(objectTypeId))
					shouldReallyBeEnabled = true;
						
				if(!trainUnitButton.FindControl<UIControl_Button>(true).enabled)
				{
					if(shouldReallyBeEnabled)
						UIGroup.EnableButton(trainUnitButton);
				}
				if(trainUnitButton.FindControl<UIControl_Button>(true).enabled)
				{
					if(!shouldReallyBeEnabled)
						UIGroup.DisableButton(trainUnitButton);
				}
						
				// The top-left label is shown exactly when the unit cannot be trained.
				trainUnitButton.FindControl<UIControl_Label>("text_topleft", true).visible = !shouldReallyBeEnabled;
						
				return true;
			}, null, null);
						
		// show/hide the henchman unlock icon
		trainUnitButton.FindControl<UIControl_DrawCall>("henchmanUnlockedIcon", true).AddHandler(
			(UIControl owner)=>
			{
				Boolean shouldBeEnabled = false;
				// The icon shows when the producer cannot make the unit on its own but its
				// protector's henchman unlocks it. The icon is switched between opaque white and
				// fully transparent, and the material is written only when the alpha differs.
				if(currentlySelectedProducer != null && 
					!currentlySelectedProducer.CanProduceUnitIgnoreProtectorsHenchman(objectTypeId) && 
					currentlySelectedProducer.ProtectorsHenchmanUnlocksUnit(objectTypeId))
				{
					shouldBeEnabled = true;
				}
					
				if(shouldBeEnabled)
				{
					if((owner as UIControl_DrawCall).uniqueMaterial.color.a != 1)
						(owner as UIControl_DrawCall).uniqueMaterial.color = UnityEngine.Color.white;
				}
				else if(!shouldBeEnabled)
				{	
					if((owner as UIControl_DrawCall).uniqueMaterial.color.a != 0)
						(owner as UIControl_DrawCall).uniqueMaterial.color = new UnityEngine.Color(0,0,0,0);
				}
					
				return true;
			}, null, null);
						
		// Add functionality to the info button
		PopUpWindow_HorizontalScroll<DEObject_Structure>.AddHandlerToInfoButton(trainUnitButton,
																				delegate
			            														{
			                														PopupWindows.DisplayInfoPopUp(obj);			            
			           															});
		// For a type id "abc", the button id becomes "abc_TrainButton".
		trainUnitButton.MakeInfoUnique().id = obj.objectTypeId + "_TrainButton";
													
		
		return trainUnitButton;
	}
									
	private static void TrainUnitButtonClickHandler(String objectTypeId)
	{
		// Reads the selection the same way as currentlySelectedProducer. If no unit producer is
		// first in the selection, it logs an error and sends nothing.
		DEObject_UnitProducer up = Input_StructureMovement.GetSelectedStructures().Count <= 0 ? null : Input_StructureMovement.GetSelectedStructures()[0] as DEObject_UnitProducer;
		if(up == null)
		{
			DEDebug.LogError("A training camp is not selected.");
			return;
		}
		
		DEObjectData message = new DEObjectData();
		message.SetString("id", "train");
		message.SetInt("objectId", up.id);
		message.SetString("objectTypeId", objectTypeId);
		
		// The message carries the producer's id and the unit type id, and whether the send
		// succeeded is not checked.
		GameScreen_Town_Home.sendMessageFunc(message, false);
	}

}
