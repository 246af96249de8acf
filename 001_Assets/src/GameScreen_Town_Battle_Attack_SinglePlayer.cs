using UnityEngine;

/// <summary>
/// Offline attack on a single-player level. It reuses the online attack screen with the world
/// loaded by "new_battle_singleplayer".
/// </summary>
public class GameScreen_Town_Battle_Attack_SinglePlayer : GameScreen_Town_Battle_Attack
{
	/// <summary>
	/// Stays -1 until SinglePlayerAttack runs. OnActivate indexes the level info with it, so it
	/// must be set before this screen activates.
	/// </summary>
	public static int levelId = -1;
	
	public static void SinglePlayerAttack(int levelId)
	{
		DEServerRequest singlePlayerRequest = new DEServerRequest();
		singlePlayerRequest.SetString("action","new_battle_singleplayer");
		singlePlayerRequest.SetInt("levelId",levelId);
		
		displayNextButton = false;  // Note: We don't want to show the next button for offline battles!
		GameScreen_Town_Battle_Attack_SinglePlayer.levelId = levelId;
		
		GameScreen_Load.Go(GameScreenId.Town_BattleSinglePlayer,singlePlayerRequest);
	}
	
	
	public override void OnActivate ()
	{
		// This is an attack screen!
		DEObjectData targetWorld = GameScreen_Load.loadedData.GetData("targetWorld");
		// Cleared in the loaded data before base.OnActivate reads it. Update sets world.battleMode
		// back to true every frame.
		targetWorld.SetBool("battleMode",false);	// But it's offline! SO we cheat and tweak the data a little
		GameScreen_Load.loadedData.SetData("targetWorld",targetWorld);
		
		base.OnActivate();
		
		messageQueue = null;
		
		DESinglePlayerLevelInfo levelInfo = Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[levelId];
		int availableCash, availableLifeForce, unusedStorage;
		world.CalcTotalCurrencyAvailableForLoot(DECurrencyType.Currency0, out availableCash, out unusedStorage);
		world.CalcTotalCurrencyAvailableForLoot(DECurrencyType.LifeForce, out availableLifeForce, out unusedStorage);
		// Remove currency until we have 'left' amounts left
		DeductCurrencyIncludingStorages(world, DECurrencyType.Currency0, (availableCash - levelInfo.currency0Left));
		DeductCurrencyIncludingStorages(world, DECurrencyType.LifeForce, (availableLifeForce - levelInfo.currency1Left));
		
		UIHandler_TutorialController.AutoInitSinglePlayerMission(world);
		
		uiGroupManager.GetFirst<UIGroup_PlayerInfo_Battle>().singlePlayerLevelTitle = levelId;
		
		Analytics.LogScreen("singlePlayerMission");
		
		// Track funnel event
		Analytics.TrackFunnelEvent("startSinglePlayerLevel", "level" + levelId, null);
	}

	
	/// <summary>
	/// Takes from extractors before storages and passes what one object could not give on to the
	/// next. Stops once the amount is met; zero or negative does nothing.
	/// </summary>
	void DeductCurrencyIncludingStorages(DEGameState gameState, DECurrencyType ct, int amountToDeduct)
	{
		// Deduct from extractors
		for (int i = 0; (amountToDeduct > 0) && (i < gameState.ObjectCount()); ++i)
		{
			DEObjectBase obj = gameState.GetObjectByIndex(i);
			if (obj is DEObject_Extractor && ((obj as DEObject_Extractor).storage.GetCurrencyType() == ct))
			{
				(obj as DEObject_Extractor).UpdateInternalStorage();	// This is some fake freshsnapshot call to make sure the stored amount if valid...
				amountToDeduct -= (obj as DEObject_Extractor).storage.Withdraw(amountToDeduct);
				(obj as DEObject_Extractor).storage.ObtainStartingAmount();	// Restore
			}
		}

		// Deduct from storages
		for (int i = 0; (amountToDeduct > 0) && (i < gameState.ObjectCount()); ++i)
		{
			DEObjectBase obj = gameState.GetObjectByIndex(i);
			if (obj is DEObject_Storage)
			{
				amountToDeduct -= (obj as DEObject_Storage).Withdraw(ct, amountToDeduct);
				(obj as DEObject_Storage).ObtainStartingAmounts();	// Restore
			}
		}
	}
	
	public override void OnDeactivate ()
	{
		// Let the server know that our level was finished
		DEBattleSummary battleSummary = world.GetFinalBattleSummary(attackerWorld,-1,minSkulls,maxSkulls);
		
		// The summary is queued without waiting for a reply, before analytics and
		// base.OnDeactivate.
		DEServerRequest req = new DEServerRequest();
		req.SetString("action","battle_singleplayer_missionsummary");
		req.SetInt("levelId",levelId);
		req.SetData("battleSummary",battleSummary.ToData());
		
		Game.serverConnection.Enqueue(req);
		
		if (battleSummary.attackerWon)
		{
			// Track analytics
			Analytics.LogEvent("singlePlayerVictory","level"+levelId,"victory",levelId);
		}
		else
		{
			// Track analytics
			Analytics.LogEvent("singlePlayerLoss","level"+levelId,"loss",levelId);
		}
		
		base.OnDeactivate ();
	}
	
	public override void Update ()
	{
		base.Update ();
		
		// N.B.: By updating battlemode every update, we allow the "Next Battle" code to easily switch between modes
		world.battleMode = true;
	}
}
