// Stand-in for the Unity engine (UnityEngine.dll): Input, Screen, TouchScreenKeyboard. The host sets the state between frames:
//   Input.mousePosition = ...; Input.SetMouseButton(button, down); Input.SetKey(KeyCode, down);
//   Input.SetTouches(params Vector2[] positions)   fingers 0..n-1 (screen pixels, origin bottom-left); like Unity on a phone,
//                                                  the first touch also drives mousePosition and mouse button 0;
//   Input.inputString = "..."; Input.SetAxis("Mouse ScrollWheel", v);   both last one frame;
//   Screen.width / Screen.height = ...;
//   TouchScreenKeyboard.TypeText(text), Erase(count), Submit()   type into / erase in / close the keyboard the game opened.
// GetMouseButtonDown/Up and GetKeyUp compare the current state with the one of the previous frame (EngineLoop.Step).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { Escape = 27 }

	public struct Touch {
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input {
		static readonly bool[] buttons = new bool[3], prevButtons = new bool[3];
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), prevKeys = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Vector2[] touchPositions = new Vector2[0], prevTouchPositions = new Vector2[0];
		static Touch[] _touches = new Touch[0];

		public static Vector3 mousePosition { get; set; }
		public static string inputString { get; set; } = "";

		public static void SetMouseButton(int button, bool down) { buttons[button] = down; }
		public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
		public static void SetAxis(string name, float value) { axes[name] = value; }

		public static void SetTouches(params Vector2[] positions) {
			touchPositions = (Vector2[])positions.Clone();
			if (positions.Length > 0)
				mousePosition = positions[0];
			buttons[0] = positions.Length > 0;
		}

		public static bool GetMouseButton(int button) { return buttons[button]; }
		public static bool GetMouseButtonDown(int button) { return buttons[button] && !prevButtons[button]; }
		public static bool GetMouseButtonUp(int button) { return !buttons[button] && prevButtons[button]; }
		public static bool GetKeyUp(KeyCode key) { return !keys.Contains(key) && prevKeys.Contains(key); }

		public static float GetAxis(string name) {
			float v;
			return axes.TryGetValue(name, out v) ? v : 0f;
		}

		public static int touchCount { get { return _touches.Length; } }
		public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
		public static Touch GetTouch(int index) { return _touches[index]; }

		internal static void BeginFrame() {
			_touches = new Touch[touchPositions.Length];
			for (int i = 0; i < touchPositions.Length; i++) {
				bool isNew = i >= prevTouchPositions.Length;
				Vector2 delta = isNew ? Vector2.zero : touchPositions[i] - prevTouchPositions[i];
				_touches[i].position = touchPositions[i];
				_touches[i].deltaPosition = delta;
				_touches[i].phase = isNew ? TouchPhase.Began : delta == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
			}
		}

		internal static void EndFrame() {
			buttons.CopyTo(prevButtons, 0);
			prevKeys.Clear();
			prevKeys.UnionWith(keys);
			prevTouchPositions = touchPositions;
			inputString = "";
			axes.Clear();
		}
	}

	public static class SleepTimeout {
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public struct Resolution {
		public int width, height;
	}

	public static class Screen {
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static void SetResolution(int width, int height, bool fullscreen) {
			Screen.width = width;
			Screen.height = height;
		}
	}

	public enum TouchScreenKeyboardType { Default }

	public class TouchScreenKeyboard {
		static TouchScreenKeyboard current;

		public string text;
		public bool active = true;
		public bool done { get; private set; }

		public static bool hideInput { get; set; }
		public static bool visible { get { return current != null && current.active && !current.done; } }
		// What Unity reports on Android: no size (callers estimate it from the screen).
		public static Rect area { get { return new Rect(); } }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder) {
			current = new TouchScreenKeyboard();
			current.text = text ?? "";
			return current;
		}

		public static void TypeText(string text) {
			if (visible)
				current.text += text;
		}

		public static void Erase(int count) {
			if (visible)
				current.text = current.text.Substring(0, System.Math.Max(0, current.text.Length - count));
		}

		public static void Submit() {
			if (visible)
				current.done = true;
		}
	}
}
