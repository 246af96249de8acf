using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class ServerBootTests {
	// A copy of the game's Resources whose Config points at the stand-in on a free loopback port
	internal static string GameFolder(int port) {
		string root = AppContext.BaseDirectory;
		// This walks up from the test binaries to the folder that holds Game.csproj.
		while (!File.Exists(Path.Combine(root, "Game.csproj")))
			root = Path.GetDirectoryName(root);
		string folder = PlayerHost.TempDir();
		string resources = Path.Combine(root, "001_Assets", "Resources");
		// Each test gets its own copy with subfolders kept, so editing Config touches no other
		// test's files.
		foreach (string file in Directory.GetFiles(resources, "*", SearchOption.AllDirectories)) {
			string copy = Path.Combine(folder, "001_Assets", "Resources", Path.GetRelativePath(resources, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		string config = Path.Combine(folder, "001_Assets", "Resources", "Config", "Config.txt");
		File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1:8080", "127.0.0.1:" + port));
		return folder;
	}

	internal static Process StartServer(int port, string folder) {
		// "data" is relative to folder, the working directory, so the server's files live in
		// folder/data.
		Process server = PlayerHost.Start("GameServer.dll", port + " data", folder);
		// This blocks until the start line. A server that ends first makes ReadLine return null,
		// and this throws.
		while (!server.StandardOutput.ReadLine().StartsWith("Game server on"))
			;
		return server;
	}

	// The test with the server stand-in started, stopped after it
	internal static void WithServer(int port, string folder, Action test) {
		Process server = StartServer(port, folder);
		try {
			test();
		} finally {
			// The server is killed even when the test fails, so no server outlives its test.
			server.Kill();
			server.WaitForExit();
		}
	}

	internal static string WaitForScreen(PlayerHost host, string screenId) {
		return WaitFor(host, "wait 1", "== screen " + screenId);
	}

	internal static string WaitFor(PlayerHost host, string step, string shown) {
		string screen = host.Screen(step);
		// This reads at most 61 screens. The last one is returned even without the text, so
		// callers still assert on it.
		for (int i = 0; i < 60 && !screen.Contains(shown); i++)
			screen = host.Screen(step);
		return screen;
	}

	[Fact]
	public void ANewPlayerBootsThroughTheServerToTheIntroAndComesBackToTheirTown() {
		int port = PlayerHost.FreePort();
		string folder = GameFolder(port);
		string prefs = Path.Combine(folder, "prefs.json");
		WithServer(port, folder, () => {
			using (PlayerHost host = new PlayerHost(prefs, folder))
				Assert.StartsWith("== screen Town_Intro", WaitForScreen(host, "Town_Intro"));
			// This uses the same prefs file as the first run, and that is what brings the player
			// back to Home rather than to the intro.
			using (PlayerHost host = new PlayerHost(prefs, folder)) {
				string screen = WaitForScreen(host, "Town_Home");
				Assert.StartsWith("== screen Town_Home", screen);
				Assert.Contains("highCommand L1", screen);
				Assert.Contains("hutch L1", screen);
			}
		});
	}

	[Fact]
	public void ACardDraggedOutOfTheIntroBattlesUnitBarIntoTheDeployableAreaDeploysThatUnit() {
		int port = PlayerHost.FreePort();
		string folder = GameFolder(port);
		WithServer(port, folder, () => {
			using (PlayerHost host = new PlayerHost(Path.Combine(folder, "prefs.json"), folder)) {
				WaitForScreen(host, "Town_Intro");
				// the intro points at the sniper card and waits for it
				string screen = WaitFor(host, "frames 200", "tutorialArrow_Down");
				Assert.Contains("upperText Label [478,538 87x31] \"x4\"", screen);
				Assert.DoesNotContain("sniper L1", screen);

				// tile 35,43, the middle of the intro's deployable area, is at 720,432 on its fixed camera
				screen = host.Screen("drag " + PlayerHost.At(screen, "sniper_unitSelectionBar", "btn") + " 720 432 10", "frames 5");
				// One card was used: the count drops from x4 to x3 and the sniper appears on the
				// map.
				Assert.Contains("upperText Label [478,538 87x31] \"x3\"", screen);
				Assert.Contains("sniper L1", screen);
			}
		});
	}

	static int[] Position(string screen, string type) {
		return Array.ConvertAll(PlayerHost.At(screen, type).Split(' '), int.Parse);
	}

	[Fact]
	public void AStructureMovedOnHomeIsStillMovedAfterTheGameAndTheServerRestart() {
		int port = PlayerHost.FreePort();
		string folder = GameFolder(port);
		string prefs = Path.Combine(folder, "prefs.json");
		int[] moved = null;
		WithServer(port, folder, () => {
			using (PlayerHost host = new PlayerHost(prefs, folder))
				WaitForScreen(host, "Town_Intro");
			using (PlayerHost host = new PlayerHost(prefs, folder)) {
				// the player's own setting that turns the guided tutorial off leaves Home free to edit
				host.Screen("pref disableTutorials 1");
				string screen = WaitForScreen(host, "Town_Home");
				// the news window opens by itself some 550 frames into Home
				screen = host.Screen("frames 800");
				screen = host.Screen("tap " + PlayerHost.At(screen, "closeButton"), "frames 30");
				int[] before = Position(screen, "hutch");
				screen = host.Screen("tap " + before[0] + " " + before[1], "frames 10",
					"drag " + before[0] + " " + before[1] + " " + (before[0] - 132) + " " + (before[1] - 64) + " 10", "frames 10", "tap 900 250", "frames 10");
				moved = Position(screen, "hutch");
				Assert.NotEqual(before, moved);
				// This gives the move time to reach the server before the host quits.
				host.Screen("wait 5");
			}
		});
		// This starts a fresh server on the same folder and port, so the position can only come
		// from what was stored.
		WithServer(port, folder, () => {
			using (PlayerHost host = new PlayerHost(prefs, folder)) {
				WaitForScreen(host, "Town_Home");
				int[] after = Position(host.Screen("frames 500"), "hutch");
				// Up to 3 pixels either way are allowed between the two loads.
				Assert.True(Math.Abs(after[0] - moved[0]) <= 3 && Math.Abs(after[1] - moved[1]) <= 3, string.Join(",", after));
			}
		});
	}
}
