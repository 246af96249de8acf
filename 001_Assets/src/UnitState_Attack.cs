/// <summary>
/// Abstract base for attack states; it counts the cycles spent hitting a wall and sends the unit
/// back to Idle once that count passes 60.
/// </summary>
public abstract class UnitState_Attack : UnitState
{
    public const int UnitStateId = StateId.Attack;
    protected int breakFromWallAttackCycles;

    public UnitState_Attack(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(int previousState)
    {
        base.OnStart(previousState);
        breakFromWallAttackCycles = 0;
    }

    protected void UpdateBreakFromWallAttack()
    {
        if (owner.targetObject is DEObject_Wall)
        {
            breakFromWallAttackCycles++;
            // Waiting for the last animation frame lets the current swing finish before leaving;
            // OnStart resets the counter each time the state is entered.
            if (breakFromWallAttackCycles > 60 && owner.animPlayer.GetCurrentFrameNumber() == owner.animPlayer.GetCurrentAnimTotalFrames() - 1)
            {
                SetState(StateId.Idle);
            }
        }
    }
}
