// Stand-in for the Unity engine (UnityEngine.dll): the frame loop that the host program drives, and Time.
//
// Host API:
//   EngineLoop.Step(float dt)    one frame: Time advances by dt (time, deltaTime, unscaledDeltaTime, realtimeSinceStartup,
//                                frameCount), then on every enabled MonoBehaviour of an active scene GameObject: Start (once,
//                                before its first Update), Update, LateUpdate, OnGUI (GUI keeps what it drew); then objects passed to Object.Destroy
//                                are destroyed, the per-frame input (button/key edges, inputString, axes) is cleared, and if
//                                Application.Quit() was called, Quit() runs.
//   EngineLoop.Quit()            sends OnApplicationQuit to every live MonoBehaviour (once); EngineLoop.hasQuit tells.
//   EngineLoop.SetPaused(bool)   sends OnApplicationPause(paused) and OnApplicationFocus(!paused).
// Awake runs when a MonoBehaviour is added to (or instantiated into, or activated in) the scene.
// Messages are found by name on public or private instance methods, as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop {
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal static bool quitRequested;

		public static bool hasQuit { get; private set; }

		public static void Step(float dt) {
			Time.deltaTime = dt;
			Time.time += dt;
			Time.realtimeSinceStartup += dt;
			Time.frameCount++;
			Input.BeginFrame();

			foreach (MonoBehaviour b in LiveBehaviours(true))
				if (!b.started && !b.pendingDestroy && !b.gameObject.pendingDestroy) {
					b.started = true;
					Send(b, "Start");
				}
			Send("Update", true);
			Send("LateUpdate", true);
			GUI.BeginFrame();
			Send("OnGUI", true);
			GUI.EndFrame();

			while (pendingDestroy.Count > 0) {
				Object[] list = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in list)
					Object.DestroyImmediate(o);
			}
			Input.EndFrame();
			if (quitRequested)
				Quit();
		}

		public static void Quit() {
			if (hasQuit)
				return;
			hasQuit = true;
			Send("OnApplicationQuit", false);
		}

		public static void SetPaused(bool paused) {
			Send("OnApplicationPause", false, paused);
			Send("OnApplicationFocus", false, !paused);
		}

		internal static void Awake(MonoBehaviour b) {
			if (b == null || b.awoken)
				return;
			b.awoken = true;
			Send(b, "Awake");
		}

		static List<MonoBehaviour> LiveBehaviours(bool enabledOnly) {
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in GameObject.scene.ToArray())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (Component c in go.components.ToArray()) {
						MonoBehaviour b = c as MonoBehaviour;
						if (b != null && !b.destroyed && (b.enabled || !enabledOnly))
							list.Add(b);
					}
			return list;
		}

		static void Send(string message, bool enabledOnly, params object[] args) {
			foreach (MonoBehaviour b in LiveBehaviours(enabledOnly))
				if (!b.destroyed && !b.pendingDestroy && !b.gameObject.pendingDestroy && (b.enabled || !enabledOnly) && b.gameObject.activeInHierarchy)
					Send(b, message, args);
		}

		static void Send(MonoBehaviour b, string message, params object[] args) {
			MethodInfo m = Find(b.GetType(), message, args.Length);
			if (m == null)
				return;
			try {
				m.Invoke(b, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}

		static MethodInfo Find(Type type, string name, int argc) {
			string key = type.FullName + ":" + name + argc;
			MethodInfo m;
			if (methods.TryGetValue(key, out m))
				return m;
			for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length == argc) {
						m = mi;
						break;
					}
			methods[key] = m;
			return m;
		}
	}

	public static class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get { return deltaTime; } }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
	}
}
