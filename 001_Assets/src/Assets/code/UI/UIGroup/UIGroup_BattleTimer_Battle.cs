/*
 * Feeds the base timer from the battle screen: a red seconds countdown until the battle starts,
 * then white remaining time derived from the current cycle.
 */
using Priralin;

public class UIGroup_BattleTimer_Battle : UIGroup_BattleTimer
{
    private GameScreen_Town_Battle_Attack battleScreen;

    public UIGroup_BattleTimer_Battle(GameScreen_Town_Battle_Attack battleScreen)
    {
        this.battleScreen = battleScreen;
    }

    public override bool ShouldBeVisible() { return !UIGroupState.hasBattleEnded; }

    public override string GetTimerText()
    {
        if (battleScreen.HasBattleStarted())
        {
            return DEBattleSimulator.CyclesElapsedToTimeRemainingString(battleScreen.currentCycle);
        }
        else
        {
            // The countdown is truncated and zero-padded, e.g. 7.8 seconds gives "00:07" and 12.3
            // gives "00:12".
            int seconds = (int)battleScreen.timeToStartBattle;
            return "00:" + (seconds >= 10 ? seconds.ToString() : "0" + seconds.ToString());
        }
    }

    public override string GetTimerColor()
    {
        if (battleScreen.HasBattleStarted())
        {
            return "255,255,255,255";
        }
        else
        {
            return "255,10,10,255";
        }
    }
}
