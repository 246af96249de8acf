using System;
using System.IO;
using Priralin;

// Players' towns stored for the server stand-in, made with the game's own classes, and the devices that play them
static class StoredTowns {
	// The default town under worldId and name with its single-player levels and the caller's change, then every structure whole
	// and with its roads, kept in the server's data folder with its key (what is changed after the roads is kept with Save);
	// folder/worldId.json are the prefs that make a device that player, the tutorial off and the news read
	internal static DEGameState Store(string folder, int worldId, string name = null, Action<DEGameState> change = null) {
		// as Game.Start joins the sheets to the data files
		Spreadsheet.loadStringFromResource = DERemoteSpreadsheets.LoadStringFromResource;
		// With the loader just replaced, clearing the cache makes the sheets load through it again
		// rather than come from an earlier test.
		SpreadsheetCache.Reset();
		DEGameState town = DEDefaultGameState.Create();
		town.worldId = worldId;
		town.playerName = name;
		// One entry per possible level, each a fresh object, so no level slot is left null.
		town.gameStats.singlePlayerLevelInfo = new DESinglePlayerLevelInfo[DESinglePlayerLevelInfo.maxSinglePlayerLevels];
		for (int i = 0; i < town.gameStats.singlePlayerLevelInfo.Length; i++)
			town.gameStats.singlePlayerLevelInfo[i] = new DESinglePlayerLevelInfo();
		// Pending adds are applied first so the change can retrieve the default town's objects.
		town.ProcessAddAndRemoveLists();
		if (change != null)
			change(town);
		// Applied again so objects the change placed are included in the structure loop and the
		// save.
		town.ProcessAddAndRemoveLists();
		foreach (DEObject_Structure structure in town.GetObjects<DEObject_Structure>())
			if (structure != null) {
				structure.RestoreHitpoints();
				// Roads are added only after every structure has been listed, and structures
				// changed after this point need another Save.
				structure.SurroundWithConnectionsIfNecessary();
			}
		Save(folder, town);
		// The key file content matches the playerKey written into the prefs below, e.g. "key31"
		// for world 31.
		File.WriteAllText(Path.Combine(folder, "data", worldId + ".key"), "key" + worldId);
		File.WriteAllText(Path.Combine(folder, worldId + ".json"), "{\"ints\":{\"HomeTownID\":" + worldId
			+ ",\"disableTutorials\":1,\"lastReadNewsMessage\":1},\"strings\":{\"playerKey\":\"key" + worldId + "\"}}");
		return town;
	}

	internal static void Save(string folder, DEGameState town, string kind = "town") {
		// Pending adds and removes would otherwise be left out of the saved data.
		town.ProcessAddAndRemoveLists();
		Directory.CreateDirectory(Path.Combine(folder, "data"));
		// For example, world 31 of kind "town" is stored as data/31.town, the path that Stored
		// reads.
		File.WriteAllBytes(Path.Combine(folder, "data", town.worldId + "." + kind), town.ToData().ToBytes());
	}

	internal static DEGameState Stored(string folder, int worldId, string kind = "town") {
		DEGameState town = DEGameState.FromData(DEObjectData.FromBytes(File.ReadAllBytes(Path.Combine(folder, "data", worldId + "." + kind))));
		town.ProcessAddAndRemoveLists();
		return town;
	}

	// What the town's storages hold of the currency
	internal static int Currency(DEGameState town, DECurrencyType currencyType) {
		int stored, storage;
		// Only the stored amount is returned, and the second out value is dropped.
		town.CalcTotalCurrency(currencyType, out stored, out storage);
		return stored;
	}

	// Level 1 soldiers in the town's house
	internal static void Soldiers(DEGameState town, int count) {
		// Every soldier goes into the first house found.
		DEObject_House house = town.RetrieveFirst<DEObject_House>();
		for (int i = 0; i < count; i++) {
			HousedUnit soldier = new HousedUnit();
			soldier.objectTypeId = "soldier";
			soldier.level = 1;
			soldier.houseId = house.id;
			house.housedUnits.Add(soldier);
		}
	}

	// The player's Home, its camera settled
	internal static PlayerHost Home(string folder, int worldId, out string screen) {
		PlayerHost host = new PlayerHost(Path.Combine(folder, worldId + ".json"), folder);
		ServerBootTests.WaitForScreen(host, "Town_Home");
		screen = host.Screen("frames 500");
		return host;
	}

	// The steps on the player's Home with the server stand-in started
	internal static void Play(int port, string folder, int worldId, Action<PlayerHost, string> steps) {
		ServerBootTests.WithServer(port, folder, delegate {
			string screen;
			using (PlayerHost host = Home(folder, worldId, out screen))
				steps(host, screen);
		});
	}
}
