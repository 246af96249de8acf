// Stands in for the game's server (the real one can't be had): battles between players (random raid, revenge, direct attack),
// their commands, summaries, battle logs and replays, scouting and the top-players list, computed with the game's own classes.
// Data folder: <battleId>.battle (attackerId, targetId, minSkulls, maxSkulls, isRevenge, attackerData, targetData, battleData,
// reinforcementsData) and <worldId>.battlelog (a DEBattleSummaryList of the player's battles).
using System;
using System.Collections.Generic;
using System.IO;

partial class GameServerActions {
	readonly Dictionary<int, int> lastTargets = new Dictionary<int, int>();
	readonly Random random = new Random();

	void HandleBattles(string action, DEObjectData request, DEObjectData response) {
		int worldId = request.GetInt("worldId");
		switch (action) {
			case "new_battle":
				StartRaid(request, RandomTarget(worldId), response);
				break;
			case "battle_revenge": {
				DEObjectData earlier = LoadBattle(request.GetInt("battleId"));
				if (earlier == null || earlier.GetInt("targetId") != worldId || !MarkRevengeTaken(worldId, request.GetInt("battleId")))
					response.SetBool("noValidTarget", true);
				else
					StartRaid(request, earlier.GetInt("attackerId"), response);
				break;
			}
			case "battle_direct": {
				DEGameState attacker = LoadTown(worldId);
				int targetId = request.GetInt("targetId");
				if (targetId == worldId || !File.Exists(TownFile(targetId))
					|| !attacker.SpendGold(attacker.ComputeCostToAttackPlayerWithPower(LoadTown(targetId).ComputePower()), "directPlayerAttack", "directPlayerAttack: " + targetId))
					response.SetBool("noValidTarget", true);
				else {
					SaveTown(attacker);
					StartBattle(request, targetId, response);
				}
				break;
			}
			case "gamestate_has_active_shield":
				if (File.Exists(TownFile(request.GetInt("gameStateId")))) {
					DEGameState town = LoadTown(request.GetInt("gameStateId"));
					response.SetBool("hasShield", town.shieldTimeLeft > TimeSpan.Zero);
					response.SetTimeSpan("shieldLeft", town.shieldTimeLeft);
				}
				break;
			case "battle_commands":
				BattleCommands(worldId, request);
				break;
			case "battle_request_reinforcements": {
				DEObjectData battle = LoadBattle(request.GetInt("battleId"));
				if (battle == null || battle.GetInt("attackerId") != worldId)
					break;
				int protectorId = DEGameState.FromData(battle.GetData("targetData")).protectorId;
				DEObjectData units = protectorId > 0 && File.Exists(TownFile(protectorId)) ? LoadTown(protectorId).CalcUnitsToSendToProtect()
					: new DEObjectDescriptorList<DEObjectDescriptor>().Save();
				battle.SetData("reinforcementsData", units);
				SaveBattle(request.GetInt("battleId"), battle);
				response.MergeWith(units, false);
				break;
			}
			case "retrieve_replay":
				Replay(LoadBattle(request.GetInt("battleId")), response);
				break;
			case "retrieve_last_replay":
				Replay(LastBattle(request.ContainsKey("attackerId") ? "attackerId" : "targetId",
					request.ContainsKey("attackerId") ? request.GetInt("attackerId") : request.GetInt("targetId")), response);
				break;
			case "retrieve":
				if (File.Exists(TownFile(request.GetInt("worldId_Visit"))))
					response.MergeWith(LoadTown(request.GetInt("worldId_Visit")).ToData(), false);
				break;
			case "get_leaderboard":
				response.MergeWith(Leaderboard().ToData(), false);
				break;
		}
	}

	// A random raid or a revenge: the raid's cost (the mansion's raidCost) is taken on each call, "Next" included.
	void StartRaid(DEObjectData request, int targetId, DEObjectData response) {
		DEGameState attacker = LoadTown(request.GetInt("worldId"));
		if (targetId < 0 || !attacker.DeductCurrencyForAttack()) {
			response.SetBool("noValidTarget", true);
			return;
		}
		SaveTown(attacker);
		StartBattle(request, targetId, response);
	}

	// The battle of the request's player against targetId: the reply of new_battle/battle_revenge/battle_direct (battleId,
	// minSkulls, maxSkulls, targetWorld in battle mode, attackerWorld), kept in <battleId>.battle for battle_commands and replays.
	// The attacker's shield ends, as the client warned (protection_removal_confirm). Both towns are first brought up to the
	// present (training, research, building, production), as edit_action's ProcessMessages does, and stored so.
	void StartBattle(DEObjectData request, int targetId, DEObjectData response) {
		DEGameState attacker = LoadTown(request.GetInt("worldId"));
		attacker.shieldExpiresOn = DateTime.MinValue;
		attacker.Update();
		SaveTown(attacker);
		DEGameState target = LoadTown(targetId);
		target.Update();
		SaveTown(target);
		target.battleMode = true;
		target.battleDateTime = DE.serverNow;
		int minSkulls, maxSkulls;
		DEGameState.CalcAvailableSkullsForAttack(attacker.ComputePower(), target.ComputePower(), attacker.groupId, target.groupId,
			attacker.totalPoints, target.totalPoints, out minSkulls, out maxSkulls);
		int battleId = NextBattleId();
		lastTargets[attacker.worldId] = targetId;

		DEObjectData battle = new DEObjectData();
		battle.SetInt("attackerId", attacker.worldId);
		battle.SetInt("targetId", targetId);
		battle.SetInt("minSkulls", minSkulls);
		battle.SetInt("maxSkulls", maxSkulls);
		battle.SetBool("isRevenge", request.GetString("action") == "battle_revenge");
		battle.SetData("attackerData", attacker.ToData());
		battle.SetData("targetData", target.ToData());
		battle.SetData("battleData", new DEObjectData());
		SaveBattle(battleId, battle);

		response.SetInt("battleId", battleId);
		response.SetInt("minSkulls", minSkulls);
		response.SetInt("maxSkulls", maxSkulls);
		response.SetData("targetWorld", battle.GetData("targetData"));
		response.SetData("attackerWorld", battle.GetData("attackerData"));
		Console.WriteLine("  battle " + battleId + ": " + attacker.worldId + " attacks " + targetId);
	}

	// A battle id no stored battle has (single-player missions' battles too, as their commands come as battle_commands)
	int NextBattleId() {
		do
			lastBattleId++;
		while (File.Exists(BattleFile(lastBattleId)));
		return lastBattleId;
	}

	// Another stored player's town, not shielded, not of the attacker's group; another than the last one when there is a choice
	int RandomTarget(int attackerId) {
		DEGameState attacker = LoadTown(attackerId);
		List<int> targets = new List<int>();
		foreach (DEGameState town in StoredTowns()) {
			if (town.worldId != attackerId && town.shieldTimeLeft <= TimeSpan.Zero && (town.groupId < 0 || town.groupId != attacker.groupId))
				targets.Add(town.worldId);
		}
		int last;
		if (targets.Count > 1 && lastTargets.TryGetValue(attackerId, out last))
			targets.Remove(last);
		return targets.Count == 0 ? -1 : targets[random.Next(targets.Count)];
	}

	// The numbered entries join the battle's battleData (preBattleUpdates, "<cycle>_<n>" commands, lastCycleCommandSent,
	// battleSummary); the summary ends the battle once.
	void BattleCommands(int worldId, DEObjectData request) {
		int battleId;
		DEObjectData battle = int.TryParse(request.GetString("battleId"), out battleId) ? LoadBattle(battleId) : null;
		if (battle == null || battle.GetInt("attackerId") != worldId) {
			Console.WriteLine("  no battle " + request.GetString("battleId") + " of worldId " + worldId);
			return;
		}
		DEObjectData battleData = battle.GetData("battleData");
		bool ended = battleData.ContainsKey("battleSummary");
		DEObjectData commands = request.GetData("data");
		for (int i = 0; commands != null && commands.ContainsKey(i.ToString()); i++)
			if (!ended)
				battleData.MergeWith(commands.GetData(i.ToString()), false);
		if (!ended && battleData.ContainsKey("battleSummary"))
			EndBattle(battle, DEBattleSummary.FromData(battleData.GetData("battleSummary")));
		SaveBattle(battleId, battle);
	}

	// The loot goes from the defender to the attacker, the attacker's lost units leave its houses, both players' skulls change,
	// the defender's structures keep the battle's hitpoints (fired traps need rearming) and the summary joins both battle logs.
	void EndBattle(DEObjectData battle, DEBattleSummary summary) {
		DEGameState attacker = LoadTown(battle.GetInt("attackerId"));
		DEGameState defender = LoadTown(battle.GetInt("targetId"));
		attacker.DepositLoot(summary);
		defender.ExtractLoot(summary);
		attacker.ExtractUnits(summary.killedAttackingHousedUnits);
		attacker.totalPoints += summary.attackersPointChange;
		defender.totalPoints += summary.defendersPointChange;
		summary.UpdateStructureHitpoints(defender);
		SaveTown(attacker);
		SaveTown(defender);

		summary.lastCommandTime = DE.serverNow;
		summary.replayAvailable = true;
		summary.isRevenge = battle.GetBool("isRevenge");
		summary.finalised = true;
		battle.GetData("battleData").SetData("battleSummary", summary.ToData());
		AddToBattleLog(attacker.worldId, summary);
		AddToBattleLog(defender.worldId, summary);
		Console.WriteLine("  battle " + summary.id + " ended: " + summary.currencyATaken + " cash, " + summary.currencyBTaken + " bad blue taken, "
			+ summary.attackersPointChange + " skulls");
	}

	void Replay(DEObjectData battle, DEObjectData response) {
		if (battle == null || !battle.GetData("battleData").ContainsKey("battleSummary"))
			return;
		response.SetData("attackerData", battle.GetData("attackerData"));
		response.SetData("targetData", battle.GetData("targetData"));
		response.SetData("battleData", battle.GetData("battleData"));
		response.SetData("reinforcementsData", battle.GetData("reinforcementsData"));
	}

	// The latest ended battle whose attackerId or targetId (key) is worldId
	DEObjectData LastBattle(string key, int worldId) {
		DEObjectData last = null;
		int lastId = -1;
		foreach (string file in Directory.GetFiles(dataDir, "*.battle")) {
			int battleId = int.Parse(Path.GetFileNameWithoutExtension(file));
			DEObjectData battle = LoadBattle(battleId);
			if (battleId > lastId && battle.GetInt(key) == worldId && battle.GetData("battleData").ContainsKey("battleSummary")) {
				last = battle;
				lastId = battleId;
			}
		}
		return last;
	}

	// The stored players, most skulls first
	DataItemList<PlayerSummary> Leaderboard() {
		List<PlayerSummary> players = new List<PlayerSummary>();
		foreach (DEGameState town in StoredTowns())
			players.Add(PlayerSummaryOf(town));
		players.Sort((a, b) => b.totalPoints != a.totalPoints ? b.totalPoints.CompareTo(a.totalPoints) : a.id.CompareTo(b.id));
		DataItemList<PlayerSummary> list = new DataItemList<PlayerSummary>();
		players.ForEach(list.Add);
		return list;
	}

	// request_messages' battleLog: the player's battles that ended after fromTime, up to the reply's toTime
	void BattleLogSince(int worldId, DateTime fromTime, DEObjectData response) {
		DEBattleSummaryList log = LoadBattleLog(worldId), since = new DEBattleSummaryList();
		for (int i = 0; i < log.count; i++)
			if (log.GetAt(i).lastCommandTime > fromTime && log.GetAt(i).lastCommandTime <= response.GetDate("toTime"))
				since.Add(log.GetAt(i));
		if (since.count > 0)
			response.SetData("battleLog", since.ToData());
	}

	void AddToBattleLog(int worldId, DEBattleSummary summary) {
		DEBattleSummaryList log = LoadBattleLog(worldId);
		log.InsertOrdered(summary);
		File.WriteAllBytes(BattleLogFile(worldId), log.ToData().ToBytes());
	}

	// The revenge is taken once: the defender's log entry of that battle records it
	bool MarkRevengeTaken(int worldId, int battleId) {
		DEBattleSummaryList log = LoadBattleLog(worldId);
		for (int i = 0; i < log.count; i++)
			if (log.GetAt(i).id == battleId && !log.GetAt(i).revengeTaken) {
				log.GetAt(i).revengeTaken = true;
				File.WriteAllBytes(BattleLogFile(worldId), log.ToData().ToBytes());
				return true;
			}
		return false;
	}

	DEBattleSummaryList LoadBattleLog(int worldId) {
		string file = BattleLogFile(worldId);
		return File.Exists(file) ? DEBattleSummaryList.FromData(DEObjectData.FromBytes(File.ReadAllBytes(file))) : new DEBattleSummaryList();
	}

	DEObjectData LoadBattle(int battleId) {
		string file = BattleFile(battleId);
		return File.Exists(file) ? DEObjectData.FromBytes(File.ReadAllBytes(file)) : null;
	}

	void SaveBattle(int battleId, DEObjectData battle) {
		File.WriteAllBytes(BattleFile(battleId), battle.ToBytes());
	}

	string BattleFile(int battleId) { return Path.Combine(dataDir, battleId + ".battle"); }
	string BattleLogFile(int worldId) { return Path.Combine(dataDir, worldId + ".battlelog"); }
}
