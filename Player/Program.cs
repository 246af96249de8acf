// Does Unity's part for the Game MonoBehaviour: builds the scene objects the game looks up, runs frames of 1/30 s and
// reads commands from standard input, one a line (see README). Coordinates are UI pixels, origin top-left, y down.
// PlayerPrefs file: first argument, else ~/.game-player/PlayerPrefs.json (persistentDataPath is its folder).
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Priralin;
using UnityEngine;

static class Program {
	const float frameTime = 1f / 30f;

	static void Main(string[] args) {
		Console.SetError(Console.Out);
		string prefs = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-player", "PlayerPrefs.json");
		Application.persistentDataPath = Path.GetDirectoryName(Path.GetFullPath(prefs));
		PlayerPrefs.filePath = prefs;
		Screen.width = 1136;
		Screen.height = 640;

		GameObject game = new GameObject("Game");
		new GameObject("GameCamera").AddComponent<Camera>().transform.parent = game.transform;
		new GameObject("UI").AddComponent<Camera>();
		new GameObject("3D Objects");
		new GameObject("HoneyTracksManager").AddComponent<HoneyTracksManager>();
		new GameObject("GameScripts").AddComponent<Game>();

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
			case "pref":
				int v;
				if (int.TryParse(a[2], out v))
					PlayerPrefs.SetInt(a[1], v);
				else
					PlayerPrefs.SetString(a[1], line.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries)[2]);
				break;
			case "screen":
				PrintScreen();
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
}
