/*
 * Shows a floating options panel for the city planner while structures are selected, or more than
 * one is being moved, and no blocking window is open. Update drives it: it hides the panel when
 * currentStructure no longer matches the first selected or moving structure, then compares
 * ShouldBeVisible with IsVisible to decide between Show and Hide. RepopulateMenu rebuilds the
 * panel around currentStructure, fades out the previous panel, and fills a grid with remove,
 * select-vertical, select-horizontal and rotate buttons. The remove button sends one remove
 * message per structure to the city planner screen, then flushes that screen's lists and rebuilds
 * the menu.
 */
#pragma warning disable 109
using UnityEngine;
using Priralin;

public class UIGroup_StructureOptionsPanel_CityPlanner : UIGroup_StructureOptionsPanel
{
	/// <summary>
	/// Frame number of the latest ShouldBeVisible call that found the panel not allowed; it delays
	/// showing by a frame.
	/// </summary>
	int lastInvisibleFrame = 0;

	public override bool ShouldBeVisible()
	{
		bool result =
			!UIGroupState.popUpWindowOpen			&&
			!UIGroupState.chatPanelOpen				&&
			!UIGroupState.fullScreenUIOpen			&&
			!UIGroupState.populateBuildingPanelOpen	&&
			!UIGroupState.allianceWindow			&&
			!UIGroupState.leaderboardWindow			&&
			!UIGroupState.trainWindow				&&
			!UIGroupState.shopWindow				&&
			!UIGroupState.researchWindow			&&
			!UIGroupState.selectBossWindow			&&
			UIGroupState.allowOptionsBar			&&
			(Input_StructureMovement.GetSelectedStructures().Count > 0 || Input_StructureMovement.GetMovingStructures().Count > 1);
		if (result)
		{
			// Once conditions allow, the panel still reports invisible until more than one frame
			// has passed since the last blocked frame. For example, if frame 100 was blocked,
			// frame 101 gives a difference of 1 and false, and frame 102 gives 2 and true.
			// lastInvisibleFrame is not updated on this path, so the delay only restarts after
			// another blocked frame.
			if (Time.frameCount - lastInvisibleFrame > 1)
				return true;
			return false;
		}
		
		lastInvisibleFrame = Time.frameCount;
		return false;
	}

	public override void RepopulateMenu()
	{
		// Zeroed first so the published count stays 0 when no structure is found.
		UIGroupState.structureOptionsPanelButtonCount = 0;
		
		// The first selected structure wins. Moving structures are only used when nothing is
		// selected and at least two are moving, which matches the last condition in
		// ShouldBeVisible.
		currentStructure = Input_StructureMovement.GetSelectedStructures().Count <= 0? null: Input_StructureMovement.GetSelectedStructures()[0];
		if(currentStructure == null && Input_StructureMovement.GetMovingStructures().Count > 1)
		{
			currentStructure = Input_StructureMovement.GetMovingStructures()[0];
		}
		if (currentPanel != null) 
		{
			// The old panel loses its click handlers before it fades, so it cannot react to clicks
			// during the fade-out. The reference is dropped at once so a new panel can take its
			// place.
			currentPanel.RemoveHandlersOfTypeRecursively<UIButtonClickHandler>();
			currentPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			currentPanel = null;
		}
		if (currentStructure != null)
		{
			currentPanel = UISystem.CreateControl<UIControl_Container>("structureOptionsPanel");
			currentPanel.MakeInfoUnique().offset = "0,-18%ss";
			UIControl_Grid grid = currentPanel as UIControl_Grid;
			// The grid may be the panel itself or a control inside it.
			if (grid == null) grid = currentPanel.FindControl<UIControl_Grid>();
			UIControl_Label structureName = currentPanel.FindControl<UIControl_Label>("structureName");
			//update structure name on panel
			if (structureName != null)
			{
				// With a single selection the label shows the display name, falling back to
				// objectTypeId, plus a level suffix for multi-level structures. An upgrading
				// structure shows its next level, so level 3 while upgrading reads level 4. With
				// several selected, the label is removed.
				if (Input_StructureMovement.GetSelectedStructures().Count == 1)
				{
					string name = currentStructure.spreadsheet.niceName == null ? currentStructure.objectTypeId : currentStructure.spreadsheet.niceName;
					name += (currentStructure.spreadsheet.maxLevel > 1 && currentStructure.level > 0)? (" " + UIText.Get("level") + " " + (currentStructure.level + (currentStructure.upgrading? 1: 0))) : "";
					structureName.text = name;
				}
				else
					structureName.RemoveFromTree();
			}

			// Sums the values AddToGrid returns for the four buttons and publishes the total in
			// UIGroupState.
			int addedCount = 0;
			//Fill out omg now with buttons
			addedCount += AddToGrid(grid, CreateCityPlannerRemoveButton(currentStructure));
			addedCount += AddToGrid(grid, CreateSelectMultipleVerticalButton(currentStructure));
			addedCount += AddToGrid(grid, CreateSelectMultipleHorizontalButton(currentStructure));
			addedCount += AddToGrid(grid, UIGroup_RotatePanel.CreateRotateButton(currentStructure, true));
			
			UIGroupState.structureOptionsPanelButtonCount = addedCount;
			
			Game.uiDrawCall.Add<UIControl_Container>(currentPanel, true, -1);
		}
	}
	
	public UIControl CreateCityPlannerRemoveButton(DEObject_Structure structure)
	{
		if (structure == null) return null;
		UIButtonClickHandler_Delegate.OnClickHandlerDelegate onMouseUp = delegate()
		{
			// Each selected or moving structure gets its own remove message, and the list is
			// fetched again on every pass.
			for (int i = 0; i < Input_StructureMovement.GetSelectedOrMovingStructures().Count; i++)
			{
				DEObject_Structure current = Input_StructureMovement.GetSelectedOrMovingStructures()[i];
				if (current != null)
				{
					DEObjectData data = new DEObjectData();
					data.SetString("id", "remove");
					data.SetInt("objectId", current.id);
					//This will only work for the city planner for now, it tells the screen my object has no place to go, so please remove it
					Game.GetScreen<GameScreen_Town_CityPlanner>().SendMessage(data);					
				}
			}
			// After all messages are sent, the world's add and remove lists are processed once and
			// the structures bar is rebuilt. The selection is then cleared and the menu rebuilt,
			// which drops this panel when nothing remains selected or moving.
			Game.GetScreen<GameScreen_Town_CityPlanner>().world.ProcessAddAndRemoveLists();
			Game.GetScreen<GameScreen_Town_CityPlanner>().RebuildStructuresBar();
			Input_StructureMovement.SelectStructure(null);
			RepopulateMenu();
			
		};
		// Remove button with a close icon and a red tint.
		return CreateIconButton(UIText.Get("remove"), "", "icon_close", "", new UIButtonClickHandler_Delegate(onMouseUp), Color.white, false, null, Color.red, "-3%,0");
	}

	public override void Update()
	{
		// Operator precedence makes this two separate checks. The panel hides when the first
		// selected structure differs from currentStructure, or when any structure is moving and
		// the first moving one differs.
		if (Input_StructureMovement.GetSelectedStructures().Count > 0 && currentStructure != Input_StructureMovement.GetSelectedStructures()[0] ||
			Input_StructureMovement.GetMovingStructures().Count > 0 && currentStructure != Input_StructureMovement.GetMovingStructures()[0])
		{
			Hide();
		}
		
		bool shouldBeVisible = ShouldBeVisible();
		bool currentlyIsVisible = IsVisible();
		
		if (shouldBeVisible && !currentlyIsVisible)
		{
			Show();
		}
		else if (!shouldBeVisible && currentlyIsVisible)
		{
			Hide();
		}
	}
}
