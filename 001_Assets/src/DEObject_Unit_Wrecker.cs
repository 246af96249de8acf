using UnityEngine;

public class DEObject_Unit_Wrecker : DEObject_Unit_RangeAttack_Shoot
{
	public DEObject_Unit_Wrecker()
	{
		_isRangedAttackUnit = true;
		stateMachine.RegisterState(new UnitState_Pursue_Distance_NoShootOverWalls(this), (int)UnitState.Pursue_Distance);
		stateMachine.RegisterState(new UnitState_DistanceAttackFormation(this, true), (int)UnitState.DistanceAttackFormation);
		stateMachine.RegisterState(new UnitState_Attack_Distance(this), (int)UnitState.Attack_Distance);
		stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_ClosestEnemyUnit), (int)UnitState.IdleSheltered);
		stateMachine.RegisterState(new UnitState_IdleMove(this), (int)UnitState.IdleMove);
		stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_Wrecker), (int)UnitState.Idle);
		stateMachine.RegisterState(new UnitState_IdleWithDelay(this), (int)UnitState.IdleWithDelay);
		stateMachine.RegisterState(new UnitState_Die(this), (int)UnitState.Die);
		stateMachine.RegisterState(new UnitState_Defeated(this), (int)UnitState.Defeated);
		stateMachine.RegisterState(new UnitState_Victorious(this), (int)UnitState.Victorious);
		stateMachine.RegisterState(new UnitState_Retreat(this), (int)UnitState.Retreat);
		stateMachine.RegisterState(new UnitState_RetreatAttack(this), (int)UnitState.RetreatAttack);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), (int)UnitState.RetreatPursue);
		stateMachine.RegisterState(new UnitState_Jailed(this), (int)UnitState.Jailed);
		stateMachine.RegisterState(new UnitState_JailedMove(this), (int)UnitState.JailedMove);
		SetState(UnitState.Idle);
	}

	//META{"objectTypeId":"wrecker"}
	public override string objectTypeId
	{
		get { return "wrecker"; }
	}

	//META{"spreadsheetName":"Unit_Wrecker"}
	public override string spreadsheetName
	{
		get { return "Unit_Wrecker"; }
	}

	protected DEObject FindTarget_Wrecker()
	{
		DEObject result = null;
		if (!friendly)
		{
			result = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(position2D, FindTargetFuncFavorDefensiveStructure);
			if (result == null)
				result = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(position2D, this.FindTargetFunc<DEObject_Structure>);
		}
		else
		{
			result = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(position2D, delegate(DEObject o)
			{
				var u = o as DEObject_Unit;
				return (u != null) && (!u.friendly) && (u.hitPoints > 0.0f);
			});
		}
		return result;
	}


}
