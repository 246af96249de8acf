using UnityEngine;

public static class Middleware
{
	// Starts with empty caches and the local sheets (Resources/Spreadsheets/<name>); the game may install another loader afterwards.
	public static void InitSpreadsheetSystem()
	{
		SpreadsheetCache.Reset();
		Priralin.Spreadsheet.loadStringFromResource = delegate(string name) {
			TextAsset asset = Resources.Load("Spreadsheets/" + name) as TextAsset;
			return asset != null ? asset.text : null;
		};
	}

	public static void Log(string message)
	{
		DEDebug.Log(message);
	}

	public static void LogError(string message)
	{
		DEDebug.LogError(message);
	}
}
