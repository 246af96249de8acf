/// <summary>
/// Holds only a state id, shared with the Attack state.
/// </summary>
public static class UnitState_AttackApproach
{
	public const int UnitStateId = StateId.Attack;
}
