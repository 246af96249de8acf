/*
 * Runs the game's scripted intro battle as a queue of IntroEvent steps on top of the regular
 * attack screen. StartIntro asks the loading screen for the intro data and switches to this
 * screen. OnActivate then builds the defending and attacking worlds from the loaded data, trims
 * the unit bar to snipers and the deployer van, resets the battle counters and fills the queue
 * through InitIntroEvents. Update drives only the head of the queue and drops it once its Update
 * returns true, so steps run strictly one after another; when the queue is empty the player is
 * sent to the home town screen. The four InitIntroEvents_Part methods append camera moves,
 * dialogue, pauses and delegate steps in story order, and those delegates share the screen's
 * world, UI groups and selection state with the helper methods that kill or heal units.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class GameScreen_Town_Battle_Attack_Intro : GameScreen_Town_Battle_Attack
{
    /// <summary>
    /// Pending intro steps in execution order. Only index 0 is ever updated, and it is removed when
    /// its Update reports completion. InitIntroEvents rebuilds the list from scratch on each
    /// activation.
    /// </summary>
    private List<IntroEvent> events;
    #region Properties
    /// <summary>
    /// Fixed at false for the intro screen; OnActivate also pins _currentCycle to 0.
    /// </summary>
    protected override bool incrementCurrentCycle
    {
      get
      {
        return false;
      }
    }
    #endregion
    #region Methods
    /// <summary>
    /// Entry point for the intro. The request carries the "load_intro" action to the loading
    /// screen, whose loaded data must contain the targetWorld and attackerWorld entries that
    /// OnActivate reads. The next button is switched off before the screen change.
    /// </summary>
    public static void StartIntro()
    {
      DEServerRequest request = new DEServerRequest();
      request.SetString("action", "load_intro");
      GameScreen_Town_Battle_Attack.displayNextButton = false;
      GameScreen_Load.Go(GameScreenId.Town_Intro, request);
    }
    /// <summary>
    /// Builds the battle from GameScreen_Load.loadedData, and the order matters. battleMode is
    /// cleared in the stored targetWorld before the world is built from it. The attacker has its
    /// add/remove lists processed before the available-unit list is derived from it. The message
    /// queue is set to null so no messages from an earlier screen carry over.
    /// </summary>
    public override void OnActivate(){
      this.DefaultActivation();
      GameScreen_Town_Battle_Attack.messageQueue = null;
      DEObjectData targetWorldData = GameScreen_Load.loadedData.GetData("targetWorld");
      // The world starts outside battle mode; Part3 and Part4 switch it on only after the player's
      // units are placed.
      targetWorldData.SetBool("battleMode", false);
      GameScreen_Load.loadedData.SetData("targetWorld", targetWorldData);
      world = DEGameState.FromData(GameScreen_Load.loadedData.GetData("targetWorld"));
      attackerWorld = DEGameState.FromData(GameScreen_Load.loadedData.GetData("attackerWorld"));
      if (attackerWorld == null)
        UnityEngine.Debug.LogError("Invalid attackerWorld");
      attackerWorld.ProcessAddAndRemoveLists();
      world.attacker = attackerWorld;
      _availableUnits = DEObjectQuantity.MakeAvailableUnitsList(attackerWorld, true);
      // Only unit types whose key contains "sniper" or "forcesdeployer" stay available, so a key
      // "sniper" is kept and any other type is dropped. Keys are gathered first and removed
      // afterwards, because removing inside the foreach would change the collection while it is
      // being enumerated.
      List<string> unitTypesToRemove = new List<string>();
      foreach (KeyValuePair<string, DEObjectQuantity> unitEntry in availableUnits)
      {
        if (!unitEntry.Key.Contains("sniper") && !unitEntry.Key.Contains("forcesdeployer"))
          unitTypesToRemove.Add(unitEntry.Key);
      }
      for (int index = 0; index < unitTypesToRemove.Count; ++index)
        availableUnits.Remove(unitTypesToRemove[index]);
      // Battle bookkeeping from the attack screen is reset so the intro starts at cycle 0, with no
      // battle started or ended, no command sent for any cycle (-1) and no commands counted.
      battleEndedStateSet = false;
      uiGroupManager.Add(new UIGroup_BattleEndButton());
      _currentCycle = 0;
      battleStarted = false;
      sentBattleEndedMessage = false;
      timeToStartBattle = 9999999f;
      lastCycleCommandSent = -1;
      commandsIssuedInCurrentCyle = 0;
      // Deployment is allowed only inside a circle of radius 3 around (35, 43). For example, (36,
      // 44) gives a squared distance of 2 and is accepted, while (38, 43) gives exactly 9 and is
      // rejected because the test is strict.
      world.customDeploymentFunc = (Vector2 pos) => (pos - new Vector2(35f, 43f)).sqrMagnitude < 9f;
      this.CreateDeployableAreaControl();
      // Because the queue is rebuilt here, every activation restarts the intro from its first
      // step.
      this.InitIntroEvents();
      UIControl fadeIn = UISystem.CreateControl("intro_screenfade_in");
      Game.uiDrawCall.Add(fadeIn, true, -1);
      Analytics.LogScreen("Intro");
    }
    /// <summary>
    /// While the exit-game popup is open, the whole frame is skipped, including the base battle
    /// update and the event queue, so the intro stays frozen behind the popup. Otherwise the base
    /// update runs first, then at most one event step, then the escape-key check.
    /// </summary>
    public override void Update(){
      if (Game.uiDrawCall.FindControl<UIControl_Container>("exitGamePopUp", true) != null)
        return;
      base.Update();
      // An empty or missing queue means the intro is over, and the player is sent to the home
      // screen; this check repeats on every frame the screen stays active.
      if (this.events != null && this.events.Count > 0)
      {
        if (this.events[0].Update())
          this.events.RemoveAt(0);
      }
      else
        GameScreen_Town_Home.GoTo();
      this.CheckEscapeKeyPressed();
    }
    /// <summary>
    /// Undoes global changes the intro makes that would outlive the screen. Map navigation input is
    /// re-enabled, any character overlay is hidden and the pause flag is cleared, all before the
    /// base teardown runs.
    /// </summary>
    public override void OnDeactivate(){
      Input_MapNavigation.enabled = true;
      IntroEvent.HideCharacterOverlay();
      gamePaused = false;
      base.OnDeactivate();
    }
    /// <summary>
    /// Sets hitPoints to 0 for every unit that has the friendly flag, is still alive and is not a
    /// soldier. A unit standing on a prison tile is spared. A unit whose position maps to an
    /// invalid tile index is killed without the prison check, because the navigation grid is only
    /// read for valid indices.
    /// </summary>
    private void KillAllGroundEnemies(){
      for (int unitIndex = 0; unitIndex < world.UnitCount(); ++unitIndex)
      {
        DEObject_Unit unitByIndex = world.GetUnitByIndex(unitIndex);
        if (unitByIndex != null && unitByIndex.friendly && (unitByIndex.hitPoints > 0f && !(unitByIndex is DEObject_Unit_Soldier)))
        {
          int tileIndex = Map.PositionToTileIndex(unitByIndex.position2D);
          if (!Map.IsValidTileIndex(tileIndex) || !(world.navigationGrid[tileIndex] is DEObject_Prison))
            unitByIndex.hitPoints = 0;
        }
      }
    }
    /// <summary>
    /// Sets hitPoints to 0 for each sniper that still has hit points; dead snipers are left
    /// untouched.
    /// </summary>
    private void KillAllSnipers(){
      for (int index = 0; index < world.UnitCount(); ++index)
      {
        DEObject_Unit unitByIndex = world.GetUnitByIndex(index);
        if (unitByIndex is DEObject_Unit_Sniper && unitByIndex.hitPoints > 0f)
          unitByIndex.hitPoints = 0;
      }
    }
    /// <summary>
    /// Opening cutscene. The player gets no control while the title card plays, a cop car chases
    /// the deployer van across the map, and both vehicles are removed as the dialogue ends. Later
    /// steps find these vehicles only through RetrieveFirst, so each lookup takes the first van or
    /// cop car in the world to be the one spawned here.
    /// </summary>
    private void InitIntroEvents_Part1(){
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step1", "Start"));
      this.events.Add(new IE_Wait(0.05f));
      this.events.Add(new IE_Delegate(() =>
      {
        UIGroupState.allowUserMapNavigation = false;
        UIGroupState.allowUserObjectSelection = false;
        Map.zoomToTiles = 29.81f;
        Map.SetCameraWorldPos(new Vector2(23.9f, 48f));
        Game.uiDrawCall.FindControl<UIControl_Container>("battle_end_button", true).visible = false;
        AudioManager.StopAll();
        AudioManager.Play("music_home");
        // The handler adds a fixed 0.01666667 per call, so it counts calls rather than real time.
        // At one call per frame and 60 frames per second, the title stays for about 3 seconds (181
        // calls); then a 4-second fade-out is attached and the handler returns false.
        float timer = 0f;
        Game.uiDrawCall.CreateAndAddControl("once_upon_a_time", true).AddHandler(owner =>
        {
          timer += 0.01666667f;
          if ((double) timer > 3.0)
          {
            owner.AddHandler<UIHandler_FadeOutSubtreeAndDie>().totalTime = 4f;
            return false;
          }
          return true;
        }, null, null);
        return true;
      }, -1f));
      this.events.Add(new IE_Camera(19f, new Vector2(10.5f, 31.5f), 16f, true, false));
      this.events.Add(new IE_Delegate(() =>
      {
        AudioManager.Play("music_battle");
        return true;
      }, -1f));
      this.events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
      this.events.Add(new IE_Delegate(() =>
      {
        AudioManager.Play("cop_siren_intro");
        return true;
      }, -1f));
      this.events.Add(new IE_ShowTalkBubbleI("intro_text_0", 4f, false));
      this.events.Add(new IE_HideCharacter());
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step2", "Cop Siren Start"));
      // Captured by three closures: it is the van's first target, later the cop car's target, and
      // the point the cop car must reach before it turns away.
      Vector2 vanFirstWaypoint = new Vector2(9.5f, 35.5f);
      this.events.Add(new IE_Delegate(() =>
      {
        // Spawns a cop car from the first mansion and a friendly level 1 deployer van 2 units
        // further along x. Each is sent toward its own target through its Pursue_Position state;
        // the target is written into the state object before that state is entered.
        DEObject_Vehicle_CopCar copCar = world.RetrieveFirst<DEObject_Mansion>().DeployCopCar(1, new Vector2(4.5f, 4.5f));
        DEObject_Vehicle_Van deployerVan = DEObjectFactory.Create<DEObject_Vehicle_Van>("forcesdeployer");
        deployerVan.level = 1;
        deployerVan.friendly = true;
        deployerVan.SetPosition(new Vector2(6.5f, 4.5f));
        world.AddObject(deployerVan);
        (deployerVan.stateMachine.GetState(StateId.Pursue_Position) as UnitState_Vehicle_PursuePosition).targetPosition = vanFirstWaypoint;
        deployerVan.SetState(StateId.Pursue_Position);
        (copCar.stateMachine.GetState(StateId.Pursue_Position) as UnitState_Vehicle_PursuePosition).targetPosition = new Vector2(24.5f, 40.5f);
        copCar.SetState(StateId.Pursue_Position);
        // The per-frame handler only advances its timer while a van exists. After 7.0 has
        // accumulated (about 421 calls at 0.01666667 each), it plays the nitro sound, attaches an
        // effect driven by FollowVan to the van and multiplies the van's pursue speed by 1.5, then
        // returns false.
        float timer = 0f;
        Game.uiDrawCall.AddHandler(new UIControlHandler_Delegate(owner =>
        {
          DEObject_Unit van = world.RetrieveFirst<DEObject_Vehicle_Van>();
          if (van != null)
          {
            timer += 0.01666667f;
            if ((double) timer > 7.0)
            {
              AudioManager.Play("intro_van_nitro");
              GameObject gameObject = RenderObjectManager.Create3DEffect("Effects/IntroVanNitro", van.position3D);
              gameObject.AddComponent<FollowVan>().van = van as DEObject_Vehicle_Van;
              (van.stateMachine.GetState(StateId.Pursue_Position) as UnitState_Vehicle_PursuePosition).speedMultiplier = 1.5f;
              return false;
            }
          }
          return true;
        }, null, null));
        return true;
      }, -1f));
      // IE_TrackVan sits between the van's movement orders, so the next order is issued only after
      // this tracking step completes.
      this.events.Add(new IE_TrackVan());
      this.events.Add(new IE_Delegate(() =>
      {
        // Second leg of the chase. The van is redirected to (9.9, 33.9) with an offroad effect at
        // its current position, and the cop car is sent to the point the van has just left.
        DEObject_Unit van = world.RetrieveFirst<DEObject_Vehicle_Van>();
        DEObject_Vehicle_CopCar copCar = world.RetrieveFirst<DEObject_Vehicle_CopCar>();
        (van.stateMachine.GetState(StateId.Pursue_Position) as UnitState_Vehicle_PursuePosition).targetPosition = new Vector2(9.9f, 33.9f);
        van.SetState(StateId.Pursue_Position);
        RenderObjectManager.CreatePrefabEffect("Effects/VehicleMoveOffroad", (Vector3) van.position2D, 2f);
        (copCar.stateMachine.GetState(StateId.Pursue_Position) as UnitState_Vehicle_PursuePosition).targetPosition = vanFirstWaypoint;
        copCar.SetState(StateId.Pursue_Position);
        return true;
      }, -1f));
      this.events.Add(new IE_TrackVan());
      // Writes 100000 into the timer of the van's Idle state and plays the brake sound in the same
      // step.
      this.events.Add(new IE_Delegate(() =>
      {
        (world.RetrieveFirst<DEObject_Vehicle_Van>().stateMachine.GetState(StateId.Idle) as UnitState_Vehicle_Idle).timer = 100000f;
        AudioManager.Play("intro_van_break");
        return true;
      }, -1f));
      // Keeps returning false while the cop car is farther than about 0.71 units from
      // vanFirstWaypoint (squared distance above 0.5). Once it is close enough, it is sent on to
      // (2.5, 9.5).
      this.events.Add(new IE_Delegate(() =>
      {
        DEObject_Vehicle_CopCar copCar = world.RetrieveFirst<DEObject_Vehicle_CopCar>();
        if ((double) (copCar.position2D - vanFirstWaypoint).sqrMagnitude > 0.5)
          return false;
        (copCar.stateMachine.GetState(StateId.Pursue_Position) as UnitState_Vehicle_PursuePosition).targetPosition = new Vector2(2.5f, 9.5f);
        copCar.SetState(StateId.Pursue_Position);
        return true;
      }, -1f));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step3", "Van Stopped"));
      this.events.Add(new IE_Wait(4.5f));
      this.events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Bottom));
      this.events.Add(new IE_ShowTalkBubbleI("intro_text_1", 5f, false));
      // The cop car is removed between the two talk bubbles, after the first line of dialogue has
      // played.
      this.events.Add(new IE_Delegate(() =>
      {
        world.RetrieveFirst<DEObject_Vehicle_CopCar>().RemoveFromWorld();
        return true;
      }, -1f));
      this.events.Add(new IE_ShowTalkBubbleI("intro_text_2", 5f, false));
      this.events.Add(new IE_HideCharacter());
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step4", "We Lost Tail!"));
      // After this camera move the van is removed as well, so neither cutscene vehicle remains on
      // the map for Part2.
      this.events.Add(new IE_Camera(8.35f, new Vector2(26.6f, 20.3f), 1.5f, 15.5f, true, false));
      this.events.Add(new IE_Delegate(() =>
      {
        world.RetrieveFirst<DEObject_Vehicle_Van>().RemoveFromWorld();
        return true;
      }, -1f));
      this.events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Bottom));
      this.events.Add(new IE_ShowTalkBubbleI("intro_text_3", 5f, false));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step5", "Intro Text 3"));
      this.events.Add(new IE_HideCharacter());
    }
    /// <summary>
    /// Camera tour. The first delegate snaps zoom and position to the values passed to Part1's last
    /// camera step (8.35 at (26.6, 20.3)), so the part starts from a known view. The camera then
    /// pans between dialogue lines and ends on zoom 11.75 over (34.8, 38.7).
    /// </summary>
    private void InitIntroEvents_Part2(){
      this.events.Add(new IE_Delegate(() =>
      {
        AudioManager.Play("music_battle");
        Map.zoomToTiles = 8.35f;
        Map.SetCameraWorldPos(new Vector2(26.6f, 20.3f));
        return true;
      }, -1f));
      this.events.Add(new IE_Wait(0.5f));
      this.events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Bottom));
      this.events.Add(new IE_ShowTalkBubble("intro_text_4"));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step6", "Intro Text 4"));
      this.events.Add(new IE_Wait(0.5f));
      this.events.Add(new IE_Camera(9.56f, new Vector2(29f, 33f), 3f, 15.8f, true, false));
      this.events.Add(new IE_ShowTalkBubbleI("intro_text_5", 5f, false));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step7", "Intro Text 5"));
      this.events.Add(new IE_HideCharacter());
      this.events.Add(new IE_Wait(0.25f));
      this.events.Add(new IE_Camera(11.75f, new Vector2(34.8f, 38.7f), 0.4f, false, false));
      this.events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
      this.events.Add(new IE_ShowTalkBubbleI("intro_text_6", 5f, false));
      this.events.Add(new IE_HideCharacter());
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step8", "Ended Part Intro 2"));
    }
    /// <summary>
    /// Sniper tutorial. The game is paused and the view is snapped to the values of Part2's last
    /// camera step. The battle UI is added, and the player is walked through selecting the sniper
    /// button and deploying snipers. The battle then runs until few friendly units remain, the
    /// defence is switched back on against the snipers, and the part ends with every sniper dead.
    /// </summary>
    private void InitIntroEvents_Part3(){
      this.events.Add(new IE_PauseGame());
      this.events.Add(new IE_Delegate(() =>
      {
        UIGroupState.allowUserMapNavigation = false;
        UIGroupState.allowUserObjectSelection = false;
        Game.uiDrawCall.FindControl<UIControl_Container>("battle_end_button", true).visible = false;
        Map.zoomToTiles = 11.75f;
        Map.SetCameraWorldPos(new Vector2(34.8f, 38.7f));
        return true;
      }, -1f));
      this.events.Add(new IE_Delegate(() =>
      {
        uiGroupManager.Add(new UIGroup_UserMessages());
        uiGroupManager.Add(new UIGroup_BattleUnitsPanel());
        return true;
      }, -1f));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step9", "Select Sniper Button"));
      // Repeats until IndicateButton reports success for the down arrow on the sniper bar.
      this.events.Add(new IE_Delegate(() =>
      {
        if (IntroEvent.IndicateButton("sniper_unitSelectionBar", "tutorialArrow_Down", 1))
          return true;
        return false;
      }, -1f));
      // Waits until the head of the selected-unit stack is a sniper; only then is the confirmation
      // message reported.
      this.events.Add(new IE_Delegate(() =>
      {
        GameScreen_Town_Battle_Attack currentScreen = Game.currentScreen as GameScreen_Town_Battle_Attack;
        if (currentScreen.selectedUnitType != null && currentScreen.selectedUnitType.Peek() != null && currentScreen.selectedUnitType.Peek().objectTypeId == "sniper")
        {
          UserMessages.ReportId("intro_text_6a");
          return true;
        }
        return false;
      }, -1f));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step10", "Selected Sniper Button"));
      // Both unit buttons are disabled once the sniper is chosen, so the selection cannot change
      // during deployment. The step then waits for StopIndicatingButton to return true.
      this.events.Add(new IE_Delegate(() =>
      {
        Game.uiDrawCall.FindControl<UIControl_Container>("forcesdeployer_unitSelectionBar", true).FindControl<UIControl_Button>(true).enabled = false;
        Game.uiDrawCall.FindControl<UIControl_Container>("sniper_unitSelectionBar", true).FindControl<UIControl_Button>(true).enabled = false;
        return IntroEvent.StopIndicatingButton("sniper_unitSelectionBar", "tutorialArrow_Down", 1, false);
      }, -1f));
      // Deployment step, polled while the game is paused. Each pass counts snipers, gives any
      // sniper without a render object two updates and then a render object, stops snipers from
      // falling back to a structure while pursuing, and force-disables every shooting defence.
      // With 2 snipers placed and 3 still in the selection, it shows the hand and returns false.
      // With 4 placed, or none left to place, it removes the hand and finishes.
      this.events.Add(new IE_Delegate(() =>
      {
        GameScreen_Town_Battle_Attack currentScreen = Game.currentScreen as GameScreen_Town_Battle_Attack;
        int sniperCount = 0;
        int objectIndex;
        for (objectIndex = 0; objectIndex < world.ObjectCount(); ++objectIndex)
        {
          DEObject_Unit_Sniper sniper = world.GetObjectByIndex(objectIndex) as DEObject_Unit_Sniper;
          if (sniper != null)
          {
            ++sniperCount;
            if (sniper.renderObject == null)
            {
              sniper.Update();
              sniper.Update();
              sniper.CreateRenderObject();
            }
            if (sniper.stateMachine.GetState(StateId.Pursue) is UnitState_Pursue_Distance)
              (sniper.stateMachine.GetState(StateId.Pursue) as UnitState_Pursue_Distance).allowFallbackToStructure = false;
          }
          else if (world.GetObjectByIndex(objectIndex) is DEObject_ShootingDefensiveStructure)
            (world.GetObjectByIndex(objectIndex) as DEObject_ShootingDefensiveStructure).forceDisabled = true;
        }
        if (sniperCount < 4 && currentScreen.selectedUnitType != null && currentScreen.selectedUnitType.current > 0)
        {
          // The hint hand is created once on the map root at 125x125 and half opacity, then moved
          // on every pass to the fixed map point (5068, 367).
          UIControl_Container tutorialHand = ((UIControl_Container) Map.mapRoot).FindControl<UIControl_Container>("tutorial_hand", true);
          if (tutorialHand == null)
          {
            tutorialHand = UISystem.CreateControl<UIControl_Container>("tutorial_hand");
            tutorialHand.MakeInfoUnique().size = "125,125";
            tutorialHand.FindControl<UIControl_Sprite>(true).MakeInfoUnique().SetColor(new Color(1f, 1f, 1f, 0.5f));
            ((UIControl_Container) Map.mapRoot).Add<UIControl_Container>(tutorialHand, true, -1);
          }
          tutorialHand.position = new Vector2(5068f, 367f);
          return false;
        }
        UIControl_Container handToRemove = ((UIControl_Container) Map.mapRoot).FindControl<UIControl_Container>("tutorial_hand", true);
        if (handToRemove != null)
          handToRemove.RemoveFromTree();
        return true;
      }, -1f));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step11", "Deployed Snipers"));
      // The unit panel is removed and the selection cleared before battle mode starts, so no
      // further units can be placed.
      this.events.Add(new IE_Delegate(() =>
      {
        uiGroupManager.RemoveFirst<UIGroup_BattleUnitsPanel>();
        selectedUnitType = null;
        world.battleMode = true;
        return true;
      }, -1f));
      this.events.Add(new IE_ResumeGame());
      this.events.Add(new IE_Wait(7f));
      this.events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Bottom));
      this.events.Add(new IE_PauseGame());
      this.events.Add(new IE_ShowTalkBubbleI("intro_text_7", 8f, false));
      this.events.Add(new IE_ResumeGame());
      this.events.Add(new IE_HideCharacter());
      this.events.Add(new IE_Camera(12.5f, new Vector2(32.6f, 32f), 6.5f, true, false));
      // Gives map control back and finishes once at most 2 friendly units are alive; with 3 alive
      // it keeps returning false.
      this.events.Add(new IE_Delegate(() =>
      {
        UIGroupState.allowUserMapNavigation = true;
        int aliveFriendlyCount = 0;
        for (int index = 0; index < world.UnitCount(); ++index)
        {
          DEObject_Unit unitByIndex = world.GetUnitByIndex(index);
          if (unitByIndex != null && unitByIndex.friendly && unitByIndex.hitPoints > 0f)
            ++aliveFriendlyCount;
        }
        if (aliveFriendlyCount <= 2)
          return true;
        return false;
      }, 3f));
      // Takes map control away again and clears the remaining friendly non-soldier units through
      // KillAllGroundEnemies.
      this.events.Add(new IE_Delegate(() =>
      {
        UIGroupState.allowUserMapNavigation = false;
        this.KillAllGroundEnemies();
        return true;
      }, -1f));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step12", "Part 3 All Enemies Dead"));
      this.events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
      this.events.Add(new IE_PauseGame());
      this.events.Add(new IE_ShowTalkBubbleI("intro_text_8", 8f, false));
      this.events.Add(new IE_ResumeGame());
      this.events.Add(new IE_HideCharacter());
      this.events.Add(new IE_Camera(10.31f, new Vector2(34.5f, 29.5f), 0.4f, false, false));
      // The first shooting defence, force-disabled during deployment, is switched back on. Every
      // sniper not already targeting it is pointed at it and put into its Pursue state.
      this.events.Add(new IE_Delegate(() =>
      {
        DEObject_ShootingDefensiveStructure defensiveStructure = world.RetrieveFirst<DEObject_ShootingDefensiveStructure>();
        defensiveStructure.forceDisabled = false;
        UIGroupState.allowUserMapNavigation = true;
        for (int index = 0; index < world.UnitCount(); ++index)
        {
          DEObject_Unit_Sniper unitByIndex = world.GetUnitByIndex(index) as DEObject_Unit_Sniper;
          if (unitByIndex != null && unitByIndex.targetObject != defensiveStructure)
          {
            unitByIndex.targetObject = defensiveStructure;
            unitByIndex.stateMachine.SetState(StateId.Pursue);
          }
        }
        return true;
      }, -1f));
      // Finishes only when no sniper has hit points left; the following step then kills any sniper
      // that remains.
      this.events.Add(new IE_Delegate(() =>
      {
        for (int index = 0; index < world.UnitCount(); ++index)
        {
          DEObject_Unit unitByIndex = world.GetUnitByIndex(index);
          if (unitByIndex is DEObject_Unit_Sniper && unitByIndex.hitPoints > 0f)
            return false;
        }
        return true;
      }, 14f));
      this.events.Add(new IE_Delegate(() =>
      {
        UIGroupState.allowUserMapNavigation = false;
        this.KillAllSnipers();
        return true;
      }, -1f));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step13", "Snipers are dead"));
      this.events.Add(new IE_Camera(12.55f, new Vector2(34.8f, 38.7f), 2f, true, false));
    }
    /// <summary>
    /// Van tutorial. The opening delegate sets Part3's end state directly: defence off, camera
    /// snapped, snipers and the units KillAllGroundEnemies targets killed, battle mode on and input
    /// locked. The player then selects and deploys the van. The bank is attacked while
    /// KeepAttackersAlive holds the fight, cops arrive, the player retreats, and the intro ends by
    /// tracking the van.
    /// </summary>
    private void InitIntroEvents_Part4(){
      this.events.Add(new IE_PauseGame());
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step14", "Start Intro Part 4"));
      this.events.Add(new IE_Delegate(() =>
      {
        world.RetrieveFirst<DEObject_ShootingDefensiveStructure>().forceDisabled = true;
        Map.zoomToTiles = 12.55f;
        Map.SetCameraWorldPos(new Vector2(34.8f, 38.7f));
        this.KillAllSnipers();
        this.KillAllGroundEnemies();
        world.battleMode = true;
        UIGroupState.allowUserMapNavigation = false;
        UIGroupState.allowUserObjectSelection = false;
        return true;
      }, -1f));
      this.events.Add(new IE_Delegate(() =>
      {
        uiGroupManager.Add(new UIGroup_BattleUnitsPanel());
        return true;
      }, -1f));
      this.events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
      this.events.Add(new IE_ShowTalkBubble("intro_text_9"));
      this.events.Add(new IE_Wait(2f));
      this.events.Add(new IE_HideCharacter());
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step15", "Select Van Wait"));
      this.events.Add(new IE_Delegate(() =>
      {
        if (IntroEvent.IndicateButton("forcesdeployer_unitSelectionBar", "tutorialArrow_Down", 1))
          return true;
        return false;
      }, -1f));
      this.events.Add(new IE_Delegate(() =>
      {
        GameScreen_Town_Battle_Attack currentScreen = Game.currentScreen as GameScreen_Town_Battle_Attack;
        if (currentScreen.selectedUnitType != null && currentScreen.selectedUnitType.Peek() != null && currentScreen.selectedUnitType.Peek().objectTypeId == "forcesdeployer")
        {
          UserMessages.ReportId("intro_text_9");
          return true;
        }
        return false;
      }, -1f));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step16", "Van Selected"));
      this.events.Add(new IE_Delegate(() =>
      {
        return IntroEvent.StopIndicatingButton("forcesdeployer_unitSelectionBar", "tutorialArrow_Down", 1, false);
      }, -1f));
      // Same pattern as the sniper deployment, but it waits for the first van to exist in the
      // world. The hand stays while there is no van and the selection still has units left. When
      // this hand is created, its UIHandler_TranslateTutorialHand handlers are removed.
      this.events.Add(new IE_Delegate(() =>
      {
        GameScreen_Town_Battle_Attack currentScreen = Game.currentScreen as GameScreen_Town_Battle_Attack;
        if (currentScreen.world.CountObjectsOfType<DEObject_Vehicle_Van>() < 1 && currentScreen.selectedUnitType != null && currentScreen.selectedUnitType.current > 0)
        {
          UIControl_Container tutorialHand = ((UIControl_Container) Map.mapRoot).FindControl<UIControl_Container>("tutorial_hand", true);
          if (tutorialHand == null)
          {
            tutorialHand = UISystem.CreateControl<UIControl_Container>("tutorial_hand");
            tutorialHand.MakeInfoUnique().size = "125,125";
            tutorialHand.FindControl<UIControl_Sprite>(true).MakeInfoUnique().SetColor(new Color(1f, 1f, 1f, 0.5f));
            tutorialHand.RemoveHandlersOfTypeRecursively<UIHandler_TranslateTutorialHand>();
            ((UIControl_Container) Map.mapRoot).Add<UIControl_Container>(tutorialHand, true, -1);
          }
          tutorialHand.position = new Vector2(5068f, 367f);
          return false;
        }
        UIControl_Container handToRemove = ((UIControl_Container) Map.mapRoot).FindControl<UIControl_Container>("tutorial_hand", true);
        if (handToRemove != null)
          handToRemove.RemoveFromTree();
        return true;
      }, -1f));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step17", "Van Deployed"));
      this.events.Add(new IE_Delegate(() =>
      {
        uiGroupManager.RemoveFirst<UIGroup_BattleUnitsPanel>();
        selectedUnitType = null;
        return true;
      }, -1f));
      this.events.Add(new IE_ResumeGame());
      this.events.Add(new IE_TrackVan());
      // KeepAttackersAlive runs on every pass, and the step completes once the first bank drops
      // below 90% of its maximum. For example, 899 of 1000 gives 0.899, which triggers three cop
      // cars at (5, 25), (44, 25) and (25, 44), the siren and map navigation.
      this.events.Add(new IE_Delegate(() =>
      {
        this.KeepAttackersAlive();
        DEObject_Bank bank = world.RetrieveFirst<DEObject_Bank>();
        if (bank.hitPoints / bank.CalcMaxHitPoints() < 0.9f)
        {
          DEObject_Mansion mansion = world.RetrieveFirst<DEObject_Mansion>();
          mansion.DeployCopCar(1, new Vector2(5f, 25f));
          mansion.DeployCopCar(1, new Vector2(44f, 25f));
          mansion.DeployCopCar(1, new Vector2(25f, 44f));
          AudioManager.Play("cop_siren_intro");
          UIGroupState.allowUserMapNavigation = true;
          return true;
        }
        return false;
      }, -1f));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step18", "Cops Spawned"));
      // Keeps attackers alive on every pass until the bank's hit points reach 0 or below.
      this.events.Add(new IE_Delegate(() =>
      {
        this.KeepAttackersAlive();
        return world.RetrieveFirst<DEObject_Bank>().hitPoints <= 0;
      }, 10f));
      this.events.Add(new IE_Delegate(() =>
      {
        Analytics.LogFPSScore("performance", "introScore");
        return true;
      }, -1f));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step19", "Bank Destroyed"));
      this.events.Add(new IE_Wait(0.5f));
      this.events.Add(new IE_PauseGame());
      this.events.Add(new IE_ShowCharacter(true, IntroEvent.COverlayAlignment.Top));
      this.events.Add(new IE_ShowTalkBubbleI("intro_text_10", 5f, false));
      this.events.Add(new IE_HideCharacter());
      // Retreat prompt. While the popUpWindow is open, the arrow moves from the end button to the
      // confirm button. Otherwise the end button is indicated, and the message is reported when
      // IndicateButton returns true. Once world.retreatStarted is set, the end button is disabled
      // and hidden so it cannot be pressed again.
      this.events.Add(new IE_Delegate(() =>
      {
        Game.uiDrawCall.FindControl<UIControl_Container>("battle_end_button", true).visible = true;
        if (Game.uiDrawCall.FindControl<UIControl_Container>("popUpWindow", true) != null)
        {
          IntroEvent.StopIndicatingButton("battle_end_button", "tutorialArrow_Up", -1, false);
          IntroEvent.IndicateButton("confirm_button", "tutorialArrow_Up", -1);
        }
        else if (IntroEvent.IndicateButton("battle_end_button", "tutorialArrow_Up", -1))
          UserMessages.Report("Press the button to retreat!");
        if (world.retreatStarted)
        {
          Game.uiDrawCall.FindControl<UIControl_Container>("battle_end_button", true).FindControl<UIControl_Button>(true).enabled = false;
          Game.uiDrawCall.FindControl<UIControl_Container>("battle_end_button", true).visible = false;
          return true;
        }
        return false;
      }, -1f));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step20", "In retreat mode"));
      this.events.Add(new IE_ResumeGame());
      // Waits until every living unit without the friendly flag, other than the van, is dead. The
      // first van has its hit points restored on every pass, whether or not the wait is over.
      this.events.Add(new IE_Delegate(() =>
      {
        bool allEnemiesDead = true;
        for (int index = 0; index < world.UnitCount(); ++index)
        {
          DEObject_Unit unitByIndex = world.GetUnitByIndex(index);
          if (unitByIndex != null && unitByIndex.hitPoints > 0f && (!unitByIndex.friendly && !(unitByIndex is DEObject_Vehicle_Van)))
          {
            allEnemiesDead = false;
            break;
          }
        }
        world.RetrieveFirst<DEObject_Vehicle_Van>().RestoreHitpoints();
        if (allEnemiesDead)
          return true;
        return false;
      }, -1f));
      this.events.Add(new IE_Wait(1f));
      // The van gets the friendly flag only here, after all other non-friendly units are gone.
      this.events.Add(new IE_Delegate(() =>
      {
        UIGroupState.allowUserMapNavigation = false;
        DEObject_Vehicle_Van van = world.RetrieveFirst<DEObject_Vehicle_Van>();
        van.friendly = true;
        return true;
      }, -1f));
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step21", "Tracking Van"));
      // The final tracking step gets a 5.5 timeout. After it and the last funnel event finish, the
      // queue is empty and Update leaves for the home screen.
      IE_TrackVan ieTrackVan = new IE_TrackVan();
      ieTrackVan.timeout = 5.5f;
      this.events.Add(ieTrackVan);
      this.events.Add(new IE_AnalyticsFunnelEvent("intro", "step22", "Intro Ended!"));
    }
    /// <summary>
    /// Holds the attack in place while the bank is being destroyed. The first van has its hit
    /// points restored, and each living unit without the friendly flag that is below half its
    /// maximum is set back to exactly half. Once the first bank is below half its own maximum,
    /// DemExp units are no longer topped up. For example, a unit with max 100 at 30 is raised to
    /// 50, a unit at 0 stays dead, and a DemExp at 30 is left alone when the bank is at 400 of
    /// 1000.
    /// </summary>
    private void KeepAttackersAlive(){
      DEObject_Vehicle_Van van = world.RetrieveFirst<DEObject_Vehicle_Van>();
      van.RestoreHitpoints();
      DEObject_Bank bank = world.RetrieveFirst<DEObject_Bank>();
      for (int index = 0; index < world.UnitCount(); ++index)
      {
        DEObject_Unit unitByIndex = world.GetUnitByIndex(index);
        if (unitByIndex != null && !unitByIndex.friendly && ((double) unitByIndex.hitPoints < (double) unitByIndex.CalcMaxHitPoints() / 2.0 && unitByIndex.hitPoints > 0f) && (bank == null || (double) bank.hitPoints >= (double) bank.CalcMaxHitPoints() / 2.0 || !(unitByIndex is DEObject_Unit_DemExp)))
          unitByIndex.hitPoints = unitByIndex.CalcMaxHitPoints() / 2f;
      }
    }
    /// <summary>
    /// Always starts from a new list and appends the parts in story order. Each part opens by
    /// snapping the camera to the values of the previous part's last camera step, so the parts
    /// cannot be reordered on their own.
    /// </summary>
    private void InitIntroEvents(){
      this.events = new List<IntroEvent>();
      this.InitIntroEvents_Part1();
      this.InitIntroEvents_Part2();
      this.InitIntroEvents_Part3();
      this.InitIntroEvents_Part4();
    }
    #endregion
}
