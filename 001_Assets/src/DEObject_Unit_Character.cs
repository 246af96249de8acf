/// <summary>
/// Character base whose units cannot be targeted and ignore hits while in either jailed state.
/// isJailed checks the current state id against the two jailed state ids.
/// </summary>
public abstract class DEObject_Unit_Character : DEObject_Unit
{
	public const int STATE_PRISONER = StateId.Jailed, STATE_FREE = StateId.JailedMove;
	protected DEObject_Unit_Character ()
	{
	}

	public bool isJailed{
		get{ return stateMachine.currentStateId == UnitState_Jailed.UnitStateId || stateMachine.currentStateId == UnitState_JailedMove.UnitStateId; }
	}

	public override bool isTargetable {
		get {
			return !isJailed;
		}
	}

	public override void TakeHit (float points, UnityEngine.Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect)
	{
		if (!isJailed) {
			base.TakeHit (points, hitDirection, attacker, createTakeHitEffect);
		}
	}
}
