/*
 * Shows a Build/Cancel panel while structures are being moved and buildSelectedStructure is set.
 * Show takes the first moving structure and labels the panel with its name. It then fills the
 * panel's grid with two buttons, which call Input_StructureMovement to commit or cancel the build.
 * Hide strips the click handlers and lets the panel fade out. The field currentPanel is the only
 * handle to the shown panel, and IsVisible reads it.
 */
using Priralin;
using UnityEngine;


public class UIGroup_BuildPanel : UIGroup
{
  private UIControl_Container currentPanel;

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
    return (Input_StructureMovement.GetMovingStructures().Count > 0 && Input_StructureMovement.buildSelectedStructure);
  }

  public override void Show()
  {
    if (currentPanel != null)
    {
      DEDebug.LogError("Already showing()?");
      return;
    }

    // Only the first moving structure is used. An empty list yields null, which logs an error and
    // returns without creating a panel, so IsVisible stays false.
    var structure = Input_StructureMovement.GetMovingStructures().Count <= 0
      ? null
      : Input_StructureMovement.GetMovingStructures()[0];

    if (structure == null)
    {
      DEDebug.LogError("Invalid structure");
      return;
    }

    currentPanel = UISystem.CreateControl<UIControl_Container>("structureOptionsPanel");
    // The template's root may itself be the grid; if not, the first grid in its subtree is used.
    var grid = currentPanel as UIControl_Grid;
    if (grid == null)
      grid = currentPanel.FindControl<UIControl_Grid>(true);

    // Update name
    var structureLabel = currentPanel.FindControl<UIControl_Label>("structureName", true);
    if (structureLabel != null)
    {
      // Falls back to objectTypeId only when niceName is null, so an empty niceName is still
      // shown.
      string name = structure.spreadsheet.niceName == null ? structure.objectTypeId : structure.spreadsheet.niceName;
      structureLabel.text = name;
    }

    AddToGrid(grid, CreateBuildButton(structure));
    AddToGrid(grid, CreateCancelButton(structure));

    

    Game.uiDrawCall.Add(currentPanel);
   
  }

  public override void Hide()
  {
    if (currentPanel != null)
    {
      // Click handlers are removed first so neither button can fire while the panel fades out.
      currentPanel.RemoveHandlersOfTypeRecursively<UIButtonClickHandler>();
      currentPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
      currentPanel = null;
    }
  }

  private static void AddToGrid(UIControl_Grid grid, UIControl control)
  {
    if (control == null)
      return;

    // Padding goes only between items. The first control is added alone, the second is preceded by
    // a "smallPadding" control, so Build and Cancel give the grid three children.
    if (grid.ChildCount() > 0)
      grid.Add(UISystem.CreateControl("smallPadding"));

    grid.Add(control);
  }

  public static UIControl CreateBuildButton(DEObject_Structure structure)
  {
    if (structure == null)
      return null;

    // Setting the level happens as soon as the button is created, before any click.
    structure.level = 1;

    var handler = new UIButtonClickHandler_Delegate(() => { Input_StructureMovement.CommitBuild(true); });

    return CreateIconButton(UIText.Get("build_action"), string.Empty, "icon_build", null, handler, Color.white, false);
  }

  public static UIControl CreateCancelButton(DEObject_Structure structure)
  {
    if (structure == null)
      return null;

    var handler = new UIButtonClickHandler_Delegate(() => { Input_StructureMovement.CancelBuild(); });
    // Unlike Build, this label is a literal rather than a UIText lookup. The button is tinted red,
    // offset, and tagged with metadata.
    var button = CreateIconButton("Cancel", string.Empty, "icon_close", null, handler, Color.white, false, null,
      Color.red, "-3%,0");
    button.info.metadata = "ui_button_cancel";

    return button;
  }
}
