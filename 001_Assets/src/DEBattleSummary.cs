/*
 * Holds the outcome of one battle: who fought, the points and currencies taken, how much was
 * destroyed, which units died and where, and the structure hitpoints left behind. ToData and
 * FromData convert it to and from DEObjectData under matching keys, and FromString parses the text
 * form. Stars and the win flag are derived from percentageDestroyed. IsReasonablyClose compares
 * two summaries within tolerances, while VerboseCompareAgainstServersSummary demands exact matches
 * and logs every difference. Stored hitpoints can be recorded from structures and later applied
 * back to a game state, where they only ever lower hitpoints.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DEBattleSummary {
	public int id;
	public DateTime lastCommandTime = DateTime.MinValue;
	public int attackersPointChange;
	/// <summary>
	/// Always the negation of the attacker's change, so points are zero-sum and only the attacker's
	/// value is stored.
	/// </summary>
	public int defendersPointChange { get {return -attackersPointChange;} }
	public int lastCycle;
	
	/// <summary>
	/// Treated as a fraction of 1: the thresholds below are 0.5, 0.75 and 0.999.
	/// </summary>
	public float percentageDestroyed;
	public HousedUnits killedDefendingHousedUnits = new HousedUnits();
	public HousedUnits killedAttackingHousedUnits = new HousedUnits();
	
	/// <summary>
	/// Serialised as separately numbered keys rather than a nested object; see ToData.
	/// </summary>
	List<Vector2> killedUnitPositions = new List<Vector2>();
	
	public int currencyATaken;
	public int currencyBTaken;
	public bool revengeTaken;

	/// <summary>
	/// Maps a structure id, held as text, to that structure's hitpoints.
	/// </summary>
	DEObjectData newStructureHitpoints = new DEObjectData();

	public int defenderId;
	public string defenderName;
	public int defenderGroupId;
	public string defenderGroupName;
	public int defenderTotalPoints;
	public int defendersPower;
	
	public int attackerId;
	public string attackerName;
	public int attackerGroupId;
	public string attackerGroupName;
	public int attackerTotalPoints;
	public int attackersPower;

    public bool attackerWon {
        get {
            // Uses the same threshold as one star, so a win always earns at least one star.
            return percentageDestroyed >= 0.5f;            
        }
    }

    public int starsAwarded {
        get {
            return StarsAwarded(percentageDestroyed);            
        }
    }

    /// <summary>
    /// Trace: 0.8 gives 2 stars, 0.9995 gives 3 and 0.49 gives 0.
    /// </summary>
    public static int StarsAwarded(float percentageDestroyed) {
        if (percentageDestroyed >= 0.999f)
            return 3;
        else if (percentageDestroyed >= 0.75f)
            return 2;
        else if (percentageDestroyed >= 0.5f)
            return 1;
        else 
            return 0;
    }

	/// <summary>
	/// ToData writes these flags only when they are true, so a false flag adds no key.
	/// </summary>
	public bool error;
	public bool isRevenge;
	public bool finalised;
	public bool replayAvailable;

    /// <summary>
    /// Tolerances are total points within 5, destroyed fraction within 0.3, and each currency
    /// passing IsReasonablyCloseCurrency. So 40 points against 44 passes, and 0.2 destroyed against
    /// 0.6 fails.
    /// </summary>
    public bool IsReasonablyClose(DEBattleSummary other) {
        if (DE.Abs(other.attackerTotalPoints-attackerTotalPoints) > 5)
            return false;
        if (DE.Abs(other.percentageDestroyed-percentageDestroyed) > 0.3f)
            return false;
        if (!IsReasonablyCloseCurrency(other.currencyATaken,currencyATaken))
            return false;
        if (!IsReasonablyCloseCurrency(other.currencyBTaken,currencyBTaken))
            return false;
        return true;
    }

    /// <summary>
    /// Negative amounts never match, and zero matches only zero. When both amounts are under 5000
    /// they count as close whatever the gap. Otherwise the difference divided by the larger may be
    /// at most 0.4, so 10000 against 7000 (0.3) passes and 6000 against 3000 (0.5) fails.
    /// </summary>
    bool IsReasonablyCloseCurrency(int a, int b) {
        if (a < 0 || b < 0)
            return false;
        if (a <= 0 && b > 0)
            return false;
        if (b <= 0 && a > 0)
            return false;
        if (a < 5000 && b < 5000)
            return true;
        if (a > 0 || b > 0) {
            if (DE.Abs(a - b) / (float)DE.Max(a,b) > 0.4f) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Drops the per-unit detail and the hitpoints map but keeps every scalar field. Afterwards the
    /// killed-unit counts read as zero, so a later VerboseCompareAgainstServersSummary against a
    /// full summary reports those counts as different.
    /// </summary>
    public void MakeLightWeight() {
        killedDefendingHousedUnits = new HousedUnits();
        killedAttackingHousedUnits = new HousedUnits();
        killedUnitPositions = new List<Vector2>();
        newStructureHitpoints = new DEObjectData();
    }
                
	public DEObjectData ToData() {
		DEObjectData data = new DEObjectData();
		
		data.SetInt("id",id);
		data.SetInt("attackersPointChange",attackersPointChange);
		data.SetInt("currencyATaken",currencyATaken);
		data.SetInt("currencyBTaken",currencyBTaken);
		data.SetDate("lastCommandTime",lastCommandTime);
		data.SetInt("defenderId",defenderId);
		data.SetString("defenderName",defenderName);
		data.SetInt("defenderGroupId",defenderGroupId);
		data.SetString("defenderGroupName",defenderGroupName);
		data.SetInt("defenderTotalPoints",defenderTotalPoints);
		data.SetInt("defendersPower",defendersPower);
		data.SetInt("attackerId",attackerId);
		data.SetString("attackerName",attackerName);
		data.SetInt("attackerGroupId",attackerGroupId);
		data.SetString("attackerGroupName",attackerGroupName);
		data.SetInt("attackerTotalPoints",attackerTotalPoints);
		data.SetInt("attackersPower",attackersPower);
		data.SetFloat("percentageDestroyed",percentageDestroyed);
		
		data.SetData("killedDefendingHousedUnits",killedDefendingHousedUnits.Save());
		data.SetData("killedAttackingHousedUnits",killedAttackingHousedUnits.Save());
		
		data.SetData("newStructureHitpoints",newStructureHitpoints);

        if (error) 
            data.SetBool("error",error);
        if (isRevenge) 
            data.SetBool("isRevenge",isRevenge);
        if (finalised) 
            data.SetBool("finalised",finalised);
        if (revengeTaken) 
            data.SetBool("revengeTaken",revengeTaken);
		if (replayAvailable) 
			data.SetBool("replayAvailable",replayAvailable);

        data.SetInt("lastCycle", lastCycle);		

		// Positions get consecutive suffixes from 0. FromData reads them back until the first
		// missing index, so their order is kept.
		for(int i=0;i<killedUnitPositions.Count;i++) {
			data.SetVector2("killedUnitPositions_"+i,killedUnitPositions[i]);
		}

		return data;
	}
	
	/// <summary>
	/// Returns null only for null data. Absent keys fall back to the defaults given, which is -1
	/// for most ids and point totals.
	/// </summary>
	public static DEBattleSummary FromData(DEObjectData data) {
		DEBattleSummary summary = null;
		if(data!=null) {
			summary = new DEBattleSummary();
			
			summary.id = data.GetInt("id");
			summary.attackersPointChange = data.GetInt("attackersPointChange");
            summary.lastCycle = data.GetInt("lastCycle");
			summary.currencyATaken = data.GetInt("currencyATaken");
			summary.currencyBTaken = data.GetInt("currencyBTaken");
            summary.revengeTaken = data.GetBool("revengeTaken");
			summary.defenderId = data.GetInt("defenderId",-1);
			summary.defenderName = data.GetString("defenderName");
			summary.defenderGroupId = data.GetInt("defenderGroupId",-1);
			summary.defenderGroupName = data.GetString("defenderGroupName");
			summary.defenderTotalPoints = data.GetInt("defenderTotalPoints",-1);
			summary.defendersPower = data.GetInt("defendersPower",0);
			
			summary.attackerId = data.GetInt("attackerId");
			summary.attackerName = data.GetString("attackerName");
			summary.attackerGroupId = data.GetInt("attackerGroupId",-1);
			summary.attackerGroupName = data.GetString("attackerGroupName");
			summary.attackerTotalPoints = data.GetInt("attackerTotalPoints",-1);
			summary.attackersPower = data.GetInt("attackersPower",-1);
			
			summary.percentageDestroyed = data.GetFloat("percentageDestroyed",0);
			
			summary.killedDefendingHousedUnits = new HousedUnits();
			// A failed restore is replaced by a fresh empty set, so a partly restored one is never
			// kept.
			if(summary.killedDefendingHousedUnits.Restore(data.GetData("killedDefendingHousedUnits"))==false) {
				summary.killedDefendingHousedUnits = new HousedUnits();
			}
			
			summary.killedAttackingHousedUnits = new HousedUnits();
			if(summary.killedAttackingHousedUnits.Restore(data.GetData("killedAttackingHousedUnits"))==false) {
				summary.killedAttackingHousedUnits = new HousedUnits();
			}
			summary.killedUnitPositions = new List<Vector2>();
			for(int i=0;data.ContainsKey("killedUnitPositions_"+i);i++) {
				summary.killedUnitPositions.Add(data.GetVector2("killedUnitPositions_"+i));
			}
			
			summary.lastCommandTime = data.GetDate("lastCommandTime");
			
			summary.newStructureHitpoints = data.GetData("newStructureHitpoints");
						
			summary.error = data.GetBool("error");
			summary.isRevenge = data.GetBool("isRevenge");
			summary.finalised = data.GetBool("finalised");
			summary.replayAvailable = data.GetBool("replayAvailable");
        }
		return summary;
	}
	
	public static DEBattleSummary FromString(string s) {
		// Strings shorter than two characters are rejected before any parsing.
		if(s==null || s.Length<2)
			return null;
		
		DEObjectData data = DEObjectData.FromString(s);
		return FromData(data);
	}
	
	public override string ToString() {
		return ToData().ToString();
	}
	
	/// <summary>
	/// Null units are logged and ignored, so the sets hold no nulls.
	/// </summary>
	public void AddKilledDefendingHousedUnit(HousedUnit housedUnit) {
		if (housedUnit==null) {
			DEDebug.LogError("housedUnit is null");
			return;
		}
		killedDefendingHousedUnits.Add(housedUnit);
	}
	
	public void AddKilledAttackingHousedUnit(HousedUnit housedUnit) {
		if (housedUnit==null) {
			DEDebug.LogError("housedUnit is null");
			return;
		}
		killedAttackingHousedUnits.Add(housedUnit);
	}
	
	public void AddKilledUnitPosition(Vector2 p) {
		killedUnitPositions.Add(p);
	}
	
	/// <summary>
	/// Counts and reads only the defending units killed; the attacking set has no accessor here.
	/// </summary>
	public int KilledHousedUnitCount() {
		return killedDefendingHousedUnits.Size();
	}
	
	public HousedUnit GetKilledHousedUnit(int index) {
		return killedDefendingHousedUnits.GetAt(index);
	}
	
	public int KilledUnitPositionCount() {
		return killedUnitPositions.Count;
	}
	
	public Vector2 GetKilledUnitPosition(int index) {
		// Plain List indexing, so an index outside 0 to count minus one throws.
		return killedUnitPositions[index];
	}
	
	public void SetStructureHitpoints(DEObject_Structure structure) {
		// Keyed by the structure's id text; a second call for the same structure overwrites the
		// first.
		newStructureHitpoints.SetFloat(structure.id.ToString(),structure.hitPoints);
	}
	
	void UpdateStructureHitpoints(DEObject_Structure structure) {
		if (newStructureHitpoints.ContainsKey(structure.id.ToString())) {
			// Hitpoints can only go down here. The stored value is clamped to between 0 and the
			// structure's maximum, and the lower of that and the current value is kept. With
			// current 800 and maximum 1000, stored 300 gives 300, stored 1200 gives 800 and stored
			// -50 gives 0.
			structure.hitPoints = Mathf.Min(
				structure.hitPoints,
				Mathf.Clamp(newStructureHitpoints.GetFloat(structure.id.ToString()),0,structure.CalcMaxHitPoints()));
		}
	}
	
	public void UpdateStructureHitpoints(DEGameState gameState) {
		// Visits every object by index and applies stored hitpoints only to structures. Structures
		// with no stored entry are left as they are.
		for (int i=0; i<gameState.ObjectCount(); ++i) {
			DEObject_Structure structure = gameState.GetObjectByIndex(i) as DEObject_Structure;
			if (structure!=null) {
				UpdateStructureHitpoints(structure);
			}
		}
	}

	public bool VerboseCompareAgainstServersSummary(DEBattleSummary serverSummary) {
		bool result = false;
		// The flag turns true on any mismatch and never turns back. Every comparison runs
		// regardless, so each field that differs is logged. Killed units and positions are
		// compared by count only.
		result = (!CompareInts("id",id,serverSummary.id)) ? true : result;
        result = (!CompareBools("revengeTaken",revengeTaken,serverSummary.revengeTaken)) ? true : result;
		result = (!CompareInts("currencyATaken",currencyATaken,serverSummary.currencyATaken)) ? true : result;
		result = (!CompareInts("currencyBTaken",currencyBTaken,serverSummary.currencyBTaken)) ? true : result;
		result = (!CompareInts("attackersPointChange",attackersPointChange,serverSummary.attackersPointChange)) ? true : result;
		result = (!CompareFloats("percentageDestroyed",percentageDestroyed,serverSummary.percentageDestroyed)) ? true : result;
		result = (!CompareInts("defenderId",defenderId,serverSummary.defenderId)) ? true : result;
		result = (!CompareInts("killedHousedUnits",killedDefendingHousedUnits.Size(),serverSummary.killedDefendingHousedUnits.Size())) ? true : result;
		result = (!CompareInts("killedUnitPositions",killedUnitPositions.Count,serverSummary.killedUnitPositions.Count)) ? true : result;
		// True only when no field differed.
		return !result;
	}

	/// <summary>
	/// Each helper labels its first value client and its second server, so callers pass this
	/// summary's value first.
	/// </summary>
	bool CompareBools(string description,bool a, bool b) {
		if (a==b)
			return true;
		DEDebug.LogWarning("CompareBattleEndedMessages - "+description+" client="+a+" server="+b);		
		return false;
	}
	bool CompareInts(string description,int a, int b) {
		if (a==b)
			return true;
		DEDebug.LogWarning("CompareBattleEndedMessages - "+description+" client="+a+" server="+b);		
		return false;
	}
	bool CompareFloats(string description,float a, float b) {
		// Floats count as equal when they differ by less than 0.0001.
		if (Mathf.Abs(a-b) < 0.0001f)
			return true;
		DEDebug.LogWarning("CompareBattleEndedMessages - "+description+" client="+a+" server="+b);		
		return false;
	}
}
