// Stands in for the game server's social part (the real one can't be had): alliances, public and alliance chat, join requests,
// troop requests and donations, snitching, watching a member's back, the lesson for a member caught snitching and a party thrown in
// an ally's town, with the events they push to players (PlayerEvents).
// Data folder: "alliances" (numbered GroupData without members, alliance N under "N-1"), "chat_public" and "chat_group<N>"
// (numbered DEChatMessage data, message N under "N-1"), "lessons" (numbered lessons for members caught snitching: snitching,
// key, attackerId, attackerName, targetId, taught). Who belongs to an alliance, and with which status, is kept in the
// members' own towns (DEGameState groupId, groupName, groupStatus), which the events change through DEGameState.ProcessMessage.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Status = PlayerSummary.GroupStatus;
using MessageType = DEChatMessage.ChatMessageType;

partial class GameServerActions {
	const int listedAlliances = 50;
	const int sentMessages = 50;

	DEObjectData Social(string action, int worldId, DEObjectData request) {
		DEObjectData response = new DEObjectData();
		DEGameState me = LoadTown(worldId);
		DEGameState other;
		GroupData group;
		switch (action) {
			case "group_topgroups":
			case "group_search":
				List<GroupSummary> found = new List<GroupSummary>();
				foreach (GroupData g in Alliances())
					if (action == "group_topgroups" || g.name.IndexOf(request.GetString("searchTerm"), StringComparison.OrdinalIgnoreCase) >= 0)
						found.Add(Summary(g));
				found.RemoveAll(g => g == null);
				found.Sort((x, y) => y.totalPoints - x.totalPoints);
				for (int i = 0; i < found.Count && i < listedAlliances; i++)
					response.SetData(i.ToString(), found[i].ToData());
				break;
			case "group_getdata":
				group = Alliance(request.GetInt("groupId"));
				return group == null ? response : WithMembers(group).ToData();
			case "group_name_available":
				response.SetBool("available", IsAllianceNameFree(request.GetString("groupName")));
				break;
			case "group_create":
				// the Club's price, as DEObject_Club.DeductCurrencyForGroupCreation takes it on the player's side
				string groupName = request.GetString("groupName");
				if (me.groupId > 0 || me.RetrieveFirst<DEObject_Club>() == null || !IsAllianceNameFree(groupName) || groupName.Length < 2
					|| !me.DeductCurrency(DECurrencyType.Currency0, DEObject_Club.requiredCurrency)) {
					response.SetInt("groupId", -1);
					break;
				}
				group = new GroupData();
				group.name = groupName;
				group.approvalNeeded = true; // the founder lets players in from the alliance chat
				List<GroupData> all = Alliances();
				group.id = all.Count + 1;
				all.Add(group);
				SaveAlliances(all);
				SetAlliance(me, group, Status.Leader);
				SaveTown(me);
				response.SetInt("groupId", group.id);
				response.SetString("groupName", group.name);
				break;
			case "group_join":
				group = Alliance(request.GetInt("groupId"));
				if (group == null || me.groupId > 0 || me.RetrieveFirst<DEObject_Club>() == null)
					response.SetString("errorMessage", "error_joining_alliance");
				else if (!group.approvalNeeded) {
					SetAlliance(me, group, Status.Member);
					SaveTown(me);
					PostSystem(group.id, DEChatMessage.SystemTextType.PlayerJoined, me, me);
					response.SetBool("success", true);
					response.SetInt("groupId", group.id);
					response.SetString("groupName", group.name);
				} else {
					response.SetString("groupName", group.name);
					if (PendingJoinRequest(group.id, worldId) != null)
						response.SetBool("requestAlreadyPosted", true);
					else {
						DEChatMessage joinRequest = Message(me, MessageType.RequestToJoin, "");
						joinRequest.messageData = new DEObjectData();
						joinRequest.messageData.SetInt("joinRequestId", NextMessageId(GroupChat(group.id)));
						Post(GroupChat(group.id), joinRequest);
						response.SetBool("requestPosted", true);
					}
				}
				break;
			case "group_accept_join_request":
			case "group_reject_join_request":
				other = LoadTown(request.GetInt("gameStateIdToActOn"));
				DEChatMessage asked = PendingJoinRequest(me.groupId, other.worldId);
				if (me.groupId <= 0 || me.groupStatus <= Status.Member || asked == null || asked.messageData.GetInt("joinRequestId") != request.GetInt("joinRequestId")) {
					response.SetString("errorMessage", "error_joining_alliance");
					break;
				}
				bool accepted = action == "group_accept_join_request" && other.groupId <= 0;
				DEChatMessage answer = Message(other, MessageType.RequestToJoinUpdate, "");
				answer.messageData = asked.messageData;
				answer.messageData.SetBool(accepted ? "approved" : "rejected", true);
				answer.messageData.SetString("actorName", me.playerName);
				Post(GroupChat(me.groupId), answer);
				if (accepted) {
					other.groupStatus = Status.Member;
					SaveTown(other);
					DEObjectData join = Event("join_group", me);
					join.SetInt("groupId", me.groupId);
					join.SetString("groupName", me.groupName);
					PushEvent(other.worldId, join);
					PostSystem(me.groupId, DEChatMessage.SystemTextType.PlayerJoined, LoadTown(other.worldId), me);
				} else if (action == "group_accept_join_request")
					response.SetString("errorMessage", "error_joining_alliance");
				break;
			case "group_leave":
				if (me.groupId <= 0)
					break;
				if (me.snitchCooldownTimeLeft.TotalSeconds > 0) {
					response.SetBool("snitchCantLeave", true);
					break;
				}
				PostSystem(me.groupId, DEChatMessage.SystemTextType.PlayerLeft, me, me);
				SetAlliance(me, null, Status.Member);
				SaveTown(me);
				response.SetBool("success", true);
				break;
			case "group_change_info":
				List<GroupData> alliances = Alliances();
				if (me.groupId > 0 && me.groupStatus >= Status.CoLeader) {
					alliances[me.groupId - 1].approvalNeeded = request.GetBool("approvalNeeded");
					alliances[me.groupId - 1].groupInfo = request.GetString("info");
					SaveAlliances(alliances);
				}
				break;
			case "group_kick":
			case "group_promote":
			case "group_demote":
				other = LoadTown(request.GetInt("gameStateIdToActOn"));
				if (me.groupId <= 0 || other.groupId != me.groupId || me.groupStatus <= other.groupStatus
					|| (action == "group_promote" && other.groupStatus >= Status.Leader) || (action == "group_demote" && other.groupStatus <= Status.Member))
					break;
				PushEvent(other.worldId, Event(action, me));
				if (action == "group_promote" && other.groupStatus == Status.CoLeader) {
					// a new leader: the old one steps down, as the player's side does (PopupWindow_GroupView demoteIfConfirmed)
					me.groupStatus--;
					SaveTown(me);
				}
				PostSystem(me.groupId, action == "group_kick" ? DEChatMessage.SystemTextType.PlayerKicked
					: action == "group_promote" ? DEChatMessage.SystemTextType.PlayerPromoted : DEChatMessage.SystemTextType.PlayerDemoted, me, other);
				break;
			case "get_public_messages":
			case "get_group_messages":
				if (action == "get_group_messages" && me.groupId <= 0) {
					response.SetBool("kicked", true);
					break;
				}
				DEObjectData chat = Load(action == "get_public_messages" ? "chat_public" : GroupChat(me.groupId));
				int first = Math.Max(chat.CountItems("") - sentMessages, (int)Math.Max(request.GetLong("lastId"), 0));
				for (int i = first; chat.ContainsKey(i.ToString()); i++)
					response.SetData((i - first).ToString(), chat.GetData(i.ToString()));
				break;
			case "post_public_message":
			case "post_group_message":
				DEChatMessage posted = DEChatMessage.FromData(request.GetData("message"));
				if (posted == null || (action == "post_group_message" && me.groupId <= 0))
					break;
				DEChatMessage message = Message(me, posted.chatMessageType, posted.messageText);
				message.messageData = posted.messageData;
				Post(action == "post_public_message" ? "chat_public" : GroupChat(me.groupId), message);
				break;
			case "group_snitch_on_player":
				other = LoadTown(request.GetInt("playerIdToSnitchOn"));
				if (!DE.settings.enableSnitching || me.groupId <= 0 || other.groupId != me.groupId || other.worldId == me.worldId
					|| me.snitchCooldownTimeLeft.TotalSeconds > 0 || me.GetSnitchTimerForTarget(other.worldId).TotalHours > 0)
					break;
				bool gotAway = UnityEngine.Random.value >= DE.settings.snitchProbabilityOfBeingCaught;
				int cash, badBlue, storage;
				other.CalcTotalCurrency(DECurrencyType.Currency0, out cash, out storage);
				other.CalcTotalCurrency(DECurrencyType.LifeForce, out badBlue, out storage);
				DEObjectData didSnitch = Event("did_snitch", me);
				didSnitch.SetInt("gameStateIdSnitchedOn", other.worldId);
				didSnitch.SetInt("totalCurrency0", cash);
				didSnitch.SetInt("totalCurrency1", badBlue);
				didSnitch.SetBool("gotAway", gotAway);
				PushEvent(me.worldId, didSnitch);
				DEObjectData snitchedOn = Event("got_snitched_on", me);
				if (!gotAway)
					snitchedOn.SetString("whoSnitched", me.playerName);
				PushEvent(other.worldId, snitchedOn);
				DEChatMessage denounced = Message(me, gotAway ? MessageType.Denounced : MessageType.DenouncedKnownWho, "");
				denounced.messageData = new DEObjectData();
				denounced.messageData.SetString("targetName", other.playerName);
				denounced.messageData.SetDate("whenSnitched", DE.serverNow);
				Post(GroupChat(me.groupId), denounced);
				response.SetBool(gotAway ? "got_away" : "got_caught", true);
				break;
			case "group_watch_players_back":
				other = LoadTown(request.GetInt("protectedId"));
				if (me.groupId <= 0 || other.groupId != me.groupId || other.worldId == me.worldId) {
					response.SetString("error_message_id", "watch_back_error_already_protected");
					break;
				}
				if (other.protectorId > 0 && other.protectorId != me.worldId) {
					response.SetString("error_message_id", "watch_back_error_already_protected");
					break;
				}
				StopWatchingBack(me);
				me = LoadTown(worldId);
				me.protectedId = other.worldId;
				SaveTown(me);
				other.protectorId = me.worldId;
				SaveTown(other);
				DEObjectData sendUnits = Event("send_units_to_protect", me);
				me.Update(); // the houses' units join the town's objects, where CalcUnitsToSendToProtect looks
				me.ProcessAddAndRemoveLists();
				sendUnits.SetData("unitDescriptorList", me.CalcUnitsToSendToProtect());
				sendUnits.SetString("protectedName", other.playerName);
				PushEvent(me.worldId, sendUnits);
				DEObjectData henchman = Event("protector_henchman_changed", me);
				henchman.SetInt("henchmanId", me.henchmanId);
				henchman.SetString("protectorName", me.playerName);
				PushEvent(other.worldId, henchman);
				PostSystem(me.groupId, DEChatMessage.SystemTextType.PlayerWatchedBack, me, other);
				response.SetBool("success", true);
				break;
			case "group_snitch_revenge":
				other = LoadTown(request.GetInt("gameStateIdToTakeRevengeOn"));
				// a member caught snitching can be taught a lesson while it shows (PlayerSummary.caughtSnitchingCoolDownTime), once
				if (me.groupId <= 0 || other.groupId != me.groupId || other.worldId == me.worldId
					|| other.attachedData.GetBool("lastSnitchGotAway", true) || other.snitchCooldownTimeLeft.TotalSeconds <= 0) {
					response.SetBool("unavailable", true);
					break;
				}
				DEObjectData lessons = Load("lessons");
				string snitching = other.worldId + "@" + other.lastTimeSnitched.Ticks;
				int n = 0;
				for (; lessons.ContainsKey(n.ToString()); n++) {
					DEObjectData lesson = lessons.GetData(n.ToString());
					if (lesson.GetString("snitching") != snitching)
						continue;
					if (lesson.GetInt("attackerId") != me.worldId)
						response.SetString("revenge_in_progress_player_name", lesson.GetString("attackerName"));
					else if (lesson.GetBool("taught"))
						response.SetBool("revenge_already_taken", true);
					else
						response.SetString("revenge_key", lesson.GetString("key"));
					return response;
				}
				DEObjectData taught = new DEObjectData();
				taught.SetString("snitching", snitching);
				taught.SetString("key", Guid.NewGuid().ToString("N"));
				taught.SetInt("attackerId", me.worldId);
				taught.SetString("attackerName", me.playerName);
				taught.SetInt("targetId", other.worldId);
				lessons.SetData(n.ToString(), taught);
				File.WriteAllBytes(Path.Combine(dataDir, "lessons"), lessons.ToBytes());
				response.SetString("revenge_key", taught.GetString("key"));
				break;
			case "battle_teachlesson":
				DEObjectData lessonsGiven = Load("lessons");
				for (int i = 0; lessonsGiven.ContainsKey(i.ToString()); i++) {
					DEObjectData lesson = lessonsGiven.GetData(i.ToString());
					if (lesson.GetString("key") == request.GetString("revenge_key") && lesson.GetInt("attackerId") == me.worldId && !lesson.GetBool("taught")) {
						lesson.SetBool("taught", true);
						File.WriteAllBytes(Path.Combine(dataDir, "lessons"), lessonsGiven.ToBytes());
						StartBattle(request, lesson.GetInt("targetId"), response);
						return response;
					}
				}
				response.SetBool("noValidTarget", true);
				break;
			case "group_stop_watching_back":
				StopWatchingBack(me);
				response.SetBool("success", true);
				break;
			case "group_throw_remote_party":
				// an ally's unit storage, paid by the thrower at the visit's half price; the party starts as the ally's game starts it (DEObject_UnitStorage.ProcessMessage)
				other = LoadTown(request.GetInt("targetGameStateId"));
				DEObject_UnitStorage building = other.RetrieveObject(request.GetInt("objectId")) as DEObject_UnitStorage;
				if (me.groupId <= 0 || other.groupId != me.groupId || building == null
					|| !me.DeductCurrency(DECurrencyAmount.Create(building.costToThrowParty.currencyType, building.costToThrowParty.amount / 2), "throw_party", "another_city"))
					break;
				SaveTown(me);
				DEObjectData party = Event(action, me);
				party.SetInt("objectId", building.id);
				party.SetString("actorName", me.playerName);
				PushEvent(other.worldId, party);
				response.SetString("status", "OK");
				break;
		}
		return response;
	}

	// e:request_troops posts the request to the alliance chat; e:dispatch_units hands the units to the requester
	void SocialCommands(DEGameState town, DEObjectData commands) {
		for (int i = 0; commands.ContainsKey(i.ToString()); i++) {
			DEObjectData command = commands.GetData(i.ToString());
			if (command.GetString("id") == "request_troops" && town.groupId > 0) {
				DEChatMessage request = Message(town, MessageType.TroopRequest, command.GetString("requestText"));
				request.troopRequestData = DETroopRequestData.Create(NextMessageId(GroupChat(town.groupId)), town.RetrieveFirst<DEObject_Club>().GetHousingSpaceLeft(), 0);
				Post(GroupChat(town.groupId), request);
			} else if (command.GetString("id") == "dispatch_units" && town.groupId > 0)
				DispatchUnits(town, command);
		}
	}

	void DispatchUnits(DEGameState donor, DEObjectData command) {
		DEObjectData chat = Load(GroupChat(donor.groupId));
		DEChatMessage request = null;
		for (int i = 0; chat.ContainsKey(i.ToString()); i++) {
			DEChatMessage m = DEChatMessage.FromData(chat.GetData(i.ToString()));
			if (m.troopRequestData != null && m.troopRequestData.troopRequestId == command.GetInt("troopRequestId")
				&& (request == null || m.troopRequestData.totalTroopsDonated > request.troopRequestData.totalTroopsDonated))
				request = m;
		}
		if (request == null)
			return;
		DEObjectData receive = Event("receive_troops", donor);
		receive.SetString("sender", donor.playerName);
		int housingSpace = 0;
		for (int i = 0; command.ContainsKey(i.ToString()); i++) {
			receive.SetData(i.ToString(), command.GetData(i.ToString()));
			housingSpace += DEObjectDescriptor.FromData(command.GetData(i.ToString())).InstantiateAsUnit().spreadsheet.housingSpace;
		}
		PushEvent(request.gameStateId, receive);
		DEGameState requester = LoadTown(request.gameStateId);
		request.chatMessageType = MessageType.TroopRequestUpdate;
		request.troopRequestData.totalTroopsDonated += housingSpace;
		request.timeStamp = DE.serverNow;
		request.senderGroupStatus = requester.groupStatus;
		Post(GroupChat(donor.groupId), request);
	}

	void StopWatchingBack(DEGameState protector) {
		if (protector.protectedId > 0 && File.Exists(TownFile(protector.protectedId))) {
			DEGameState protectedTown = LoadTown(protector.protectedId);
			if (protectedTown.protectorId == protector.worldId) {
				protectedTown.protectorId = -1;
				SaveTown(protectedTown);
			}
		}
		protector.protectedId = -1;
		SaveTown(protector);
	}

	// An event for a player, from another: in the queue request_messages answers from, and applied to the stored town the same
	// way the player's game applies it (DEGameState.ProcessMessage)
	void PushEvent(int worldId, DEObjectData message) {
		DEGameState town = LoadTown(worldId);
		if (!town.ProcessMessage(message.GetCopy()))
			Console.WriteLine("  " + message.GetString("id") + " failed on the stored town of " + worldId);
		SaveTown(town);
		events.Push(worldId, message);
	}

	static DEObjectData Event(string id, DEGameState from) {
		DEObjectData message = new DEObjectData();
		message.SetString("id", id);
		message.SetString("otherPlayerName", from.playerName);
		return message;
	}

	static void SetAlliance(DEGameState town, GroupData group, Status status) {
		town.groupId = group == null ? -1 : group.id;
		town.groupName = group == null ? null : group.name;
		town.groupStatus = status;
	}

	bool IsAllianceNameFree(string name) {
		foreach (GroupData g in Alliances())
			if (string.Equals(g.name, name, StringComparison.OrdinalIgnoreCase))
				return false;
		return true;
	}

	// The alliance with its members' summaries, from the members' towns
	GroupData WithMembers(GroupData group) {
		foreach (DEGameState town in StoredTowns()) {
			if (town.groupId != group.id)
				continue;
			group.playerSummaryList.Add(PlayerSummaryOf(town));
		}
		return group;
	}

	// A player as the lists and the alliance view show them
	static PlayerSummary PlayerSummaryOf(DEGameState town) {
		PlayerSummary player = new PlayerSummary();
		player.id = town.worldId;
		player.totalPoints = town.totalPoints;
		player.power = town.ComputePower();
		player.playerName = town.playerName;
		player.groupId = town.groupId;
		player.groupName = town.groupName;
		player.groupStatus = town.groupStatus;
		player.troopsDonated = town.gameStats.donatedTroops;
		player.troopsReceived = town.gameStats.receivedTroops;
		player.protectorId = town.protectorId;
		if (!town.attachedData.GetBool("lastSnitchGotAway", true))
			player.lastCaughtSnitching = town.lastTimeSnitched;
		return player;
	}

	// An alliance in the lists: its members' points and its leader; none for an alliance nobody is left in
	GroupSummary Summary(GroupData group) {
		GroupSummary summary = new GroupSummary();
		summary.id = group.id;
		summary.name = group.name;
		foreach (PlayerSummary member in WithMembers(group).playerSummaryList.list) {
			summary.totalPoints += member.totalPoints;
			if (member.groupStatus == Status.Leader)
				summary.leaderName = member.playerName;
		}
		return group.playerSummaryList.count > 0 ? summary : null;
	}

	List<GroupData> Alliances() {
		List<GroupData> all = new List<GroupData>();
		DEObjectData data = Load("alliances");
		for (int i = 0; data.ContainsKey(i.ToString()); i++)
			all.Add(GroupData.FromData(data.GetData(i.ToString())));
		return all;
	}

	GroupData Alliance(int groupId) {
		List<GroupData> all = Alliances();
		return groupId > 0 && groupId <= all.Count ? all[groupId - 1] : null;
	}

	void SaveAlliances(List<GroupData> all) {
		DEObjectData data = new DEObjectData();
		for (int i = 0; i < all.Count; i++) {
			all[i].playerSummaryList = new DataItemList<PlayerSummary>();
			data.SetData(i.ToString(), all[i].ToData());
		}
		File.WriteAllBytes(Path.Combine(dataDir, "alliances"), data.ToBytes());
	}

	static string GroupChat(int groupId) { return "chat_group" + groupId; }

	// A player's last join request to this alliance, while nobody has answered it
	DEChatMessage PendingJoinRequest(int groupId, int worldId) {
		DEObjectData chat = Load(GroupChat(groupId));
		DEChatMessage pending = null;
		for (int i = 0; chat.ContainsKey(i.ToString()); i++) {
			DEChatMessage m = DEChatMessage.FromData(chat.GetData(i.ToString()));
			if (m.gameStateId == worldId && m.chatMessageType == MessageType.RequestToJoin)
				pending = m;
			else if (m.gameStateId == worldId && m.chatMessageType == MessageType.RequestToJoinUpdate)
				pending = null;
		}
		return pending;
	}

	static DEChatMessage Message(DEGameState sender, MessageType type, string text) {
		DEChatMessage message = DEChatMessage.FromData(new DEObjectData());
		message.chatMessageType = type;
		message.messageText = text;
		message.playerName = sender.playerName;
		message.gameStateId = sender.worldId;
		message.groupId = sender.groupId;
		message.groupName = sender.groupName;
		message.power = sender.ComputePower();
		message.senderGroupStatus = sender.groupId > 0 ? sender.groupStatus : Status.NotInGroup;
		message.timeStamp = DE.serverNow;
		return message;
	}

	void PostSystem(int groupId, DEChatMessage.SystemTextType type, DEGameState a, DEGameState b) {
		Post(GroupChat(groupId), DEChatMessage.CreateSystemMessage(type, a.playerName, b.playerName, a.worldId, b.worldId));
	}

	int NextMessageId(string chat) {
		return Load(chat).CountItems("") + 1;
	}

	void Post(string chat, DEChatMessage message) {
		DEObjectData data = Load(chat);
		message.id = data.CountItems("") + 1;
		data.SetData((message.id - 1).ToString(), message.ToData());
		File.WriteAllBytes(Path.Combine(dataDir, chat), data.ToBytes());
		Console.WriteLine("  " + chat + ": " + message.chatMessageType + " from " + message.playerName);
	}

	DEObjectData Load(string file) {
		string path = Path.Combine(dataDir, file);
		return File.Exists(path) ? DEObjectData.FromBytes(File.ReadAllBytes(path)) : new DEObjectData();
	}
}
