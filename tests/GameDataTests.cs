using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Priralin;
using Xunit;

public class GameDataTests {
	public GameDataTests() {
		// as Game.Start and Game.InitUISystem join the sheets and the texts to the data files
		Spreadsheet.loadStringFromResource = DERemoteSpreadsheets.LoadStringFromResource;
		SpreadsheetCache.Reset();
		DELanguageSetting.InitDefaultLanguage();
		UIText.Init(SpreadsheetCache.GetByName("Text_GameText"), DELanguageSetting.CurrentLanguageId);
	}

	[Fact]
	public void EveryRegisteredObjectTypeFindsEachValueItsCodeReadsAtEachLevel() {
		StringWriter errors = new StringWriter();
		TextWriter stderr = Console.Error;
		// Game code logs its errors to stderr, so they are captured here and checked after the
		// loop.
		Console.SetError(errors);
		List<string> checkedTypes = new List<string>();
		try {
			foreach (DEObjectFactory.ObjectCreator create in DEObjectFactory.creators.Values) {
				DEObject obj = create() as DEObject;
				// Several creators can make the same type id, which is checked once. Projectiles
				// are skipped.
				if (obj is DEObject_Projectile || checkedTypes.Contains(obj.objectTypeId))
					continue;
				checkedTypes.Add(obj.objectTypeId);
				DEGameState world = DEDefaultGameState.Create();
				// The object gets an id and joins the world's objects before any value is read, as
				// in play.
				obj.id = world.NextFixedObjectId();
				world.AddObject(obj);
				world.ProcessAddAndRemoveLists();
				// structures from 0 (under construction) to their maxLevel; the others as far as their sheet goes
				int maxLevel = obj is DEObject_Structure ? obj.spreadsheet.maxLevel : int.MaxValue;
				// Non-structures stop at their sheet's first missing LVL row. Structures also stop
				// at maxLevel, whichever comes first.
				for (int level = obj is DEObject_Structure ? 0 : 1; level <= maxLevel && HasLevel(obj, level); level++) {
					obj.level = level;
					obj.CalcMaxHitPoints();
					DEObject.GetCost(obj);
					if (!(obj is DEObject_Removable))
						obj.GetShopWindowText();
					// Each lazy text getter is called too, so texts read only on display are
					// checked.
					obj.PopulateInfoGrid(delegate(string text, UIHandler_SetLabelFunc.GetTextDelegate getText, bool space) {
						if (getText != null)
							getText();
					}, level < maxLevel && HasLevel(obj, level + 1));
				}
			}
		} finally {
			Console.SetError(stderr);
		}
		// This guards against an empty factory passing trivially.
		Assert.True(checkedTypes.Count > 30);
		// Repeated errors across levels are listed once.
		string logged = string.Join("\n", errors.ToString().Split('\n').Where(l => l.StartsWith("Error")).Distinct());
		Assert.True(logged == "", logged);
	}

	static bool HasLevel(DEObject obj, int level) {
		// Each level has a row keyed "LVL" plus its number, so level 0 is "LVL0".
		return obj.spreadsheet.rawSpreadsheet.ContainsKey("niceName", "LVL" + level);
	}

	[Fact]
	public void EveryTextIdTheCodeAsksForByNameIsInTheTextTable() {
		string root = AppContext.BaseDirectory;
		// The walk goes up from the build output to the project folder.
		while (!File.Exists(Path.Combine(root, "Game.csproj")))
			root = Path.GetDirectoryName(root);
		Spreadsheet text = SpreadsheetCache.GetByName("Text_GameText");
		List<string> missing = new List<string>();
		int found = 0;
		foreach (string folder in new string[] { "001_Assets/src", "002_Scripts/src" })
			foreach (string file in Directory.GetFiles(Path.Combine(root, folder), "*.cs", SearchOption.AllDirectories))
				foreach (Match m in Regex.Matches(File.ReadAllText(file), "UIText\\.Get\\(\\s*\"([^\"]+)\"\\s*[,)]")) {
					found++;
					if (!text.ContainsKey(m.Groups[1].Value, "English") && !missing.Contains(m.Groups[1].Value))
						missing.Add(m.Groups[1].Value);
				}
		// This guards against the regex matching nothing and the test passing empty.
		Assert.True(found > 300);
		Assert.Empty(missing);
	}
}
