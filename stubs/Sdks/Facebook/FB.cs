// Stand-in for the Facebook SDK for Unity: there is no Facebook here, so a login signs in one local Facebook user, the same
// on every device, and gives its access token ("local-" and the user's id, read so by the server stand-in); a logout signs out.
// App events are accepted and go nowhere.
using System;
using System.Collections.Generic;

public static class FB {
	const string localUserId = "100000000000001";
	static bool loggedIn;

	public static bool IsLoggedIn {
		get { return loggedIn; }
	}

	public static string AccessToken {
		get { return loggedIn ? "local-" + localUserId : null; }
	}

	public static void Init(Action onInitComplete, Action<bool> onHideUnity, string authResponse) {
		onInitComplete();
	}

	public static void ActivateApp() {
	}

	/// <summary>
	/// The scope is ignored here; the real SDK requests those permissions.
	/// </summary>
	public static void Login(string scope, Action<FBResult> callback) {
		loggedIn = true;
		callback(new FBResult("{\"is_logged_in\":true,\"user_id\":\"" + localUserId + "\",\"access_token\":\"" + AccessToken + "\"}", null));
	}

	public static void Logout() {
		loggedIn = false;
	}

	public static class AppEvents {
		public static void LogEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters) {
		}

		public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters) {
		}
	}
}
