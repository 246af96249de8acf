using System.IO;
using Xunit;

public class HomeTests {
	static PlayerHost OfflineHome(out string screen) {
		PlayerHost host = new PlayerHost(Path.Combine(PlayerHost.TempDir(), "prefs.json"));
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
			Assert.Contains("\"Mansion", screen);

			screen = host.Screen("tap " + PlayerHost.At(screen, "buildButton", "btn"), "frames 30");
			Assert.Contains("popup_title Label", screen);
			Assert.Contains("productionTabButton Button", screen);
			Assert.Empty(host.errors);
		}
	}
}

public class BuildTests {
	[Fact]
	public void AStructureChosenInTheShopAndPlacedOnAFreeSpotIsBuiltByTheBuilder() {
		using (PlayerHost host = new PlayerHost(Path.Combine(PlayerHost.TempDir(), "prefs.json"))) {
			string screen = host.Screen("pref gameOfflineMode 1", "frames 500");
			screen = host.Screen("tap " + PlayerHost.At(screen, "buildButton", "btn"), "frames 30");
			screen = host.Screen("tap " + PlayerHost.AtLabel(screen, "Bank", "inner_button"), "frames 30");

			// the new bank waits above its build controls for a place to be chosen
			string[] controls = PlayerHost.At(screen, "buildControls").Split(' ');
			int x = int.Parse(controls[0]), top = int.Parse(controls[1]) - 38;
			screen = host.Screen("drag " + x + " " + (top - 30) + " " + (x + 232) + " " + (top - 155) + " 10", "frames 5");
			Assert.DoesNotContain("storageSilver", screen);
			screen = host.Screen("tap " + PlayerHost.At(screen, "build_confirm", "btn"), "frames 30");
			Assert.Contains("storageSilver L0", screen);
			Assert.Contains("buildersText Label [216,47 102x43] \"1/1\"", screen);
			Assert.Contains("builder L1", screen);
			Assert.Empty(host.errors);
		}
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
			Assert.DoesNotContain(opened, screen);
			screen = host.Screen("tap " + PlayerHost.At(screen, button, "btn"), "frames 40");
			Assert.Contains(opened, screen);
			Assert.Empty(host.errors);
		}
	}
}
