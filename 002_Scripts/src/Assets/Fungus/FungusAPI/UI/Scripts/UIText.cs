using UnityEngine;
using System.Collections.Generic;

namespace Priralin {
public static class UIText {
	public delegate string LanguageIdFunc();

	// Text sheets: row = text id, one column per language id
	private const string defaultLanguageId = "English";

	private static List<Spreadsheet> sheets = new List<Spreadsheet>();
	private static LanguageIdFunc languageIdFunc;

	public static void Init(Spreadsheet sheet, LanguageIdFunc languageId) {
		sheets.Clear();
		languageIdFunc = languageId;
		LoadAdditionalText(sheet);
	}

	public static void LoadAdditionalText(Spreadsheet sheet) {
		if (sheet != null)
			sheets.Add(sheet);
	}

	public static string Get(string textId, params object[] args) {
		string text = (textId != null) ? Lookup(textId) : null;
		if (text == null) {
			Debug.LogWarning("Missing text id: " + textId);
			return textId;
		}

		return (args != null && args.Length > 0) ? string.Format(text, args) : text;
	}

	private static string Lookup(string textId) {
		string languageId = (languageIdFunc != null) ? languageIdFunc() : defaultLanguageId;

		for (int i = 0; i < sheets.Count; i++) {
			string text = GetCell(sheets[i], textId, languageId);
			if (text == null || text.Length == 0)
				text = GetCell(sheets[i], textId, defaultLanguageId);
			if (text != null && text.Length > 0)
				return text;
		}

		return null;
	}

	private static string GetCell(Spreadsheet sheet, string row, string column) {
		return sheet.ContainsKey(row, column) ? sheet.GetString(row, column) : null;
	}
}
}
