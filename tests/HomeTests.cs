using System.IO;
using UnityEngine;
using Xunit;

public class HomeTests {
	static PlayerHost OfflineHome(out string screen) {
		PlayerHost host = new PlayerHost(Path.Combine(PlayerHost.TempDir(), "prefs.json"));
		// Offline mode is set before the first frame. 500 frames lets the home screen finish
		// loading.
		screen = host.Screen("pref gameOfflineMode 1", "frames 500");
		return host;
	}

	[Fact]
	public void OfflineTheGameOpensHomeWithItsTownAndATapSelectsAStructureAndOpensTheShop() {
		string screen;
		using (PlayerHost host = OfflineHome(out screen)) {
			Assert.StartsWith("== screen Town_Home", screen);
			Assert.Contains("meterA Container", screen);
			Assert.Contains("goldGauge Container", screen);
			Assert.Contains("highCommand L1", screen);
			Assert.Contains("hutch L1", screen);

			screen = host.Screen("tap " + PlayerHost.At(screen, "highCommand"), "frames 10");
			Assert.Contains("structureOptionsPanel", screen);
			// This matches only the start of the label.
			Assert.Contains("\"Mansion", screen);

			screen = host.Screen("tap " + PlayerHost.At(screen, "buildButton", "btn"), "frames 30");
			Assert.Contains("popup_title Label", screen);
			Assert.Contains("productionTabButton Button", screen);
			Assert.Empty(host.errors);
		}
	}
}

public class BuildTests {
	const int worldId = 1000;
	readonly int port = PlayerHost.FreePort();
	readonly string folder;

	public BuildTests() {
		folder = ServerBootTests.GameFolder(port);
	}

	// The Bank's card shows its level 1 price, and the build takes it from the stored town
	[Fact]
	public void AStructureChosenInTheShopAndPlacedOnAFreeSpotIsBuiltByTheBuilderForItsPrice() {
		DEGameState town = StoredTowns.Store(folder, worldId);
		town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.Currency0, 1000), "test", "test");
		StoredTowns.Save(folder, town);
		StoredTowns.Play(port, folder, worldId, (host, screen) => {
			screen = host.Screen("tap " + PlayerHost.At(screen, "buildButton", "btn"), "frames 30");
			// The Bank's label is followed two lines later by its card's price.
			Assert.Matches("\"Bank\"\n(.*\n){2} *text_price Label .* \"200\"", screen);
			screen = host.Screen("tap " + PlayerHost.AtLabel(screen, "Bank", "inner_button"), "frames 30");

			// the new bank waits above its build controls for a place to be chosen
			string[] controls = PlayerHost.At(screen, "buildControls").Split(' ');
			// The new bank is drawn 38 px above its build controls.
			int x = int.Parse(controls[0]), top = int.Parse(controls[1]) - 38;
			// The drag moves it 232 px right and 125 px up, onto free ground.
			screen = host.Screen("drag " + x + " " + (top - 30) + " " + (x + 232) + " " + (top - 155) + " 10", "frames 5");
			// The Bank is the storageSilver object and does not exist before confirming.
			Assert.DoesNotContain("storageSilver", screen);
			screen = host.Screen("tap " + PlayerHost.At(screen, "build_confirm", "btn"), "frames 30", "wait 5");
			Assert.Contains("storageSilver L0", screen);
			// The one builder is now busy.
			Assert.Contains("buildersText Label [216,47 102x43] \"1/1\"", screen);
			Assert.Contains("builder L1", screen);
			// 1000 deposited minus the Bank's 200.
			Assert.Equal(800, StoredTowns.Currency(StoredTowns.Stored(folder, worldId), DECurrencyType.Currency0));
			// Only the advertising ID error is tolerated.
			Assert.DoesNotContain(host.errors, e => !e.StartsWith("Error: Advertising ID"));
		});
	}

	// A new structure starts on the grid at the screen's centre: the map dragged so the centre is tile 30.75,18.8, the bank
	// appears at 31,19, a free spot; off the grid it and its roads would reach into the prison. Without the cash for it, the
	// game first offers the shortfall for gold
	[Fact]
	public void AStructureThePlayerCannotAffordIsOfferedForGoldAndConfirmedWhereItAppearsOnAFreeSpotIsBuilt() {
		DEGameState town = StoredTowns.Store(folder, worldId);
		town.GiveGold(100, "test", "test");
		StoredTowns.Save(folder, town);
		StoredTowns.Play(port, folder, worldId, (host, screen) => {
			// The map is dragged 108 px down so the screen's centre lands on tile 30.75,18.8.
			screen = host.Screen("frames 100", "drag 900 200 895 308 30", "frames 30");
			screen = host.Screen("tap " + PlayerHost.At(screen, "buildButton", "btn"), "frames 30");
			screen = host.Screen("tap " + PlayerHost.AtLabel(screen, "Bank", "inner_button"), "frames 30");
			// The town holds no Cash beyond the default, so the whole 200 is the shortfall.
			Assert.Contains("\"You need 200 more #DEE5C4FFCash#FFFFFFFF. Buy it for 1 gold?\"", screen);
			screen = host.Screen("tap " + PlayerHost.AtLabel(screen, "OK!", "btn"), "frames 30");
			screen = host.Screen("tap " + PlayerHost.At(screen, "build_confirm", "btn"), "frames 30", "wait 5");
			Assert.Contains("storageSilver L0", screen);
			DEGameState stored = StoredTowns.Stored(folder, worldId);
			Assert.Equal(0, StoredTowns.Currency(stored, DECurrencyType.Currency0));
			// Both the 200 Cash and the 1 gold are spent: 100 - 1 = 99.
			Assert.Equal(99, stored.gold);
		});
	}
}

public class HomePanelTests {
	[Theory]
	[InlineData("raidButton", "sps_raid_button Container")]
	[InlineData("objectivesButton", "objective_item Container")]
	[InlineData("settingsButton", "optionsContents Grid")]
	[InlineData("cityPlannerButton", "== screen CityPlannerSelector")]
	public void EachHomePanelButtonOpensWhatItNames(string button, string opened) {
		using (PlayerHost host = new PlayerHost(Path.Combine(PlayerHost.TempDir(), "prefs.json"))) {
			string screen = host.Screen("pref gameOfflineMode 1", "frames 500");
			// This proves the tap opened it, rather than it being open from the start.
			Assert.DoesNotContain(opened, screen);
			screen = host.Screen("tap " + PlayerHost.At(screen, button, "btn"), "frames 40");
			Assert.Contains(opened, screen);
			Assert.Empty(host.errors);
		}
	}
}

public class CardTests {
	// A card says "Locked" only where its window shows it: on a training card for a unit the Law Office cannot train yet,
	// not on an unlocked henchman's card
	[Fact]
	public void OnlyATrainingCardForAUnitNotYetAvailableSaysLocked() {
		int port = PlayerHost.FreePort();
		string folder = ServerBootTests.GameFolder(port);
		StoredTowns.Store(folder, 1000, null, delegate(DEGameState town) {
			town.unlockAllHenchmen = true;
			DEDefaultGameState.Place(town, "lawOffice", new Vector2(20.5f, 20.5f));
		});
		StoredTowns.Play(port, folder, 1000, (host, screen) => {
			string lawOffice = PlayerHost.At(screen, "lawOffice");
			screen = host.Screen("tap " + PlayerHost.At(screen, "highCommand"), "frames 10");
			screen = host.Screen("tap " + PlayerHost.AtLabel(screen, "Henchman", "btn"), "frames 30");
			Assert.Contains("\"Inspector Jones\"", screen);
			// An unlocked henchman's card has no top-left text.
			Assert.DoesNotContain("text_topleft", screen);
			// The Law Office's spot is read before any panel covers it. Escape closes the henchman
			// window.
			screen = host.Screen("key Escape", "frames 30", "tap " + lawOffice, "frames 10");
			screen = host.Screen("tap " + PlayerHost.AtLabel(screen, "Train units", "btn"), "frames 30");
			// The soldier can be trained, so its card carries no top-left text.
			Assert.DoesNotMatch("\"Soldier\"\n *text_topleft", screen);
			Assert.Matches("\"Sniper\"\n *text_topleft Label .* \"Locked\"", screen);
		});
	}
}
