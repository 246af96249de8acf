using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Status = PlayerSummary.GroupStatus;

// The alliance jobs through the Player: players A (Alice), B (Bob) and C (Carol) on one server stand-in, from stored towns
public class SocialTests : IDisposable {
	const int alice = 1000, bob = 1001, carol = 1002;
	readonly string folder;
	readonly Process server;

	/// <summary>
	/// xUnit makes a new instance for each test, so every test has its own folder and server, and
	/// the server is killed in Dispose.
	/// </summary>
	public SocialTests() {
		int port = PlayerHost.FreePort();
		folder = ServerBootTests.GameFolder(port);
		server = ServerBootTests.StartServer(port, folder);
	}

	public void Dispose() {
		server.Kill();
	}

	// A town made with the game's own classes: the default town with its mansion at level 3, three banks at level 3 holding
	// the Club's price, a Night Club on the mansion's roads and four soldiers in the house; in alliance 1 when given a status
	DEGameState StoreTown(int worldId, string name, int points, Status? status = null) {
		DEGameState town = StoredTowns.Store(folder, worldId, name, delegate(DEGameState t) {
			t.totalPoints = points;
			t.RetrieveFirst<DEObject_Mansion>().level = 3;
			DEDefaultGameState.Place(t, "embassy", new Vector2(25, 17));
			foreach (float y in new float[] { 14, 20, 34 })
				DEDefaultGameState.Place(t, "storageSilver", new Vector2(14, y)).level = 3;
			StoredTowns.Soldiers(t, 4);
			if (status != null) {
				t.groupId = 1;
				t.groupName = "Crooks";
				t.groupStatus = status.Value;
			}
		});
		// into the banks made whole
		town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.Currency0, DEObject_Club.requiredCurrency), "test", "test");
		StoredTowns.Save(folder, town);
		return town;
	}

	// Alliance 1, Crooks, that players ask to join
	void StoreAlliance() {
		GroupData crooks = new GroupData();
		crooks.id = 1;
		crooks.name = "Crooks";
		// Joining needs a leader's approval, which the join test gives in chat.
		crooks.approvalNeeded = true;
		DEObjectData alliances = new DEObjectData();
		alliances.SetData("0", crooks.ToData());
		File.WriteAllBytes(Path.Combine(folder, "data", "alliances"), alliances.ToBytes());
	}

	// Taps the last control on the screen whose label reads this text (the newest pop-up's)
	static string Tap(PlayerHost host, string screen, string text, string then = "frames 30") {
		// The last match wins, so a pop-up's button is tapped over one under it. The text must be
		// the label's whole quoted text.
		string line = screen.Split('\n').LastOrDefault(l => l.EndsWith("\"" + text + "\""));
		Assert.True(line != null, text + " is not on the screen:\n" + screen);
		Match m = Regex.Match(line, @"\[(-?\d+),(-?\d+) (\d+)x(\d+)\]");
		// The centre uses integer halves: [292,243 230x35] gives 292+115 and 243+17, so 407,260.
		int x = int.Parse(m.Groups[1].Value) + int.Parse(m.Groups[3].Value) / 2, y = int.Parse(m.Groups[2].Value) + int.Parse(m.Groups[4].Value) / 2;
		return host.Screen("tap " + x + " " + y, then);
	}

	static string TapOn(PlayerHost host, string screen, string idOrType, string child = null) {
		return host.Screen("tap " + PlayerHost.At(screen, idOrType, child), "frames 30");
	}

	static string Type(PlayerHost host, string screen, string text) {
		// The field is tapped first so the typing goes into it.
		return host.Screen("tap " + PlayerHost.At(screen, "textInput"), "frames 5", "type " + text, "frames 5");
	}

	[Fact]
	public void APlayerFoundsAnAllianceAtTheClubAndTheTopAlliancesAndTheSearchListIt() {
		StoreTown(alice, "Alice", 100);
		string screen;
		using (PlayerHost a = StoredTowns.Home(folder, alice, out screen)) {
			screen = Tap(a, TapOn(a, screen, "mafiaInfoButton"), "New alliance");
			screen = Tap(a, Type(a, screen, "Crooks"), "OK!");
			screen = ServerBootTests.WaitFor(a, "wait 1", "mafiaName Label [216,0 159x43] \"Crooks\"");
			Assert.Contains("\"Leave\"", screen);
			Assert.Contains("\"Edit\"", screen); // its founder leads it

			screen = TapOn(a, a.Screen("tap " + PlayerHost.At(screen, "closeButton"), "frames 30"), "honourButton");
			Tap(a, screen, "Top alliances");
			screen = ServerBootTests.WaitFor(a, "wait 1", "\"Leader: Alice\"");
			Assert.Contains("allianceName Label [292,243 230x35] \"Crooks\"", screen);

			screen = Tap(a, screen, "Search");
			// A lowercase part of the name must still find Crooks.
			screen = Tap(a, a.Screen("type crook", "frames 5"), "Search");
			screen = ServerBootTests.WaitFor(a, "wait 1", "\"Leader: Alice\"");
			Assert.Contains("allianceName Label [292,166 230x35] \"Crooks\"", screen);
		}
		DEGameState founder = StoredTowns.Stored(folder, alice);
		int cash, storage;
		founder.CalcTotalCurrency(DECurrencyType.Currency0, out cash, out storage);
		// The deposit was exactly the Club's price, so founding leaves no cash.
		Assert.Equal(0, cash); // the Club's price
		Assert.Equal(Status.Leader, founder.groupStatus);
	}

	[Fact]
	public void AJoinRequestAcceptedInAllianceChatPutsTheAllianceOnThePlayersHud() {
		StoreAlliance();
		StoreTown(alice, "Alice", 100, Status.Leader);
		StoreTown(bob, "Bob", 100);
		string screen, screenB;
		using (PlayerHost a = StoredTowns.Home(folder, alice, out screen))
		using (PlayerHost b = StoredTowns.Home(folder, bob, out screenB)) {
			Tap(b, TapOn(b, screenB, "honourButton"), "Top alliances");
			screenB = Tap(b, ServerBootTests.WaitFor(b, "wait 1", "\"View alliance\""), "View alliance");
			Tap(b, ServerBootTests.WaitFor(b, "wait 1", "\"Join\""), "Join");
			// Bob's request must be on its way before Alice opens the chat.
			ServerBootTests.WaitFor(b, "wait 1", "\"You asked to join Crooks.\"");

			Tap(a, TapOn(a, screen, "openCloseButton"), "Alliance");
			// Accept is tapped, then OK! confirms it.
			screen = Tap(a, ServerBootTests.WaitFor(a, "wait 1", "\"Bob would like to join.\""), "Accept");
			Tap(a, screen, "OK!");
			ServerBootTests.WaitFor(a, "wait 1", "\"Bob was accepted by Alice.\"");

			screenB = ServerBootTests.WaitFor(b, "wait 1", "mafiaName Label [216,0 159x43] \"Crooks\"");
			Assert.Contains("mafiaName Label [216,0 159x43] \"Crooks\"", screenB);
		}
		// The stored town carries the alliance id.
		Assert.Equal(1, StoredTowns.Stored(folder, bob).groupId);
	}

	[Fact]
	public void APublicMessageReachesAnotherPlayerAndAnAllianceMessageOnlyTheMembers() {
		StoreAlliance();
		StoreTown(alice, "Alice", 100, Status.Leader);
		StoreTown(bob, "Bob", 100, Status.Member);
		StoreTown(carol, "Carol", 100);
		string screen;
		using (PlayerHost a = StoredTowns.Home(folder, alice, out screen)) {
			screen = Type(a, TapOn(a, screen, "openCloseButton"), "Hello everyone");
			// This sends the public message, switches to the Alliance tab, then types and sends
			// there.
			screen = Tap(a, Type(a, Tap(a, TapOn(a, screen, "sendButton", "btn"), "Alliance"), "Only for us"), "Send", "wait 2");
			Assert.Contains("message Label [0,83 512x45] \"Only for us\"", screen);
		}
		using (PlayerHost b = StoredTowns.Home(folder, bob, out screen)) {
			// Alice's host is closed by now, so both messages must come from what the server kept.
			TapOn(b, screen, "openCloseButton");
			screen = ServerBootTests.WaitFor(b, "wait 1", "\"Hello everyone\"");
			Assert.Contains("\"Hello everyone\"", screen);
			Tap(b, screen, "Alliance");
			Assert.Contains("\"Only for us\"", ServerBootTests.WaitFor(b, "wait 1", "\"Only for us\""));
		}
		using (PlayerHost c = StoredTowns.Home(folder, carol, out screen)) {
			TapOn(c, screen, "openCloseButton");
			screen = ServerBootTests.WaitFor(c, "wait 1", "\"Hello everyone\"");
			Assert.Contains("\"Hello everyone\"", screen);
			screen = Tap(c, screen, "Alliance", "wait 2");
			// Carol is in no alliance, so her tab shows the join hint and not the message.
			Assert.Contains("\"Join an alliance to chat with its members.\"", screen);
			Assert.DoesNotContain("Only for us", screen);
		}
	}

	[Fact]
	public void TroopsAPlayerRequestsAtTheClubAreSentByAnAllyAndLandInTheirStoredClub() {
		StoreAlliance();
		StoreTown(alice, "Alice", 100, Status.Leader);
		StoreTown(bob, "Bob", 100, Status.Member);
		string screen, screenB;
		using (PlayerHost a = StoredTowns.Home(folder, alice, out screen))
		using (PlayerHost b = StoredTowns.Home(folder, bob, out screenB)) {
			// Troops are requested at the embassy that StoreTown placed.
			screenB = Tap(b, TapOn(b, screenB, "embassy"), "Request troops");
			Tap(b, screenB, "OK!", "wait 5");

			Tap(a, TapOn(a, screen, "openCloseButton"), "Alliance");
			// Alice answers the request from chat by sending one soldier.
			screen = TapOn(a, ServerBootTests.WaitFor(a, "wait 1", "\"Send me some goons!\""), "button_dispatch");
			screen = TapOn(a, screen, "soldier_unitSelectionBar", "btn");
			Assert.Contains("totalText Label [427,217 282x44] \"1/15\"", screen);
			a.Screen("wait 5");

			screenB = ServerBootTests.WaitFor(b, "wait 1", "Alice sent you a Soldier.");
			Assert.Contains("Alice sent you a Soldier.", screenB);
		}
		// Alice's house had four soldiers and one was sent, so 3 are left there and 1 is in Bob's
		// Club.
		Assert.Equal(1, StoredTowns.Stored(folder, bob).RetrieveFirst<DEObject_Club>().housedUnits.Size());
		Assert.Equal(3, StoredTowns.Stored(folder, alice).RetrieveFirst<DEObject_House>().housedUnits.Size());
	}

	[Fact]
	public void ALeaderPromotesDemotesWatchesTheBackOfAndKicksAMemberSnitchesOnAnotherWhoThenLeaves() {
		StoreAlliance();
		StoreTown(alice, "Alice", 100, Status.Leader);
		StoreTown(bob, "Bob", 200, Status.Member);
		StoreTown(carol, "Carol", 50, Status.Member); // the last member listed, its menu kept on screen
		string screen;
		using (PlayerHost a = StoredTowns.Home(folder, alice, out screen)) {
			TapOn(a, screen, "mafiaInfoButton");
			screen = ServerBootTests.WaitFor(a, "wait 1", "\"Carol\"");
			// Each member action is the same sequence: tap the name for the menu, tap the action,
			// then confirm with OK!.
			Tap(a, Tap(a, Tap(a, screen, "Carol"), "Promote"), "OK!");
			screen = ServerBootTests.WaitFor(a, "wait 1", "status Label [332,486 202x45] \"Senior\"");
			Assert.Contains("status Label [332,486 202x45] \"Senior\"", screen);
			Tap(a, Tap(a, Tap(a, screen, "Carol"), "Demote"), "OK!");
			screen = ServerBootTests.WaitFor(a, "wait 1", "status Label [332,486 202x45] \"Member\"");
			Assert.Contains("status Label [332,486 202x45] \"Member\"", screen);

			screen = Tap(a, screen, "Carol");
			Assert.Contains("lbl Label [408,563 160x64] \"Watch the back of Carol\"", screen); // the menu's last entry on the screen
			Tap(a, Tap(a, Tap(a, screen, "Watch the back of Carol"), "OK!"), "OK");
			screen = ServerBootTests.WaitFor(a, "wait 1", "protector_name Label [729,442 127x90] \"Alice\"");
			Assert.Contains("protector_name Label [729,442 127x90] \"Alice\"", screen);

			Tap(a, Tap(a, Tap(a, screen, "Bob"), "Snitch on Bob"), "OK!");
			screen = Tap(a, ServerBootTests.WaitFor(a, "wait 1", "popup_title Label [446,128 243x58] \"Snitch\""), "OK!");

			// Carol is kicked after the snitch, so only Bob is left in the list.
			Tap(a, Tap(a, Tap(a, screen, "Carol"), "Kick"), "OK!");
			screen = ServerBootTests.WaitFor(a, "wait 1", "playerName Label [332,250 202x45] \"Bob\"");
			Assert.DoesNotContain("\"Carol\"", screen);
		}
		using (PlayerHost b = StoredTowns.Home(folder, bob, out screen)) {
			Tap(b, Tap(b, TapOn(b, screen, "mafiaInfoButton"), "Leave"), "Yes");
			Assert.Contains("mafiaName Label [216,0 159x43] \"No alliance\"", ServerBootTests.WaitFor(b, "frames 30", "\"No alliance\""));
		}
		DEGameState kicked = StoredTowns.Stored(folder, carol), snitchedOn = StoredTowns.Stored(folder, bob);
		// -1 is the group id of a town in no alliance, here after the kick and after leaving.
		Assert.Equal(-1, kicked.groupId);
		Assert.Equal(-1, snitchedOn.groupId);
		Assert.Equal(1, snitchedOn.gameStats.snitchedOnCount);
		Assert.True(StoredTowns.Stored(folder, alice).RetrieveFirst<DEObject_House>().housedUnits.Size() < 4); // goons sent to watch Carol's back
	}

	[Fact]
	public void APartyThrownInAnAllysHouseOnAVisitStartsInTheirStoredTownAndIsPaidByTheThrower() {
		StoreAlliance();
		StoreTown(alice, "Alice", 100, Status.Leader);
		StoreTown(bob, "Bob", 200, Status.Member);
		string screen;
		using (PlayerHost a = StoredTowns.Home(folder, alice, out screen)) {
			TapOn(a, screen, "mafiaInfoButton");
			Tap(a, Tap(a, ServerBootTests.WaitFor(a, "wait 1", "\"Bob\""), "Bob"), "Scout");
			ServerBootTests.WaitForScreen(a, "Town_Visit");
			// This taps the house, then Party, then OK!, then OK with a wait so the party is
			// stored before the host quits.
			Tap(a, Tap(a, Tap(a, TapOn(a, a.Screen("frames 500"), "house"), "Party"), "OK!"), "OK", "wait 5");
		}
		DEObject_House house = StoredTowns.Stored(folder, bob).RetrieveFirst<DEObject_House>();
		Assert.True(house.isThereAPartyGoingOn);
		int cash, storage;
		StoredTowns.Stored(folder, alice).CalcTotalCurrency(DECurrencyType.Currency0, out cash, out storage);
		// The thrower pays half the party's cost out of the Club price deposited. With a cost of
		// 400, she keeps requiredCurrency - 200.
		Assert.Equal(DEObject_Club.requiredCurrency - house.costToThrowParty.amount / 2, cash);
	}

	[Fact]
	public void AMemberCaughtSnitchingIsTaughtALessonInABattle() {
		StoreAlliance();
		StoreTown(alice, "Alice", 100, Status.Leader);
		DEGameState snitch = StoreTown(bob, "Bob", 200, Status.Member);
		// Bob snitched just now and did not get away, and the member list then shows him as a
		// snitch.
		snitch.lastTimeSnitched = DateTime.Now;
		snitch.attachedData.SetBool("lastSnitchGotAway", false);
		StoredTowns.Save(folder, snitch);
		string screen;
		using (PlayerHost a = StoredTowns.Home(folder, alice, out screen)) {
			TapOn(a, screen, "mafiaInfoButton");
			Tap(a, Tap(a, ServerBootTests.WaitFor(a, "wait 1", "\"Bob (snitch)\""), "Bob (snitch)"), "Teach a lesson");
			screen = ServerBootTests.WaitForScreen(a, "Town_Battle");
			Assert.StartsWith("== screen Town_Battle", screen);
		}
	}
}
