/*
 * Tracks the tech level this facility has researched for each object type and runs at most one
 * timed research at a time. A "researchTech" message validates the type, checks the spreadsheet's
 * per-level columns, deducts currency and starts the timer. Update then finishes the research once
 * the world clock passes start plus duration, which raises the stored level by one. A
 * "finishResearch" message instead charges premium gold, priced from the remaining time, to
 * complete it at once. Levels and any running research persist through Save and Restore, and the
 * static GetTechLevel reports the highest level across all facilities in a game state.
 */
using System;

public abstract class DEObject_ResearchFacility : DEObject_PopulatableStructure
{
	/// <summary>
	/// Keyed by object type id; a type with no entry reads as level 1 through
	/// GetCurrentTechLevelForObjectType.
	/// </summary>
	private DEObjectData techLevels = new DEObjectData();
	private bool _researching = false;
	private string _researchTech;
	/// <summary>
	/// Meaningful only while _researching; StartUpgrade sets this and researchStarted together.
	/// </summary>
	private TimeSpan researchTime;
	private DateTime researchStarted;

	public bool researching { get { return _researching; } }
	public string currentlyResearchingTech { get { return _researchTech; } }
	
	public TimeSpan researchTimeElapsed { 
		get {
			// Elapsed time comes from the world clock against an absolute start date, so research
			// keeps running across save and restore.
			return researching ? world.now.Subtract(researchStarted) : TimeSpan.Zero;
		}
	}

	public TimeSpan researchTimeLeft {
		get {
			return researching ? researchTime.Subtract(researchTimeElapsed) : TimeSpan.Zero;
		}
	}

	public float researchPercentageComplete {
		get { 
			// Reports 1 when idle and is clamped to 0..1; a 20-hour research started 5 hours ago
			// gives 5/20 = 0.25.
			float perc = 1;
			if (researching)
				perc = (float)researchTimeElapsed.TotalSeconds/(float)researchTime.TotalSeconds;
			if (perc < 0) perc = 0;
			if (perc > 1) perc = 1;
			return perc;
		}
	}

	public override void Update()
	{
		base.Update();
		if (researching)
		{
			// Completion is only noticed on Update ticks, and a negative time left also finishes
			// the research.
			if (researchTimeLeft.TotalSeconds <= 0)
				FinishResearch();
		}
	}

	public override DEObjectData Save()
	{
		DEObjectData ret = base.Save();
		if (ret != null)
		{
			ret.SetData("techLevels", techLevels);
			ret.SetBool("researching", _researching);
			// The research fields are written only while active, and Restore reads them only when
			// the flag is set, so the two must stay in step.
			if (_researching)
			{
				ret.SetString("researchTech", _researchTech);
				ret.SetDate("researchStarted", researchStarted);
				ret.SetTimeSpan("researchTime", researchTime);
			}
		}
		return ret;
	}
	public override bool Restore(DEObjectData data)
	{
		if (!base.Restore(data))
			return false;
		techLevels = data.GetData("techLevels");
		// An empty container means every type falls back to level 1.
		if (techLevels == null)
			techLevels = new DEObjectData();
		_researching = data.GetBool("researching");
		if (_researching)
		{
			_researchTech = data.GetString("researchTech");
			if (_researchTech == null)
			{
				DEDebug.LogWarning("Error restoring Prison. Invalid researchtech");
				_researching = false;
			}
			researchStarted = data.GetDate("researchStarted");
			researchTime = data.GetTimeSpan("researchTime");
		}
		return true;
	}

	/// <summary>
	/// Does not charge currency; ProcessMessage deducts it before calling. The temporary unit only
	/// supplies the display name, and the reported level is the current level plus one.
	/// </summary>
	void StartUpgrade(string objectTypeId, TimeSpan researchTime)
	{
		DEObject_Unit tempObject = DEObjectFactory.Create<DEObject_Unit>(objectTypeId);
		string niceName = tempObject.spreadsheet.niceName;
		UserMessages.Report(Priralin.UIText.Get
		(
			"researching_object_level_n",niceName,(GetCurrentTechLevelForObjectType(objectTypeId)+1).ToString()
		));
		
		_researching = true;
		_researchTech = objectTypeId;
		this.researchTime = researchTime;
		researchStarted = world.now;
		
		AudioManager.Play("ui_research_start");
	}
	
	public int GetCurrentTechLevelForObjectType(string objectTypeId)
	{
		return techLevels.GetInt(objectTypeId, 1); //Default tech level is level 1
	}

	string GetSpreadsheetColumnForNextTechLevel(string objectTypeId, bool restrictToPrisonCurrentLevel)
	{
		int prisonLevel;
		return GetSpreadsheetColumnForNextTechLevel(objectTypeId, restrictToPrisonCurrentLevel, out prisonLevel);
	}
	
	/// <summary>
	/// Scans columns LVL1 up to the limit in the "&lt;type&gt;_allowedLevel" row and returns the
	/// first whose value equals current+1. Example: current level 2, LVL1 = 2, LVL2 = 3 gives
	/// "LVL2" and prisonLevel 2. Restricted scans stop at this facility's level, unrestricted ones
	/// at 100. Missing cells read -1 and never match, and the method outputs -1 and returns null
	/// when nothing matches.
	/// </summary>
	string GetSpreadsheetColumnForNextTechLevel(string objectTypeId, bool restrictToPrisonCurrentLevel, out int prisonLevel)
	{
		//Look for a prison level that allows this tech upgrade
		Priralin.Spreadsheet classSS = spreadsheet.rawSpreadsheet;
		int currentLevel = GetCurrentTechLevelForObjectType(objectTypeId);
		int maxPrisonLevel = restrictToPrisonCurrentLevel ? this.level : 100;
		for (int prisonLevelItr = 1; prisonLevelItr <= maxPrisonLevel; ++prisonLevelItr)
		{
			string columnName = "LVL" + prisonLevelItr;
			int nextLevel = classSS.GetInt(objectTypeId+"_allowedLevel", columnName, -1);
			if (nextLevel == currentLevel+1)
			{
				prisonLevel = prisonLevelItr;
				return columnName;
			}
		}
		prisonLevel = -1;
		return null;
	}

	public int GetRequiredLevelForNextResearch(string objectTypeId)
	{
		// -1 means no facility level up to 100 unlocks the next tech level.
		int prisonLevel = -1;
		GetSpreadsheetColumnForNextTechLevel(objectTypeId, false, out prisonLevel);
		return prisonLevel;
	}

	bool FinishResearch()
	{
		if (!researching)
		{
			UserMessages.ReportId("not_researching");
			return false;
		}
		if (_researchTech == null || _researchTech.Length < 2)
		{
			DEDebug.LogError("Invalid researchTech: " + _researchTech);
			return false;
		}
		// Adds one to the stored level, whatever the researched duration was.
		int newLevel = GetCurrentTechLevelForObjectType(_researchTech) + 1;
		techLevels.SetInt(_researchTech, newLevel);
		_researching = false;
		UserMessages.Report(Priralin.UIText.Get
		(
			"upgrade_complete",
			DEObject.FindNiceName(_researchTech),
			newLevel.ToString()
		));
		return true;
	}

	public override bool ProcessMessage(DEObjectData message)
	{
		if (message.GetString("id") == "finishResearch")
		{
			if (!researching)
			{
				UserMessages.ReportId("no_research_in_progress");
				return false;
			}
			if (CanFinishResearchNow())
			{
				// The price is recomputed at message time, so it shrinks as the research runs. Too
				// little gold, or a failed spend, falls through to the "need crystals" report.
				int crystalsNeeded = ComputeGoldForFinishingResearchNow();
				if (world.SpendGold(crystalsNeeded, "finishResearch", "finishResearch: "+currentlyResearchingTech))
				{
					FinishResearch();
					return true;
				}
			}
			UserMessages.Report(Priralin.UIText.Get("you_need_crystals_to_finish_research_now", ComputeGoldForFinishingResearchNow().ToString()));
			return false;
		}
		if (message.GetString("id") == "researchTech")
		{
			// Checks run in order: not upgrading, not already researching, a plausible id, below
			// the max level, unlocked at this facility's level, and spreadsheet data present.
			if (upgrading)
			{
				UserMessages.ReportId("cannot_research_while_upgrading");
				return false;
			}
			if (researching)
			{
				UserMessages.ReportId("research_already_in_progress");
				return false;
			}
			string objectTypeId = message.GetString("objectTypeId");
			if (objectTypeId == null || objectTypeId.Length < 2)
			{
				UserMessages.ReportId("invalid_object");
				return false;
			}
			if (MaxLevelReached(objectTypeId))
			{
				UserMessages.ReportId("max_level_already_reached");
				return false;
			}
			// Because the restricted scan returns the first match, the unrestricted scan in
			// GetResearchData finds the same column.
			if (!IsUpgradeAllowed(objectTypeId))
			{
				UserMessages.ReportId("needs_prison_upgrade");
				return false;
			}
			int newLevel;
			DECurrencyType currencyType;
			int currencyAmount;
			TimeSpan researchTime;
			if (!GetResearchData(objectTypeId, out newLevel, out currencyType, out currencyAmount, out researchTime))
			{
				UserMessages.ReportId("unable_to_locate_upgrade_data");
				return false;
			}
			// The returned column always holds current+1, so this guards against the level
			// changing between the two lookups.
			if (newLevel-1 != GetCurrentTechLevelForObjectType(objectTypeId))
			{
				DEDebug.LogError("Invalid tech level");
				return false;
			}
			// Currency is taken before research starts. Currency0 failures use the silver text,
			// and every other type uses the lifeforce text.
			if (!world.DeductCurrency(currencyType, currencyAmount))
			{
				string messageId = "you_need_lifeforce_to_upgrade";
				if (currencyType == DECurrencyType.Currency0)
					messageId = "you_need_silver_to_upgrade";
				UserMessages.Report(Priralin.UIText.Get(messageId, currencyAmount.ToString()));
				return false;
			}
			StartUpgrade(objectTypeId, researchTime);
			return true;
		}
		if (message.GetString("id") == "upgrade")
		{
			if (researching)
			{
				UserMessages.ReportId("");
				return false;
			}
		}
		return base.ProcessMessage(message);
	}

	public bool MaxLevelReached(string objectTypeId)
	{
		// A missing "_maxLevel" entry reads -1, so any level counts as maxed and research is
		// refused.
		int maxLevel = spreadsheet.GetInt(objectTypeId + "_maxLevel", -1);
		return GetCurrentTechLevelForObjectType(objectTypeId) >= maxLevel;
	}

	public bool IsUpgradeAllowed(string objectTypeId)
	{
		string columnName = GetSpreadsheetColumnForNextTechLevel(objectTypeId, true);
		if (columnName == null || columnName.Length < 2)
		{
			return false;
		}
		return true;
	}

	public bool GetResearchData(string objectTypeId, out int nextLevel, out DECurrencyType currencyType, out int currencyCost, out TimeSpan researchTime)
	{
		string columnName = GetSpreadsheetColumnForNextTechLevel(objectTypeId, false);
		if (columnName == null || columnName.Length < 2)
		{
			nextLevel = -1;
			currencyCost = 0;
			researchTime = TimeSpan.Zero;
			currencyType = DECurrencyType.INVALID;
			UserMessages.ReportId("cannot_upgrade_during_research");
			return false;
		}
		Priralin.Spreadsheet classSS = spreadsheet.rawSpreadsheet;
		nextLevel = classSS.GetInt(objectTypeId+"_allowedLevel", columnName, 0);
		// A currency A cost equal to this sentinel means the cell is absent; the code then
		// switches to LifeForce and reads the currency B cost.
		const int INVALID_COST = 999999999;
		currencyType = DECurrencyType.Currency0;
		currencyCost = classSS.GetInt(objectTypeId+"_currencyACost", columnName, INVALID_COST);
		if (currencyCost == INVALID_COST)
		{
			currencyType = DECurrencyType.LifeForce;
			currencyCost = classSS.GetInt(objectTypeId+"_currencyBCost", columnName, 99999999);
		}
		if (currencyCost == INVALID_COST)
		{
			nextLevel = -1;
			currencyCost = 0;
			researchTime = TimeSpan.Zero;
			currencyType = DECurrencyType.INVALID;
			DEDebug.LogError("Unable to retrieve upgrade cost");
			return false;
		}
		// Falls back to 20 days when the "_time" cell is missing.
		researchTime = classSS.GetTimeSpan(objectTypeId+"_time", columnName, new TimeSpan(20, 0, 0, 0));
		return true;
	}
	
	public int ComputeGoldForFinishingResearchNow()
	{
		if (researching)
		{
			// The premium price depends only on the remaining hours.
			return DECurrencyCalculator.TimeToPremiumCurrency(researchTimeLeft.TotalHours);
		}
		else
		{
			return 0;
		}
	}
	
	public bool CanFinishResearchNow()
	{
		if (researching)
		{
			if (world.gold >= ComputeGoldForFinishingResearchNow())
				return true;
		}
		return false;
	}

	public static int GetTechLevel(string objectTypeId, DEGameState gameState)
	{
		// Starting at 1 means the result is at least 1 even when no facility exists or none has
		// researched the type.
		int totalTechLevel = 1;
		for (int i=0; i<gameState.ObjectCount(); ++i)
		{
			DEObject_ResearchFacility researchFacility = gameState.GetObjectByIndex(i) as DEObject_ResearchFacility;
			if (researchFacility != null)
			{
				totalTechLevel = DE.Max(researchFacility.GetCurrentTechLevelForObjectType(objectTypeId), totalTechLevel);
			}
		}
		return totalTechLevel;
	}
}
