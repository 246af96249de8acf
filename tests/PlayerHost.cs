using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

// Runs the Player host (or the server stand-in) as its own process, as a person would from the README.
public class PlayerHost : IDisposable {
	readonly Process process;
	/// <summary>
	/// Every line read is kept across calls, so errors covers the whole run and not just the last
	/// screen.
	/// </summary>
	readonly List<string> output = new List<string>();

	public static string Bin(string dll) {
		return Path.Combine(AppContext.BaseDirectory, dll);
	}

	public static Process Start(string dll, string arguments, string workingDirectory) {
		// The dll path is quoted so that a base directory with spaces stays one argument.
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Bin(dll) + "\" " + arguments);
		start.WorkingDirectory = workingDirectory;
		start.RedirectStandardInput = start.RedirectStandardOutput = true;
		start.UseShellExecute = false;
		return Process.Start(start);
	}

	public PlayerHost(string prefsFile, string workingDirectory = null, string startArguments = "") {
		process = Start("Player.dll", "\"" + prefsFile + "\" " + startArguments, workingDirectory ?? AppContext.BaseDirectory);
	}

	// Sends the commands, then prints the screen and returns it
	public string Screen(params string[] commands) {
		foreach (string command in commands)
			process.StandardInput.WriteLine(command);
		// The host answers "screen" by printing the screen and then "== end of screen", which is
		// where reading stops.
		process.StandardInput.WriteLine("screen");
		List<string> screen = new List<string>();
		string line;
		while ((line = process.StandardOutput.ReadLine()) != null && line != "== end of screen") {
			output.Add(line);
			screen.Add(line);
		}
		// A null line means the host ended. The message shows up to the last 20 lines read.
		Assert.True(line != null, "the host ended: " + string.Join("\n", screen.Skip(Math.Max(0, screen.Count - 20))));
		// Output from the commands comes before the last "== screen " header and is dropped. With
		// no header the index is -1, and Skip(-1) keeps every line.
		int start = screen.FindLastIndex(l => l.StartsWith("== screen "));
		return string.Join("\n", screen.Skip(start));
	}

	// The centre of the first control with this id, or of the first map object of this type, on the screen printed
	public static string At(string screen, string idOrType, string child = null) {
		string[] lines = screen.Split('\n');
		// The trailing space stops an id from matching a longer one that starts with it.
		int i = Array.FindIndex(lines, l => l.TrimStart().StartsWith(idOrType + " "));
		Assert.True(i >= 0, idOrType + " is not on the screen:\n" + screen);
		if (child != null)
			i = Array.FindIndex(lines, i, l => l.TrimStart().StartsWith(child + " "));
		Match m = Regex.Match(lines[i], @"\[(-?\d+),(-?\d+) (\d+)x(\d+)\]");
		if (m.Success)
			return (int.Parse(m.Groups[1].Value) + int.Parse(m.Groups[3].Value) / 2) + " " + (int.Parse(m.Groups[2].Value) + int.Parse(m.Groups[4].Value) / 2);
		m = Regex.Match(lines[i], @" at (-?\d+),(-?\d+)$");
		return m.Groups[1].Value + " " + m.Groups[2].Value;
	}

	// The centre of the control with this id that holds the last label reading text (the nearest such control above it)
	public static string AtLabel(string screen, string text, string id) {
		string[] lines = screen.Split('\n');
		int label = Array.FindLastIndex(lines, l => l.EndsWith("\"" + text + "\""));
		// This searches backwards from the label's line. The one line found is passed to At, which
		// matches it at index 0.
		return At(lines[Array.FindLastIndex(lines, label, l => l.TrimStart().StartsWith(id + " "))], id);
	}

	public string[] errors {
		get { return output.Where(l => l.StartsWith("Error") || l.StartsWith("Exception") || l.StartsWith("! ")).ToArray(); }
	}

	public void Dispose() {
		if (!process.HasExited) {
			process.StandardInput.WriteLine("quit");
			process.StandardInput.Close();
			// "quit" is asked for first, and a host still running after 20 seconds is killed.
			if (!process.WaitForExit(20000))
				process.Kill();
		}
	}

	public static int FreePort() {
		// Port 0 lets the system pick a free loopback port, which is released at once so the
		// server can bind it.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public static string TempDir() {
		string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}
}
