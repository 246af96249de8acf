/*
 * A silo that holds missiles as housed units and runs a two-state rearm cycle. Rearming deducts
 * LifeForce, sets rearmingEndsAt from the timeToRearm span and enters Arming. Update finishes the
 * cycle once world.now passes that time, or a rearm_now message pays the rearm-now cost and
 * finishes it at once. Finishing returns the silo to Idle and houses a new missile at the silo's
 * level. When the silo dies in battle, each housed missile detonates, and the exploded flag keeps
 * this to one detonation until the silo is alive again.
 */
using System;
using UnityEngine;
using Priralin;

public class DEObject_MissileSilo : DEObject_UnitStorage
{
    enum State
    {
        Idle,
        Arming,
    }

    State state;
    DateTime rearmingEndsAt = DateTime.MinValue;
    /// <summary>
    /// Limits the death detonation to a single Update. It is cleared whenever hit points are
    /// positive.
    /// </summary>
    bool exploded = false;

    public DEObject_MissileSilo()
    {
        shape = new FShape_Rect(new Vector2(3, 3));

        state = State.Idle;
    }

    public override Vector2 gridArea
    {
        get { return new Vector2(3, 3); }
    }

    public override string objectTypeId
    {
        get
        {
            return "missile_silo";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Structure_MissileSilo";
        }
    }

    public bool isRearming
    {
        get
        {
            return state == State.Arming;
        }
    }

    public DECurrencyAmount CalcCostToRearm()
    {
        return DECurrencyAmount.Create(DECurrencyType.LifeForce, spreadsheet.costToRearm);
    }

    public DECurrencyAmount CalcCostToRearmNow()
    {
        // The rearm-now cost is parsed from a spreadsheet string, so its currency comes from that
        // string.
        return DECurrencyAmount.FromString(spreadsheet.GetString("costToRearmNow"));
    }

    public override DEObjectData Save()
    {
        DEObjectData data = base.Save();
        if (data != null)
        {
            data.SetInt("state", (int)state);
            // The end time only matters while Arming, so it is written only then. Restore falls
            // back to Idle and MinValue as its defaults.
            if (state == State.Arming)
            {
                data.SetDate("rearmingEndsAt", rearmingEndsAt);
            }
        }
        return data;
    }

    public override bool Restore(DEObjectData data)
    {
        if (!base.Restore(data))
        {
            return false;
        }

        state = (State)data.GetInt("state", (int)State.Idle);
        rearmingEndsAt = data.GetDate("rearmingEndsAt", DateTime.MinValue);

        return true;
    }

    public override bool ProcessMessage(DEObjectData message)
    {
        if (message.GetString("id") == "rearm_silo")
        {
            return ProcessMessage_RearmSilo(message);
        }
        else if (message.GetString("id") == "rearm_now")
        {
            return ProcessMessage_RearmSiloNow(message);
        }

        return base.ProcessMessage(message);
    }

    bool ProcessMessage_RearmSilo(DEObjectData message)
    {
        // Only an idle silo can start rearming. A second request while Arming fails without
        // charging anything.
        if (state != State.Idle)
        {
            DEDebug.LogError("Unable to rearm - object not idle.");
            return false;
        }

        DECurrencyAmount cost = CalcCostToRearm();
        // The cost is deducted before the state changes, so a failed payment leaves the silo Idle.
        if (!world.DeductCurrency(cost.currencyType, cost.amount))
        {
            DEDebug.LogError("Unable to deduct currency!");
            return false;
        }

        rearmingEndsAt = world.now.Add(spreadsheet.GetTimeSpan("timeToRearm"));
        state = State.Arming;

        return true;
    }

    bool ProcessMessage_RearmSiloNow(DEObjectData message)
    {
        // Rearm-now only shortens an arming that is already in progress.
        if (state != State.Arming)
        {
            DEDebug.LogError("Unable to rearm now - object not re-arming!");
            return false;
        }

        DECurrencyAmount cost = CalcCostToRearmNow();
        if (!world.DeductCurrency(cost, "rearmSilo", "rearmSilo"))
        {
            DEDebug.LogError("Unable to deduct currency to rearm missile now!");
            return false;
        }

        FinishRearming();

        return true;
    }

    public override void Update()
    {
        base.Update();

        if (state == State.Arming)
        {
            // Fires strictly after the end time. FinishRearming then sets the state to Idle, so
            // this runs once per cycle.
            if (world.now.CompareTo(rearmingEndsAt) > 0)
            {
                FinishRearming();
            }
        }

        if (hitPoints > 0) // if alive, reset exploded flag
        {
            exploded = false;
        }
        else if (!exploded && world.battleMode)
        {
            // if dead, detonate missiles and cause damage
            for (int i = 0; i < housedUnits.Size(); i++)
            {
                // Housed units without a live object are instantiated at the silo's position, so
                // they can detonate.
                if (housedUnits.GetAt(i).obj == null)
                {
                    housedUnits.GetAt(i).obj = housedUnits.GetAt(i).InstantiateAsUnit();
                    housedUnits.GetAt(i).obj.world = world;
                    housedUnits.GetAt(i).obj.SetPosition(position3D);
                }

                DEObject_Unit_Missile missile = housedUnits.GetAt(i).obj as DEObject_Unit_Missile;
                if (missile != null)
                {
                    missile.RegisterKilledUnit();
                    missile.Detonate();
                }
            }
            exploded = true;
        }
    }

    void FinishRearming()
    {
        state = State.Idle;

        DEObject_Unit_Missile newMissile = DEObjectFactory.Create<DEObject_Unit_Missile>("missile");
        newMissile.level = level;
        // Resets the end time so that GetTimeLeftToRearm reads about zero after an early finish.
        rearmingEndsAt = world.now;
        // A missile that cannot be housed is only logged. The silo still returns to Idle.
        if (!HouseUnit(newMissile, false))
        {
            DEDebug.LogError("Failed housing missile!");
        }

        AudioManager.Play("ui_rearm_missile_silo_now");
    }

    public TimeSpan GetTimeLeftToRearm()
    {
        // Becomes negative once the end time has passed.
        return rearmingEndsAt.Subtract(world.now);
    }

    public float GetRearmPercentageComplete()
    {
        if (state == State.Idle) return 1;
        // For example, a timeToRearm of 1 hour with 15 minutes left gives 1 - 0.25 = 0.75. The
        // result is clamped, so negative time left or a time left longer than timeToRearm stays
        // within 0..1.
        return DE.Clamp01(1.0f-(float)(GetTimeLeftToRearm().TotalSeconds/spreadsheet.GetTimeSpan("timeToRearm").TotalSeconds));
    }

    public override void PopulateInfoGrid(DEObject.PopulateInfoGridDelegate addContentLine, bool forUpgrade)
    {
        // A local missile at the silo's level supplies the stats. It is only read and is not added
        // to the world here.
        DEObject_Unit_Missile missile = DEObjectFactory.Create<DEObject_Unit_Missile>("missile");
        missile.level = level;

        if (forUpgrade)
        {
            float origValue = missile.spreadsheet.damagePerAttack;
            // Raises the level to read next-level stats, then lowers it again before the next
            // read.
            ++missile.level;
            float newValue = missile.spreadsheet.damagePerAttack;
            --missile.level;
            addContentLine(UIText.Get("damage_missile"), DEObject.UpgradeDeltaDelegate(origValue, newValue), false);
            origValue = missile.spreadsheet.attackRange;
            ++missile.level;
            newValue = missile.spreadsheet.attackRange;
            --missile.level;
            addContentLine(UIText.Get("damage_missile_radius"), DEObject.UpgradeDeltaDelegate(origValue, newValue), false);

            addContentLine(null, null, true);
        }
        else
        {
            addContentLine(UIText.Get("damage_missile"), ()=>{
                return missile.spreadsheet.damagePerAttack.ToString("0");
            }, false);
            addContentLine(UIText.Get("damage_missile_radius"), ()=>{
                return missile.spreadsheet.attackRange.ToString("0.00");
            }, false);
            
            addContentLine(null, null, true);
        }

        // The base rows are added after the missile rows.
        base.PopulateInfoGrid(addContentLine, forUpgrade);
    }
}
