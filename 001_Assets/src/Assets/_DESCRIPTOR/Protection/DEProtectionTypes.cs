/*
 * Loads the protection options once, on first use, from the Protection spreadsheet rows 0, 1, 2
 * and so on until a row lacks "days". Options can be fetched by list position or by id. GetById
 * searches linearly and returns null when no option matches.
 */
using System.Collections.Generic;

public static class DEProtectionTypes
{
	static List<DEProtectionType> list;
	
	static DEProtectionTypes()
	{
		list = new List<DEProtectionType>();
		Priralin.Spreadsheet sheet = SpreadsheetCache.GetByName("Protection");
		if (sheet == null)
		{
			DEDebug.LogError("Unable to load protection spreadsheet!");
		}
		
		// Testing for a null sheet in the loop condition leaves the list empty instead of throwing
		// when the sheet failed to load.
		for (int i = 0; sheet != null && sheet.ContainsKey(i.ToString(), "days"); i++)
		{
			string rowId = i.ToString();
			
			list.Add(new DEProtectionType(
				i,
				sheet.GetInt(rowId, "days"),
				sheet.GetInt(rowId, "cooldown"),
				DECurrencyAmount.FromString(sheet.GetString(rowId, "cost")),
				sheet.GetString(rowId, "text_id")
				)
			);
		}
	}
	
	public static int count
	{
		get { return list.Count; }
	}
	
	public static DEProtectionType Get(int index)
	{
		return list[index];
	}
	
	public static DEProtectionType GetById(int id)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].id == id)
				return list[i];
		}
		
		return null;
	}
}
