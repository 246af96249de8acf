// Stand-in for Amazon GameCircle's Unity social platform: the local player, who never gets signed in.
using System;
using UnityEngine.SocialPlatforms;

public class AGSSocialLocalUser : ILocalUser {
	public void Authenticate(Action<bool> callback) {
		callback(false);
	}
}
