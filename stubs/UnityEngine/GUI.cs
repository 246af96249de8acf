// Stand-in for the Unity engine (UnityEngine.dll): immediate-mode GUI. Nothing is drawn on a screen; what each frame's
// OnGUI pass drew (labels, boxes, buttons, text fields, with their text) is kept for the host, one line each, and the host
// can click a button or type into a text field for the next OnGUI pass. State that callers set and read back (colour,
// matrix, skin) is kept.
//
// Host API:
//   GUI.drawn                  what the last OnGUI pass drew: Label/Box/Button [x,y wxh] "text" (GUILayout ones have no
//                              rect), TextField "label" "text" (its label: the last label drawn before it)
//   GUI.Click(text)            the first button with this text drawn in the next OnGUI pass answers true
//   GUI.Type(label, text)      the first text field with this label in the next OnGUI pass answers text
// EngineLoop.Step calls BeginFrame before its OnGUI pass and EndFrame after it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIContent {
		public static GUIContent none { get { return new GUIContent(); } }
	}

	public class GUIStyleState {
		public Texture2D background;
	}

	public class GUIStyle {
		public GUIStyleState normal = new GUIStyleState();
	}

	public class GUISkin : Object {
		public GUIStyle box = new GUIStyle();
	}

	public static class GUI {
		public static Color color = Color.white;
		public static Color contentColor = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static GUISkin skin = new GUISkin();

		public static readonly List<string> drawn = new List<string>();
		static string click, typeLabel, typeText, lastLabel;

		public static void Click(string text) { click = text; }

		public static void Type(string label, string text) {
			typeLabel = label;
			typeText = text;
		}

		internal static void BeginFrame() {
			drawn.Clear();
			lastLabel = null;
		}

		internal static void EndFrame() { click = typeLabel = typeText = null; }

		internal static void Draw(string kind, Rect? position, string text) {
			drawn.Add(kind + (position == null ? "" : string.Format(" [{0:0},{1:0} {2:0}x{3:0}]", position.Value.x, position.Value.y,
				position.Value.width, position.Value.height)) + " \"" + (text ?? "").TrimEnd().Replace("\n", "\n  ") + "\"");
			if (kind == "Label")
				lastLabel = text;
		}

		internal static bool Clicked(string text) {
			if (click == null || click != text)
				return false;
			click = null;
			return true;
		}

		internal static string TextField(string text) {
			if (typeLabel != null && typeLabel == lastLabel) {
				text = typeText;
				typeLabel = typeText = null;
			}
			drawn.Add("TextField \"" + lastLabel + "\" \"" + text + "\"");
			return text;
		}

		public static void Label(Rect position, string text) { Draw("Label", position, text); }
		public static void Box(Rect position, GUIContent content) { Draw("Box", position, ""); }

		public static bool Button(Rect position, string text) {
			Draw("Button", position, text);
			return Clicked(text);
		}
	}

	public sealed class GUILayoutOption { }

	public static class GUILayout {
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static void Label(string text, params GUILayoutOption[] options) { GUI.Draw("Label", null, text); }

		public static bool Button(string text, params GUILayoutOption[] options) {
			GUI.Draw("Button", null, text);
			return GUI.Clicked(text);
		}

		public static string TextField(string text, params GUILayoutOption[] options) { return GUI.TextField(text); }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
	}
}
