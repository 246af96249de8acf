/*
 * Defines the sniper, a ranged shooting unit whose constructor registers one state object per
 * UnitState and then enters Idle. The idle state chooses targets through FindTarget_Sniper, which
 * spreads friendly snipers across a tight group of nearby enemies instead of piling them onto the
 * closest one. The sheltered idle state uses the closest enemy unit instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DEObject_Unit_Sniper : DEObject_Unit_RangeAttack_Shoot
{
	public DEObject_Unit_Sniper()
	{
		_isRangedAttackUnit = true;
		stateMachine.RegisterState(new UnitState_Pursue_Distance_Sniper(this), UnitState.Pursue_Distance);
		stateMachine.RegisterState(new UnitState_DistanceAttackFormation(this, false), UnitState.DistanceAttackFormation);
		stateMachine.RegisterState(new UnitState_Attack_Distance(this), UnitState.Attack_Distance);
		stateMachine.RegisterState(new UnitState_IdleMove(this), UnitState.IdleMove);
		stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_Sniper), UnitState.Idle);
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
		// Idle must already be registered above, because entering it is the last step of
		// construction.
		SetState(UnitState.Idle);
	}

	//META{"objectTypeId":"sniper"}
	public override string objectTypeId
	{
		get { return "sniper"; }
	}

	//META{"spreadsheetName":"Unit_Sniper"}
	public override string spreadsheetName
	{
		get { return "Unit_Sniper"; }
	}

	/// <summary>
	/// Returns the nearest enemy that no friendly sniper already holds as targetObject, looking
	/// only at enemies within 3 units of the closest enemy and falling back to the closest
	/// otherwise. Example: A is closest, B is 2 units from A, C is 4 units from A. If some sniper
	/// targets A, B is returned. If A and B are both taken, C fails the limit (16 &gt; 9) and A is
	/// returned.
	/// </summary>
	public DEObject FindTarget_Sniper()
	{
		List<DEObject_Unit> otherUnits = new List<DEObject_Unit>();
		List<DEObject_Unit> friendlySniperUnits = new List<DEObject_Unit>();
		for (int index = 0; index < world.UnitCount(); ++index)
		{
			DEObject_Unit unit = world.GetUnitByIndex(index);
			// Dead or untargetable units are dropped from both lists, so they are never picked and
			// never count as a sniper holding a target.
			if (unit == null || unit.hitPoints <= 0.0f || !unit.isTargetable)
				continue;
			if (unit.friendly == friendly)
			{
				if (unit is DEObject_Unit_Sniper)
					friendlySniperUnits.Add(unit);
			}
			else
				otherUnits.Add(unit);
		}
		// Sorts by squared distance from this unit, ascending, so otherUnits[0] is always the
		// closest enemy.
		otherUnits.Sort((u1, u2) =>
				{
						    Vector2 delta = (position2D - u1.position2D);
						float distSqA = delta.sqrMagnitude;
				 delta = (position2D - u2.position2D);
				float distSqB = delta.sqrMagnitude;
				return distSqA.CompareTo(distSqB);
				});
		DEObject target = null;
		for (int index = 0; index < otherUnits.Count; ++index)
		{
			target = otherUnits[index];
			float maxDistFromClosest = 3f;
			if ((target.position2D - otherUnits[0].position2D).sqrMagnitude > maxDistFromClosest * maxDistFromClosest)
			{
				target = otherUnits[0];
				break;
			}
			bool alreadyTargeted = false;
			int i;
			// A match resets target to the closest enemy and lets the outer loop try the next
			// candidate. If every candidate is held, the loop ends with the closest enemy.
			for (i = 0; i < friendlySniperUnits.Count; ++i)
			{
				if (friendlySniperUnits[i].targetObject == target)
				{
					target = otherUnits[0];
					alreadyTargeted = true;
				}
			}
			if (!alreadyTargeted)
				break;
		}
		// Still null here only when the list of living, targetable enemies was empty.
		if (target == null)
		{
			target = FindTarget_ClosestEnemyUnit();
			if (target == null)
				target = FindTarget_FavorStructure();
		}
		return target;
	}
}
