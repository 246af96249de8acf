using System;

/// <summary>
/// A henchman the player can hire: row "id" of the Henchmen spreadsheet (see DEHenchmen).
/// </summary>
public class DEHenchman
{
	public readonly int id;
	public readonly string nameTextId;
	public readonly string descriptionTextId;
	public readonly string iconSpriteId;
	public readonly DECurrencyAmount cost;
	public readonly int unlockOnLevel; // single player level index whose victory unlocks the henchman, -1 = none
	public readonly float cashProductionBonusMultiplier;
	public readonly float badBlueProductionBonusMultiplier;
	public readonly float goldProductionBonusMultiplier;
	public readonly int armorBonus;
	public readonly string[] objectsUnlocked;

	public DEHenchman(int id, Priralin.Spreadsheet sheet)
	{
		string row = id.ToString();
		this.id = id;
		nameTextId = sheet.GetString(row, "name_text_id");
		descriptionTextId = sheet.GetString(row, "description_text_id");
		iconSpriteId = sheet.GetString(row, "icon");
		cost = DECurrencyAmount.FromString(sheet.GetString(row, "cost"));
		unlockOnLevel = sheet.GetInt(row, "unlock_on_level", -1);
		cashProductionBonusMultiplier = sheet.GetFloat(row, "cash_bonus", 1f);
		badBlueProductionBonusMultiplier = sheet.GetFloat(row, "bad_blue_bonus", 1f);
		goldProductionBonusMultiplier = sheet.GetFloat(row, "gold_bonus", 1f);
		armorBonus = sheet.GetInt(row, "armor_bonus", 0);
		string objects = sheet.GetString(row, "objects_unlocked");
		objectsUnlocked = objects == null ? new string[0] : objects.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < objectsUnlocked.Length; i++)
		{
			objectsUnlocked[i] = objectsUnlocked[i].Trim();
		}
	}

	public bool UnlockConditionMet(DEGameState gameState)
	{
		// the level after unlockOnLevel is unlocked once unlockOnLevel has been won
		return gameState.unlockAllHenchmen || (unlockOnLevel >= 0 && DESinglePlayerLevelInfo.IsLevelUnlocked(gameState, unlockOnLevel + 1));
	}

	public bool UnlocksObjectTypeId(string objectTypeId)
	{
		return Array.IndexOf(objectsUnlocked, objectTypeId) >= 0;
	}
}
