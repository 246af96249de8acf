/*
 * Builds a tabbed news popup with a battle-log tab and a game-news tab, and tracks which news
 * items have been read. Display opens the window on the news tab only when enableNewsTabNextTime
 * is set, then clears that flag and binds the window to UIGroupState.battleLog through the getter
 * and setter delegates. The battle-log tab shows a loading message until Leaderboard.Request calls
 * back, then fills with one row per battle summary, wiring replay, share, revenge and
 * player-option buttons. The news tab renders each item from its XML and raises the stored
 * last-read id that HasUnreadMessages compares against. ShareReplay limits sharing to once per 20
 * minutes for each chat kind.
 */
using System;
using Priralin;
using UnityEngine;

public static class PopupWindow_News
{
    /// <summary>
    /// When true, the next Display opens with the news tab selected instead of the battle log;
    /// Display resets it so it applies to one opening only.
    /// </summary>
    public static bool enableNewsTabNextTime;
    /// <summary>
    /// Getter handed to BindPopupToVariable; it reports the window's state from
    /// UIGroupState.battleLog.
    /// </summary>
    static PopupWindows.GetBool getActiveValue = delegate
    {
        return UIGroupState.battleLog;

    };


    /// <summary>
    /// Setter counterpart of getActiveValue, writing the window's state back to
    /// UIGroupState.battleLog.
    /// </summary>
    static PopupWindows.SetBool setEnabledValue = delegate(bool b)
    {
        UIGroupState.battleLog = b;
    };


    public static void Display()
    {
        // The two tabs get opposite initial-selection flags, so one of them starts active; the
        // news tab is named "newsTab" so the exclamation tag can be attached to it below.
        UIControl_Container outer = PopupWindow_Tabbed.Display(UIText.Get("news"), new PopUpTabI[]
        {
            PopUpTab.Create(
                UIText.Get("battle_log"),
                BattleLogTabDelegate,
                "25%ss,100%",
                !enableNewsTabNextTime,
                null),
            PopUpTab.Create(
                UIText.Get("game_name"),
                GameNewsTabDelegate,
                "25%ss,100%",
                enableNewsTabNextTime, "newsTab"),
        });
        // Cleared only after the tabs have read it.
        enableNewsTabNextTime = false;
        PopupWindows.BindPopupToVariable(outer, getActiveValue, setEnabledValue);
        outer.FindControl<UIControl_Container>("newsTab", true).Add(UISystem.CreateControl("tagExclamation_NewsItems"));
    }

    static UIControl_Container GameNewsTabDelegate()
    {
        UIControl_Container retv = UISystem.CreateControl<UIControl_Container>("empty_container");

        retv.Add(CreateNewsFeedControls(DENewsItemList.Get()));

        return retv;
    }


    /// <summary>
    /// The container is returned at once with a loading message; when the leaderboard request calls
    /// back, the container is emptied and refilled with rows from BattleLog.Get().
    /// </summary>
    static UIControl_Container BattleLogTabDelegate()
    {
        UIControl_Container retv = UISystem.CreateControl<UIControl_Container>("empty_container");
        PopupWindow_Leaderboards.AddLoadingMessage(retv);

        Leaderboard.Request(delegate(DataItemList<PlayerSummary> leadeboard)
        {
            retv.RemoveAll();
            retv.Add(CreateBattleLogControls(BattleLog.Get()));
        });
        return retv;

    }
    /// <summary>
    /// Builds one row per battle summary inside a scrolling panel; a null list gives an empty
    /// panel.
    /// </summary>
    static UIControl_Container CreateBattleLogControls(DEBattleSummaryList list)
    {
        UIControl_Container scroll = UISystem.CreateControl<UIControl_Container>("central_scrolling_panel");

        for (int i = 0; list != null && i < list.count; i++)
        {
            DEBattleSummary summary = list.GetAt(i);

            UIControl_Container item = UISystem.CreateControl<UIControl_Container>("battle_log_item");
            // Outgoing means the stored HomeTownID (default -1) was the attacker; the row then
            // shows the defender's name and group and the attacker's point change.
            bool outgoing = summary.attackerId == PlayerPrefs.GetInt("HomeTownID", -1);
            int pointChange = (outgoing ? summary.attackersPointChange : summary.defendersPointChange);

            // A plus sign is added only for gains: 12 shows "+12", -5 shows "-5", 0 shows "0".
            item.FindControl<UIControl_Label>("totalPoints", true).text = (pointChange > 0 ? "+": string.Empty) + pointChange;

            item.FindControl<UIControl_Sprite>("battleDirection", true).MakeInfoUnique();
            item.FindControl<UIControl_Sprite>("battleDirection", true).info.spriteId = (outgoing ? "icon_battleoutgoing" : "icon_battleincoming");
            item.FindControl<UIControl_Label>("playerName", true).text = (outgoing ? summary.defenderName : summary.attackerName);
            // The handler sets the "time ago" text and returns true only while the battle is from
            // 0 to 12 hours old. An older battle sets the text and returns false, and a
            // lastCommandTime after serverNow blanks the label and returns false.
            item.FindControl<UIControl_Label>("battleTime", true).AddHandler(new UIControlHandler_Delegate(delegate(UIControl c)
                 {
                     UIControl_Label timer = (UIControl_Label)c;
                     TimeSpan ts = DE.serverNow.Subtract(summary.lastCommandTime);
                     if (ts.TotalMinutes >= 0)
                     {
                         timer.text = UIText.Get("time_ago", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(ts, true));
                         if (ts.TotalHours > 12)
                         {
                             return false;
                         }
                         return true;
                     }
                     else
                     {
                         timer.text = string.Empty;
                         return false;
                     }
                 }, null, null));

            item.FindControl<UIControl_Label>("groupName", true).text = (outgoing ? summary.defenderGroupName : summary.attackerGroupName);
            item.FindControl<UIControl_Label>("currencyA", true).text = summary.currencyATaken.ToString();
            item.FindControl<UIControl_Label>("currencyB", true).text = summary.currencyBTaken.ToString();

            // Without a replay, both the replay and share buttons are removed from the row.
            if (summary.replayAvailable)
            {

                item.FindControl<UIControl_Container>("replay_button", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
                {
                    GameScreen_Town_Battle_Replay.GoTo(summary.id);
                }));
                item.FindControl<UIControl_Container>("sharereplay_button", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
                {
                    // The share menu always offers public chat; group chat is added only when the
                    // current town's world has a groupId of 0 or more.
                    PopUpMenuBuilder pub = new PopUpMenuBuilder();

                    pub.AddButton(UIText.Get("public_chat"), delegate(UIControl c1)
                    {
                        ShareReplay(summary, false);
                    }, UIColor.green);

                    GameScreen_Town town = (GameScreen_Town)Game.currentScreen;
                    if (town.world.groupId >= 0)
                    {
                        pub.AddButton(UIText.Get("group_chat"), delegate(UIControl c1)
                        {
                            ShareReplay(summary, true);
                        }, Color.blue);
                    }

                    Vector2 okpos;
                    {
                        Vector3 tp = Input.mousePosition;
                        // Input.mousePosition counts y from the bottom, so y is flipped against
                        // Screen.height, then the point moves 25 px up and left. With a height of
                        // 800, mouse (300,100) becomes (300,700) and then (275,675).
                        okpos = new Vector2(tp.x, Screen.height - Input.mousePosition.y) - Vector2.one * 25.0f;

                    }
                    Game.uiDrawCall.Add(pub.Build(
                            okpos, 20, RenderZOffsets.POP_UP_MENUS));


                }));
                item.FindControl<UIControl_Container>("sharereplay_button", true).FindControl<UIControl_Sprite>("button_background", true).MakeInfoUnique().SetColor(Color.blue);
            }
            else
            {
                item.FindControl<UIControl_Container>("replay_button", true).RemoveFromTree();
                item.FindControl<UIControl_Container>("sharereplay_button", true).RemoveFromTree();
            }

            // The current screen is cast to GameScreen_Town_Home, and its world id decides the
            // revenge and player-option cases below.
            GameScreen_Town_Home home = (GameScreen_Town_Home)Game.currentScreen;

            // No revenge button is shown for battles the home world attacked or for ones already
            // avenged.
            if (summary.attackerId == home.world.worldId || summary.revengeTaken)
            {
                item.FindControl<UIControl_Container>("revenge_button", true).RemoveFromTree();
            }
            else
            {
                item.FindControl<UIControl_Container>("revenge_button", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
                {
                    if (GameScreen_Town_Battle_Attack.AttackValidationWithMessages(((GameScreen_Town)Game.currentScreen).world))
                    {
                        // Marked as avenged only after validation passes, just before going to the
                        // attack screen.
                        summary.revengeTaken = true;
                        GameScreen_Town_Battle_Attack.GoTo(summary.attackerId, summary.id, summary.attackerName);
                    }
                }));
                item.FindControl<UIControl_Container>("revenge_button", true).FindControl<UIControl_Sprite>("button_background", true).MakeInfoUnique().SetColor(Color.red);
            }


            // The other party is the attacker unless the home world attacked, in which case it is
            // the defender; an id of -1 leaves no player to show options for, so the invisible
            // button is removed.
            int otherGuyId = summary.attackerId != home.world.worldId ? summary.attackerId : summary.defenderId;
            if (otherGuyId == -1)
            {
                item.FindControl<UIControl_Container>("invisible_button", true).RemoveFromTree();
            }
            else
            {
                // The delegate in the second slot opens the player-options popup for whichever
                // side the player did not play.
                item.FindControl<UIControl_Container>("invisible_button", true).FindControl<UIControl_Button>(true).AddHandler(new UIControlHandler_Delegate(
                     null,
                     delegate(UIControl c) {
                         if (!outgoing)
                         {

                             PopUpMenuBuilder.DisplayPlayerOptionsPopUp(summary.attackerName, summary.attackerId, summary.attackerGroupId, summary.attackersPower);
                         }
                         else
                         {
                             PopUpMenuBuilder.DisplayPlayerOptionsPopUp(summary.defenderName, summary.defenderId, summary.defenderGroupId, summary.defendersPower);
                         }
                     },
                     null
                ));
            }




            // Rows are added to the grid inside the scrolling panel.
            scroll.FindControl<UIControl_Grid>(true).Add(item);

        }
        return scroll;
    }

    /// <summary>
    /// The cooldown key is "lastReplaySharedDate" plus the bool's text ("True" or "False"), so
    /// public and group shares are throttled separately.
    /// </summary>
    static void ShareReplay(DEBattleSummary summary, bool withGroup)
    {
        DateTime dt;
        // A missing or unparsable stored date means no cooldown applies.
        string dtString = PlayerPrefs.GetString("lastReplaySharedDate" + withGroup, null);
        if (dtString != null && DateTime.TryParse(dtString, out dt))
        {
            DateTime now = DE.serverNow;
            TimeSpan elapsedTime = now.Subtract(dt);
            // Example: a share made 5 minutes ago reports 15 minutes left and sends nothing.
            if (elapsedTime.TotalMinutes < 20)
            {
                TimeSpan totalTime = new TimeSpan(0, 20, 0);
                elapsedTime = totalTime.Subtract(elapsedTime);
                UserMessages.Report(UIText.Get("share_again_in", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(elapsedTime, true)));
                return;
            }
        }




        DEGameState home = Game.lastKnownHomeTown;
        // The message carries the summary's data together with the last known home town's player,
        // group, shield and power details.
        DEChatMessage message = DEChatMessage.Create(home.playerName, "replay share", summary.ToData(), home.worldId, home.groupId, home.groupName, DE.serverNow, DEChatMessage.ChatMessageType.ReplayShare, home.groupStatus, home.shieldExpiresOn, home.ComputePower());

        if (withGroup)
        {
            DEChatClientManager.groupClient.SendMessage(message);
            UserMessages.ReportId("replay_shared_with_group");
        }
        else
        {
            DEChatClientManager.publicClient.SendMessage(message);
            UserMessages.ReportId("replay_shared_global_chat");
        }


        // DE.serverNow is stored here and also used in the check above, so the comparison uses a
        // single clock.
        PlayerPrefs.SetString("lastReplaySharedDate" + withGroup, DE.serverNow.ToString());
    }

    /// <summary>
    /// True when any news item's id is above the stored last-read id, which defaults to 0 when
    /// unset.
    /// </summary>
    public static bool HasUnreadMessages()
    {
        DENewsItemList news = DENewsItemList.Get();
        for (int i = 0; i < news.count; i++)
        {
            if (news.Get(i).itemId > PlayerPrefs.GetInt("lastReadNewsMessage"))
            {
                return true;
            }
        }
        return false;

    }


    /// <summary>
    /// Each item is rendered from its uiXML inside a news_feed_item wrapper; null items and XML
    /// that fails to build are skipped. Rendering raises lastReadNewsMessage to the highest id
    /// shown, so HasUnreadMessages then returns false.
    /// </summary>
    static UIControl_Container CreateNewsFeedControls(DENewsItemList items)
    {
        UIControl_Container scroll = UISystem.CreateControl<UIControl_Container>("central_scrolling_panel");

        // Test mode is on when the GameScripts object has a Game component whose testNewsWindow is
        // set.
        bool testNewsMode = false;

        GameObject gameScriptsObject = GameObject.Find("GameScripts");
        if (gameScriptsObject != null && gameScriptsObject.GetComponent<Game>() != null && gameScriptsObject.GetComponent<Game>().testNewsWindow)
        {
            testNewsMode = true;
        }

        for (int i = 0; i < items.count; i++)
        {
            DENewsItem item = items.Get(i);

            if (item == null)
            {
                continue;
            }

            UIControl_Container outerControl = UISystem.CreateControl<UIControl_Container>("news_feed_item");

            UIControl innerControl;
            // In test mode the first pass inserts test_news_item and decrements i, so the same
            // news item is handled normally on the next pass; the flag is cleared so this happens
            // once. With 3 items this gives 4 rows: test, item 0, item 1, item 2.
            if (testNewsMode)
            {
                innerControl = UISystem.CreateControl("test_news_item");
                testNewsMode = false;
                i--;

                if (innerControl == null)
                {
                    DEDebug.LogError("News test mode is on, but test_news_item is not defined");
                    continue;
                }
            }
            else
            {
                innerControl = UISystem.CreateControlFromXML<UIControl>(item.uiXML);
                if (innerControl == null)
                {
                    DEDebug.LogError("Unable to create control from news spreadsheet xml=" + item.uiXML);
                    continue;
                }
            }
            // The wrapper takes the inner control's width and height, and the inner's own size is
            // then set to null.
            outerControl.MakeInfoUnique();
            outerControl.info.width = innerControl.info.width;
            outerControl.info.height = innerControl.info.height;

            UIControlInfo inner = innerControl.info;
            innerControl.info.width = innerControl.info.height = null;

            outerControl.FindControl<UIControl_Container>("inner_elements", true).Add(innerControl, false);

            // The highlight bar is removed only when the wrapper contains one.
            if (outerControl.FindControl<UIControl>("bar_9slice_highlight", true) != null)
            {
                outerControl.FindControl<UIControl>("bar_9slice_highlight", true).RemoveFromTree();
            }




            // Only raises the stored id, so the highest id seen is kept whatever the item order.
            if (item.itemId > PlayerPrefs.GetInt("lastReadNewsMessage", 0))
            {
                PlayerPrefs.SetInt("lastReadNewsMessage", item.itemId);

            }


            scroll.FindControl<UIControl_Grid>(true).Add(outerControl, false);


        }
        return scroll;
    }
}
