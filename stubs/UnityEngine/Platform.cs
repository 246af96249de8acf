// Stand-in for the Unity engine (UnityEngine.dll): Debug, Application, SystemInfo, Social, and the phone's Java side
// (AndroidJavaClass/AndroidJavaObject). The device is an Android phone with no Java activity (so no advertising id), no social
// service, and a Google Play billing plugin (com.priralin.androidBillingV3.Plugin, polled by InAppPurchaseManagerPlaySupport)
// whose store never takes payment: purchases do not go through and nothing is owned, unless a test sets
// BillingStandIn.letPurchasesThrough = true, which makes each RequestPurchase an owned, unconsumed purchase.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Debug {
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, WP8Player = 26 }

	public enum SystemLanguage { English = 10, French = 14, German = 15, Portuguese = 28, Spanish = 34, Unknown = 42 }

	public static class Application {
		static string _persistentDataPath;

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		public static SystemLanguage systemLanguage {
			get {
				CultureInfo c = CultureInfo.CurrentUICulture;
				SystemLanguage l;
				return Enum.TryParse((c.IsNeutralCulture ? c : c.Parent).EnglishName, out l) ? l : SystemLanguage.Unknown;
			}
		}

		// Settable by the host; by default a folder under the system temp folder.
		public static string persistentDataPath {
			get {
				if (_persistentDataPath == null)
					_persistentDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
				Directory.CreateDirectory(_persistentDataPath);
				return _persistentDataPath;
			}
			set { _persistentDataPath = value; }
		}

		// Like Unity, quits at the end of the current frame (see EngineLoop).
		public static void Quit() { EngineLoop.quitRequested = true; }

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
	}

	public static class SystemInfo {
		static string _deviceUniqueIdentifier;

		// Stable per machine (MD5 of the machine name, hex, as Unity gives on Android); the host may set another.
		public static string deviceUniqueIdentifier {
			get {
				if (_deviceUniqueIdentifier == null)
					_deviceUniqueIdentifier = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
				return _deviceUniqueIdentifier;
			}
			set { _deviceUniqueIdentifier = value; }
		}

		public static string deviceModel { get { return "Stand-in Android device"; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
	}

	public static class Social {
		public static ISocialPlatform Active { get; set; } = new NoSocialPlatform();
		public static ILocalUser localUser { get { return Active.localUser; } }
		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }

		// No social service on this device: sign-in and reports fail.
		class NoSocialPlatform : ISocialPlatform, ILocalUser {
			public ILocalUser localUser { get { return this; } }
			public void Authenticate(Action<bool> callback) { callback(false); }
			public void ReportScore(long score, string board, Action<bool> callback) { callback(false); }
			public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback(false); }
		}
	}

	public class AndroidJavaObject {
		readonly BillingPlugin billing;

		protected AndroidJavaObject() { }

		public AndroidJavaObject(string className, params object[] args) {
			if (className != "com.priralin.androidBillingV3.Plugin")
				throw new Exception("java.lang.ClassNotFoundException: " + className);
			billing = new BillingPlugin();
		}

		public void Call(string methodName, params object[] args) { Call<object>(methodName, args); }

		public T Call<T>(string methodName, params object[] args) {
			object result = billing == null ? null : billing.Call(methodName, args);
			return result == null ? default(T) : (T)result;
		}

		// No Java activity and no static fields: currentActivity is null.
		public T GetStatic<T>(string fieldName) { return default(T); }
		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) { }
	}

	public static class BillingStandIn {
		// Test-only: when true, a requested purchase becomes owned (with order id, purchase data and an unsigned signature).
		public static bool letPurchasesThrough;
	}

	class BillingPlugin {
		class Purchase {
			public string orderId, data;
		}

		readonly Dictionary<string, Purchase> owned = new Dictionary<string, Purchase>();
		bool ready;
		static int orderCount;

		public object Call(string method, object[] args) {
			string id = args.Length > 0 ? (string)args[0] : null;
			Purchase p;
			switch (method) {
				case "Init": ready = true; return null;
				case "Shutdown": ready = false; return null;
				case "IsReady": return ready;
				case "CountOwnedItems": return owned.Count;
				case "RequestConsumePurchase": owned.Remove(id); return null;
				case "GetPurchaseData": return owned.TryGetValue(id, out p) ? p.data : null;
				case "GetOrderId": return owned.TryGetValue(id, out p) ? p.orderId : null;
				case "GetPurchaseSignature": return owned.ContainsKey(id) ? "stand-in-unsigned" : null;
				case "RequestPurchase":
					if (BillingStandIn.letPurchasesThrough && !owned.ContainsKey(id)) {
						p = new Purchase();
						p.orderId = "GPA.standin-" + (++orderCount);
						p.data = "{\"orderId\":\"" + p.orderId + "\",\"productId\":\"" + id + "\",\"purchaseTime\":" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
							+ ",\"purchaseState\":0,\"developerPayload\":\"" + args[1] + "\",\"purchaseToken\":\"token-" + p.orderId + "\"}";
						owned[id] = p;
					}
					return null;
				default: return null; // catalog queries: the store answers nothing (no title, price or currency)
			}
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser {
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform {
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
	}
}
