public static class DEUnitState
{
	public const int Jail = StateId.Jailed, Bail = StateId.JailedMove, Exit = StateId.Retreat_Pursue, Replenish = StateId.IdleMove;
	public const int PursueVehicle = StateId.Pursue_Position, PursuePosition = StateId.Deploy;
}
