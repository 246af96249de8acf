/*
 * Defines a grenade-throwing ranged character: the constructor registers its state set and starts
 * it in Idle, and firing comes from the grenade base class. Idle searches with the
 * structure-favoring finder; the sheltered idle state picks the closest enemy unit.
 */
using UnityEngine;

public class DEObject_Unit_Grenadier : DEObject_Unit_RangeAttack_Grenade
{
	public DEObject_Unit_Grenadier()
	{
		_isRangedAttackUnit = true;

		stateMachine.RegisterState(new UnitState_Pursue_Distance(this), UnitState_Pursue_Distance.UnitStateId);
		// The formation state is filed under the attack-approach id with its flag false, so
		// switching to that id runs the formation behavior; the DemExp soldier mode passes true
		// here.
		stateMachine.RegisterState(new UnitState_DistanceAttackFormation(this, false), UnitState_AttackApproach.UnitStateId);
		stateMachine.RegisterState(new UnitState_Attack_Distance(this), UnitState_Attack_Distance.UnitStateId);
		stateMachine.RegisterState(new UnitState_IdleMove(this), UnitState_IdleMove.UnitStateId);
		stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_FavorStructure), UnitState_Idle.UnitStateId);
		stateMachine.RegisterState(new UnitState_IdleWithDelay(this), UnitState_IdleWithDelay.UnitStateId);
		stateMachine.RegisterState(new UnitState_Die(this), UnitState_Die.UnitStateId);
		stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_ClosestEnemyUnit), UnitState_IdleSheltered.UnitStateId);

		stateMachine.RegisterState(new UnitState_Defeated(this), UnitState_Defeated.UnitStateId);
		stateMachine.RegisterState(new UnitState_Victorious(this), UnitState_Victorious.UnitStateId);
		stateMachine.RegisterState(new UnitState_Retreat(this), UnitState_Retreat.UnitStateId);
		stateMachine.RegisterState(new UnitState_RetreatAttack(this), UnitState_RetreatAttack.UnitStateId);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), UnitState_RetreatPursue.UnitStateId);
		stateMachine.RegisterState(new UnitState_Knockback(this), UnitState_Knockback.UnitStateId);
		stateMachine.RegisterState(new UnitState_Jailed(this), UnitState_Jailed.UnitStateId);
		stateMachine.RegisterState(new UnitState_JailedMove(this), UnitState_JailedMove.UnitStateId);
		SetState(UnitState_Idle.UnitStateId);
	}

	public override string objectTypeId{ get { return "grenadier"; } }

	public override string spreadsheetName { get { return "Unit_Grenadier"; } }
}
