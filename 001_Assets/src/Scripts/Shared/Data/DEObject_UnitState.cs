public static class DEObject_UnitState
{
	public const int Death = StateId.Dead, Victory = StateId.Victorious, Defeat = StateId.Defeated, Retreat = StateId.Retreat;
	public const int Embark = StateId.Jailed, Busy = StateId.JailedMove;
}
