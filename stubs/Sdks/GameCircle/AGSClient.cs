// Stand-in for Amazon GameCircle (AGSClient): the GameCircle service is not on this device, so Init answers "not ready".
using System;

public static class AGSClient {
	public static event Action ServiceReadyEvent;
	public static event Action<string> ServiceNotReadyEvent;

	public static void Init(bool supportsLeaderboards, bool supportsAchievements, bool supportsWhispersync) {
		if (ServiceNotReadyEvent != null)
			ServiceNotReadyEvent("GameCircle service is not available");
	}
}
