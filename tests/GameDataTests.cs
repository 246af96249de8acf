using System;
using System.Collections.Generic;
using System.IO;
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

	[Fact(Skip = "needs the unit atlases (UI XML and atlas issue)")]
	public void EveryRegisteredObjectTypeFindsEachValueItsCodeReadsAtEachLevel() {
		StringWriter errors = new StringWriter();
		TextWriter stderr = Console.Error;
		Console.SetError(errors);
		List<string> checkedTypes = new List<string>();
		try {
			foreach (DEObjectFactory.ObjectCreator create in DEObjectFactory.creators.Values) {
				DEObject obj = create() as DEObject;
				if (obj is DEObject_Projectile || checkedTypes.Contains(obj.objectTypeId))
					continue;
				checkedTypes.Add(obj.objectTypeId);
				DEGameState world = DEDefaultGameState.Create();
				world.AddObject(obj);
				world.ProcessAddAndRemoveLists();
				int maxLevel = obj.spreadsheet.maxLevel;
				for (int level = obj is DEObject_Removable ? 0 : 1; level <= maxLevel; level++) {
					obj.level = level;
					obj.CalcMaxHitPoints();
					DEObject.GetCost(obj);
					obj.GetShopWindowText();
					obj.PopulateInfoGrid(delegate(string text, UIHandler_SetLabelFunc.GetTextDelegate getText, bool space) {
						if (getText != null)
							getText();
					}, level < maxLevel);
				}
			}
		} finally {
			Console.SetError(stderr);
		}
		Assert.True(checkedTypes.Count > 30);
		Assert.Equal("", errors.ToString());
	}

	[Fact]
	public void EveryTextIdTheCodeAsksForByNameIsInTheTextTable() {
		string root = AppContext.BaseDirectory;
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
		Assert.True(found > 300);
		Assert.Empty(missing);
	}
}
