using System.Collections.Generic;
using Priralin;

// Sheets by name, parsed once from the text Spreadsheet.loadStringFromResource returns.
public static class SpreadsheetCache
{
	static Dictionary<string, Spreadsheet> sheets = new Dictionary<string, Spreadsheet>();

	public static Spreadsheet GetByName(string name)
	{
		Spreadsheet sheet;
		if (!sheets.TryGetValue(name, out sheet)) {
			string text = Spreadsheet.loadStringFromResource != null ? Spreadsheet.loadStringFromResource(name) : null;
			if (text == null)
				return null;
			sheet = new Spreadsheet(name, text);
			sheets[name] = sheet;
		}
		return sheet;
	}

	public static void Reset()
	{
		sheets.Clear();
	}
}
