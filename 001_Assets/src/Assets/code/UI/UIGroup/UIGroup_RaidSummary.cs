/*
 * ShouldBeVisible and IsVisible both return false, and all the work happens in Update. Each frame
 * it turns the destroyed-structure percentage into stars and announces each new star level. Once
 * the battle has ended, it plays the result music, closes any open pop-up and announces a win. It
 * then opens the raid-ended window with the final summary.
 */
using Priralin;
using UnityEngine;

/// <summary>
/// Group responsible for drawing the end battle summary with skulls, damage percentages and loot
/// </summary>
public class UIGroup_RaidSummary : UIGroup
{
    float timer = 0.0f;

    int lastAwardedMessages;
    
    UIControl_Container container;

    public override bool ShouldBeVisible()
    {
        return false;
    }

    public override bool IsVisible()
    {
        return false;
    }

    public override void Shutdown()
    {
    }
    
    /// <summary>
    /// Fetched from the world on first use and cached, so the final summary is computed once per
    /// group.
    /// </summary>
    DEBattleSummary _battleSummary;
    DEBattleSummary battleSummary
    {
        get
        {
            if (_battleSummary == null)
            {
                GameScreen_Town_Battle_Attack attackScreen = UIGroup.GetCurrentScreen<GameScreen_Town_Battle_Attack>();
                _battleSummary = attackScreen.world.GetFinalBattleSummary(attackScreen.attackerWorld, attackScreen.battleId, attackScreen.minSkulls, attackScreen.maxSkulls);
            }
            return _battleSummary;
        }
    }

    public override void Update()
    {
        base.Update();

        GameScreen_Town_Battle_Attack attackScreen = UIGroup.GetCurrentScreen<GameScreen_Town_Battle_Attack>();
        float percentageDestroyed = attackScreen.world.CalcPercentageOfDestroyedStructures();
        int starsAwarded = DEBattleSummary.StarsAwarded(percentageDestroyed);

        // lastAwardedMessages holds the highest star count already announced, so each message
        // plays once. A jump from 0 to 2 stars in one frame plays only the 2-star message.
        if (starsAwarded > lastAwardedMessages)
        {
            lastAwardedMessages = starsAwarded;

            switch (lastAwardedMessages)
            {
                case 1:
                    AudioManager.Play("text_whoosh_small");
                    UIHandler_ScrollingMessage.CreateMessage(UIText.Get("battle_message_good"), Color.yellow);
                    break;

                case 2:
                    AudioManager.Play("text_whoosh_big");
                    UIHandler_ScrollingMessage.CreateMessage(UIText.Get("battle_message_excellent"), Color.yellow);
                    break;
            }
        }

        if (UIGroupState.hasBattleEnded)
        {
            // timer is still zero only on the first frame after the battle ends, so the music,
            // pop-up closing and victory message run once.
            if (timer <= 0.0f)
            {
                AudioManager.Play(battleSummary.attackerWon ? "music_raid_victory_stinger_loop" : "music_raid_loss_stinger");

                UIControl_Container popUpWindow = Game.uiDrawCall.FindControl<UIControl_Container> ("popUpWindow", true);
                if (popUpWindow != null)
                    popUpWindow.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation (true);
                
                if (battleSummary.attackerWon)
                {
                    AudioManager.Play ("text_whoosh_big");
                    UIHandler_ScrollingMessage.CreateMessage(UIText.Get(battleSummary.percentageDestroyed == 1.0f ? "battle_message_total_destruction" : "battle_message_victory"), Color.yellow);
                }
            }

            timer += Time.unscaledDeltaTime;

            if (container == null)
            {
                // A loss opens the summary window at once, while a win waits until more than 3.5
                // seconds of unscaled time have passed since the end.
                if (battleSummary.attackerWon == false || timer > 3.5f)
                {
                    container = UISystem.CreateControl<UIControl_Container>("popUpWindow_RaidEnded");
                    container.FindHandler<UIHandler_RaidEnded>().battleSummary = battleSummary;
                    Game.uiDrawCall.Add(container);
                }
            }
        }
    }
}
