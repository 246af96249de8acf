using System.Collections.Generic;

/// <summary>
/// The henchmen, read from the spreadsheet "Henchmen": rows "0", "1", ... (the row number is the henchman id), columns
/// name_text_id (ends the list), description_text_id, icon, cost (currency string), unlock_on_level (int, default -1),
/// cash_bonus, bad_blue_bonus, gold_bonus (multipliers, default 1), armor_bonus (int), objects_unlocked (comma list of objectTypeIds).
/// </summary>
public static class DEHenchmen
{
	static List<DEHenchman> list;

	static DEHenchmen()
	{
		list = new List<DEHenchman>();
		Priralin.Spreadsheet sheet = SpreadsheetCache.GetByName("Henchmen");
		if (sheet == null)
		{
			DEDebug.LogError("Unable to load henchmen spreadsheet!");
		}

		for (int i = 0; sheet != null && sheet.ContainsKey(i.ToString(), "name_text_id"); i++)
		{
			list.Add(new DEHenchman(i, sheet));
		}
	}

	public static int count
	{
		get { return list.Count; }
	}

	// null when there is no henchman with that id
	public static DEHenchman Get(int index)
	{
		return index >= 0 && index < list.Count ? list[index] : null;
	}

	public static int CountUnlocked(DEGameState gameState)
	{
		int unlocked = 0;
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].UnlockConditionMet(gameState))
			{
				unlocked++;
			}
		}
		return unlocked;
	}

	/// <summary>
	/// The henchman that winning single player level levelId with this destruction unlocks, if the player did not have it yet.
	/// </summary>
	public static DEHenchman GetUnlockedHenchman(DEGameState gameState, int levelId, float percentageDestroyed)
	{
		if (percentageDestroyed < 0.5f)
		{
			return null;
		}
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].unlockOnLevel == levelId && !list[i].UnlockConditionMet(gameState))
			{
				return list[i];
			}
		}
		return null;
	}
}
