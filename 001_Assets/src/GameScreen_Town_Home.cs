/*
 * Runs the home-town editing screen. The static GoTo methods build a load request and hand it to
 * the load screen, or activate the screen directly when offline. OnActivate builds the world from
 * the loaded data, stops early if the town is blocked, and then sets up the edit message queue,
 * structure input and UI groups. Update runs each frame: it steps the world, carries out any click
 * action armed by the Debug_ buttons through the shared action and objectTypeId fields, then
 * handles input, the idle timeout and music. Messages pass through SendMessage, which applies each
 * one to the local world before queueing it for the server. The queue is flushed on deactivation
 * and when the app loses focus.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;



//=========================================================================
public class GameScreen_Town_Home : GameScreen_Town_Editor
{
	/// <summary>
	/// Click action armed by the Debug_ buttons and read by Update on each left-button release. A
	/// right-button release sets it back to null; otherwise it stays armed after a click.
	/// </summary>
	string action;
	/// <summary>
	/// Type id sent with "build" and "train" messages. It keeps its last value when action is
	/// cleared, so set it together with action.
	/// </summary>
	string objectTypeId;
	
	/// <summary>
	/// Points at the two-argument SendMessage while the screen is active and is null after
	/// OnDeactivate. Because of new it hides the base class field of the same name, so the base
	/// field is not set by this assignment.
	/// </summary>
	public static new GameScreen.SendMessageFunc sendMessageFunc;
	
	/// <summary>
	/// Frames counted since activation. The structure restore check runs once, when the count
	/// equals 300.
	/// </summary>
	public int cycleCount;

	/// <summary>
	/// Time of the last touch or held left button. Update_RestartGame compares it against the
	/// client timeout setting.
	/// </summary>
	public DateTime lastInputTime;
	
	//---------------------------------------------------------------------------
	public static void GoTo()
	{
		
		// Offline there is no server round trip. OnActivate then creates a default state instead
		// of reading GameScreen_Load.loadedData.
		if(Game.offlineMode)
		{
			Game.ActivateScreen(GameScreenId.Town_Home);
			return;
		}
		
		// The load screen takes this request together with the target screen, and OnActivate reads
		// the response from GameScreen_Load.loadedData.
		DEServerRequest request = new DEServerRequest();
		request.SetString("action", "retrieve_for_editing");
		
		// Sends -1 when no home town is stored yet. OnActivate stores the returned worldId under
		// this key in that case.
		request.SetInt("worldId", PlayerPrefs.GetInt("HomeTownID", -1));
		
		GameScreen_Load.Go(GameScreenId.Town_Home, request);
	}
	
	/// <summary>
	/// Uses the same load path as GoTo but selects the town by planner layout index instead of
	/// stored world id, and has no offline branch.
	/// </summary>
	public static void GoTo_UsingCityPlannerLayoutIndex(int layoutIndex)
	{
		DEServerRequest request = new DEServerRequest();
		request.SetString("action", "retrieve_for_editing_uselayouteditorindex");
		request.SetInt("layoutIndex", layoutIndex);
		GameScreen_Load.Go(GameScreenId.Town_Home, request);
	}
	
	
	
	///-------------------------------------------------------------------------------
	public override void OnActivate()
	{
		// Resets the idle timer so the timeout check in Update_RestartGame starts counting from
		// activation rather than from before the load.
		lastInputTime = DateTime.Now;
		
		//-------------------------------
		// world
		//-------------------------------
		if(Game.offlineMode)
		{
			world = DEDefaultGameState.Create();
		}
		else
		{
			
			// In offline mode loadedData is not used for the world, but the blocked check below
			// still reads it whenever it is non-null.
			world = DEGameState.FromData(GameScreen_Load.loadedData);
		}
		
		//storage
		Game.SetLastKnownHomeTown(world);
		
		// A blocked town shows a popup whose button reboots the game, then sets world to null and
		// returns before base.OnActivate, the queue and the UI are set up. Update then returns
		// immediately on every frame.
		if(GameScreen_Load.loadedData != null && GameScreen_Load.loadedData.GetBool("__blocked"))
		{
			
			string title = UIText.Get("blocked");
			// worldId is read here, before world is set to null below.
			string text = UIText.Get("blocked_info", world.worldId.ToString());
			
			UIButtonClickHandler_Delegate.OnClickHandlerDelegate onClickReload = () => {GameScreen_Boot.GoTo();};
			
			PopupWindows.DisplayConfirmPopUp(title, text, onClickReload, 60, 60, "okay_exclamation", null, true, true);
			world = null;
			return;
		}
		
		DEObject_Removable.RemovableReport(world);
		//-----------------------
		sendMessageFunc = SendMessage;
		base.OnActivate();
		
		
		// Records the first successfully loaded town as home. Later GoTo calls request it by this
		// id.
		if(PlayerPrefs.GetInt("HomeTownID", -1) == -1)
		{
			PlayerPrefs.SetInt("HomeTownID", world.worldId);
		}
		
		// A fresh queue is created on each activation, and every message is tagged edit_action
		// with the home world id. The default of 0 is not reached, because the key was just stored
		// if it was missing.
		messageQueue = new DECommandQueue();
		messageQueue.SetField("action", "edit_action");
		messageQueue.SetField("worldId", PlayerPrefs.GetInt("HomeTownID", 0).ToString());
	
		// Structure movement posts through the one-argument SendMessage, so moves are applied
		// locally first and queued like any other edit.
		Input_StructureMovement.Init(world, SendMessage);
		
		uiGroupManager.Add(new UIGroup_UserMessages());
		uiGroupManager.Add(new UIGroup_Home_Left());
		uiGroupManager.Add(new UIGroup_Home_Right());
		uiGroupManager.Add(new UIGroup_StructureOptionsPanel());
		uiGroupManager.Add(new UIGroup_ChatWindow());
		uiGroupManager.Add(new UIGroup_PlayerInfo_Home());
		uiGroupManager.Add(new UIGroup_PopulateBuildingPanel());
		uiGroupManager.Add(new UIGroup_RaidMap());
		uiGroupManager.Add(new UIGroup_CurrentObjective());
		uiGroupManager.Add(new UIGroup_RotatePanel());
		
		
		// Restarts the frame count so the restore check runs again 300 frames into each
		// activation.
		cycleCount = 0;
		
		
		
		
		//--------------------
		// Schedule notifications
		//--------------------
		LocalNotifications.Schedule("setuptest", System.DateTime.Now.Add(new TimeSpan(1, 0, 0)), "message", "title", "");

		// Clears pending local notifications while the screen is open. OnDeactivate and focus loss
		// rebuild them from the world through DELocalNotificationScheduler.
		LocalNotifications.CancelAll ();
		
		//---------------------
		RenderObject_CollectBubble.Reset();
		
		//----------------------------
		// Music
		//----------------------------
		AudioManager.Play("music_home");
		
		//set player name
		PlayerPrefs.SetString("playerName", world.playerName);
		
		//Show advert
		if( 
			world != null &&
			!world.hasMadePurchases &&
			world.RetrieveFirst<DEObject_Mansion>() != null &&
			world.RetrieveFirst<DEObject_Mansion>().level >= 3 &&
			UnityEngine.Random.value < 0.5f
		)
		{
			// Reached about half the time, and only for a player with no purchases whose first
			// Mansion is at level 3 or higher. Only a log line is written.
			DEDebug.Log("Showing advert");
		}
		
		
		
		// UserMessages and AudioManager stay disabled through this world.Update and the first
		// frame's world.Update. Update turns both back on later in that frame.
		Map.zoom = 0;
		UserMessages.enabled = false;
		AudioManager.enabled = false;
		world.Update();
		
		
		
		 UIHandler_TutorialController.AutoInit(world);
		
		Analytics.LogScreen("home");
		Analytics.SetUserId(world.playerName);
		
		//notify for social network
	    if (Game.authenticatedWithSocialPlatform) {
	        string skulls = "";

			// Reports totalPoints only while authenticated with the social platform. The callback
			// only logs whether the report succeeded.
			Social.ReportScore(world.totalPoints, "SKULLS"+skulls, (bool success) => {
				DEDebug.Log("GameCenter: Report Score: "+success);
			});
	    }
	}	
	
	//---------------------------------------------------------------------------
	public override void OnDeactivate()
	{
		// Flushes pending edits before dropping the queue. The check covers an activation that
		// returned early on a blocked town.
		if(messageQueue != null)
		{
			messageQueue.Flush();
			messageQueue = null;
		}
		DELocalNotificationScheduler.RescheduleNotifications(world);
	
		// Ends the movement input started in OnActivate. After sendMessageFunc is cleared, debug
		// handlers must not run until the next activation.
		Input_StructureMovement.Shutdown();
		sendMessageFunc = null;
		
		// Shows the map root again, since Update hides it while the missions screen is open.
		if(Map.mapRoot != null)
		{
			Map.mapRoot.visible = true;
		}
		
		base.OnDeactivate();
	}
	
	
	//---------------------------------------------------------------------------
	public override void OnApplicationFocus(bool gained)
	{
		DEDebug.Log("OnApplicationFocus="+gained);
		// On focus loss, pending edits are flushed to the server and notifications are rebuilt
		// from world. On regaining focus, the base method decides whether a reload is needed.
		if(gained == false)
		{
			//---------------------
			// Flush the queue, send messages to the server
			//---------------------
			if(messageQueue != null)
			{
				messageQueue.Flush();
			}
			
			//---------------------
			// Schedule notifications
			//---------------------
			DELocalNotificationScheduler.RescheduleNotifications(world);
		}
		else
		{
			GameRegainedFocusDoReloadIfNecessary();
		}
	}
	
	
	
	//---------------------------------------------------------------------------
	void Debug_BuildMansion (out string text, bool pressed, ref string outText)
	{
		// Every Debug_ handler sets its label in text on each call and acts only when pressed.
		// This one arms a highCommand build at the next left-click in Update.
		text = "Mansion";
		if(pressed)
		{
			action = "build";
			objectTypeId = "highCommand";
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_BuildPrison (out string text, bool pressed, ref string outText)
	{
		text = "Prison";
		if(pressed)
		{
			action = "build";
			objectTypeId = "prison";
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_BuildRemovable (out string text, bool pressed, ref string outText)
	{
		text = "Random Removable";
		if(pressed)
		{
			
			// Unlike the build buttons, this one sends at once through SendMessage, so the request
			// is applied locally and queued without waiting for a click.
			DEObjectData msg = new DEObjectData();
			msg.SetString("id", "createRandomRemovable");
			
			SendMessage(msg);
		}
	}
	
	
	
	
	//---------------------------------------------------------------------------
	void Debug_Remove (out string text, bool pressed, ref string outText)
	{
		text = "Remove";
		if(pressed)
		{
			// Arms removal: each later left-click on an object sends "remove" with that object's
			// id.
			action = "remove";
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_Destroy (out string text, bool pressed, ref string outText)
	{
		text = "Destroy";
		if(pressed)
		{
			action = "destroy";
		}
	}
	
	
	
	//---------------------------------------------------------------------------
	void Debug_ResetStats(out string text, bool pressed, ref string outText)
	{
		text = "Reset Stats";
		
		if(pressed)
		{
			// sendMessageFunc with false applies the message to the local world and leaves it in
			// the queue without flushing. The same pattern is used by the toggles below.
			DEObjectData request = new DEObjectData();
			request.SetString("id", "resetStats");
			
			sendMessageFunc(request, false);
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_ProgressStats(out string text, bool pressed, ref string outText)
	{
		text = "Progress Stats";
		
		if(pressed)
		{
			DEObjectData request = new DEObjectData();
			request.SetString("id", "progressStats");
			
			sendMessageFunc(request, false);
		}
	}
	
	
	//---------------------------------------------------------------------------
	void Debug_UnlimitedBuildings(out string text, bool pressed, ref string outText)
	{
		// The label reads the flag from world, so it shows the new value only after the local
		// world has processed the toggle message.
		text = "Unlimited Buildings\n"+world.unlimitedBuildings;
		
		if(pressed)
		{
			DEObjectData request = new DEObjectData();
			request.SetString("id", "unlimitedBuildingsChange");
			
			sendMessageFunc(request, false);
		}
	}
	
	void Debug_DontDeductTroopsAfterAttacks(out string text, bool pressed, ref string outText)
	{
		// Shows the current deductKilledTroops flag and sends a toggle message, the same way as
		// the other world flags.
		text = "Deduct killed troops\n"+world.deductKilledTroops;
		
		if(pressed)
		{
			DEObjectData request = new DEObjectData();
			request.SetString("id", "deductKilledTroopsChange");


			sendMessageFunc(request, false);
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_UnlimitedUnits(out string text, bool pressed, ref string outText)
	{
		text = "Unlimited Units\n"+world.unlimitedUnits;
		
		if(pressed)
		{
			DEObjectData request = new DEObjectData();
			request.SetString("id", "unlimitedUnitsChange");
			
			sendMessageFunc(request, false);
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_UnlockAllUnits(out string text, bool pressed, ref string outText)
	{
		text = "Unlock All Units\n"+world.unlockAllUnits;
		
		if(pressed)
		{
			DEObjectData request = new DEObjectData();
			request.SetString("id", "unlockAllUnitsChange");
			
			sendMessageFunc(request, false);
		}
	}
	//---------------------------------------------------------------------------
	void Debug_UnlockAllHenchmen(out string text, bool pressed, ref string outText)
	{
		text = "Unlock All Henchmen\n"+world.unlockAllHenchmen;
		
		if(pressed)
		{
			DEObjectData request = new DEObjectData();
			request.SetString("id", "unlockAllHenchmenChange");
			
			sendMessageFunc(request, false);
		}
	}
	//---------------------------------------------------------------------------
	void Debug_ForceLeaveDefendingUnits(out string text, bool pressed, ref string outText)
	{
		text = "Leave Def.Units\n"+world.forceLeaveDefendingUnits;
		
		if(pressed)
		{
			DEObjectData request = new DEObjectData();
			request.SetString("id", "forceLeaveDefendingUnitsChange");
			
			sendMessageFunc(request, false);
		}
	}	
	
	
	//---------------------------------------------------------------------------
	void Debug_UnlockAllMissions(out string text, bool pressed, ref string outText)
	{
		// A client-only toggle kept in PlayerPrefs. (v + 1) % 2 turns 0 into 1 and 1 into 0, and a
		// missing key reads as 0, which means off.
		text = "Unlock All Missions\n"+(PlayerPrefs.GetInt("Debug.UnlockAllMissions") == 1);
		
		if(pressed)
		{
			PlayerPrefs.SetInt("Debug.UnlockAllMissions", (PlayerPrefs.GetInt("Debug.UnlockAllMissions") + 1) % 2);
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_PopulateClubs(out string text, bool pressed, ref string outText)
	{
		text = "Populate Clubs\n"+(PlayerPrefs.GetInt("Debug.PopulateClubs") == 1);
		
		if(pressed)
		{
			PlayerPrefs.SetInt("Debug.PopulateClubs", (PlayerPrefs.GetInt("Debug.PopulateClubs") + 1) % 2);
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_DumpStats(out string text, bool pressed, ref string outText)
	{
		text = "Dump Stats";
		
		if(pressed)
		{
			// Uses Game.lastKnownHomeTown, which OnActivate sets, rather than the screen's own
			// world field.
			DEDebug.Log(Game.lastKnownHomeTown.gameStats.ToString());
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_ShowScore(out string text, bool pressed, ref string outText)
	{
		text = "Points";
		
		if(Game.lastKnownHomeTown != null)
		{
			int result = 0;
			// Text-field handler: a parsable outText overwrites totalPoints locally, then the
			// field is refilled from totalPoints. Input such as "12a" is dropped and the old score
			// is shown again. Nothing is sent to the server; Debug_SetScore does that.
			if(int.TryParse(outText, out result))
			{
				Game.lastKnownHomeTown.totalPoints = result;
			}
			
			outText = Game.lastKnownHomeTown.totalPoints.ToString();
		}
		else
		{
			outText = "";
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_ShowCopyToId(out string text, bool pressed, ref string outText)
	{
		text = "Target";
		
		int result = 0;
		// Same pattern as the score field, but the value is kept in PlayerPrefs. With nothing
		// stored, the field shows 0.
		if(int.TryParse(outText, out result))
		{
			PlayerPrefs.SetInt("copyToGameStateId", result);
		}
		
		outText = PlayerPrefs.GetInt("copyToGameStateId", 0).ToString();
	}
	
	//---------------------------------------------------------------------------
	void Debug_CopyTown(out string text, bool pressed, ref string outText)
	{
		text = "Copy to Target\n(CAREFUL!!)";
		
		if(pressed)
		{
			// Goes straight to the server connection, bypassing the local world and the edit
			// queue. The callback only reports the result to the player.
			DEServerRequest request = new DEServerRequest();
			request.SetString("action", "copy_town");
			request.SetInt("sourceGameStateId", Game.lastKnownHomeTown.worldId);
			request.SetInt("targetGameStateId", PlayerPrefs.GetInt("copyToGameStateId", 0));
			
			request.SetResponseCallback( delegate(DEObjectData responseData) {
				if(responseData.GetBool("success"))
				{
					UserMessages.Report("#FF0000FFOperation Successful");
				}
				else
				{
					UserMessages.Report("#FF0000FFOperation Failed");
				}
			});
			
			Game.serverConnection.Enqueue(request);
		}
		
	}

	void Debug_SwapTowns(out string text, bool pressed, ref string outText)
	{
		text = "Swap with Target\n(CAREFUL!!)";
		
		if(pressed)
		{
			DEServerRequest request = new DEServerRequest();
			request.SetString("action", "swap_towns");
			request.SetInt("sourceGameStateId", Game.lastKnownHomeTown.worldId);
			// Uses the same target id as Debug_CopyTown, which is entered through the Target
			// field.
			request.SetInt("targetGameStateId", PlayerPrefs.GetInt("copyToGameStateId", 0));
			
			request.SetResponseCallback( delegate(DEObjectData responseData) {
				if(responseData.GetBool("success"))
				{
					UserMessages.Report("#FF0000FFOperation Successful");
				}
				else
				{
					UserMessages.Report("#FF0000FFOperation Failed");
				}
			});
			
			Game.serverConnection.Enqueue(request);
		}
	}
	//---------------------------------------------------------------------------
	void Debug_ResetObjectives(out string text, bool pressed, ref string outText)
	{
		text = "Reset Objectives";
		
		if(pressed)
		{
			DEObjectData request = new DEObjectData();
			request.SetString("id", "resetObjectives");
			
			sendMessageFunc(request, false);
			
			// Also clears the objectives' PlayerPrefs keys on the client right away, without
			// waiting for the server.
			Game.lastKnownHomeTown.objectives.ResetPlayerPrefsKeys();
			
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_CreateRemovable(out string text, bool pressed, ref string outText)
	{
		text = "Create Removable";
		
		if(pressed)
		{
			action = "build";
			// For this type, Update adds a random level to the create message.
			objectTypeId = "removable";
		}
	}
	
	
	//---------------------------------------------------------------------------
	void Debug_SetPlayerName(out string text, bool pressed, ref string outText)
	{
		text = "Set Player Name";
		
		if(pressed)
		{
			UIHandler_TutorialController.DisplayEnterNameDialog("welcome", "enter_name");
		}
	}
	
	
	
	//---------------------------------------------------------------------------
	void Debug_GiveCurrency(out string text, bool pressed, ref string outText)
	{
		text = "Give Currency\n(1000000)";
		
		if(pressed)
		{
			DEObjectData request = new DEObjectData();
			request.SetString("id", "giveCurrency");
			
			// The label says 1000000, and that amount applies to currencyA and currencyB; runes
			// get 500.
			request.SetInt("runes", 500);
			request.SetInt("currencyA", 1000000);
			request.SetInt("currencyB", 1000000);
			
			sendMessageFunc(request, false);
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_SetScore(out string text, bool pressed, ref string outText)
	{
		text = "Set Permanently";
		
		if(pressed)
		{
			DEObjectData request = new DEObjectData();
			request.SetString("id", "setScore");
			request.SetInt("score", world.totalPoints);
			
			sendMessageFunc(request, false);
		}
	}
	
	void Debug_ResetGameState(out string text, bool pressed, ref string outText)
	{
		text = "Reset GameState\n(confirm\ndata loss!)";
		
		if(pressed)
		{
			DEServerRequest request = new DEServerRequest();
			request.SetString("action", "reset_game_state");
			
			request.SetResponseCallback( delegate(DEObjectData responseData) {
				if(responseData.GetBool("success"))
				{
					UserMessages.Report("#FF0000FFOperation Successful - Reload town to see results!");
					Game.lastKnownHomeTown.objectives.ResetPlayerPrefsKeys();
				}
				else
				{
					UserMessages.Report("#FF0000FFOperation Failed");
				}
			});
			
			Game.serverConnection.Enqueue(request);
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_GiveLittleCurrency(out string text, bool pressed, ref string outText)
	{
		text = "Give Currency\n(10%)";
		
		if(pressed)
		{
			int iMax;
			int jMax;
			
			int currency0Value = 0;
			int lifeForceValue = 0;
			
			// The second out value is the total that the 10% is taken from. For example, 12345
			// gives (int)(12345 * 0.1f) = 1234, because the cast truncates.
			Game.lastKnownHomeTown.CalcTotalCurrency(DECurrencyType.Currency0, out iMax, out currency0Value);
			Game.lastKnownHomeTown.CalcTotalCurrency(DECurrencyType.LifeForce, out jMax, out lifeForceValue);
			
			DEObjectData request = new DEObjectData();
			request.SetString("id", "giveCurrency");
			
			request.SetInt("runes", 5);
			request.SetInt("currencyA", (int) (currency0Value * 0.1f)); //solid - MUST NOT EXCEED ALLOWED VALUE!!
			request.SetInt("currencyB", (int) (lifeForceValue * 0.1f)); //liquid - MUST NOT EXCEED ALLOWED VALUE!!
			
			sendMessageFunc(request, false);
		}
	}
	
	void Debug_RemoveCurrency(out string text, bool pressed, ref string outText)
	{
		text = "Remove Currency\n";
		
		if(pressed)
		{
			DEObjectData request = new DEObjectData();
			// Reuses the giveCurrency message id with negative amounts of one million for each
			// field.
			request.SetString("id", "giveCurrency");
			
			request.SetInt("runes", -1000000);
			request.SetInt("currencyA", -1000000);
			request.SetInt("currencyB", -1000000);
			
			sendMessageFunc(request, false);
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_OutputInfo (out string text, bool pressed, ref string outText)
	{
		text = "Output Info";
		if(pressed)
		{
			
			// The next left-click logs the clicked object's ToString instead of sending anything.
			action = "info";
			DEDebug.Log("Click object to output info of");
		}
	}
	
	//---------------------------------------------------------------------------
	void Debug_OutputGameState (out string text, bool pressed, ref string outText)
	{
		text = "Output GameState";
		if(pressed)
		{
			
			if(world != null)
			{
				DEDebug.Log(world.ToData().ToString());
			}
		}
	}
	//---------------------------------------------------------------------------
	void Debug_ForceUpgrade (out string text, bool pressed, ref string outText)
	{
		text = "Upgrade Structure";
		if(pressed)
		{
			// Handled by its own branch in Update, which checks the object is a structure and
			// returns for that frame.
			action = "forceupgrade";
		}
	}
	void Debug_ForceDowngrade (out string text, bool pressed, ref string outText)
	{
		text = "Downgrade Structure";
		if(pressed)
		{
			action = "forcedowngrade";
		}
	}
	void Debug_DowngradeSelected (out string text, bool pressed, ref string outText)
	{
		text = "Downgrade Selected";
		if(pressed)
		{
			// Sends one message per selected structure, and nothing when the selection is empty.
			List<DEObject_Structure> structures = Input_StructureMovement.GetSelectedStructures();
			for(int i=0; i<structures.Count; i++)
			{
				DEObjectData msg = new DEObjectData();
				msg.SetString("id", "forcedowngrade");
				msg.SetInt("objectId", structures[i].id);
				sendMessageFunc(msg, false);
			}
		}
	}
	
	void Debug_UpgradeSelected (out string text, bool pressed, ref string outText)
	{
		text = "Upgrade Selected";
		if(pressed)
		{
			List<DEObject_Structure> structures = Input_StructureMovement.GetSelectedStructures();
			for(int i=0; i<structures.Count; i++)
			{
				DEObjectData msg = new DEObjectData();
				msg.SetString("id", "forceupgrade");
				msg.SetInt("objectId", structures[i].id);
				sendMessageFunc(msg, false);
			}
		}
	}
	
	void Debug_UpgradeAll (out string text, bool pressed, ref string outText)
	{
		text = "Upgrade all";
		if(pressed)
		{
			DEObjectData msg = new DEObjectData();
			// A single message covers every structure; no object id is sent.
			msg.SetString("id", "upgradeAll");
			sendMessageFunc(msg, false);
		}
	}
	void Debug_DowngradeAll (out string text, bool pressed, ref string outText)
	{
		text = "Downgrade all";
		if(pressed)
		{
			DEObjectData msg = new DEObjectData();
			msg.SetString("id", "downgradeAll");
			sendMessageFunc(msg, false);
		}
	}

	void Debug_UpgradeWalls(out string text, bool pressed, ref string outText)
	{
		text = "Upgrade Walls";
		if(pressed)
		{
			DEObjectData msg = new DEObjectData();
			msg.SetString("id", "upgradeWalls");
			sendMessageFunc(msg, false);
		}
	}
	void Debug_DowngradeWalls(out string text, bool pressed, ref string outText)
	{
		text = "Downgrade Walls";
		if(pressed)
		{
			DEObjectData msg = new DEObjectData();
			msg.SetString("id", "downgradeWalls");
			sendMessageFunc(msg, false);
		}
	}
	
	void Debug_RestoreBuildingHitpoints(out string text, bool pressed, ref string outText)
	{
		text = "Restore\nStructures";
		if(pressed)
		{
			DEObjectData msg = new DEObjectData();
			msg.SetString("id", "restoreAllStructs");
			sendMessageFunc(msg, false);
		}
	}
	
	void Debug_ForceGroupAssign(out string text, bool pressed, ref string outText)
	{
		text = "Assign to Group\n(force)";
		if(pressed)
		{
			// Sent directly to the server with no response callback, so the result is not
			// reported.
			DEServerRequest request = new DEServerRequest();
			request.SetString("action", "group_forceassign");
			
			Game.serverConnection.Enqueue(request);
		}
	}
	
	
	
	//---------------------------------------------------------------------------
	public override void Update()
	{
		// Nothing runs while world is null, which is the case after a blocked load.
		if(world == null) return;
		
		//--------------
		base.Update();
		
		// While the missions screen is open, the map is hidden and the rest of the frame is
		// skipped: no world update, input, idle check, cycleCount increment or music.
		if(UIGroupState.missionsScreen)
		{
			Map.mapRoot.visible = false;
			return;
		}
		else
		{
			if(Map.mapRoot != null)
			{
				Map.mapRoot.visible = true;
			}
		}
		
		
		//---
		world.Update();
		
		//cancels the current action when the right mouse button is released.
		if(Input.GetMouseButtonUp(1))
		{
			// Only action is cleared; objectTypeId keeps its value.
			action = null;
		}
	
		
		//---- Check forced upgrade action ---------------------------------------------
		if(Input.GetMouseButtonUp(0) && (action == "forceupgrade" || action == "forcedowngrade"))
		{
			// Only structures accept a forced up/downgrade. This branch returns on every left
			// release while such an action is armed, so input, the restore check, the idle timer
			// and the music skip that frame, and the action stays armed.
			Vector2 mapPos = Map.TouchPosToMap((Vector2) Input.mousePosition);
			
			DEObject o = world.GetObjectAtPosition(mapPos);
			if(o != null)
			{
				if(o as DEObject_Structure != null)
				{
					DEObjectData msg = new DEObjectData();
					msg.SetString("id", action);
					msg.SetInt("objectId", o.id);
					sendMessageFunc(msg, false);
				}
			}
			return;
		}
		
		//---- Check 'actions' ---------------------------------------------
		if(Input.GetMouseButtonUp(0) && action != null)
		{
			//---- Remove, collect, destroy ---------------------------------------------
			Vector2 mapPos = Map.TouchPosToMap((Vector2) Input.mousePosition);
			// These actions stay armed after a click, so each later left release repeats them
			// until a right release clears action.
			if(action == "remove" || action == "collect" || action == "destroy")
			{
				
				DEObject o = world.GetObjectAtPosition(mapPos);
				if(o != null)
				{
					//send server request
					DEObjectData msg = new DEObjectData();
					msg.SetString("id", action);
					msg.SetInt("objectId", o.id);
					sendMessageFunc(msg, false);
				}
			}
			//---- Build a structure ---------------------------------------------
			else if(action == "build")
			{
				//send server request
				DEObjectData msg = new DEObjectData();
				// A build is sent as "create" at the click's map position without checking what
				// lies under it.
				msg.SetString("id", "create");
				msg.SetString("objectTypeId", objectTypeId);
				msg.SetVector2("pos", mapPos);
				
				if(objectTypeId == "removable")
				{
					// Random.Range with ints excludes the upper bound, so the level is between 0
					// and 3.
					msg.SetInt("level", UnityEngine.Random.Range(0, 4));
				}
				
				sendMessageFunc(msg, false);
			}
			//---- Train units ---------------------------------------------
			else if(action == "train")
			{
				DEObject o = world.GetObjectAtPosition(mapPos);
				if(o != null)
				{
					DEObjectData msg = new DEObjectData();
					msg.SetString("id", "train");
					msg.SetInt("objectId", o.id);
					msg.SetString("objectTypeId", objectTypeId);
					
					sendMessageFunc(msg, false);
				}
			}
			//---- Output info ---------------------------------------------
			else if(action == "info")
			{
				DEObject o = world.GetObjectAtPosition(mapPos);
				if(o != null)
				{
					DEDebug.Log(o.ToString());
				}
			}
		}
		
		
		
		
		//---------------------
		
		UpdateInput();
		
		
		// Counts only frames that reach this point, so frames on the missions screen or in a
		// forced-action return delay the check.
		if(cycleCount == 300)
		{
			Update_CheckRestoreStructures();
		}
		
		
		cycleCount ++;
		
		CheckEscapeKeyPressed();
		
		Update_RestartGame();
	
		//----------------------
		FBManager.Update();
		
		//-----
		DEChatClientManager.Update();

		//-----
		if(UIGroupState.allowObjectivesNotification && world != null)
		{
			world.objectives.UpdateDisplayObjectiveCompleteNotification(world);
		}

		// Re-enables what OnActivate disabled. This is set again on every frame that gets this
		// far.
		UserMessages.enabled = true;
		AudioManager.enabled = true;
		
		
		TrackLevelUp();
		
		
		UpdatePartyMusic();
	}
	
	/// <summary>
	/// Set only by the field initializer, so it is not reset between activations.
	/// </summary>
	int UpdatePartyMusic_updateCount = 0;
	
	private void UpdatePartyMusic()
	{
		// Checks on every 33rd call (counts 0, 33, 66 and so on), and not while music is fading
		// out or the world is in battle mode.
		if(UpdatePartyMusic_updateCount++ % 33 == 0)
		{ 
			if(!AudioManager.FindGroup("music").HasFadingOutChannels() && world != null && !world.battleMode)
			{
				// Party music plays only when the first selected or moving structure is a
				// DEObject_UnitStorage reporting a party. Otherwise home music is requested again.
				bool isThereAPartyGoingOn = Input_StructureMovement.GetSelectedOrMovingStructures().Count > 0 && Input_StructureMovement.GetSelectedOrMovingStructures()[0] is DEObject_UnitStorage && (Input_StructureMovement.GetSelectedOrMovingStructures()[0] as DEObject_UnitStorage).isThereAPartyGoingOn;
				
				if(isThereAPartyGoingOn)
				{
					AudioManager.Play("music_party");
				}
				else
				{
					AudioManager.Play("music_home");
				}
				
			}
		}
	}
	
	private void TrackLevelUp()
	{
		DEObject_Mansion mansion = world.RetrieveFirst<DEObject_Mansion>();
	
		// Logs any Mansion level that differs from the stored one, including a lower level after a
		// downgrade, and stores it so the same level is not logged twice.
		if(mansion != null && mansion.level != PlayerPrefs.GetInt ("lastRecordedLevelUp", -1))
		{
			Analytics.TrackLevelUp(mansion.level);
			PlayerPrefs.SetInt("lastRecordedLevelUp", mansion.level);
		}
	}
	
	private void Update_RestartGame()
	{
		//---
		
		if(Input.touchCount > 0 || Input.GetMouseButton(0))
		{
			// A touch or a held left button counts as input.
			lastInputTime = DateTime.Now;
		}
		
		//last game screen was any than boot
		if(!UIGroupState.willRestart && Game.currentScreenId != GameScreenId.Boot)
		{
			// Fires once idle time exceeds the setting plus 0.1 minute (6 seconds); with a setting
			// of 10 it fires after more than 10.1 minutes. willRestart stops it from firing again.
			if( (DateTime.Now.Subtract(lastInputTime).TotalMinutes) > (DE.settings.clientTimeoutAndReloadMessageMinutes + 0.1f))
			{
				//block further actions
				UIGroupState.willRestart = true;
				
				// Both popup buttons use this delegate and reboot the game.
				UIButtonClickHandler_Delegate.OnClickHandlerDelegate onClickReload = () => {GameScreen_Boot.GoTo();};
				
				//close all windows
				
				List<UIHandler_PopUpCloser> handlers = Game.uiDrawCall.FindHandlers<UIHandler_PopUpCloser>(true);
				
				for(int i=0; handlers != null && i<handlers.Count; i++)
				{
					handlers[i].StartClosingAnimation(true);
				}
				
				PopupWindows.DisplayConfirmPopUp(Priralin.UIText.Get("info"), Priralin.UIText.Get("are_you_still_there"), onClickReload, 60, 60, "reload", onClickReload, true, true);
				
				Game.serverConnection.enabled = false; //stop sending messages, no need
			}
		}
	}
	
	//---------------------------------------------------------------------------
	private void Update_CheckRestoreStructures()
	{
		if(world == null) return;
		
		bool restoredAtLeastOneStructure = false;
		//auto restore structures
		for(int i = 0; i < world.ObjectCount(); ++i)
		{
			DEObject_Structure structure = world.GetObjectByIndex(i) as DEObject_Structure;
			// Starts local recovery for each structure, except traps, whose hitPoints differ from
			// CalcMaxHitPoints.
			if(structure != null && structure.hitPoints != structure.CalcMaxHitPoints() && (structure as DEObject_Trap) == null)
			{
				structure.StartRecoveringHitpoints();
				restoredAtLeastOneStructure = true;
			}
		}
		
		if(restoredAtLeastOneStructure)
		{
			// A single restoreAllStructs message covers every restored structure. It is queued
			// directly, without going through world.ProcessMessage.
			DEObjectData msg = new DEObjectData();
			msg.SetString("id", "restoreAllStructs");
			AddMessageToQueue(msg);
		}
	}
	
	//---------------------------------------------------------------------------
	private void UpdateInput()
	{
		// While structures are moving, movement input takes priority over collect bubbles and the
		// UI interaction checks unless a full-screen UI is open. Map navigation updates only when
		// the movement update returns true.
		if(Input_StructureMovement.GetMovingStructures().Count > 0 && !UIGroupState.fullScreenUIOpen)
		{
			//update structure movement
			if(Input_StructureMovement.Update())
			{
				//update navigation
				Input_MapNavigation.Update();
			}
		}
		else if(!UIHandler_AnyInteraction.check && !UIGroupState.fullScreenUIOpen && Game.uiCurrentInteractionPriority <= 0)
		{
			// A tap handled by a collect bubble ends input handling for this frame, so it cannot
			// also select or move a structure.
			if(RenderObject_CollectBubble.ProcessInput())
			{
				return;
			}
			
			//update structure movement
			if(Input_StructureMovement.Update())
			{
				//update navigation
				Input_MapNavigation.Update();
			}
		}
	}

	//---------------------------------------------------------------------------
	public bool SendMessage(DEObjectData message)
	{
		// The public one-argument form never flushes the queue.
		return SendMessage(message, false);
	}

	private bool SendMessage(DEObjectData message, bool flushQueue)
	{
		// The message is applied to the local world first, and one the world rejects is never
		// queued. If the queue refuses it, false is returned even though the world has already
		// processed it.
		if(world.ProcessMessage(message))
		{
			if(!AddMessageToQueue(message))
			{
				return false; //cancel the message
			}
			// true pushes the queue to the server right away; every caller here passes false.
			if(flushQueue) messageQueue.Flush();
				
			return true;
		}
		
		return false;
	}
	
	
	public override bool CanBuildMoreOf(DEObject_Structure structure)
	{
		// A null structure is treated as not buildable.
		if(structure == null) return false;
		
		// Points the structure at this screen's world so its quantity limit is counted against it,
		// then restores the previous world.
		DEGameState oldWorld = structure.world;
		structure.world = world;
		bool result = !structure.HasMaxQuantityBeenReached();
		structure.world = oldWorld;
		
		return result;
	}
}
