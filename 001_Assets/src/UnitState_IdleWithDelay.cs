/// <summary>
/// Plays the idle animation for a random number of updates, then moves to Idle; Dead takes priority
/// when hit points run out.
/// </summary>
public class UnitState_IdleWithDelay : UnitState
{
    public const int UnitStateId = StateId.Idle_WithDelay;
    private float updateCount;

	public UnitState_IdleWithDelay(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		owner.animPlayer.SetAnim("idle");
		updateCount = 0f;
	}

	public override void Update()
	{
		if (owner.hitPoints <= 0f)
		{
			SetState(StateId.Dead);
			return;
		}
		updateCount += 1f;
		// The limit is drawn again on each update, from 60 to 179, so the switch comes somewhere
		// between update 61 and update 180.
		if (updateCount > (float)(60u + owner.world.random.nextUint % 120u))
		{
			SetState(StateId.Idle);
		}
	}
}
