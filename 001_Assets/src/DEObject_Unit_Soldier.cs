/*
 * Defines the soldier, a ranged shooting unit that registers its state objects with the state
 * machine and starts in Idle. Its distance pursue state is the no-shoot-over-walls variant. When
 * idle it picks targets with FindTarget_FavorStructure; when sheltered it picks the closest enemy
 * unit.
 */
using UnityEngine;

public class DEObject_Unit_Soldier : DEObject_Unit_RangeAttack_Shoot
{
	public DEObject_Unit_Soldier()
	{
		_isRangedAttackUnit = true;
		stateMachine.RegisterState(new UnitState_Pursue_Distance_NoShootOverWalls(this), UnitState.Pursue_Distance);
		stateMachine.RegisterState(new UnitState_DistanceAttackFormation(this, true), UnitState.DistanceAttackFormation);
		stateMachine.RegisterState(new UnitState_Attack_Distance(this), UnitState.Attack_Distance);
		stateMachine.RegisterState(new UnitState_IdleMove(this), UnitState.IdleMove);
		// The delegate handed to the idle state is its only source of targets, so swapping it
		// changes what idle soldiers go after without touching the state class.
		stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_FavorStructure), UnitState.Idle);
		stateMachine.RegisterState(new UnitState_IdleWithDelay(this), UnitState.IdleWithDelay);
		stateMachine.RegisterState(new UnitState_Die(this), UnitState.Die);
		stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_ClosestEnemyUnit), UnitState.IdleSheltered);
		stateMachine.RegisterState(new UnitState_Defeated(this), UnitState.Defeated);
		stateMachine.RegisterState(new UnitState_Victorious(this), UnitState.Victorious);
		stateMachine.RegisterState(new UnitState_Retreat(this), UnitState.Retreat);
		stateMachine.RegisterState(new UnitState_RetreatAttack(this), UnitState.RetreatAttack);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), UnitState.RetreatPursue);
		stateMachine.RegisterState(new UnitState_Knockback(this), UnitState.Knockback);
		stateMachine.RegisterState(new UnitState_Jailed(this), UnitState.Jailed);
		stateMachine.RegisterState(new UnitState_JailedMove(this), UnitState.JailedMove);
		// Every state the unit can enter has to be registered before this call, since the state
		// machine looks states up by UnitState.
		SetState(UnitState.Idle);
	}

	//META{"objectTypeId":"soldier"}
	public override string objectTypeId
	{
		get { return "soldier"; }
	}

	//META{"spreadsheetName":"Unit_Soldier"}
	public override string spreadsheetName
	{
		get { return "Unit_Soldier"; }
	}
}
