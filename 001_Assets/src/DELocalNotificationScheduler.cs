/*
 * Rebuilds the game's whole set of local notifications from one game state. It cancels everything,
 * then schedules notifications for each upgrading structure, each researching prison, the end of
 * unit training and a set of fixed return reminders. The training end time is not read from the
 * state directly. It is found by simulating copies of the state at later times, with rendering,
 * audio and user messages switched off while the search runs. Nothing happens when the state is
 * null or holds no cannon object.
 */
using UnityEngine;
using System;
using Priralin;

public static class DELocalNotificationScheduler {
	
		
	public static void RescheduleNotifications (DEGameState gameState){
		// When this returns early, notifications already scheduled stay as they are, because
		// CancelAll has not run yet.
		if(gameState == null || gameState.RetrieveFirst<DEObject_Cannon>() == null){
			return;
		}

		DEDebug.Log("Scheduling notifications");

		// Cancelling first means an object that is no longer upgrading or researching loses its
		// old notification, because only active ones are scheduled again below.
		LocalNotifications.CancelAll ();
		
		int objectCount = gameState.ObjectCount();
		for(int i = 0; i < objectCount; ++i){
			var o = gameState.GetObjectByIndex(i);
			// Removable structures are skipped even when they are structures.
			if( ( o is DEObject_Structure ) && !(o is DEObject_Removable) ){
				Do_Structure(o as DEObject_Structure);
			}
			if( o is DEObject_Prison ){
				Do_Prison(o as DEObject_Prison);
			}
		}

		ScheduleTrainingCompleteNotifications(gameState);
		ScheduleReturnNotifications(gameState);
	}

	static void Do_Structure(DEObject_Structure structure) {
		// Structure upgrade complete:
		if(structure.upgrading){
			string msg;
			// Level 0 means first construction and gets a message without a level. Higher levels
			// name the level that is finishing.
			if(structure.level == 0){
				msg = Priralin.UIText.Get("construction_complete", structure.spreadsheet.niceName);
			}else{
				msg = Priralin.UIText.Get("upgrade_complete", structure.spreadsheet.niceName, structure.level.ToString());
			}
			DateTime fireTime = DateTime.Now.Add(structure.timeLeftToUpgrade);

			// The structure's id is part of the notification id, so each upgrading structure gets
			// its own entry.
			LocalNotifications.Schedule("structure_id_"+structure.id, fireTime, msg, Game.gameName, Game.gameName+" update");
		}
	}
	

	static void Do_Prison(DEObject_Prison prison) {
		// Research complete:
		if(prison.researching){
			string msg = Priralin.UIText.Get("research_complete");
			DateTime fireTime = DateTime.Now.Add(prison.researchTimeLeft);
			
			LocalNotifications.Schedule("research_complete", fireTime, msg, Game.gameName, Game.gameName+" update");
		}
	}

	static void ScheduleTrainingCompleteNotifications(DEGameState gameState) {
		// When nothing is training, the costly simulation below is skipped.
		if(IsTrainingComplete(gameState)){
			return;
		}

		// The three flags are saved here and restored at the end, so the simulated updates don't
		// draw, play sound or show messages.
		bool renderEnabled = RenderObjectManager.enabled;
		bool audioEnabled = AudioManager.enabled;
		bool userMessagesEnabled = UserMessages.enabled;
		
		RenderObjectManager.enabled = false;
		AudioManager.enabled = false;
		UserMessages.enabled = false;

		DateTime simulationStartTime = DateTime.Now;

		// Binary search for training complete.
		// Max search time is 4 hours.
		TimeSpan hiSearchTime = new TimeSpan(4,0,0);
		TimeSpan lowSearchTime = new TimeSpan(0);
		TimeSpan midSearchTime;
		DEGameState label;
		do{
			// Each step clones the state through ToData/FromData, so the real state is never
			// advanced. The clone's clock is forced to server time plus the midpoint and updated.
			// If training is done the upper bound moves down, otherwise the lower bound moves up.
			// From 4 h (14400 s) the gap halves 8 times, to 56.25 s, before it falls to 60 s or
			// less, so there are 8 simulations.
			midSearchTime = new TimeSpan(lowSearchTime.Ticks + (hiSearchTime.Ticks-lowSearchTime.Ticks)/2);
			
			label = DEGameState.FromData( gameState.ToData() );
			label.forceTime = true;
			label.forcedTime = DE.serverNow.Add(midSearchTime);
			label.Update();

			if( IsTrainingComplete(label) ){
				hiSearchTime = midSearchTime;
			}else{
				lowSearchTime = midSearchTime;
			}
		}
		while( hiSearchTime.Subtract(lowSearchTime).TotalSeconds > 60d );

		// hiSearchTime is the earliest tested offset at which training was done. If training never
		// finished in the search, it stays at the 4 h cap.
		LocalNotifications.Schedule("units_ready", DateTime.Now.Add(hiSearchTime), Priralin.UIText.Get("units_ready"), Game.gameName, Game.gameName+" update");


		DEDebug.Log("Simulation time "+DateTime.Now.Subtract(simulationStartTime).ToString());

		UserMessages.enabled = userMessagesEnabled;
		RenderObjectManager.enabled = renderEnabled;
		AudioManager.enabled = audioEnabled;
	}

	static bool IsTrainingComplete(DEGameState gameState){
		DEObject_UnitProducer[] trainingPlaces = gameState.GetObjects<DEObject_UnitProducer>(null);
		// A state with no unit producers counts as complete. Null entries in the array are
		// skipped.
		if(trainingPlaces == null || trainingPlaces.Length == 0){
			return true;
		}
		for(int i=0; i < trainingPlaces.Length; ++i){
			if( trainingPlaces[i] != null && !trainingPlaces[i].IsTrainingComplete() ){
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Four reminders at fixed offsets from now: 10 minutes, 24 h, 48 h and 168 h. The first two
	/// use the same day-1 text.
	/// </summary>
	static void ScheduleReturnNotifications(DEGameState gameState) {
		// It's been 10 minutes since you left the game ... we've missed you ?!
		LocalNotifications.Schedule("reminder_0", DateTime.Now.Add(new TimeSpan(0,10,0)), Priralin.UIText.Get("notification_return_day1", gameState.playerName), Game.gameName, Game.gameName+" update");
		
		// when a day goes by, notify every day.
		LocalNotifications.Schedule("reminder_1", DateTime.Now.Add(new TimeSpan(24,0,0)), Priralin.UIText.Get("notification_return_day1", gameState.playerName), Game.gameName, Game.gameName+" update");
		LocalNotifications.Schedule("reminder_2", DateTime.Now.Add(new TimeSpan(48,0,0)), Priralin.UIText.Get("notification_return_day2", gameState.playerName), Game.gameName, Game.gameName+" update");
		LocalNotifications.Schedule("reminder_3", DateTime.Now.Add(new TimeSpan(168,0,0)), Priralin.UIText.Get("notification_return_day7", gameState.playerName), Game.gameName, Game.gameName+" update");
	}
}
