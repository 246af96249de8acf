// Stands in for the game's server (the real one can't be had): the operator's settings, read from <dataDir>/settings.json when
// it is there (JSON: "maintenance", "version" and "url_android" for server_status, and "gameSettings_new", an object
// of DEGameSettings fields such as "clientTimeoutAndReloadMessageMinutes", for timecheck). What the file leaves out keeps
// the defaults: not in maintenance, the client's bundle version (CurrentBundleVersion), DEGameSettings' own defaults.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

partial class GameServerActions {
	JObject OperatorSettings() {
		string file = Path.Combine(dataDir, "settings.json");
		return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
	}

	void OperatorServerStatus(DEObjectData response) {
		JObject operatorSettings = OperatorSettings();
		if (operatorSettings["maintenance"] != null)
			response.SetBool("maintenance", (bool)operatorSettings["maintenance"]);
		foreach (string key in new string[] { "version", "url_android" })
			if (operatorSettings[key] != null)
				response.SetString(key, (string)operatorSettings[key]);
	}

	DEGameSettings OperatorGameSettings() {
		DEGameSettings gameSettings = DEGameSettings.FromData(new DEObjectData());
		JToken values = OperatorSettings()["gameSettings_new"];
		if (values != null)
			JsonConvert.PopulateObject(values.ToString(), gameSettings);
		DE.InitSettings(gameSettings);
		return gameSettings;
	}
}
