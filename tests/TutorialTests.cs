using UnityEngine;
using Xunit;

public class TutorialTests {
	// The guided tutorial upgrades the mansion to level 2, then points at the Build window's house until the town has four
	[Fact]
	public void AMansionAtLevel2LetsThePlayerBuildTheFourthHouseTheGuidedTutorialAsksFor() {
		int port = PlayerHost.FreePort();
		string folder = ServerBootTests.GameFolder(port);
		StoredTowns.Store(folder, 31, "Tess", delegate(DEGameState town) {
			// The mansion level and the two extra houses set the town to the tutorial's step for
			// the fourth house.
			town.RetrieveFirst<DEObject_Mansion>().level = 2;
			DEDefaultGameState.Place(town, "house", new Vector2(14, 14));
			DEDefaultGameState.Place(town, "house", new Vector2(14, 20));
			// This deposit lets the Build window's house be paid for.
			town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.Currency0, 200), "test", "test");
		});
		StoredTowns.Play(port, folder, 31, (host, screen) => {
			// Thirty frames let the window open before the next tap looks up its button.
			screen = host.Screen("tap " + PlayerHost.At(screen, "buildButton", "btn"), "frames 30");
			screen = host.Screen("tap " + PlayerHost.At(screen, "house_Button", "inner_button"), "frames 30");
			Assert.Contains("buildControls", screen);
		});
	}
}
