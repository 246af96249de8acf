// Does Unity's part for the Game MonoBehaviour: builds the scene objects the game looks up, runs frames of 1/30 s and
// reads commands from standard input, one a line (see README). Coordinates are UI pixels, origin top-left, y down.
// PlayerPrefs file: first argument, else ~/.game-player/PlayerPrefs.json (persistentDataPath is its folder).
// Further arguments (--component, --set) start other MonoBehaviours instead of the game's scene (StartArgs below).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Priralin;
using UnityEngine;

static class Program {
	const float frameTime = 1f / 30f;
	static GameObject hosted;

	static void Main(string[] args) {
		Console.SetError(Console.Out);
		string prefs = args.Length > 0 && !args[0].StartsWith("--") ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-player", "PlayerPrefs.json");
		Application.persistentDataPath = Path.GetDirectoryName(Path.GetFullPath(prefs));
		PlayerPrefs.filePath = prefs;
		Screen.width = 1136;
		Screen.height = 640;

		List<string> components = StartArgs(args, "--component");
		if (components.Count == 0) {
			GameObject game = new GameObject("Game");
			new GameObject("GameCamera").AddComponent<Camera>().transform.parent = game.transform;
			new GameObject("UI").AddComponent<Camera>();
			new GameObject("3D Objects");
			new GameObject("HoneyTracksManager").AddComponent<HoneyTracksManager>();
			Host("GameScripts", new List<string> { "Game" }, StartArgs(args, "--set"));
		} else
			hosted = Host(components[components.Count - 1], components, StartArgs(args, "--set"));

		string line;
		while (!EngineLoop.hasQuit && (line = Console.ReadLine()) != null) {
			string[] a = line.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0 || a[0].StartsWith("#"))
				continue;
			try {
				Run(a, line.Trim());
			} catch (Exception e) {
				Console.WriteLine("! " + e.Message);
			}
		}
		EngineLoop.Quit();
	}

	static void Run(string[] a, string line) {
		switch (a[0]) {
			case "frames": Frames(int.Parse(a[1])); break;
			case "wait":
				for (DateTime end = DateTime.Now.AddSeconds(F(a[1])); DateTime.Now < end && !EngineLoop.hasQuit; Thread.Sleep((int)(frameTime * 1000)))
					Frames(1);
				break;
			case "tap":
				Touch(F(a[1]), F(a[2]));
				Frames(1);
				Input.SetTouches();
				Frames(1);
				break;
			case "drag":
				int n = a.Length > 5 ? Math.Max(1, int.Parse(a[5])) : 10;
				for (int i = 0; i <= n; i++) {
					Touch(F(a[1]) + (F(a[3]) - F(a[1])) * i / n, F(a[2]) + (F(a[4]) - F(a[2])) * i / n);
					Frames(1);
				}
				Input.SetTouches();
				Frames(1);
				break;
			case "pinch":
				int m = a.Length > 5 ? Math.Max(1, int.Parse(a[5])) : 10;
				for (int i = 0; i <= m; i++) {
					float d = (F(a[3]) + (F(a[4]) - F(a[3])) * i / m) / 2;
					Input.SetTouches(new Vector2(F(a[1]) - d, Screen.height - F(a[2])), new Vector2(F(a[1]) + d, Screen.height - F(a[2])));
					Frames(1);
				}
				Input.SetTouches();
				Frames(1);
				break;
			case "key":
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), a[1]);
				Input.SetKey(key, true);
				Frames(1);
				Input.SetKey(key, false);
				Frames(1);
				break;
			case "type":
				string text = line.Substring(4).Trim();
				if (TouchScreenKeyboard.visible)
					TouchScreenKeyboard.TypeText(text);
				else
					Input.inputString = text;
				Frames(1);
				break;
			case "erase":
				TouchScreenKeyboard.Erase(int.Parse(a[1]));
				Frames(1);
				break;
			case "pref":
				int v;
				if (int.TryParse(a[2], out v))
					PlayerPrefs.SetInt(a[1], v);
				else
					PlayerPrefs.SetString(a[1], line.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries)[2]);
				break;
			case "click": ClickGUI(line.Substring(5).Trim()); break;
			case "field": TypeGUI(line.Substring(5).Trim()); break;
			case "focus": EngineLoop.SetPaused(a[1] == "0"); break;
			case "screen":
				PrintScreen();
				PrintGUI();
				Console.WriteLine("== end of screen");
				break;
			case "quit": EngineLoop.Quit(); break;
			default: Console.WriteLine("! unknown command: " + a[0]); break;
		}
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	static void Touch(float x, float y) { Input.SetTouches(new Vector2(x, Screen.height - y)); }

	static void Frames(int n) {
		for (int i = 0; i < n && !EngineLoop.hasQuit; i++)
			EngineLoop.Step(frameTime);
	}

	static void PrintScreen() {
		Console.WriteLine("== screen " + Game.currentScreenId + " frame " + Time.frameCount + " (" + Screen.width + "x" + Screen.height + ", y down)");
		UIControl root = Game.uiDrawCall;
		if (root == null)
			return;
		while (root.parent != null)
			root = root.parent;
		root.Accept(delegate(UIControl c, int depth) {
			if (!c.visible)
				return VisitResult.DontDescend;
			UIControl_Button b = c as UIControl_Button;
			UIControl_Label l = c as UIControl_Label;
			if (c.id != null || b != null || (l != null && l.text.Length > 0)) {
				Rect r = c.ComputeScreenRect();
				Console.WriteLine(new string(' ', depth) + (c.id ?? "-") + " " + c.GetType().Name.Replace("UIControl_", "")
					+ string.Format(" [{0:0},{1:0} {2:0}x{3:0}]", r.x, r.y, r.width, r.height)
					+ (l != null ? " \"" + l.text + "\"" : "") + (b != null && b.enabled && b.CanInteract() ? " TAP" : ""));
			}
			return c == Map.mapRoot ? VisitResult.DontDescend : VisitResult.Continue;
		});
		GameScreen_Town town = Game.currentScreen as GameScreen_Town;
		if (town == null || town.world == null)
			return;
		Console.WriteLine("-- map objects on screen");
		for (int i = 0; i < town.world.ObjectCount(); i++) {
			DEObject o = town.world.GetObjectByIndex(i) as DEObject;
			if (o == null)
				continue;
			Vector2 p = Map.MapToScreen(o.position2D);
			if (p.x >= 0 && p.y >= 0 && p.x < Screen.width && p.y < Screen.height)
				Console.WriteLine(string.Format("{0} L{1} #{2} at {3:0},{4:0}", o.objectTypeId, o.level, o.id, p.x, p.y));
		}
	}

	// ---- The start. `--component NAME` (repeated) puts these components on one GameObject, named after the last of them,
	// instead of the game's scene; `--set FIELD=VALUE` (repeated) sets an inspector field of the first of them that has it
	// (of Game when no component is named), before Awake. A field of a Unity asset type takes a Resources path; an array
	// its items separated by ';'; a struct its fields in order separated by ',' (Vector3 "x,y,z", Keyframe "time,value");
	// an AnimationCurve its keys; any other field its value in text.
	static List<string> StartArgs(string[] args, string option) {
		List<string> values = new List<string>();
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == option)
				values.Add(args[++i]);
		return values;
	}

	static GameObject Host(string name, List<string> components, List<string> fields) {
		GameObject go = new GameObject(name);
		go.SetActive(false);
		List<Component> added = new List<Component>();
		foreach (string c in components) {
			Type type = typeof(Game).Assembly.GetType(c) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + c);
			if (type == null)
				throw new ArgumentException("no component " + c);
			added.Add(go.GetComponent(type) ?? go.AddComponent(type));
		}
		foreach (string f in fields) {
			string field = f.Substring(0, Math.Max(0, f.IndexOf('=')));
			FieldInfo info = null;
			Component target = added.Find(c => (info = c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) != null);
			if (target == null)
				throw new ArgumentException("no field " + f + " on " + string.Join(", ", components));
			info.SetValue(target, Value(info.FieldType, f.Substring(field.Length + 1)));
		}
		go.SetActive(true);
		return go;
	}

	static object Value(Type type, string text) {
		if (typeof(UnityEngine.Object).IsAssignableFrom(type)) {
			UnityEngine.Object asset = Resources.Load(text, type);
			if (asset == null)
				throw new ArgumentException("no " + type.Name + " at Resources path " + text);
			return asset;
		}
		if (type.IsArray) {
			string[] items = text.Split(';');
			Array array = Array.CreateInstance(type.GetElementType(), items.Length);
			for (int i = 0; i < items.Length; i++)
				array.SetValue(Value(type.GetElementType(), items[i]), i);
			return array;
		}
		if (type == typeof(AnimationCurve)) {
			AnimationCurve curve = new AnimationCurve();
			curve.keys = (Keyframe[])Value(typeof(Keyframe[]), text);
			return curve;
		}
		if (type.IsEnum)
			return Enum.Parse(type, text);
		if (type.IsValueType && !type.IsPrimitive) {
			object value = Activator.CreateInstance(type);
			FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
			string[] parts = text.Split(',');
			for (int i = 0; i < parts.Length; i++)
				fields[i].SetValue(value, Value(fields[i].FieldType, parts[i]));
			return value;
		}
		return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	// ---- What OnGUI drew (GUI stand-in), clicks and typing into it, and the started components' GameObjects
	static void ClickGUI(string text) {
		if (!GUI.drawn.Exists(d => d.StartsWith("Button") && d.EndsWith(" \"" + text + "\"")))
			Console.WriteLine("! no GUI button: " + text);
		else {
			GUI.Click(text);
			Frames(2);
		}
	}

	static void TypeGUI(string labelAndText) {
		string label = labelAndText.Substring(0, Math.Max(0, labelAndText.IndexOf('=')));
		if (!GUI.drawn.Exists(d => d.StartsWith("TextField \"" + label + "\" ")))
			Console.WriteLine("! no GUI text field: " + label);
		else {
			GUI.Type(label, labelAndText.Substring(label.Length + 1));
			Frames(1);
		}
	}

	static void PrintGUI() {
		if (GUI.drawn.Count > 0)
			Console.WriteLine("-- GUI\n" + string.Join("\n", GUI.drawn));
		if (hosted == null)
			return;
		Console.WriteLine("-- scene objects");
		PrintObject(hosted.transform, 0);
	}

	static void PrintObject(Transform t, int depth) {
		Vector3 p = t.localPosition;
		string line = new string(' ', depth) + t.gameObject.name + string.Format(CultureInfo.InvariantCulture, " at {0:0.##},{1:0.##},{2:0.##}", p.x, p.y, p.z);
		Material m = t.gameObject.renderer != null ? t.gameObject.renderer.sharedMaterial : null;
		if (m != null) {
			line += string.Format(CultureInfo.InvariantCulture, " uv scale {0:0.####},{1:0.####} offset {2:0.####},{3:0.####}",
				m.mainTextureScale.x, m.mainTextureScale.y, m.mainTextureOffset.x, m.mainTextureOffset.y);
			foreach (string v in new string[] { "_CustomUVs", "_Stage1UVs" })
				if (m.HasProperty(v))
					line += string.Format(CultureInfo.InvariantCulture, " {0} {1:0.####},{2:0.####},{3:0.####},{4:0.####}", v, m.GetVector(v).x, m.GetVector(v).y, m.GetVector(v).z, m.GetVector(v).w);
			foreach (string f in new string[] { "_Stage0Alpha", "_Stage1Alpha" })
				if (m.HasProperty(f))
					line += string.Format(CultureInfo.InvariantCulture, " {0} {1:0.##}", f, m.GetFloat(f));
		}
		Console.WriteLine(line);
		for (int i = 0; i < t.childCount; i++)
			PrintObject(t.GetChild(i), depth + 1);
	}
}
