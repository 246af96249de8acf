/*
 * Defines the wrecker, a ranged shooting unit with the same wall-aware pursue and formation states
 * as the soldier but no knockback state; it starts in Idle. When idle it picks targets through
 * FindTarget_Wrecker, which sends non-friendly wreckers at structures and friendly ones at enemy
 * units.
 */
using UnityEngine;

public class DEObject_Unit_Wrecker : DEObject_Unit_RangeAttack_Shoot
{
	public DEObject_Unit_Wrecker()
	{
		_isRangedAttackUnit = true;
		stateMachine.RegisterState(new UnitState_Pursue_Distance_NoShootOverWalls(this), UnitState.Pursue_Distance);
		stateMachine.RegisterState(new UnitState_DistanceAttackFormation(this, true), UnitState.DistanceAttackFormation);
		stateMachine.RegisterState(new UnitState_Attack_Distance(this), UnitState.Attack_Distance);
		stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_ClosestEnemyUnit), UnitState.IdleSheltered);
		stateMachine.RegisterState(new UnitState_IdleMove(this), UnitState.IdleMove);
		stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_Wrecker), UnitState.Idle);
		stateMachine.RegisterState(new UnitState_IdleWithDelay(this), UnitState.IdleWithDelay);
		stateMachine.RegisterState(new UnitState_Die(this), UnitState.Die);
		stateMachine.RegisterState(new UnitState_Defeated(this), UnitState.Defeated);
		stateMachine.RegisterState(new UnitState_Victorious(this), UnitState.Victorious);
		stateMachine.RegisterState(new UnitState_Retreat(this), UnitState.Retreat);
		stateMachine.RegisterState(new UnitState_RetreatAttack(this), UnitState.RetreatAttack);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), UnitState.RetreatPursue);
		stateMachine.RegisterState(new UnitState_Jailed(this), UnitState.Jailed);
		stateMachine.RegisterState(new UnitState_JailedMove(this), UnitState.JailedMove);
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

	/// <summary>
	/// Non-friendly wreckers take the closest object passing FindTargetFuncFavorDefensiveStructure,
	/// else the closest passing FindTargetFunc&lt;DEObject_Structure&gt;. Friendly wreckers take
	/// the closest non-friendly unit with hit points above zero; unlike the thief's filter, this
	/// one does not test isTargetable. It returns null when nothing matches.
	/// </summary>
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
