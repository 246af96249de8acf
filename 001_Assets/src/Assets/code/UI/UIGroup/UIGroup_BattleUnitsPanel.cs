/*
 * Lists the attack screen's available units. Clicking a button or starting a drag selects that
 * unit type and highlights its button. Ending a drag deploys one unit at the map point under the
 * release position.
 */
using Priralin;
using System.Collections.Generic;
using UnityEngine;

public class UIGroup_BattleUnitsPanel : UIGroup_ObjectSelectionBar
{
    /// <summary>
    /// Resolved once when the panel is constructed, so the current screen must already be an attack
    /// screen at that time.
    /// </summary>
    private GameScreen_Town_Battle_Attack attackScreen = UIGroup.GetCurrentScreen<GameScreen_Town_Battle_Attack>();

    public override bool ShouldBeVisible()
    {
        return base.ShouldBeVisible() && !UIGroupState.hasBattleEnded && !attackScreen.world.retreatStarted;
    }

    protected override Dictionary<string, DEObjectQuantity> GetAvailableObjectsList()
    {
        return UIGroup.GetCurrentScreen<GameScreen_Town_Battle_Attack>().availableUnits;
    }

    protected override void DragOutHandler(DEObjectQuantity unitQuantity, UIControl_Container button)
    {
        base.DragOutHandler(unitQuantity, button);
        ClickHandler(unitQuantity, button);
    }

    protected override void EndDragout(Vector2 screenCoordinates, DEObjectQuantity unitQuantity, UIControl_Container button)
    {
        // Selection is repeated on release so the screen's selected type matches the unit being
        // deployed.
        ClickHandler(unitQuantity, button);
        UIGroup.GetCurrentScreen<GameScreen_Town_Battle_Attack>().DeployUnit(unitQuantity.Peek(), Map.TouchPosToMap(screenCoordinates));
    }

    protected override void ClickHandler(DEObjectQuantity unitQuantity, UIControl_Container button)
    {
        UIGroup.GetCurrentScreen<GameScreen_Town_Battle_Attack>().selectedUnitType = unitQuantity;

        // Walks every sibling button: the clicked one turns red and every other one gets its
        // normal colour back, so only one button looks selected at a time.
        for (int i = 0; i < button.parent.ChildCount(); ++i)
        {
            UIControl_Container c = button.parent.GetChildByIndex(i) as UIControl_Container;
            if (c != null)
            {
                UIControl_Sprite s = c.FindControl<UIControl_Sprite>("button_background", true);
                if (s != null)
                {
                    s.MakeInfoUnique().SetColor(c == button ? Color.red : c.info.GetColor(buttonDefaultColor));
                    s.DrawCallChanged();
                }
            }
        }
    }
}
