public static class UnitStates
{
	public const int kIdle = StateId.Idle, kAttack = StateId.EffectiveAttack, kPursue = StateId.Pursue, kStopPursue = StateId.IdleMove, kReset = StateId.Dead;
	public const int kRetreat = StateId.Retreat, kRetreatAttack = StateId.Retreat_Attack, kRetreatEmbark = StateId.Retreat_Pursue;
}
