/*
 * Produces one currency over time for a 3x3 building and keeps it in a DECurrencyStorage.
 * Production accrues lazily. timeLastUpdated marks when units were last moved into storage, and
 * GetCurrentStorage adds what was earned since then, capped at capacity, to what is already
 * stored. Update moves that accrued amount into storage once more than 600 seconds have passed.
 * Collect and DepleteToPercentage also move it before they touch storage. Subclasses choose the
 * currency, may add an hourly bonus, and supply the collect sound and the need-storage message.
 */
using System;
using UnityEngine;
using Priralin;

public abstract class DEObject_Extractor : DEObject_ResourceHolder
{
    /// <summary>
    /// Starts at MaxValue. CheckTimeLastUpdated treats that as a future time and clamps it to
    /// world.now on the first Update or Save, so production is counted from that moment.
    /// </summary>
    public DateTime timeLastUpdated = DateTime.MaxValue;
    public DECurrencyStorage storage;
    private DECurrencyType _currencyType = DECurrencyType.INVALID;
    /// <summary>
    /// Caches the spreadsheet production rate per level. The -1000 starting level never matches a
    /// real level, so the first CalcProductionPerHour call always loads the rate.
    /// </summary>
    private int cachedCalcProductionPerHour_cachedValue = -1;
    private int CalcProductionPerHour_lastLevel = -1000;

    public DEObject_Extractor(DECurrencyType currencyType)
    {
        shape = new FShape_Rect(new Vector2(3, 3));
        _currencyType = currencyType;
        // An invalid currency is only logged, and the storage is still built with it.
        if (_currencyType >= DECurrencyType.SENTINEL)
        {
            DEDebug.LogError("Invalid currency type.");
        }
        storage = new DECurrencyStorage(currencyType, this);
    }

    public override Vector2 gridArea
    {
        get { return new Vector2(3,3); }
    }

    public override void Update()
    {
        CheckTimeLastUpdated();
        // Accrued units are moved into storage at most about once every ten minutes. In between,
        // GetCurrentStorage computes them on demand instead of depositing them.
        if (world.now.Subtract(timeLastUpdated).TotalSeconds > 600)
        {
            UpdateInternalStorage();
        }
        base.Update();
    }

    public TimeSpan timeSinceLastUpdated
    {
        get
        {
            TimeSpan span = TimeSpan.Zero;
            
            if (world != null)
            {
                span = world.now.Subtract(timeLastUpdated);
                if (span.TotalSeconds < 0)
                {
                    span = new TimeSpan(0); // takes care of having to deal with negative numbers if someone has set the system clock backwards
                }
            }

            return span;
        }
    }

    public int GetCurrentStorage()
    {
        return GetCurrentStorage(_currencyType);
    }

    public int GetCurrentStorage(DECurrencyType currencyType)
    {
        // Other currency types are not produced here, so they read as 0.
        if (currencyType == _currencyType)
        {
            return ComputeNotTrasferredStorage() + storage.GetUnitsStored();
        }

        return 0;
    }

    public int GetMaxStorage(DECurrencyType currencyType)
    {
        if (currencyType == _currencyType)
        {
            return storage.maxStorage;
        }

        return 0;
    }

    protected virtual int CalcHourlyProductionBonus()
    {
        return 0;
    }

    private int CalcProductionPerHour() 
    {
        // Only the spreadsheet rate is cached. The bonus is recomputed on every call, so a change
        // in the bonus shows up at once.
        if (CalcProductionPerHour_lastLevel != level)
        {
            cachedCalcProductionPerHour_cachedValue = spreadsheet.productionPerHour;
            CalcProductionPerHour_lastLevel = level;
        }
        
        return cachedCalcProductionPerHour_cachedValue + CalcHourlyProductionBonus();
    }

    public float CalcMinutesSinceLastCollectedBasedOnCurrentStorage()
    {
        // Converts stored units into minutes of production. For example, 50 units at 200 per hour
        // gives 50/200*60 = 15 minutes.
        return GetCurrentStorage()/(float)CalcProductionPerHour()*60.0f;
    }
    
    private int ComputeNotTrasferredStorage()
    {
        int productionPerHour = CalcProductionPerHour();
        // Multiplies the hours elapsed by the hourly rate and truncates the result. For example,
        // 2.5 hours at 100 per hour gives 250.
        int increment = (int)(timeSinceLastUpdated.TotalHours*productionPerHour);
        // Caps the result at spreadsheet.maxStorage. With 900 stored and a max of 1000, the 250
        // above returns 100, so stored plus accrued stays within that capacity.
        if (increment + storage.GetUnitsStored() < spreadsheet.maxStorage)
        {
            return increment;
        }
        else
        {
            return spreadsheet.maxStorage - storage.GetUnitsStored();
        }
    }

    public float percentageFull
    {
        get
        {
            // Divides the live total, including units not yet moved into storage, by the
            // spreadsheet capacity.
            return GetCurrentStorage()/(float)spreadsheet.maxStorage;
        }
    }

    private void CheckTimeLastUpdated()
    {
        // what this does: if timeLastUpdated is any time in the future, just fix it at 'now'
        if (timeLastUpdated.CompareTo(world.now) > 0)
        {
            timeLastUpdated = world.now;
        }
    }

    public override DEObjectData Save()
    {
        DEObjectData data = base.Save();
        // Clamps a future timestamp before it is written, so the saved time is never later than
        // world.now.
        CheckTimeLastUpdated();
        data.SetDate("timeLastUpdated", timeLastUpdated);
        data.SetData("storage", storage.Save());
        return data;
    }

    public override bool Restore(DEObjectData data)
    {
        if (base.Restore(data))
        {
            timeLastUpdated = data.GetDate("timeLastUpdated");
            storage.Restore(data.GetData("storage"));
            storage.ObtainStartingAmount();
            return true;
        }

        return false;
    }

    public void UpdateInternalStorage()
    {
        // This must be computed before timeLastUpdated is reset, because it reads
        // timeSinceLastUpdated. If the two lines were swapped, the deposit would always be 0.
        int notTransferred = ComputeNotTrasferredStorage();
        timeLastUpdated = world.now;
        
        // Applies a second cap against the storage object's own maxStorage, which is checked apart
        // from the spreadsheet value used in ComputeNotTrasferredStorage.
        if (notTransferred + storage.GetUnitsStored() > storage.maxStorage)
        {
            storage.Deposit(storage.maxStorage - storage.GetUnitsStored());
        }
        else
        {
            storage.Deposit(notTransferred);
        }
    }

    public override void DepleteToPercentage(float percentage)
    {
        // Moves accrued units into storage first, so the depletion also covers units earned since
        // the last update.
        UpdateInternalStorage();
        storage.DepleteToPercentage(percentage);
    }

    public int Collect()
    {
        UpdateInternalStorage();
        int availableUnits = storage.GetUnitsStored();
        // Empties the storage completely and returns the withdrawn count to the caller.
        storage.Withdraw(availableUnits);
        return availableUnits;
    }

    protected virtual void PlayCollectSound(float percentageCollected)
    {
        DEDebug.LogError("Not implemented.");
    }

    /// <summary>
    /// Called by subclasses when they receive a collect message, with their own currency type.
    /// </summary>
    protected void ProcessCollectMessage(DECurrencyType ct)
    {
        int availableUnits = Collect();
        if (availableUnits > 0)
        {
            int depositedUnits = world.DepositCurrency(DECurrencyAmount.Create(ct, availableUnits), "collectResource", "collectResource:"+ct);
            
            if (depositedUnits != availableUnits)
            {
                float maximum = GetMaxStorage(ct);
                PlayCollectSound(maximum > 0 ? DE.Clamp01(availableUnits / maximum) : 1.0f);
            }

            if (depositedUnits == availableUnits)
            {
                int currentAmount;
                int maximumAmount;
                world.CalcTotalCurrency(ct, out currentAmount, out maximumAmount);

                if (maximumAmount > 0)
                {
                    UserMessages.ReportId("not_enough_storage");
                }
                else
                {
                    ReportNeedStorage();
                }

                AudioManager.Play("ui_not_enough_storage_space_currency");
            }

            if (depositedUnits > 0)
            {
                storage.Deposit(depositedUnits);
            }
        }
    }

    protected virtual void ReportNeedStorage()
    {
        // children classes can override to report a more specific message (like "need goo storage")
    }

    public override void TakeHit(float points, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect)
    {
        base.TakeHit(points, hitDirection, attacker, createTakeHitEffect);

        // Computed after base.TakeHit has applied the damage, so the storage receives the health
        // fraction left after the hit.
        float percentHealthRemaining = hitPoints/CalcMaxHitPoints();
        storage.DeductCurrencyFromHit(percentHealthRemaining);
    }

    public override void PopulateInfoGrid(DEObject.PopulateInfoGridDelegate addContentLine, bool forUpgrade)
    {
        base.PopulateInfoGrid(addContentLine, forUpgrade);

        if (forUpgrade)
        {
            // Reads next-level values by raising level, reading the spreadsheet, then lowering
            // level again. Each raise must be undone before the next read, or the comparison would
            // be off by one level.
            int origValue = spreadsheet.productionPerHour;
            ++level;
            int newValue = spreadsheet.productionPerHour;
            --level;
            addContentLine(UIText.Get("production_per_hour"), DEObject.UpgradeDeltaDelegate(origValue, newValue), false);

            origValue = CalcHourlyProductionBonus();
            ++level;
            newValue = CalcHourlyProductionBonus();
            --level;
            if (newValue > 0)
            {
                addContentLine(UIText.Get("production_bonus"), DEObject.UpgradeDeltaDelegate(origValue, newValue), false);
            }

            addContentLine(null, null, true);

            origValue = spreadsheet.maxStorage;
            ++level;
            newValue = spreadsheet.maxStorage;
            --level;
            addContentLine(UIText.Get("capacity"), DEObject.UpgradeDeltaDelegate(origValue, newValue), false);
        }
        else
        {
            // These delegates read spreadsheet values when they are invoked, not when they are
            // added.
            addContentLine(UIText.Get("production_per_hour"), ()=>{
                return spreadsheet.productionPerHour.ToString();
            }, false);

            // The bonus and total rows appear only if a bonus exists at the time the grid is
            // built.
            if (CalcHourlyProductionBonus() > 0)
            {
                addContentLine(UIText.Get("production_bonus"), ()=>{
                    return "#FFFF00FF"+"+"+CalcHourlyProductionBonus().ToString();
                }, false);
                addContentLine(UIText.Get("production_total"), ()=>{
                    return "#55FF55FF"+CalcProductionPerHour().ToString();
                }, false);
            }
            
            addContentLine(null, null, true);

            addContentLine(UIText.Get("capacity"), ()=>{
                return spreadsheet.maxStorage.ToString();
            }, false);
        }
    }
}
