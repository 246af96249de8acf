/*
 * Builds and drives the alliance popup. Display opens a popup for a group id; a negative id gets a
 * "no alliance yet" message and a create button, and any other id triggers a server request whose
 * response fills the window with a top bar and one row per member. Two static fields hold the
 * window and id from the latest Display call, and RefreshPopUpContents reads them, so refreshes
 * after member actions always rebuild that window. Button handlers queue server requests for join,
 * leave, create, kick, promote and demote, and their callbacks update the local player state and
 * report messages.
 */
using System;
using Priralin;
using UnityEngine;

public static class PopupWindow_GroupView
{
    /// <summary>
    /// Set by Display and read inside the refresh response callback, so a response rebuilds
    /// whichever window Display created most recently.
    /// </summary>
    private static UIControl_Container activeGroupViewWindow;
    /// <summary>
    /// Starts at -1 until the first Display call; every group_getdata request sends this value.
    /// </summary>
    private static int activeGroupId = -1;
    /// <summary>
    /// Both fields are assigned before branching so that RefreshPopUpContents, called in the else
    /// branch, targets this window and id. The return value is whatever Game.uiDrawCall.Add gives
    /// back for the popup.
    /// </summary>
    public static UIControl_Container Display(int groupId)
    {
        // Blank placeholder contents; the visible controls are added later under the
        // "popUpContents" container.
        var placeHolderWindow = UISystem.CreateControl<UIControl_Container>("popUpBlankContents");
        var popUpWindow = PopupWindows.CreatePopUpWindowWithContents(UIText.Get("mafia_info"), 100, 100, placeHolderWindow, null, false, 10, RenderZOffsets.FULL_SCREEN_WINDOW, 0, true, true, null);
        activeGroupViewWindow = popUpWindow;
        activeGroupId = groupId;
        if (groupId < 0)
        {
            // The message is shifted up by 10%ss and the create button below is shifted down by
            // 5%ss, so the two stacked controls do not overlap.
            popUpWindow.FindControl<UIControl_Container>("popUpContents", true).Add(PopupWindows.CreateMessageControl(UIText.Get("you_dont_belong_to_an_alliance_yet"))).MakeInfoUnique().offset = "0,-10%ss";
            var newMafiaButton = popUpWindow.FindControl<UIControl_Container>("popUpContents", true).Add<UIControl_Container>(CreateCreateMafiaButton());
            // Overrides the 26%ss by 7%ss size that CreateCreateMafiaButton sets, making the
            // button larger when it is the only action on screen.
            newMafiaButton.MakeInfoUnique().size = "30%ss,10%ss";
            newMafiaButton.info.align = "center";
            newMafiaButton.info.offset = "0,5%ss";
        }
        else
        {
            // Contents arrive asynchronously. Until the group_getdata response returns, the window
            // shows only the blank placeholder.
            RefreshPopUpContents();
        }
        // Links the popup to UIGroupState.allianceWindow. Several handlers below set that flag to
        // false when they move on to another popup.
        PopupWindows.BindPopupToVariable(popUpWindow, () => UIGroupState.allianceWindow, (bool b) => UIGroupState.allianceWindow = b);
        return Game.uiDrawCall.Add(popUpWindow);
    }

    /// <summary>
    /// Asks the server for activeGroupId's data and replaces the window contents wholesale. If the
    /// data cannot be parsed, the member list is empty, or the window field is null, the current
    /// contents are left untouched.
    /// </summary>
    private static void RefreshPopUpContents()
    {
        var loadOpts = new DEServerRequest();
        loadOpts.SetString("action", "group_getdata");
        loadOpts.SetInt("groupId", activeGroupId);
        loadOpts.SetResponseCallback((DEObjectData data) =>
        {
            var groupData = GroupData.FromData(data);

            if (activeGroupViewWindow != null && groupData != null && groupData.playerSummaryList.count > 0)
            {
                if (activeGroupViewWindow.FindControl<UIControl_Container>("popUpContents", true) != null)
                {
                    // The old scroll pane's state is captured before RemoveAll discards the old
                    // controls, so the rebuilt list can reopen at the same vertical position.
                    UIControl_ScrollPane.UIScrollPaneState scrollPaneState = null;
                    if (activeGroupViewWindow.FindControl<UIControl_Container>("popUpContents", true).FindControl<UIControl_ScrollPane>(true) != null)
                    {
                        scrollPaneState = activeGroupViewWindow.FindControl<UIControl_Container>("popUpContents", true).FindControl<UIControl_ScrollPane>(true).scrollPaneState;
                    }

                    activeGroupViewWindow.FindControl<UIControl_Container>("popUpContents", true).RemoveAll();
                    activeGroupViewWindow.FindControl<UIControl_Container>("popUpContents", true).Add(CreateMafiaMemberControls(groupData));

                    if (scrollPaneState != null)
                    {
                        var scrollpane = activeGroupViewWindow.FindControl<UIControl_Container>("popUpContents", true).FindControl<UIControl_ScrollPane>(true);
                        scrollpane.scrollPaneState = scrollPaneState;

                        // Only the vertical offset is carried over and the horizontal one is
                        // zeroed. For example, a stored total of (5, -120) scrolls the fresh pane
                        // by (0, -120).
                        var newTranslation = new Vector2(0, scrollPaneState.allAppliedTranslation.y);
                        scrollpane.ScrollChildren(newTranslation);

                        // The stored total is set afterwards to exactly the translation just
                        // applied, so the state ends up recording (0, y) whatever ScrollChildren
                        // did to it.
                        scrollPaneState.allAppliedTranslation = newTranslation;
                    }
                }
            }
        });
        // activeGroupId is read when the request is built, but activeGroupViewWindow is read only
        // when the response arrives.
        Game.serverConnection.Enqueue(loadOpts);
    }

    /// <summary>
    /// Picks buttons by comparing the player's own groupId with the viewed group. A groupless
    /// player gets Create, plus Join if the viewed id is valid. A member of this group gets Leave,
    /// plus Edit at CoLeader or above. A member of a different group gets no buttons.
    /// </summary>
    private static UIControl_Container CreateTopBar(GroupData groupData)
    {
        var topBar = UISystem.CreateControl<UIControl_Container>("mafiaInfoTopBar");
        if (Game.lastKnownHomeTown.groupId < 0)
        {
            topBar.FindControl<UIControl_Container>("topBarGrid", true).Add(CreateCreateMafiaButton());
        }
        if (groupData != null)
        {
            if (Game.lastKnownHomeTown.groupId < 0 && groupData.id >= 0)
            {
                topBar.FindControl<UIControl_Container>("topBarGrid", true).Add(CreateJoinButton(groupData.id));
            }
        }
        if (groupData != null)
        {
            if (groupData.id >= 0)
            {
                if (Game.lastKnownHomeTown.groupId == groupData.id)
                {
                    topBar.FindControl<UIControl_Container>("topBarGrid", true).Add(CreateLeaveButton());
                    if (Game.lastKnownHomeTown.groupStatus >= PlayerSummary.GroupStatus.CoLeader)
                    {
                        topBar.FindControl<UIControl_Container>("topBarGrid", true).Add(CreateEditButton(groupData));

                    }
                }
            }
        }
        if (groupData != null)
        {
            // The colour tags around the name tint only the name.
            topBar.FindControl<UIControl_Label>("mafiaName", true).text = "#00FFFFFF" + groupData.name + "#FFFFFFFF";
            // "[x]" marks a public group, meaning no approval is needed; an empty box means
            // joining needs approval.
            topBar.FindControl<UIControl_Label>("public", true).text = groupData.approvalNeeded ? "[  ]" : "[#00FFFFFFx#FFFFFFFF]";
            // A null or empty description falls back to the "no_info_set" text.
            topBar.FindControl<UIControl_Label>("mafiaInfo", true).text = groupData.groupInfo != null && groupData.groupInfo.Length > 0 ? groupData.groupInfo : UIText.Get("no_info_set");
        }
        return topBar;
    }

    /// <summary>
    /// Joining requires a club object in the home town. Without one, the player only sees an info
    /// popup and no request is sent.
    /// </summary>
    private static UIControl_Container CreateJoinButton(int groupId)
    {
        var joinButton = CreateBarButton(UIText.Get("join"), new Color(0.2f, 0.2f, 1f, 1));
        joinButton.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(() =>
        {
            if (Game.lastKnownHomeTown.HasObjectsOfType<DEObject_Club>())
            {
                RequestJoinGroup(groupId);
                // Clears the window flag right after queuing the request, so the alliance popup is
                // dismissed before any reply arrives.
                UIGroupState.allianceWindow = false;
            }
            else
            {
                PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("join_mafia_build_night_club"), null, 60, 60, "okay_exclamation");
            }
        }));
        return joinButton;
    }

    /// <summary>
    /// Sends the player's world id and the target group id. The "request sent" message is reported
    /// immediately, not when the server answers.
    /// </summary>
    private static void RequestJoinGroup(int groupId)
    {
        var ro = new DEServerRequest();
        ro.SetString("action", "group_join");
        ro.SetInt("worldId", (Game.currentScreen as GameScreen_Town).world.worldId);
        ro.SetInt("groupId", groupId);
        ro.SetResponseCallback(new DEServerRequest.ServerResponseCallback(RequestJoinGroupCallback));
        Game.serverConnection.Enqueue(ro);
        UserMessages.ReportId("request_to_join_sent");
    }

    /// <summary>
    /// Handles four outcomes, checked in order: success, request posted for approval, request
    /// already pending, and error. An error shows the server's errorMessage as a text id, or a
    /// generic id if none is given.
    /// </summary>
    public static void RequestJoinGroupCallback(DEObjectData data)
    {
        if (data.GetBool("success"))
        {
            var gameState = Game.lastKnownHomeTown;
            // A missing groupId defaults to -1. The warnings below only log and do not stop the
            // flow, and the success message has already been reported by then.
            gameState.groupId = data.GetInt("groupId", -1);
            gameState.groupName = data.GetString("groupName");
            AudioManager.Play("mafia_action");
            UserMessages.Report(UIText.Get("successfully_joined_alliance", gameState.groupName));
            if (gameState.groupId < 0)
            {
                DEDebug.LogWarning("Invalid group id!");
            }

            if (gameState.groupName == null || gameState.groupName.Length <= 0)
            {
                DEDebug.LogWarning("Invalid group name");
            }

            // Reopens the alliance popup on the newly joined group, but only when the id is
            // usable.
            if (gameState.groupId >= 0)
            {
                Display(gameState.groupId);
            }
        }
        else if (data.GetBool("requestPosted"))
        {
            PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("join_request_sent", data.GetString("groupName", String.Empty)), null, 60, 60, "okay_exclamation");
        }
        else if (data.GetBool("requestAlreadyPosted"))
        {
            PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("join_request_already_sent", data.GetString("groupName", String.Empty)), null, 60, 60, "okay_exclamation");
        }
        else
        {
            var errorMessage = data.GetString("errorMessage");
            if (errorMessage == null || errorMessage.Length <= 0)
            {
                UserMessages.ReportId("error_joining_alliance");
            }
            else
            {
                UserMessages.ReportId(errorMessage);
            }
        }
    }

    /// <summary>
    /// Leaving goes through a confirmation popup. Only on confirm is the request sent and the
    /// alliance window flag cleared.
    /// </summary>
    public static UIControl_Container CreateLeaveButton()
    {
        var leaveButton = CreateBarButton(UIText.Get("leave"), Color.red);
        leaveButton.FindControl<UIControl_Sprite>(true).MakeInfoUnique();
        leaveButton.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(() =>
        {
            PopupWindows.DisplayConfirmPopUp(UIText.Get("leave_alliance"), UIText.Get("are_you_sure_leave_alliance", Game.lastKnownHomeTown.groupName), () =>
            {
                RequestLeaveAlliance();
                UIGroupState.allianceWindow = false;
            }, 60, 60, "yes");
        }));
        return leaveButton;
    }

    /// <summary>
    /// The settings popup receives the GroupData snapshot captured when this top bar was built, not
    /// freshly fetched data.
    /// </summary>
    public static UIControl_Container CreateEditButton(GroupData groupData)
    {
        var editButton = CreateBarButton(UIText.Get("edit"), Color.cyan);
        editButton.FindControl<UIControl_Sprite>(true).MakeInfoUnique();
        editButton.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(() =>
        {
            UIGroupState.allianceWindow = false;
            DisplayMafiaSettingsPopUp(groupData);
        }));
        return editButton;
    }

    /// <summary>
    /// Same size as CreateBarButton's default, but applied through its own info so callers such as
    /// Display can resize it independently.
    /// </summary>
    private static UIControl_Container CreateCreateMafiaButton()
    {
        var createMafiaButton = CreateBarButton(UIText.Get("new_alliance"), UIColor.green);
        createMafiaButton.MakeInfoUnique().size = "26%ss, 7%ss";
        createMafiaButton.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(DisplayCreateGroupPopUp));
        return createMafiaButton;
    }

    /// <summary>
    /// Creation is a chain. It checks for a club, asks for a name, checks name availability with
    /// the server, deducts currency, then sends group_create. Any failed step stops the chain.
    /// </summary>
    private static void DisplayCreateGroupPopUp()
    {
        if (!Game.lastKnownHomeTown.HasObjectsOfType<DEObject_Club>())
        {
            PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("create_mafia_build_night_club"), null, 60, 60, "okay_exclamation");
        }
        else
        {
            // The alliance window flag is cleared before the text entry popup opens.
            UIGroupState.allianceWindow = false;

            string title = UIText.Get("alliance_creation");
            string prompt = UIText.Get("create_alliance_name");
            string initialContents = String.Empty;
            PopupWindows.DisplayTextEntryPopUp(title, prompt, initialContents, (string groupName) =>
            {
                // Requires at least two characters. For example, "A" is rejected and "AB"
                // proceeds. The null check must stay first because the length checks would throw
                // on null.
                if (groupName == null || groupName.Length == 0 || groupName.Length < 2)
                {
                    UserMessages.ReportId("invalid_alliance_name");
                    return;
                }

                UserMessages.ReportId("checking_name_availability");

                var ro = new DEServerRequest();
                ro.SetString("action", "group_name_available");
                ro.SetString("groupName", groupName);
                ro.SetResponseCallback(new DEServerRequest.ServerResponseCallback((DEObjectData data) =>
                {
                    // A null response or a missing "available" field counts as the name being
                    // taken.
                    if (data == null || data.GetBool("available", false) == false)
                    {
                        UserMessages.ReportId("alliance_name_not_available");
                        return;
                    }

                    // The club is looked up again here because the earlier HasObjectsOfType check
                    // ran before the asynchronous name check.
                    var clubObj = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Club>();
                    if (clubObj == null)
                    {
                        DEDebug.LogError("Couldn't locate group building!");
                        return;
                    }

                    // Currency is deducted only after the name is confirmed available and before
                    // group_create is sent. A false result returns without sending the request.
                    if (clubObj.DeductCurrencyForGroupCreation() == false)
                    {
                        return;
                    }
                    
                    var createGroupRequest = new DEServerRequest();
                    createGroupRequest.SetString("action", "group_create");
                    createGroupRequest.SetString("groupName", groupName);
                    createGroupRequest.SetResponseCallback(new DEServerRequest.ServerResponseCallback(GroupCreationResponse));
                    Game.serverConnection.Enqueue(createGroupRequest);
                }));
                Game.serverConnection.Enqueue(ro);
            }, null, 13, "okay_exclamation", 75, 75);
        }
    }

    /// <summary>
    /// A groupId of -1, which is also the default when the field is missing, is treated as failure.
    /// On success the player is recorded as Leader of the new group on the current home screen's
    /// world, and the popup reopens on that group.
    /// </summary>
    private static void GroupCreationResponse(DEObjectData data)
    {
        var groupId = data.GetInt("groupId", -1);
        if (groupId == -1)
        {
            DEDebug.LogError("Unable to retrieve group id!");
            return;
        }

        var groupName = data.GetString("groupName");
        if (groupName == null || groupName.Length <= 0)
        {
            DEDebug.LogWarning("Invalid group name");
        }

        var gameState = (Game.currentScreen as GameScreen_Town_Home).world;
        gameState.groupId = groupId;
        gameState.groupName = groupName;
        gameState.groupStatus = PlayerSummary.GroupStatus.Leader;
        AudioManager.Play("mafia_action");
        Display(gameState.groupId);
    }

    /// <summary>
    /// Builds a scrolling panel with the top bar first, then one row per member in list order. The
    /// position label is 1-based, so the first member shows "#1".
    /// </summary>
    private static UIControl_Container CreateMafiaMemberControls(GroupData groupData)
    {
        UIControl_Container widget = UISystem.CreateControl<UIControl_Container>("central_scrolling_panel");
        // Clears whatever the template grid contains so only the rows added here appear.
        widget.FindControl<UIControl_Grid>(true).RemoveAll();
        widget.FindControl<UIControl_Grid>(true).Add(CreateTopBar(groupData));

        var playerSummaryList = groupData.playerSummaryList;
        for (int i = 0; i < playerSummaryList.count; i++)
        {
            PlayerSummary player = playerSummaryList.GetAt(i);

            var taskInfoWidget = UISystem.CreateControl<UIControl_Container>("mafia_member");
            taskInfoWidget.FindControl<UIControl_Label>("position", true).text = "#" + (i + 1);
            // A negative protectorId means no one is watching this player's back. The icon is
            // dimmed to 30% alpha and the name is blanked.
            if (player.protectorId < 0)
            {
                taskInfoWidget.FindControl<UIControl_Sprite>("backwatched", true).MakeInfoUnique().SetColor(new Color(1f, 1f, 1f, 0.3f));
                taskInfoWidget.FindControl<UIControl_Label>("protector_name", true).text = String.Empty;
            }
            else
            {
                // Linear search of the same list for the protector. If the protector is not in
                // this list, the label keeps the template's text.
                for (int j = 0; j < playerSummaryList.count; j++)
                {
                    if (player.protectorId == playerSummaryList.GetAt(j).id)
                    {
                        taskInfoWidget.FindControl<UIControl_Label>("protector_name", true).text = playerSummaryList.GetAt(j).playerName;
                        break;
                    }
                }
            }

            // Senior, CoLeader and Leader rows get blue, silver and gold bar sprites respectively.
            // Any other status keeps the template's sprites.
            switch (player.groupStatus)
            {
                case PlayerSummary.GroupStatus.Senior:
                    TrySetControlSpriteIdAndColour(taskInfoWidget, "bar_9slice", "bar_9slice_blue", Color.white);
                    TrySetControlSpriteIdAndColour(taskInfoWidget, "bar_9slice_highlight", "bar_9slice_highlight_blue", Color.white);
                    break;
                case PlayerSummary.GroupStatus.CoLeader:
                    TrySetControlSpriteIdAndColour(taskInfoWidget, "bar_9slice", "bar_9slice_silver", Color.white);
                    TrySetControlSpriteIdAndColour(taskInfoWidget, "bar_9slice_highlight", "bar_9slice_highlight_silver", Color.white);
                    break;
                case PlayerSummary.GroupStatus.Leader:
                    TrySetControlSpriteIdAndColour(taskInfoWidget, "bar_9slice", "bar_9slice_gold", Color.white);
                    TrySetControlSpriteIdAndColour(taskInfoWidget, "bar_9slice_highlight", "bar_9slice_highlight_gold", Color.white);
                    break;
            }
            taskInfoWidget.FindControl<UIControl_Label>("totalPoints", true).text = player.totalPoints.ToString();
            // Names shorter than two characters show a placeholder, which matches the
            // two-character minimum enforced at creation.
            taskInfoWidget.FindControl<UIControl_Label>("playerName", true).text = player.playerName != null && player.playerName.Length >= 2 ? player.playerName : "(no name set)";

            // A positive snitching cooldown marks the player's name with the snitch suffix.
            if (player.caughtSnitchingCoolDownTime.TotalHours > 0)
            {
                taskInfoWidget.FindControl<UIControl_Label>("playerName", true).text += " " + UIText.Get("snitch_highlight");
            }

            taskInfoWidget.FindControl<UIControl_Label>("status", true).text = player.TextForGroupStatus();
            taskInfoWidget.FindControl<UIControl_Label>("troopsDonated", true).text = player.troopsDonated.ToString();
            taskInfoWidget.FindControl<UIControl_Label>("troopsReceived", true).text = player.troopsReceived.ToString();

            // The per-row menu is built when the row is clicked, from the player values captured
            // for that row. Clicking your own row does nothing.
            taskInfoWidget.FindControl<UIControl_Button>("pop_up_button", true).AddHandler(new UIButtonClickHandler_Delegate(() =>
            {
                if (player.id == Game.lastKnownHomeTown.worldId)
                {
                    return;
                }

                var builder = PopUpMenuBuilder.CreateBuilderWithScoutOption(player.id);
                builder.AddAttackPlayerMenuOption(player.id, player.playerName, player.groupId, player.power);

                // Management options appear only when the viewer is in the same group and strictly
                // outranks the target. Kick is always offered, demote only above MafiaMember, and
                // promote only below Leader.
                if (Game.lastKnownHomeTown.groupId == player.groupId && Game.lastKnownHomeTown.groupStatus > player.groupStatus)
                {
                    AddGroupActionConfirmation(builder, player, "kick", "kick_player_confirm", "group_kick", "kicked_player", Color.red, false, RefreshPopUpContents);
                    if (player.groupStatus > PlayerSummary.GroupStatus.MafiaMember)
                    {
                        AddGroupActionConfirmation(builder, player, "player_demote", "player_demote_confirm", "group_demote", "player_demoted", Color.yellow, false, RefreshPopUpContents);
                    }

                    var promoteConfirmTextId = "player_promote_confim";
                    var demoteIfConfirmed = false;
                    // When a promotion would raise the target to Leader, the stronger confirmation
                    // text is used. On confirm, the viewer's own status is lowered by one step.
                    if (player.groupStatus + 1 == PlayerSummary.GroupStatus.Leader)
                    {
                        demoteIfConfirmed = true;
                        promoteConfirmTextId = "player_promote_confim_max";
                    }
                    if (player.groupStatus < PlayerSummary.GroupStatus.Leader)
                    {
                        AddGroupActionConfirmation(builder, player, "player_promote", promoteConfirmTextId, "group_promote", "player_promoted", UIColor.green, demoteIfConfirmed, RefreshPopUpContents);
                    }
                }

                // Members of the viewer's group can be reported for snitching, and a caught snitch
                // can be punished below.
                if (Game.lastKnownHomeTown.worldId != player.id && player.groupId == Game.lastKnownHomeTown.groupId)
                {
                    UI_ChatPanel.AddSnitchOnPlayerButton(builder, player.playerName, player.id, player.groupName);
                }

                if (player.caughtSnitchingCoolDownTime.TotalHours > 0 && player.groupId == Game.lastKnownHomeTown.groupId)
                {
                    builder.AddButton(UIText.Get("snitch_teach_a_lesson"), (UIControl a) => { UI_ChatPanel.TakeSnitchRevengeOnPlayer(player.id, player.playerName); }, Color.red);
                }

                // Watch and stop-watch actions refresh the popup afterwards so the protector
                // column updates.
                if (Game.lastKnownHomeTown.groupId == player.groupId)
                {
                    UI_ChatPanel.AddWatchOrStopWatchingPlayersBackButton(builder, player.playerName, player.id, RefreshPopUpContents);
                }

                builder.Display(20, RenderZOffsets.POP_UP_MENUS);
            }));

            widget.FindControl<UIControl_Grid>(true).Add(taskInfoWidget);
        }

        return widget;
    }

    /// <summary>
    /// Quietly does nothing if either the parent or the named sprite is missing, so templates
    /// without those sprites still work.
    /// </summary>
    private static void TrySetControlSpriteIdAndColour(UIControl_Container parent, string controlId, string spriteId, Color c)
    {
        if (parent != null)
        {
            var control = parent.FindControl<UIControl_Sprite>(controlId, true);
            if (control != null)
            {
                control.MakeInfoUnique().spriteId = spriteId;
                control.info.SetColor(c);
            }
        }
    }

    /// <summary>
    /// Adds a menu button that opens a confirmation. On confirm it sends serverAction with the
    /// target's id, reports postActionMessage straight away, and may lower the viewer's own status.
    /// additionalAction runs when any response arrives, whatever its contents.
    /// </summary>
    private static void AddGroupActionConfirmation(PopUpMenuBuilder builder, PlayerSummary player, string actionTextId, string confirmTextId, string serverAction, string postActionMessage, Color color, bool demoteIfConfirm = false, Action additionalAction = null)
    {
        builder.AddButton(UIText.Get(actionTextId), (UIControl c) =>
        {
            PopupWindows.DisplayConfirmPopUp(UIText.Get(actionTextId), UIText.Get(confirmTextId, player.playerName), () =>
            {
                var ro = new DEServerRequest();
                ro.SetString("action", serverAction);
                ro.SetInt("gameStateIdToActOn", player.id);

                // Without an additionalAction, no response callback is registered.
                if (additionalAction != null)
                {
                    ro.SetResponseCallback(new DEServerRequest.ServerResponseCallback(
                        (DEObjectData data) =>
                        {
                            additionalAction();
                        }));
                }

                Game.serverConnection.Enqueue(ro);

                UserMessages.Report(UIText.Get(postActionMessage, player.playerName));

                // This local change is applied immediately, before the server responds.
                if (demoteIfConfirm)
                {
                    Game.lastKnownHomeTown.groupStatus--;
                }
            }, 75, 60, "okay_exclamation");
        }, color);
    }

    /// <summary>
    /// Sends the current town screen's world id. The response is handled by
    /// RequestLeaveMafiaCallback.
    /// </summary>
    private static void RequestLeaveAlliance()
    {
        var ro = new DEServerRequest();
        ro.SetString("action", "group_leave");
        ro.SetInt("worldId", (Game.currentScreen as GameScreen_Town).world.worldId);
        ro.SetResponseCallback(new DEServerRequest.ServerResponseCallback(RequestLeaveMafiaCallback));
        Game.serverConnection.Enqueue(ro);
    }

    private static void RequestLeaveMafiaCallback(DEObjectData data)
    {
        // The snitch block is checked before success. Its message uses the locally stored cooldown
        // and group name, not values from the response.
        if (data.GetBool("snitchCantLeave"))
        {
            UserMessages.Report(UIText.Get("snitch_cant_leave", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(Game.lastKnownHomeTown.snitchCooldownTimeLeft), Game.lastKnownHomeTown.groupName));
        }
        else if (data.GetBool("success"))
        {
            // The message is built before the name is cleared, so it can still include the group
            // name. Afterwards groupId becomes -1, the "no group" value used throughout.
            UserMessages.Report(UIText.Get("successfully_left_alliance", Game.lastKnownHomeTown.groupName));
            (Game.currentScreen as GameScreen_Town).world.groupId = -1;
            (Game.currentScreen as GameScreen_Town).world.groupName = null;
            // Resets the group chat client's last-read key after leaving.
            DEChatClientManager.groupClient.ResetLastReadKey();
        }
        else
        {
            UserMessages.ReportId("error_leaving_alliance");
        }
    }

    /// <summary>
    /// Standard bar button: 26%ss by 7%ss, centred, with a zOffset of -1.
    /// </summary>
    private static UIControl_Container CreateBarButton(string title, Color color)
    {
        var buttonWidget = UIGroup.CreateTextButton(title, color, "26%ss, 7%ss");
        buttonWidget.MakeInfoUnique();
        buttonWidget.info.align = "center";
        buttonWidget.info.zOffset = -1f;

        return buttonWidget;
    }

    /// <summary>
    /// Opens a settings popup prefilled with the group description (limited to 100 characters) and
    /// a public checkbox. Save is refused while the text contains vulgarities; otherwise the
    /// changes are submitted and the popup closes.
    /// </summary>
    public static void DisplayMafiaSettingsPopUp(GroupData groupData)
    {
        var placeHolderWindow = UISystem.CreateControl<UIControl_Container>("mafiaEditContents");
        var popUpWindow = PopupWindows.CreatePopUpWindowWithContents(UIText.Get("mafia_info"), 80, 80, placeHolderWindow, null, false, 30, RenderZOffsets.POP_UPS, 0, true, true, null);
        popUpWindow.FindControl<UIControl_Container>("animatedFrame", true).MakeInfoUnique().offset = "0,-10%ss";

        var inputLabel = popUpWindow.FindControl<UIControl_Label>("input", true);
        inputLabel.MakeInfoUnique();
        inputLabel.info.size = "100%, 10%";
        inputLabel.info.align = "top";
        inputLabel.info.textAlign = "top left";
        inputLabel.info.fitToParentWidth = true;
        popUpWindow.FindControl<UIControl_Button>("textInputWithBG", true).FindHandler<UIHandler_TextInput>().maxLength = 100;

        inputLabel.text = groupData.groupInfo;

        var checkBoxHandler = new UIHandler_TextButtonYesNo();
        // The checkbox shows "public", the inverse of approvalNeeded, and is inverted again on
        // save. For example, approvalNeeded true shows the box unchecked, and saving unchanged
        // sends true.
        checkBoxHandler.state = !groupData.approvalNeeded;
        var publicControl = popUpWindow.FindControl<UIControl_Container>("btn_public", true);
        if (publicControl != null)
        {
            publicControl.FindControl<UIControl_Button>(true).AddHandler(checkBoxHandler);
            if (publicControl.FindControl<UIControl_DrawCall>(true) != null)
            {
                publicControl.FindControl<UIControl_DrawCall>(true).MakeInfoUnique().zOffset = -1f;
            }
        }

        popUpWindow.FindControl<UIControl_Container>("save_button", true).FindControl<UIControl_Button>(true).AddHandler(null, delegate
        {
            // When vulgarity is found, the popup stays open so the text can be edited.
            if (DEVulgarityFilter.HasVulgarity(inputLabel.text))
            {
                UserMessages.ReportId("text_has_vulgarities");
            }
            else
            {
                GroupData.SubmitChangeGroupDataRequest(inputLabel.text, !checkBoxHandler.state);
                popUpWindow.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
            }
        }, null);
        Game.uiDrawCall.Add(popUpWindow);
    }

}
