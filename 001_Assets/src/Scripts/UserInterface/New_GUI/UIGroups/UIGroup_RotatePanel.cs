/*
 * Shows a floating panel of actions when more than one structure is selected or being moved: a
 * rotate button and an upgrade-all button, each added only when its own conditions hold. Show
 * builds the panel from a template, drops its title, fills its grid and hands it to the draw list.
 * Hide strips the click handlers and lets the panel fade out, while Shutdown removes it at once.
 * The panel field is the only state, and IsVisible reports whether it is set.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class UIGroup_RotatePanel : UIGroup
{
	private Priralin.UIControl_Container currentPanel;
	
	public override void Shutdown()
	{
		if (currentPanel != null)
		{
			currentPanel.RemoveFromTree();
			currentPanel = null;
		}
	}
	
	public override bool IsVisible()
	{
		return currentPanel != null;
	}
	
	public override bool ShouldBeVisible()
	{
		return Input_StructureMovement.GetSelectedStructures().Count > 1 || Input_StructureMovement.GetMovingStructures().Count > 1;
	}

	public override void Show ()
	{		
		// Hide or Shutdown must clear the field between calls; a second Show without either only
		// logs an error.
		if (currentPanel != null)
		{
			DEDebug.LogError("Already showing()?");
			return;
		}
		
		currentPanel = UISystem.CreateControl<Priralin.UIControl_Container>("structureOptionsPanel");
		
		// The template's root may itself be the grid; otherwise a grid found in its subtree is
		// used.
		Priralin.UIControl_Grid grid = currentPanel as Priralin.UIControl_Grid;
		if (grid == null)
		{
			grid = currentPanel.FindControl<Priralin.UIControl_Grid>(true);
		}
		
		var title = currentPanel.FindControl<Priralin.UIControl_Label>("structureName", true);
		if (title != null)
		{
			title.RemoveFromTree();
		}
		
		AddToGrid(grid, CreateRotateButton(Input_StructureMovement.GetSelectedOrMovingStructures()[0], true));
		AddToGrid(grid, CreateUpgradeManyButton(Input_StructureMovement.GetSelectedOrMovingStructures()[0]));
		
		Game.uiDrawCall.Add<Priralin.UIControl_Container>(currentPanel);
	}
	
	public override void Hide ()
	{
		if (currentPanel != null)
		{
			// Click handlers are removed first so the fading panel can no longer trigger actions;
			// the field is cleared at once, so IsVisible turns false before the fade finishes.
			currentPanel.RemoveHandlersOfTypeRecursively<UIButtonClickHandler>();
			currentPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			currentPanel = null;
		}
	}
	
	private static void AddToGrid(UIControl_Grid grid, UIControl control)
	{
		if (control == null)
		{
			return;	
		}
		
		// Padding goes only between buttons, never before the first one.
		if (grid.ChildCount() > 0)
		{
			grid.Add<UIControl>(UISystem.CreateControl("smallPadding"));
		}
		
		grid.Add<UIControl>(control);
	}
	
	public static Priralin.UIControl CreateRotateButton(DEObject_Structure structure, bool allowCreationForMovingStructures = false)
	{
		// Returns null when fewer than two structures are selected, unless moving structures are
		// allowed and more than one is moving.
		if (Input_StructureMovement.GetSelectedStructures().Count < 2 && (allowCreationForMovingStructures == false || Input_StructureMovement.GetMovingStructures().Count <= 1))
		{
			return null;	
		}

		List<DEObject_Structure> structures = Input_StructureMovement.GetSelectedOrMovingStructures();
		for (int i = 0; structures != null && i < structures.Count; ++i)
		{
			// Each structure must be within 0.5 of the first on x or on y; for example (0,0) and
			// (3,0.2) pass, while (0,0) and (3,2) fail and give no button.
			if (Mathf.Abs(structures[i].position2D.x - structures[0].position2D.x) > 0.5f && Mathf.Abs(structures[i].position2D.y - structures[0].position2D.y) > 0.5f)
			{
				return null;
			}
		}		
		
		return CreateIconButton(Priralin.UIText.Get("rotate"), null, "icon_rotate", null, new UIButtonClickHandler_Delegate(delegate()
		{
			Input_StructureMovement.RotateMultiple();
			return;
        }));
	}
			
	private UIControl CreateUpgradeManyButton(DEObject_Structure structure)
	{
		// No upgrade button appears while anything is moving, or when the first structure is a
		// road.
		if (Input_StructureMovement.GetSelectedStructures().Count < 2 || Input_StructureMovement.GetMovingStructures().Count > 0 || structure is DEObject_Road)
		{
			return null;
		}
		
		return CreateIconButton(Priralin.UIText.Get("upgrade_all"), null, "icon_upgrade", null, new UIControlHandler_Delegate(delegate(Priralin.UIControl c) {
			// While moving shit, hide this panel
			if (Input_StructureMovement.GetMovingStructures().Count > 0)
			{
				// While structures are moving, this check hides the whole panel.
				Hide();
				return false;
			}
			return true;
		}, delegate(Priralin.UIControl c) {
			PopupWindows.DisplayConfirmPopUpWithTwoOptions(Priralin.UIText.Get("confirm"), Priralin.UIText.Get("upgrade_all_confirm"), delegate() {
				for (int i = 0; i < Input_StructureMovement.GetSelectedStructures().Count; ++i)
				{
					var selected = Input_StructureMovement.GetSelectedStructures()[i];
					int maxLevel = selected.spreadsheet.maxLevel;
					// Only structures that have a max level (-1 means none), sit below it and are
					// not already upgrading get an upgrade message; each accepted message plays
					// the first selected structure's upgrade sound.
					if (maxLevel != -1 && selected.level < maxLevel && selected.upgrading == false)
					{
						var data = new DEObjectData();
						data.SetString("id", "upgrade");
						data.SetInt("objectId", selected.id);
						if (GameScreen_Town_Home.sendMessageFunc(data, false) == true)
						{
							AudioManager.Play(Input_StructureMovement.GetSelectedStructures()[0].spreadsheet.upgradeAudioId, Input_StructureMovement.GetSelectedStructures()[0]);
						}
					}
				}
			});
			return;
		}, null));
	}
}
