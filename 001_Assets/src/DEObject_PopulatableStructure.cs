/*
 * Restores stored units on the first update, then handles "populate" and "empty" messages that
 * move units between the world's available units, this structure and houses. ComputeMaxAttackRange
 * reports the longest sheltered attack range among housed units. The idle-position methods put
 * each housed unit on a "slot" point of the current level's sprite, matched by housing index, and
 * fall back to the base position when no slot matches.
 */
using System;

public abstract class DEObject_PopulatableStructure : DEObject_UnitStorage
{
    /// <summary>
    /// Set after the first Update, so RestoreUnits runs once per instance and is not repeated on
    /// later frames.
    /// </summary>
    bool unitsRestored;

    protected DEObject_PopulatableStructure()
    {
    }

    public override void Update()
    {
        base.Update();

        if (!unitsRestored)
        {
            RestoreUnits();
            unitsRestored = true;
        }
    }

    /// <summary>
    /// Computes the maximum attack range of housed units
    /// </summary>
    public float ComputeMaxAttackRange()
    {
        float max = 0;

        // A null housedUnits list, or one with no live units, gives 0. Slots whose obj is null are
        // skipped.
        for (int i = 0; housedUnits != null && i < housedUnits.Size(); i++)
        {
            DEObject_Unit u = housedUnits.GetAt(i).obj;
            if (u != null && u.spreadsheet.shelteredAttackRange > max)
                max = u.spreadsheet.shelteredAttackRange;
        }

        return max;
    }

    public override bool ProcessMessage(DEObjectData message)
    {
        if (message.GetString("id") == "populate")
        {
            return ProcessMessage_Populate(message);
        }
        else if (message.GetString("id") == "empty")
        {
            return ProcessMessage_Empty(message);
        }
        else return base.ProcessMessage(message);
    }

    /// <summary>
    /// Takes from the world's available units the first entry whose type and level match the
    /// message's descriptor and whose housing space fits. If no match fits, the last match is kept
    /// so the space check below rejects it. The unit is then checked with world.HasUnit and handed
    /// to HouseUnit.
    /// </summary>
    bool ProcessMessage_Populate(DEObjectData message)
    {
        HousedUnit toHouse = null;
        int unitSpaceLeft = GetHousingSpaceLeft();

        DEObjectData unitData = message.GetData("unitDescriptor");
        if (unitData == null)
        {
            DEDebug.LogError("data is null");
            return false;
        }

        var descriptor = new DEObjectDescriptor();
        if (!descriptor.LoadFromData(unitData))
        {
            DEDebug.LogError("Unable to restore unit descriptor");
            return false;
        }

        var units = world.ListAvailableUnits(false);
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i].obj != null &&
                units[i].objectTypeId == descriptor.objectTypeId &&
                units[i].level == descriptor.level)
            {
                // The first non-ranged match aborts the whole request, even if a later match would
                // be ranged.
                if (!units[i].obj.isRangedAttackUnit)
                {
                    // Sanity check; a ranged attack unit is ALWAYS required
                    UserMessages.ReportId("ranged_attack_unit_required");
                    return false;
                }

                toHouse = units[i];

                // Example: with 3 space left and matches needing 5 then 2, the first is kept but
                // doesn't fit, so the loop goes on and breaks on the second.
                if (toHouse.obj.spreadsheet.housingSpace <= unitSpaceLeft)
                {
                    // appropriate size
                    break;
                }
                // else loop through other units of the same type (ie larger or smaller ones)
            }
        }

        // Sanity checks 
        if (toHouse == null || toHouse.obj == null)
        {
            UserMessages.ReportId("ranged_attack_unit_required");
            return false;
        }

        // Reached only when the loop ended without a break on a fitting match.
        if (toHouse.obj.spreadsheet.housingSpace > unitSpaceLeft)
        {
            UserMessages.ReportId("housing_space_not_enough");
            return false;
        }

        // World.HasUnit must succeed with its flag set before the unit is housed here; a failure
        // aborts with nothing housed.
        if (!world.HasUnit(toHouse, true))
        {
            DEDebug.LogError("Unable to re-house unit");
            return false;
        }

        if (!HouseUnit(toHouse.obj))
        {
            DEDebug.LogError("Unable to house unit");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Moves the unit in slot 0 into the first house returned whose free space covers it. It
    /// returns false only when the HasUnit or HouseUnit calls fail. When no house has room, the
    /// user is told, but the method still returns true.
    /// </summary>
    bool ProcessMessage_Empty(DEObjectData message)
    {
        if (housedUnits.Size() <= 0)
        {
            DEDebug.LogError("No units to empty");
            return false;
        }

        // the right-most unit in to the left-most space
        HousedUnit housedUnit = housedUnits.GetAt(0);

        DEObject_Unit unit = housedUnit.obj;
        // When the slot holds no live object, a fresh unit is built from the stored type id and
        // level.
        if (unit == null)
        {
            DEDebug.LogWarning("Instantiated unit to be housed");
            unit = DEObjectFactory.Create<DEObject_Unit>(housedUnit.objectTypeId);
            unit.level = housedUnit.level;
        }

        DEObject_House[] houses = world.GetObjects<DEObject_House>(null, 4);
        bool housedCount = false;
        for (int i = 0; houses != null && i < houses.Length; i++)
        {
            DEObject_House house = houses[i];
            if (house != null && house.GetHousingSpaceLeft() >= unit.spreadsheet.housingSpace)
            {
                // This structure's HasUnit is called only after a house with room is found, so
                // nothing changes when every house is full.
                if (!HasUnit(housedUnit, true))
                    return false;

                if (!house.HouseUnit(unit))
                    return false;

                housedCount = true;

                unit.SetPosition(unit.position2D);

                unit.stateMachine.SetState(DEObject_Unit.STATE_IDLE);

                break;
            }
        }

        if (!housedCount)
        {
            UserMessages.ReportId("no_housing_space_left");
        }

        return true;
    }
    
    /// <summary>
    /// Returns true if unit is in the default idle position.
    /// </summary>
    /// <param name="unit">Unit.</param>
    public bool IsInDefaultIdlePosition (DEObject_Unit unit)
    {
        // True when no slot point matched the unit and the base position was used.
        bool isDefaultPosition;
        GetRelativeIdlePositionForHousedUnit(unit, out isDefaultPosition);
        return isDefaultPosition;
    }

    public override UnityEngine.Vector3 GetRelativeIdlePositionForHousedUnit(DEObject_Unit unit)
    {
        bool isDefaultPosition;
        return GetRelativeIdlePositionForHousedUnit(unit, out isDefaultPosition);
    }

    /// <summary>
    /// Gets the relative idle position for housed unit.
    /// </summary>
    /// <returns>The relative idle position for housed unit.</returns>
    public UnityEngine.Vector3 GetRelativeIdlePositionForHousedUnit(DEObject_Unit unit, out bool isDefaultPosition)
    {
        isDefaultPosition = false;

        var textureAtlas = GetTextureAtlas();
        var sprite = textureAtlas.FindSprite(GetSpriteIdForCurrentLevel());

        if (sprite != null && sprite.geometryData != null)
        {
            for (int i = 0; i < housedUnits.Size(); i++)
            {
                if (housedUnits.GetAt(i).obj == unit)
                {
                    // k counts the slot points passed so far. Example: housed index 2 returns the
                    // third point whose id contains "slot", in geometry order.
                    int k = 0;
                    // loop over all slots
                    for (int j = 0; j < sprite.geometryData.pointCount; j++)
                    {
                        if (sprite.geometryData.GetPointByIndex(j).id.Contains("slot"))
                        {
                            // return the slot position that matches housed index
                            if (i == k)
                            {
                                return sprite.geometryData.GetPointByIndex(j).Get();
                            }
                            else
                            {
                                k++;
                            }            
                        }
                    }
                }
            }
        }      

        // Reached when the sprite or its geometry is missing, the unit is not housed here, or the
        // sprite has fewer slot points than the unit's index.
        isDefaultPosition = true;
        return base.GetRelativeIdlePositionForHousedUnit(unit);
    }

}
