// Stand-in for Amazon GameCircle's Unity social platform: the local player signs in, and a reported score is accepted and logged;
// achievements are not.
using System;
using UnityEngine.SocialPlatforms;

public class GameCircleSocial : ISocialPlatform {
	static readonly GameCircleSocial instance = new GameCircleSocial();
	readonly AGSSocialLocalUser user = new AGSSocialLocalUser();

	public static GameCircleSocial Instance {
		get { return instance; }
	}

	public ILocalUser localUser {
		get { return user; }
	}

	public void ReportScore(long score, string board, Action<bool> callback) {
		UnityEngine.Debug.Log("GameCircle: score " + score + " reported to leaderboard " + board);
		callback(true);
	}

	public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
		callback(false);
	}
}
