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
		// This replaces all sheets. A null languageId reads the default language.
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
			// A missing id gives the id itself (null for a null id) and logs a warning.
			return textId;
		}

		// Text is formatted only when there are arguments, so braces in plain text are left as
		// they are.
		return (args != null && args.Length > 0) ? string.Format(text, args) : text;
	}

	private static string Lookup(string textId) {
		string languageId = (languageIdFunc != null) ? languageIdFunc() : defaultLanguageId;

		// an empty or missing cell reads as null: the text falls back to the default language
		for (int i = 0; i < sheets.Count; i++) {
			// Earlier sheets win. An earlier sheet's default-language cell beats a later sheet's
			// cell in the current language.
			string text = sheets[i].GetString(textId, languageId) ?? sheets[i].GetString(textId, defaultLanguageId);
			if (text != null)
				return text;
		}

		return null;
	}
}
}
