// Stands in for the game server's per-player event queue (the real one can't be had): the game state messages pushed to a
// player (DEGameState.ProcessMessage ids such as receive_troops, group_kick, join_group), which request_messages hands out.
// Data folder: <worldId>.events, a DEObjectData of numbered entries { time, message }. Pushing does not touch the stored town:
// a caller applies the message there too where the game's own ProcessMessage changes it.
using System;
using System.IO;

class PlayerEvents {
	readonly string dataDir;

	public PlayerEvents(string dataDir) {
		this.dataDir = dataDir;
	}

	public void Push(int worldId, DEObjectData message) {
		DEObjectData events = Load(worldId);
		DEObjectData entry = new DEObjectData();
		entry.SetDate("time", DE.serverNow);
		entry.SetData("message", message);
		events.SetData(events.CountItems("").ToString(), entry);
		File.WriteAllBytes(EventsFile(worldId), events.ToBytes());
		Console.WriteLine("  event " + message.GetString("id") + " for worldId " + worldId);
	}

	// The reply of request_messages: toTime, and the events after fromTime numbered "0", "1"... A game's first request
	// (fromTime DateTime.MinValue) gets none: its town, loaded from the stored one, already holds them.
	public void Since(int worldId, DateTime fromTime, DEObjectData response) {
		DateTime toTime = DE.serverNow;
		DEObjectData events = Load(worldId);
		int n = 0;
		for (int i = 0; fromTime != DateTime.MinValue && events.ContainsKey(i.ToString()); i++) {
			DEObjectData entry = events.GetData(i.ToString());
			DateTime time = entry.GetDate("time");
			if (time > fromTime && time <= toTime)
				response.SetData((n++).ToString(), entry.GetData("message"));
		}
		response.SetDate("toTime", toTime);
	}

	DEObjectData Load(int worldId) {
		string file = EventsFile(worldId);
		return File.Exists(file) ? DEObjectData.FromBytes(File.ReadAllBytes(file)) : new DEObjectData();
	}

	string EventsFile(int worldId) { return Path.Combine(dataDir, worldId + ".events"); }
}
