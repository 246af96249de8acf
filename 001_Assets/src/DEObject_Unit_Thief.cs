/*
 * Defines the thief, a melee character unit that registers melee pursue and attack states and
 * starts in Idle. Unlike the ranged units it has no distance-attack or retreat-attack state. When
 * idle it takes targets from FindTarget_Thief, whose choice depends on which side the thief is on.
 */
using UnityEngine;

public class DEObject_Unit_Thief : DEObject_Unit_Character
{
	public DEObject_Unit_Thief()
	{
		stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_ClosestEnemyUnit), UnitState.IdleSheltered);
		stateMachine.RegisterState(new UnitState_Pursue_Melee(this), UnitState.Pursue_Melee);
		stateMachine.RegisterState(new UnitState_Attack_Melee(this), UnitState.Attack_Melee);
		stateMachine.RegisterState(new UnitState_IdleMove(this), UnitState.IdleMove);
		stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_Thief), UnitState.Idle);
		stateMachine.RegisterState(new UnitState_IdleWithDelay(this), UnitState.IdleWithDelay);
		stateMachine.RegisterState(new UnitState_Die(this), UnitState.Die);
		stateMachine.RegisterState(new UnitState_Defeated(this), UnitState.Defeated);
		stateMachine.RegisterState(new UnitState_Victorious(this), UnitState.Victorious);
		stateMachine.RegisterState(new UnitState_Retreat(this), UnitState.Retreat);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), UnitState.RetreatPursue);
		stateMachine.RegisterState(new UnitState_Knockback(this), UnitState.Knockback);
		stateMachine.RegisterState(new UnitState_Jailed(this), UnitState.Jailed);
		stateMachine.RegisterState(new UnitState_JailedMove(this), UnitState.JailedMove);
		SetState(UnitState.Idle);
	}

	//META{"objectTypeId":"thief"}
	public override string objectTypeId
	{
		get { return "thief"; }
	}

	//META{"spreadsheetName":"Unit_Thief"}
	public override string spreadsheetName
	{
		get { return "Unit_Thief"; }
	}

	/// <summary>
	/// A non-friendly thief tries the closest unit, then the closest resource holder, then the
	/// closest structure, each filtered by FindTargetFunc for that type, and stops at the first
	/// hit. A friendly thief only looks for the closest enemy unit that is alive and targetable. It
	/// returns null once none is left.
	/// </summary>
	protected DEObject FindTarget_Thief()
	{
		DEObject result = null;
		if (!friendly)
		{
			result = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(position2D, FindTargetFunc<DEObject_Unit>);
			if (result == null)
				result = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(position2D, FindTargetFunc<DEObject_ResourceHolder>);
			if (result == null)
				result = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(position2D, FindTargetFunc<DEObject_Structure>);
		}
		else
		{
			result = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(position2D, delegate(DEObject o)
			{
				var u = o as DEObject_Unit;
				return (u != null) && (!u.friendly) && (u.hitPoints > 0.0f) && (u.isTargetable);
			});
		}
		return result;
	}


}
