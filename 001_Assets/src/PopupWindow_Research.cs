/*
 * Shows a research window of tech cards for the currently selected structure. researchFacility is
 * worked out again on each read from the current selection, so the card and label handlers see the
 * selection as it is when they run. Display builds the window between the base class's
 * Display_Start and Display_End, picks the card list by facility type and ties the window to
 * UIGroupState.researchWindow. A card click leads to an upgrade popup, then a currency offer, then
 * a researchTech message; a successful send closes the window and clears the selection. Per-update
 * handlers keep the progress text and each card's enabled state in step with the facility.
 */
using System;
using Priralin;

public class PopupWindow_Research : PopUpWindow_HorizontalScroll<DEObject_Structure> {
    /// <summary>
    /// Returns null when nothing is selected or when the first selected structure is not a research
    /// facility.
    /// </summary>
    public static DEObject_ResearchFacility researchFacility {
        get {
            if (Input_StructureMovement.GetSelectedStructures() != null && Input_StructureMovement.GetSelectedStructures().Count > 0) {
                return Input_StructureMovement.GetSelectedStructures()[0] as DEObject_ResearchFacility;
            }
            return null;
        }
    }

    public static void Display() {
        PopUpWindow_HorizontalScroll<DEObject_Structure>.Display_Start();

        UIControl_Container window = PopupWindows.CreateWindowWithTopBar(Priralin.UIText.Get("research"));
        window.FindControl<UIControl_Container>("popUpContents", true).Add(PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateHorizoltalListContainer(true), true, -1);
        // The top bar is made 17.5%ss tall, and the contents shrink by the same 17.5%ss.
        window.FindControl<UIControl_Container>("topBar", true).MakeInfoUnique().size = "100%ss,17.5%ss";
        window.FindControl<UIControl_Container>("popUpContents", true).MakeInfoUnique().sizeDeduction = "0,17.5%ss";

        UIControl_Label progressLabel = PopupWindow_Research.CreateUpgradeProgressLabel();
        // The label is null when no research facility is selected, and then nothing is added to
        // the top bar.
        if (progressLabel != null) {
            window.FindControl<UIControl_Container>("topBarContents", true).Add(progressLabel, true, -1);
        }

        // The law office list is the default, and only a Garage switches to the scrapyard list; a
        // null facility fails the `is` check and keeps the default.
        string[] cardList = UIHandler_TrainingCardList.orderLawOffice;
        if (researchFacility is DEObject_Garage) {
            cardList = UIHandler_TrainingCardList.orderScrapyard;
        }
        PopupWindow_Research.CreateAndAddCards(window.FindControl<UIControl_Grid>("horizontal_list_grid", true), cardList);

        // The getter and setter let PopupWindows tie the window to this flag. A successful
        // research send sets the flag to false.
        PopupWindows.BindPopupToVariable(window,
            () => UIGroupState.researchWindow,
            (bool v) => UIGroupState.researchWindow = v);

        Game.uiDrawCall.Add(window, true, -1);

        PopUpWindow_HorizontalScroll<DEObject_Structure>.Display_End(window, 65);
    }

    private static UIControl_Label CreateUpgradeProgressLabel() {
        UIControl_Label progressLabel = UISystem.CreateControl<UIControl_Label>("mediumCleanText");
        progressLabel.MakeInfoUnique();
        progressLabel.info.fitToParentWidth = true;
        progressLabel.info.align = "centre";
        progressLabel.info.textAlign = "centre";

        // The researching flag below is read from the facility captured here, while the other
        // values re-read the property on each update.
        DEObject_ResearchFacility researchFacility = PopupWindow_Research.researchFacility;
        if (researchFacility == null) {
            return null;
        }

        // The handler returns true and rewrites the text on each update. With the current tech
        // level at 2, the text names level 3 and puts the time left on a second line.
        progressLabel.AddHandler(
            new UIControlHandler_Delegate((UIControl control) => {
                string progressText = null;
                if (!researchFacility.researching) {
                    progressText = Priralin.UIText.Get("no_research_in_progress");
                } else if (PopupWindow_Research.researchFacility != null) {
                    TimeSpan researchTimeLeft = PopupWindow_Research.researchFacility.researchTimeLeft;
                    string niceName = DEObject.FindNiceName(PopupWindow_Research.researchFacility.currentlyResearchingTech);
                    int techLevel = PopupWindow_Research.researchFacility.GetCurrentTechLevelForObjectType(PopupWindow_Research.researchFacility.currentlyResearchingTech) + 1;
                    progressText = Priralin.UIText.Get("research_in_progress", niceName + " " + Priralin.UIText.Get("level_lower").Trim() + " " + techLevel) + "\n" + Priralin.UIText.Get("time_left") + " " + RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(researchTimeLeft, true);
                }
                (control as UIControl_Label).text = progressText;
                return true;
            }, null, null)
        );

        return progressLabel;
    }

    private static void CreateAndAddCards(UIControl_Grid grid, string[] cardList) {
        // The grid is emptied first so that building the cards again does not duplicate them.
        // After the adds it is realigned, and then the fade-in effect is applied to the grid's
        // parent.
        grid.RemoveAll();
        for (int i = 0; i < cardList.Length; i++) {
            grid.Add(PopupWindow_Research.CreateUpgradeUnitButton(cardList[i]), true, -1);
        }
        grid.Realign();
        PopUpWindow_HorizontalScroll<DEObject_Structure>.AddFadeInCardsEffect(grid.parent);
    }

    /// <summary>
    /// researchFacility must be non-null here because it is dereferenced without a check. The
    /// sample object takes the facility's current tech level so that its icon and upgrade popup
    /// match that level.
    /// </summary>
    public static UIControl_Container CreateUpgradeUnitButton(string objectTypeId) {
        int currencyAmount;

        DEObject techSample = DEObjectFactory.Create(objectTypeId);
        if (techSample == null) {
            DEDebug.LogError("Unable to create button for object with type id=" + objectTypeId);
            return null;
        }

        techSample.level = PopupWindow_Research.researchFacility.GetCurrentTechLevelForObjectType(objectTypeId);
        bool maxLevelReached = PopupWindow_Research.researchFacility.MaxLevelReached(objectTypeId);

        string iconBottomText = string.Empty;
        TimeSpan researchTime = new TimeSpan(0L);
        DECurrencyType currencyType = DECurrencyType.INVALID;

        // At max level the card shows the max-level text, with cost 0, an INVALID currency and
        // zero research time. Otherwise GetResearchData supplies the level, currency, cost and
        // time, and if it fails the error is logged and no button is made.
        if (maxLevelReached) {
            iconBottomText = Priralin.UIText.Get("max_level_reached_training");
            currencyAmount = 0;
        } else {
            int techLevel;
            if (PopupWindow_Research.researchFacility.GetResearchData(objectTypeId, out techLevel, out currencyType, out currencyAmount, out researchTime)) {
                iconBottomText = Priralin.UIText.Get("research") + " " + Priralin.UIText.Get("level") + " " + techLevel.ToString();
            } else {
                DEDebug.LogError("upgrade_data_not_located");
                return null;
            }
        }

        UIControl_Container button = PopUpWindow_HorizontalScroll<DEObject_Structure>.CreateCardButton(
            "card_character_noinfo", techSample.spreadsheet.niceName, iconBottomText,
            (currencyAmount <= 0) ? string.Empty : currencyAmount.ToString(), string.Empty, DECurrencyTypeName.IconName(currencyType),
            PopupWindows.CreateUnitIconDrawCall(techSample), new UIButtonClickHandler_Delegate(delegate {
                // The click opens the upgrade popup, its confirm button runs the currency offer
                // for the cost, and the message is sent only when that offer's action runs.
                PopupWindows.DisplayUnitUpgradePopUp(techSample, researchTime, currencyType, currencyAmount,
                        new UIButtonClickHandler_Delegate(delegate () {
                            PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, DECurrencyAmount.Create(currencyType, currencyAmount), delegate () {
                                DEObjectData researchMessage = new DEObjectData();
                                researchMessage.SetString("id", "researchTech");
                                // The facility id is read from the selection at send time, not
                                // when the card was built.
                                researchMessage.SetInt("objectId", PopupWindow_Research.researchFacility.id);
                                researchMessage.SetString("objectTypeId", objectTypeId);

                                // Only a successful send closes the window and clears the
                                // structure selection.
                                if (GameScreen_Town_Home.sendMessageFunc(researchMessage, false)) {
                                    UIGroupState.researchWindow = false;
                                    Input_StructureMovement.SelectStructure(null, false);
                                }
                            },
                            "Research Tech");
                        }));
            }), true);

        PopUpWindow_HorizontalScroll<DEObject_Structure>.SetupButtonDimensions(button);
        PopUpWindow_HorizontalScroll<DEObject_Structure>.SetupButtonScaler(button);

        // Each update, canResearch needs a selected facility that is not researching and a tech
        // below max level. A disabled button is enabled once this holds, and an enabled button is
        // disabled once it does not.
        button.AddHandler(new UIControlHandler_Delegate.UpdateDelegateFunc(delegate (UIControl a) {
            bool canResearch = PopupWindow_Research.researchFacility != null && !PopupWindow_Research.researchFacility.researching && !maxLevelReached;
            if (!button.FindControl<UIControl_Button>(true).enabled) {
                if (canResearch) {
                    UIGroup.EnableButton(button);
                }
            }
            if (button.FindControl<UIControl_Button>(true).enabled && !canResearch) {
                UIGroup.DisableButton(button, true);
            }
            return true;
        }), null, null);

        return button;
    }
}
