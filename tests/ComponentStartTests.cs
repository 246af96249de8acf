using System.Diagnostics;
using System.IO;
using Xunit;

// Jobs that Unity starts from a scene or prefab of their own, started by the Player with --component/--set
public class ComponentStartTests {
	[Fact]
	public void TheStressTesterPlaysItsRecordedSessionAsSeveralDevicesAgainstTheServer() {
		int port = PlayerHost.FreePort();
		string folder = ServerBootTests.GameFolder(port);
		Process server = ServerBootTests.StartServer(port, folder);
		try {
			using (PlayerHost host = new PlayerHost(Path.Combine(folder, "prefs.json"), folder, "--component StressTester")) {
				// Fields are set before play: at most two devices, a new one every 0.5 s.
				string screen = host.Screen("frames 1", "field maxActiveDevices=2", "field intervalToCreateNewDevice=0.5", "click play");
				Assert.Contains("Button \"pause\"", screen);
				// each device boots as a new player, opens its town and names itself, then replays the message polls
				screen = ServerBootTests.WaitFor(host, "wait 1", "stress_test_device_20001 request_messages");
				Assert.Contains("stress_test_device_20000 request_messages", screen);
				Assert.Contains("Live clients: 2", screen);
				// One new player per device means one stored town each.
				Assert.Equal(2, Directory.GetFiles(Path.Combine(folder, "data"), "*.town").Length);
			}
		} finally {
			// The server is killed in finally so it does not outlive a failed assert.
			server.Kill();
		}
	}

	// A clip plays for as long as its file (0.1 s), the music on until "Stop All"
	[Fact]
	public void TheAudioTestPlaysAClipForItsLengthAndTheMusicUntilStopAll() {
		using (PlayerHost host = new PlayerHost(Path.Combine(PlayerHost.TempDir(), "prefs.json"), null, "--component AudioTest")) {
			// The debug listing is turned on through the pref and the Debug toggle. Each clip's
			// line then shows its volume and state.
			host.Screen("frames 1", "click Audio", "pref __AudioDebug 1", "click Debug = Off");
			Assert.Contains(" car_horn  V=100 0\n", host.Screen("click car_horn"));
			string screen = host.Screen("click music_home", "frames 30");
			Assert.Contains(" car_horn  V=100 [stopped]", screen);
			Assert.Contains(" music_home  V=100 1\n", screen);
			Assert.Contains(" music_home  V=100 [stopped]", host.Screen("click Stop All"));
		}
	}

	[Fact]
	public void TheBlendedSpriteAnimatorStepsItsParticleSystemThroughTheAtlasFramesAsFramesRun() {
		string prefs = Path.Combine(PlayerHost.TempDir(), "prefs.json");
		// The curve 0,0;1,1 is linear, so the frame follows elapsed time. Each frame is 128/2048 =
		// 0.0625 of the atlas wide, and frame 4 at x 640 gives an offset of 640/2048 = 0.3125.
		using (PlayerHost host = new PlayerHost(prefs, null, "--component ParticleSystem --component ParticleSystemBlendedSpriteAnimator"
			+ " --set atlas=Atlases/Concepts1Atlas --set animationName=objective --set \"curve=0,0;1,1\"")) {
			// objective_0 is at 0,0 of the 2048x128 atlas, 128 wide
			Assert.Contains("uv scale 0.0625,1 offset 0,0 ", host.Screen("frames 1"));
			// half way through its 1 s the curve is at 0.5: frame 4 of 8, objective_4 at x 640
			Assert.Contains("uv scale 0.0625,1 offset 0.3125,0 ", host.Screen("frames 14"));
			Assert.Empty(host.errors);
		}
	}
}
