using UnityEngine;

public static class BattleLog
{
	static DEBattleSummaryList battleLog = null;
    const int maxRecordedInstantAttackIds = 20;
    const string iaPrefix = "shownInstantAttack_";
	
	static BattleLog()
	{
	}
	
	public static DEBattleSummaryList Get() 
	{
		return battleLog;
	}
	
	public static void ReceiveBattleLog(DEObjectData data)
	{
		// The first log received becomes the stored log as is; later ones are merged entry by
		// entry, so entries already held are kept.
		DEBattleSummaryList delta = DEBattleSummaryList.FromData(data);
		if(battleLog != null)
		{
			// Merge the log sent from the server with the current contents of BattleLog. This is done 
			//  as both the server and client may need to append new battle notifications to the battle log
			//  within the short duration it takes between the start of them attacking and the client changing 
			//  from Town or Bazaar to Battle. If the server returns the battle log when PostBattle() is called
			//  it will prevent this final battle notification record from being lost as the user returns to 
			//  town or bazaar from battle.
			for(int i = 0; i < delta.count; i++)
			{
				battleLog.InsertOrdered(delta.GetAt(i));	
			}
		}
		else
		{
			battleLog = delta;	
		}
        
        // The instant-attack popup is only raised while the home town screen is showing.
        if (Game.currentScreen is GameScreen_Town_Home)
        {
            CheckInstantAttack();
        }
    }

    static void CheckInstantAttack()
    {
        if (battleLog != null)
        {
            for (int i = 0; i < battleLog.count; i++)
            {
                int battleId = battleLog.GetAt(i).id;
                // Minutes since the battle's last command, on server time. For example, a command
                // 90 seconds ago gives 1.5, which passes the test below.
                double diff = DE.serverNow.Subtract(battleLog.GetAt(i).lastCommandTime).TotalMinutes;
                // A battle qualifies when someone other than the saved home town attacked, its
                // last command was under two minutes ago, and it has not been shown before.
                if (battleLog.GetAt(i).attackerId != PlayerPrefs.GetInt("HomeTownID", -1) &&
                    diff > 0f && diff < 2 && !HasIntantAttackBeenPlayed(battleId)) 
                {
                    var attackPopUp = PopupWindows.DisplayBeingAttackedPopUp(battleLog.GetAt(i).attackerName, battleLog.GetAt(i).id, delegate()
                    {
                        GameScreen_Town_Battle_Replay.GoTo_InstantAttack(battleId);
                    });

                    var popUpTime = DE.serverNow;

                    // If the popup is still up 3 seconds of server time after it opened, it closes
                    // itself and starts the replay.
                    attackPopUp.AddHandler(new UIControlHandler_Delegate((c) => {
                        if ( DE.serverNow.Subtract(popUpTime).TotalSeconds > 3 ) {
                            attackPopUp.RemoveFromTree();
                            GameScreen_Town_Battle_Replay.GoTo_InstantAttack(battleId);
                            return false;
                        }
                        return true;
                    }, null, null) );

                    attackPopUp.MakeInfoUnique().zOffset += 0.5f;
                    AudioManager.Play("music_instant_attacked");

                    RecordInstantAttackShown(battleId);

                    // At most one popup is raised per call.
                    break;
                }
            }
        }
    }

    static bool HasIntantAttackBeenPlayed(int battleId)
    {
        for ( int i = 0; i < maxRecordedInstantAttackIds; i++ )
        {
            if ( PlayerPrefs.GetInt( iaPrefix + i, -1 ) == battleId )
            {
                return true;
            }
        }

        return false;
    }

    static void RecordInstantAttackShown(int battleId)
    {
        // Shifts every stored id up one slot so that slot 0 is free for the newest id.
        for ( int i = 50; i >= 0; i-- )
        {
            if ( PlayerPrefs.HasKey( iaPrefix + (i-1) ) )
            {
                PlayerPrefs.SetInt( iaPrefix + i, PlayerPrefs.GetInt( iaPrefix + (i-1) ) );
            }
        }

        PlayerPrefs.SetInt( iaPrefix + 0, battleId );
    }
};
