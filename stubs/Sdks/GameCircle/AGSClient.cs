// Stand-in for Amazon GameCircle (AGSClient): the GameCircle service of this device, ready as soon as Init is called.
using System;

public static class AGSClient {
	public static event Action ServiceReadyEvent;
	public static event Action<string> ServiceNotReadyEvent;

	public static void Init(bool supportsLeaderboards, bool supportsAchievements, bool supportsWhispersync) {
		if (ServiceReadyEvent != null)
			ServiceReadyEvent();
	}
}
