/*
 * Runs the attack side of a town battle. Static entry points first run the shield, army-size and
 * crystal checks, then build a server request and load the battle screen. OnActivate reads the
 * loaded data into the target world and the attacker world, builds the list of deployable units,
 * the command queue and the UI groups. Update then moves through three phases: countdown, battle
 * and ended. Each deploy, retreat or reinforcement command is applied to the world first and then
 * recorded in the static messageQueue under a cycle-and-index key; the first accepted command
 * starts the battle.
 */
using Priralin;
using System.Collections.Generic;
using UnityEngine;

public class GameScreen_Town_Battle_Attack : GameScreen_Town_Battle
{
    /// <summary>
    /// Id given to the deployable-area draw call; DisplayDeployableArea looks it up on the map root
    /// so the control is added there only once.
    /// </summary>
    const string deployableAreaControlId = "deployableArea";

    /// <summary>
    /// Static because it is set before the screen loads: StartAttack sets it true only when no
    /// revenge battle id is given, and the direct and teach-lesson starts clear it. OnActivate
    /// reads it to decide whether to add the next-town button.
    /// </summary>
    public static bool displayNextButton = false;
    /// <summary>
    /// Created in OnActivate and nulled in OnDeactivate, so every use checks for null first.
    /// </summary>
    public static DECommandQueue messageQueue = null;
    /// <summary>
    /// Unit stack the player picked; UpdateInput_DeployTroops does nothing unless this is set and
    /// its Peek returns a unit.
    /// </summary>
    public DEObjectQuantity selectedUnitType = null;

    public int battleId = -1;
    public bool battleEndedStateSet = false;

    protected bool sentBattleEndedMessage = false;
    protected bool battleStarted = false;

    /// <summary>
    /// Seconds left in the countdown, set to 31 in OnActivate; if it reaches zero before any
    /// command is accepted, the screen goes back home.
    /// </summary>
    public float timeToStartBattle;

    public int minSkulls;
    public int maxSkulls;

    /// <summary>
    /// Keyed as objectTypeId + "_level_" + level (see GetAvailableUnits); each entry's current
    /// count drops as units are deployed.
    /// </summary>
    protected Dictionary<string, DEObjectQuantity> _availableUnits;
    public Dictionary<string, DEObjectQuantity> availableUnits { get { return _availableUnits; } }

    /// <summary>
    /// A subclass can return false so that neither Update_Battle nor Update_BattleEnded advances
    /// the cycle.
    /// </summary>
    protected virtual bool incrementCurrentCycle { get { return true; } }

    /// <summary>
    /// Advanced by one per frame during and after the battle; it prefixes every recorded command
    /// key and is compared with DEBattleSimulator.maxBattleCycles.
    /// </summary>
    protected int _currentCycle = 0;
    public int currentCycle { get { return _currentCycle; } }

    /// <summary>
    /// When the cycle changes, the per-cycle counter restarts, so two commands in cycle 5 and one
    /// in cycle 6 are keyed 5_0, 5_1 and 6_0.
    /// </summary>
    protected int lastCycleCommandSent = -1;

    /// <summary>
    /// Countdown frames counted before the battle starts; the first accepted command queues this
    /// number as a "preBattleUpdates" entry.
    /// </summary>
    private int preBattleUpdates = 0;

    private UIControl_DrawCall deployableArea = null;

    protected int commandsIssuedInCurrentCyle = 0;

    public bool gamePaused = false;
    private bool battlePaused = false;

    /// <summary>
    /// Together with deployedReinforcements, this limits reinforcements to one request and one
    /// deployment per activation.
    /// </summary>
    private bool requestedReinforcements = false;
    private bool deployedReinforcements = false;

    private UIGroup_BattleUnitsPanel deployableUnitsPanel;

    /// <summary>
    /// Asks about removing the player's own shield. For a real target (id 0 or above) it then asks
    /// the server whether that target is shielded. Attacks launched from the home screen with three
    /// or fewer available-unit entries need one more confirmation.
    /// </summary>
    public static void GoTo(int targetId = -1, int revengeBattleId = -1, string targetPlayerName = null)
    {
        PromptForShieldRemovalIfNecessary(delegate()
        {
            AttackDelegate startAttack = delegate()
            {
                if (Game.lastKnownHomeTown.ListAvailableUnits(true).Count <= 3 && Game.currentScreen is GameScreen_Town_Home)
                {
                    PopupWindows.DisplayConfirmPopUp(UIText.Get("warning"), UIText.Get("your_army_is_small_confirm_attack"), delegate()
                        {
                            StartAttack(targetId, revengeBattleId);
                        });
                }
                else StartAttack(targetId, revengeBattleId);
            };
            // A negative id means no chosen target, so the server shield check is skipped.
            if (targetId < 0)
            {
                startAttack();
            }
            else {
                ProceedWithActionIfGameStateUnshielded(targetId, targetPlayerName, startAttack);
            }
        });
    }

    /// <summary>
    /// Chooses "new_battle" when revengeBattleId is -1 and "battle_revenge" otherwise. battleId is
    /// sent in both cases, and the attacker id falls back to 0 when HomeTownID was never stored.
    /// </summary>
    private static void StartAttack(int targetId, int revengeBattleId) {
        int attackerId = PlayerPrefs.GetInt("HomeTownID", 0);
        DEServerRequest request = new DEServerRequest();
        if (revengeBattleId == -1)
        {
            request.SetString("action", "new_battle");
        }
        else
        {
            request.SetString("action", "battle_revenge");
        }
        request.SetInt("attackerId", attackerId);
        request.SetInt("targetId", targetId);
        request.SetInt("battleId", revengeBattleId);
        displayNextButton = revengeBattleId < 0;

        GameScreen_Load.Go(GameScreenId.Town_Battle, request);
    }

    /// <summary>
    /// With any shield time left, the action runs only from the popup's confirm callback; otherwise
    /// it runs at once.
    /// </summary>
    private static void PromptForShieldRemovalIfNecessary(AttackDelegate action)
    {
        if (Game.lastKnownHomeTown.shieldTimeLeft.TotalMinutes > 0d)
        {
            PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("protection_removal_confirm"), delegate()
            {
                action();
            });
        }
        else
        {
            action();
        }
    }

    /// <summary>
    /// Fails early on a null world or an empty unit list. Three or fewer entries ask for
    /// confirmation, and both paths end in StartDirectBattle.
    /// </summary>
    public static void GoTo_DirectAttack(DEGameState attackingWorld, int targetId, int targetsPower, string targetPlayerName)
    {
        PromptForShieldRemovalIfNecessary(delegate()
        {
			if (attackingWorld == null) {
				DEDebug.LogError ("attackingWorld is null");
				return;
			}

			if (attackingWorld.ListAvailableUnits(true).Count == 0)
			{
				UserMessages.Report(UIText.Get("you_need_an_army"));
				return;
			}
			if (attackingWorld.ListAvailableUnits(true).Count <= 3)
			{
				PopupWindows.DisplayConfirmPopUp(UIText.Get("warning"), UIText.Get("your_army_is_small_confirm_attack"), delegate()
					{
						StartDirectBattle(attackingWorld, targetId, targetsPower, targetPlayerName);
					});
			}
			else
			{
				StartDirectBattle(attackingWorld, targetId, targetsPower, targetPlayerName);
			}
        });
    }

	/// <summary>
	/// Same checks as the direct attack, but with no prompt about the player's own shield and no
	/// target shield check.
	/// </summary>
	public static void GoTo_TeachLesson(DEGameState attackingWorld, string revengeKey)
	{
				if (attackingWorld == null) {
					DEDebug.LogError ("attackingWorld is null");
					return;
			}
			
				if (attackingWorld.ListAvailableUnits(true).Count == 0)
				{
					UserMessages.Report(UIText.Get("you_need_an_army"));
					return;
				}
				if (attackingWorld.ListAvailableUnits(true).Count <= 3)
				{
					PopupWindows.DisplayConfirmPopUp(UIText.Get("warning"), UIText.Get("your_army_is_small_confirm_attack"), delegate()
						{
							StartTeachLessonBattle(revengeKey);
						});
				}
				else
				{
					StartTeachLessonBattle(revengeKey);
				}
	}

	/// <summary>
	/// The battle is identified only by the revenge key; no attacker or target id is sent.
	/// </summary>
	private static void StartTeachLessonBattle(string revengeKey)
	{
			DEServerRequest request = new DEServerRequest();
			request.SetString("action", "battle_teachlesson");
			request.SetString("revenge_key", revengeKey);
			displayNextButton = false;
			GameScreen_Load.Go(GameScreenId.Town_Battle, request);
	}

    /// <summary>
    /// Cost depends on the target's power. Short gold shows the gap; for example, a cost of 50 with
    /// 30 gold asks for 20. Gold is spent only inside the callback, after the server reports the
    /// target unshielded.
    /// </summary>
    private static void StartDirectBattle(DEGameState attackingWorld, int targetId, int targetPlayersPower, string targetPlayerName)
    {
        int cost = attackingWorld.ComputeCostToAttackPlayerWithPower(targetPlayersPower);
        if (attackingWorld.gold < cost)
        {
            PopupWindows.DisplayNeedMoreCrystalsPopUp(cost - attackingWorld.gold);
            return;
        }
        ProceedWithActionIfGameStateUnshielded(targetId, targetPlayerName,
            delegate
            {
                attackingWorld.SpendGold(cost, "directPlayerAttack", "directPlayerAttack: " + targetId);
                int attackerId = PlayerPrefs.GetInt("HomeTownID", 0);
                DEServerRequest request = new DEServerRequest();
                request.SetString("action", "battle_direct");
                request.SetInt("attackerId", attackerId);
                request.SetInt("targetId", targetId);
                GameScreen_Town_Battle_Attack.displayNextButton = false;
                GameScreen_Load.Go(GameScreenId.Town_Battle, request);
            });
    }

    /// <summary>
    /// The action runs only from the response callback, and only when hasShield is false. A
    /// shielded target gets an info popup with the remaining shield time and an empty callback, so
    /// nothing proceeds; a null response is just logged.
    /// </summary>
    private static void ProceedWithActionIfGameStateUnshielded(int gameStateId, string playerName, AttackDelegate action)
    {
        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "gamestate_has_active_shield");
        request.SetInt("gameStateId", gameStateId);
        request.SetResponseCallback(delegate(DEObjectData responseData)
            {
                if (responseData == null)
                {
                    DEDebug.LogError("null response");
                    return;
                }
                bool hasShield = responseData.GetBool("hasShield");
                if (!hasShield)
                {
                    action();
                    return;
                }
                PopupWindows.DisplayConfirmPopUp(UIText.Get("info"),
                    UIText.Get("player_protected",
                    playerName, RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(responseData.GetTimeSpan("shieldLeft"), true)),
                        delegate() { });
        });
        Game.serverConnection.Enqueue(request);
    }

    public override void OnActivate()
    {
        // The server can answer with no target; the screen then logs it, returns home and shows a
        // popup before any battle state is set.
        bool noValidTarget = GameScreen_Load.loadedData.GetBool("noValidTarget", false);
        if (noValidTarget)
        {
            Analytics.LogEvent("error", "noValidTarget", "noValidTarget", Game.lastKnownHomeTown.worldId);
            UIControl_DrawCall transitionScreen = UISystem.CreateControl<UIControl_DrawCall>("transitionScreen");
            Game.uiDrawCall.Add(transitionScreen);
            GameScreen_Town_Home.GoTo();
            PopupWindows.DisplayConfirmPopUp(UIText.Get("no_target_title"), UIText.Get("no_target_message"), null);
            return;
        }
		// world and attackerWorld are assigned here, before base.OnActivate is called.
		battleId = GameScreen_Load.loadedData.GetInt("battleId");
        minSkulls = GameScreen_Load.loadedData.GetInt("minSkulls");
        maxSkulls = GameScreen_Load.loadedData.GetInt("maxSkulls");
        world = DEGameState.FromData(GameScreen_Load.loadedData.GetData("targetWorld"));
        // The single-player subclass is exempt from the battle-mode check.
        if (!world.battleMode && !(this is GameScreen_Town_Battle_Attack_SinglePlayer))
        {
            Debug.LogError("World not in battle mode!");
        }
        attackerWorld = DEGameState.FromData(GameScreen_Load.loadedData.GetData("attackerWorld"));
        if (attackerWorld == null)
        {
            Debug.LogError("Invalid attackerWorld");
        }
        attackerWorld.ProcessAddAndRemoveLists();

        world.attacker = attackerWorld;

        // Built from the attacker's world; DeployUnit draws every unit from these counts.
        _availableUnits = DEObjectQuantity.MakeAvailableUnitsList(attackerWorld, true);

        battleEndedStateSet = false;
        
        base.OnActivate();

        // A fresh queue for each activation, tagged with the action and battleId fields.
        messageQueue = new DECommandQueue();
        messageQueue.SetField("action", "battle_commands");
        messageQueue.SetField("battleId", battleId.ToString ());
        messageQueue.messageTimer = 4f;

        deployableUnitsPanel = new UIGroup_BattleUnitsPanel();

        uiGroupManager.Add(new UIGroup_BattleEndButton());
        uiGroupManager.Add(deployableUnitsPanel);
        if(displayNextButton)
        {
            uiGroupManager.Add(new UIGroup_BattleNextTown());
        }
        uiGroupManager.Add(new UIGroup_UserMessages());
        uiGroupManager.Add(new UIGroup_RaidSummary());
        uiGroupManager.Add(new UIGroup_BattleTimer_Battle(this));
        uiGroupManager.Add(new UIGroup_ResourceMeters_NoRunes());
        uiGroupManager.Add(new UIGroup_PlayerInfo_Battle());

        // Resets per-battle state on each activation so that nothing from an earlier battle leaks
        // into the countdown.
        _currentCycle = 0;
        battleStarted = false;
        sentBattleEndedMessage = false;
        timeToStartBattle = 31f;
        requestedReinforcements = false;
        deployedReinforcements = false;
        lastCycleCommandSent = -1;
        commandsIssuedInCurrentCyle = 0;

        CreateDeployableAreaControl();

        Analytics.LogScreen("townBattleAttack");
    }

    /// <summary>
    /// The control and its handler are built here but not attached to the map;
    /// DisplayDeployableArea adds it after the first rejected deployment.
    /// </summary>
    protected void CreateDeployableAreaControl()
    {
        world.ProcessAddAndRemoveLists();

        deployableArea = UISystem.CreateControl<UIControl_DrawCall>("mapDrawCall");
        deployableArea.MakeInfoUnique().id = deployableAreaControlId;
        UIControlHandler_DeployableArea handler = new UIControlHandler_DeployableArea(world);
        deployableArea.AddHandler(handler);
        handler.Setup();
    }

    /// <summary>
    /// A started battle sends its summary before the flush, so the summary goes out with the
    /// remaining commands. The attacker world is shut down, and the references are cleared.
    /// </summary>
    public override void OnDeactivate()
    {
        if (messageQueue != null)
        {
            if (battleStarted)
            {
                SendBattleEndedMessage();
            }
            messageQueue.Flush();
            messageQueue = null;
        }
        if (attackerWorld != null)
        {
            attackerWorld.Shutdown();
            attackerWorld = null;
        }
        selectedUnitType = null;
        _availableUnits = null;
        deployableArea = null;
		deployableUnitsPanel = null;
        base.OnDeactivate();
    }

    /// <summary>
    /// Sums the current count of every entry; for example, 3 of one type and 2 of another give 5.
    /// </summary>
    private int CountAvailableUnits()
    {
        int count = 0;
        foreach (KeyValuePair<string, DEObjectQuantity> entry in availableUnits)
        {
            count += entry.Value.current;
        }
        return count;
    }

    /// <summary>
    /// Cycle at which the player first had no units left and none attacking, or -1 while that is
    /// not the case.
    /// </summary>
    private int HasBattleEnded_Cycle = -1;
    /// <summary>
    /// Ends the battle on any of three conditions: more than 100 cycles with no units left and none
    /// attacking, the maximum cycle reached, or a retreat with no attackers left. For example, if
    /// the units run out at cycle 400, the battle ends at cycle 501.
    /// </summary>
    public override bool HasBattleEnded()
    {
        int availableUnitCount = CountAvailableUnits();
        bool hasAttackingUnits = world.HasAttackingUnits();

        // if the player ran out of units, record when it happened
        if (availableUnitCount == 0 && !hasAttackingUnits)
        {
            if (HasBattleEnded_Cycle == -1)
            {
                HasBattleEnded_Cycle = _currentCycle;
            }
        }
        else
        {
            // Any unit still available or attacking cancels the wait.
            HasBattleEnded_Cycle = -1;
        }

        bool outOfUnitsAndWaitedEnough = availableUnitCount == 0 && !hasAttackingUnits && HasBattleEnded_Cycle != -1 && _currentCycle - HasBattleEnded_Cycle > 100;                 
        return outOfUnitsAndWaitedEnough || currentCycle >= DEBattleSimulator.maxBattleCycles || (world.retreatStarted && !hasAttackingUnits);
    }

    public override bool HasBattleStarted()
    {
        return battleStarted;
    }

    /// <summary>
    /// Pausing flushes pending commands, and regaining focus runs the reload check.
    /// </summary>
    public override void OnApplicationPause(bool start)
    {
        if (start && messageQueue != null)
        {
            messageQueue.Flush();
        }
		if (!start) {
			GameRegainedFocusDoReloadIfNecessary();
		}
    }

    /// <summary>
    /// Picks one phase per frame. Before the first accepted command it runs the countdown; until
    /// HasBattleEnded holds it runs the battle; after that it runs the ended phase, setting the
    /// shared UIGroupState flag to match.
    /// </summary>
    public override void Update()
    {
        base.Update();

        if (battleStarted == false)
        {
            UIGroupState.hasBattleEnded = false;
            Update_BattleCountdown();
        }
        else if (this.battleStarted && !this.HasBattleEnded())
        {
            UIGroupState.hasBattleEnded = false;
            Update_Battle();
        }
        else if (HasBattleEnded())
        {
            UIGroupState.hasBattleEnded = true;
            Update_BattleEnded();
        }
    }

    /// <summary>
    /// preBattleUpdates rises and NPCs update even while paused, while the world's main update is
    /// skipped.
    /// </summary>
    private void Update_BattleCountdown()
    {
        if (world != null)
        {
            if (!gamePaused && !battlePaused)
            {
                world.Update();
            }
            else
            {
                world.ProcessAddAndRemoveLists();
            }
        }
        preBattleUpdates++;
        if (world != null)
        {
            world.UpdateNPCs();
        }

        // Uses real frame time, so the countdown keeps running while paused.
        timeToStartBattle -= Time.deltaTime;
        if (timeToStartBattle <= 0)
        {
            GameScreen_Town_Home.GoTo();
        }

        // Input is read only when no other UI is handling interaction and no full-screen UI is
        // open.
        if (!UIHandler_AnyInteraction.check &&
            !UIGroupState.fullScreenUIOpen)
        {
            UpdateInput();
        }
    }

    /// <summary>
    /// The cycle stops during a battle pause but still advances during a game pause.
    /// </summary>
    private void Update_Battle()
    {
        if (!gamePaused && !battlePaused)
        {
            world.Update();
        }
        else
        {
            world.ProcessAddAndRemoveLists();
        }
        if (!battlePaused && incrementCurrentCycle)
        {
            _currentCycle++;
        }
        
        if (!UIHandler_AnyInteraction.check &&
            !UIGroupState.fullScreenUIOpen)
        {
            UpdateInput();
        }

        if (messageQueue != null)
        {
            messageQueue.Update();
        }

        float percentageOfDestroyedStructures = world.CalcPercentageOfDestroyedStructures();

        // Full destruction ends the battle at once through EndBattle.
        if (percentageOfDestroyedStructures >= 1f)
        {
            EndBattle();
        }

        // The flag is set even when Request_Reinforcements returns early for a world without a
        // protector, so no retry happens.
        if (!requestedReinforcements && percentageOfDestroyedStructures >= 0.01f)
        {
            Request_Reinforcements();
            requestedReinforcements = true;
        }

        // reinforcementsData is filled by the server callback in Request_Reinforcements, so
        // deployment happens on a later frame.
        if (!deployedReinforcements && world.reinforcementsData != null)
        {
            DeployReinforcements();
            deployedReinforcements = true;
        }
    }

    /// <summary>
    /// Averages the positions of non-friendly units; for example, (2,4) and (4,8) give (3,6). With
    /// no defenders, or an average of exactly zero, (1,1) is used. The spawn point is the closest
    /// map edge, and the command goes through ProcessAndAddToQueue so it is recorded with its
    /// cycle.
    /// </summary>
    private void DeployReinforcements()
    {
        float defenderCount = 0f;
        Vector2 defenderPositionSum = Vector2.zero;
        for (int i = 0; i < world.UnitCount(); i++)
        {
            DEObject_Unit unit = world.GetUnitByIndex(i);
            if (unit == null || unit.friendly)
            {
                continue;
            }
            defenderPositionSum += unit.position2D;
            defenderCount++;
        }
        Vector2 averageDefenderPosition = defenderCount > 0f ? defenderPositionSum * (1f / defenderCount) : Vector2.zero;
        if (averageDefenderPosition == Vector2.zero)
        {
            averageDefenderPosition = Vector2.one;
        }
        Vector2 spawnPos;
        Vector2 normal;
        Map.FindClosestEdge(averageDefenderPosition, out spawnPos, out normal);
        DEObjectData message = new DEObjectData();
        message.SetString("id", "deployReinforcements");
        message.SetVector2("position", spawnPos);
        if (!ProcessAndAddToQueue(message))
        {
            DEDebug.LogError("Unable to process deployReinforcements message!");
        }
    }
    
    private void Request_Reinforcements()
    {
        if (world.protectorId <= 0 || requestedReinforcements)
        {
            return;
        }

        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "battle_request_reinforcements");
        request.SetInt("battleId", battleId);
        request.SetResponseCallback(delegate(DEObjectData responseData) {
            world.reinforcementsData = responseData;
        });
        Game.serverConnection.Enqueue(request);
    }

    /// <summary>
    /// The cycle keeps advancing and the queue keeps draining after the end. battlePaused is
    /// ignored here, the game client sets the units' ended state once, and the summary is sent
    /// once.
    /// </summary>
    private void Update_BattleEnded()
    {
        if (incrementCurrentCycle)
        {
            _currentCycle++;
        }

        if (DE.isGC && !battleEndedStateSet)
        {
            world.SetUnitsBattleEndedState();
            battleEndedStateSet = true;
        }

        if (!gamePaused)
        {
            world.Update();
        }
        else
        {
            world.ProcessAddAndRemoveLists();
        }
        if (!sentBattleEndedMessage)
        {
            SendBattleEndedMessage();
        }

        if (messageQueue != null)
        {
            messageQueue.Update();
        }
    }

    /// <summary>
    /// Deploy input comes first; map navigation runs only when the deploy step did not take the
    /// input.
    /// </summary>
    private void UpdateInput()
    {
        if (!UpdateInput_DeployTroops())
        {
            Input_MapNavigation.Update();
        }
    }

	/// <summary>
	/// Delay before holding starts repeat deploys; it is shorter with unlimited units.
	/// </summary>
	private static float UpdateInput_autoRepeatStartsAt
	{
		get { return Game.lastKnownHomeTown != null && Game.lastKnownHomeTown.unlimitedUnits ? 0.2f : 0.4f; }
	}

	/// <summary>
	/// Time between repeated deploys while the press is held.
	/// </summary>
	private static float UpdateInput_autoRepeatInterval
	{
		get { return Game.lastKnownHomeTown != null && Game.lastKnownHomeTown.unlimitedUnits ? 0.04f : 0.15f; }
	}

    private float UpdateInput_autoRepeatTimer = 0f;
    private Vector3 UpdateInput_mouseStart = Vector3.zero;

    /// <summary>
    /// Returns true when the input was used for deploying. A press records its start point; a
    /// release within 100 pixels deploys one unit. A hold repeats deploys after the start delay,
    /// while a drag beyond 100 pixels before that is left to map navigation.
    /// </summary>
    private bool UpdateInput_DeployTroops()
    {
		if (deployableUnitsPanel != null && deployableUnitsPanel.IsDraggingOutObject()) return true;

		if (selectedUnitType == null || selectedUnitType.Peek() == null)
        {
            return false;
        }
        
        if (Input.GetMouseButtonDown(0))
        {
            UpdateInput_mouseStart = Input.mousePosition;
            return false;
        }
        
        // Squared distance is compared with 100*100 = 10000, which means within 100 pixels without
        // taking a square root.
        if ((UpdateInput_mouseStart - Input.mousePosition).sqrMagnitude < 100 * 100 || UpdateInput_autoRepeatTimer >= UpdateInput_autoRepeatStartsAt)
        {
            if (Input.GetMouseButtonUp(0))
            {
                if (DeployUnit(selectedUnitType.Peek(), Map.TouchPosToMap(Input.mousePosition)))
                {
                    UpdateInput_autoRepeatTimer = 0;
                    return true;
                }
            }
            else if (Input.GetMouseButton(0))
            {
                if (selectedUnitType != null)
                {
                    DEObjectQuantity availableUnits = GetAvailableUnits(selectedUnitType.Peek());
                    // With no units left, the hold timer resets and input is released to
                    // navigation.
                    if (availableUnits == null || availableUnits.current <= 0)
                    {
                        UpdateInput_autoRepeatTimer = 0;
                        return false;
                    }
                    UpdateInput_autoRepeatTimer += Time.deltaTime;
                    // Without unlimited units, the first repeat fires once the timer passes 0.55.
                    // The timer then drops back to 0.4, so each later repeat comes 0.15 seconds
                    // apart.
                    if (UpdateInput_autoRepeatTimer > UpdateInput_autoRepeatStartsAt + UpdateInput_autoRepeatInterval)
                    {
                        UpdateInput_autoRepeatTimer = UpdateInput_autoRepeatStartsAt;
                        if (Input.touchCount > 0)
                        {
                            // Deploys one unit at every active touch.
                            for (int i = 0; i < Input.touchCount; ++i)
                            {
                                var pos = Input.touches[i].position;
                                DeployUnit(selectedUnitType.Peek(), Map.TouchPosToMap(pos));
                            }
                        }
                        else
                        {
                            DeployUnit(selectedUnitType.Peek(), Map.TouchPosToMap(Input.mousePosition));
                        }
                    }
                }
            }
        }

        // Releasing resets the hold, so the next press starts from the tap rules.
        if (!Input.GetMouseButton(0))
        {
            UpdateInput_autoRepeatTimer = 0;
        }
        // True while a hold repeat is active, which stops the map from scrolling under the
        // player's finger.
        return UpdateInput_autoRepeatTimer >= UpdateInput_autoRepeatStartsAt;
    }

    /// <summary>
    /// Returns null for an empty list, for a missing type (with a message to the player) and for a
    /// key with no entry (logged). For example, type "x" at level 2 looks up "x_level_2".
    /// </summary>
    private DEObjectQuantity GetAvailableUnits(DEObjectDescriptor unitType)
    {
        if (availableUnits == null || availableUnits.Count <= 0)
        {
            return null;
        }
        if (unitType == null)
        {
            UserMessages.ReportId("select_unit_type_to_deploy");
            return null;
        }

        string unitTypeKey = unitType.objectTypeId + "_level_" + unitType.level;
        if (!availableUnits.ContainsKey(unitTypeKey))
        {
            DEDebug.LogError("Unit type not available");
            return null;
        }

        return availableUnits[unitTypeKey];
    }

    /// <summary>
    /// The world must accept the message before it is recorded, so rejected commands are never
    /// queued. The first accepted command starts the battle. With a null queue the command still
    /// applies locally and the counter still advances.
    /// </summary>
    private bool ProcessAndAddToQueue(DEObjectData message)
    {
        if (message == null)
        {
            return false;
        }
        if (!world.ProcessMessage(message))
        {
            return false;
        }

        if (!battleStarted)
        {
			// Queued just before the first command so that the countdown frame count comes before
			// it.
			var preBattleUpdateCount = new DEObjectData();
			preBattleUpdateCount.SetInt("preBattleUpdates", preBattleUpdates);
			if (messageQueue != null) messageQueue.Add(preBattleUpdateCount);
			
            battleStarted = true;
            if (DE.isGC) {
                AudioManager.Play("music_battle");
            }
        }

        if (lastCycleCommandSent != currentCycle)
        {
            lastCycleCommandSent = currentCycle;
            commandsIssuedInCurrentCyle = 0;
        }
        DEObjectData m = new DEObjectData();
        // Key is cycle_index; for example, the second command of cycle 12 is stored under "12_1".
        m.SetData(lastCycleCommandSent + "_" + commandsIssuedInCurrentCyle, message);
        m.SetInt("lastCycleCommandSent", lastCycleCommandSent);
        if (messageQueue != null) messageQueue.Add(m);
        commandsIssuedInCurrentCyle++;
        return true;
    }

    /// <summary>
    /// Refuses during a retreat, with no units left, or at a spot outside the deployable area
    /// unless the unit's spreadsheet allows deploying anywhere. A rejected spot shows the area and
    /// plays a sound.
    /// </summary>
    public bool DeployUnit(DEObjectDescriptor unitType, Vector2 worldPos)
    {
        if (world.retreatStarted)
        {
            return false;
        }

        DEObjectQuantity availableUnits = GetAvailableUnits(unitType);
        if (availableUnits == null || availableUnits.current <= 0)
        {
            return false;
        }

        // Builds a unit from the front descriptor only to read its spreadsheet flag.
        bool allowDeployAnywhere = availableUnits.Peek().InstantiateAsUnit().spreadsheet.allowDeployAnywhere;
        if (!allowDeployAnywhere && !world.CanDeployUnitAt(worldPos))
        {
            DisplayDeployableArea();
            AudioManager.Play("ui_unit_cannot_deploy");

            return false;
        }

        // Taken out before the command is built; if the world rejects the command, it is put back
        // below so the count is unchanged.
        DEObjectDescriptor unitTypeToDeploy = availableUnits.GetAndRemoveNext();

        DEObjectData message = new DEObjectData();
        message.SetString("id", "create");
        message.SetString("objectTypeId", unitTypeToDeploy.objectTypeId);
        message.SetInt("level", unitTypeToDeploy.level);
        message.SetVector2("pos", worldPos);
        message.SetBool("createEffect", true);
        message.SetInt("houseId", unitTypeToDeploy.houseId);

        if (ProcessAndAddToQueue(message))
        {
            Input_MapNavigation.ResetVariables();
            return true;
        }
        availableUnits.Add(unitTypeToDeploy);
        return false;
    }

    /// <summary>
    /// Needs deployableArea from OnActivate. It renews the handler's timer, attaches the control
    /// once by its id and tells the player the spot is invalid.
    /// </summary>
    private void DisplayDeployableArea()
    {
        string areaControlId = deployableAreaControlId;

        var handler = deployableArea.FindHandler<UIControlHandler_DeployableArea>();
        if (handler != null)
        {
            handler.RenewTimer();
        }

        if (Map.mapRoot.FindControl<UIControl_DrawCall>(areaControlId) == null)
        {
            Map.mapRoot.Add(deployableArea);
        }

        UserMessages.ReportId("cant_deploy_here");

    }

    /// <summary>
    /// Jumping to the maximum cycle makes HasBattleEnded's max-cycle test hold from now on.
    /// </summary>
    public void EndBattle()
    {
        SendBattleEndedMessage();
        _currentCycle = DEBattleSimulator.maxBattleCycles;
    }

    /// <summary>
    /// retreatStarted is set only when the world accepts the command; from then on DeployUnit
    /// refuses, and the battle ends once no attackers remain.
    /// </summary>
    public void Retreat()
    {
        DEObjectData retreatMessage = new DEObjectData();
        retreatMessage.SetString("id", "retreat");
        if (ProcessAndAddToQueue(retreatMessage))
        {
            world.retreatStarted = true;
        }
        else
        {
            DEDebug.LogError("Unable to process retreat message!");
        }
    }

    /// <summary>
    /// Runs once per battle. A first summary shows whether the attacker won; unless the game client
    /// saw a win, a killAttackingUnits command is recorded. The summary is then recomputed so it
    /// reflects that command, stamped with the current cycle as lastCycle and queued. The sent flag
    /// is set even when the queue is null.
    /// </summary>
    private void SendBattleEndedMessage()
    {
        if (sentBattleEndedMessage == false)
        {
            DEObjectData m = null;

            DEBattleSummary summary = world.GetFinalBattleSummary(attackerWorld, battleId, minSkulls, maxSkulls);
            if (!DE.isGC || !summary.attackerWon)
            {
                m = new DEObjectData();
                m.SetString("id", "killAttackingUnits");
                if (!ProcessAndAddToQueue(m))
                {
                    DEDebug.LogError("Unable to process killAttackingUnits message!");
                }
            }

            summary = world.GetFinalBattleSummary(attackerWorld, battleId, minSkulls, maxSkulls);
            summary.lastCycle = currentCycle;
            m = new DEObjectData();
            m.SetData("battleSummary", summary.ToData());
            if (messageQueue != null) messageQueue.Add(m);
            sentBattleEndedMessage = true;
        }
    }

    /// <summary>
    /// True once any entry's current count differs from its max, for example after a single unit is
    /// deployed.
    /// </summary>
    public bool HaveUnitsBeenDeployed()
    {
        foreach (KeyValuePair<string, DEObjectQuantity> pair in availableUnits)
        {
            if (pair.Value.current != pair.Value.max)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks currency first, then the army; it reports the first failure and returns false.
    /// </summary>
    public static bool AttackValidationWithMessages(DEGameState gameState)
    {
        if (!gameState.HasCurrencyForAttack())
        {
            UserMessages.Report(UIText.Get("you_need_currency_to_attack", gameState.raidCost.ToUIString()));

            return false;
        }
        if (gameState.ListAvailableUnits(true).Count == 0)
        {
            UserMessages.ReportId("you_need_an_army");
            return false;
        }
        return true;
    }

    private delegate void AttackDelegate();
}
