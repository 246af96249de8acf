/*
 * Panel for putting units into the selected unit-storage building. Show binds the first selected
 * structure, and Update closes the panel once that selection is gone or changed. Each click sends
 * one unit from the home world's available units to the building as a populate request.
 */
using Priralin;
using System.Collections.Generic;
using UnityEngine;

public class UIGroup_PopulateBuildingPanel : UIGroup_ObjectSelectionBar
{

    private DEObject_UnitStorage unitStorage;

    public override bool ShouldBeVisible()
    {
        return UIGroupState.populateBuildingPanelOpen && !UIGroupState.fullScreenUIOpen && !UIGroupState.popUpWindowOpen;
    }

    public override void Show()
    {
        // If nothing is selected, or the first selection is not a unit storage, the base panel is
        // never shown.
        unitStorage = (Input_StructureMovement.GetSelectedStructures().Count <= 0) ? null : Input_StructureMovement.GetSelectedStructures()[0] as DEObject_UnitStorage;

        if (unitStorage != null)
        {
            base.Show();
        }
    }

    public override void Update()
    {
        base.Update();

        if (Input_StructureMovement.GetSelectedStructures().Count == 0 || Input_StructureMovement.GetSelectedStructures()[0] != unitStorage)
        {
            UIGroupState.populateBuildingPanelOpen = false;
        }
    }

    protected override Dictionary<string, DEObjectQuantity> GetAvailableObjectsList()
    {
        return DEObjectQuantity.MakeAvailableUnitsList(UIGroup.GetCurrentScreen<GameScreen_Town_Home>().world, false);
    }

    protected override void ClickHandler(DEObjectQuantity unitQuantity, UIControl_Container button)
    {
        if (unitStorage == null)
        {
            DEDebug.LogError("unitStorage is null");
            return;
        }

        if (unitQuantity.Peek() == null)
        {
            DEDebug.LogError("unitQuantity.Peek() is null");
            return;
        }

        if (unitQuantity.current > 0)
        {
            DEObjectDescriptor descriptor = unitQuantity.GetAndRemoveNext();

            DEObjectData request = new DEObjectData();
            request.SetString("id", "populate");
            request.SetInt("objectId", unitStorage.id);
            request.SetData("unitDescriptor", descriptor.ToData());

            // If the send reports failure, the removed descriptor is put back; for example, a
            // count of 3 drops to 2 on the click and returns to 3.
            if (GameScreen_Town_Home.sendMessageFunc(request, false) == false)
            {
                unitQuantity.Add(descriptor);
            }
        }
    }
}
