// Stand-in for the device's local-notification plugin: keeps the notifications the game schedules, by id, until cancelled,
// and logs each one scheduled.
using System;
using System.Collections.Generic;

public static class LocalNotifications {
	class Notification {
		public DateTime when;
		public string message, title, extra;
	}

	static readonly Dictionary<string, Notification> scheduled = new Dictionary<string, Notification>();

	public static void Schedule(string id, DateTime when, string message, string title, string extra) {
		scheduled[id] = new Notification { when = when, message = message, title = title, extra = extra };
		UnityEngine.Debug.Log("Local notification " + id + " at " + when.ToString("yyyy-MM-dd HH:mm:ss") + ": " + message);
	}

	public static void CancelAll() {
		scheduled.Clear();
	}
}
