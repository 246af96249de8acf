public static class UnitState_Type
{
	public const int STATE_IDLE = StateId.Idle, STATE_DEAD = StateId.Dead, STATE_ATTACK_MOVE = StateId.Deploy, STATE_RETREAT_AREA = StateId.Retreat_Pursue;
}
