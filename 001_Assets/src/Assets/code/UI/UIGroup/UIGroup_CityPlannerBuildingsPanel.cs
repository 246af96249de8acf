/*
 * Buildings bar for the city planner. Its buttons come from the planner screen's available
 * buildings, and a building is placed only by dragging it out, since clicks do nothing. Show docks
 * the bar at the bottom and fades it in. It also adds a drag-and-drop hint above the bar that
 * hides itself while any structure is selected or being moved.
 */
using Priralin;
using System.Collections.Generic;
using UnityEngine;

public class UIGroup_CityPlannerBuildingsPanel : UIGroup_ObjectSelectionBar
{
    public UIGroup_CityPlannerBuildingsPanel()
    {
        // Set in the constructor so the button size and default colour are in place before any
        // call to Show.
        buttonSizeString = "85%h,100%h";
        buttonDefaultColor = new Color(0.0f, 0.8f, 0.9f, 1.0f);
    }

    public override bool ShouldBeVisible() { return !UIGroupState.chatPanelOpen && !UIGroupState.fullScreenUIOpen; }

    public override void Show()
    {
        base.Show();

        container.MakeInfoUnique().size = "100%, 20%ss";
        container.MakeInfoUnique().offset = "0,1%h";
        container.MakeInfoUnique().align = "bottom";
        container.Realign();

        container.AddHandler(new UIHandler_AlphaFadeIn());

        UIControl_Label label = UISystem.CreateControl<UIControl_Label>("verySmallText");
        if (label != null)
        {
            label.MakeInfoUnique();
            label.info.align = "top";
            label.info.offset = "0,-4%ss";
            label.text = UIText.Get("planner_drag_and_drop");
            container.Add(label);

            label.AddHandler((UIControl c) =>
            {
                // The visible checks let each branch run only when the state flips, so Realign is
                // called once per transition instead of on every update.
                if (label.visible && Input_StructureMovement.GetSelectedOrMovingStructures().Count > 0)
                {
                    label.visible = false;
                    label.Realign();
                }
                else if (!label.visible && Input_StructureMovement.GetSelectedOrMovingStructures().Count <= 0)
                {
                    label.visible = true;
                    label.Realign();
                }
                return true;
            });
        }
    }

    protected override Dictionary<string, DEObjectQuantity> GetAvailableObjectsList()
    {
        return UIGroup.GetCurrentScreen<GameScreen_Town_CityPlanner>().availableBuildings;
    }

    protected override void DragOutHandler(DEObjectQuantity unitQuantity, UIControl_Container button)
    {
        base.DragOutHandler(unitQuantity, button);
        UIGroup.GetCurrentScreen<GameScreen_Town_CityPlanner>().StartDraggingOutBuilding(unitQuantity, button, GetDragOutPosition());
    }

    protected override void ClickHandler(DEObjectQuantity objectQuantity, UIControl_Container button)
    {
        // do nothing.
    }
}
