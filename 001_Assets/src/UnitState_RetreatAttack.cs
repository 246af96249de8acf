using UnityEngine;

/// <summary>
/// Shoots during a retreat using the distance-attack logic. It returns to kRetreat after one second
/// plus half of random.next, but only when the animation is at frame 0. Its SetState turns idle
/// requests into kRetreat and passes kReset through. Any other state, including the kRetreat from
/// its own Update, is logged as a warning and then passed on unchanged.
/// </summary>
public class UnitState_RetreatAttack : UnitState_Attack_Distance
{
	public const int UnitStateId = StateId.Retreat_Attack;
	float timer;

	public UnitState_RetreatAttack(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		timer = 1f + 0.5f * owner.world.random.next;
	}

	public override void Update()
	{
		base.Update();
		timer -= Time.deltaTime;
		if (timer <= 0 && owner.animPlayer.GetCurrentFrameNumber() == 0)
		{
			SetState(UnitStates.kRetreat);
		}
	}

	protected override bool SetState(int stateId)
    {
        if (stateId == UnitStates.kIdle)
        {
            return base.SetState(UnitStates.kRetreat);
        }

        if (stateId == UnitStates.kReset)
        {
            return base.SetState(UnitStates.kReset);
        }

        DEDebug.LogWarning("We don't know how to handle this state with UnitState_RetreatAttack: " + stateId);
		return base.SetState(stateId);
	}
}
