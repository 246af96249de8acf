/*
 * Runs a scripted onboarding as a queue of IntroEvent steps held by a handler attached to the map
 * root. AutoInit inspects the home town and appends only the sections whose goals are still unmet.
 * Update polls the head step on each call and removes it once it reports done. Each section is
 * built by a private Add method that mixes fixed steps (waits, camera moves, talk bubbles,
 * analytics funnel markers) with polled delegates. Those delegates steer the player by toggling
 * UIGroupState flags, pointing arrows at named controls and reading Game.lastKnownHomeTown. Steps
 * run strictly in queue order, so each section can rely on the state the previous ones left, and
 * removing the handler clears the queue and resets the UI flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;

/// <summary>
/// Each Update call advances at most one queued step. The step queue belongs to the instance. The
/// name dialog, the info-button helper and the two AutoInit entry points are static, so they can be
/// called without an existing handler.
/// </summary>
public class UIHandler_TutorialController : Priralin.UIControlHandler
{
    /// <summary>
    /// Read by each finish-now step. The threshold is 30 seconds for the law office, cannon and
    /// shop, and 4 minutes 30 seconds for the mansion.
    /// </summary>
    static public bool forceEarlyRushFinish = false; // rush finishes a building under construction once little time is left on it

    /// <summary>
    /// Pending steps, head first. The builder methods only append, and Update removes index 0 when
    /// that step completes. OnRemove sets this to null, after which Update returns false.
    /// </summary>
    private List<IntroEvent> events = new List<IntroEvent>();

    /// <summary>
    /// Queues the opening section. A van arrives with three units, turns friendly and unloads them,
    /// and the camera shows the town. The player is then led to place a law office and finish it
    /// with gold. AutoInit adds this only when the town has no law office.
    /// </summary>
    private void AddPart1Events()
    {
        // Runs while the queue is being built, not as a step, so the objective prefs are reset
        // before any queued event runs.
        Game.lastKnownHomeTown.objectives.ResetPlayerPrefsKeys();

        events.Add(new IE_Wait(0.1f));

        // Funnel markers sit between steps, so each one fires only after every step queued before
        // it has completed.
        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step1", "Tutorial Started"));

        AddPrepareTutorialUIEvent();

        //----------------------------------------------------------------------------
        // Create 3 units just offscreen above the town center

        events.Add(new IE_Delegate(delegate ()
        {
            // Battle mode is switched on before the van is spawned. The law office step later
            // switches it off again.
            DEGameState world = Game.lastKnownHomeTown;
            world.battleMode = true;

            // The van is created at (25, 0) and marked unfriendly while its three passengers
            // enter. The next delegate step, after a 0.1 second wait, sets it to friendly.
            DEObject_Vehicle_Van van = DEObjectFactory.Create<DEObject_Vehicle_Van>("forcesdeployer");
            world.AddObject(van);

            van.SetPosition(new Vector2(25, 0));

            van.friendly = false;
            van.Enter(DEObjectFactory.Create<DEObject_Unit>("thief"));
            van.Enter(DEObjectFactory.Create<DEObject_Unit>("sniper"));
            van.Enter(DEObjectFactory.Create<DEObject_Unit>("grenadier"));

            // Removes every unit other than the van whose state is neither Jail nor Bail.
            for (int i = 0; i < world.UnitCount(); i++)
            {
                DEObject_Unit unit = world.GetUnitByIndex(i);
                if (unit != null && unit != van)
                {
                    if (unit.stateMachine.currentStateId != DEUnitState.Jail && unit.stateMachine.currentStateId != DEUnitState.Bail)
                    {
                        unit.RemoveFromWorld();
                    }
                }
            }

            // Returning true lets this step finish on its first poll.
            return true;
        }));

        //----------------------------------------------------------------------------
        // Deploy forces
        events.Add(new IE_Wait(0.1f));

        events.Add(new IE_Delegate(delegate ()
        {
            DEGameState world = Game.lastKnownHomeTown;
            world.battleMode = true;
            
            // Looks the van up again because this runs as a separate step. RetrieveFirst gives the
            // first van in the town.
            DEObject_Vehicle_Van van = world.RetrieveFirst<DEObject_Vehicle_Van>();
            van.friendly = true;
            return true;
        }));

       // Locks map navigation, then zooms the camera from the defaults 40 to 23 over 5 seconds,
       // with camera break disabled.
       AddCameraZoomEvents(5f, false);
        //----------------------------------------------------------------------------
        // Wait for all the units to disembark from the van
        events.Add(new IE_Delegate(delegate ()
        {
            // Runs on every poll, so each unit that has left the van and has no house gets one
            // while the wait continues.
            AssignHouseToAllUnjailedUnits();

            DEObject_Vehicle_Van van = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Vehicle_Van>();
            // Completes once the van carries no units.
            return (van.carriedUnits.Count == 0);
        }));

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step2", "All units down from van"));

        events.Add(new IE_Wait(0.5f));

        //----------------------------------------------------------------------------
        // Tell the van to drive off
        events.Add(new IE_Delegate(delegate ()
        {
            DEObject_Vehicle_Van van = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Vehicle_Van>();
            // Sends the van to its Exit state, then assigns houses once more to any unhoused unit
            // that got off after the previous step's last poll.
            van.SetState(DEUnitState.Exit);
            AssignHouseToAllUnjailedUnits();

            return true;
        }));

        events.Add(new IE_Wait(0.5f));

        //---------------------------------------------------------------------------- 
        // Show character

        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
        events.Add(new IE_Wait(0.5f));

        //----------------------------------------------------------------------------
        // Introduction

        events.Add(new IE_ShowTalkBubbleI("tutorial_0", 10, false));
        events.Add(new IE_HideCharacter());

        //----------------------------------------------------------------------------
        // Quick look at the town
        events.Add(new IE_Camera(12, new Vector2(25.5f, 21.5f), 1.25f, true, false));
        //---------------------------------------------------------------------------- 
        // Show character

        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));

        //----------------------------------------------------------------------------
        // Town center introduction

        events.Add(new IE_ShowTalkBubbleI("tutorial_1", 10, false));
        events.Add(new IE_HideCharacter());

        events.Add(new IE_Wait(1.0f));

        //----------------------------------------------------------------------------
        // Tell user to build a Law Office

        bool disabledInfoButtons = false;
        // Polled until a law office exists. Each poll reopens map navigation, leaves battle mode,
        // points at the law office button and allows the right panel only while no structure is
        // being moved. This closes the panel during placement and reopens it afterwards.
        events.Add(new IE_Delegate(delegate ()
        {
            UIGroupState.allowUserMapNavigation = true;
            Game.lastKnownHomeTown.battleMode = false;

            // disabledInfoButtons is captured by this delegate. After a poll that finds and
            // disables info buttons, later polls skip the scan.
            DisableInfoButtonsRecursively(Game.uiDrawCall, ref disabledInfoButtons);
            
            IntroEvent.IndicateButton("lawOffice_Button", "tutorialArrow_Down", -1);
            UIGroupState.allowRightPanel = Input_StructureMovement.GetMovingStructures().Count == 0;

            // A selected structure that is not a law office is deselected on each poll, so only
            // the law office can stay selected.
            if (Input_StructureMovement.GetSelectedStructures().Count > 0 && !(Input_StructureMovement.GetSelectedStructures()[0] is DEObject_LawOffice))
            {
                Input_StructureMovement.SelectStructure(null);
            }

            // The build-button arrow and the tutorial_2 message wait until the user message group
            // holds no messages.
            if ((Game.currentScreen as GameScreen_Town).GetUIGroupManager().GetFirst<UIGroup_UserMessages>().countMessages == 0)
            {
                if (IntroEvent.IndicateButton("buildButton", "tutorialArrow_Right"))
                {
                    // Clearing the flag makes the next poll scan for info buttons again, which
                    // picks up any that appeared after the earlier scan.
                    disabledInfoButtons = false;
                    UserMessages.ReportId("tutorial_2");
                }
            }

            // Did it get moved dumbass

            if (Input_StructureMovement.GetMovingStructures().Count > 0 && Input_StructureMovement.GetMovingStructures()[0] is DEObject_LawOffice && Input_StructureMovement.GetMovingStructures()[0].position2D != new Vector2(25.5f, 21.5f))
            {
                DEDebug.Log("here I am ;)");
            }

            // Completes as soon as any law office object exists, even one still under
            // construction. Finishing it is handled by the following steps.
            return (Game.lastKnownHomeTown.RetrieveFirst<DEObject_LawOffice>() != null);
        }));

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step3", "started building law office"));

        //----------------------------------------------------------------------------
        // Hide the right panel after build button hit...
        events.Add(new IE_Delegate(delegate ()
        {
            // Runs once, hiding the right panel after the build step completes.
            UIGroupState.allowRightPanel = false;
            return true;
        }));

        events.Add(new IE_Wait(0.5f));
        // Clears popups and any pending structure action before the next talk bubble.
        events.Add(new IE_CloseAllPopUps());
        events.Add(new IE_CancelAllStructureActions());



        //---------------------------------------------------------------------------- 
        // Show character

        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));

        //---------------------------------------------------------------------------- 
        // Instructions on finishing building

        events.Add(new IE_ShowTalkBubbleI("tutorial_3", 8, false));
        events.Add(new IE_HideCharacter());

        // Keeps the law office selected and points at the finish-now button. Completes, and
        // deselects, once the office is no longer upgrading. With forceEarlyRushFinish set and
        // under 30 seconds left, a finish request is sent for the player: 25 seconds left sends
        // it, 45 does not. Returns false while no law office can be selected.
        events.Add(new IE_Delegate(delegate ()
        {
            DEObject_LawOffice law = EnsureBuildingIsSelected<DEObject_LawOffice>();

            IntroEvent.IndicateButton("finishNowButton", "tutorialArrow_Down", -1);

            if (law != null)
            {
                if (forceEarlyRushFinish && law.upgrading && law.timeLeftToUpgrade < new TimeSpan(0, 0, 30))
                {
                    // use gold to finish the upgrade...
                    UIButtonClickHandler_FinishNow.SendFinishUpgradeMessage(law.id);
                }

                if (law.upgrading == false)
                {
                    Input_StructureMovement.SelectStructure(null);
                    return true;
                }
            }

            return false;
        }));

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step4", "used gold for the first time"));
    }



    /// <summary>
    /// Queues the unit-training section. First it closes popups, cancels structure actions and
    /// connects buildings. Then, only if the law office is missing or fewer than 11 DerHammer units
    /// exist, it adds a talk bubble, guidance to train up to 11, and guidance to rush-finish the
    /// training.
    /// </summary>
    private void AddBailUnitsEvents()
    {
        events.Add(new IE_Wait(0.1f));

        events.Add(new IE_CloseAllPopUps());
        events.Add(new IE_CancelAllStructureActions());
        events.Add(new IE_EnsureAllBuildingsConnected());

        AddPrepareTutorialUIEvent();

        events.Add(new IE_Wait(1.0f));

        // Updates the town now, during queue building, so the law office lookup and unit count
        // below read current state.
        Game.lastKnownHomeTown.Update();

        var law = Game.lastKnownHomeTown.RetrieveFirst<DEObject_LawOffice>();

        // This check is made once, at queue time, and is not repeated when the steps run. With a
        // law office and 11 or more DerHammer units, only the preparation steps above are queued.
        if (law == null || Game.lastKnownHomeTown.CountObjectsOfType<DEObject_Unit_DerHammer>() < 11)
        {
            //---------------------------------------------------------------------------- 
            // Show character

            events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));

            //---------------------------------------------------------------------------- 
            // Bail explanation

            events.Add(new IE_ShowTalkBubbleI("tutorial_4", 8, false));
            events.Add(new IE_HideCharacter());

            events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step5", "tutorial 4 text"));

            //----------------------------------------------------------------------------
            // Give user the train Dirty Harry command

            bool disabledInfoButtons = false;
            // Selects the law office and points at its train button. Each poll counts existing
            // DerHammer units plus the training queue. Below 11 it disables info buttons and
            // points at the DerHammer train button; at 11 or more it completes. For example, 7
            // units plus 4 queued gives 11 and ends the step.
            events.Add(new IE_Delegate(delegate ()
            {
                DEObject_LawOffice lawOffice = EnsureBuildingIsSelected<DEObject_LawOffice>();

                // tutorial_5 is reported only when IndicateButton returns true.
                if (IntroEvent.IndicateButton("trainButton", "tutorialArrow_Down"))
                {
                    UserMessages.ReportId("tutorial_5");
                }

                if (lawOffice != null)
                {
                    int count = Game.lastKnownHomeTown.CountObjectsOfType<DEObject_Unit_DerHammer>() + lawOffice.trainingQueue.Size();
                    if (count < 11)
                    {
                        DisableInfoButtonsRecursively(Game.uiDrawCall, ref disabledInfoButtons);
                        IntroEvent.IndicateButton("derHammer_TrainButton", "tutorialArrow_Down");
                    }
                    else
                    {
                        return true;
                    }
                }

                return false;
            }));

            AddSingle(delegate ()
            {
                // Removes the arrow left on the DerHammer train button once training is queued.
                IntroEvent.StopIndicatingButton("derHammer_TrainButton", "tutorialArrow_Down", -1, true);
            });

            events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step6", "trained units"));

            //---------------------------------------------------------------------------- 
            // Give user the rush finish command

            events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
            events.Add(new IE_ShowTalkBubbleI("tutorial_6", 8, true));
            events.Add(new IE_HideCharacter());


            // On each poll, points at confirm_button while a confirm control is present and
            // otherwise at finish_now_button, stopping the other arrow. Completes once 11
            // DerHammer units actually exist. It then deselects, closes the train window and
            // closes all popups.
            Add(delegate ()
            {
                // Shares the captured flag with the training step, so the scan is skipped here if
                // that step already disabled the info buttons.
                DisableInfoButtonsRecursively(Game.uiDrawCall, ref disabledInfoButtons);

                if (Game.uiDrawCall.FindControl<UIControl_Container>("confirm_button", true) != null)
                {
                    IntroEvent.StopIndicatingButton("finish_now_button", "tutorialArrow_Down");
                    IntroEvent.IndicateButton("confirm_button", "tutorialArrow_Down");
                }
                else
                {
                    IntroEvent.StopIndicatingButton("confirm_button", "tutorialArrow_Down");
                    IntroEvent.IndicateButton("finish_now_button", "tutorialArrow_Down");
                }

                if (Game.lastKnownHomeTown.CountObjectsOfType<DEObject_Unit_DerHammer>() >= 11)
                {
                    Input_StructureMovement.SelectStructure(null);
                    UIGroupState.trainWindow = false;

                    PopupWindows.CloseAllPopUpWindows();

                    return true;
                }

                return false;
            });

            events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step7", "rush finished units"));
        }
    }


    /// <summary>
    /// Queues guidance from the town to the first single-player mission choice. AutoInit adds it
    /// together with the unit section.
    /// </summary>
    private void AddFirstRaidEvents()
    {
        events.Add(new IE_Wait(0.1f));

        AddPrepareTutorialUIEvent();

        events.Add(new IE_Wait(1.0f));

        //---------------------------------------------------------------------------- 
        // Tell user to do a raid
        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
        events.Add(new IE_ShowTalkBubbleI("tutorial_7", 8, false));
        events.Add(new IE_HideCharacter());

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step8", "opened crime coast map"));

        // Keeps the left panel open, the right panel closed and nothing selected, and points at
        // the raid button. It also disables the button inside sps_raid_button and stops sps_map
        // scrolling by setting its allowed movement to invalid. It then moves arrows according to
        // which mission controls are visible.
        events.Add(new IE_Delegate(delegate ()
        {
            UIGroupState.allowUserMapNavigation = true;
            UIGroupState.allowLeftPanel = true;
            UIGroupState.allowRightPanel = false;

            if (Input_StructureMovement.GetSelectedStructures().Count > 0)
            {
                Input_StructureMovement.SelectStructure(null);
            }

            if (IntroEvent.IndicateButton("raidButton", "tutorialArrow_Left"))
            {
                UserMessages.ReportId("tutorial_8");
            }
                

            if (Game.uiDrawCall.FindControl<UIControl_Container>("sps_raid_button", true) != null)
            {
                Game.uiDrawCall.FindControl<UIControl_Container>("sps_raid_button", true).FindControl<UIControl_Button>(true).enabled = false;
            }

            if (Game.uiDrawCall.FindControl<UIControl_ScrollPane>("sps_map", true) != null)
            {
                Game.uiDrawCall.FindControl<UIControl_ScrollPane>("sps_map", true).scrollPaneState.allowedMovement = UIAxis.invalid;
            }

            // A missing transitionScreen control is taken to mean a mission has been picked. A
            // present singlePlayerAttackButton means the mission selection is showing.
            bool havePickedMission = (Game.uiDrawCall.FindControl<UIControl_Container>("transitionScreen", true) == null);
            bool missionSelectVisible = (Game.uiDrawCall.FindControl<UIControl_Container>("singlePlayerAttackButton", true) != null);

            // Before a pick, the arrow sits on the attack button when it is visible and otherwise
            // on the tutorialArrowPlace marker. After a pick, both arrows are removed.
            if (!havePickedMission)
            {
                if (missionSelectVisible)
                {
                    IntroEvent.StopIndicatingButton("tutorialArrowPlace", "tutorialArrow_Down");
                    IntroEvent.IndicateButton("singlePlayerAttackButton", "tutorialArrow_Left");
                }
                else
                {
                    IntroEvent.IndicateButton("tutorialArrowPlace", "tutorialArrow_Down");
                }
            }
            else
            {
                IntroEvent.StopIndicatingButton("tutorialArrowPlace", "tutorialArrow_Down");
                IntroEvent.StopIndicatingButton("singlePlayerAttackButton", "tutorialArrow_Left");
            }
            // Returns false on every poll, so neither this step nor the analytics step after it
            // completes while this handler runs.
            return false;
        }));

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step9", "selected single player mission"));
    }

    /// <summary>
    /// Queued by AutoInitSinglePlayerMission on a handler inside the first attack mission. Each
    /// delegate casts Game.currentScreen to GameScreen_Town_Battle_Attack to read the selected unit
    /// type and the battle world.
    /// </summary>
    private void AddSinglePlayerTutorialMissionEvents()
    {
        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step10", "started first single player mission"));

        //---------------------------------------------------------------------------- 
        // Zoom camera in
        AddCameraZoomEvents(1f, true);

        //---------------------------------------------------------------------------- 
        // Give instructions
        AddSingle(delegate()
            {
                // Runs once, reporting the instruction message after the zoom.
                UserMessages.ReportId("tutorial_9");
            });

        //---------------------------------------------------------------------------- 
        // Introduce unit selection sidebar...
        Add(delegate ()
            {
                // Completes once IndicateButton, called with third argument 1 on the unit
                // selection bar, returns true.
                if (IntroEvent.IndicateButton("derHammer_unitSelectionBar", "tutorialArrow_Down", 1))
                {
                    return true;
                }
                return false;
            });

        //---------------------------------------------------------------------------- 
        // User has selected a unit
        Add(delegate ()
            {
                GameScreen_Town_Battle_Attack selected_attack_unit_type = Game.currentScreen as GameScreen_Town_Battle_Attack;

                // Completes after reporting tutorial_10, once the top entry of selectedUnitType is
                // a unit whose objectTypeId is derHammer.
                if (selected_attack_unit_type.selectedUnitType != null && selected_attack_unit_type.selectedUnitType.Peek() != null && selected_attack_unit_type.selectedUnitType.Peek().objectTypeId == "derHammer")
                {
                    UserMessages.ReportId("tutorial_10");

                    return true;
                }
                return false;
            });

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step11", "selected unit type"));

        Add(delegate ()
            {
                // Returns StopIndicatingButton's result, so the step repeats until that call
                // reports true.
                return IntroEvent.StopIndicatingButton("derHammer_unitSelectionBar","tutorialArrow_Down", 1);
            });

        Add(delegate ()
            {
                GameScreen_Town_Battle_Attack selected_attack_unit_type = Game.currentScreen as GameScreen_Town_Battle_Attack;
                // While the battle world has fewer than 4 grenadiers and the selected unit type
                // has a current count above 0, a hand control stays on the map at (3000, -250) and
                // the step stays pending. The hand is 125 by 125 and half transparent. Once either
                // condition fails, the hand is removed and the step completes.
                if (selected_attack_unit_type.world.CountObjectsOfType<DEObject_Unit_Grenadier>() < 4 && selected_attack_unit_type.selectedUnitType != null && selected_attack_unit_type.selectedUnitType.current > 0)
                {
                    // Show hand indicating you should place a unit
                    UIControl_Container hand_control = Map.mapRoot.FindControl<UIControl_Container>("tutorial_hand", true);
                    // The hand is created only when missing; later polls find it and just set its
                    // position.
                    if (hand_control == null)
                    {
                        hand_control = UISystem.CreateControl<UIControl_Container>("tutorial_hand");
                        hand_control.MakeInfoUnique().size = "125,125";
                        hand_control.FindControl<UIControl_Sprite>(true).MakeInfoUnique().SetColor(new Color(1f, 1f, 1f, 0.5f));

                        Map.mapRoot.Add<UIControl_Container>(hand_control);
                    }
                    hand_control.position = new Vector2(3000, -250);
                    return false;
                }
                
                // Remove hand control
                UIControl_Container temp_hand_control = Map.mapRoot.FindControl<UIControl_Container>("tutorial_hand", true);
                if (temp_hand_control != null)
                {
                    temp_hand_control.RemoveFromTree();
                }

                return true;
                
            });

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step12", "deployed units"));
    }






    /// <summary>
    /// Queues placing a cannon and finishing it with gold. AutoInit adds this only when no cannon
    /// exists, after the hutch section when fewer than two hutches exist.
    /// </summary>
    private void AddBuildCannonEvents()
    {
        events.Add(new IE_Wait(0.1f));

        AddPrepareTutorialUIEvent();

        events.Add(new IE_CloseAllPopUps());
        events.Add(new IE_CancelAllStructureActions());
        events.Add(new IE_EnsureAllBuildingsConnected());

        events.Add(new IE_Wait(1.0f));

        Add(delegate()
        {
            // Waits until no popUpWindow control is present.
            if (Game.uiDrawCall.FindControl<UIControl_Container>("popUpWindow", true) != null)
            {
                // Tutorial indication is covered up by a popup window -- there may be more...
                return false;
            }
            return true;
        });

        Add(delegate()
        {
            // Deselects before the talk bubble, and the same step after it deselects again.
            Input_StructureMovement.SelectStructure(null);
            return true;
        });

        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
        events.Add(new IE_ShowTalkBubbleI("tutorial_11", 10f, false));
        events.Add(new IE_HideCharacter());

        Add(delegate()
        {
            Input_StructureMovement.SelectStructure(null);
            return true;
        });

        // Waits for the objective notification before the funnel marker and the placement
        // guidance.
        events.Add(new IE_WaitForObjectiveNotification());
        events.Add(new IE_Wait(1.0f));

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step13", "wait to start building cannon"));

        // Polled until a cannon exists. While the first moving structure is a cannon, the right
        // panel is hidden and the map can be panned. Otherwise the panel is shown and panning is
        // locked. When no user messages show, arrows then lead from the build button to the
        // defensive tab to the cannon button.
        Add(delegate()
        {
            UIGroupState.allowLeftPanel = false;

            Game.lastKnownHomeTown.battleMode = false;

            if (Game.lastKnownHomeTown.HasObjectsOfType<DEObject_Cannon>())
            {
                // The cannon exists, so we're off to a good start...

                return true;
            }

            if (Input_StructureMovement.GetMovingStructures().Count > 0 && Input_StructureMovement.GetMovingStructures()[0] is DEObject_Cannon)
            {
                // Player is busy building it...
                UIGroupState.allowRightPanel = false;
                UIGroupState.allowUserMapNavigation = true;
            }
            else
            {
                UIGroupState.allowRightPanel = true;
                UIGroupState.allowUserMapNavigation = false;

                if ((Game.currentScreen as GameScreen_Town).GetUIGroupManager().GetFirst<UIGroup_UserMessages>().countMessages == 0)
                {
                    IntroEvent.IndicateButton("buildButton", "tutorialArrow_Right");

                    bool disabledInfoButtons = false;
                    DisableInfoButtonsRecursively(Game.uiDrawCall, ref disabledInfoButtons);

                    // Until a cannon_Button control appears, the arrow points at the defensive
                    // tab. Once it appears, the tab arrow is stopped and the cannon button is
                    // pointed at.
                    if (Game.uiDrawCall.FindControl<UIControl_Container>("cannon_Button", true) == null)
                    {
                        IntroEvent.IndicateButton("defensiveTabButton", "tutorialArrow_Down");
                    }
                    else
                    {
                        IntroEvent.StopIndicatingButton("defensiveTabButton", "tutorialArrow_Down", 10, false);
                        IntroEvent.IndicateButton("cannon_Button", "tutorialArrow_Down");
                    }
                }

            }

            return false;
        });

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step14", "building cannon"));

        //---------------------------------------------------------------------------- 
        // Instructions on finishing building

        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
        events.Add(new IE_ShowTalkBubbleI("tutorial_13", 10f, false));
        events.Add(new IE_HideCharacter());

        // Same finish-now pattern as the law office, with a 30 second rush threshold, and it also
        // enables the options bar on each poll.
        Add(delegate ()
        {
            DEObject_Cannon cannon = EnsureBuildingIsSelected<DEObject_Cannon>();

            UIGroupState.allowOptionsBar = true;

            IntroEvent.IndicateButton("finishNowButton", "tutorialArrow_Down", -1);

            if (cannon != null)
            {
                if (forceEarlyRushFinish && cannon.upgrading && cannon.timeLeftToUpgrade < new TimeSpan(0, 0, 30))
                {
                    // use gold to finish the upgrade...
                    UIButtonClickHandler_FinishNow.SendFinishUpgradeMessage(cannon.id);
                }

                if (cannon.upgrading == false)
                {
                    Input_StructureMovement.SelectStructure(null);
                    return true;
                }
            }

            return false;
        });

        // Waits for the quick objective banner before the funnel marker fires.
        AddWaitQuickObjectiveCompleteNotificationEvent();

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step15", "spent gold to rush finish cannon"));
    }





    /// <summary>
    /// Queued when the mansion level is 1 or lower. Leads the player to start a mansion upgrade and
    /// then finish it with gold.
    /// </summary>
    private void AddUpgradeMansionEvents()
    {
        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step16", "upgrade mansion section started"));

        events.Add(new IE_Wait(0.1f));

        AddPrepareTutorialUIEvent();

        //----------------------------------------------------------------------------
        // Zoom camera in
        AddCameraZoomEvents(2f, true);


        events.Add(new IE_Wait(1.0f));


        //---------------------------------------------------------------------------- 

        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
        events.Add(new IE_ShowTalkBubbleI("tutorial_mansion_0", 10f, false));
        events.Add(new IE_HideCharacter());

        AddSingle(delegate()
        {
            // Runs once, reporting tutorial_mansion_2 before the camera focuses on the mansion.
            UserMessages.ReportId("tutorial_mansion_2");
        });
        
        // Show & select the mansion...

        events.Add(new IE_Camera_FocusOnBuilding(() => { return Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>(); }));

        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
        events.Add(new IE_ShowTalkBubbleI("tutorial_mansion_1", 10f, false)); 
        events.Add(new IE_HideCharacter());

        // Selects the mansion and points at upgradeButton until the mansion is upgrading. Returns
        // false while no mansion can be selected.
        Add(delegate ()
        {
            DEObject_Mansion mansion = EnsureBuildingIsSelected<DEObject_Mansion>();

            if (mansion != null)
            {
                if (!mansion.upgrading)
                {
                    IntroEvent.IndicateButton("upgradeButton", "tutorialArrow_Down");
                }
            }
            
            // When buildings are selected they now have the start upgrade button on them...

            if (mansion != null && mansion.upgrading)
            {
                return true;
            }

            return false;
        });


        // Repeats the previous step's check. With the mansion already upgrading, it completes on
        // its first poll.
        Add(delegate ()
        {
            DEObject_Mansion mansion = EnsureBuildingIsSelected<DEObject_Mansion>();

            if (mansion != null)
            {
                if (!mansion.upgrading)
                {
                    IntroEvent.IndicateButton("upgradeButton", "tutorialArrow_Down");
                }
            }

            // When buildings are selected they now have the start upgrade button on them...

            if (mansion != null && mansion.upgrading)
            {
                return true;
            }

            return false;
        });

        // Reports tutorial_mansion_3 when IndicateButton returns true. With forceEarlyRushFinish
        // set, the rush is sent below 4 minutes 30 seconds rather than 30 seconds, so 3 minutes
        // left triggers it. Completes once the upgrade is over.
        events.Add(new IE_Delegate(delegate ()
        {
            DEObject_Mansion mansion = EnsureBuildingIsSelected<DEObject_Mansion>();

            if (IntroEvent.IndicateButton("finishNowButton", "tutorialArrow_Down"))
            {
                UserMessages.ReportId("tutorial_mansion_3");
            }

            if (mansion != null)
            {
                if (forceEarlyRushFinish && mansion.upgrading && mansion.timeLeftToUpgrade < new TimeSpan(0, 4, 30))
                {
                    // use gold to finish the upgrade...
                    UIButtonClickHandler_FinishNow.SendFinishUpgradeMessage(mansion.id);
                }

                if (mansion.upgrading == false)
                {
                    Input_StructureMovement.SelectStructure(null);
                    return true;
                }
            }

            return false;
        }));

        events.Add(new IE_Wait(0.5f));

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step17", "mansion upgraded"));
    }





    /// <summary>
    /// Queued when the town has no shop. Leads the player to place a shop and finish it with gold,
    /// then to claim the objective reward after the tutorial_shop_1_1 bubble.
    /// </summary>
    private void AddBuildStoreEvents()
    {
        events.Add(new IE_Wait(0.1f));

        AddPrepareTutorialUIEvent();

        events.Add(new IE_WaitForObjectiveNotification());
        
        events.Add(new IE_Wait(0.5f));

        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
        events.Add(new IE_ShowTalkBubbleI("tutorial_shop_1", 10f, false));
        events.Add(new IE_HideCharacter());

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step18", "build shop starts"));

        // Captured by the next step so the info-button scan stops after it has disabled buttons
        // once.
        bool disabledInfoButtons = false;


        // Follows the law office step, but points at extractorSilver_Button and completes once any
        // DEObject_Shop exists. The right panel is first set open, then recomputed from whether a
        // structure is being moved.
        events.Add(new IE_Delegate(delegate ()
        {
            UIGroupState.allowRightPanel = true;
            UIGroupState.allowUserMapNavigation = true;
            Game.lastKnownHomeTown.battleMode = false;

            DisableInfoButtonsRecursively(Game.uiDrawCall, ref disabledInfoButtons);

            IntroEvent.IndicateButton("extractorSilver_Button", "tutorialArrow_Down");
            UIGroupState.allowRightPanel = Input_StructureMovement.GetMovingStructures().Count == 0;

          
            if ((Game.currentScreen as GameScreen_Town).GetUIGroupManager().GetFirst<UIGroup_UserMessages>().countMessages == 0)
            {
                if (IntroEvent.IndicateButton("buildButton", "tutorialArrow_Right"))
                {
                    disabledInfoButtons = false;
                }
            }

            return (Game.lastKnownHomeTown.RetrieveFirst<DEObject_Shop>() != null);
        }));

        // Runs once, hiding the right panel before the finish-now step.
        AddSingle(delegate()
        {
            UIGroupState.allowRightPanel = false;
        });

        // Finish-now pattern for the shop, with a 30 second rush threshold. Returns false while no
        // shop can be selected.
        events.Add(new IE_Delegate(delegate ()
        {
            DEObject_Shop shop = EnsureBuildingIsSelected<DEObject_Shop>();

            IntroEvent.IndicateButton("finishNowButton", "tutorialArrow_Down");

            if (shop != null)
            {
                if (forceEarlyRushFinish && shop.upgrading && shop.timeLeftToUpgrade < new TimeSpan(0, 0, 30))
                {
                    // use gold to finish the upgrade...
                    UIButtonClickHandler_FinishNow.SendFinishUpgradeMessage(shop.id);
                }

                if (shop.upgrading == false)
                {
                    Input_StructureMovement.SelectStructure(null);
                    return true;
                }
            }
            return false;
        }));

        // Waits for the quick banner to come and go before the reward flow starts.
        AddWaitQuickObjectiveCompleteNotificationEvent();

        // First mission complete

        AddCollectRewardEvents("tutorial_shop_1_1");

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step19", "shop complete!"));

    }





    /// <summary>
    /// Queues placing hutches until two exist. AutoInit adds it before the cannon section when
    /// fewer than two hutches are present. Objective notifications are switched off in its first
    /// polled step and switched back on by its last step.
    /// </summary>
    private void AddBuildBuildingCoEvents()
    {
        events.Add(new IE_Wait(0.1f));

        AddPrepareTutorialUIEvent();

        events.Add(new IE_CloseAllPopUps());
        events.Add(new IE_CancelAllStructureActions());
        events.Add(new IE_EnsureAllBuildingsConnected());

        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
        events.Add(new IE_ShowTalkBubbleI("tutorial_buildingco_0", 10f, false));
        events.Add(new IE_HideCharacter());

        Add(delegate()
        {
            Input_StructureMovement.SelectStructure(null);
            UIGroupState.allowObjectivesNotification = false;
            return true;
        });

        events.Add(new IE_AnalyticsFunnelEvent("tutorial_buildingco_0", "step??", "wait to start building building co"));

        // Uses the cannon step's guidance pattern, but through the extras tab and hutch_Button.
        // Completes at two or more hutches and then turns the options bar off.
        Add(delegate ()
        {
            UIGroupState.allowLeftPanel = false;

            Game.lastKnownHomeTown.battleMode = false;

            if (Game.lastKnownHomeTown.CountObjectsOfType<DEObject_Hutch>() >= 2)
            {
                // Both hutches exist, so we're off to a good start...
                UIGroupState.allowOptionsBar = false;
                return true;
            }

            if (Input_StructureMovement.GetMovingStructures().Count > 0 && Input_StructureMovement.GetMovingStructures()[0] is DEObject_Hutch)
            {
                // Player is busy building it...
                UIGroupState.allowRightPanel = false;
                UIGroupState.allowUserMapNavigation = true;
            }
            else
            {
                UIGroupState.allowRightPanel = true;
                UIGroupState.allowUserMapNavigation = false;

                if ((Game.currentScreen as GameScreen_Town).GetUIGroupManager().GetFirst<UIGroup_UserMessages>().countMessages == 0)
                {
                    IntroEvent.IndicateButton("buildButton", "tutorialArrow_Right");

                    bool disabledInfoButtons = false;
                    DisableInfoButtonsRecursively(Game.uiDrawCall, ref disabledInfoButtons);

                    if (Game.uiDrawCall.FindControl<UIControl_Container>("hutch_Button", true) == null)
                    {
                        IntroEvent.IndicateButton("extrasTabButton", "tutorialArrow_Down");
                    }
                    else
                    {
                        IntroEvent.StopIndicatingButton("extrasTabButton", "tutorialArrow_Down", 10, false);
                        IntroEvent.IndicateButton("hutch_Button", "tutorialArrow_Down");
                    }
                }

            }

            return false;
        });

        Add(delegate()
            {
                // Restores objective notifications, which were disabled for the whole hutch
                // section.
                UIGroupState.allowObjectivesNotification = true;
                return true;
            });
    }





    /// <summary>
    /// Adds one step that waits for quickNotificationPopUp to appear and then disappear. If it has
    /// not appeared after 5 seconds of summed frame time, the step completes anyway; at 60 frames
    /// per second that is about 300 polls.
    /// </summary>
    private void AddWaitQuickObjectiveCompleteNotificationEvent()
    {
        // Wait for the 'quick finish' banner UI to display and then disappear...
        bool quickNotificationDisplayed = false;
        // The timer and the flag are locals captured by the delegate, so each call of this method
        // gives its step its own state.
        float idlingTimer = 0;
        events.Add(new IE_Delegate(delegate ()
        {
            if (!quickNotificationDisplayed)
            {
                idlingTimer += Time.deltaTime;
                if (idlingTimer >= 5f)
                {
                    return true;
                }

                if (Game.uiDrawCall.FindControl<UIControl_Container>("quickNotificationPopUp", true) != null)
                {
                    quickNotificationDisplayed = true;
                    // Objective notifications stay off after the banner is seen. This step never
                    // turns them back on; UIGroupState.Reset in CleanUp does.
                    UIGroupState.allowObjectivesNotification = false;
                }
                return false;
            }

            // Once the banner has been seen, the step completes only when it is gone.
            return (Game.uiDrawCall.FindControl<UIControl_Container>("quickNotificationPopUp", true) == null);
        }));
    }

    /// <summary>
    /// Queues the reward claim. An optional bubble comes first, then the objectives button is
    /// pointed at until claim_button exists, then the step waits until no popup remains. A null
    /// text id skips the bubble, as AddShowAchievementsWindowEvents uses it.
    /// </summary>
    private void AddCollectRewardEvents(string dialogPopUpTextId = null)
    {
        if (dialogPopUpTextId != null)
        {
            Add(delegate()
            {
                PopupWindows.CloseAllPopUpWindows();
                return true;
            });

            events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
            events.Add(new IE_ShowTalkBubbleI(dialogPopUpTextId, 10f, false));
            events.Add(new IE_HideCharacter());
        }

        // Deselects any selected structure, opens the left panel and points at objectivesButton,
        // with third argument 1. Completes once a claim_button control exists.
        events.Add(new IE_Delegate(delegate ()
        {
            if (Input_StructureMovement.GetSelectedStructures() != null && Input_StructureMovement.GetSelectedStructures().Count > 0 && Input_StructureMovement.GetSelectedStructures()[0] != null)
            {
                Input_StructureMovement.SelectStructure(null);
            }

            UIGroupState.allowLeftPanel = true;

            IntroEvent.IndicateButton("objectivesButton", "tutorialArrow_Left", 1);

            return (Game.uiDrawCall.FindControl<UIControl_Container>("claim_button", true) != null);
        }));

        // While a popUpWindow exists, points at claim_button if present and otherwise at
        // closeButton, and stays pending. Completes when no popup remains. Each poll also hides
        // the left panel and enables player info.
        events.Add(new IE_Delegate(delegate ()
        {
            UIGroupState.allowLeftPanel = false;
            UIGroupState.allowPlayerInfo = true;

            if (Game.uiDrawCall.FindControl<UIControl_Container>("popUpWindow", true) != null)
            {
                UIControl_Container claimButtonCont = Game.uiDrawCall.FindControl<UIControl_Container>("claim_button", true);
                if (claimButtonCont != null)
                {
                    IntroEvent.IndicateButton("claim_button", "tutorialArrow_Up");
                }
                else
                {
                    IntroEvent.IndicateButton("closeButton", "tutorialArrow_Up", 1);
                }
                return false;
            }

            return true;
        }));

        events.Add(new IE_Wait(1.0f));
    }

    /// <summary>
    /// Queues a scripted attack. A cop car from the mansion drives at the cannon and the camera
    /// tracks it. The section ends when the town holds neither a soldier nor a cop car, and then
    /// home music returns.
    /// </summary>
    private void AddCopRaidEvents()
    {
        // Runs once, locking both panels, map navigation and object selection before the attack.
        AddSingle(delegate ()
        {
            UIGroupState.allowRightPanel = false;
            UIGroupState.allowLeftPanel = false;
            UIGroupState.allowUserMapNavigation = false;
            UIGroupState.allowUserObjectSelection = false;
        });

        events.Add(new IE_CloseAllPopUps());
        events.Add(new IE_CancelAllStructureActions());
        events.Add(new IE_EnsureAllBuildingsConnected());

        events.Add(new IE_Wait(0.1f));

        AddSingle(delegate()
        {
            // Fades out the music group over 2 seconds, followed by a 1 second wait before battle
            // music starts.
            AudioManager.FindGroup("music").FadeOut(2f);
        });

            events.Add(new IE_Wait(1.0f));

                events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step20", "cop raid started"));

                AddSingle(delegate ()
                {
                    Game.lastKnownHomeTown.battleMode = true;

                    // Starts the battle music. If a channel comes back for the handler, it fades
                    // in over 0.3 seconds and is moved to 118.6 seconds into the track.
                    int musicHandler = AudioManager.Play("music_battle");
                    AudioChannel channel = AudioManager.GetChannelByHandler(musicHandler);
                    if (channel != null)
                    {
                        channel.FadeIn(0.3f);
                        channel.time = 118.6f;
                    }
                });

                events.Add(new IE_ShowCharacter(false, IntroEvent.COverlayAlignment.Bottom));
                events.Add(new IE_ShowTalkBubbleI("tutorial_14", 10f, false));
                events.Add(new IE_HideCharacter());


                AddSingle(delegate ()
                {
                    Game.lastKnownHomeTown.battleMode = true;

                    DEObject_Mansion mansion = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>();
                    if (mansion != null)
                    {
                        // DeployCopCar is called with 1 and the same (25, 0) point the opening van
                        // used. When it returns a car, a soldier boards it and the car is set
                        // unfriendly.
                        DEObject_Vehicle_CopCar copCar = mansion.DeployCopCar(1, new Vector2(25, 0));

                        if (copCar != null)
                        {
                            copCar.Enter(DEObjectFactory.Create<DEObject_Unit_Soldier>("soldier"));
                            copCar.friendly = false;

                            AudioManager.Play("cop_siren_intro");
                        }

                        DEObject_Cannon cannon = mansion.world.RetrieveFirst<DEObject_Cannon>();
                        // With a cannon present, the car's PursueVehicle state is given a target
                        // 2.5 units below the cannon on y, and the car enters that state.
                        if (cannon != null)
                        {
                            ((copCar.stateMachine.GetState(DEUnitState.PursueVehicle) as UnitState_Vehicle_PursuePosition)).targetPosition = cannon.position2D + new Vector2(0, -2.5f);

                            copCar.SetState(DEUnitState.PursueVehicle);
                        }
                    }
                });

                events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step21", "deployed cop car"));

                // IE_TrackVehicle is given this delegate, which returns the current cop car. When
                // the car comes within 5 units of the cannon, meaning a squared distance under 25,
                // it switches to PursuePosition. An offset of (3, 3) gives 18 and triggers the
                // switch; (4, 4) gives 32 and does not.
                events.Add(new IE_TrackVehicle(delegate ()
                {
                    DEObject_Vehicle_CopCar copCar = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Vehicle_CopCar>();
                    DEObject_Cannon cannon = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Cannon>();

                    if (cannon != null && copCar != null)
                    {
                        if ((cannon.position2D - copCar.position2D).sqrMagnitude < 25f)
                        {
                            // Close the gap
                            copCar.SetState(DEUnitState.PursuePosition);
                        }
                    }

                    return copCar;
                }));


                // Opens map navigation and, on each poll, raises the first shooting defensive
                // structure back to 100 hit points whenever it falls below. Completes when no
                // soldier and no cop car remain in the town.
                Add(delegate ()
                {
                    UIGroupState.allowUserMapNavigation = true;

                    DEObject_ShootingDefensiveStructure shootingStructure = Game.lastKnownHomeTown.RetrieveFirst<DEObject_ShootingDefensiveStructure>();
                    if (shootingStructure != null)
                    {
                        if (shootingStructure.hitPoints < 100f)
                        {
                            shootingStructure.hitPoints = 100f;
                        }
                    }

                    return !Game.lastKnownHomeTown.HasObjectsOfType<DEObject_Unit_Soldier>() && !Game.lastKnownHomeTown.HasObjectsOfType<DEObject_Vehicle_CopCar>();
                });

                events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step22", "cops killed"));

                AddSingle(delegate ()
                {
                    // Runs once after the fight, playing home music, locking map navigation and
                    // leaving battle mode.
                    AudioManager.Play("music_home");

                    UIGroupState.allowUserMapNavigation = false;
                    Game.lastKnownHomeTown.battleMode = false;
                });
    }



    /// <summary>
    /// Queued when the stored player name is null or shorter than two characters. Shows the name
    /// dialog and waits for a name to be stored, then reschedules local notifications.
    /// </summary>
    private void AddInputNameEvents()
    {

        // Closes both panels, locks navigation, cancels structure actions, deselects and closes
        // popups before the prompt.
        AddSingle(delegate ()
        {
            UIGroupState.allowRightPanel = false;
            UIGroupState.allowLeftPanel = false;
            UIGroupState.allowUserMapNavigation = false;

            Input_StructureMovement.CancelStructureActions();
            Input_StructureMovement.SelectStructure(null);
            PopupWindows.CloseAllPopUpWindows();
        });

        events.Add(new IE_Wait(0.5f));

        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
        events.Add(new IE_ShowTalkBubbleI("tutorial_15", 10f, false));
        events.Add(new IE_HideCharacter());

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step23", "input name start"));

        // Runs once and opens the dialog with its default arguments, so the player cannot close it
        // without a valid name.
        AddSingle(delegate ()
        {
            DisplayEnterNameDialog("welcome", "enter_name");
        });

        // Completes once the town's playerName has more than two characters. That field is written
        // in DisplayEnterNameDialog's server callback, so the step also waits out the availability
        // check.
        Add(delegate ()
        {
            string playerName = Game.lastKnownHomeTown.playerName;
            return (playerName != null && playerName.Length > 2);
        });

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step24", "name entered!"));

        AddSingle(delegate ()
        {
            // Notifications are rescheduled only after the name is stored.
            DELocalNotificationScheduler.RescheduleNotifications(Game.lastKnownHomeTown);
        });
        
        events.Add(new IE_Wait(0.5f));
    }

    /// <summary>
    /// Static, so a reopened dialog is prefilled with the last entered text or with the fallback
    /// name set on rejection.
    /// </summary>
    static private String _tentativePlayerName = string.Empty; // only becomes the player name once the server confirms it is available
    /// <summary>
    /// Shows a text-entry popup. It reopens itself until a name passes the local checks and the
    /// server reports it available. With allowCloseButton false it also reopens when closed, and
    /// its outside-tap closing and close button are removed.
    /// </summary>
    static public void DisplayEnterNameDialog(string windowTitle = "welcome", string gameTextId = "enter_name", bool allowCloseButton = false)
    {
        UIControl_Container entryPopup = PopupWindows.DisplayTextEntryPopUp(UIText.Get(windowTitle), UIText.Get(gameTextId), _tentativePlayerName,
                                                       delegate (string text)
                                                       {
                                                           _tentativePlayerName = text;
                                                           // Rejects a name that is null or under two
                                                           // characters after trimming, one the vulgarity
                                                           // filter flags, or one IsValidName refuses. The
                                                           // dialog then reopens, prefilled with the localized
                                                           // player text, an underscore and the world id.
                                                           if (_tentativePlayerName == null || _tentativePlayerName.Trim().Length < 2 ||
                                                               DEVulgarityFilter.HasVulgarity(_tentativePlayerName) ||
                                                               DEGameState.IsValidName(_tentativePlayerName) == false)
                                                           {
                                                               UserMessages.ReportId("invalid_name");
                                                               _tentativePlayerName = UIText.Get("player") + "_" + Game.lastKnownHomeTown.worldId;

                                                               DisplayEnterNameDialog(windowTitle, gameTextId, allowCloseButton);
                                                           }
                                                           else
                                                           {
                                                               // Only the trimmed name is stored and sent for the
                                                               // availability check.
                                                               _tentativePlayerName = _tentativePlayerName.Trim();

                                                               UserMessages.ReportId("checking_name_availability");

                                                               DEServerRequest request = new DEServerRequest();
                                                               request.SetString("action", "player_name_available");
                                                               request.SetString("playerName", _tentativePlayerName);
                                                               // The callback treats a null response the same as a
                                                               // taken name: it reports player_name_taken and
                                                               // reopens the dialog.
                                                               request.SetResponseCallback(delegate (DEObjectData data)
                                                               {
                                                                   if (data == null || data.GetBool("available", false) == false)
                                                                   {
                                                                       UserMessages.ReportId("player_name_taken");
                                                                       DisplayEnterNameDialog(windowTitle, gameTextId, allowCloseButton);
                                                                   }
                                                                   else
                                                                   {
                                                                       DEObjectData messageParams = new DEObjectData();
                                                                       messageParams.SetString("id", "setPlayerName");                                                                      
                                                                       messageParams.SetString("playerName", _tentativePlayerName);

                                                                       // The setPlayerName message is sent only when
                                                                       // sendMessageFunc is set. The local playerName is
                                                                       // written in either case.
                                                                       if (GameScreen_Town_Home.sendMessageFunc != null)
                                                                       {
                                                                           GameScreen_Town_Home.sendMessageFunc(messageParams, false);
                                                                       }

                                                                       AudioManager.Play("mafia_action");

                                                                       UserMessages.Report(UIText.Get("your_name_is_now", _tentativePlayerName));

                                                                       Game.lastKnownHomeTown.playerName = _tentativePlayerName;
                                                                   }
                                                               });
                                                               // The request is queued on the server connection;
                                                               // the dialog has already closed by then, and the
                                                               // callback decides whether it reopens.
                                                               Game.serverConnection.Enqueue(request);
                                                            }
                                                       },
                                                       delegate ()
                                                       {
                                                           // Closing is only honoured when allowCloseButton is
                                                           // true; otherwise the dialog opens again at once.
                                                           if (allowCloseButton == false)
                                                           {
                                                               DisplayEnterNameDialog(windowTitle, gameTextId, allowCloseButton);
                                                           }
                                                       }, 13, "okay_exclamation", 75, 75);


        // Without the close option, tapping outside no longer closes the popup and its closeButton
        // is removed from the tree.
        if (allowCloseButton == false)
        {
            entryPopup.FindControl<UIControl_Container>("popUpCloser", true).FindHandler<UIHandler_PopUpCloser>().closeOnOutsideTap = false;
            entryPopup.FindControl<UIControl_Container>("closeButton", true).RemoveFromTree();
        }
    }


    /// <summary>
    /// Queued together with the name section. Points the player at the objectives reward, waits for
    /// the objective notification and ends by reporting tutorial completion to Analytics.
    /// </summary>
    private void AddShowAchievementsWindowEvents()
    {
        // Show achievements window...

        AddSingle(delegate ()
        {
            UIGroupState.allowRightPanel = false;
            UIGroupState.allowLeftPanel = false;
            UIGroupState.allowUserMapNavigation = false;
            Input_StructureMovement.SelectStructure(null);
        });

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step25", "showObjectivesMenu"));

        events.Add(new IE_Wait(0.5f));

        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
        events.Add(new IE_ShowTalkBubbleI("tutorial_16", 10f, false));
        events.Add(new IE_HideCharacter());

        // No text id is passed, so the reward flow starts without an extra bubble.
        AddCollectRewardEvents();


        events.Add(new IE_WaitForObjectiveNotification());
        
        events.Add(new IE_Wait(0.5f));
        
        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "step26", "showObjectivesMenu"));

        AddSingle(delegate ()
        {
            // Sits at the end of the section, so it runs only after the reward is claimed and the
            // objective notification has passed.
            Analytics.TrackCompletedTutorial();
        });
    }
    /// <summary>
    /// Signature accepted by AddSingle: an action run once, with no completion test.
    /// </summary>
    public delegate void SingleAction();

    /// <summary>
    /// Queues guidance, using soft arrows, towards owning targetCount finished objects of
    /// objectTypeId. Panels, navigation and selection are left open. The price is read once, at
    /// queue time, from an object created here only for that lookup.
    /// </summary>
    public void AddSoftEventsToPurchaseStructure(string objectTypeId, int targetCount)
    {
        // MaxValue marks the idle timer as unset. The first poll that reaches the build-button
        // check sees it as later than now and starts it.
        DateTime started = DateTime.MaxValue;
        
        DEObject obj = DEObjectFactory.Create(objectTypeId);
        // An unknown type id logs an error and queues nothing, not even the panel-opening step.
        if (obj == null)
        {
            DEDebug.LogError("Invalid objectTypeId: " + objectTypeId);
            return;
        }

        int structureCost = obj.spreadsheet.currencyACost;
        // The type's own build button follows the naming pattern used throughout, so "house" gives
        // house_Button.
        string buttonName = objectTypeId + "_Button";

        AddSingle(delegate ()
        {
            UIGroupState.allowLeftPanel = true;
            UIGroupState.allowRightPanel = true;
            UIGroupState.allowUserMapNavigation = true;
            UIGroupState.allowUserObjectSelection = true;
        });

        Add(delegate ()
        {
            // Counts objects with this type id. Whether they are finished is checked further down.
            bool complete = (Game.lastKnownHomeTown.CountObjectsWithId(objectTypeId) >= targetCount);

            if (!complete)
            {
                int gold;
                int silver;
                Game.lastKnownHomeTown.CalcTotalCurrency(DECurrencyType.Currency0, out gold, out silver);

                // The first value from CalcTotalCurrency is compared with the cost. With 40
                // against a cost of 50, the top-up icon gets a soft arrow unless a popup is open.
                if (gold < structureCost)
                {
                    if (Game.uiDrawCall.FindControl<UIControl_Container>("popUpWindow", true) == null)
                    {
                        IntroEvent.SoftIndicateButton("cashTopUpIcon", "tutorialArrow_Up");
                    }
                    else
                    {
                        IntroEvent.StopSoftIndicatingButton("cashTopUpIcon", "tutorialArrow_Up");
                    }
                }
                else
                {
                    IntroEvent.StopSoftIndicatingButton("cashTopUpIcon", "tutorialArrow_Up");

                    // If the type's button is visible, it is pointed at. Otherwise the timer
                    // restarts while the build button is hidden, a structure is being moved or the
                    // timer is unset. The build button gets its arrow only after more than 5 idle
                    // seconds: started at t and polled at t+6 shows it, polled at t+4 does not.
                    if (Game.uiDrawCall.FindControl<UIControl_Container>(buttonName, true) != null)
                    {
                        IntroEvent.SoftIndicateButton(buttonName, "tutorialArrow_Down");
                    }
                    else if (Game.uiDrawCall.FindControl<UIControl_Container>("buildButton", true) == null || (Input_StructureMovement.GetMovingStructures() != null && Input_StructureMovement.GetMovingStructures().Count > 0) || started > DateTime.Now)
                    {
                        started = DateTime.Now;
                        IntroEvent.StopSoftIndicatingButton("buildButton", "tutorialArrow_Right");
                    }
                    else if (DateTime.Now.Subtract(started).TotalSeconds > 5)
                    {
                        IntroEvent.SoftIndicateButton("buildButton", "tutorialArrow_Right");
                    }
                }
            }
            else
            {
                IntroEvent.StopSoftIndicatingButton("buildButton", "tutorialArrow_Right");
                IntroEvent.StopSoftIndicatingButton(buttonName, "tutorialArrow_Down");
                IntroEvent.StopSoftIndicatingButton("cashTopUpIcon", "tutorialArrow_Up");
            }

            // A count that meets the target still fails while any object of the type has level
            // below 1. With a target of 4, four houses with one at level 0 keep the step pending.
            if (complete)
            {
                // check that we don't have any buildings under construction...

                for (int i = 0; i < Game.lastKnownHomeTown.ObjectCount(); i++)
                {
                    DEObject building = Game.lastKnownHomeTown.GetObjectByIndex(i) as DEObject;
                    if (building != null && building.objectTypeId == objectTypeId && building.level < 1)
                    {
                        // This building is still under construction so we're not really done yet...
                        complete = false;
                        break;
                    }
                }
            }

            return complete;
        });
    }

    /// <summary>
    /// Queues soft guidance to fill 20 housing space and then to reach 0.5 bestDestruction on
    /// single-player level index 1. The step completes only on the second goal; the housing check
    /// only chooses which arrows show.
    /// </summary>
    public void AddBailMoreUnitsEvents()
    {
        DateTime started = DateTime.MaxValue;

        // Removes the up arrow that this method creates over the law office. Several branches
        // below use it.
        System.Action removeArrowFunc = delegate ()
        {
            UIControl_Container upArrow = Map.mapRoot.FindControl<UIControl_Container>("tutorialArrow_Up", true);
            if (upArrow != null)
            {
                upArrow.RemoveFromTree();
            }
        };

        AddSingle(delegate ()
        {
            UIGroupState.allowLeftPanel = true;
            UIGroupState.allowRightPanel = true;
            UIGroupState.allowUserMapNavigation = true;
            UIGroupState.allowUserObjectSelection = true;
        });

        Add(delegate ()
        {
            // Train units and launch a mission

            bool complete = (Game.lastKnownHomeTown.CalcHousingSpace(false, true) >= 20);

            if (!complete)
            {
                // While the DerHammer train button is on screen, the training queue is added to
                // the housing figure, but only when a law office is the first selected structure.
                // At 20 or more the arrow moves to confirm_button or finish_now_button; 16 housed
                // plus 4 queued reaches 20.
                if (Game.uiDrawCall.FindControl<UIControl_Container>("derHammer_TrainButton", true) != null)
                {
                    removeArrowFunc();
                    DEObject_LawOffice law = (Input_StructureMovement.GetSelectedStructures().Count <= 0 ? null : Input_StructureMovement.GetSelectedStructures()[0] as DEObject_LawOffice);
                    if (law != null)
                    {
                        int count = Game.lastKnownHomeTown.CalcHousingSpace(false, true) + law.trainingQueue.Size();
                        if (count >= 20)
                        {
                            IntroEvent.StopSoftIndicatingButton("derHammer_TrainButton", "tutorialArrow_Down");

                            if (Game.uiDrawCall.FindControl<UIControl_Container>("confirm_button", true) != null)
                            {
                                IntroEvent.StopSoftIndicatingButton("finish_now_button", "tutorialArrow_Down");
                                IntroEvent.SoftIndicateButton("confirm_button", "tutorialArrow_Down");
                            }
                            else
                            {
                                IntroEvent.StopSoftIndicatingButton("confirm_button", "tutorialArrow_Down");
                                IntroEvent.SoftIndicateButton("finish_now_button", "tutorialArrow_Down");
                            }
                        }
                        else
                        {
                            IntroEvent.SoftIndicateButton("derHammer_TrainButton", "tutorialArrow_Down");
                        }
                    }
                }
                else if (Game.uiDrawCall.FindControl<UIControl_Container>("popUpWindow", true) != null || started > DateTime.Now || Input_StructureMovement.GetMovingStructures().Count > 0
                    || Game.uiDrawCall.FindControl<UIControl_Container>("trainButton", true) != null)
                {
                    // A popup, a moving structure, a visible trainButton or an unset timer
                    // restarts the 5 second timer and removes the map arrow. A visible trainButton
                    // also gets a soft arrow.
                    started = DateTime.Now;

                    removeArrowFunc();

                    UIControl_Container popper = Game.uiDrawCall.FindControl<UIControl_Container>("trainButton", true);
                    if (popper != null)
                    {
                        IntroEvent.SoftIndicateButton("trainButton", "tutorialArrow_Down");
                    }
                }
                else
                {
                    // After more than 5 quiet seconds, a 200 by 200 up arrow is created on the map
                    // root. On each poll it is placed one unit left of the first law office,
                    // converted from map to UI space.
                    UIControl_Container upArrow = Map.mapRoot.FindControl<UIControl_Container>("tutorialArrow_Up", true);
                    if (upArrow == null)
                    {
                        if (DateTime.Now.Subtract(started).TotalSeconds > 5)
                        {
                            upArrow = UISystem.CreateControl<UIControl_Container>("tutorialArrow_Up");
                            upArrow.MakeInfoUnique().size = "200,200";
                            Map.mapRoot.Add<UIControl_Container>(upArrow);
                        }
                    }
                    if (upArrow != null)
                    {
                        upArrow.position = Map.MapToUI((Game.lastKnownHomeTown.RetrieveFirst<DEObject_LawOffice>().position2D + new Vector2(-1, 0)));
                    }
                }
            }
            else
            {
                // Hide pointer arrows
                removeArrowFunc();
                IntroEvent.StopSoftIndicatingButton("derHammer_TrainButton", "tutorialArrow_Down");
                IntroEvent.StopSoftIndicatingButton("finish_now_button", "tutorialArrow_Down");
            }

            // Reads level index 1 here, whereas AutoInit's first-raid check reads index 0.
            bool got_stars = Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[1].bestDestruction >= 0.5f;

            if (complete)
            {
                // With housing full and the mark not yet reached, steers to the raid. sps_map
                // scrolling is stopped and arrows lead from raidButton to tutorialArrow1Place to
                // singlePlayerAttackButton, the last only when lastSelectedLevelIndex is 1. A
                // transitionScreen removes both mission arrows.
                if (!got_stars)
                {
                    if (Game.uiDrawCall.FindControl<UIControl_ScrollPane>("sps_map", true) != null)
                    {
                        Game.uiDrawCall.FindControl<UIControl_ScrollPane>("sps_map", true).scrollPaneState.allowedMovement = UIAxis.invalid;
                    }

                    if (Game.uiDrawCall.FindControl<UIControl_Container>("transitionScreen", true) != null)
                    {
                        IntroEvent.StopSoftIndicatingButton("tutorialArrow1Place", "tutorialArrow_Down");
                        IntroEvent.StopSoftIndicatingButton("singlePlayerAttackButton", "tutorialArrow_Left");
                    }
                    else if (Game.uiDrawCall.FindControl<UIControl_Container>("tutorialArrow1Place", true) != null)
                    {
                        IntroEvent.StopSoftIndicatingButton("raidButton", "tutorialArrow_Left");

                        bool missionSelectVisible = (Game.uiDrawCall.FindControl<UIControl_Container>("singlePlayerAttackButton", true) != null);
                        if (missionSelectVisible)
                        {
                            IntroEvent.StopSoftIndicatingButton("tutorialArrow1Place", "tutorialArrow_Down");
                            if (UIHandler_SinglePlayerCity.lastSelectedLevelIndex == 1)
                            {
                                IntroEvent.SoftIndicateButton("singlePlayerAttackButton", "tutorialArrow_Left");
                            }
                        }
                        else
                        {
                            IntroEvent.SoftIndicateButton("tutorialArrow1Place", "tutorialArrow_Down");
                        }
                    }
                    else
                    {
                        IntroEvent.SoftIndicateButton("raidButton", "tutorialArrow_Left");
                    }
                }
                else
                {
                    IntroEvent.StopSoftIndicatingButton("raidButton", "tutorialArrow_Left");
                }
            }

            // Only the destruction mark ends this step.
            return got_stars;
        });
    }


    ///////////////////////////////////////

    public override void OnRemove()
    {
        // After this, Update returns false and Add logs an error instead of appending.
        base.OnRemove();
        this.events = null;
        CleanUp();
    }

    void CleanUp()
    {
        // Hides the character overlay and calls UIGroupState.Reset, so the flags the steps toggled
        // do not stay set after the handler is gone.
        IntroEvent.HideCharacterOverlay();
        UIGroupState.Reset();
    }

    /// <summary>
    /// Advances at most one step per call: the head event is polled and dropped when it returns
    /// true. Returns true while steps remain, and false when the queue is empty or null.
    /// </summary>
    public override bool Update()
    {
        if (events != null && events.Count > 0)
        {
            if (events[0].Update())
            {
                events.RemoveAt(0);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Queues three steps. It locks map navigation, sets the camera to the initial value at (27.6,
    /// 21.7) with duration 0, then moves to the final value at the same point over zoomInSeconds.
    /// Only the second camera step receives allowCameraBreak. The defaults go from 40 to 23.
    /// </summary>
    void AddCameraZoomEvents(float zoomInSeconds, bool allowCameraBreak, float initial = 40f, float final = 23f)
    {
        events.Add(new IE_Delegate(delegate ()
        {
            UIGroupState.allowUserMapNavigation = false;
            return true;
        }));

        events.Add(new IE_Camera(initial, new Vector2(27.6f, 21.7f), 0, true, false)); // Camera set position
        events.Add(new IE_Camera(final, new Vector2(27.6f, 21.7f), zoomInSeconds, true, allowCameraBreak));
           
    }

    /// <summary>
    /// Used when nothing else is queued: zooms from 23 to 15 over 8 seconds, with camera break
    /// allowed.
    /// </summary>
    void AddInitialCameraZoomEvents()
    {
        AddCameraZoomEvents(8f, true, 23f, 15f);
    }

    /// <summary>
    /// Gives each unit other than a van that has no house, and is not in Jail or Bail, the first
    /// house in the town, and sets it to Replenish. Units that already have a house are left alone,
    /// so repeated calls only touch new arrivals.
    /// </summary>
    private void AssignHouseToAllUnjailedUnits()
    {
        for (int i = 0; i < Game.lastKnownHomeTown.UnitCount(); i++)
        {
            DEObject_Unit unit = Game.lastKnownHomeTown.GetUnitByIndex(i);
            if (unit != null && (unit is DEObject_Vehicle_Van) == false)
            {
                if (unit.house == null && unit.stateMachine.currentStateId != DEUnitState.Jail && unit.stateMachine.currentStateId != DEUnitState.Bail)
                {
                    unit.house = Game.lastKnownHomeTown.RetrieveFirst<DEObject_House>();
                    unit.SetState(DEUnitState.Replenish);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first selected structure when it is a T. Otherwise it selects the first T in the
    /// town, forces the Selected state and reads the selection again. Returns null when the town
    /// has none, so callers treat null as not ready and return false.
    /// </summary>
    private T EnsureBuildingIsSelected<T>() where T : DEObject_Structure
    {
        T bld = (Input_StructureMovement.GetSelectedStructures().Count <= 0 ? null : Input_StructureMovement.GetSelectedStructures()[0] as T);
        if (bld == null)
        {
            Input_StructureMovement.SelectStructure(Game.lastKnownHomeTown.RetrieveFirst<T>());
            Input_StructureMovement.ForceState(Input_StructureMovement.State.Selected);
            bld = (Input_StructureMovement.GetSelectedStructures().Count <= 0 ? null : Input_StructureMovement.GetSelectedStructures()[0] as T);
        }
        return bld;
    }

    /// <summary>
    /// Queues one step that closes both panels, player info, map navigation and objective
    /// notifications at the start of a section. The later steps reopen only what they need.
    /// </summary>
    void AddPrepareTutorialUIEvent()
    {
        events.Add(new IE_Delegate(delegate ()
        {
            UIGroupState.allowLeftPanel = false;
            UIGroupState.allowRightPanel = false;
            UIGroupState.allowPlayerInfo = false;
            UIGroupState.allowUserMapNavigation = false;
            UIGroupState.allowObjectivesNotification = false;

            return true;
        }));
    }

    /// <summary>
    /// Wraps a polled delegate as a step. A null action or a cleared queue logs an error and adds
    /// nothing.
    /// </summary>
    private void Add(IE_Delegate.Action action)
    {
        if (action != null && events != null)
        {
            events.Add(new IE_Delegate(action));
        }
        else
        {
            DEDebug.LogError("Null pointer");
        }
    }

    /// <summary>
    /// Wraps a void action in a delegate that runs it and returns true, so the step completes on
    /// its first poll. A null action adds nothing.
    /// </summary>
    private void AddSingle(SingleAction action)
    {
        if (action != null)
        {
            events.Add(new IE_Delegate(delegate ()
            {
                action();
                return true;
            }));
        }
    }

    // This function is a helper for any time we're initing this tutorial outside
    // this class...
    public static void AutoInitSinglePlayerMission(DEGameState world)
    {
        // Adds a fresh handler to the map root. The mission tutorial is queued only on the first
        // level while level index 0 has a bestDestruction below 1.0; otherwise only a 1 second
        // zoom is queued.
        UIHandler_TutorialController tutorial = Map.mapRoot.AddHandler<UIHandler_TutorialController>();

        // Set camera
        if (world.worldId == DESinglePlayerLevelInfo.firstLevelId && Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[0].bestDestruction < 1.0f)
        {
            tutorial.AddSinglePlayerTutorialMissionEvents();
        }
        else
        {
            tutorial.AddCameraZoomEvents(1f, true);
        }
    }

    /// <summary>
    /// Queued when henchmanId is -2 and at least one henchman is unlocked. Introduces henchmen and
    /// waits for one to be hired from the mansion. It then points at the soldier train button in
    /// the law office and tells the game screen the henchman tutorial is complete.
    /// </summary>
    private void AddHenchmenEvents()
    {
        events.Add(new IE_Wait(0.1f));

        AddPrepareTutorialUIEvent();


        //----------------------------------------------------------------------------
        // Zoom camera in
        AddCameraZoomEvents(4f, false);

        events.Add(new IE_Wait(1f));

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "steph_1", "steph_1"));

        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
        events.Add(new IE_Delegate(delegate ()
        {
            AudioManager.Play("henchman_unlocked");
            return true;
        }));

        events.Add(new IE_ShowTalkBubbleI("tutorial_henchmen_0", 10f, false));

        events.Add(new IE_ShowTalkBubbleI("tutorial_henchmen_1", 10f, false));

        events.Add(new IE_ShowTalkBubbleI("tutorial_henchmen_2", 10f, false));

        events.Add(new IE_HideCharacter());


        
        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "steph_2", "steph_2"));
        // Show mansion
        events.Add(new IE_Camera_FocusOnBuilding(() => { return Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>(); }));

        // Show speech bubble about Jones
        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
        
        events.Add(new IE_ShowTalkBubbleI("tutorial_henchmen_3", 10f, false));
         
        events.Add(new IE_HideCharacter());

        // Passed to the info-button scan on every poll of the hire step, so the scan stops once it
        // has disabled buttons.
        bool disabledHenchmenButton = false;
        
        
        // Keeps the mansion selected and points at henchmenButton. The arrow moves from the jones
        // name button to hire_henchman_button once that control exists. Completes once the town
        // has a henchman.
        Add(delegate ()
        {
            DEObject_Mansion mansion = EnsureBuildingIsSelected<DEObject_Mansion>();
            DisableInfoButtonsRecursively(Game.uiDrawCall, ref disabledHenchmenButton);

            if (mansion != null)
            {
                IntroEvent.IndicateButton("henchmenButton", "tutorialArrow_Down");
            }

            // Point at the henchman's name until the hire button is visible
            if (Game.uiDrawCall.FindControl<UIControl>("hire_henchman_button", true) == null)
            {
                IntroEvent.IndicateButton("henchman_inspector_jones_name_button", "tutorialArrow_Down");
            }
            else
            {
                IntroEvent.StopIndicatingButton("henchman_inspector_jones_name_button", "tutorialArrow_Down");
                IntroEvent.IndicateButton("hire_henchman_button", "tutorialArrow_Up");
            }

            // Has user requested this henchman?
            if (Game.lastKnownHomeTown.henchman != null)
            {
                return true;
            }

            return false;

        });


        events.Add(new IE_Wait(1f));
        events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
        events.Add(new IE_ShowTalkBubbleI("tutorial_henchmen_4", 10f, false));
        events.Add(new IE_HideCharacter());

        // Show law office and train units
        events.Add(new IE_Camera_FocusOnBuilding(() => { return Game.lastKnownHomeTown.RetrieveFirst<DEObject_LawOffice>(); }));

        bool disabledInfoButtons = false;

        // Completes when IndicateButton on soldier_TrainButton returns true while the law office
        // is selected and not upgrading.
        Add(delegate ()
        {
            DEObject_LawOffice law = EnsureBuildingIsSelected<DEObject_LawOffice>();
            DisableInfoButtonsRecursively(Game.uiDrawCall, ref disabledInfoButtons);

            if (law != null)
            {
                if (!law.upgrading)
                {
                    IntroEvent.IndicateButton("trainButton", "tutorialArrow_Down");


                    if (IntroEvent.IndicateButton("soldier_TrainButton", "tutorialArrow_Down"))
                    {
                        return true;
                    }
                }
            }
           

            return false;
        });


        // The 4 second wait leaves the soldier arrow visible before the next step stops it.
        events.Add(new IE_Wait(4f));

        Add(delegate ()
        {
                return IntroEvent.StopIndicatingButton("soldier_TrainButton", "tutorialArrow_Down");
        });


        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "steph_3", "steph_3"));
        events.Add(new IE_Wait(0.1f));

        // Sends a hire_henchman message with henchmanTutorialComplete set, closes all popups and
        // resets UIGroupState, which ends every restriction this section set.
        Add(delegate ()
        {
            // send messagefunc, to let game screen know that the henchman is not longer unlockable.
            DEObjectData messageParams = new DEObjectData();
            messageParams.SetString("id", "hire_henchman");
            messageParams.SetBool("henchmanTutorialComplete", true);

            GameScreen_Town_Home.sendMessageFunc(messageParams, false);

            PopupWindows.CloseAllPopUpWindows();
            UIGroupState.Reset();
            return true;
        });

        events.Add(new IE_AnalyticsFunnelEvent("tutorial", "steph_4", "steph_4"));
    }

    /// <summary>
    /// Visits every control under Game.uiDrawCall. Each container with id info_button has its first
    /// button disabled and its first label blanked. alreadyDisabled becomes true only when at least
    /// one was found, so repeated polls keep scanning until the buttons appear and then stop.
    /// </summary>
    public static void DisableInfoButtonsRecursively(UIControl_Container container, ref bool alreadyDisabled)
    {
        if(!alreadyDisabled)
        {
            int count = 0;
            Game.uiDrawCall.Accept(delegate (UIControl c, int depth)
            {
                if (c.id == "info_button")
                {
                    if (c is UIControl_Container)
                    {
                        (c as UIControl_Container).FindControl<UIControl_Button>(true).enabled = false;
                        (c as UIControl_Container).FindControl<UIControl_Label>(true).text = string.Empty;
                        count++;
                    }
                }

                return VisitResult.AcceptDescendants;
            });

            if (count > 0)
            {
                alreadyDisabled = true;
            }
        }
    }

    /// <summary>
    /// Entry point. It always adds a handler to the map root and always leaves at least one step
    /// queued, falling back to the initial zoom.
    /// </summary>
    public static void AutoInit(DEGameState world)
    {
        UIHandler_TutorialController tutorial = Map.mapRoot.AddHandler<UIHandler_TutorialController>();

        //allow the user to disable tutorials using a player preference setting 
        if (PlayerPrefs.GetInt("disableTutorials") != 1)
        {
            // Tutorial sections are queued only for world id 2 or ids above 14 that are not
            // single-player levels.
            if (world.worldId == 2 || world.worldId > 14)
            {
                if (DESinglePlayerLevelInfo.IsSinglePlayerLevel(world.worldId) == false)
                {
                    // Sections are appended in play order, and each is added only when the town
                    // has not met its goal. A returning player therefore resumes at the first
                    // unmet section.
                    if (world.RetrieveFirst<DEObject_LawOffice>() == null)
                    {
                        tutorial.AddPart1Events();
                    }

                    // The unit and raid sections are added together, keyed on level index 0 never
                    // reaching a bestDestruction of 1.0.
                    if (Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[0].bestDestruction < 1.0f)
                    {
                        tutorial.AddBailUnitsEvents();
                        tutorial.AddFirstRaidEvents();
                    }

                    if (Game.lastKnownHomeTown.RetrieveFirst<DEObject_Mansion>().level <= 1)
                    {
                        tutorial.AddUpgradeMansionEvents();
                    }

                    if (!Game.lastKnownHomeTown.HasObjectsOfType<DEObject_Shop>())
                    {
                        tutorial.AddBuildStoreEvents();
                    }

                    // The building, cannon and cop raid sections are added together when no cannon
                    // exists. The hutch section is added first only when fewer than two hutches
                    // are present.
                    if (!Game.lastKnownHomeTown.HasObjectsOfType<DEObject_Cannon>())
                    {
                        if (Game.lastKnownHomeTown.CountObjectsOfType<DEObject_Hutch>() < 2) // need 2 hutches to place the cannon
                        {
                            tutorial.AddBuildBuildingCoEvents();
                        }
                        tutorial.AddBuildCannonEvents();
                        tutorial.AddCopRaidEvents();
                    }

                    // Name and achievements are added together when the name is null or under two
                    // characters.
                    string name = Game.lastKnownHomeTown.playerName;
                    if (name == null || name.Length < 2)
                    {
                        tutorial.AddInputNameEvents();
                        tutorial.AddShowAchievementsWindowEvents();
                    }

                    // Henchman events run before cash top-up and house building

                    if (Game.lastKnownHomeTown.henchmanId == -2 && DEHenchmen.CountUnlocked(Game.lastKnownHomeTown) > 0)
                    {
                        tutorial.AddHenchmenEvents();
                    }

                    if (Game.lastKnownHomeTown.CountObjectsOfType<DEObject_Shop>() < 2)
                    {
                        // The initial zoom is added only if the queue is still empty at this
                        // point, so it plays once before the first soft section and never between
                        // sections.
                        if (tutorial.events.Count == 0)
                        {
                            tutorial.AddInitialCameraZoomEvents();
                        }
                        tutorial.AddSoftEventsToPurchaseStructure("extractorSilver", 2);
                    }

                    if (Game.lastKnownHomeTown.CountObjectsOfType<DEObject_House>() < 4)
                    {
                        if (tutorial.events.Count == 0)
                        {
                            tutorial.AddInitialCameraZoomEvents();
                        }
                        tutorial.AddSoftEventsToPurchaseStructure("house", 4);
                    }

                    if (Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[1].bestDestruction < 0.5f)
                    {
                        if (tutorial.events.Count == 0)
                        {
                            tutorial.AddInitialCameraZoomEvents();
                        }
                        tutorial.AddBailMoreUnitsEvents();
                    }
                }
            }
        }

        // Covers every path that queued nothing, including disabled tutorials and other worlds, so
        // the handler always has the zoom to run.
        if (tutorial.events.Count == 0)
        {
            tutorial.AddInitialCameraZoomEvents();
        }
    }
}
