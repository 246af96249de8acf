/*
 * Represents one objective. Only its id and claimed flag live in the object; every other property
 * is read afresh from the objectives spreadsheet row keyed by the id, or from UI text keys built
 * from it. IsClaimable picks a checker by the row's type column. Each checker splits the
 * comma-separated type_params and compares them with the game state. Claim runs that check again,
 * deposits the reward, marks the objective claimed and reports it to analytics.
 */
using System.Collections.Generic;

public class DEObjective
{
	/*	[data spreadsheet structure]
	 *	display_order (REQURED): tip display order. [number]
	 *	is_achievement : display achievement reach notification (if Game.authenticatedWithSocialPlatform == true) (if false - normal objective report). True/false.
	 *	currency_reward : reward to collect when claimed [currency reward]
	 *	disabled : objective not appear in list (this objective can't be complete). True/false
	 *	level : player level should be reached before this objective available for complete. [number]
	 *	pre_req: prerequisite objective Id that have to be finished [id number]
	 */

	private int _id;
	/// <summary>
	/// This is the only mutable state; it is set by the constructor and by Claim.
	/// </summary>
	private bool _claimed;

	public DEObjective(int id, bool claimed)
	{
		_id       = id;
		_claimed  = claimed;
	}
	
	public int id
	{
		get { return _id; }
	}
	
	public DECurrencyAmount reward
	{
		// The reward string is parsed again on every read.
		get { return DECurrencyAmount.FromString(DEObjectives.spreadsheet.GetString(_id.ToString(), "currency_reward")); }
	}

	public bool claimed
	{
		get { return _claimed; }
	}

	public int sortOrder
	{
		get { return DEObjectives.spreadsheet.GetInt(_id.ToString(), "display_order"); }
	}

	public int level
	{
		get { return DEObjectives.spreadsheet.GetInt(_id.ToString(), "level"); }
	}

	public string localizedTitle
	{
		// Objective 7 reads the text key "objective_7_t", and the description uses the "_d"
		// suffix.
		get { return Priralin.UIText.Get("objective_" + _id + "_t"); }
	}
	
	public string localizedDescription
	{
		get { return Priralin.UIText.Get("objective_" + _id + "_d"); }
	}

	public bool disabled
	{
		get { return DEObjectives.spreadsheet.GetBool(_id.ToString(), "disabled", false); }
	}

	public bool isAchievement
	{
		get { return DEObjectives.spreadsheet.GetBool(_id.ToString(), "is_achievement", false); }
	}

	public int preRequisite
	{
		get { return DEObjectives.spreadsheet.GetInt(_id.ToString(), "pre_req", -1); }
	}

	private string type
	{
		get { return DEObjectives.spreadsheet.GetString(_id.ToString(), "type"); }
	}

	private string typeParams
	{
		get { return DEObjectives.spreadsheet.GetString(_id.ToString(), "type_params"); }
	}

	public bool IsClaimable(DEGameState gs)
	{
		// A claimed or disabled objective is rejected before its type is even read.
		if (claimed || disabled)
			return false;

		if (type == "build_structures")
		{
			// build_structures counts only objects at level 1 or higher, while the two-parameter
			// train_units form passes 0 and counts any level.
			return CountObjectsWithIdObjective(gs, 1);
		}
		else if (type == "upgrade_structures")
		{
			return UpgradeStructuresObjective(gs);
		}
		else if (type == "upgrade_unit")
		{
			return UpgradeUnitObjective(gs);
		}
		else if (type == "train_units")
		{
			return TrainUnitsObjective(gs);
		}
		else if (type == "train_unit_types")
		{
			return TrainUnitTypesObjective(gs);
		}
		else if (type == "single_player_victory")
		{
			return SinglePlayerVictoryObjective(gs);
		}
		else if (type == "game_stats")
		{
			return GameStatsObjective(gs);
		}

		// An unknown type is logged and is never claimable.
		DEDebug.LogError("Invalid objective type. id=" + id + " type=" + type + " params=" + typeParams);
		
		return false;
	}

	private bool GameStatsObjective(DEGameState gs)
	{
		// The expected form is "condition,count", e.g. "attacksWon,10", which passes once
		// gs.gameStats.attacksWon is at least 10.
		string[] pars = typeParams.Split(',');
		int countParam;

		if (pars != null && pars.Length == 2 && int.TryParse(pars[1], out countParam))
		{
			string conditionParam = pars[0].Trim();

			if (conditionParam == "goldDug")
			{
				if (gs.gameStats.totalSpecialCurrencyCollectedFromMap >= countParam)
					return true;
			}
			else if (conditionParam == "spendA")
			{
				if (gs.gameStats.totalCurrencyASpend >= countParam)
					return true;
			}
			else if (conditionParam == "attacksWon")
			{
				if (gs.gameStats.attacksWon >= countParam)
					return true;
			}
			else if (conditionParam == "defensesWon")
			{
				if (gs.gameStats.defensesWon >= countParam)
					return true;
			}
			else if (conditionParam == "revengesWon")
			{
				if (gs.gameStats.revengesWon >= countParam)
					return true;
			}
			else if (conditionParam == "donatedTroops")
			{
				if (gs.gameStats.donatedTroops >= countParam)
					return true;
			}
			else if (conditionParam == "receivedTroops")
			{
				if (gs.gameStats.receivedTroops >= countParam)
					return true;
			}
			else if (conditionParam == "snitch")
			{
				if (gs.gameStats.snitchCount >= countParam)
					return true;
			}
			else if (conditionParam == "snitchedOn")
			{
				if (gs.gameStats.snitchedOnCount >= countParam)
					return true;
			}
			else
			{
				// An unrecognised condition name is logged and falls through to false.
				DEDebug.LogError("Objectives: Invalid p0=" + conditionParam);
			}
		}
		else
		{
			DEDebug.LogError("Invalid objective type_params: " + typeParams);
		}

		return false;
	}

	bool SinglePlayerVictoryObjective(DEGameState gs)
	{
		// The expected form is "levelId,percent", where the percent is on a 0-100 scale.
		string[] pars = typeParams.Split(',');
		int levelId;
		float minDestruction;
		if (!int.TryParse(pars[0], out levelId) ||
		    !float.TryParse(pars[1], out minDestruction))
		{
			ReportError();
			return false;
		}

		// This converts the percent to the 0-1 fraction stored in bestDestruction and lowers it
		// slightly: "3,50" becomes 0.49999, so a stored 0.5 passes despite float rounding.
		minDestruction = (minDestruction - 0.001f) / 100f;

		// The && chain stops at the first null or at a levelId past the array's length, before
		// indexing.
		return gs != null &&
			gs.gameStats != null &&
			gs.gameStats.singlePlayerLevelInfo != null &&
			levelId < gs.gameStats.singlePlayerLevelInfo.Length &&
			gs.gameStats.singlePlayerLevelInfo[levelId] != null &&
			gs.gameStats.singlePlayerLevelInfo[levelId].bestDestruction >= minDestruction;
	}

	/// <summary>
	/// type_params is a single count of distinct unit types. A unit counts only if it has a house
	/// that is not a prison and its type is not builder.
	/// </summary>
	bool TrainUnitTypesObjective(DEGameState gs)
	{
		int unitsCount;
		if (int.TryParse(typeParams, out unitsCount))
		{
			List<string> typesCounted = new List<string>();
			for (int unitIndex = 0; unitIndex < gs.UnitCount(); unitIndex++)
			{
				DEObject_Unit unit = gs.GetUnitByIndex(unitIndex);
				if (unit != null &&
					unit.house != null &&
					!(unit.house is DEObject_Prison) && // ignore units in captivity
					unit.objectTypeId != "builder" && // ignore builders
					!typesCounted.Contains(unit.objectTypeId))
				{
					typesCounted.Add(unit.objectTypeId);
				}
			}

			return typesCounted.Count >= unitsCount;
		}
		else
		{
			ReportError();
			return false;
		}
	}
	
	/// <summary>
	/// The expected form is "typeId,level", and only the tech level recorded by the first prison is
	/// consulted.
	/// </summary>
	bool UpgradeUnitObjective(DEGameState gs)
	{
		string[] pars = typeParams.Split(',');
		
		if (pars.Length < 2)
		{
			ReportError();
			return false;
		}
		
		string objectTypeId = pars[0].Trim();

		int level;
		if (!int.TryParse(pars[1].Trim(), out level))
		{
			ReportError();
			return false;
		}

		// Special case for prison: the prison tracks unit type levels for units
		// currently bring trained and held prisoner.
		int codeLevel = 0;
		DEObject_Prison prison = gs.RetrieveFirst<DEObject_Prison>();
		if (prison != null)
		{
			codeLevel = prison.GetCurrentTechLevelForObjectType(objectTypeId);
		}
			
		// Without a prison the level stays 0, so any required level above 0 fails.
		return codeLevel >= level;
	}
	
	bool TrainUnitsObjective(DEGameState gs)
	{
		string[] pars = typeParams.Split(',');
		// A single parameter compares the total housing space from CalcHousingSpace(false, true)
		// with the amount; two parameters count objects by type at any level.
		if (pars.Length == 1)
		{
			int amountOfUnits;
			if (int.TryParse(pars[0], out amountOfUnits))
			{
				int totalHousingSpace = gs.CalcHousingSpace(false, true);
				return totalHousingSpace >= amountOfUnits;
			}
			else
			{
				return false;
			}
		}
		else if (pars.Length == 2)
		{
			return CountObjectsWithIdObjective(gs, 0);
		}
		else
		{
			ReportError();
			return false;
		}
	}
	
	/// <summary>
	/// The expected form is "typeId,amount,level"; it passes when at least amount objects of that
	/// type are at or above level.
	/// </summary>
	bool UpgradeStructuresObjective(DEGameState gs)
	{
		string[] pars = typeParams.Split(',');
		
		if (pars.Length < 3)
		{
			ReportError();
			return false;
		}
		
		string objectTypeId = pars[0].Trim();
		
		int amountOfObjects;
		if (!int.TryParse(pars[1].Trim(), out amountOfObjects))
		{
			ReportError();
			return false;
		}
		
		int level;
		if (!int.TryParse(pars[2].Trim(), out level))
		{
			ReportError();
			return false;
		}
		
		int count = 0;
		
		for (int i = 0; i < gs.ObjectCount(); i++)
		{
			DEObject gameObject = gs.GetObjectByIndex(i) as DEObject;
			if (gameObject == null)
				continue;
			
			if (gameObject.objectTypeId == objectTypeId && gameObject.level >= level)
			{
				count++;
			}
		}
		
		return count >= amountOfObjects;
	}
	
	/// <summary>
	/// The expected form is "typeId,amount"; objects below minLevel are skipped before their type
	/// is compared.
	/// </summary>
	bool CountObjectsWithIdObjective(DEGameState gs, int minLevel)
	{
		string[] pars = typeParams.Split(',');
		if (pars.Length < 2)
		{
			ReportError();
			return false;
		}
		
		string objectTypeId = pars[0].Trim();
		
		int amountOfObjects;
		if (!int.TryParse(pars[1].Trim(), out amountOfObjects))
		{
			ReportError();
			return false;
		}
		
		int count = 0;
		
		for (int i = 0; i < gs.ObjectCount(); i++)
		{
			DEObject gameObject = gs.GetObjectByIndex(i) as DEObject;
			if (gameObject == null)
				continue;
			
			if (gameObject.level < minLevel)
				continue;
			
			if (gameObject.objectTypeId == objectTypeId)
			{
				count++;
			}
		}
		
		return count >= amountOfObjects;
	}

	void ReportError()
	{
		DEDebug.LogError("Error parsing parameters of objectiveId=" + _id);
	}

	public bool Claim(DEGameState gs)
	{
		if (!IsClaimable(gs) || _claimed)
			return false;
		
		// The currency is deposited before _claimed is set, and the reason tag includes the
		// objective id.
		gs.DepositCurrency(reward, "claimObjectiveReward", "claimObjectiveReward:"+id);
		
		_claimed = true;

		Analytics.ClaimedObjective(id);

		return true;
	}

    public override string ToString()
    {
        // Every property read here goes back to the spreadsheet or the UI text.
        return string.Format("[DEObjective: id={0}, claimed={1}, reward={2}, sortOrder={3}, level={4}, localizedTitle={5}, localizedDescription={6}, disabled={7}]", id, claimed, reward, sortOrder, level, localizedTitle, localizedDescription, disabled);
    }
}
