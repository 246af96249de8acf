// Stands in for the game's server (the real one can't be had): the request actions, computed with the game's own classes.
// Data folder: <worldId>.key (the player's key) and <worldId>.town (DEGameState.ToData() bytes) per player.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Priralin;
using UnityEngine;

partial class GameServerActions {
	const int firstWorldId = 1000; // below it: the single-player levels' ids (DESinglePlayerLevelInfo)
	const int levelCash = 500; // each single-player mission's loot

	public readonly byte[] bundle;
	readonly uint bundleCrc;
	readonly string bundleUrl;
	readonly string dataDir;
	readonly DEGameSettings settings = DEGameSettings.FromData(new DEObjectData());
	readonly PlayerEvents events;
	int lastBattleId;

	public GameServerActions(string dataDir, string bundleUrl) {
		this.dataDir = dataDir;
		this.bundleUrl = bundleUrl;
		events = new PlayerEvents(dataDir);
		Directory.CreateDirectory(dataDir);
		bundle = MakeSpreadsheetBundle();
		bundleCrc = System.IO.Hashing.Crc32.HashToUInt32(bundle);
		Middleware.InitSpreadsheetSystem();
		// the game's classes run here report texts and play clips by id: the game's text tables and audio config, as Game.Start loads them
		UIText.Init(SpreadsheetCache.GetByName("Text_GameText"), null);
		UIText.LoadAdditionalText(SpreadsheetCache.GetByName("Text_Objectives"));
		AudioManager.Init("Audio/AudioConfig");
		DE.InitSettings(settings);
		// the server draws nothing (the game's own switch, as DELocalNotificationScheduler sets it for a town without a view)
		RenderObjectManager.enabled = false;
	}

	public DEObjectData Handle(DEObjectData request) {
		ServerTime.Update();
		DEObjectData response = new DEObjectData();
		string action = request.GetString("action");
		switch (action) {
			case "new_game":
				NewGame(response);
				break;
			case "server_status":
				response.SetBool("maintenance", false);
				response.SetString("version", CurrentBundleVersion.version);
				response.SetString("spreadsheet_android", bundleUrl);
				response.SetString("spreadsheet_crc_android", bundleCrc.ToString());
				OperatorServerStatus(response);
				break;
			case "timecheck":
				response.SetDate("serverDateTime", DE.serverNow);
				response.SetData("gameSettings_new", OperatorGameSettings().ToData());
				break;
			case "load_intro":
				response.SetData("targetWorld", IntroTargetTown().ToData());
				response.SetData("attackerWorld", IntroAttackerTown().ToData());
				break;
			case "retrieve_for_editing":
				if (IsPlayer(request))
					response = TownForEditing(request.GetInt("worldId"));
				break;
			case "edit_action":
				if (IsPlayer(request))
					EditTown(request.GetInt("worldId"), request.GetData("data"));
				break;
			case "request_messages":
				if (IsPlayer(request)) {
					events.Since(request.GetInt("worldId"), request.GetDate("fromTime"), response);
					BattleLogSince(request.GetInt("worldId"), request.GetDate("fromTime"), response);
				}
				break;
			case "retrieve_city_layout": case "cityplanner_edit_action": case "cityplanner_copy": case "cityplanner_import_main_city":
			case "retrieve_for_editing_uselayouteditorindex":
				if (IsPlayer(request))
					response = CityPlanner(action, request);
				break;
			case "request_link_code": case "enter_link_code":
				response = DeviceLink(action, request);
				break;
			case "fb_login": case "fb_reassign":
				if (IsPlayer(request))
					response = Facebook(action, request);
				break;
			case "player_name_available":
				response.SetBool("available", IsNameFree(request.GetString("playerName")));
				break;
			case "new_battle_singleplayer":
				if (IsPlayer(request)) {
					response.SetInt("battleId", NextBattleId());
					response.SetData("targetWorld", SinglePlayerLevelTown(request.GetInt("levelId")).ToData());
					response.SetData("attackerWorld", DEObjectData.FromBytes(File.ReadAllBytes(TownFile(request.GetInt("worldId")))));
				}
				break;
			case "battle_singleplayer_missionsummary":
				if (IsPlayer(request))
					MissionSummary(request.GetInt("worldId"), request.GetInt("levelId"), DEBattleSummary.FromData(request.GetData("battleSummary")));
				break;
			case "group_topgroups": case "group_search": case "group_getdata": case "group_name_available": case "group_create":
			case "group_join": case "group_accept_join_request": case "group_reject_join_request": case "group_leave":
			case "group_change_info": case "group_kick": case "group_promote": case "group_demote": case "get_public_messages":
			case "get_group_messages": case "post_public_message": case "post_group_message": case "group_snitch_on_player":
			case "group_watch_players_back": case "group_stop_watching_back": case "group_snitch_revenge": case "battle_teachlesson":
			case "group_throw_remote_party":
				if (IsPlayer(request))
					response = Social(action, request.GetInt("worldId"), request);
				break;
			case "new_battle": case "battle_revenge": case "battle_direct": case "gamestate_has_active_shield": case "battle_commands":
			case "battle_request_reinforcements": case "retrieve_replay": case "retrieve_last_replay": case "retrieve": case "get_leaderboard":
				if (IsPlayer(request))
					HandleBattles(action, request, response);
				break;
			default:
				Console.WriteLine(action + ": acknowledged only");
				return response;
		}
		Console.WriteLine(action + " (worldId " + request.GetInt("worldId") + ")");
		return response;
	}

	void NewGame(DEObjectData response) {
		int worldId = firstWorldId;
		while (File.Exists(KeyFile(worldId)))
			worldId++;
		string playerKey = Guid.NewGuid().ToString("N");
		DEGameState town = DEDefaultGameState.Create();
		town.worldId = worldId;
		town.gameStats.singlePlayerLevelInfo = new DESinglePlayerLevelInfo[DESinglePlayerLevelInfo.maxSinglePlayerLevels];
		for (int i = 0; i < town.gameStats.singlePlayerLevelInfo.Length; i++) {
			town.gameStats.singlePlayerLevelInfo[i] = new DESinglePlayerLevelInfo();
			town.gameStats.singlePlayerLevelInfo[i].currency0Available = levelCash;
		}
		// a new account's town gets roads, bad blue for the tutorial's first goons and gold for its "finish now"
		town.ProcessAddAndRemoveLists();
		foreach (DEObject_Structure structure in town.GetObjects<DEObject_Structure>())
			if (structure != null)
				structure.SurroundWithConnectionsIfNecessary();
		town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.LifeForce, 500), "newGame", "newGame");
		town.GiveGold(100, "newGame", "newGame");
		SaveTown(town);
		File.WriteAllText(KeyFile(worldId), playerKey);
		response.SetInt("worldId", worldId);
		response.SetString("playerKey", playerKey);
		response.SetBool("isPlayersFirstSession", true);
	}

	bool IsPlayer(DEObjectData request) {
		string keyFile = KeyFile(request.GetInt("worldId"));
		if (File.Exists(keyFile) && File.ReadAllText(keyFile) == request.GetString("playerKey"))
			return true;
		Console.WriteLine("no player with this worldId and playerKey: " + request.GetInt("worldId"));
		return false;
	}

	void EditTown(int worldId, DEObjectData commands) {
		DEGameState town = LoadTown(worldId);
		for (int i = 0; commands.ContainsKey(i.ToString()); i++)
			Console.WriteLine("  command " + commands.GetData(i.ToString()).GetString("id"));
		if (!town.ProcessMessages(commands))
			Console.WriteLine("  some commands failed");
		SaveTown(town);
		SocialCommands(town, commands);
	}

	bool IsNameFree(string playerName) {
		foreach (DEGameState town in StoredTowns())
			if (string.Equals(town.playerName, playerName, StringComparison.OrdinalIgnoreCase))
				return false;
		return true;
	}

	// The mission's best destruction and loot taken, its loot deposited, the goons killed in it gone from their houses
	void MissionSummary(int worldId, int levelId, DEBattleSummary summary) {
		DEGameState town = LoadTown(worldId);
		DESinglePlayerLevelInfo level = town.gameStats.singlePlayerLevelInfo[levelId];
		level.bestDestruction = Mathf.Max(level.bestDestruction, summary.percentageDestroyed);
		level.currency0Taken += summary.currencyATaken;
		level.currency1Taken += summary.currencyBTaken;
		town.DepositLoot(summary);
		for (int i = 0; i < summary.killedAttackingHousedUnits.Size(); i++)
			foreach (DEObject_UnitStorage house in town.GetObjects<DEObject_UnitStorage>())
				if (house != null && house.HasUnit(summary.killedAttackingHousedUnits.GetAt(i), true))
					break;
		SaveTown(town);
	}

	// A single-player mission's town (DESinglePlayerLevelInfo): no defence, its mansion holding the mission's cash
	static DEGameState SinglePlayerLevelTown(int levelId) {
		DEGameState town = new DEGameState();
		town.worldId = DESinglePlayerLevelInfo.LevelIdToGameStateId(levelId);
		DEDefaultGameState.Place(town, "mansion", new Vector2(25, 25));
		town.ProcessAddAndRemoveLists();
		town.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.Currency0, levelCash), "mission", "mission");
		return town;
	}

	// Every stored player's town
	IEnumerable<DEGameState> StoredTowns() {
		foreach (string file in Directory.GetFiles(dataDir, "*.town"))
			yield return LoadTown(int.Parse(Path.GetFileNameWithoutExtension(file)));
	}

	DEGameState LoadTown(int worldId) {
		return DEGameState.FromData(DEObjectData.FromBytes(File.ReadAllBytes(TownFile(worldId))));
	}

	void SaveTown(DEGameState town) {
		town.ProcessAddAndRemoveLists();
		File.WriteAllBytes(TownFile(town.worldId), town.ToData().ToBytes());
	}

	string KeyFile(int worldId) { return Path.Combine(dataDir, worldId + ".key"); }
	string TownFile(int worldId) { return Path.Combine(dataDir, worldId + ".town"); }

	// The intro (GameScreen_Town_Battle_Attack_Intro): the cop car chases the van along its road (4,4 -> 9,4 -> 9,40 -> 24,40),
	// its mansion deploys the cop cars, snipers (deployed near 35,43) shoot the house's goons and its shooting defence
	// near 34.5,29.5, then the van robs its bank; the shop and the warehouse keep the raid short of 100% until the retreat.
	static DEGameState IntroTargetTown() {
		DEGameState town = new DEGameState();
		DEDefaultGameState.Place(town, "mansion", new Vector2(25, 26));
		DEDefaultGameState.Place(town, "bank", new Vector2(26.5f, 20.5f));
		DEDefaultGameState.Place(town, "machinegun", new Vector2(34.5f, 29.5f));
		House(DEDefaultGameState.Place(town, "house", new Vector2(30.5f, 35.5f)), "thief", 4);
		DEDefaultGameState.Place(town, "shop", new Vector2(16.5f, 20.5f));
		DEDefaultGameState.Place(town, "warehouse", new Vector2(20.5f, 14.5f));
		for (int i = 4; i <= 40; i++)
			DEDefaultGameState.Place(town, "connection", new Vector2(9.5f, i + 0.5f));
		for (int i = 4; i <= 24; i++)
			if (i != 9)
				DEDefaultGameState.Place(town, "connection", new Vector2(i + 0.5f, i < 9 ? 4.5f : 40.5f));
		town.ProcessAddAndRemoveLists();
		return town;
	}

	// The intro offers only the attacker's snipers and its forces deployer (the club's units, carried by the van).
	static DEGameState IntroAttackerTown() {
		DEGameState town = new DEGameState();
		House(DEDefaultGameState.Place(town, "house", new Vector2(10.5f, 10.5f)), "sniper", 4);
		DEObject club = DEDefaultGameState.Place(town, "club", new Vector2(15.5f, 10.5f));
		House(club, "thief", 2);
		House(club, "demexp", 2);
		town.ProcessAddAndRemoveLists();
		return town;
	}


	static void House(DEObject storage, string unitTypeId, int count) {
		for (int i = 0; i < count; i++) {
			HousedUnit unit = new HousedUnit();
			unit.objectTypeId = unitTypeId;
			unit.level = 1;
			unit.houseId = storage.id;
			(storage as DEObject_UnitStorage).housedUnits.Add(unit);
		}
	}

	// The WWW/AssetBundle stand-in's bundle: a zip of the local Resources/Spreadsheets/*.txt.
	static byte[] MakeSpreadsheetBundle() {
		string dir = Resources.rootPath == null ? null : Path.Combine(Resources.rootPath, "Spreadsheets");
		string[] files = dir != null && Directory.Exists(dir) ? Directory.GetFiles(dir, "*.txt") : new string[0];
		Array.Sort(files, StringComparer.Ordinal);
		MemoryStream zip = new MemoryStream();
		using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true)) {
			foreach (string file in files) {
				ZipArchiveEntry entry = archive.CreateEntry(Path.GetFileName(file));
				entry.LastWriteTime = File.GetLastWriteTime(file);
				using (Stream s = entry.Open()) {
					byte[] text = File.ReadAllBytes(file);
					s.Write(text, 0, text.Length);
				}
			}
		}
		Console.WriteLine("Spreadsheet bundle: " + files.Length + " sheets from " + (dir ?? "(no Resources folder found)"));
		return zip.ToArray();
	}
}
