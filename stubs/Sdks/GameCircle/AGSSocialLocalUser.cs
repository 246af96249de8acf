// Stand-in for Amazon GameCircle's Unity social platform: the local player, signed in at once.
using System;
using UnityEngine.SocialPlatforms;

public class AGSSocialLocalUser : ILocalUser {
	public void Authenticate(Action<bool> callback) {
		callback(true);
	}
}
