/*
 * Builds and shows the game's popup windows from UI templates: confirm and tip dialogs, text
 * entry, info and upgrade panels, troop donation and listing, settings, and short timed
 * notifications. Most builders create a contents control and hand it to
 * CreatePopUpWindowWithContents, which wraps it in the shared "popUpWindow" frame with title,
 * size, close button and outside-tap closer. That builder returns the frame without attaching it,
 * so the Display methods add the result to Game.uiDrawCall. Button handlers close their window by
 * walking up to the enclosing "popUpWindow" and starting its UIHandler_PopUpCloser animation, and
 * CloseAllPopUpWindows does the same for every open window.
 */
using ChartboostSDK;
using Priralin;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public static class PopupWindows
{
    /*
        Common UI Controls that are used in the popups to provide the popup an interface.
     */

    public static void SetTitle(UIControl_Container popUp, string titleText)
    {
        if (popUp != null)
        {
            UIControl_Label titleLabel = popUp.FindControl<UIControl_Label>("popup_title", true);

            if (titleLabel != null)
            {
                titleLabel.MakeInfoUnique().text = titleText;
                titleLabel.text = titleText;
            }
        }
    }

    public static void SetPopUpWindowSize(UIControl_Container popUp, int widthPercentageSS, int heightPercentageSS, int additionalVerticalOffset = 0)
    {
        // Needs a "popup_frame" container in the template; the result is used without a null
        // check.
        UIControl_Container windowFrame = popUp.FindControl<UIControl_Container>("popup_frame", true);

        // Size and offset use the same percentages, so the frame is shifted up and left by half
        // its size. For 60 by 60 with no extra offset this gives size "60%ss,60%ss" and offset
        // "-30%ss,-30%ss"; for 75 the integer division gives -37, and an additionalVerticalOffset
        // of -15 makes the vertical part -52.
        windowFrame.MakeInfoUnique().size = widthPercentageSS + "%ss," + heightPercentageSS + "%ss";
        windowFrame.info.offset = (-widthPercentageSS / 2) + "%ss," + (-heightPercentageSS / 2 + additionalVerticalOffset) + "%ss";
    }

    /*
        At the moment, WidthSS is the only thing that's used due to popUp size
        being based on texture atlas pixel to screen space coordinates ;
        once this is clarified, additional scaling functions will be added :)
     */
    public static void SetPopUpWindowTitleBackWidth(UIControl_Container c, int widthSS)
    {
        // Does nothing for a null container, but a container without "popUpHeadingBg" fails on the
        // width assignment.
        if (c != null)
        {
            UIControl_Container toSet = c.FindControl<UIControl_Container>("popUpHeadingBg", true);

            toSet.MakeInfoUnique().width = widthSS + "%ss";
            // Realigns the whole popup so the new heading width takes effect in the layout.
            c.Realign();
        }
    }

    /*
        Creates the default popup, a simple container with a border and a close button, text at the
        top to centre the popup - you can also change the zOffset to push this above any other entities.
     */
    public static UIControl_Container CreatePopUpWindowWithContents(
        string titleText, int widthPercentageSS, int heightPercentageSS, UIControl contents,
        UIButtonClickHandler_Delegate.OnClickHandlerDelegate onCancelDelegate,
        bool allowOtherWindows = false, int interactionPriority = 30, 
        float zOffset = RenderZOffsets.POP_UPS, int additionalVerticalOffset = 0,
        bool addCloseButton = true, bool cancelOnOutsideTap = true, string innerId = null)
    {
        // The width argument is replaced by the height, so every window built here is square and
        // the width passed by callers has no effect on the frame.
        widthPercentageSS = heightPercentageSS; //make this a square popup.

        //handles popup behaviour, animation and graphics
        UIControl_Container popUp = UISystem.CreateControl<UIControl_Container>("popUpWindow");

        // Only renames the inner container when a caller asks for it; otherwise the template's
        // "innerId" id stays.
        if (innerId != null)
        {
            popUp.FindControl<UIControl_Container>("innerId", true).MakeInfoUnique().id = innerId;
        }

        SetTitle(popUp, titleText);
        SetPopUpWindowSize(popUp, widthPercentageSS, heightPercentageSS, additionalVerticalOffset);

        // Confirm dialogs pass 80 here and most other windows 30, while the full-screen top-bar
        // window passes 10.
        popUp.MakeInfoUnique().interactionPriority = interactionPriority;
        popUp.MakeInfoUnique().zOffset = zOffset;
        popUp.MakeInfoUnique().zOffsetId = null; // stop inheriting

        // Without this handler the popup is allowed to coexist with other windows, as the troop
        // donation and troop list windows request.
        if (!allowOtherWindows)
        {
            popUp.AddHandler(new UIHandler_PopUpWindowState());
        }

        if (addCloseButton)
        {
            UIControl_Container closeButton = PopupWindows.CreateCloseButton();

            // The closer is looked up when the button is clicked, not when the button is built.
            closeButton.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(() =>
            {
                popUp.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation();
            }));

            // The close button goes into the frame rather than the contents slot, so it follows
            // the frame's size and offset.
            UIControl_Container windowFrame = popUp.FindControl<UIControl_Container>("popup_frame", true);
            windowFrame.Add(closeButton, true);
        }

        // The popUpCloser handles pressing the exterior of the popup, this registers a press of the exterior as being the same
        // as a cancel/close button press.
        UIHandler_PopUpCloser closer = popUp.FindHandler<UIHandler_PopUpCloser>();

        if (closer != null)
        {
            closer.onCancelDelegate = onCancelDelegate;
            closer.closeOnOutsideTap = cancelOnOutsideTap;
        }

        //the contents of the popUp
        if (contents != null) 
        {
            // Contents are attached last, after size, title and closer are set up, so later
            // FindControl calls on the popup can also reach controls inside the contents.
            UIControl_Container contentsContainer = popUp.FindControl<UIControl_Container>("popup_contents", true);

            contentsContainer.Add(contents, true); 
        }

        // Always hide the task icon sprite in popups, since it's part of a rendering order hack to get it to cover the settings button.
        UIControl_Sprite taskIconSprite = popUp.FindControl<UIControl_Sprite>("additional_stone", true);

        // CreateInfoLayoutPopUp turns this sprite back on after this method returns.
        if (taskIconSprite != null)
        {
            taskIconSprite.visible = false;
        }

        // The appear sound plays when the window is built, even before the caller adds it to the
        // draw call.
        AudioManager.Play("ui_window_appear");
        return popUp;
    }


    //creates a confirm window with a dynamic number of params,
    //use to ask the user to confirm or cancel an action
    private static UIControl_Container CreateConfirmPopUp(string titleText, string bodyText,
        UIButtonClickHandler_Delegate.OnClickHandlerDelegate onYesButtonClicked,
        int widthPercentageSS = 50, int heightPercentageSS = 35,
        string confirmTextId = "okay", string cancelTextId = "cancel",
        UIButtonClickHandler_Delegate.OnClickHandlerDelegate onCancelDelegate = null,
        bool displayTwoOptions = false, bool allowCancellingByTappingOutside= true,
        bool allowCloseButton = true, string innerId = null)
    {
        // The one-button and two-button templates differ in whether a "cancel_button" exists; the
        // cancel set-up below is skipped when the template lacks it.
        string itemName = "popup_contents_confirm";

        if (displayTwoOptions)
        {
            itemName = "popup_contents_confirm_two_options";
        }

        UIControl_Container contents = UISystem.CreateControl<UIControl_Container>(itemName);

        //set the body of our text
        UIControl_Label message = contents.FindControl<UIControl_Label>();
        message.MakeInfoUnique().text = bodyText;
        message.text = bodyText;

        //set up confirm button
        UIControl_Container confirmButton = contents.FindControl<UIControl_Container>("confirm_button", true);

        if (confirmButton != null)
        {
            confirmButton.FindControl<UIControl_Button>().MakeInfoUnique().textId = confirmTextId;
            confirmButton.FindControl<UIControl_Button>().SetTextIdInChildLabels(confirmTextId);
            // The caller's handler is added before the closing handler, so it runs first on click,
            // assuming handlers run in the order added.
            confirmButton.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(onYesButtonClicked));
            confirmButton.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(() =>
            {
                // Walks up to the enclosing "popUpWindow" at click time, because the contents are
                // only placed inside a window after CreatePopUpWindowWithContents below.
                contents.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
            }));
        }

        //set up cancel button
        UIControl_Container cancelButton = contents.FindControl<UIControl_Container>("cancel_button", true);

        if (cancelButton != null)
        {
            cancelButton.FindControl<UIControl_Button>().MakeInfoUnique().textId = cancelTextId;
            cancelButton.FindControl<UIControl_Button>().SetTextIdInChildLabels(cancelTextId);
            // The same onCancelDelegate is also given to the window closer below, so it is wired
            // both to this button and to the closer.
            cancelButton.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(onCancelDelegate));
            cancelButton.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(() =>
            {
                contents.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
            }));

            // The cancel button is tinted red to set it apart from the confirm button.
            UIGroup.TintButton(cancelButton, Color.red);
        }

        // Uses interaction priority 80 and the confirm-popup z offset, and the window is never
        // marked as allowing other windows.
        UIControl_Container popUp = CreatePopUpWindowWithContents(
                titleText, widthPercentageSS, heightPercentageSS, contents, onCancelDelegate, false,
                80, RenderZOffsets.UI_CONFIRM_POPUPS, 
                0, allowCloseButton, allowCancellingByTappingOutside, innerId);

        // Overrides whatever heading width the template set, after the window is built.
        popUp.FindControl<UIControl_Container>("popUpHeadingBg", true).MakeInfoUnique().width = "38%ss";

        return popUp;
    }

    //asks the user to enter a line of text, which is passed on when the button is pressed
    public static UIControl_Container DisplayTextEntryPopUp(string titleText, string caption, string defaultText,
        TextEnteredDelegate textEnteredDelegate,
        UIButtonClickHandler_Delegate.OnClickHandlerDelegate onCancelDelegate = null,
        int maxTextLength = 13, string buttonTextId = "okay_exclamation",
        int widthPercentageSS = 75, int heightPercentageSS = 75)
    {
        // The caption label is written directly with the given text, with no text id lookup.
        UIControl_Container contents = UISystem.CreateControl<UIControl_Container>("popup_contents_text_entry");
        contents.FindControl<UIControl_Label>("caption", true).text = caption;

        //set up the ok button
        UIControl_Button okButton = contents.FindControl<UIControl_Container>("ok_button", true).FindControl<UIControl_Button>(true);
        okButton.MakeInfoUnique().textId = buttonTextId;
        okButton.SetTextIdInChildLabels(buttonTextId);
        // The entered text is read from the "textToSend" label at click time, so edits made by the
        // text input handler after creation are included.
        okButton.AddHandler(new UIButtonClickHandler_Delegate(() =>
        {
            string enteredText = contents.FindControl<UIControl_Container>("textToSend", true).FindControl<UIControl_Label>(true).text;

            if (textEnteredDelegate != null)
            {
                textEnteredDelegate(enteredText);
            }
            else
            {
                // A missing delegate only logs the text; the window still closes through the next
                // handler.
                DEDebug.Log("Text entered (no delegate!):" + enteredText);
            }
        }));
        okButton.AddHandler(new UIButtonClickHandler_Delegate(() =>
        {
            contents.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
        }));

        // The text input handler lives on the contents; maxTextLength defaults to 13.
        contents.FindHandler<UIHandler_TextInput>().maxLength = maxTextLength;

        // A null default leaves whatever text the template label already has.
        if (defaultText != null)
        {
            contents.FindControl<UIControl_Container>("textToSend", true).FindControl<UIControl_Label>(true).text = defaultText;
        }

        // Passes -15 as the extra vertical offset, lifting the square frame above centre.
        return Game.uiDrawCall.Add(CreatePopUpWindowWithContents(titleText, widthPercentageSS, heightPercentageSS, contents, onCancelDelegate,
            false, 30, RenderZOffsets.POP_UPS, -15), true);
    }

    //places the right, left and bottom contents into the info layout and wraps it in a popUp
    public static UIControl_Container CreateInfoLayoutPopUp(string title, int height, int width, UIControl rightContents,
        UIControl leftContents, UIControl bottomContents, string layoutContainerId, string levelText)
    {
        // The layout template is chosen by the caller and must contain "right_panel", "left_panel"
        // and "bottom_panel" for any contents given; null contents leave their panel empty.
        UIControl_Container layout = UISystem.CreateControl<UIControl_Container>(layoutContainerId);

        if (rightContents != null)
        {
            layout.FindControl<UIControl_Container>("right_panel", true).Add(rightContents, true);
        }

        if (leftContents != null)
        {
            layout.FindControl<UIControl_Container>("left_panel", true).Add(leftContents, true);
        }

        if (bottomContents != null)
        {
            layout.FindControl<UIControl_Container>("bottom_panel", true).Add(bottomContents, true);
        }

        UIControl_Label levelLabel = layout.FindControl<UIControl_Label>("level_text", true);

        if (levelLabel != null)
        {
            levelLabel.text = levelText;
        }

        // Height and width are passed into the width and height slots, and the width slot is then
        // replaced by the height slot. With the info popup values 99 and 95 this gives a 95 by 95
        // frame.
        UIControl_Container popUp = CreatePopUpWindowWithContents(title, height, width, layout, null);

        // info popups show the task icon sprite again
        UIControl_Sprite taskIconSprite = popUp.FindControl<UIControl_Sprite>("additional_stone", true);

        // Undoes the hiding done in CreatePopUpWindowWithContents, so only info layouts show this
        // sprite.
        if (taskIconSprite != null)
        {
            taskIconSprite.visible = true;
        }

        return popUp;
    }

    /// <summary>
    /// Appends a new highlight container to the right panel and returns its first label, so callers
    /// can change the text or colour later.
    /// </summary>
    public static UIControl_Label AddHighlightTextToRightPanel(UIControl_Container rightPanel, string text, Color color)
    {
        UIControl_Container bottomPanel = rightPanel.Add(UISystem.CreateControl<UIControl_Container>("infoRightPanelHighlightText"), true);
        UIControl_Label controlToSet = bottomPanel.FindControl<UIControl_Label>();

        // Every later setting goes through info, so the info is made unique once up front.
        controlToSet.MakeInfoUnique();
        controlToSet.info.zOffset = -1;
        controlToSet.info.align = "bottom";
        controlToSet.info.fitToParentWidth = true;
        controlToSet.info.size = "100%,1%";
        controlToSet.info.textAlign = "left bottom";
        controlToSet.text = text;
        controlToSet.info.SetColor(color);
        controlToSet.info.dropShadow = true;
        // The drop shadow uses the same "-1,1" offset as CreateMessageControl.
        controlToSet.info.dropShadowOffset = "-1,1";

        return controlToSet;
    }

    //this popUp is used for when:
    //the room is being built, has finished building, is being: upgraded, trained, researched, repaired (any timed info with a cost)
    //swap this out to a different window if no other info is required
    private static UIControl_Container CreateInfoPopUp(DEObject obj, string popUpTitle, UIControl_Container bottomContents, bool forUpgrade)
    {
        UIControl_Container rightContents = CreateInfoPopUpRightPanelContents(obj, forUpgrade);

        // The level is raised by one only while the icon and level label are built, so an upgrade
        // popup shows the next level; it is lowered again below.
        if (forUpgrade)
        {
            obj.level += 1;
        }

        UIControl iconDrawCall = null;

        // Sizes passed to CreateInfoLayoutPopUp, which ends up with a 95 by 95 square frame from
        // them.
        int infoPopupHeight = 99; //this is manually-set to match the image, if you change the image, change this!
        int infoPopupWidth = 95;

        // Units use their atlas icon scaled to 75%.
        if (obj is DEObject_Unit)
        {
            iconDrawCall = CreateUnitIconDrawCall(obj);
            iconDrawCall.MakeInfoUnique().size = "75%,75%";
        }
        // Structures use CreateDEObjectIconDrawCall, shifted by the spreadsheet's iconXOffset
        // (default "0") and 10%ss down.
        if (obj is DEObject_Structure)
        {
            iconDrawCall = CreateDEObjectIconDrawCall(obj as DEObject_Structure, false);
            iconDrawCall.MakeInfoUnique().offset = obj.spreadsheet.GetString("iconXOffset", "0") + ",10%ss";
        }

        iconDrawCall.MakeInfoUnique().align = "center";
        iconDrawCall.MakeInfoUnique().zOffset = 0.0f;

        // The level text is the localized "level" word, a space and the level number.
        UIControl_Container popUpWindow =
            CreateInfoLayoutPopUp(popUpTitle, infoPopupHeight, infoPopupWidth, rightContents, iconDrawCall, bottomContents, "popup_contents_infolayout",
            UIText.Get("level") + " " + obj.level);

        // Restores the level raised above, so the object keeps its real level once the popup
        // exists.
        if (forUpgrade)
        {
            obj.level -= 1;
        }

        return popUpWindow;

    }

    /// <summary>
    /// Adds three spacers, one for each cell of a row, so later rows stay aligned; only the first
    /// is given a height of 5%h.
    /// </summary>
    public static void AddVerticalSpace(UIControl_Grid contents)
    {
        UIControl_Container space = UISystem.CreateControl<UIControl_Container>("double_column_grid_spacer");
        space.MakeInfoUnique().size = "1, 5%h";

        UIControl_Container space1 = UISystem.CreateControl<UIControl_Container>("double_column_grid_spacer");
        UIControl_Container space2 = UISystem.CreateControl<UIControl_Container>("double_column_grid_spacer");
        contents.Add(space);
        contents.Add(space2);
        contents.Add(space1);
    }

    //adds a caption and a dynamic text label as one row of the grid
    public static void AddContentLine(UIControl_Grid contents, string captionText, UIHandler_SetLabelFunc.GetTextDelegate getTextFunc)
    {
        // Each call adds one row of three children: caption, spacer, value.
        UIControl_Label captionObj = UISystem.CreateControl<UIControl_Label>("smallCleanText");
            
        captionObj.MakeInfoUnique();
        captionObj.info.align = "left top";
        captionObj.info.color = "255,255,255,255";
        captionObj.info.text = captionText;
        captionObj.text = captionText;

        UIControl_Label attrObj = UISystem.CreateControl<UIControl_Label>("smallCleanText");
        attrObj.MakeInfoUnique();
        attrObj.info.align = "left";
        attrObj.info.color = "255,255,255,255";
        // The "#0099FFFF" prefix colours the value, in the same way the currency offer text below
        // wraps the currency name in colour codes.
        attrObj.info.text = "#0099FFFF" + getTextFunc();
        // The value is computed now for the first frame and again by the handler below on later
        // updates, so getTextFunc is called at least twice.
        attrObj.text = "#0099FFFF" + getTextFunc();

        attrObj.AddHandler(new UIHandler_SetLabelFunc(delegate
        {
            return "#0099FFFF" + getTextFunc();
        }));

        UIControl_Container space = UISystem.CreateControl<UIControl_Container>("double_column_grid_spacer");

        contents.Add(captionObj);
        contents.Add(space);
        contents.Add(attrObj);
    }

    /// <summary>
    /// Fills one three-cell row with caller controls, the same caption-spacer-value shape as
    /// AddContentLine.
    /// </summary>
    public static void AddContentLineControls(UIControl_Grid contents, UIControl left, UIControl right)
    {
        UIControl_Container space = UISystem.CreateControl<UIControl_Container>("double_column_grid_spacer");

        contents.Add(left);
        contents.Add(space);
        contents.Add(right);
    }

    //simple tip popUp
    public static UIControl_Container DisplayDismissableTipPopUp(string tipId,
        string titleText, string bodyText, UIButtonClickHandler_Delegate.OnClickHandlerDelegate onYesButtonClicked,
        int widthPercentageSS = 60, int heightPercentageSS = 60,
        string confirmTextId = "okay_exclamation", UIButtonClickHandler_Delegate.OnClickHandlerDelegate onCancelDelegate = null, 
        bool closeOnOutsideTap = true, bool allowCloseButon = true, string innerId = null)
    {
        // Each tip has its own PlayerPrefs key, built from the tip id.
        string playerPrefsKey = "DisplayDismissableTipPopUp_" + tipId;

        // A null or empty tip id, or a tip already ticked off, skips the window: the yes handler
        // runs at once and null is returned, so callers must allow for a null result.
        if (tipId == null || tipId.Length <= 0 || PlayerPrefs.GetInt(playerPrefsKey) == 1)
        {
            if (onYesButtonClicked != null)
            {
                onYesButtonClicked();
            }

            return null;
        }

        // Passes null as the cancel text id and false for two options, so the one-button
        // "popup_contents_confirm" template is used, which the checkbox code below relies on.
        UIControl_Container popUp = CreateConfirmPopUp(titleText, bodyText, onYesButtonClicked, widthPercentageSS, heightPercentageSS, confirmTextId, null, 
                                                        onCancelDelegate, false, closeOnOutsideTap, allowCloseButon, innerId);

        // Moves the message up to make room for the checkbox.
        popUp.FindControl<UIControl_Container>("text_container", true).MakeInfoUnique().offset = "0,-6%ss";
        
        // The checkbox's update handler copies its state into PlayerPrefs on every update, writing
        // 1 when ticked and 0 otherwise, so unticking before closing clears the choice again.
        popUp.FindControl<UIControl_Container>("popup_contents_confirm", true).Add(UISystem.CreateControl("dont_show_this_again_checkbox"), true).AddHandler(new UIControlHandler_Delegate.UpdateDelegateFunc(delegate(UIControl c)
        {
            if (c != null && c.FindHandler<UIHandler_Checkbox>() != null)
            {
                if (c.FindHandler<UIHandler_Checkbox>().isChecked)
                {
                    PlayerPrefs.SetInt(playerPrefsKey, 1);
                }
                else
                {
                    PlayerPrefs.SetInt(playerPrefsKey, 0);
                }
            }
        
            return true;
        }), null);

        return Game.uiDrawCall.Add(popUp, true);
    }


    //if we've been sent invalid information, we can use this to quickly construct a valid popUpWindow with a confirm button
    public static UIControl_Container DisplayConfirmPopUp(string titleText, string bodyText,
        UIButtonClickHandler_Delegate.OnClickHandlerDelegate onYesButtonClicked = null,
        int widthPercentageSS = 60, int heightPercentageSS = 60,
        string confirmTextId = "okay_exclamation", UIButtonClickHandler_Delegate.OnClickHandlerDelegate onCancelDelegate = null, 
        bool closeOnOutsideTap = true, bool allowCloseButon = true, string innerId = null)
    {
        // Uses the one-button template; onYesButtonClicked may be null.
        UIControl_Container result = CreateConfirmPopUp(titleText, bodyText, onYesButtonClicked,
                                                        widthPercentageSS, heightPercentageSS,
                                                        confirmTextId, null, onCancelDelegate, false, 
                                                        closeOnOutsideTap, allowCloseButon, innerId);

        return Game.uiDrawCall.Add(result, true);
    }

    //if we've been sent invalid information, we can use this to quickly construct a valid popUpWindow with a confirm button
    public static UIControl_Container DisplayConfirmPopUpWithTwoOptions(string titleText, string bodyText,
        UIButtonClickHandler_Delegate.OnClickHandlerDelegate onYesButtonClicked,
        int widthPercentageSS = 60, int heightPercentageSS = 60,
        string confirmTextId = "okay", string cancelTextId = "cancel", 
        UIButtonClickHandler_Delegate.OnClickHandlerDelegate onCancelDelegate = null, 
        bool closeOnOutsideTap = true, bool allowCloseButon = true, string innerId = null)
    {
        // Passes true for two options so the template with a cancel button is used, with the
        // cancel text id and delegate wired to it.
        UIControl_Container result = CreateConfirmPopUp(titleText, bodyText, onYesButtonClicked, 
                                                        widthPercentageSS, heightPercentageSS,
                                                        confirmTextId, cancelTextId, onCancelDelegate,
                                                        true, closeOnOutsideTap, allowCloseButon, innerId);

        return Game.uiDrawCall.Add(result, true);
    }

    /// <summary>
    /// Logs an analytics event, then offers a confirm window whose button opens the shop on its
    /// runes page.
    /// </summary>
    public static void DisplayNeedMoreCrystalsPopUp(int amountNeeded)
    {
        Analytics.LogEvent("uiInteraction", "displayNeedMoreCrystalsPopUp", "display", 1);

        DisplayConfirmPopUp(UIText.Get("info"),
            UIText.Get("you_need_n_additional_crystals_get_more", amountNeeded.ToString()),
            delegate
            {
                // Sets this flag before Display so the shop opens on the runes page.
                UIGroupState.shopWindowGoToRunes = true;
                PopupWindow_Shop.Display();
            }, 60, 60, "okay");
    }

    public delegate void ActionDelegate();

    /// <summary>
    /// Runs the action at once when enough of the currency is stored; otherwise it offers a way to
    /// get the missing amount and runs the action only if that succeeds.
    /// </summary>
    public static void DoActionWithCurrencyOffer(DEGameState world, DECurrencyAmount cost, ActionDelegate action, string analyticsOfferId)
    {
        int totalStored = 0, totalStorage = 0;
        // Fills in the stored amount and capacity across the world for the cost's currency.
        world.CalcTotalCurrency(cost.currencyType, out totalStored, out totalStorage);

        if (totalStored >= cost.amount)
        {
            action();
        }
        else
        {
            // The premium currency cannot be bought with itself, so a shortfall there only shows
            // the need-more-crystals window.
            if (cost.currencyType == DECurrencyType.CurrencyP)
            {
                DisplayNeedMoreCrystalsPopUp(cost.amount - world.gold);
            }
            else
            {
                // Example: a cost of 500 with 300 stored gives a difference of 200, which is
                // converted to a premium price below.
                int difference = cost.amount - totalStored;

                // The premium price is computed from the whole cost, not from the difference.
                int specialCurrencyCost = DECurrencyCalculator.CurrencyToPremiumCurrency(cost);

                PopupWindows.DisplayConfirmPopUp(UIText.Get("info"),
                    UIText.Get("you_need_soft_currency_offer", difference.ToString(), cost.currencyColorString + cost.currencyName + "#FFFFFFFF", specialCurrencyCost.ToString()),
                    delegate
                    {
                        // Checked again on click, since the player's premium balance may have
                        // changed while the window was open.
                        if (world.gold < specialCurrencyCost)
                        {
                            DisplayNeedMoreCrystalsPopUp(specialCurrencyCost - world.gold);
                            return;
                        }
                        // Refuses when the bought amount would exceed capacity: with 300 stored, a
                        // difference of 200 and storage of 400, 500 > 400 reports not enough
                        // space.
                        if (difference + totalStored > totalStorage)
                        {
                            UserMessages.Report(UIText.Get("not_enough_space_for_currency", (difference + totalStored).ToString(), cost.currencyName));
                            return;
                        }
                        // The message asks to buy exactly the missing amount of the cost's
                        // currency.
                        DEObjectData objData = new DEObjectData();
                        objData.SetString("id", "buySoftCurrency");
                        objData.SetCurrencyType("currencyType", cost.currencyType);
                        objData.SetInt("amount", difference);

                        // Only a successful send continues; a failed send leaves without running
                        // the action or showing anything.
                        if (GameScreen_Town_Home.sendMessageFunc(objData, false))
                        {
                            // Recounts after the purchase so the action runs only if the currency
                            // really arrived.
                            world.CalcTotalCurrency(cost.currencyType, out totalStored, out totalStorage);

                            if (totalStored < cost.amount)
                            {
                                DEDebug.LogError("Purchase currency function didn't work as intended.");
                                return;
                            }
                            action();
                        }
                    }, 60, 60, "okay_exclamation");
            }
        }
    }

    public static void DisplayDonateTroopsPopUp(string user, DETroopRequestData requestData)
    {
        // Builds the donation window listing the player's units, each as a button that sends one
        // unit towards the given troop request.
        UIControl_Container donateContents = UISystem.CreateControl<UIControl_Container>("popup_contents_donate");
        donateContents.FindControl<UIControl_Label>("donate_text", true).text = (UIText.Get("request_troops_dispatch_select", user));
        // Attaches scroll handling tied to this request.
        UI_ChatPanel.AddUpdateScrollbarHandlers(donateContents, requestData);

        // Enumerate units that are played in by the player.
        UIControl_Grid grid = donateContents.FindControl<UIControl_Grid>();

        Dictionary<string, DEObjectQuantity> unitList = DEObjectQuantity.MakeAvailableUnitsList(Game.lastKnownHomeTown, false);

        // With no units at all, a message is shown and no window is opened.
        if (unitList.Count == 0)
        {
            UserMessages.ReportId("request_troops_train");
            return;
        }

        foreach (var keyValuePair in unitList)
        {
            // A sample unit is created from the next entry of each unit type, for type checks and
            // housing space.
            DEObject_Unit unit = keyValuePair.Value.Peek().InstantiateAsUnit();

            // Vehicles and missiles are left out of the list.
            if (unit is DEObject_Vehicle)
            {
                continue;
            }
            if (unit is DEObject_Unit_Missile)
            {
                continue;
            }

            // Declared as null first so the click handler below can refer to the button it belongs
            // to.
            UIControl_Container buttonTypeContainer = null;
            buttonTypeContainer = UIGroup_ObjectSelectionBar.CreateObjectTypeButton(keyValuePair.Value, (DEObjectQuantity unitQuantity, UIControl_Container button) =>
            {
                // A unit is sent only if its housing space fits the space left; the flash and
                // sound below happen even when it does not fit.
                if (unit != null && unit.spreadsheet.housingSpace <= requestData.housingSpaceLeft)
                {
                    // The donated total grows by the unit's housing space before the message is
                    // sent.
                    requestData.totalTroopsDonated += unit.spreadsheet.housingSpace;
                    SendDispatchUnitMessage(unitQuantity, button, requestData);
                }

                //Make the whole button blue for a moment after pressing
                UIControl_DrawCall parentDrawCall = buttonTypeContainer.FindControl<UIControl_DrawCall>(true);
                if (parentDrawCall != null)
                {
                    // Removes any running flash before adding a new one, so quick repeated presses
                    // restart the 0.25 second flash.
                    parentDrawCall.RemoveHandlersOfType<UIHandler_ColorFlashEffect>();
                    UIHandler_ColorFlashEffect flashEffect = new UIHandler_ColorFlashEffect();
                    flashEffect.flashColor = new Color(0.8f, 0.8f, 1.0f, 1.0f);
                    flashEffect.timer = 0.25f;
                    parentDrawCall.AddHandler(flashEffect);
                    AudioManager.Play("ui_unit_donate");
                }

            }, null);

            // Checked on each update: once the request is full, or this unit type is bigger than
            // the space left, the button is forced disabled.
            buttonTypeContainer.AddHandler(new UIControlHandler_Delegate(delegate(UIControl owner)
            {
                if (requestData.housingSpaceLeft <= 0 || unit.spreadsheet.housingSpace > requestData.housingSpaceLeft)
                {
                    UIGroup_ObjectSelectionBar.ForceDisableButton(buttonTypeContainer, true);
                    return false;
                }
                return true;
            }));

          
            grid.Add(buttonTypeContainer);
        }

        // Realigned after all buttons are added so the grid lays them out together.
        donateContents.Realign();

        UIGroup.OverrideShaders(donateContents, "UITransparent (AlphaClip)", true);

        // Opened with allowOtherWindows true, so it can sit alongside other popups such as the
        // chat panel.
        Game.uiDrawCall.Add(PopupWindows.CreatePopUpWindowWithContents(
            UIText.Get("request_troops_dispatch_troops"), 100, 70, donateContents, null,
            true, 30, RenderZOffsets.POP_UPS), true);
    }

    private static void SendDispatchUnitMessage(DEObjectQuantity unitQuantity, UIControl_Container button, DETroopRequestData requestData)
    {
        // Takes one unit out of the quantity; an empty quantity logs an error and sends nothing.
        DEObjectDescriptor unitDescriptor = unitQuantity.GetAndRemoveNext();

        if (unitDescriptor == null)
        {
            DEDebug.LogError("unitDescriptor is null!");
            return;
        }

        DEObjectData data = new DEObjectData();
        // The message names the first club object in the home town as its target, together with
        // the request id and the unit's data under key "0".
        data.SetInt("objectId", Game.lastKnownHomeTown.RetrieveFirst<DEObject_Club>().id);
        data.SetString("id", "dispatch_units");
        data.SetInt("troopRequestId", requestData.troopRequestId);
        data.SetData("0", unitDescriptor.ToData());

        // A failed send is only logged; the donated total raised by the caller is not reduced.
        if (!GameScreen_Town_Home.sendMessageFunc(data, false))
        {
            DEDebug.LogError("Unable to dispatch troops: " + data.ToString());
        }
    }

    //settings popUp
    public static void DisplaySettingsPopUp()
    {
        // Wires each settings button in the "optionsContents" template to its handler, then opens
        // the settings window.
        UIControl_Container settings = UISystem.CreateControl<UIControl_Container>("optionsContents");

        settings.FindControl<UIControl_Container>("btn_music", true).FindControl<UIControl_Button>(true).AddHandler(
            new UIHandler_SettingsButton_Audio_MusicOnOff());

        settings.FindControl<UIControl_Container>("btn_sfx", true).FindControl<UIControl_Button>(true).AddHandler(
                    new UIHandler_SettingsButton_Audio_SfxOnOff());

        settings.FindControl<UIControl_Container>("btn_language", true).FindControl<UIControl_Button>(true).AddHandler(
            new UIHandler_SettingsButton_Language());

        settings.FindControl<UIControl_Container>("btn_facebook", true).FindControl<UIControl_Button>(true).AddHandler(
                (new UIHandler_SettingsButton_FacebookLogin()));

        settings.FindControl<UIControl_Container>("btn_fake_id", true).FindControl<UIControl_Button>("inner_button", true).AddHandler(
            new UIHandler_SettingsButton_FakeId());

        settings.FindControl<UIControl_Container>("btn_support", true).FindControl<UIControl_Button>("inner_button", true).AddHandler(
            new UIButtonClickHandler_EmailSupport());

        settings.FindControl<UIControl_Container>("btn_facebook_like", true).FindControl<UIControl_Button>("inner_button", true).AddHandler(
            (new UIHandler_SettingsButton_FacebookLike()));

        settings.FindControl<UIControl_Container>("btn_twitter", true).FindControl<UIControl_Button>("inner_button", true).AddHandler(
            (new UIHandler_SettingsButton_FollowOnTwitter()));

        settings.FindControl<UIControl_Container>("btn_privacy", true).FindControl<UIControl_Button>("inner_button", true).AddHandler(null,
            delegate (UIControl a) {
                Application.OpenURL("http://www.game-site.example/?page_id=36");
            }, null);

        // The device link button closes the first "popUpWindow" found under the UI draw call
        // before showing the device link window.
        settings.FindControl<UIControl_Container>("btn_devicelink", true).FindControl<UIControl_Button>("inner_button", true).AddHandler(null,
            delegate (UIControl a)
            {
                Game.uiDrawCall.FindControl<UIControl_Container>("popUpWindow", true).FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation();
                PopupWindow_DeviceLink.Display();
            }, null);

        // The more-games button is shown only when enabled in settings and the player has never
        // made a purchase; otherwise its section is removed.
        if (DE.settings.enableMoreGames && !Game.lastKnownHomeTown.hasMadePurchases)
        {
            // Translates into a request to get more apps
            CBExternal.cacheMoreApps(CBLocation.Default);

            settings.FindControl<UIControl_Container>("btn_moregames", true).FindControl<UIControl_Button>(true).AddHandler(
                null, delegate (UIControl c) {
                    DEDebug.Log("Show more apps");
                    CBExternal.showMoreApps(CBLocation.Default); 
                }, null);
        }
        else
        {
            settings.FindControl<UIControl_Container>("more_games", true).RemoveFromTree();
        }

        // Each press moves the quality setting on by one in a cycle of three: 0 to 1, 1 to 2, 2
        // back to 0, then reapplies quality and updates the label.
        settings.FindControl<UIControl_Container>("btn_quality", true).FindControl<UIControl_Button>("inner_button", true).AddHandler(null,
            delegate (UIControl a)
            {
                int setting = PlayerPrefs.GetInt("DEQualitySetting", 0);
                setting = (setting + 1) % 3;

                PlayerPrefs.SetInt("DEQualitySetting", setting);
                DEQualitySettings.AutoSetup();
                PopupWindows.SetQualityLabel(settings);
            }, null);

        PopupWindows.SetQualityLabel(settings);

        Game.uiDrawCall.Add(PopupWindows.CreatePopUpWindowWithContents(UIText.Get("settings"), 100, 100, settings, null, false, 
            30, RenderZOffsets.POP_UPS), true);
    }

    /// <summary>
    /// Maps the stored quality setting to a label: 0 is low, 1 is medium, and any other value is
    /// high.
    /// </summary>
    private static void SetQualityLabel(UIControl_Container settings)
    {
        int setting = PlayerPrefs.GetInt("DEQualitySetting", 0);
        string textId = "quality_high";

        if (setting == 0)
        {
            textId = "quality_low";
        }

        if (setting == 1)
        {
            textId = "quality_medium";
        }

        settings.FindControl<UIControl_Container>("btn_quality", true).SetTextInChildLabels(UIText.Get(textId));
    }

    //simple confirm popUp with a confirm button
    public static UIControl_Container DisplayBeingAttackedPopUp(string attackerName, int battleId, UIButtonClickHandler_Delegate.OnClickHandlerDelegate onCancelDelegate)
    {
        // Takes the first label in the template as the message and fills in the attacker name.
        UIControl_Container container = UISystem.CreateControl<UIControl_Container>("popup_being_attacked");

        UIControl_Label message = container.FindControl<UIControl_Label>();
        message.MakeInfoUnique().text = UIText.Get("you_are_being_attacked_by", attackerName);
        message.text = UIText.Get("you_are_being_attacked_by", attackerName);

        // Unlike most Display methods, this one adds the window without the extra true argument
        // the others pass.
        return Game.uiDrawCall.Add(CreatePopUpWindowWithContents(UIText.Get("attack!"), 65, 60, container,
            onCancelDelegate, false, 30, RenderZOffsets.POP_UPS));
    }

    //uses a common structure of text to display tidbits about an upgrade that can be
    //displayed on the object's right panel - once an object upgrade panel is available
    private static UIControl_Container CreateInfoPopUpRightPanelContents(DEObject obj, bool forUpgrade)
    {
        // Builds a grid with one line per piece of info the object reports, for the right panel of
        // info and upgrade popups.
        UIControl_Grid contents = UISystem.CreateControl<UIControl_Grid>("double_column_grid");
        contents.MakeInfoUnique().align = "top left";

        // The object calls back once per line; lines that ask for vertical space add nothing to
        // the grid.
        obj.PopulateInfoGrid(delegate(string text, UIHandler_SetLabelFunc.GetTextDelegate getTextFunc, bool addVerticalSpace)
        {
            if (addVerticalSpace)
            {
            }
            else
            {
                AddContentLine(contents, text, getTextFunc);
            }
        }, forUpgrade);

        return contents;
    }

    // Quick information text entry pop-up for level name description
    public static UIControl_Container DisplayInfoPopUp(DEObject obj)
    {
        // The bottom panel shows the object's description text id; the popup is titled with the
        // object's display name and is not an upgrade view.
        UIControl_Container bottomContents = UISystem.CreateControl<UIControl_Container>("info_bottom_text");
        bottomContents.SetTextIdInChildLabels(obj.spreadsheet.descriptionTextId);

        return Game.uiDrawCall.Add(CreateInfoPopUp(obj, obj.spreadsheet.niceName, bottomContents, false));
    }

    //boilerplate function to make creating the upgrade panel quick
    public static UIControl_Container CreateUpgradePopUp(DEObject obj, UIControl_Container customBottomContents, UIControlHandler onUpgradeHandler,
                                                        System.TimeSpan upgradeTime, DECurrencyType currencyType, int cost)
    {
        // A caller-supplied bottom panel is used as is; the default panel with upgrade button,
        // time and cost is only built when none is given.
        UIControl_Container bottomContents = customBottomContents;

        if (customBottomContents == null)
        {
            bottomContents = UISystem.CreateControl<UIControl_Container>("upgrade_panel_bottom");

            //Pass in the object to be upgraded
            bottomContents.FindControl<UIControl_Button>(true).AddHandler(onUpgradeHandler);
            bottomContents.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate ()
            {
                bottomContents.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
            }));
            
            // If the upgradeable thing is a unit, we have to see if it can be upgraded at the current 
            // research facility before showing the research button to the player
            if (obj is DEObject_Unit)
            {
                UIControl_Container researchButton = bottomContents.FindControl<UIControl_Container>("upgradeButton", true);
                researchButton.SetTextIdInChildLabels("research");

                // Depends on PopupWindow_Research.researchFacility being set whenever a unit is
                // passed in.
                int unitsResearchRequiredLevel = PopupWindow_Research.researchFacility.GetRequiredLevelForNextResearch(obj.objectTypeId);

                // If the facility is below the level needed for the next research, the button is
                // removed and a message shows the required level, naming a garage or a prison.
                if (unitsResearchRequiredLevel > PopupWindow_Research.researchFacility.level)
                {
                    researchButton.RemoveFromTree();

                    string text = "prison_level_n_required";
                    
                    if (PopupWindow_Research.researchFacility is DEObject_Garage) 
                    {
                        text = "garage_level_n_required";
                    }

                    bottomContents.FindControl<UIControl_Label>("upgradeInfoText", true).text = UIText.Get(text, unitsResearchRequiredLevel.ToString());
                }
            }

            // Shows the upgrade time, the currency icon and the cost given by the caller.
            bottomContents.FindControl<UIControl_Label>("time", true).text = UIText.Get("upgrade_time", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(upgradeTime, true));
            UIControl_Sprite currencySprite = bottomContents.FindControl<UIControl_Sprite>("currency", true);
            currencySprite.MakeInfoUnique().spriteId = DECurrencyTypeName.IconName(currencyType);

            bottomContents.FindControl<UIControl_Label>("cost", true).text = cost.ToString();
        }

        string popUpName = UIText.Get("upgrade");

        // Units are titled with their own name, other objects with the localized "upgrade".
        if (obj is DEObject_Unit)
        {
            popUpName = obj.spreadsheet.niceName;
        }

        return CreateInfoPopUp(obj, popUpName, bottomContents, true);
    }

    public static UIControl_Container DisplayStructureUpgradePopUp(DEObject obj)
    {
        // Upgrade rules come from the first mansion in the home town; without one, an error is
        // logged and null returned.
        DEObject_Mansion highCommand = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>();

        if (highCommand == null)
        {
            DEDebug.LogError("High command not found!");
            return null;
        }

        UIControl_Container bottomContents = null;

        // When the next level is not allowed yet, a text-only bottom panel replaces the upgrade
        // button.
        if (!highCommand.CanUpgrade(obj.objectTypeId, obj.level+1))
        {
            bottomContents = UISystem.CreateControl<UIControl_Container>("info_bottom_text");
            bottomContents.FindControl<UIControl_Label>(true).SetTextInChildLabels(UIText.Get("requires_high_command_upgrade"));
        }

        // The level is raised by one while the time and cost are read, then restored below, so the
        // popup shows what the next level takes.
        obj.level += 1;

        System.TimeSpan upgradeTime = obj.spreadsheet.timeToBuildOrUpgrade;

        DECurrencyType currencyType;
        int cost;

        // A non-zero currency B cost means a LifeForce price; otherwise the currency A cost is
        // used with Currency0.
        if (obj.spreadsheet.currencyBCost > 0)
        {
            currencyType = DECurrencyType.LifeForce;
            cost = obj.spreadsheet.currencyBCost;
        }
        else
        {
            currencyType = DECurrencyType.Currency0;
            cost = obj.spreadsheet.currencyACost;
        }

        obj.level -= 1;

        return Game.uiDrawCall.Add(CreateUpgradePopUp(obj, bottomContents, new UIButtonClickHandler_Upgrade(false), upgradeTime, currencyType, cost));
    }

    // Menu pop-up for unit
    public static UIControl_Container DisplayUnitUpgradePopUp(DEObject obj, System.TimeSpan upgradeTime, DECurrencyType currencyType, int cost, UIControlHandler upgradeDelegate)
    {
        // Always uses the default bottom panel with the caller's upgrade handler.
        UIControl_Container bottomContents = null;

        return Game.uiDrawCall.Add(CreateUpgradePopUp(obj, bottomContents, upgradeDelegate, upgradeTime, currencyType, cost));
    }


    public delegate bool GetBool();
    public delegate void SetBool(bool b);


    /// <summary>
    /// Ties a popup to a bool: the value is set true now, set false when the popup is cancelled,
    /// and the popup closes itself once the value turns false. The popup must have a
    /// UIHandler_PopUpCloser.
    /// </summary>
    public static void BindPopupToVariable(UIControl_Container popUp, GetBool getValue, SetBool setValue)
    {
        setValue(true);

        UIHandler_PopUpCloser closer = popUp.FindHandler<UIHandler_PopUpCloser>();
        // Added to any cancel delegate already on the closer, so both run.
        closer.onCancelDelegate += delegate {
            setValue(false);
        };

        popUp.AddHandler(new UIControlHandler_Delegate(delegate (UIControl owner) {
            // isClosing stops the closing animation from being started again on every later
            // update.
            if(!getValue() && !closer.isClosing) {
                closer.StartClosingAnimation();
            }

            return true;
        }, null));
    }

    //Creates a message caption aligned to the centre.
    public static UIControl CreateMessageControl(string message)
    {
        // Makes a centred medium label with a drop shadow, drawn one z step forward.
        UIControl_Label messageControl = UISystem.CreateControl<UIControl_Label>("mediumCleanText");

        messageControl.MakeInfoUnique();
        messageControl.info.text = message;
        messageControl.text = message;
        messageControl.info.zOffset = -1.0f;
        messageControl.info.align = "centre";
        messageControl.info.dropShadow = true;
        messageControl.info.dropShadowOffset = "-1,1";

        return messageControl;
    }

    public static UIControl_Container CreateWindowWithTopBar(string title)
    {
        UIControl_Container contents = UISystem.CreateControl<UIControl_Container>("popUpContentsWithTopBar");

        // A full-size window at the full-screen z offset, with the lowest interaction priority
        // used in this class.
        return CreatePopUpWindowWithContents(title, 100, 100, contents, null, false, 10, RenderZOffsets.FULL_SCREEN_WINDOW);
    }

    public static UIControl_Container CreateDEObjectIconDrawCall(DEObject_Structure obj, bool setMinWidth)
    {
        // structures with an icon set use the icon instead of the rendered structure
        if (obj.spreadsheet.icon != null && obj.spreadsheet.icon.Length > 0)
        {
            return CreateUnitIconDrawCall(obj);
        }


        // Renders the structure into its own draw call, which is then sized and capped below.
        RenderObject_Structure roStructure = new RenderObject_Structure(obj);

        UIControl_DrawCall spriteDrawCall = roStructure.CreateDrawCallControl();

        spriteDrawCall.MakeInfoUnique();
        spriteDrawCall.info.zOffset = -1.0f; // offset it along by 1 so that the next step lines up with the structure
        spriteDrawCall.info.zOffsetId = string.Empty; //disallow usage of zOffset from parenting controls.
        spriteDrawCall.info.offset = "0,0";
        spriteDrawCall.info.align = "top left";
        spriteDrawCall.info.size = "100%,100%";
        spriteDrawCall.info.materialPath = obj.spreadsheet.materialPath;

        UIControl_Sprite spriteControl = spriteDrawCall.FindControl<UIControl_Sprite>(true);
        spriteControl.MakeInfoUnique();
        spriteControl.info.zOffsetId = string.Empty; //disallow usage of zOffset from parenting controls.
        spriteControl.info.offset = "0,0";
        spriteControl.info.align = "top left";
        spriteControl.info.size = "100%,100%";

        string additionalSprite;

        // An optional extra sprite named in the spreadsheet is aligned onto the structure sprite.
        if (obj.spreadsheet.HasRow(obj, "additionalIconSprite"))
        {
            additionalSprite = obj.spreadsheet.GetString("additionalIconSprite", null, true);
            spriteControl.AddAlignedSprite(spriteDrawCall.atlas.FindSprite(additionalSprite));
        }

        // The outer container carries the size limits and offset so the draw call inside can fill
        // it at 100%.
        UIControl_Container outerContainer = new UIControl_Container();
        outerContainer.SetInfo(new UIControlInfo());
        outerContainer.info.align = "centre";  //these two have to be standard
        outerContainer.Add(spriteDrawCall);

        UISprite aSprite = spriteControl.GetSprite();

        // Height over width of the source sprite; a 200 wide by 300 high sprite gives 1.5.
        float imageProportionRatio = (float)aSprite.originalHeight / (float)aSprite.originalWidth;

        // temporary values for building the right/left portion for the PopUp dialog
        float maxPixelSize = 0.36f * Screen.height * 0.8f;

        float pixelWidth = maxPixelSize;

        float pixelHeight = pixelWidth * imageProportionRatio;


        // if max size falls below texture proportions, use max texture size
        if (pixelWidth > aSprite.originalWidth)
        {
            pixelWidth = aSprite.originalWidth;
            pixelHeight = aSprite.originalHeight;
        }

        outerContainer.info.size = pixelWidth + "," + pixelHeight;

        outerContainer.info.preserveAspect = true;

        // The minimum width is only set when the caller asks; the height and width caps below
        // always apply.
        if (setMinWidth)
        {
            outerContainer.info.minWidth = "50%";
        }

        outerContainer.info.maxHeight = "60%";

        // A per-object maximum width from the spreadsheet overrides the 70% default.
        if (obj.spreadsheet.HasRow(obj, "maxIconWidth"))
        {
            outerContainer.info.maxWidth = obj.spreadsheet.GetString("maxIconWidth");
        }
        else
        {
            outerContainer.info.maxWidth = "70%";
        }

        // Removed spot for "structure sprite" removes overlays of smaller structures in upgrade panel
        UIControl_Container materialContainer = spriteControl.parent;
        // Keeps only the first child of the sprite's parent, removing from the end, so overlays
        // drawn with the structure do not show in the icon.
        while (materialContainer.ChildCount() > 1)
        {
            materialContainer.Remove(materialContainer.GetChildByIndex(materialContainer.ChildCount() - 1));
        }

        // The spreadsheet's horizontal offset is applied with no vertical offset, defaulting to
        // "0".
        string iconXOffset = obj.spreadsheet.GetString("iconXOffset", "0");
        string xyOffset = iconXOffset + ",0";
        outerContainer.info.offset = xyOffset;

        return outerContainer;
    }

    //returns a sprite read from the sprite atlas
    public static UIControl_Container CreateUnitIconDrawCall(DEObject obj)
    {
        string spriteId = obj.spreadsheet.icon;
        UIControl_Container container = CreateUnitIconDrawCall(spriteId);
        // The container id is set to the object's type id so it can be found later by type.
        container.MakeInfoUnique().id = obj.objectTypeId;
        return container;
    }

    //returns a sprite read from the sprite atlas
    public static UIControl_Container CreateUnitIconDrawCall(string spriteId)
    {
        // Each failure below logs and returns null instead of a partial control, so callers get
        // either a complete icon or null.
        UIControl_DrawCall spriteDrawCall = UISystem.CreateControl<UIControl_DrawCall>("sprite_drawcall");

        if (spriteDrawCall == null)
        {
            Debug.LogError("Unable to create drawcall");
            return null;
        }

        spriteDrawCall.MakeInfoUnique();
        // All unit icons come from the unit concepts atlas and material.
        spriteDrawCall.info.atlasId = "unitConceptsAtlas";
        spriteDrawCall.info.materialPath = "Atlases/unitConceptsMaterial";
        spriteDrawCall.info.zOffset = -0.05f; // offset it along by 0.05 so that the next step lines up with the structure (kinda hacky)
        spriteDrawCall.info.align = "bottom";
        spriteDrawCall.info.size = "100%,100%";

        UITextureAtlas atlas = spriteDrawCall.atlas;

        if (atlas == null)
        {
            DEDebug.LogError("Unable to retrieve atlas");
            return null;
        }

        UISprite sprite = atlas.FindSprite(spriteId);

        if (sprite == null)
        {
            DEDebug.LogWarning("Unable to retrieve sprite: " + spriteId);
            return null;
        }

        UIControl_Sprite spriteControl = spriteDrawCall.FindControl<UIControl_Sprite>(true);

        if (spriteControl == null)
        {
            Debug.Log("Unable to find sprite control");
            return null;
        }

        // The sprite fills the width, keeps its aspect and sits on the bottom edge.
        spriteControl.MakeInfoUnique();
        spriteControl.info.spriteId = sprite.id;
        spriteControl.info.width = "100%";
        spriteControl.info.preserveAspect = true;
        spriteControl.info.align = "bottom";

        return spriteDrawCall;
    }

    public static void AdjustStoneImageToFullWidth(UIControl_Container popUpWindow)
    {
        // Does nothing when the popup has no "stone_image" sprite.
        UIControl_Sprite stoneImage = popUpWindow.FindControl<UIControl_Sprite>("stone_image", true);

        if (stoneImage != null)
        {
            stoneImage.MakeInfoUnique();

            stoneImage.info.width = "93.5%";
            // The small offset matches the 93.5% width to the frame.
            stoneImage.info.offset = "0.25%,0%"; //offset the image for the frame

            stoneImage.Realign();
        }
    }

    public static void DisplayAvailableTroopsWindow()
    {
        // Shows the player's available units as display-only buttons; unlike the donation window,
        // vehicles and missiles are not filtered out.
        UIControl_Container container = UISystem.CreateControl<UIControl_Container>("popup_contents_available_troops");

        // Enumerate units that are played in by the player.
        UIControl_Grid grid = container.FindControl<UIControl_Grid>();

        Dictionary<string, DEObjectQuantity> unitList = DEObjectQuantity.MakeAvailableUnitsList(Game.lastKnownHomeTown, false);

        // With no units, a message is shown and no window opens.
        if (unitList.Count == 0)
        {
            UserMessages.ReportId("request_troops_train");
            return;
        }

        foreach (var keyValuePair in unitList)
        {
            UIControl_Container buttonTypeContainer = null;
            buttonTypeContainer = UIGroup_ObjectSelectionBar.CreateObjectTypeButton(keyValuePair.Value, null, null, true);
            //Disable interaction with the asset view button.
            buttonTypeContainer.FindControl<UIControl_Button>(true).enabled = false;
            grid.Add(buttonTypeContainer);
        }

        container.Realign();

        Game.uiDrawCall.Add(PopupWindows.CreatePopUpWindowWithContents(
            UIText.Get("your_gang"), 100, 70, container, null,
            true, 30, RenderZOffsets.POP_UPS), true);
    }

    public static UIControl_Container DisplayQuickNotificationPopUp(string text)
    {
        // The notification stays for 4 seconds of unscaled time and then fades out.
        float duration = 4.0f;

        UIControl_Container container = UISystem.CreateControl<UIControl_Container>("quickNotificationPopUp");

        if(container != null) 
        {
            container.FindControl<UIControl_Label>(true).text = text;
            // Drawn far forward so it sits above other UI.
            container.MakeInfoUnique().zOffset = -1080f;
            container.AddHandler<UIHandler_AlphaFadeIn>();

            float timer = 0.0f;

            // Runs on each update: it moves the notification clear of the build and structure
            // options panels, counts time and marks a notification as active.
            container.AddHandler(new UIControlHandler_Delegate.UpdateDelegateFunc(delegate(UIControl a) 
            {
                GameScreen_Town townScreen = Game.currentScreen as GameScreen_Town;

                // The lower position is used only on a town screen where both panels exist and at
                // least one is visible; in every other case the default position is used.
                if (townScreen != null && townScreen.GetUIGroupManager().GetFirst<UIGroup_BuildPanel>() != null &&
                    townScreen.GetUIGroupManager().GetFirst<UIGroup_StructureOptionsPanel>() != null)
                {
                    if (townScreen.GetUIGroupManager().GetFirst<UIGroup_BuildPanel>().IsVisible() ||
                        townScreen.GetUIGroupManager().GetFirst<UIGroup_StructureOptionsPanel>().IsVisible())
                    {
                        // The offset is only written and realigned when it changes, not on every
                        // update.
                        if (container.info.offset != "50%,-20.0%ss")
                        {
                            container.MakeInfoUnique().offset = "50%,-20.0%ss";
                            container.Realign();
                        }
                    }
                    else
                    {
                        if (container.info.offset != "50%,1.5%ss")
                        {
                            container.MakeInfoUnique().offset = "50%,1.5%ss";
                            container.Realign();
                        }
                    }
                }
                else
                {
                    if (container.info.offset != "50%,1.5%ss")
                    {
                        container.MakeInfoUnique().offset = "50%,1.5%ss";
                        container.Realign();
                    }
                }

                // Unscaled time keeps the timer running even when game time is slowed or paused.
                timer += Time.unscaledDeltaTime;
                
                UIGroupState.quickNotificationPopUpActive = true;

                // At the deadline a fade-out handler is added and the active flag cleared before
                // this handler returns false.
                if (timer >= duration)
                {
                    container.AddHandler<UIHandler_FadeOutSubtreeAndDie>();
                    UIGroupState.quickNotificationPopUpActive = false;
                    return false;
                }

                return true;
            }));

            return Game.uiDrawCall.Add(container);
        }

        // Reached only when the template could not be created, so the result is null.
        return container;
    }

    public static UIControl_Container CreateCloseButton()
    {
        UIControl_Container closeButton = UISystem.CreateControl<UIControl_Container>("closeButton");
        closeButton.MakeInfoUnique();
        // A fixed-size button pinned to the top right of its parent, drawn in front of it.
        closeButton.info.size = "7%ss,7%ss";
        closeButton.info.align = "top right";
        closeButton.info.offset = "-4.5%ss, 5.5%ss";
        closeButton.info.zOffset = -2.1f;

        return closeButton;
    }

    public static UIControl_Container CreateDataEntryControls(string captionId, string buttonTitleId, UIButtonClickHandler_Delegate del)
    {
        UIControl_Container dataEnter = UISystem.CreateControl<UIControl_Container>("dataEntryPage");
        dataEnter.FindControl<UIControl_Label>("caption", true).text = UIText.Get(captionId);
        dataEnter.FindControl<UIControl_Container>("createButton", true).FindControl<UIControl_Button>().AddHandler(del);
        dataEnter.FindControl<UIControl_Container>("createButton", true).SetTextIdInChildLabels(buttonTitleId);
        // The keyboard is brought up as soon as the controls are built, before they are shown.
        dataEnter.FindHandler<UIHandler_TextInput>().BringUpKeyboard();

        return dataEnter;
    }

    public static void CloseAllPopUpWindows()
    {
        // Does nothing when there is no UI draw call yet.
        if (Game.uiDrawCall == null)
        {
            return;
        }

        Game.uiDrawCall.Accept(new UIControlVisitorDel.VisitDelegate(delegate(UIControl c, int depth)
            {
                // Each open window is closed through its closer when it has one, so its close
                // animation and cancel delegate apply; windows without a closer are removed at
                // once.
                if (c != null && c.id == "popUpWindow" && c is UIControl_Container)
                {
                    UIHandler_PopUpCloser closer = c.FindHandler<UIHandler_PopUpCloser>();

                    if (closer != null)
                    {
                        closer.StartClosingAnimation();
                    }
                    else
                    {
                        c.RemoveFromTree();
                    }

                    // Skips the window's subtree so nested controls are not visited once their
                    // window is being closed.
                    return VisitResult.SUPPRESS_SUBTREE;
                }
                
                return VisitResult.CONTINUE;
            }));
    }

    /// <summary>
    /// Receives the text read from the text entry popup when its button is pressed.
    /// </summary>
    public delegate void TextEnteredDelegate(string text);
}
