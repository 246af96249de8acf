using UnityEngine;

public class DEObject_Unit_Soldier : DEObject_Unit_RangeAttack_Shoot
{
	public DEObject_Unit_Soldier()
	{
		_isRangedAttackUnit = true;
		stateMachine.RegisterState(new UnitState_Pursue_Distance_NoShootOverWalls(this), (int)UnitState.Pursue_Distance);
		stateMachine.RegisterState(new UnitState_DistanceAttackFormation(this, true), (int)UnitState.DistanceAttackFormation);
		stateMachine.RegisterState(new UnitState_Attack_Distance(this), (int)UnitState.Attack_Distance);
		stateMachine.RegisterState(new UnitState_IdleMove(this), (int)UnitState.IdleMove);
		stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_FavorStructure), (int)UnitState.Idle);
		stateMachine.RegisterState(new UnitState_IdleWithDelay(this), (int)UnitState.IdleWithDelay);
		stateMachine.RegisterState(new UnitState_Die(this), (int)UnitState.Die);
		stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_ClosestEnemyUnit), (int)UnitState.IdleSheltered);
		stateMachine.RegisterState(new UnitState_Defeated(this), (int)UnitState.Defeated);
		stateMachine.RegisterState(new UnitState_Victorious(this), (int)UnitState.Victorious);
		stateMachine.RegisterState(new UnitState_Retreat(this), (int)UnitState.Retreat);
		stateMachine.RegisterState(new UnitState_RetreatAttack(this), (int)UnitState.RetreatAttack);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), (int)UnitState.RetreatPursue);
		stateMachine.RegisterState(new UnitState_Knockback(this), (int)UnitState.Knockback);
		stateMachine.RegisterState(new UnitState_Jailed(this), (int)UnitState.Jailed);
		stateMachine.RegisterState(new UnitState_JailedMove(this), (int)UnitState.JailedMove);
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
