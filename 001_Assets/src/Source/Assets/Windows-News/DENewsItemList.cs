using System.Collections.Generic;

/// <summary>
/// The news feed, read from the spreadsheet "News": rows "0", "1", ..., columns item_id (int, ends the list) and
/// ui_xml (a single &lt;control&gt; element). Read on first use; Reset makes the next Get read the sheet again.
/// </summary>
public class DENewsItemList
{
	static DENewsItemList instance;

	List<DENewsItem> items = new List<DENewsItem>();

	public static DENewsItemList Get()
	{
		if (instance == null)
		{
			instance = new DENewsItemList();
			Priralin.Spreadsheet sheet = SpreadsheetCache.GetByName("News");
			for (int i = 0; sheet != null && sheet.ContainsKey(i.ToString(), "item_id"); i++)
			{
				DENewsItem item = new DENewsItem();
				item.itemId = sheet.GetInt(i.ToString(), "item_id");
				item.uiXML = sheet.GetString(i.ToString(), "ui_xml");
				instance.items.Add(item);
			}
		}
		return instance;
	}

	public static void Reset()
	{
		instance = null;
	}

	public int count
	{
		get { return items.Count; }
	}

	public DENewsItem Get(int index)
	{
		return items[index];
	}
}
