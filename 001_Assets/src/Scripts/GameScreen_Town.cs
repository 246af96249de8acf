/*
 * Runs the town game screen. Activation resets static render and UI group state, creates the map
 * and a fresh UI group manager, and adds a vignette draw call at high quality; deactivation undoes
 * this in reverse and shuts down the world. Each frame, Update drives render objects, the optional
 * debug grid and pathfinding test, and the message client, while LateUpdate updates UI groups. The
 * Debug_ methods share one signature: they fill a label, act when pressed, and the ID variants
 * store edited text in PlayerPrefs. Update stamps the time so GameRegainedFocusDoReloadIfNecessary
 * can measure how long the game went without updates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Priralin;

public class GameScreen_Town : GameScreen
{
	/// <summary>
	/// Game state for this screen; OnDeactivate shuts it down and sets it to null, and OnGUI checks
	/// for null before reading it.
	/// </summary>
	public DEGameState world;

	/// <summary>
	/// Stays null until DefaultActivation runs, which is why OnDeactivate and LateUpdate check it
	/// before use.
	/// </summary>
	protected UIGroupManager uiGroupManager = null;
	/// <summary>
	/// Stamped on activation and on every Update; GameRegainedFocusDoReloadIfNecessary compares the
	/// current time against it.
	/// </summary>
	protected System.DateTime lastUpdateLocalTime = System.DateTime.Now;

	//======================================================================

	public override void OnActivate()
	{
		DefaultActivation();

		Input_MapNavigation.ResetVariables();
	}

	//======================================================================

	protected void DefaultActivation()
	{
		// Static render and UI group state is reset before the map is created, and UIGroupState is
		// reset again in OnDeactivate, so both ends of the screen's life clear it.
		DebugRender.Reset();
		RenderObject_Road.Reset();

		Map.Create();
		UIGroupState.Reset();
		
		// A new manager is built on every activation; OnDeactivate shuts down the previous one.
		uiGroupManager = new UIGroupManager();

		// A missing world or missing stats is only logged, and activation carries on.
		if(world != null && world.gameStats != null)
		{
			DEDebug.Log("World stats: " + world.gameStats.ToString());
		}
		else
		{
			DEDebug.LogError("gameStats is null!");
		}

		if(UISystem.qualitySetting == UISystemQualitySettings.HIGH)
		{
			// The control name must match the lookup in OnDeactivate, which finds the control by
			// this name to remove it.
			UIControl vignetteEffect = UISystem.CreateControl<UIControl_DrawCall>("vignette_effect");
			if(vignetteEffect != null)
				Game.uiDrawCall.Add<UIControl>(vignetteEffect, true, -1);
		}

		// Restamping here keeps time spent on other screens from counting toward the five-minute
		// check.
		lastUpdateLocalTime = System.DateTime.Now;
	}

	public override void OnDeactivate()
	{
		UIGroupState.Reset();

		// Returns null when quality was not HIGH at activation, so removal is skipped.
		var fx = Game.uiDrawCall.FindControl<UIControl_DrawCall>("vignette_effect", true);
		if(fx != null)
			fx.RemoveFromTree();

		if(uiGroupManager != null) uiGroupManager.Shutdown();

		Map.Destroy();

		if(world != null)
		{
			world.Shutdown();
			world = null;
		}
	}

	//======================================================================

	private void Debug_TownGoHome(out string text, bool pressed, ref string outText)
	{
		// In every Debug_ handler, text is the button label, pressed says whether it was tapped on
		// this call, and outText is the value of an editable field.
		text = "Go Home (#" + PlayerPrefs.GetInt("HomeTownID", 0) + ")";
		if(pressed)
		{
			GameScreen_Town_Home.GoTo();
		}
	}

	private void Debug_DisplayWorldId(out string text, bool pressed, ref string outText)
	{
		text = "WorldId/Power=" + (PlayerPrefs.GetInt("DisplayWorldId", 0) == 1 ? "On" : "Off");
		if(pressed)
		{
			// (x + 1) % 2 flips between 0 and 1; an unset key reads as 0 and becomes 1.
			PlayerPrefs.SetInt("DisplayWorldId", (PlayerPrefs.GetInt("DisplayWorldId") + 1) % 2);
		}
	}

	private void Debug_Language(out string text, bool pressed, ref string outText)
	{
		// Cycling before reading makes the label show the new language on the same call.
		if(pressed)
			DELanguageSetting.CycleLanguages();
		var currentId = DELanguageSetting.CurrentLanguageId();
		text = "Language=" + currentId;
	}

	private void Debug_HomeIndex(out string text, bool pressed, ref string outText)
	{
		text = "Home Index";
		int v = 0;
		// If the field parses as an int, it is stored; outText is then reloaded from PlayerPrefs.
		// Input such as "abc" snaps back to the last stored value, or to 0 if none is stored.
		if(int.TryParse(outText, out v) == true)
		{
			outText = v.ToString();
			PlayerPrefs.SetInt("HomeTownID", v);
		}
		outText = PlayerPrefs.GetInt("HomeTownID", 0).ToString();
	}

	private void Debug_SetWillsPlayerKey(out string text, bool pressed, ref string outText)
	{
		text = "Set Tester's Player Key";
		if(pressed)
		{
			PlayerPrefs.SetString("playerKey", "PLAYER_KEY_PLACEHOLDER");
		}
	}

	private void Debug_ReplayLastAttackMade(out string text, bool pressed, ref string outText)
	{
		// Uses the HomeTownID value; true asks for the attack made, while
		// Debug_ReplayLastAttackSuffered passes false for the attack suffered.
		text = "Replay Last\nAttack Made\nBy Town #" + PlayerPrefs.GetInt("HomeTownID", 0);
		if(pressed)
		{
			GameScreen_Town_Battle_Replay.GoTo(PlayerPrefs.GetInt("HomeTownID", 0), true);
		}
	}

	private void Debug_ReplayLastAttackSuffered(out string text, bool pressed, ref string outText)
	{
		text = "Replay Last\nAttack Suffered\nBy Town #" + PlayerPrefs.GetInt("HomeTownID", 0);
		if(pressed)
		{
			GameScreen_Town_Battle_Replay.GoTo(PlayerPrefs.GetInt("HomeTownID", 0), false);
		}
	}

	private void Debug_BattleGo(out string text, bool pressed, ref string outText)
	{
		text = "Go Battle!\n(Town #" + PlayerPrefs.GetInt("targetId", 0) + ")";
		if(pressed)
		{
			// Attacks the town ID stored by Debug_TargetId.
			GameScreen_Town_Battle_Attack.GoTo(PlayerPrefs.GetInt("targetId", 0), -1, "*debug*");
		}
	}

	private void Debug_TargetId(out string text, bool pressed, ref string outText)
	{
		text = "targetId";
		int v = 0;
		if(int.TryParse(outText, out v) == true)
		{
			outText = v.ToString();
			PlayerPrefs.SetInt("targetId", v);
		}
		outText = PlayerPrefs.GetInt("targetId", 0).ToString();
	}

	private void Debug_ReplayGo(out string text, bool pressed, ref string outText)
	{
		text = "Go Replay!\n(Town #" + PlayerPrefs.GetInt("replayId", 0) + ")";
		if(pressed)
		{
			GameScreen_Town_Battle_Replay.GoTo(PlayerPrefs.GetInt("replayId", 0));
		}
	}

	private void Debug_ReplayId(out string text, bool pressed, ref string outText)
	{
		text = "replayId";
		int v = 0;
		if(int.TryParse(outText, out v) == true)
		{
			outText = v.ToString();
			PlayerPrefs.SetInt("replayId", v);
		}
		outText = PlayerPrefs.GetInt("replayId", 0).ToString();
	}

	private void Debug_SaveGame(out string text, bool pressed, ref string outText)
	{
		text = "Save";
		if(pressed)
		{
			// Writes the serialized world under "gameState", the same key Debug_LoadGame reads.
			DEObjectData saveData = this.world.ToData();
			string saveDataJsonString = saveData.ToString();
			PersistentData.SetString("gameState", saveDataJsonString);
			Debug.Log("Saved game " + saveDataJsonString);
		}
	}

	private void Debug_LoadGame(out string text, bool pressed, ref string outText)
	{
		text = "Load";
		if(pressed)
		{
			if(PersistentData.HasKey("gameState"))
			{
				// The world is replaced only when parsing yields a state; the old world is shut
				// down before the swap, and the return skips the error log. A missing key or a
				// failed parse leaves the world unchanged.
				DEGameState state = DEGameState.FromString(PersistentData.GetString("gameState", null));
				if(state != null)
				{
					world.Shutdown();
					world = state;
					return;
				}
			}
			Debug.LogError("Failed restoring game state");
		}
	}

	private void Debug_VisitTownID(out string text, bool pressed, ref string outText)
	{
		text = "VisitTownID";
		int v = 0;
		if(int.TryParse(outText, out v) == true)
		{
			outText = v.ToString();
			PlayerPrefs.SetInt("VisitTownID", v);
		}
		outText = PlayerPrefs.GetInt("VisitTownID", 0).ToString();
	}

	private void Debug_TownVisit(out string text, bool pressed, ref string outText)
	{
		text = "Visit Town #" + PlayerPrefs.GetInt("VisitTownID", 0);
		if(pressed)
		{
			GameScreen_Town_Visit.GoTo(PlayerPrefs.GetInt("VisitTownID", 0));
		}
	}

	private void Debug_PathfindingTest(out string text, bool pressed, ref string outText)
	{
		// The label is built before the toggle, so after a press it shows the old state until the
		// next call.
		text = "Pathfinding Test\n" + ((PlayerPrefs.GetInt("PathfindingTest", 0) == 1) ? "ON" : "OFF");
		if(pressed)
		{
			PlayerPrefs.SetInt("PathfindingTest", (PlayerPrefs.GetInt("PathfindingTest", 0) == 0) ? 1 : 0);
		}
	}

	private void Debug_Server(out string text, bool pressed, ref string outText)
	{
		// A stored prefix takes priority over the config default. Any value other than "dev" is
		// labelled Live, and pressing switches it to "dev".
		var prefs_serverPrefix = PlayerPrefs.GetString("server_prefix", Game.configFileContents.GetString("default_server_prefix"));
		text = "Environment\n" + (prefs_serverPrefix == "dev" ? "Development" : "Live");
		if(pressed)
		{
			if(prefs_serverPrefix == "dev")
			{
				prefs_serverPrefix = "prod";
			}
			else
			{
				prefs_serverPrefix = "dev";
			}
			PlayerPrefs.SetString("server_prefix", prefs_serverPrefix);
		}
	}

	private void Debug_Pathfinding(out string text, bool pressed, ref string outText)
	{
		text = "Pathfinding Debug Render\n" + ((PlayerPrefs.GetInt("PathfindingDebugRender", 0) == 1) ? "ON" : "OFF");
		if(pressed)
		{
			PlayerPrefs.SetInt("PathfindingDebugRender", (PlayerPrefs.GetInt("PathfindingDebugRender", 0) == 0) ? 1 : 0);
		}
	}

	private void Debug_UnitLevels(out string text, bool pressed, ref string outText)
	{
		text = "Show Unit\nLevels " + ((PlayerPrefs.GetInt("ShowUnitLevels", 0) == 1) ? "ON" : "OFF");
		if(pressed)
		{
			PlayerPrefs.SetInt("ShowUnitLevels", (PlayerPrefs.GetInt("ShowUnitLevels", 0) == 0) ? 1 : 0);
		}
	}

	private void Debug_ShowStoredCurrency(out string text, bool pressed, ref string outText)
	{
		text = "Show Stored\nCurrency " + ((PlayerPrefs.GetInt("ShowStoredCurrency", 0) == 1) ? "ON" : "OFF");
		if(pressed)
		{
			PlayerPrefs.SetInt("ShowStoredCurrency", (PlayerPrefs.GetInt("ShowStoredCurrency", 0) == 0) ? 1 : 0);
		}
	}

	private void Debug_InvalidateIAPs(out string text, bool pressed, ref string outText)
	{
		text = "Invalidate\nIAPs " + ((PlayerPrefs.GetInt("InvalidateIAPs", 0) == 1) ? "ON" : "OFF");
		if(pressed)
		{
			PlayerPrefs.SetInt("InvalidateIAPs", (PlayerPrefs.GetInt("InvalidateIAPs", 0) == 0) ? 1 : 0);
		}
	}

	private void Debug_ClearPlayerKey(out string text, bool pressed, ref string outText)
	{
		text = "Clear Player Key";
		if(pressed)
		{
			PlayerPrefs.DeleteKey("playerKey");
		}
	}

	private void Debug_NavigationGrid(out string text, bool pressed, ref string outText)
	{
		text = "Navigation Grid\n" + ((PlayerPrefs.GetInt("NavigationGrid", 0) == 1) ? "ON" : "OFF");
		if(pressed)
		{
			PlayerPrefs.SetInt("NavigationGrid", (PlayerPrefs.GetInt("NavigationGrid", 0) == 0) ? 1 : 0);
		}
	}

	private void Debug_ReloadUIOnGainFocus(out string text, bool pressed, ref string outText)
	{
		// Read once, so the label and the toggle both use the value from before the press.
		int pref = PlayerPrefs.GetInt("ReloadUIOnGainedFocus", 0);
		text = "Reload UI on\ngain focus=" + (pref == 1).ToString();
		if(pressed)
		{
			PlayerPrefs.SetInt("ReloadUIOnGainedFocus", (pref == 0) ? 1 : 0);
		}
	}

	public override void Update()
	{
		// Called first, ahead of base.Update and the debug grid drawing below.
		DebugRender.FrameStart();

		base.Update();

		// StartSection and EndSection must pair, and they wrap only the render object update.
		Priralin.Profiler.StartSection("RenderObjectManager.Update()");
		RenderObjectManager.Update();
		Priralin.Profiler.EndSection();

		if(PlayerPrefs.GetInt("NavigationGrid", 0) == 1)
			DebugRender.DebugNavigationGrid(world);

		if (PlayerPrefs.GetInt("PathfindingTest", 0) == 1)
			PathfindingTest.Update(world);

		// Moves the stamp forward on every frame this screen updates.
		lastUpdateLocalTime = System.DateTime.Now;

		DEMessageClient.Update();
	}

	public override void LateUpdate ()
	{
		// UI groups update after the frame's Update work.
		if(uiGroupManager != null) uiGroupManager.Update();
	}

	protected string housedUnitsReport
	{
		get
		{
			// Counts units per objectTypeId. For example, three "typeA" and one "typeB" give
			// "typeA x 3\ntypeB x 1\n", in dictionary enumeration order. An empty list returns "".
			List<HousedUnit> housedUnits = world.ListAvailableUnits(false);

			Dictionary<string, int> stats = new Dictionary<string, int>();
			foreach(DEObjectDescriptor obj in housedUnits)
			{
				if(stats.ContainsKey(obj.objectTypeId) == false)
					stats.Add(obj.objectTypeId, 0);
				stats[obj.objectTypeId] = stats[obj.objectTypeId] + 1;
			}

			string report = "";
			foreach(KeyValuePair<string, int> kvp in stats)
			{
				report += kvp.Key + " x " + kvp.Value + "\n";
			}

			return report;
		}
	}

	public override void OnGUI()
	{
		if(PlayerPrefs.GetInt("DisplayWorldId") == 1 && world != null)
		{
			// A 150×60 box anchored to the bottom-right corner. The key is read without a default,
			// so unset counts as 0 and nothing is drawn.
			GUI.Label(new Rect(Screen.width - 150, Screen.height - 60, 150, 60), "WorldId=" + world.worldId + "\n" +
				"Power=" + world.ComputePower() + "\n" +
				"Skulls=" + world.totalPoints);
		}
	}

	protected void GameRegainedFocusDoReloadIfNecessary()
	{
		// More than five minutes since the last stamp sends the game back to the boot screen. For
		// example, 6 minutes restarts and 4 does nothing.
		if(System.DateTime.Now.Subtract(lastUpdateLocalTime).TotalMinutes > 5)
		{
			DEDebug.LogWarning("Restarting game due to application having been paused for too long");
			GameScreen_Boot.GoTo();
		}
	}

	public UIGroupManager GetUIGroupManager()
	{
		return uiGroupManager;
	}

	//======================================================================

	public override void AtlasChanged(string atlasPath)
	{
		// Every atlas change rebuilds all render objects; atlasPath is not consulted.
		RenderObjectManager.RecreateAll();
	}

	//======================================================================

	protected void CheckEscapeKeyPressed()
	{
		// Acts on key release. If a control named "popUpWindow" already exists, it returns so no
		// second popup opens. Confirming the popup quits the application.
		if(Input.GetKeyUp(KeyCode.Escape) == false) return;
		if(Game.uiDrawCall.FindControl<UIControl>("popUpWindow", true) != null)
			return;
		PopupWindows.DisplayConfirmPopUp(Game.gameName,
			UIText.Get("confirm_exit_game"),
			() =>
			{
				Application.Quit();
			},
			60, 60, "okay_exclamation", null, true, true, "exitGamePopUp");
	}
}
