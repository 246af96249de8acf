// Stand-in for the Facebook SDK for Unity: there is no Facebook here, so the user is never logged in
// and every login answers that the user cancelled it. App events are accepted and go nowhere.
using System;
using System.Collections.Generic;

public static class FB {
	public static bool IsLoggedIn {
		get { return false; }
	}

	public static string AccessToken {
		get { return null; }
	}

	public static void Init(Action onInitComplete, Action<bool> onHideUnity, string authResponse) {
		onInitComplete();
	}

	public static void ActivateApp() {
	}

	public static void Login(string scope, Action<FBResult> callback) {
		callback(new FBResult("{\"cancelled\":true}", null));
	}

	public static void Logout() {
	}

	public static class AppEvents {
		public static void LogEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters) {
		}

		public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters) {
		}
	}
}
