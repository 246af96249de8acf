using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// A tap on a panel over the map acts on the panel's topmost button only, never on the map beneath; the shop's lists scroll
public class OneTapTests {
	const int worldId = 1000;

	readonly int port = PlayerHost.FreePort();
	readonly string folder;

	// The player's stored town: the default town with a Law Office, a Garage, a row of walls along the bottom of the screen
	// (something beneath each panel button) and full storage
	public OneTapTests() {
		folder = ServerBootTests.GameFolder(port);
		DEGameState town = StoredTowns.Store(folder, worldId, null, delegate(DEGameState t) {
			DEDefaultGameState.Place(t, "lawOffice", new Vector2(20.5f, 20.5f));
			DEDefaultGameState.Place(t, "garage", new Vector2(30.5f, 20.5f));
		});
		// Thirteen walls run diagonally from 16.5,24.5 to 28.5,36.5, under the panels' buttons.
		for (int i = -9; i <= 3; i++)
			DEDefaultGameState.Place(town, "wall", new Vector2(25.5f + i, 33.5f + i));
		// Large amounts, so upgrading, training and research are never short.
		town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.Currency0, 100000), "test", "test");
		town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.LifeForce, 100000), "test", "test");
		town.GiveGold(1000, "test", "test");
		StoredTowns.Save(folder, town);
	}

	static int[] Numbers(string text) {
		return Regex.Matches(text, @"-?\d+").Cast<Match>().Select(m => int.Parse(m.Value)).ToArray();
	}

	// A point of the button labelled so that has another map object than the selected one beneath it
	static string OverAnotherObject(string screen, string label, string selected) {
		string[] lines = screen.Split('\n');
		int i = Array.FindIndex(lines, l => l.EndsWith("\"" + label + "\""));
		Assert.True(i >= 0, label + " is not on the screen:\n" + screen);
		// The search steps back from the label to the Button line that holds it.
		i = Array.FindLastIndex(lines, i, l => l.Contains(" Button ["));
		// r holds x, y, width and height.
		int[] r = Numbers(Regex.Match(lines[i], @"\[.*?\]").Value);
		int[] s = Numbers(PlayerHost.At(screen, selected));
		int[] best = null;
		// Objects more than 12 px outside the button are not beneath it.
		double bestDistance = 12;
		foreach (string l in lines.SkipWhile(l => !l.StartsWith("-- map objects")).Skip(1)) {
			int[] p = Numbers(Regex.Match(l, @" at -?\d+,-?\d+$").Value);
			// The selected object, found by position, is skipped, and builders too.
			if (p.Length < 2 || (p[0] == s[0] && p[1] == s[1]) || l.StartsWith("builder "))
				continue;
			// The point in the button, at least 5 px in from its edges, closest to the object.
			int[] q = { Math.Clamp(p[0], r[0] + 5, r[0] + r[2] - 5), Math.Clamp(p[1], r[1] + 5, r[1] + r[3] - 5) };
			if (Dist(q, p) < bestDistance) {
				best = q;
				bestDistance = Dist(q, p);
			}
		}
		Assert.True(best != null, "nothing beneath " + label + ":\n" + screen);
		return best[0] + " " + best[1];
	}

	// The screen from the last control with this id on (the window on top)
	static string Last(string screen, string id) {
		return screen.Substring(screen.LastIndexOf(id + " "));
	}

	static double Dist(int[] a, int[] b) {
		return Math.Sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]));
	}

	[Fact]
	public void UpgradeOnTheMansionsPanelUpgradesTheMansionNotTheStructureBeneath() {
		StoredTowns.Play(port, folder, worldId, (host, screen) => {
			screen = host.Screen("tap " + PlayerHost.At(screen, "highCommand"), "frames 10");
			screen = host.Screen("tap " + OverAnotherObject(screen, "Upgrade", "highCommand"), "frames 30");
			Assert.Contains("popup_title Label [379,19 384x58] \"Upgrade\"", screen);
			// The last upgradeButton belongs to the window on top.
			host.Screen("tap " + PlayerHost.At(Last(screen, "upgradeButton"), "upgradeButton", "btn"), "frames 30", "wait 5");
			string[] upgrading = StoredTowns.Stored(folder, worldId).GetObjects<DEObject_Structure>().Where(o => o != null && o.upgrading).Select(o => o.objectTypeId).ToArray();
			// Any other upgrading structure would mean the tap reached the map.
			Assert.Equal(new[] { "highCommand" }, upgrading);
		});
	}

	[Fact]
	public void TrainUnitsOnTheLawOfficesPanelTrainsThere() {
		StoredTowns.Play(port, folder, worldId, (host, screen) => {
			screen = host.Screen("tap " + PlayerHost.At(screen, "lawOffice"), "frames 10");
			screen = host.Screen("tap " + OverAnotherObject(screen, "Train units", "lawOffice"), "frames 30");
			Assert.Contains("soldier_TrainButton", screen);
			string train = "tap " + PlayerHost.At(screen, "soldier_TrainButton", "inner_button");
			// a second soldier counts in the queue's item, which keeps one icon
			Assert.Matches(@"trainingQueueInner .*\n\s+soldier DrawCall .*\n\s+quantity Label .* ""x2""", host.Screen(train, "frames 30", train, "frames 30"));
			host.Screen("wait 5");
			// There is only one Law Office, so the first is the one tapped.
			DEObject_UnitProducer lawOffice = StoredTowns.Stored(folder, worldId).RetrieveFirst<DEObject_UnitProducer>();
			Assert.Equal("soldier", lawOffice.trainingQueue.GetAt(0).objectTypeId);
		});
	}

	[Fact]
	public void ResearchOnTheGaragesPanelResearchesThere() {
		StoredTowns.Play(port, folder, worldId, (host, screen) => {
			screen = host.Screen("tap " + PlayerHost.At(screen, "garage"), "frames 10");
			screen = host.Screen("tap " + OverAnotherObject(screen, "Research", "garage"), "frames 30");
			Assert.Contains("\"Cop Car\"", screen);
			screen = host.Screen("tap " + PlayerHost.At(screen, "card_character_noinfo", "inner_button"), "frames 30");
			// the card's window, over the list
			host.Screen("tap " + PlayerHost.At(Last(screen, "upgradeButton"), "upgradeButton", "btn"), "frames 30", "wait 5");
			Assert.True(StoredTowns.Stored(folder, worldId).RetrieveFirst<DEObject_Garage>().researching);
		});
	}

	static int[] Rect(string screen, string id) {
		// \b keeps the id from matching the end of a longer one.
		return Numbers(Regex.Match(screen, "\\b" + id + @" \w+ (\[.*?\])").Groups[1].Value);
	}

	[Fact]
	public void EachShopTabsListScrollsItsLastCardIntoThePopupAndItsInfoButtonShowsOnlyTheInfo() {
		StoredTowns.Play(port, folder, worldId, (host, screen) => {
			screen = host.Screen("tap " + PlayerHost.At(screen, "buildButton", "btn"), "frames 30");
			foreach (string[] tab in new[] { new[] { "productionTabButton", "scrapyard_Button" }, new[] { "defensiveTabButton", "missile_silo_Button" } }) {
				screen = host.Screen("tap " + PlayerHost.At(screen, tab[0]), "frames 30");
				int[] pane = Rect(screen, "popUpContents"), card = Rect(screen, tab[1]);
				// The last card starts right of the pane, off view before scrolling.
				Assert.True(card[0] > pane[0] + pane[2], string.Join(",", card));
				for (int i = 0; i < 4; i++)
					screen = host.Screen("drag 760 320 360 320 10", "frames 30");
				card = Rect(screen, tab[1]);
				// The card now fits wholly inside the pane.
				Assert.True(card[0] >= pane[0] && card[0] + card[2] <= pane[0] + pane[2], string.Join(",", card));
			}
			screen = host.Screen("tap " + PlayerHost.At(screen, "machinegun_Button", "info_button"), "frames 30");
			Assert.Contains("popup_title Label [379,19 384x58] \"Machine Gun\"", screen);
			// closed, it leaves the shop as it was: the card's buy did not fire
			screen = host.Screen("key Escape", "frames 30");
			Assert.Contains("defensiveTabButton", screen);
			// Build controls would appear if the card's buy had fired.
			Assert.DoesNotContain("buildControls", screen);
		});
	}
}
