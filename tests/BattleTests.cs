using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Two players on one server stand-in: Alice raids Bob, Bob watches the replay, Alice scouts and attacks Bob from the top players.
public class BattleTests {
	const int alice = 1000, bob = 1001;

	/// <summary>
	/// xUnit builds the class anew for each test, so every test gets its own port and game folder.
	/// </summary>
	readonly int port = PlayerHost.FreePort();
	readonly string folder;
	readonly string data;

	// Both players' stored towns: the default town with 600 cash, 600 bad blue and ten soldiers in the house; Alice has 500
	// gold and a Law Office whose eleventh soldier finished training after her last edit, Bob a mine north-east of his
	// mansion (the default town's prison is north of it)
	public BattleTests() {
		folder = ServerBootTests.GameFolder(port);
		data = Path.Combine(folder, "data");
		StoredTowns.Store(folder, alice, "Alice", town => {
			Supplies(town);
			town.GiveGold(500, "test", "test");
			// Started a day ago, the training is over by load time. That makes eleven soldiers,
			// the "x11" asserted in the raid.
			TrainingQueueItem soldier = new TrainingQueueItem { objectTypeId = "soldier", level = 1, dateTimeStarted = DateTime.Now.AddDays(-1) };
			((DEObject_LawOffice)DEDefaultGameState.Place(town, "lawOffice", new Vector2(20.5f, 20.5f))).trainingQueue.Add(soldier);
		});
		DEGameState b = StoredTowns.Store(folder, bob, "Bob", Supplies);
		DEObject mine = DEDefaultGameState.Place(b, "trap_mine", new Vector2(31.5f, 21f));
		// A mine at its full hit points is armed. At 0 it counts as fired.
		mine.hitPoints = mine.CalcMaxHitPoints(); // armed
		StoredTowns.Save(folder, b);
	}

	static void Supplies(DEGameState town) {
		town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.Currency0, 600), "test", "test");
		town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.LifeForce, 600), "test", "test");
		StoredTowns.Soldiers(town, 10);
	}

	DEBattleSummaryList BattleLog(int worldId) {
		return DEBattleSummaryList.FromData(DEObjectData.FromBytes(File.ReadAllBytes(Path.Combine(data, worldId + ".battlelog"))));
	}

	[Fact]
	public void ARaidFromHomeTakesItsCostEachTimeAndItsLootAndLossesAreStoredForBothPlayers() {
		StoredTowns.Play(port, folder, alice, (host, screen) => {
			// Each raid tap charges its cost, here once for the first target and once for the
			// next.
			screen = host.Screen("tap " + PlayerHost.At(screen, "raidButton", "btn"), "frames 40");
			host.Screen("tap " + PlayerHost.At(screen, "sps_raid_button", "btn"), "wait 2");
			screen = ServerBootTests.WaitForScreen(host, "Town_Battle");
			Assert.Contains("\"Alice vs Bob\"", screen);
			host.Screen("tap " + PlayerHost.At(screen, "textCurrencyButton", "btn"), "wait 2");
			screen = ServerBootTests.WaitFor(host, "wait 1", "\"Alice vs Bob\"");
			// Ten soldiers in the house plus the one the Law Office finished.
			Assert.Contains("\"x11\"", screen);

			// a soldier tapped in west of Bob's town shoots at it, one dragged onto his mine dies there
			string[] mansion = PlayerHost.At(screen, "highCommand").Split(' ');
			// 197 px left and 33 px down from the mansion is open ground west of Bob's town. The
			// second soldier is dragged onto the mine so it dies there.
			screen = host.Screen("tap " + PlayerHost.At(screen, "soldier_unitSelectionBar", "btn"), "frames 2",
				"tap " + (int.Parse(mansion[0]) - 197) + " " + (int.Parse(mansion[1]) + 33), "frames 5",
				"drag " + PlayerHost.At(screen, "soldier_unitSelectionBar", "btn") + " " + PlayerHost.At(screen, "trap_mine") + " 10", "frames 200");
			// Two soldiers are deployed: 11 - 2 = 9 left in the bar.
			Assert.Contains("\"x9\"", screen);
			screen = host.Screen("tap " + PlayerHost.At(screen, "battle_end_button", "btn"), "frames 10");
			host.Screen("tap " + PlayerHost.At(screen, "confirm_button", "btn"), "frames 300");
			ServerBootTests.WaitFor(host, "wait 1", "homeButtonContents");
			// This gives the server time to store both towns and logs before the files are read
			// below.
			host.Screen("wait 6");
		});
		DEBattleSummary summary = BattleLog(alice).GetAt(0);
		Assert.Equal(2, summary.id);
		Assert.True(summary.currencyATaken > 0 && summary.killedAttackingHousedUnits.Size() > 0, summary.currencyATaken + " taken, " + summary.killedAttackingHousedUnits.Size() + " killed, in " + folder);
		// Both players' logs hold the same battle.
		Assert.Equal(summary.id, BattleLog(bob).GetAt(0).id);

		DEGameState a = StoredTowns.Stored(folder, alice), b = StoredTowns.Stored(folder, bob);
		// Two raid taps at 20 each. With 30 taken this is 600 - 40 + 30 = 590.
		Assert.Equal(600 - 2 * 20 + summary.currencyATaken, StoredTowns.Currency(a, DECurrencyType.Currency0));
		// Deployed soldiers that survived count again; only the killed ones are gone.
		Assert.Equal(11 - summary.killedAttackingHousedUnits.Size(), a.ListAvailableUnits(false).Count);
		// Both towns start at 100 points, and what the attacker gains the defender loses.
		Assert.Equal(100 + summary.attackersPointChange, a.totalPoints);
		Assert.Equal(600 - summary.currencyATaken, StoredTowns.Currency(b, DECurrencyType.Currency0));
		Assert.Equal(100 - summary.attackersPointChange, b.totalPoints);
		// The mine fired during the raid, so rearming it now costs something.
		Assert.True(b.GetObjects<DEObject_Trap>().First(t => t != null).CalcCostToRearm() > 0);
	}

	// A battle Alice won against Bob ten minutes ago, kept as the server keeps it: both towns as they were, one soldier
	// deployed west of Bob's mansion and the summary, also in both players' battle logs
	void StoredBattle() {
		DEGameState a = StoredTowns.Stored(folder, alice), b = StoredTowns.Stored(folder, bob);
		// The town is saved with the fired mine before battleMode is set, so the stored town is
		// not left in battle mode.
		b.GetObjects<DEObject_Trap>().First(t => t != null).hitPoints = 0; // fired
		StoredTowns.Save(folder, b);
		b.battleMode = true;
		DEBattleSummary summary = b.GetFinalBattleSummary(a, 1, -19, 21);
		// This 50 is what the news log shows under currencyA.
		summary.currencyATaken = 50;
		summary.lastCycle = 900;
		// The last command is ten minutes old, so the battle counts as over.
		summary.lastCommandTime = DateTime.Now.AddMinutes(-10);
		summary.replayAvailable = true;
		DEObjectData create = new DEObjectData();
		create.SetString("id", "create");
		create.SetString("objectTypeId", "soldier");
		create.SetInt("level", 1);
		// One soldier sits west of Bob's mansion, the only unit the replay deploys.
		create.SetVector2("pos", new Vector2(20.5f, 22f));
		// The created soldier comes out of Alice's house, so the id must be her house's.
		create.SetInt("houseId", a.GetObjects<DEObject_UnitStorage>().First(h => h != null && h.objectTypeId == "house").id);
		DEObjectData battleData = new DEObjectData();
		battleData.SetInt("preBattleUpdates", 0);
		battleData.SetData("0_0", create);
		battleData.SetInt("lastCycleCommandSent", 0);
		battleData.SetData("battleSummary", summary.ToData());
		DEObjectData battle = new DEObjectData();
		battle.SetInt("attackerId", alice);
		battle.SetInt("targetId", bob);
		battle.SetData("attackerData", a.ToData());
		battle.SetData("targetData", b.ToData());
		battle.SetData("battleData", battleData);
		File.WriteAllBytes(Path.Combine(data, "1.battle"), battle.ToBytes());
		DEBattleSummaryList log = new DEBattleSummaryList();
		log.Add(summary);
		// Attacker and defender get the same single-entry log.
		File.WriteAllBytes(Path.Combine(data, alice + ".battlelog"), log.ToData().ToBytes());
		File.WriteAllBytes(Path.Combine(data, bob + ".battlelog"), log.ToData().ToBytes());
	}

	[Fact]
	public void TheDefenderRearmsHisMineFindsTheAttackInTheNewsBattleLogAndWatchesItsReplay() {
		StoredBattle();
		StoredTowns.Play(port, folder, bob, (host, screen) => {
			screen = host.Screen("tap " + PlayerHost.At(screen, "trap_mine"), "frames 10");
			// The option's label line is found first, and its lowerText is tapped.
			string rearm = screen.Split('\n').First(l => l.EndsWith("\"Rearm\""));
			host.Screen("tap " + PlayerHost.At(rearm, "lowerText"), "frames 10", "tap 900 250", "frames 10");
			host.Screen("tap " + PlayerHost.At(screen, "newsButton", "btn"));
			screen = ServerBootTests.WaitFor(host, "frames 30", "battle_log_item");
			Assert.Contains("playerName Label [332,166 173x35] \"Alice\"", screen);
			Assert.Contains("currencyA Label [499,218 46x51] \"50\"", screen);
			host.Screen("tap " + PlayerHost.At(screen, "replay_button", "btn"));
			ServerBootTests.WaitForScreen(host, "Town_BattleReplay");
			screen = ServerBootTests.WaitFor(host, "frames 30", "\"Alice vs Bob\"");
			Assert.StartsWith("== screen Town_BattleReplay", screen);
			Assert.Contains("soldier L1", screen);
		});
		DEGameState b = StoredTowns.Stored(folder, bob);
		Assert.Equal(0, b.GetObjects<DEObject_Trap>().First(t => t != null).CalcCostToRearm());
		// Rearming the level 1 mine took 10 Cash from Bob's 600.
		Assert.Equal(600 - 10, StoredTowns.Currency(b, DECurrencyType.Currency0));
	}

	// Revenge lies over the row's own button, which opens the attacker's menu: only Revenge takes the tap
	[Fact]
	public void TheDefenderTakesRevengeFromTheNewsBattleLog() {
		StoredBattle();
		StoredTowns.Play(port, folder, bob, (host, screen) => {
			host.Screen("tap " + PlayerHost.At(screen, "newsButton", "btn"));
			screen = ServerBootTests.WaitFor(host, "frames 30", "battle_log_item");
			// Had the tap reached the row's own button, its menu with "Scout" would be open.
			Assert.DoesNotContain("\"Scout\"", host.Screen("tap " + PlayerHost.At(screen, "revenge_button", "btn"), "frames 5"));
			ServerBootTests.WaitForScreen(host, "Town_Battle");
			Assert.Contains("\"Bob vs Alice\"", ServerBootTests.WaitFor(host, "wait 1", "\"Bob vs Alice\""));
		});
	}

	// The menu of Bob's line in the top players
	static string BobsMenu(PlayerHost host, string screen) {
		host.Screen("tap " + PlayerHost.At(screen, "honourButton"));
		screen = ServerBootTests.WaitFor(host, "frames 30", "\"Bob\"");
		// This taps the pop-up button on the row labelled Bob.
		return host.Screen("tap " + PlayerHost.AtLabel(screen, "Bob", "pop_up_button"), "frames 10");
	}

	[Fact]
	public void APlayerScoutsAnotherFromTheTopPlayers() {
		StoredTowns.Play(port, folder, alice, (host, screen) => {
			screen = BobsMenu(host, screen);
			host.Screen("tap " + PlayerHost.At(screen, "popUpMenu", "btn"));
			screen = ServerBootTests.WaitForScreen(host, "Town_Visit");
			Assert.Contains("playerName Label [0,0 256x45] \"Bob\"", screen);
			Assert.Contains("trap_mine L1", screen);
		});
	}

	[Fact]
	public void ADirectAttackFromTheTopPlayersIsChargedItsGold() {
		int cost = 0;
		StoredTowns.Play(port, folder, alice, (host, screen) => {
			screen = BobsMenu(host, screen);
			// The price is read from the menu, so the gold check does not depend on the sheet's
			// value.
			cost = int.Parse(Regex.Match(screen, "currencyText Label .* \"(\\d+)\"").Groups[1].Value);
			screen = host.Screen("tap " + PlayerHost.At(screen, "popUpMenu", "mainText"), "frames 10");
			screen = host.Screen("tap " + PlayerHost.At(screen, "confirm_button", "btn"), "wait 2");
			screen = ServerBootTests.WaitForScreen(host, "Town_Battle");
			Assert.Contains("\"Alice vs Bob\"", screen);
			// A direct attack has a fixed target, so no "Next" button is offered.
			Assert.DoesNotContain("\"Next\"", screen);
		});
		// Only the attack's price is taken from Alice's 500 gold.
		Assert.Equal(500 - cost, StoredTowns.Stored(folder, alice).gold);
	}
}
