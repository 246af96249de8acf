using System.Collections.Generic;
using System.Linq;
using Priralin;
using Xunit;

public class LanguageTests {
	[Fact]
	public void EveryRowOfBothTextTablesHasATextInEachLanguageTheSettingsOffer() {
		// the sheets as the game reads them (Game.Start), each language by the id UIText looks it up under
		Spreadsheet.loadStringFromResource = DERemoteSpreadsheets.LoadStringFromResource;
		List<string> empty = new List<string>();
		foreach (string table in new string[] { "Text_GameText", "Text_Objectives" }) {
			Spreadsheet sheet = new Spreadsheet(table, Spreadsheet.loadStringFromResource(table));
			// Keys are the first column of each row after the header, with blank keys dropped.
			string[] keys = Spreadsheet.loadStringFromResource(table).Split('\n').Skip(1).Select(l => l.Split('\t')[0].Trim()).Where(k => k != "").ToArray();
			// This guards against an empty sheet passing trivially.
			Assert.True(keys.Length > 20, table);
			for (int i = 0; i < DESupportedLanguages.count; i++)
				foreach (string key in keys)
					if (sheet.GetString(key, DESupportedLanguages.GetByIndex(i).languageId) == null)
						empty.Add(table + " " + key + " " + DESupportedLanguages.GetByIndex(i).languageId);
		}
		Assert.Empty(empty);
	}
}
