using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The city planner, the device link, the Facebook login, obstacles, the operator's settings, the name dialog and research, each
// from the player's own taps against the server stand-in, starting from players stored as new_game makes them.
public class ServerJobsTests {
	readonly int port = PlayerHost.FreePort();
	readonly string folder;

	/// <summary>
	/// xUnit makes a new instance for each test, so every test has its own port and folder.
	/// </summary>
	public ServerJobsTests() {
		folder = ServerBootTests.GameFolder(port);
	}

	static string Tap(PlayerHost host, string screen, string id, string child = "btn", int frames = 30) {
		return host.Screen("tap " + PlayerHost.At(screen, id, child), "frames " + frames);
	}

	// The city planner's selector, its cards' thumbnails made: each card says "Loading..." until its layout and thumbnail are there
	static string Selector(PlayerHost host, string home) {
		string screen = Tap(host, home, "cityPlannerButton");
		// This polls up to 30 times, 10 frames each. The screen returned may still show Loading,
		// which the caller asserts on.
		for (int i = 0; i < 30 && screen.Contains("Loading"); i++)
			screen = host.Screen("frames 10");
		return screen;
	}

	[Fact]
	public void ThePlannersImportMoveRemoveAndRemoveAllAreStoredInTheLayoutAndDoneLeaves() {
		StoredTowns.Store(folder, 1000);
		StoredTowns.Play(port, folder, 1000, (host, screen) => {
			screen = Selector(host, screen);
			Assert.DoesNotContain("Loading", screen);
			Assert.Contains("\"Empty\"", screen);
			// This opens the first card, then its edit button.
			screen = Tap(host, Tap(host, screen, "card_0", "-"), "button_edit");
			Assert.StartsWith("== screen Town_CityPlanner", screen);

			// an empty layout offers the town
			screen = host.Screen("frames 60");
			// This accepts the town offered for the empty layout.
			screen = Tap(host, screen, "confirm_button");
			screen = host.Screen("wait 1");
			// The hutch is moved the same way as in the boot test, 132 left and 64 up.
			int[] hutch = Array.ConvertAll(PlayerHost.At(screen, "hutch").Split(' '), int.Parse);
			screen = host.Screen("tap " + hutch[0] + " " + hutch[1], "frames 10",
				"drag " + hutch[0] + " " + hutch[1] + " " + (hutch[0] - 132) + " " + (hutch[1] - 64) + " 10", "frames 10", "tap 900 250", "frames 10");
			screen = host.Screen("tap " + PlayerHost.At(screen, "house"), "frames 10");
			// The options panel's icon button removes the house from the layout.
			screen = Tap(host, screen, "structureOptionsPanel", "iconButton", 10);
			Assert.DoesNotContain("house L1", screen);
			// This lets the edits reach the server before the stored files are read.
			host.Screen("wait 5");
			DEGameState layout = StoredTowns.Stored(folder, 1000, "layout0");
			DEGameState town = StoredTowns.Stored(folder, 1000);
			// The layout is stored apart from the town. The house is gone only from the layout,
			// and the hutch keeps its id but not its position.
			Assert.Null(layout.RetrieveFirst<DEObject_House>());
			Assert.NotEqual(town.RetrieveFirst<DEObject_Hutch>().position2D, layout.RetrieveFirst<DEObject_Hutch>().position2D);
			Assert.Equal(town.RetrieveFirst<DEObject_Hutch>().id, layout.RetrieveFirst<DEObject_Hutch>().id);

			screen = Tap(host, screen, "button_removeall");
			screen = Tap(host, screen, "confirm_button");
			screen = host.Screen("wait 5");
			Assert.Equal(0, StoredTowns.Stored(folder, 1000, "layout0").ObjectCount());

			// the emptied layout offers the town again
			screen = Tap(host, screen, "cancel_button");
			screen = Tap(host, screen, "button_done");
			Assert.StartsWith("== screen CityPlannerSelector", screen);
		});
	}

	// Where a structure is on the screen from the mansion
	static int[] Offset(string screen, string type) {
		// Offsets are taken from the mansion so the comparison does not depend on where the camera
		// stands after a load.
		int[] at = Array.ConvertAll(PlayerHost.At(screen, type).Split(' '), int.Parse);
		int[] mansion = Array.ConvertAll(PlayerHost.At(screen, "highCommand").Split(' '), int.Parse);
		return new int[] { at[0] - mansion[0], at[1] - mansion[1] };
	}

	[Fact]
	public void ACopiedLayoutIsStoredAndUsingItMakesItTheTownAtTheNextLoad() {
		// a layout with the hutch six tiles away
		StoredTowns.Store(folder, 1000);
		DEGameState layout = StoredTowns.Stored(folder, 1000);
		layout.RetrieveFirst<DEObject_Hutch>().SetPosition(new Vector2(19.5f, 19.5f));
		StoredTowns.Save(folder, layout, "layout0");
		StoredTowns.Play(port, folder, 1000, (host, home) => {
			string screen = Selector(host, home);
			// This copies the first card into the second, which is stored as layout1 with the same
			// hutch position.
			screen = Tap(host, Tap(host, screen, "card_0", "-"), "button_copy");
			screen = Tap(host, screen, "card_1", "-");
			host.Screen("wait 2");
			Assert.Equal(new Vector2(19.5f, 19.5f), StoredTowns.Stored(folder, 1000, "layout1").RetrieveFirst<DEObject_Hutch>().position2D);

			screen = Tap(host, screen, "button_use");
			screen = Tap(host, screen, "confirm_button");
			ServerBootTests.WaitForScreen(host, "Town_Home");
			// home is the screen from before the layout was used.
			Assert.NotEqual(Offset(home, "hutch"), Offset(host.Screen("frames 500"), "hutch"));
			Assert.Equal(new Vector2(19.5f, 19.5f), StoredTowns.Stored(folder, 1000).RetrieveFirst<DEObject_Hutch>().position2D);
		});
	}

	// Settings, "Link a device", then the old or the new device's button
	static string DeviceLink(PlayerHost host, string home, string device) {
		string screen = Tap(host, home, "settingsButton");
		screen = Tap(host, screen, "btn_devicelink", "inner_button");
		return Tap(host, screen, device, "btn");
	}

	[Fact]
	public void ALinkCodeFromTheOldDeviceOpensItsAccountOnTheNewDeviceAndAWrongCodeIsRefused() {
		StoredTowns.Store(folder, 1000, "Alice");
		StoredTowns.Store(folder, 1001, "Bob");
		ServerBootTests.WithServer(port, folder, () => {
			string code, screen;
			using (PlayerHost host = StoredTowns.Home(folder, 1000, out screen)) {
				DeviceLink(host, screen, "btn_old_device");
				// The code is the 12 capitals or digits after the colour tag #FFFF00FF. With no
				// match it is empty, and the length check below fails.
				code = Regex.Match(ServerBootTests.WaitFor(host, "wait 1", "#FFFF00FF"), "#FFFF00FF([A-Z0-9]{12})#").Groups[1].Value;
			}
			Assert.Equal(12, code.Length);
			using (PlayerHost host = StoredTowns.Home(folder, 1001, out screen)) {
				screen = DeviceLink(host, screen, "btn_new_device");
				screen = Tap(host, screen, "textInput", null, 5);
				// These are twelve characters, the length of a real code, typed before the real
				// one.
				screen = host.Screen("type ABCDEFGHJKLM", "frames 5");
				screen = Tap(host, screen, "btn_confirm", "btn", 10);
				screen = ServerBootTests.WaitFor(host, "wait 1", "This code is not valid.");
				Assert.Contains("This code is not valid.", screen);

				// The refusal closes the chain, so it is opened again from settings.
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
			// Bob's prefs file now names Alice's town.
			Assert.Contains("\"HomeTownID\":1000", File.ReadAllText(Path.Combine(folder, "1001.json")));
		});
	}

	// Settings' Facebook button, which logs in or out
	static string Facebook(PlayerHost host, string home) {
		return Tap(host, Tap(host, home, "settingsButton"), "btn_facebook", "btn");
	}

	[Fact]
	public void AFacebookUserMovedToAnotherTownOffersItAtTheNextLoginAndYesOpensIt() {
		StoredTowns.Store(folder, 1000, "Alice");
		StoredTowns.Store(folder, 1001, "Bob");
		ServerBootTests.WithServer(port, folder, () => {
			string alice, bob;
			using (PlayerHost aliceHost = StoredTowns.Home(folder, 1000, out alice))
			using (PlayerHost bobHost = StoredTowns.Home(folder, 1001, out bob)) {
				// Alice's login makes the Facebook user hers; Bob, offered her town, moves the user to his own instead
				alice = Facebook(aliceHost, alice);
				Assert.Contains("\"Logged in\"", aliceHost.Screen("wait 2"));
				Facebook(bobHost, bob);
				bob = ServerBootTests.WaitFor(bobHost, "wait 1", "\"No\"");
				bob = bobHost.Screen("tap " + PlayerHost.AtLabel(bob, "No", "btn"), "frames 30");
				Assert.DoesNotContain("Could not link", bobHost.Screen("tap " + PlayerHost.AtLabel(bob, "Yes", "btn"), "frames 30", "wait 2"));

				// Alice logs out and in again: offered Bob's town, Yes opens it
				alice = Tap(aliceHost, Tap(aliceHost, alice, "btn_facebook", "btn"), "btn_facebook", "btn");
				alice = ServerBootTests.WaitFor(aliceHost, "wait 1", "\"Yes\"");
				aliceHost.Screen("tap " + PlayerHost.AtLabel(alice, "Yes", "btn"), "frames 30");
				Assert.Contains("playerName Label [0,0 204x43] \"Bob\"", ServerBootTests.WaitFor(aliceHost, "wait 1", "\"Bob\""));
			}
		});
	}

	[Fact]
	public void ATownWithALawOfficeGetsObstaclesInTimeAndRemovingOneIsStored() {
		DEGameState town = StoredTowns.Store(folder, 1000);
		DEDefaultGameState.Place(town, "lawOffice", new Vector2(33.5f, 33.5f));
		town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.Currency0, 500), "test", "test");
		// the last giveout 25 hours ago: two are due, one each 12 hours
		town.lastRemovableGiven = DateTime.Now.AddHours(-25);
		StoredTowns.Save(folder, town);
		StoredTowns.Play(port, folder, 1000, (host, screen) => {
			// This is checked before any tap, so both obstacles were given out when the town
			// loaded.
			Assert.Equal(2, StoredTowns.Stored(folder, 1000).CountObjectsOfType<DEObject_Removable>());
			screen = host.Screen("pinch 568 320 400 100 10", "frames 30");
			// the map dragged to bring the first one out from under the HUD
			string[] at = PlayerHost.At(screen, "removable").Split(' ');
			// The drag target mirrors the object across the centre 568,320. An object at 300,200
			// gives a drag to 836,440, which moves the map 268,120 and brings the object to the
			// centre.
			screen = host.Screen("drag 568 320 " + (1136 - int.Parse(at[0])) + " " + (640 - int.Parse(at[1])) + " 10", "frames 30");
			screen = host.Screen("tap " + PlayerHost.At(screen, "removable"), "frames 10");
			// The wait lets the removal reach the server before the count is read.
			screen = host.Screen("tap " + PlayerHost.AtLabel(screen, "Remove", "btn"), "frames 10", "wait 5");
			Assert.Equal(1, StoredTowns.Stored(folder, 1000).CountObjectsOfType<DEObject_Removable>());
		});
	}

	[Theory]
	[InlineData("{\"maintenance\": true}", "\"Maintenance\"")]
	[InlineData("{\"version\": \"25\", \"url_android\": \"market://details?id=game\"}", "\"New version\"")]
	public void TheOperatorsSettingsFileShowsTheMaintenancePopupOrTheUpdatePrompt(string settings, string shown) {
		StoredTowns.Store(folder, 1000);
		// The settings file is written before the server starts, into the data folder the server
		// was given.
		File.WriteAllText(Path.Combine(folder, "data", "settings.json"), settings);
		ServerBootTests.WithServer(port, folder, () => {
			// 1000.json is the prefs file that Store wrote for this player.
			using (PlayerHost host = new PlayerHost(Path.Combine(folder, "1000.json"), folder)) {
				string screen = ServerBootTests.WaitFor(host, "wait 1", shown);
				Assert.Contains("popup_title Label", screen);
				Assert.Contains(shown, screen);
			}
		});
	}

	// A refused name is replaced by Player_<worldId> in the name dialog, which the keyboard's backspace erases
	[Fact]
	public void ANameRefusedInTheFakeIdDialogIsErasedAndAValidOneTaken() {
		StoredTowns.Store(folder, 1000, "Alice", town => town.GiveGold(500, "test", "test"));
		StoredTowns.Play(port, folder, 1000, (host, screen) => {
			screen = Tap(host, Tap(host, screen, "settingsButton"), "btn_fake_id", null);
			Tap(host, screen, "textInput", null, 5);
			screen = Tap(host, host.Screen("type Al", "frames 5"), "ok_button", "btn", 10);
			Assert.Contains("input Label [398,222 346x59] \"Player_1000\"", screen);
			Tap(host, screen, "textInput", null, 5);
			// "Player_1000" is 11 characters, so 11 erases clear it before the new name is typed.
			screen = Tap(host, host.Screen("erase 11", "type Rocco", "frames 5"), "ok_button", "btn", 10);
			screen = ServerBootTests.WaitFor(host, "wait 1", "\"Rocco\"");
			Assert.Contains("playerName Label [0,0 204x43] \"Rocco\"", screen);
		});
	}

	[Fact]
	public void ResearchOfAUnitStartedAtTheNewTownsPrisonIsStored() {
		StoredTowns.Store(folder, 1000, null, town => town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.LifeForce, 500), "test", "test"));
		StoredTowns.Play(port, folder, 1000, (host, screen) => {
			screen = host.Screen("tap " + PlayerHost.At(screen, "prison"), "frames 10");
			screen = host.Screen("tap " + PlayerHost.AtLabel(screen, "Research", "btn"), "frames 30");
			screen = host.Screen("tap " + PlayerHost.AtLabel(screen, "Thief", "inner_button"), "frames 30");
			// The last Research label belongs to the newest pop-up, so this taps that pop-up's
			// button.
			host.Screen("tap " + PlayerHost.AtLabel(screen, "Research", "btn"), "frames 30", "wait 5");
			Assert.Equal("thief", StoredTowns.Stored(folder, 1000).RetrieveFirst<DEObject_Prison>().currentlyResearchingTech);
		});
	}
}
