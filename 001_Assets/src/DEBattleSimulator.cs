/*
 * Replays a recorded battle on the shared game logic. DoSimulation rebuilds the world from
 * worldData, attaches the attacking world and runs the pre-battle updates. It then steps the world
 * one cycle at a time, feeding each cycle the commands stored in battleData under keys of the form
 * cycle_index. When the client's own summary is present, the rebuilt world's final summary is
 * checked against it field by field. The outcome is left in battleResult and lastCycle, and the
 * static helpers turn cycle counts into display times.
 */
using UnityEngine;

public class DEBattleSimulator {
    /// <summary>
    /// Integer arithmetic makes this 10800. It caps the loop in DoSimulation and is the total that
    /// CyclesElapsedToTimeRemainingString counts down from.
    /// </summary>
    public const int maxBattleCycles = 180 * 3600 / 60;
    public const float timeoutSeconds = (float)10;

    int battleId;
    DEObjectData worldData;
    DEObjectData battleData;
    public DEGameState battleResult;
    public int lastCycle;
    DEGameState attackingWorld;
    DEObjectData reinforcementsData;
    public int minSkulls;
    public int maxSkulls;
    
    /// <summary>
    /// Only stores the inputs; nothing is simulated until DoSimulation is called.
    /// </summary>
    DEBattleSimulator(
        int battleId,
        DEObjectData worldData, 
        DEObjectData battleData,
        DEGameState attackingWorld,
        DEObjectData reinforcementsData,
		int minSkulls,
		int maxSkulls) {
        
        this.battleId = battleId;
        this.worldData = worldData;
        this.battleData = battleData;
        this.attackingWorld = attackingWorld;
        this.reinforcementsData = reinforcementsData;
        this.minSkulls = minSkulls;
        this.maxSkulls = maxSkulls;
    }
    
    public void DoSimulation() {
        try {
            // Cleared first so that every early return and the catch block leave battleResult
            // null, which is how failure shows. In those cases lastCycle keeps its previous value.
            battleResult = null;
            if (worldData == null || battleData == null) {
                DEDebug.LogError("BattleSimulator.Simulate() - invalid arguments.");
                return;
            }
            
            if (!battleData.ContainsKey("lastCycleCommandSent")) {
                DEDebug.LogError("battleData doesn't contain lastCycleCommandSent");
                return;
            }

            // A missing client summary is not fatal: the loop then runs until maxBattleCycles or
            // until the early stop below.
            DEBattleSummary clientsSummary = FindClientsBattleSummary(battleData);
                        
            if (clientsSummary==null) {
                DEDebug.LogWarning("Simulating a battle with clientsBattleSummary == null");
            }

            DEGameState world = DEGameState.FromData(worldData);
            if (world == null) {
                DEDebug.LogError("Failed restoring world from data: " + worldData);
                return;
            }
            
            world.attacker = attackingWorld;
            
            // The pre-battle updates run before reinforcementsData is attached to the world.
            DoPreBattleUpdates(world, battleData);
            
            world.reinforcementsData = reinforcementsData;
            
            int cycle = 0;
            int lastCycleCommandSent = battleData.GetInt("lastCycleCommandSent");
            // With a client summary, cycles 0 through its lastCycle are run inclusive. For a
            // lastCycle of 100 the loop runs 101 times and ends with cycle at 101.
            while (cycle < maxBattleCycles && (clientsSummary==null || cycle <= clientsSummary.lastCycle)) {

                 
                // The world advances before that cycle's commands are applied.
                world.Update();

                int i = 0;
                // Commands are numbered from 0 within a cycle and read until the first missing
                // index. Keys 5_0 and 5_1 are replayed, and a gap at 5_2 hides any 5_3. A command
                // that fails is logged and the replay goes on.
                DEObjectData data = battleData.GetData(cycle + "_" + i);
                while (data != null) {
                    if (!world.ProcessMessage(data)) {
                        DEDebug.LogError("Failed processing replay command: " + data);
                    }
                    ++i;
                    data = battleData.GetData(cycle + "_" + i);
                }

                // The early stop applies only when there is no client summary, no later commands
                // remain and no attacker is left. Breaking here skips the increment, so lastCycle
                // is the cycle that ended the battle.
                if (clientsSummary==null && cycle >= lastCycleCommandSent && !world.HasAttackingUnits()) {
                    DEDebug.Log("Stopping battle simulation as all attacking units died and no more commands are left to be processed.");
                    break;
                }
                
                ++cycle;
            }
            
            // The comparison only logs; a world that does not match is still stored as the result.
            if (clientsSummary != null && clientsSummary.VerboseCompareAgainstServersSummary(world.GetFinalBattleSummary(attackingWorld, battleId, minSkulls, maxSkulls))) {
                DEDebug.Log("Battle results match!");
            }
            
            battleResult = world;
            lastCycle = cycle;
        }
        catch (System.Exception e) {
            DEDebug.LogError("Exception while simulating battleId=" + battleId + ": " + e + "\nStacktrace: " + e.StackTrace);
			battleResult = null;
        }
    }
    
    public static DEBattleSummary FindClientsBattleSummary(
            DEObjectData battleData) {
        if (battleData==null) {
            DEDebug.LogError("commandList is null");
            return null;
        }
        
        DEObjectData clientsSummaryData = battleData.GetData("battleSummary");
        if (clientsSummaryData==null) {
            DEDebug.LogError("battleSummaryData is null");
            return null;
        }
        
        DEBattleSummary clientsSummary = DEBattleSummary.FromData(clientsSummaryData);
        if (clientsSummary==null) {
            DEDebug.LogError("Unable to restore summary from data");
            return null;
        }
        return clientsSummary;
    }

    public static void DoPreBattleUpdates(DEGameState world, DEObjectData battleData) {
        // Updates run once per count; zero or a negative count runs none.
        int updates = battleData.GetInt("preBattleUpdates");
        while (updates-- > 0) {
            world.Update();
        }
    }
    
    public static System.TimeSpan CyclesToTimeSpan(int cycles) {
        // The product is truncated to whole seconds, so 59.9 becomes 59.
        int s = (int)(DE.gameFrameLength * (float)cycles);
        return new System.TimeSpan(0, 0, 0, s);
    }

    public static string CyclesElapsedToTimeRemainingString(int cycles) {
        // Remaining cycles are clamped at zero, so an overrun shows 00:00.
        int tr = DEBattleSimulator.maxBattleCycles - cycles;
        if (tr<0) {
            tr = 0;
        }
        System.TimeSpan s = DEBattleSimulator.CyclesToTimeSpan (tr);
        // Seconds are zero-padded to two digits and a 0 is put before the minutes, so 2 minutes 5
        // seconds reads 02:05.
        return "0"+s.Minutes+(s.Seconds>=10?":":":0")+s.Seconds;
    }
}
