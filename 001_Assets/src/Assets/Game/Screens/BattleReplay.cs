/*
 * Replays a recorded battle. A server request loads the data, and Restart rebuilds the attacker
 * and target worlds, runs the pre-battle updates and reads the summary. Each frame then advances
 * the world replaySpeed times, applying the commands stored under cycle_index keys in the same
 * format that the attack screen records, until a stop condition holds.
 */
using Priralin;

public class GameScreen_Town_Battle_Replay : GameScreen_Town_Battle
{
    public DEBattleSummary battleSummary;
    /// <summary>
    /// GoTo clears this flag, and GoTo_InstantAttack sets it only after issuing the load request;
    /// Restart reads it to choose the UI.
    /// </summary>
    public static bool instantAttackMode = false;

    public int currentCycle;
    public int replaySpeed = 1;
    private DEObjectData battleData;

    /// <summary>
    /// Fetches the latest replay for a town, either as attacker or as target.
    /// </summary>
    public static void GoTo(int townId, bool attackMade)
    {
        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "retrieve_last_replay");
        if (attackMade)
        {
            request.SetInt("attackerId", townId);
        }
        else
        {
            request.SetInt("targetId", townId);
        }
        GameScreen_Load.Go(GameScreenId.Town_BattleReplay, request);
        instantAttackMode = false;
    }

    public static void GoTo(int battleId)
    {
        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "retrieve_replay");
        request.SetInt("battleId", battleId);
        GameScreen_Load.Go(GameScreenId.Town_BattleReplay, request);
        instantAttackMode = false;
    }

    public static void GoTo_InstantAttack(int battleId)
    {
        GoTo(battleId);
        instantAttackMode = true;
    }

    public override void OnActivate()
    {
        base.OnActivate();
        Restart();

        Analytics.LogScreen("replay");
    }

    /// <summary>
    /// Rebuilds both worlds from the loaded data and runs the pre-battle updates before cycle 0.
    /// Instant mode shows only the summary, without the home button or speed controls.
    /// </summary>
    public void Restart()
    {
        currentCycle = 0;
        attackerWorld = DEGameState.FromData(GameScreen_Load.loadedData.GetData("attackerData"));
        world = DEGameState.FromData(GameScreen_Load.loadedData.GetData("targetData"));
        battleData = GameScreen_Load.loadedData.GetData("battleData");
        world.reinforcementsData = GameScreen_Load.loadedData.GetData("reinforcementsData");
        DEBattleSimulator.DoPreBattleUpdates(world, battleData);
        battleSummary = DEBattleSummary.FromData(battleData.GetData("battleSummary"));
        if (battleSummary == null)
        {
           DEDebug.LogError("battleSummary is null!!");
        }

        if (!instantAttackMode)
        {
           uiGroupManager.Add(new UIGroup_HomeButton(delegate() { return !UIGroupState.hasBattleEnded; }));
           uiGroupManager.Add(new UIGroup_ReplaySpeed());
           uiGroupManager.Add(new UIGroup_ReplaySummary(true));
        }
        else
        {
           uiGroupManager.Add(new UIGroup_ReplaySummary(false));
        }
        uiGroupManager.Add(new UIGroup_BattleTimer_Replay(this));
        uiGroupManager.Add(new UIGroup_ResourceMeters_NoRunes());
        uiGroupManager.Add(new UIGroup_PlayerInfo_Battle());

        replaySpeed = 1;

        AudioManager.Play("music_battle");
        world.attacker = attackerWorld;
    }

    public override void OnDeactivate()
    {
        battleData = null;
        currentCycle = 0;
        base.OnDeactivate();
    }

    public override void Update()
    {
        base.Update();

        if (!this.HasBattleEnded())
        {
            // Each pass updates the world once, then applies that cycle's commands in index order
            // until a key is missing. For example, at speed 2 both cycles 40 and 41 run in one
            // frame. A failed command is logged and the replay continues.
            for (int updateIndex = replaySpeed; updateIndex > 0; updateIndex--)
            {
                Profiler.StartSection("world.Update()");
                world.Update();
                Profiler.EndSection();

                int commandIndex = 0;
                DEObjectData message = battleData.GetData(currentCycle + "_" + commandIndex);
                while (message != null)
                {
                    if (!world.ProcessMessage(message))
                    {
                        UnityEngine.Debug.LogError("Failed processing replay command: " + message.ToString());
                    }
                    commandIndex++;
                    message = battleData.GetData(currentCycle + "_" + commandIndex);
                }
                currentCycle++;
            }

            Input_MapNavigation.Update();
            UIGroupState.hasBattleEnded = false;
        }
        else
        {
            UIGroupState.hasBattleEnded = true;
        }

        DEChatClientManager.Update();
    }

    /// <summary>
    /// Stops at the simulator's maximum cycle, at the summary's lastCycle, or once every structure
    /// is destroyed.
    /// </summary>
    public override bool HasBattleEnded()
    {
        return currentCycle >= DEBattleSimulator.maxBattleCycles || currentCycle >= battleSummary.lastCycle || world.CalcPercentageOfDestroyedStructures() >= 1f;
    }
}
