/*
 * Defines a healer character that targets wounded allies rather than enemies. Its state set
 * replaces attack states with medic pursue and heal states. Both idle states get
 * FindTargetFunc_ClosestWoundedUnit, and Idle is also given FindTargetFunc_ClosestSameTeamUnit.
 * Both finders search only in battle mode and return null otherwise.
 */
using UnityEngine;

public class DEObject_Unit_Medic : DEObject_Unit_Character
{
	public DEObject_Unit_Medic()
	{
		stateMachine.RegisterState(new UnitState_Pursue_Medic(this), UnitState_Pursue_Medic.UnitStateId);
		stateMachine.RegisterState(new UnitState_Medic_Heal(this), UnitState_Medic_Heal.UnitStateId);
		stateMachine.RegisterState(new UnitState_IdleMove(this), UnitState_IdleMove.UnitStateId);
		stateMachine.RegisterState(new UnitState_Die(this), UnitState_Die.UnitStateId);
		stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTargetFunc_ClosestWoundedUnit), UnitState_IdleSheltered.UnitStateId);
		stateMachine.RegisterState(new UnitState_Idle(this, FindTargetFunc_ClosestWoundedUnit, FindTargetFunc_ClosestSameTeamUnit), UnitState_Idle.UnitStateId);
		stateMachine.RegisterState(new UnitState_IdleWithDelay(this), UnitState_IdleWithDelay.UnitStateId);
		stateMachine.RegisterState(new UnitState_Defeated(this), UnitState_Defeated.UnitStateId);
		stateMachine.RegisterState(new UnitState_Victorious(this), UnitState_Victorious.UnitStateId);
		stateMachine.RegisterState(new UnitState_Retreat(this), UnitState_Retreat.UnitStateId);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), UnitState_RetreatPursue.UnitStateId);
		stateMachine.RegisterState(new UnitState_Knockback(this), UnitState_Knockback.UnitStateId);
		stateMachine.RegisterState(new UnitState_Jailed(this), UnitState_Jailed.UnitStateId);
		stateMachine.RegisterState(new UnitState_JailedMove(this), UnitState_JailedMove.UnitStateId);
		SetState(UnitState_Idle.UnitStateId);
	}

	public override string objectTypeId{ get { return "medic"; } }

	public override string spreadsheetName { get { return "Unit_Medic"; } }

	public DEObject FindTargetFunc_ClosestWoundedUnit()
	{
		// Matches another living unit on the same side that is below full health and is not a
		// vehicle; the medic itself is excluded.
		if (world.battleMode) {
			DEObject wounded = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(position2D, 
				delegate(DEObject o) {
					DEObject_Unit unit = o as DEObject_Unit;
					return unit != null && unit != this && unit.friendly == friendly && 
						unit.hitPoints > 0 && !unit.IsHealthFull () && !(unit is DEObject_Vehicle);
				});
			return wounded;
		} else {
			return null;
		}
	}

	public DEObject FindTargetFunc_ClosestSameTeamUnit()
	{
		// Requires the same side, positive hit points and a different unit, and rules out vehicles
		// and every medic, so the result is never another medic even when it is at full health.
		if (world.battleMode) {
			DEObject unit = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(position2D, 
				delegate(DEObject o) {
					DEObject_Unit otherUnit = o as DEObject_Unit;
					return otherUnit != null && otherUnit != this && otherUnit.friendly == friendly && 
						otherUnit.hitPoints > 0 && !(otherUnit is DEObject_Unit_Medic)
					&& !(otherUnit is DEObject_Vehicle);
				});
			return unit;
		} else {
			return null;
		}
	}
}
