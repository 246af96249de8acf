/*
 * Builds the objectives popup as two tabs, each filled by a delegate that lists the home town's
 * objectives: unclaimed ones in the first tab and claimed ones in the second. Each list item comes
 * from a template whose parts are shown, hidden, removed or filled to match the objective's state.
 * A claim goes from the item's button to ClaimObjective, which may first ask the player to
 * confirm, and then to SendClaimObjectiveMessage. Only if the send reports success does it mark
 * that same item as claimed. MakeRewardContainerClaimed is used both when building the list and
 * after a claim, so both paths give the same claimed look.
 */
using System.Collections.Generic;
using Priralin;

public static class PopupWindow_Objectives {
    public static void Display() {
        // Both tabs use the same list builder, and the bool chooses active or completed
        // objectives.
        PopupWindow_Tabbed.Display(UIText.Get("objectives"), new PopUpTabI[] {
            PopUpTab.Create(UIText.Get("objective_active"), delegate() { return PopupWindow_Objectives.CreateObjectivesList(true); }, "25%ss,100%", true, null),
            PopUpTab.Create(UIText.Get("objective_completed"), delegate() { return PopupWindow_Objectives.CreateObjectivesList(false); }, "25%ss,100%", true, null)
        });
    }

    private static UIControl_Container CreateObjectivesList(bool activeObjectives) {
        UIControl_Container objectivesPanel = UISystem.CreateControl<UIControl_Container>("central_scrolling_panel");
        List<DEObjective> listCopy = Game.lastKnownHomeTown.objectives.GetListCopy();
        // Claimable objectives come first, and ties are ordered by sortOrder. For example, a
        // claimable objective with sortOrder 5 sorts before an unclaimable one with sortOrder 1
        // (the comparer returns -1), while two claimable ones with sortOrder 2 and 3 keep that
        // order.
        listCopy.Sort((DEObjective o1, DEObjective o2) => {
            bool firstClaimable = o1.IsClaimable(Game.lastKnownHomeTown);
            bool secondClaimable = o2.IsClaimable(Game.lastKnownHomeTown);
            if (firstClaimable == secondClaimable) return o1.sortOrder.CompareTo(o2.sortOrder);
            return (firstClaimable ? -1 : 1);
        });

        for (int i = 0; i < listCopy.Count; i++) {
            DEObjective objective = listCopy[i];

            // The active tab skips claimed objectives and the completed tab skips unclaimed ones;
            // disabled objectives are skipped in both tabs.
            if ((activeObjectives && objective.claimed) || (!activeObjectives && !objective.claimed) || objective.disabled) continue;

            int prerequisiteId = objective.preRequisite;
            // A negative id means the objective has no prerequisite, and prerequisites are checked
            // only in the active tab. There an objective stays hidden until its prerequisite is
            // claimed or claimable; an unknown prerequisite id is logged but the objective is
            // still shown.
            if (prerequisiteId >= 0 && activeObjectives) {
                DEObjective prerequisite = Game.lastKnownHomeTown.objectives.GetById(prerequisiteId);
                if (prerequisite != null) {
                    if (!prerequisite.claimed && !prerequisite.IsClaimable(Game.lastKnownHomeTown)) continue;
                } else {
                    DEDebug.LogError("Invalid pre_req for objective: " + objective.ToString());
                }
            }

            UIControl_Container objectiveItem = UISystem.CreateControl<UIControl_Container>("objective_item");
            // Only claimable items in the active tab get a click handler and a visible claim
            // button. Every other item loses its claim button from the tree.
            if (activeObjectives && objective.IsClaimable(Game.lastKnownHomeTown)) {
                // The handler passes the objective id rather than the object, so ClaimObjective
                // looks up the objective again when clicked.
                objectiveItem.FindControl<UIControl_Button>(true).AddHandler(null, (UIControl control) => { PopupWindow_Objectives.ClaimObjective(objective.id, objectiveItem); }, null);
                objectiveItem.FindControl<UIControl_Container>("rewardContainer", true).MakeInfoUnique().visible = false;
                objectiveItem.FindControl<UIControl_Container>("claim_button", true).MakeInfoUnique().visible = true;
            } else {
                objectiveItem.FindControl<UIControl_Container>("claim_button", true).RemoveFromTree();
            }

            if (objective.claimed) {
                PopupWindow_Objectives.MakeRewardContainerClaimed(objectiveItem);
            }

            if (objective.isAchievement) {
                // The sprite id is built from the objective id, for example id 12 gives
                // "objective_12".
                objectiveItem.FindControl<UIControl_DrawCall>("achievementIcon", true).FindControl<UIControl_Sprite>(true).MakeInfoUnique().spriteId = "objective_" + objective.id;
            } else {
                objectiveItem.FindControl<UIControl_DrawCall>("achievementIcon", true).RemoveFromTree();
            }

            objectiveItem.FindControl<UIControl_Label>("objective_title", true).text = objective.localizedTitle;
            objectiveItem.FindControl<UIControl_Label>("objective_description", true).text = objective.localizedDescription;

            DECurrencyAmount reward = objective.reward;
            objectiveItem.FindControl<UIControl_Sprite>("reward_icon", true).MakeInfoUnique().spriteId = reward.iconName;
            // A reward amount of 500 is shown as "500 x".
            objectiveItem.FindControl<UIControl_Label>("reward_amount", true).text = reward.amount + " x";
            objectivesPanel.FindControl<UIControl_Grid>(true).Add(objectiveItem, true, -1);
        }

        return objectivesPanel;
    }

    private static void ClaimObjective(int objectiveId, UIControl_Container item) {
        DEObjective objective = Game.lastKnownHomeTown.objectives.GetById(objectiveId);
        int freeSpace;
        // The warning is shown only when the reward does not fully fit in storage and no tutorial
        // controller is found on the map root; otherwise the claim is sent straight away.
        if (!Game.lastKnownHomeTown.HasSpaceToDeposit(objective.reward, out freeSpace) && Map.mapRoot.FindHandler<UIHandler_TutorialController>() == null) {
            // This is the part of the reward beyond free space: a reward of 1000 with 600 free
            // gives 400, which is shown in the warning text.
            DECurrencyAmount amountLeftInStorage = DECurrencyAmount.Create(objective.reward.currencyType, objective.reward.amount - freeSpace);
            PopupWindows.DisplayConfirmPopUp(Priralin.UIText.Get("info"), Priralin.UIText.Get("objective_collect_warning", objective.reward.ToUIString(), amountLeftInStorage.ToUIString()), () => {
                PopupWindow_Objectives.SendClaimObjectiveMessage(objective, item);
            }, 60, 60, "okay_exclamation", null, true, true, null);
        } else {
            PopupWindow_Objectives.SendClaimObjectiveMessage(objective, item);
        }
    }

    private static void SendClaimObjectiveMessage(DEObjective objective, UIControl_Container item) {
        DEObjectData messageData = new DEObjectData();
        messageData.SetString("id", "claimObjective");
        messageData.SetInt("objectiveId", objective.id);

        // The item is updated only when the send returns true; on false, the item and its claim
        // button stay as they were.
        if (GameScreen_Town_Home.sendMessageFunc(messageData, false)) {
            AudioManager.Play("ui_objective_claimed");
            UserMessages.ReportId("objective_reward_claimed");
            // The effect defaults to the _G prefab, while Cash rewards use _C and LifeForce
            // rewards use _B.
            string prefabName = "Effects/UI/ObjectiveClaimed_G";
            if (objective != null) {
                if (objective.reward.currencyType == DECurrencyType.Cash) {
                    prefabName = "Effects/UI/ObjectiveClaimed_C";
                }

                if (objective.reward.currencyType == DECurrencyType.LifeForce) {
                    prefabName = "Effects/UI/ObjectiveClaimed_B";
                }
            }

            // The item is switched to its claimed look first, then the 2-second effect is added
            // inside the reward container, and then the claim button is removed.
            PopupWindow_Objectives.MakeRewardContainerClaimed(item);
            item.FindControl<UIControl_Container>("rewardContainer", true).Add(RenderObjectManager.CreateUIEffect(prefabName, 2f), true, -1);
            item.FindControl<UIControl_Container>("claim_button", true).RemoveFromTree();
        }
    }

    private static void MakeRewardContainerClaimed(UIControl_Container item) {
        UIControl_Container rewardContainer = item.FindControl<UIControl_Container>("rewardContainer", true);
        rewardContainer.MakeInfoUnique().visible = true;
        rewardContainer.FindControl<UIControl_Label>("claimedText", true).MakeInfoUnique().visible = true;
        // Inner content is moved up by 15% to make room for the claimed text. Realign then lays
        // the container out again with the new offset.
        rewardContainer.FindControl<UIControl_Container>("inner", true).MakeInfoUnique().offset = "0,-15%";
        rewardContainer.Realign();
    }
}
