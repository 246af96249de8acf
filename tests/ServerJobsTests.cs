using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Priralin;
using UnityEngine;
using Xunit;

// The city planner, the device link, obstacles, the operator's settings and research, each from the player's own taps against
// the server stand-in, starting from players stored as new_game makes them.
public class ServerJobsTests {
	public ServerJobsTests() {
		// as Game.Start joins the sheets to the data files
		Spreadsheet.loadStringFromResource = DERemoteSpreadsheets.LoadStringFromResource;
		SpreadsheetCache.Reset();
	}

	// A new account's town (the game's default town with its roads), stored for worldId with its key; the prefs of its device
	static string[] StoredPlayer(string folder, int worldId, Action<DEGameState> change = null) {
		DEGameState town = DEDefaultGameState.Create();
		town.worldId = worldId;
		town.ProcessAddAndRemoveLists();
		foreach (DEObject_Structure structure in town.GetObjects<DEObject_Structure>())
			if (structure != null)
				structure.SurroundWithConnectionsIfNecessary();
		if (change != null)
			change(town);
		Save(Path.Combine(folder, "data", worldId + ".town"), town);
		File.WriteAllText(Path.Combine(folder, "data", worldId + ".key"), "key" + worldId);
		return new string[] { "pref HomeTownID " + worldId, "pref playerKey key" + worldId, "pref disableTutorials 1" };
	}

	static void Save(string file, DEGameState state) {
		state.ProcessAddAndRemoveLists();
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, state.ToData().ToBytes());
	}

	static DEGameState Stored(string folder, string file) {
		DEGameState state = DEGameState.FromData(DEObjectData.FromBytes(File.ReadAllBytes(Path.Combine(folder, "data", file))));
		state.ProcessAddAndRemoveLists();
		return state;
	}

	// Home, the news window that opens by itself some 550 frames in closed
	static string Home(PlayerHost host, string[] prefs) {
		host.Screen(prefs);
		ServerBootTests.WaitForScreen(host, "Town_Home");
		string screen = host.Screen("frames 800");
		return host.Screen("tap " + PlayerHost.At(screen, "closeButton"), "frames 30");
	}

	static string Tap(PlayerHost host, string screen, string id, string child = "btn", int frames = 30) {
		return host.Screen("tap " + PlayerHost.At(screen, id, child), "frames " + frames);
	}

	// The city planner's selector, its cards' thumbnails made: each card says "Loading..." until its layout and thumbnail are there
	static string Selector(PlayerHost host, string home) {
		string screen = Tap(host, home, "cityPlannerButton");
		for (int i = 0; i < 30 && screen.Contains("Loading"); i++)
			screen = host.Screen("frames 10");
		return screen;
	}

	[Fact]
	public void ThePlannersImportMoveRemoveAndRemoveAllAreStoredInTheLayoutAndDoneLeaves() {
		int port = PlayerHost.FreePort();
		string folder = ServerBootTests.GameFolder(port);
		string[] prefs = StoredPlayer(folder, 1000);
		Process server = ServerBootTests.StartServer(port, folder);
		try {
			using (PlayerHost host = new PlayerHost(Path.Combine(folder, "prefs.json"), folder)) {
				string screen = Selector(host, Home(host, prefs));
				Assert.DoesNotContain("Loading", screen);
				Assert.Contains("\"Empty\"", screen);
				screen = Tap(host, Tap(host, screen, "card_0", "-"), "button_edit");
				Assert.StartsWith("== screen Town_CityPlanner", screen);

				// an empty layout offers the town
				screen = host.Screen("frames 60");
				screen = Tap(host, screen, "confirm_button");
				screen = host.Screen("wait 1");
				int[] hutch = Array.ConvertAll(PlayerHost.At(screen, "hutch").Split(' '), int.Parse);
				screen = host.Screen("tap " + hutch[0] + " " + hutch[1], "frames 10",
					"drag " + hutch[0] + " " + hutch[1] + " " + (hutch[0] - 132) + " " + (hutch[1] - 64) + " 10", "frames 10", "tap 900 250", "frames 10");
				screen = host.Screen("tap " + PlayerHost.At(screen, "house"), "frames 10");
				screen = Tap(host, screen, "structureOptionsPanel", "iconButton", 10);
				Assert.DoesNotContain("house L1", screen);
				host.Screen("wait 5");
				DEGameState layout = Stored(folder, "1000.layout0");
				DEGameState town = Stored(folder, "1000.town");
				Assert.Null(layout.RetrieveFirst<DEObject_House>());
				Assert.NotEqual(town.RetrieveFirst<DEObject_Hutch>().position2D, layout.RetrieveFirst<DEObject_Hutch>().position2D);
				Assert.Equal(town.RetrieveFirst<DEObject_Hutch>().id, layout.RetrieveFirst<DEObject_Hutch>().id);

				screen = Tap(host, screen, "button_removeall");
				screen = Tap(host, screen, "confirm_button");
				screen = host.Screen("wait 5");
				Assert.Equal(0, Stored(folder, "1000.layout0").ObjectCount());

				// the emptied layout offers the town again
				screen = Tap(host, screen, "cancel_button");
				screen = Tap(host, screen, "button_done");
				Assert.StartsWith("== screen CityPlannerSelector", screen);
			}
		} finally {
			server.Kill();
		}
	}

	// Where a structure is on the screen from the mansion
	static int[] Offset(string screen, string type) {
		int[] at = Array.ConvertAll(PlayerHost.At(screen, type).Split(' '), int.Parse);
		int[] mansion = Array.ConvertAll(PlayerHost.At(screen, "highCommand").Split(' '), int.Parse);
		return new int[] { at[0] - mansion[0], at[1] - mansion[1] };
	}

	[Fact]
	public void ACopiedLayoutIsStoredAndUsingItMakesItTheTownAtTheNextLoad() {
		int port = PlayerHost.FreePort();
		string folder = ServerBootTests.GameFolder(port);
		string[] prefs = StoredPlayer(folder, 1000, delegate(DEGameState town) {
			// a layout with the hutch six tiles away
			DEGameState layout = DEGameState.FromData(town.ToData());
			layout.ProcessAddAndRemoveLists();
			layout.RetrieveFirst<DEObject_Hutch>().SetPosition(new Vector2(19.5f, 19.5f));
			Save(Path.Combine(folder, "data", "1000.layout0"), layout);
		});
		Process server = ServerBootTests.StartServer(port, folder);
		try {
			using (PlayerHost host = new PlayerHost(Path.Combine(folder, "prefs.json"), folder)) {
				string home = Home(host, prefs);
				string screen = Selector(host, home);
				screen = Tap(host, Tap(host, screen, "card_0", "-"), "button_copy");
				screen = Tap(host, screen, "card_1", "-");
				host.Screen("wait 2");
				Assert.Equal(new Vector2(19.5f, 19.5f), Stored(folder, "1000.layout1").RetrieveFirst<DEObject_Hutch>().position2D);

				screen = Tap(host, screen, "button_use");
				screen = Tap(host, screen, "confirm_button");
				ServerBootTests.WaitForScreen(host, "Town_Home");
				Assert.NotEqual(Offset(home, "hutch"), Offset(host.Screen("frames 500"), "hutch"));
				Assert.Equal(new Vector2(19.5f, 19.5f), Stored(folder, "1000.town").RetrieveFirst<DEObject_Hutch>().position2D);
			}
		} finally {
			server.Kill();
		}
	}

	// Settings, "Link a device", then the old or the new device's button
	static string DeviceLink(PlayerHost host, string[] prefs, string device) {
		string screen = Tap(host, Home(host, prefs), "settingsButton");
		screen = Tap(host, screen, "btn_devicelink", "inner_button");
		return Tap(host, screen, device, "btn");
	}

	[Fact]
	public void ALinkCodeFromTheOldDeviceOpensItsAccountOnTheNewDeviceAndAWrongCodeIsRefused() {
		int port = PlayerHost.FreePort();
		string folder = ServerBootTests.GameFolder(port);
		string[] oldDevice = StoredPlayer(folder, 1000, town => town.playerName = "Alice");
		string[] newDevice = StoredPlayer(folder, 1001, town => town.playerName = "Bob");
		string newPrefs = Path.Combine(folder, "new.json");
		Process server = ServerBootTests.StartServer(port, folder);
		try {
			string code;
			using (PlayerHost host = new PlayerHost(Path.Combine(folder, "old.json"), folder)) {
				DeviceLink(host, oldDevice, "btn_old_device");
				code = Regex.Match(ServerBootTests.WaitFor(host, "wait 1", "#FFFF00FF"), "#FFFF00FF([A-Z0-9]{12})#").Groups[1].Value;
			}
			Assert.Equal(12, code.Length);
			using (PlayerHost host = new PlayerHost(newPrefs, folder)) {
				string screen = DeviceLink(host, newDevice, "btn_new_device");
				screen = Tap(host, screen, "textInput", null, 5);
				screen = host.Screen("type ABCDEFGHJKLM", "frames 5");
				screen = Tap(host, screen, "btn_confirm", "btn", 10);
				screen = ServerBootTests.WaitFor(host, "wait 1", "This code is not valid.");
				Assert.Contains("This code is not valid.", screen);

				screen = host.Screen("tap " + PlayerHost.At(screen, "closeButton"), "frames 30");
				screen = Tap(host, screen, "settingsButton");
				screen = Tap(host, screen, "btn_devicelink", "inner_button");
				screen = Tap(host, screen, "btn_new_device", "btn");
				screen = Tap(host, screen, "textInput", null, 5);
				screen = host.Screen("type " + code, "frames 5");
				screen = Tap(host, screen, "btn_confirm", "btn", 10);
				screen = ServerBootTests.WaitFor(host, "wait 1", "account_details");
				Assert.Contains("\"Player: Alice Alliance: None\"", screen);

				screen = Tap(host, screen, "btn_confirm", "btn", 10);
				screen = ServerBootTests.WaitFor(host, "wait 1", "\"Alice\"");
				Assert.Contains("playerName Label [0,0 204x43] \"Alice\"", screen);
			}
			Assert.Contains("\"HomeTownID\":1000", File.ReadAllText(newPrefs));
		} finally {
			server.Kill();
		}
	}

	[Fact]
	public void ATownWithALawOfficeGetsObstaclesInTimeAndRemovingOneIsStored() {
		int port = PlayerHost.FreePort();
		string folder = ServerBootTests.GameFolder(port);
		string[] prefs = StoredPlayer(folder, 1000, delegate(DEGameState town) {
			DEDefaultGameState.Place(town, "lawOffice", new Vector2(33.5f, 33.5f));
			town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.Currency0, 500), "test", "test");
			// the last giveout 25 hours ago: two are due, one each 12 hours
			town.lastRemovableGiven = DateTime.Now.AddHours(-25);
		});
		Process server = ServerBootTests.StartServer(port, folder);
		try {
			using (PlayerHost host = new PlayerHost(Path.Combine(folder, "prefs.json"), folder)) {
				string screen = Home(host, prefs);
				Assert.Equal(2, Stored(folder, "1000.town").CountObjectsOfType<DEObject_Removable>());
				screen = host.Screen("pinch 568 320 400 100 10", "frames 30");
				Assert.Contains("removable L", screen);
				screen = host.Screen("tap " + PlayerHost.At(screen, "removable"), "frames 10");
				string[] lines = screen.Split('\n');
				int remove = Array.FindIndex(lines, l => l.EndsWith("\"Remove\""));
				screen = host.Screen("tap " + PlayerHost.At(lines[Array.FindLastIndex(lines, remove, l => l.TrimStart().StartsWith("btn "))], "btn"), "frames 10", "wait 5");
				Assert.Equal(1, Stored(folder, "1000.town").CountObjectsOfType<DEObject_Removable>());
			}
		} finally {
			server.Kill();
		}
	}

	[Theory]
	[InlineData("{\"maintenance\": true}", "\"Maintenance\"")]
	[InlineData("{\"version\": \"25\", \"url_android\": \"market://details?id=game\"}", "\"New version\"")]
	public void TheOperatorsSettingsFileShowsTheMaintenancePopupOrTheUpdatePrompt(string settings, string shown) {
		int port = PlayerHost.FreePort();
		string folder = ServerBootTests.GameFolder(port);
		string[] prefs = StoredPlayer(folder, 1000);
		File.WriteAllText(Path.Combine(folder, "data", "settings.json"), settings);
		Process server = ServerBootTests.StartServer(port, folder);
		try {
			using (PlayerHost host = new PlayerHost(Path.Combine(folder, "prefs.json"), folder)) {
				host.Screen(prefs);
				string screen = ServerBootTests.WaitFor(host, "wait 1", shown);
				Assert.Contains("popup_title Label", screen);
				Assert.Contains(shown, screen);
			}
		} finally {
			server.Kill();
		}
	}

	[Fact]
	public void ResearchOfAUnitStartedAtTheNewTownsPrisonIsStored() {
		int port = PlayerHost.FreePort();
		string folder = ServerBootTests.GameFolder(port);
		string[] prefs = StoredPlayer(folder, 1000, town => town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.LifeForce, 500), "test", "test"));
		Process server = ServerBootTests.StartServer(port, folder);
		try {
			using (PlayerHost host = new PlayerHost(Path.Combine(folder, "prefs.json"), folder)) {
				string screen = host.Screen("tap " + PlayerHost.At(Home(host, prefs), "prison"), "frames 10");
				string[] lines = screen.Split('\n');
				int research = Array.FindIndex(lines, l => l.EndsWith("\"Research\""));
				screen = host.Screen("tap " + PlayerHost.At(lines[Array.FindLastIndex(lines, research, l => l.TrimStart().StartsWith("btn "))], "btn"), "frames 30");
				lines = screen.Split('\n');
				int thief = Array.FindIndex(lines, l => l.EndsWith("\"Thief\""));
				screen = host.Screen("tap " + PlayerHost.At(lines[Array.FindLastIndex(lines, thief, l => l.TrimStart().StartsWith("inner_button "))], "inner_button"), "frames 30");
				lines = screen.Split('\n');
				research = Array.FindLastIndex(lines, l => l.EndsWith("\"Research\""));
				screen = host.Screen("tap " + PlayerHost.At(lines[research - 1], "btn"), "frames 30", "wait 5");
				Assert.Equal("thief", Stored(folder, "1000.town").RetrieveFirst<DEObject_Prison>().currentlyResearchingTech);
			}
		} finally {
			server.Kill();
		}
	}
}
