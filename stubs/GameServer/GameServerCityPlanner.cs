// Stands in for the game's server (the real one can't be had): the city planner's layouts, the device link and the town handed
// out for editing (with GameScreen_Town_CityPlanner's own steps and DEObject_Removable's own giveout), computed with the game's classes.
// Data folder: <worldId>.layout<index> (a layout's DEGameState.ToData() bytes, one per selector card) and <worldId>.link (a link
// code and its expiry time in ticks, one a line) per player.
using System;
using System.IO;

partial class GameServerActions {
	const string linkCodeChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
	static readonly TimeSpan linkCodeLifetime = new TimeSpan(0, 10, 0);

	// The town as the player edits it: removables given out first (DEObject_Removable's own timing), stored
	DEObjectData TownForEditing(int worldId) {
		DEGameState town = LoadTown(worldId);
		town.ProcessAddAndRemoveLists();
		DEObject_Removable.GiveoutRemovables(town);
		SaveTown(town);
		return town.ToData();
	}

	DEObjectData CityPlanner(string action, DEObjectData request) {
		int worldId = request.GetInt("worldId");
		DEObjectData response = new DEObjectData();
		switch (action) {
			case "retrieve_city_layout":
				response.SetInt("index", request.GetInt("index"));
				response.SetData("data", LoadLayout(worldId, request.GetInt("index")).ToData());
				break;
			case "cityplanner_edit_action":
				// the planner's own steps (GameScreen_Town_CityPlanner.OnActivate), its commands then applied to the layout
				DEGameState town = LoadTown(worldId);
				town.ProcessAddAndRemoveLists();
				int index = int.Parse(request.GetString("layoutIndex"));
				DEGameState layout = LoadLayout(worldId, index);
				layout.ImportObjectStatesFrom(town);
				layout.RemoveAllRemovables();
				GameScreen_Town_CityPlanner.currentCity = town;
				if (!layout.ProcessMessages(request.GetData("data")))
					Console.WriteLine("  some commands failed");
				GameScreen_Town_CityPlanner.currentCity = null;
				SaveLayout(worldId, index, layout);
				break;
			case "cityplanner_copy":
				SaveLayout(worldId, request.GetInt("destinationIndex"), LoadLayout(worldId, request.GetInt("sourceIndex")));
				break;
			case "cityplanner_import_main_city":
				DEGameState imported = LoadTown(worldId);
				imported.RemoveAllRemovables();
				SaveLayout(worldId, request.GetInt("layoutIndex"), imported);
				break;
			case "retrieve_for_editing_uselayouteditorindex":
				// the layout's places with the town's structures (their levels and states), the town's removables placed anew
				DEGameState home = LoadTown(worldId);
				home.ProcessAddAndRemoveLists();
				DEGameState used = LoadLayout(worldId, request.GetInt("layoutIndex"));
				if (used.IsValidAlternativeRepresentationOf(home) && used.ImportObjectStatesFrom(home)) {
					used.ImportRemovablesFrom(home);
					home.UseObjectsFrom(used);
					SaveTown(home);
				}
				return TownForEditing(worldId);
		}
		return response;
	}

	DEGameState LoadLayout(int worldId, int index) {
		string file = LayoutFile(worldId, index);
		DEGameState layout = File.Exists(file) ? DEGameState.FromData(DEObjectData.FromBytes(File.ReadAllBytes(file))) : new DEGameState();
		layout.ProcessAddAndRemoveLists();
		return layout;
	}

	void SaveLayout(int worldId, int index, DEGameState layout) {
		layout.ProcessAddAndRemoveLists();
		File.WriteAllBytes(LayoutFile(worldId, index), layout.ToData().ToBytes());
	}

	string LayoutFile(int worldId, int index) { return Path.Combine(dataDir, worldId + ".layout" + index); }

	// request_link_code: a new code for this account; enter_link_code: the account of an unexpired code, used up
	DEObjectData DeviceLink(string action, DEObjectData request) {
		DEObjectData response = new DEObjectData();
		if (action == "request_link_code") {
			if (!IsPlayer(request))
				return response;
			char[] code = new char[12];
			for (int i = 0; i < code.Length; i++)
				code[i] = linkCodeChars[random.Next(linkCodeChars.Length)];
			DateTime expirationTime = DE.serverNow.Add(linkCodeLifetime);
			File.WriteAllLines(LinkFile(request.GetInt("worldId")), new string[] { new string(code), expirationTime.Ticks.ToString() });
			response.SetString("linkCode", new string(code));
			response.SetDate("expirationTime", expirationTime);
			return response;
		}
		string entered = (request.GetString("linkCode") ?? "").Replace(" ", "").ToUpperInvariant();
		foreach (string file in Directory.GetFiles(dataDir, "*.link")) {
			string[] link = File.ReadAllLines(file);
			if (link[0] != entered)
				continue;
			File.Delete(file);
			if (new DateTime(long.Parse(link[1])) < DE.serverNow)
				break;
			int worldId = int.Parse(Path.GetFileNameWithoutExtension(file));
			DEGameState town = LoadTown(worldId);
			response.SetString("playerKey", File.ReadAllText(KeyFile(worldId)));
			response.SetInt("gameStateId", worldId);
			response.SetString("playerName", town.playerName ?? "");
			response.SetString("groupName", town.groupName ?? "");
			break;
		}
		return response;
	}

	string LinkFile(int worldId) { return Path.Combine(dataDir, worldId + ".link"); }
}
