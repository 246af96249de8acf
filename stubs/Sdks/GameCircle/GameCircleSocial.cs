// Stand-in for Amazon GameCircle's Unity social platform: no one can sign in, so nothing is reported.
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
		callback(false);
	}

	public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
		callback(false);
	}
}
