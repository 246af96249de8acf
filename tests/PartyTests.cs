using Xunit;

// A party thrown from the house's panel: paid, kept by the server, and running with the house still selected, no error in the game's output;
// the selected house's party music takes the music channel Home's music had, and Home's comes back when it is deselected
public class PartyTests {
	const int worldId = 1800;

	[Fact]
	public void APartyThrownAtTheHouseIsStoredRunsWithoutErrorsAndPlaysItsMusicWhileTheHouseIsSelected() {
		int port = PlayerHost.FreePort();
		string folder = ServerBootTests.GameFolder(port);
		DEGameState town = StoredTowns.Store(folder, worldId);
		// The party is paid from this, and the town is saved before the host starts so the server
		// holds the money.
		town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.Currency0, 1000), "test", "test");
		StoredTowns.Save(folder, town);
		StoredTowns.Play(port, folder, worldId, (host, screen) => {
			// The audio debug setting is turned on before the first screen, so the music lines
			// that the asserts below read get printed.
			screen = host.Screen("pref __AudioDebug 1", "tap " + PlayerHost.At(screen, "house"), "frames 10");
			screen = host.Screen("tap " + PlayerHost.AtLabel(screen, "Party", "btn"), "frames 30");
			screen = host.Screen("tap " + PlayerHost.AtLabel(screen, "OK!", "btn"), "frames 30");
			screen = host.Screen("tap " + PlayerHost.AtLabel(screen, "OK", "btn"), "frames 30", "wait 5");
			Assert.Contains("housingText Label [329,47 102x43] \"0/30\"", screen);
			Assert.True(StoredTowns.Stored(folder, worldId).RetrieveFirst<DEObject_House>().isThereAPartyGoingOn);
			// Only the advertising ID error is allowed. Any other Error, Exception or "! " line
			// fails the test.
			Assert.DoesNotContain(host.errors, e => !e.StartsWith("Error: Advertising ID"));
			Assert.Contains("Group=music (1/2)", screen);
			Assert.Matches(" music_party  V=100 \\d", screen);
			// Tapping away deselects the house, which hands the music back to Home.
			screen = host.Screen("tap 300 150", "frames 60"); // empty ground, above the prison
			Assert.Contains("Group=music (1/2)", screen);
			Assert.Matches(" music_home  V=100 \\d", screen);
		});
	}
}
