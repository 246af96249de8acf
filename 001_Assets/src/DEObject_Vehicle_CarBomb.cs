/*
 * Defines the car bomb vehicle, which swaps in its own death, deploy and pursue states, registers
 * no Pursue_Position state, and starts in Idle.
 */
using UnityEngine;

public class DEObject_Vehicle_CarBomb : DEObject_Vehicle
{
	public DEObject_Vehicle_CarBomb()
	{
		stateMachine.RegisterState(new UnitState_Vehicle_Idle(this), UnitState.Idle);
		stateMachine.RegisterState(new UnitState_Vehicle_IdleMove(this), UnitState.IdleMove);
		stateMachine.RegisterState(new UnitState_CarBomb_Dead(this), UnitState.Die);
		stateMachine.RegisterState(new UnitState_CarBomb_Deploy(this), UnitState.Vehicle_Deploy);
		stateMachine.RegisterState(new UnitState_CarBomb_Pursue(this), UnitState.Pursue_Melee);
		stateMachine.RegisterState(new UnitState_Vehicle_RetreatWait(this), UnitState.Retreat);
		stateMachine.RegisterState(new UnitState_Vehicle_RetreatPursue(this), UnitState.RetreatPursue);
		SetState(UnitState.Idle);
	}

	//META{"objectTypeId":"carbomb"}
	public override string objectTypeId
	{
		get { return "carbomb"; }
	}

	//META{"spreadsheetName":"Vehicle_CarBomb"}
	public override string spreadsheetName
	{
		get { return "Vehicle_CarBomb"; }
	}

	/// <summary>
	/// Takes the closest living, targetable range defence structure, then the closest such
	/// DEObject_UnitStorage, then the closest such structure of any kind, and returns null when
	/// none is left. Units and the mansion are never chosen here.
	/// </summary>
	public override DEObject FindTarget()
	{
		DEObject result = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_RangeDefenseStructure>(position2D, delegate(DEObject o)
		{
			if (o.hitPoints <= 0.0f || !o.isTargetable)
				return false;
			return true;
		});
		if (result == null)
		{
			result = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_UnitStorage>(position2D, delegate(DEObject o)
			{
				return (o.hitPoints > 0.0f && o.isTargetable) && (o is DEObject_Storage || o is DEObject_Bunker || true);
			});
		}
		if (result == null)
		{
			result = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Structure>(position2D, delegate(DEObject o)
			{
				if (o.hitPoints <= 0.0f || !o.isTargetable)
					return false;
				return true;
			});
		}
		return result;
	}


}
