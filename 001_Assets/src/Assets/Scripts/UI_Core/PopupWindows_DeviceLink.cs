/*
 * Runs a popup that links the game account to another device. Display creates a shared content
 * container, wraps it in a popup window and shows the main screen. Every later screen (please
 * wait, code display, code entry, confirmation, timer expired) replaces the container's contents
 * through SetControls. On the old device a link code is requested from the server and shown with a
 * live countdown. On the new device the typed code is sent, and the returned account details are
 * shown for confirmation. Confirming wipes the local player preferences, stores the linked home
 * town ID and player key, and reboots the game.
 */
using System;

public static class PopupWindow_DeviceLink
{
    /// <summary>
    /// Shared by every screen and set by Display; it must be non-null before SetControls or any
    /// server callback runs.
    /// </summary>
    static Priralin.UIControl_Container contents = null;
    public static void Display()
    {
        // Created before SetupMainControls runs, because that method calls SetControls on this
        // container.
        contents = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu");

        SetupMainControls();

        var popUpWindow = PopupWindows.CreatePopUpWindowWithContents(Priralin.UIText.Get("link_a_device"),
                          90, 90, contents, null, false, 30, RenderZOffsets.POP_UPS, 0, true, true, null);

        Game.uiDrawCall.Add(popUpWindow);
    }

    /// <summary>
    /// RemoveAll runs first so that only the given screen is left in the popup, then Realign lays
    /// that screen out inside it.
    /// </summary>
    static void SetControls(Priralin.UIControl_Container controls)
    {
        contents.RemoveAll();
        contents.Add(controls);
        contents.Realign();
    }

    static void SetupMainControls()
    {
        var container = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu_Main");

        // The new device button opens code entry, and the old device button below requests a code
        // from the server.
        container.FindControl<Priralin.UIControl_Container>("btn_new_device", true).FindControl<Priralin.UIControl_Button>(true).AddHandler(null, (a) => SetupNewDeviceControls(), null);

        container.FindControl<Priralin.UIControl_Container>("btn_old_device", true).FindControl<Priralin.UIControl_Button>(true).AddHandler(null, (a) => RequestLinkCode(), null);

        SetControls(container);
    }

    static void RequestLinkCode()
    {
        // The wait screen stays up until the server callback either swaps in the code screen or
        // closes the popup.
        var waitContainer = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu_PleaseWait");
        SetControls(waitContainer);

        // Without a known home town no request is sent, and a fixed code valid for ten seconds
        // from now is shown instead.
        if (Game.lastKnownHomeTown == null)
        {
            SetupOldDeviceControls(DateTime.Now.Add(new TimeSpan(0, 0, 10)), "ABCD ABCD ABCD");
        } else
        {
            var request = new DEServerRequest();
            request.SetString("action", "request_link_code");
            request.SetInt("gameStateId", Game.lastKnownHomeTown.worldId);
            request.SetResponseCallback(responseData => {
                // Both keys must be present and the code must be non-empty; any other response
                // falls through to the error path below.
                if (responseData.ContainsKey("linkCode") && responseData.ContainsKey("expirationTime"))
                {
                    var linkCode = responseData.GetString("linkCode");
                    var expirationTime = responseData.GetDate("expirationTime");

                    if (linkCode != null && linkCode.Length > 0)
                    {
                        SetupOldDeviceControls(expirationTime, linkCode);
                        return;
                    }
                }

                // Closes the link popup, then opens a separate error popup whose button closes the
                // popup that is found by name from the root draw call.
                contents.FindParent<Priralin.UIControl_Container>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);

                PopupWindows.DisplayConfirmPopUp(Priralin.UIText.Get("error"), Priralin.UIText.Get("error"), () => {
                    Game.uiDrawCall.FindControl<Priralin.UIControl_Container>("popUpWindow", true).FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true); }
                               , 60, 60, "okay_exclamation", null, true, true, null);
            });
            Game.serverConnection.Enqueue(request);
        }
    }

    static void SetupOldDeviceControls(DateTime expirationTime, string linkCode)
    {
        var container = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu_OldDevice");

        container.FindControl<Priralin.UIControl_Container>("btn_back", true).FindControl<Priralin.UIControl_Button>(true).AddHandler(null, (a) => SetupMainControls(), null);

        // Handler on the label rebuilds its text with the code and the remaining time. It uses
        // server time when that is known and local time otherwise.
        container.FindControl<Priralin.UIControl_Label>(true).AddHandler(a => {
            TimeSpan timeLeft;
            if (Priralin.ServerTime.hasTime)
            {
                timeLeft = expirationTime.Subtract(DE.serverNow);
            } else
            {
                timeLeft = expirationTime.Subtract(DateTime.Now);
            }
            container.FindControl<Priralin.UIControl_Label>(true).text = Priralin.UIText.Get("link_leave_screen") + "\n\n#FFFF00FF" + linkCode 
                + "#FFFFFFFF\n" + Priralin.UIText.Get("code_valid", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(timeLeft, true))
                + "\n\n#FF2020FF" + Priralin.UIText.Get("link_warning_1");

            // Seconds are truncated, so with 0.7 s left the value is 0 and the expired screen
            // replaces this one, with false returned; otherwise the handler returns true.
            if ((int)timeLeft.TotalSeconds <= 0)
            {
                SetControls(Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu_TimerExpired"));
                return false;
            }

            return true;

        }, null, null);

        SetControls(container);
    }



    /// <summary>
    /// Spaces are ignored, so "ABCD ABCD ABCD" gives 12 characters and passes, while null or any
    /// other length fails; only the length is checked.
    /// </summary>
    static bool CodeAppearsValid(string code)
    {
        return (code != null && code.Replace(" ", string.Empty).Length == 12);
    }
    static void SetupNewDeviceControls()
    {
        var container = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu_NewDevice");

        container.FindControl<Priralin.UIControl_Container>("btn_back", true).FindControl<Priralin.UIControl_Button>(true).AddHandler(null, (a) => SetupMainControls(), null);


        var confirmButton = container.FindControl<Priralin.UIControl_Container>("btn_confirm", true);

        var inputText = container.FindControl<Priralin.UIControl_Container>("textInput", true).FindControl<Priralin.UIControl_Label>(true);

        inputText.MakeInfoUnique().textAlign = "center";
        inputText.MakeInfoUnique().align = "center";

        // Holds the button's current state so that the colour and enabled flag change only when
        // validity flips. It starts false, so an invalid code on the first run disables the
        // button.
        var wasDisabled = false;
        confirmButton.FindControl<Priralin.UIControl_Button>(true).AddHandler(a => {
            if (!wasDisabled && !CodeAppearsValid(inputText.text)) {
                confirmButton.FindControl<Priralin.UIControl_Sprite>("button_background", true).MakeInfoUnique().SetColor(UnityEngine.Color.gray);
                confirmButton.FindControl<Priralin.UIControl_Button>(true).enabled = false;
                confirmButton.Realign();
                wasDisabled = true;
            }
            else if (wasDisabled && CodeAppearsValid(inputText.text))
            {
                confirmButton.FindControl<Priralin.UIControl_Sprite>("button_background", true).MakeInfoUnique().SetColor(Priralin.UIColor.green);
                confirmButton.FindControl<Priralin.UIControl_Button>(true).enabled = true;
                confirmButton.Realign();
                wasDisabled = false;
            }
            return true;
                                                                                         },
                                                                     (a) => {
            // Validity is checked again on click, so an invalid code never reaches the server
            // request.
            if (!CodeAppearsValid(inputText.text))
            {
                return;
            }

            SetControls(Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu_PleaseWait"));

            if (Game.lastKnownHomeTown != null)
            {
                var request = new DEServerRequest();
                request.SetString("action", "enter_link_code");
                request.SetString("linkCode", inputText.text);
                request.SetResponseCallback(responseData => {
                    // groupName is not among the required keys; SetupConfirmLinkControls replaces
                    // a null or empty value with the "none" text.
                    if (responseData.ContainsKey("playerKey") && responseData.ContainsKey("gameStateId") && responseData.ContainsKey("playerName"))
                    {
                        SetupConfirmLinkControls(responseData.GetString("playerKey"), responseData.GetInt("gameStateId"), responseData.GetString("playerName"), responseData.GetString("groupName"), Game.lastKnownHomeTown.playerName);
                    } else {
						contents.FindParent<Priralin.UIControl_Container>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
						
						PopupWindows.DisplayConfirmPopUp (Priralin.UIText.Get ("error"), Priralin.UIText.Get ("code_invalid"), () => {
							Game.uiDrawCall.FindControl<Priralin.UIControl_Container> ("popUpWindow", true).FindHandler<UIHandler_PopUpCloser> ().StartClosingAnimation (true); }
						, 60, 60, "okay_exclamation", null, true, true, null);
                    }
                });
                Game.serverConnection.Enqueue(request);
            } else
            {
                // Without a known home town no request is sent, and the confirmation screen is
                // shown with fixed values.
                SetupConfirmLinkControls("playerkey", 1000, "Test Player Name", "Mafiosos", "Current Player Name");
            }


                                                                                                                  },
                                                                     null);

        SetControls(container);
    }
    static void SetupConfirmLinkControls(string playerKey, int gameStateId, string playerName, string groupName, string currentPlayerName)
    {
        var container = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("linkDeviceMenu_Confirm");

        if (groupName == null || groupName.Length == 0)
        {
            groupName = Priralin.UIText.Get("none");
        }

        // The warning names the current local player, whose preferences the confirm button
        // deletes.
        container.FindControl<Priralin.UIControl_Label>("account_details", true).text = Priralin.UIText.Get("link_account_details", playerName, groupName);
        container.FindControl<Priralin.UIControl_Label>("link_warning", true).text = Priralin.UIText.Get("link_warning", currentPlayerName);

        container.FindControl<Priralin.UIControl_Container>("btn_confirm", true).FindControl<Priralin.UIControl_Button>(true).AddHandler(null, (a) => {
            //Close the new device screen
            Game.uiDrawCall.FindControl<Priralin.UIControl_Container>("popUpWindow", true).FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);

            //Re-create the player preferences
            UnityEngine.PlayerPrefs.DeleteAll();
            // These are set after DeleteAll, which clears every preference; in the reverse order
            // the new home town ID and key would be wiped.
            UnityEngine.PlayerPrefs.SetInt("HomeTownID", gameStateId);
            UnityEngine.PlayerPrefs.SetString("playerKey", playerKey);

            //Restart game
            GameScreen_Boot.GoTo();

                                                                                    }, null);

        SetControls(container);
    }
}
