// Stands in for the game's server (the real one can't be had): the Facebook login of FBManager. The real server asks Facebook whose
// access token it is; the Facebook stand-in's token is "local-" and its user's id.
// Data folder: <fbId>.facebook (the worldId of the player the Facebook user belongs to) per Facebook user.
using System.IO;

partial class GameServerActions {
	// fb_login: the token's user becomes the requesting player's if they have no town yet; the answer is their town's key.
	// fb_reassign: the user becomes the requesting player's.
	DEObjectData Facebook(string action, DEObjectData request) {
		DEObjectData response = new DEObjectData();
		if (action == "fb_reassign") {
			File.WriteAllText(FacebookFile(request.GetString("fbId")), request.GetInt("worldId").ToString());
			response.SetString("status", "OK");
			return response;
		}
		string fbId = request.GetString("access_token").Substring("local-".Length);
		if (!File.Exists(FacebookFile(fbId)))
			File.WriteAllText(FacebookFile(fbId), request.GetInt("worldId").ToString());
		int worldId = int.Parse(File.ReadAllText(FacebookFile(fbId)));
		response.SetInt("gameStateId", worldId);
		response.SetString("playerKey", File.ReadAllText(KeyFile(worldId)));
		response.SetString("fbId", fbId);
		return response;
	}

	string FacebookFile(string fbId) { return Path.Combine(dataDir, fbId + ".facebook"); }
}
