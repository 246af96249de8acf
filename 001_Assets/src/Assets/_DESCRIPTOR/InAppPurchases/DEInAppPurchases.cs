using System.Collections.Generic;

/// <summary>
/// The in-app purchase catalogue, read from the spreadsheet "InAppPurchases": rows "0", "1", ..., columns
/// product_id (store product id, ends the list), title_text_id, promo_text_id, icon (sprite id), runes (premium currency delivered).
/// </summary>
public static class DEInAppPurchases
{
	public class IAPData
	{
		public string productId;
		public string titleTextId;
		public string promoTextId;
		public string icon;
		public int runes;
	}

	static List<IAPData> list;

	static DEInAppPurchases()
	{
		list = new List<IAPData>();
		Priralin.Spreadsheet sheet = SpreadsheetCache.GetByName("InAppPurchases");
		if (sheet == null)
		{
			DEDebug.LogError("Unable to load in app purchases spreadsheet!");
		}

		for (int i = 0; sheet != null && sheet.ContainsKey(i.ToString(), "product_id"); i++)
		{
			string row = i.ToString();
			IAPData data = new IAPData();
			data.productId = sheet.GetString(row, "product_id");
			data.titleTextId = sheet.GetString(row, "title_text_id");
			data.promoTextId = sheet.GetString(row, "promo_text_id");
			data.icon = sheet.GetString(row, "icon");
			data.runes = sheet.GetInt(row, "runes", 0);
			list.Add(data);
		}
	}

	// Google Play licence key, from the config file
	public static string googlePlayKey
	{
		get { return Game.configFileContents.GetString("google_play_key", null); }
	}

	public static int Count()
	{
		return list.Count;
	}

	public static IAPData GetData(int index)
	{
		return index >= 0 && index < list.Count ? list[index] : null;
	}

	public static IAPData GetData(string productId)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].productId == productId)
			{
				return list[i];
			}
		}
		return null;
	}
}
