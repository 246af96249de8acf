using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Priralin;
using Xunit;

public class UILayoutTests {
	static string RepoRoot() {
		string root = AppContext.BaseDirectory;
		// At the filesystem root GetDirectoryName gives null and Path.Combine throws, so a missing
		// project file fails instead of looping.
		while (!File.Exists(Path.Combine(root, "Game.csproj")))
			root = Path.GetDirectoryName(root);
		return root;
	}

	static Type ControlType(string type) {
		// "Control" maps to the base UIControl. Any other name gets the UIControl_ prefix, so
		// "Button" becomes Priralin.UIControl_Button.
		return typeof(UIControl).Assembly.GetType("Priralin." + (type == "Control" ? "UIControl" : "UIControl_" + type));
	}

	static UIControl Find(UIControl control, string id, string type) {
		Type t = ControlType(type);
		MethodInfo find = typeof(UIControl_Container).GetMethods()
			.Single(m => m.Name == "FindControl" && m.GetParameters().Length == 2).MakeGenericMethod(t);
		// Non-containers have no children, so they give null and are reported as missing.
		return control is UIControl_Container ? (UIControl)find.Invoke(control, new object[] { id == "*" ? null : id, true }) : null;
	}

	static bool HasHandler(UIControl control, string handler) {
		Type t = typeof(UIControl).Assembly.GetType(handler);
		// The handler is named by its full type name in the UI assembly.
		return typeof(UIControl).GetMethod("FindHandler").MakeGenericMethod(t).Invoke(control, null) != null;
	}

	// "a:Type>b:Type" finds a, then b inside it; "*" is the first of that type; "!:Type" is the template's own type;
	// "!Handler" and "@Handler" a handler on the control or below it
	static string Check(UIControl root, string spec) {
		UIControl current = root;
		foreach (string part in spec.Split('>')) {
			if (part.StartsWith("!:")) {
				if (!ControlType(part.Substring(2)).IsInstanceOfType(current))
					return "is a " + current.GetType().Name;
			} else if (part.StartsWith("!") || part.StartsWith("@")) {
				if (!HasHandler(current, part.Substring(1)))
					return "has no " + part.Substring(1);
			} else {
				string[] idAndType = part.Split(':');
				// Without ":Type" the part is looked up as a Container.
				current = Find(current, idAndType[0], idAndType.Length > 1 ? idAndType[1] : "Container");
				if (current == null)
					return "has no " + part;
			}
		}
		return null;
	}

	[Fact]
	public void EveryTemplateTheCodeCreatesExistsWithTheChildrenTheCodeLooksUpInIt() {
		// the game, started offline by the host in this process, registers the UI files and opens Home
		TextReader input = Console.In;
		// These lines are the host's console script. The real input is restored even if the game
		// throws.
		Console.SetIn(new StringReader("pref gameOfflineMode 1\nframes 500\n"));
		try {
			Assembly.Load("Player").EntryPoint.Invoke(null, new object[] { new string[] { Path.Combine(PlayerHost.TempDir(), "prefs.json") } });
		} finally {
			Console.SetIn(input);
		}

		Dictionary<string, string[]> lookups = File.ReadAllLines(Path.Combine(RepoRoot(), "tests/UILookups.txt"))
			.Where(l => l.Length > 0).Select(l => l.Split(' ')).ToDictionary(f => f[0], f => f.Skip(1).ToArray());
		HashSet<string> templates = new HashSet<string>(lookups.Keys);
		foreach (string folder in new string[] { "001_Assets/src", "002_Scripts/src" })
			foreach (string file in Directory.GetFiles(Path.Combine(RepoRoot(), folder), "*.cs", SearchOption.AllDirectories))
				foreach (Match m in Regex.Matches(File.ReadAllText(file), "CreateControl(?:<\\w+>)?\\(\\s*\"(\\w+)\"\\s*\\)"))
					templates.Add(m.Groups[1].Value);

		List<string> faults = new List<string>();
		foreach (string template in templates) {
			UIControl control = UISystem.CreateControl(template);
			if (control == null) {
				faults.Add(template + " does not exist");
				continue;
			}
			string[] specs;
			if (lookups.TryGetValue(template, out specs))
				foreach (string spec in specs) {
					string fault = Check(control, spec);
					if (fault != null)
						faults.Add(template + " " + spec + ": " + fault);
				}
		}
		// Step(0) lets the destroy take effect, so the game started above ends with this test.
		UnityEngine.Object.Destroy(UnityEngine.GameObject.Find("GameScripts"));
		UnityEngine.EngineLoop.Step(0);
		// This guards against a scan that finds nothing and passes with no templates checked.
		Assert.True(templates.Count > 100);
		Assert.Empty(faults);
	}
}
