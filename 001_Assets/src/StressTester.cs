/*
 * Runs a pool of DEStressTestClient instances, either as a MonoBehaviour with OnGUI controls or
 * from Main as an endless loop. Its settings live in PlayerPrefs, so they persist between runs. On
 * each Update while playing, at most one client is started per interval, into an empty or finished
 * slot of a list sized to maxActiveDevices. Every live client is then updated. ServerTime is
 * updated on every frame, even while paused. Device names are a prefix plus a persisted index that
 * only grows, so names are not reused across runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

public class StressTester : UnityEngine.MonoBehaviour
{
	private bool playing = false;

	UnityEngine.Vector2 scrollPosition = new UnityEngine.Vector2();

	int maxActiveDevices
	{
		get { return UnityEngine.PlayerPrefs.GetInt("StressTester_maxActiveDevices", 5); }
		set { UnityEngine.PlayerPrefs.SetInt("StressTester_maxActiveDevices", value); }
	}

	int currentDeviceIndex
	{
		// Defaults to 20000. OnGUI also raises any lower value back to 20000.
		get { return UnityEngine.PlayerPrefs.GetInt("StressTester_currentDeviceIndex", 20000); }
		set { UnityEngine.PlayerPrefs.SetInt("StressTester_currentDeviceIndex", value); }
	}

	float intervalToCreateNewDevice
	{
		get { return UnityEngine.PlayerPrefs.GetFloat("StressTester_intervalToCreateNewDevice", 5f); }
		set { UnityEngine.PlayerPrefs.SetFloat("StressTester_intervalToCreateNewDevice", value); }
	}

	public static string dataPath = "../../../gc.unity/Assets/Resources/Config/StressTestData.txt";
	public static string serverURL = "http://stress-server.example/";
	public static int sessionLength
	{
		get { return UnityEngine.PlayerPrefs.GetInt("StressTester_sessionLength", 20000); }
		set { UnityEngine.PlayerPrefs.SetInt("StressTester_sessionLength", value); }
	}

	private void Start ()
	{
		this.playing = false;
		UnityEngine.Application.runInBackground = true;
	}

	string devicePrefix = "stress_test_device_";
	List<DEStressTestClient> clients = new List<DEStressTestClient>();

	/// <summary>
	/// MinValue makes the first check pass, so a client starts on the first playing update.
	/// </summary>
	DateTime lastActivation = DateTime.MinValue;
	void UpdateActivations()
	{
		// With the default 5 s, a new client is attempted at most every 5 seconds.
		if( DateTime.Now.Subtract(lastActivation).TotalSeconds > intervalToCreateNewDevice )
		{
			ActivateDevice();
			lastActivation = DateTime.Now;
		}
	}

	void ActivateDevice()
	{
		// The list is resized to maxActiveDevices by padding with nulls or dropping entries from
		// the end.
		while( clients.Count < maxActiveDevices ){ clients.Add(null); }
		while( clients.Count > 0 && clients.Count > maxActiveDevices ){ clients.RemoveAt(clients.Count-1); }

		// Only the first empty or finished slot is filled on each call. If every slot holds a live
		// client, nothing starts and the index does not advance.
		for( int i=0; i<clients.Count; ++i )
		{
			if( clients[i] == null || clients[i].IsDone() )
			{
				clients[i] = new DEStressTestClient(devicePrefix + currentDeviceIndex);
				// The incremented index is written to PlayerPrefs through the property, so the
				// next name stays unique after a restart.
				currentDeviceIndex += 1;
				break;
			}
		}
	}

	int CountCurrentlyAliveClients()
	{
		int count = 0;
		for( int i=0; i<clients.Count; ++i )
		{
			if( clients[i] != null && !clients[i].IsDone() )
			{
				count++;
			}
		}
		
		return count;
	}

	int CountCurrentlyDeadClients()
	{
		int count = 0;
		for( int i=0; i<clients.Count; ++i )
		{
			// Dead is checked separately from done, so this count is not just clients minus live
			// ones.
			if( clients[i] != null && clients[i].IsDead() )
			{
				count++;
			}
		}
		
		return count;
	}

	long CalcAverageLifetimeofAliveClients()
	{
		int count = 0;
		long seconds = 0;

		for( int i=0; i<clients.Count; ++i )
		{
			if( clients[i] != null && !clients[i].IsDone() )
			{
				count++;
				seconds += clients[i].SecondsSinceStarted();
			}
		}

		// Integer average over live clients, e.g. 30 s and 45 s give 37. Returns 0 when none are
		// live, which avoids dividing by zero.
		return (count == 0) ? 0 : seconds/count;
	}

	string GetSummary()
	{
		return
			"Live=" + CountCurrentlyAliveClients().ToString () +
			" Dead=" + CountCurrentlyDeadClients().ToString () +
			" Avg.Time=" + CalcAverageLifetimeofAliveClients().ToString () +
			" currentIndex=" + currentDeviceIndex.ToString () +
			" maxActive=" + maxActiveDevices.ToString () +
			" sessionLength=" + sessionLength.ToString () +
			" intervalToCreate=" + intervalToCreateNewDevice.ToString ()
		; 
	}

	private void UpdateWriteSummary()
	{
	}

	private void Update ()
	{
		if( playing )
		{
			UpdateActivations();
			for( int i=0; i<clients.Count; ++i )
			{
				if( clients[i] != null && !clients[i].IsDone() )
				{
					clients[i].Update();
				}
			}
		}

		// Runs even while paused.
		Priralin.ServerTime.Update();
		UpdateWriteSummary();
	}

	public static void Main(string[] args)
	{
		// In this entry point playing is set directly and the loop never ends. It updates, then
		// sleeps 1 ms each pass, and draws no GUI.
		StressTester app = new StressTester();
		app.Start();
		app.playing = true;

		while(true)
		{
			app.Update();
			Thread.Sleep(1);
		}
	}

	private void OnGUI()
	{
		StringBuilder deviceStatusBuilder = new StringBuilder();
		for( int i=0; i<clients.Count; ++i )
		{
			if( clients[i] != null )
			{
				deviceStatusBuilder.Append(clients[i].GetStatusString(playing));
				deviceStatusBuilder.Append("\n");
			}
		}

		// Each field's value goes back through its PlayerPrefs setter on every GUI pass.
		currentDeviceIndex = IntField("currentDeviceIndex", currentDeviceIndex);
		maxActiveDevices = IntField("maxActiveDevices", maxActiveDevices);
		intervalToCreateNewDevice = FloatField("intervalToCreateNewDevice", intervalToCreateNewDevice);
		sessionLength = IntField("sessionLength (seconds)", sessionLength);

		int currentlyAlive = CountCurrentlyAliveClients();
		int currentlyDead = CountCurrentlyDeadClients();

		UnityEngine.GUILayout.Label("Live clients: "+currentlyAlive);
		UnityEngine.GUILayout.Label("Dead clients: "+currentlyDead);

		// These lower limits are applied after the fields are read. An index cleared to 0 becomes
		// 20000 again, and an interval of 0 becomes 0.1 s.
		if( currentDeviceIndex < 20000 ) { currentDeviceIndex = 20000; }
		if( intervalToCreateNewDevice < 0.1f ) { intervalToCreateNewDevice = 0.1f; }

		if (UnityEngine.GUILayout.Button(playing ? "pause" : "play")) {
			playing = !playing;
		}

		scrollPosition = UnityEngine.GUILayout.BeginScrollView(scrollPosition, UnityEngine.GUILayout.Width(UnityEngine.Screen.width), UnityEngine.GUILayout.Height(500));
		UnityEngine.GUILayout.Label(deviceStatusBuilder.ToString());
		UnityEngine.GUILayout.EndScrollView();
	}



	int IntField(string field, int value )
	{
		UnityEngine.GUILayout.BeginHorizontal();
		UnityEngine.GUILayout.Label(field, UnityEngine.GUILayout.Width(200));
		string textValue = UnityEngine.GUILayout.TextField(value.ToString(), UnityEngine.GUILayout.Width(100));
		// On a parse failure TryParse sets value to 0, so an empty or non-numeric entry gives 0.
		// Negative entries are then clamped to 0.
		Int32.TryParse(textValue, out value);
		UnityEngine.GUILayout.EndHorizontal();
		if( value < 0 ) { value = 0; }
		return value;
	}

	float FloatField(string field, float value )
	{
		UnityEngine.GUILayout.BeginHorizontal();
		UnityEngine.GUILayout.Label(field, UnityEngine.GUILayout.Width(200));
		string textValue = UnityEngine.GUILayout.TextField(value.ToString(), UnityEngine.GUILayout.Width(100));
		// Works like IntField: unparsable text gives 0 and negative values become 0.
		Single.TryParse(textValue, out value);
		UnityEngine.GUILayout.EndHorizontal();
		if( value < 0f ) { value = 0f; }
		return value;
	}
}
