using System;

/// <summary>
/// Removable class
/// </summary>
public partial class DEObject_Removable : DEObject_Structure 
{
    /// <summary>
    /// Each 12 hours elapsed earns one removable in GiveoutRemovables.
    /// </summary>
    public static TimeSpan giveoutInterval = new TimeSpan(12, 0, 0);
    public const float rewardChance = 0.8f; // 80% chance to give out a rune
    public const float jackpotChance = 0.03f; // 3% chance to give 20-rune-jackpot
    public const int maxRunesGiven = 1;
    public const int jackpotRunes = 20;

    public bool awarded;
    public int runesToGive;

    public DEObject_Removable()
    {
        shape = new FShape_Rect(new UnityEngine.Vector2(1, 1));  
    }

    public override UnityEngine.Vector2 gridArea { get { return new UnityEngine.Vector2(1, 1); } }

    public override string objectTypeId
    {
        get { return "removable"; }
    }

    public override string spreadsheetName
    {
        get { return "Structure_Removables"; }
    }

    public override bool isNavigable
    {
        get { return true; }
    }

    /// <summary>
    /// Removables are selectable, but are not targetable by enemy units or attackable by other players World Attacks
    /// </summary>
    public override bool isTargetable
    {
        get { return false; }
    }

    public override bool ProcessMessage(DEObjectData message)
    {
        if (message.GetString("id") == "upgrade")
        {
            // NOTE: we have our own definition of removing debris, so repurposing the upgrade function for the removal time
            if (!world.HasBuildersToBuildOrUpgrade(this))
            {
                UserMessages.ReportId("not_enough_builders");
                return false;
            }

            // Currency is deducted only when no removal is running. FinishUpgrade runs straight
            // away, so removal has no wait time.
            if (!upgrading)
            {
                if (world.DeductCurrencyForBuildOrUpgrade(this))
                {
                    StartUpgrading();
                    FinishUpgrade();
                    return true;
                }
                return false;
            }
            else
            {
                DEDebug.LogError("Removable already being removed");
                return false;
            }
        }
        else
        {
            return base.ProcessMessage(message);
        }
    }

    public override void Update()
    {
        base.Update();
    }

    public override DEObjectData Save()
    {
        DEObjectData d = base.Save();
        d.SetInt("runesToGive", runesToGive);
        return d;
    }

    public override bool Restore(DEObjectData data)
    {
        if (!base.Restore(data))
            return false;

        // Must use the same key as Save.
        runesToGive = data.GetInt("runesToGive");
        return true;
    }

    /// <summary>
    /// CreateRandomRemovable
    /// </summary>
    /// <returns><c>true</c>, if random removable was created, <c>false</c> otherwise.</returns>
    /// <param name="world">World.</param>
    public static bool CreateRandomRemovable(DEGameState world)
    {
        // caller should handle situation where we cannot put one onto the map
        UnityEngine.Vector2 newLocation;
        if (!FindLocationForRemovable(world, out newLocation))
        {
            return false;
        }

        Priralin.Spreadsheet removableSpreadsheet = SpreadsheetCache.GetByName("Structure_Removables");
        // num levels for removables, random thereafter
        int totalTypes = removableSpreadsheet.GetInt("totalTypes", "LVL0", 1);
        // Random.Next is non-negative, so the level falls between 0 and totalTypes - 1. With the
        // default of 1 it is always 0.
        int removableLevel = DE.random.Next() % totalTypes;
        
        int numRunes = 0;
        // A chance up to 0.03 gives 20 runes. Up to 0.8 gives Next() % 1 + 1 = 1 rune. Above 0.8
        // gives none. The jackpot check comes second so that it overrides the normal reward.
        double chance = DE.random.NextDouble(); // value between 0.0 - 1.0
        if (chance <= rewardChance) // 0.8f 80%
        {
            // give out normal reward
            numRunes = DE.random.Next() % maxRunesGiven + 1; 
        }      
        if (chance <= jackpotChance) // 0.03f 3%
        {
            // give out jackpot reward
            numRunes = jackpotRunes;
        }

        var removable = DEObjectFactory.Create<DEObject_Removable>("removable");

        removable.level = removableLevel;
        removable.SetPosition(newLocation);
        removable.AlignToGrid();

        removable.runesToGive = numRunes;

        // The id is assigned and hit points restored before the removable joins the world.
        removable.id = world.NextFixedObjectId();
        removable.RestoreHitpoints();
        world.AddObject(removable);
        world.ProcessAddAndRemoveLists(); // make sure removable is added immediately(can be exploited if not)
        return true;
    }

    /// <summary>
    /// GiveoutRemovables
    /// </summary>
    /// <returns>true, if new removables were given out, false otherwise.</returns>
    /// <param name="world">World.</param>
    public static bool GiveoutRemovables(DEGameState world)
    {
        // Default players no longer have removables
        if (world != null && world.CountObjectsOfType<DEObject_LawOffice>() == 0)
        {
            // Worlds without a law office get no removables. The timestamp moves to now so no
            // backlog builds up.
            DEDebug.Log("Default map: don't give removables");
            world.lastRemovableGiven = DE.serverNow; // no need to catch up now
            return true;
        }

        // 1. count existing removables
        var numRemovables = world.CountObjectsOfType<DEObject_Removable>();

        // 2. check and catch up from the last giveout
        var lastGiven = world.lastRemovableGiven;
        var timeElapsed = DE.serverNow.Subtract(lastGiven);

        // 3. if the last giveout appears invalid, reset it
        if (timeElapsed.TotalDays > (365 * 4) || timeElapsed.TotalMinutes < 0)
        {
            // A gap of more than 4 × 365 days, or a negative gap, resets the timestamp and gives
            // nothing.
            world.lastRemovableGiven = DE.serverNow;
            return true;
        }

        // 4. give out more, maximum up to 100 total.
        bool result = false;
        int maxAttempts = 100;
        // One removable per full interval, with the remainder carried over. Example: 30 hours
        // elapsed gives two removables, advances lastRemovableGiven by 24 hours and leaves 6 hours
        // toward the next. Exactly 12 hours gives none yet, because the comparison is strict.
        while (timeElapsed.TotalHours > giveoutInterval.TotalHours && maxAttempts > 0 && numRemovables < 100)
        {
            maxAttempts--;

            // compute the time to be used for new objects (not DateTime.Now)
            timeElapsed = timeElapsed.Subtract(giveoutInterval);
            world.lastRemovableGiven = world.lastRemovableGiven.Add(giveoutInterval);
            result = true;

            CreateRandomRemovable(world);

            // Counted even when CreateRandomRemovable found no location, so failed placements
            // still use up the cap of 100.
            numRemovables++;
        }

        // Reaching either cap drops any remaining backlog by moving the timestamp to now.
        if (maxAttempts == 0 || numRemovables >= 100)
        {
            world.lastRemovableGiven = DE.serverNow;
        }

        return result;
    }

    public override string ToString()
    {
        return base.ToString() + "runesToGive=" + runesToGive + "\n";
    }
    
    protected override void FinishUpgrade()
    {
        // This guard stops a second call from rewarding or removing the object twice.
        if (upgrading)
        {
            string gomiName = spreadsheet.niceName;
            if (runesToGive > 0)
            {
                string messageId = "";
                if (runesToGive == 1)
                {
                    messageId = "found_crystal";
                }
                else
                {
                    messageId = "found_crystals";
                }

                UserMessages.Report(Priralin.UIText.Get(messageId, gomiName, runesToGive.ToString()));
                world.GiveGold(runesToGive, "removedRemovable", "removedRemovable:" + gomiName);
                world.gameStats.totalSpecialCurrencyCollectedFromMap += runesToGive;
            }
            else
            {
                UserMessages.Report(Priralin.UIText.Get("object_removed", gomiName));
            }

            awarded = true; // coordinate with World Map spots to not be retrieved twice
            // Upgrading is cleared before Shutdown and before removal from the world.
            _upgrading = false;
            Shutdown();
            world.Remove(this);

            // The effect uses the position the object still holds after leaving the world.
            RenderObjectManager.CreatePrefabEffect("Effects/RemovableRemoved", position3D, 0.3f);
            AudioManager.Play("ui_removable_removed", this);
        }
    }

    /// <summary>
    /// RemovableReport
    /// </summary>
    public static void RemovableReport(DEGameState world)
    {
        int total = 0;
        var removables = world.GetObjects<DEObject_Removable>();

        // Stops at the first null entry, so any removables after it are not counted.
        for (int i = 0; i < removables.Length && removables[i] != null; i++)
        {
            total += removables[i].runesToGive;
        }

        DEDebug.Log("Total removables: " + removables.Length + " Total runes: " + total);
    }

    public override int ComputePower() { return 0; }
}
