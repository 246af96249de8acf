/*
 * The 6x6 high-command storage building, which also holds Currency0 and sets per-type building
 * limits. CanBuild and LevelWhenMoreIsAvailable read the spreadsheet's per-type max counts at the
 * current level or later ones. CanUpgrade reads the per-type max levels. Update invalidates the
 * network power caches when the building comes back to life. DeployCopCar spawns a friendly cop
 * car.
 */
using UnityEngine;

public class DEObject_Mansion : DEObject_Storage
{
    /// <summary>
    /// Starts at -1, so the first Update with positive hit points also counts as the building
    /// coming back to life.
    /// </summary>
    float previousFrameHitpoints = -1;    
    
    public DEObject_Mansion()
    {
        shape = new FShape_Rect(new Vector2(6,6));
        storages[(int)DECurrencyType.Currency0] = new DECurrencyStorage(DECurrencyType.Currency0, this);
    }

    public override string objectTypeId
    {
        get
        {
            return "highCommand";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Structure_Mansion";
        }
    }

    public override Vector2 gridArea
    {
        get { return new Vector2(6,6); }
    }

    public bool CanBuild(string objectTypeId)
    {
        if (objectTypeId == null)
        {
            return false;
        }
        int maxBuilds = MaxNumberOfObjects(objectTypeId);
        int runningBuilds = world.CountObjectsWithId(objectTypeId);
        // With a max of 2 and 2 already built, 3 <= 2 fails and the build is refused.
        return runningBuilds + 1 <= maxBuilds;
    }

    public int MaxNumberOfObjects(string objectTypeId)
    {
        // Unlimited mode skips the spreadsheet and uses a large fixed cap.
        if (world.unlimitedBuildings) return 9999;
        return spreadsheet.GetInt(objectTypeId + "_maxCount");
    }

    public int LevelWhenMoreIsAvailable(string objectTypeId)
    {
        int origLevel = level;
        int origAllowed = MaxNumberOfObjects(objectTypeId);
        int allowedLevel = -1;
        // Sets level to each later level in turn to read its row, then restores the original
        // level. Returns -1 when no later level raises the count.
        for (int i = origLevel + 1; i <= spreadsheet.maxLevel; i++)
        {
            level = i;
            if (MaxNumberOfObjects(objectTypeId) > origAllowed)
            {
                allowedLevel = i;
                break;
            }
        }
        level = origLevel;
        return allowedLevel;
    }

    public bool CanUpgrade(string objectTypeId, int toLevel)
    {
        if (objectTypeId == null) 
        {
            return false;
        }

        string maxLevelSpreadsheetName = objectTypeId + "_maxLevel";
        int maxLevel = spreadsheet.GetInt(maxLevelSpreadsheetName);
        return toLevel <= maxLevel;
    }

    public override void Update()
    {
        base.Update();

        if (previousFrameHitpoints <= 0 && hitPoints > 0)
        {
            world.InvalidateNetworkPowerCaches();
        }
        previousFrameHitpoints = hitPoints;
    }

    public DEObject_Vehicle_CopCar DeployCopCar(int level, Vector2 location)
    {
        DEObject_Vehicle_CopCar copCar = DEObjectFactory.Create<DEObject_Vehicle_CopCar>("copcar");
        copCar.SetPosition(location);
        copCar.friendly = true;
        copCar.level = level;
        world.AddObject(copCar);
        return copCar;
    }
}
