/*
 * Defines the cop car vehicle, with the shared vehicle states plus its own pursue state, starting
 * in Idle. Its FindTarget hunts enemy vehicles first, then falls back to structure priorities like
 * BBVan's but without the extractor step.
 */
using UnityEngine;

public class DEObject_Vehicle_CopCar : DEObject_Vehicle
{
	public DEObject_Vehicle_CopCar()
	{
		stateMachine.RegisterState(new UnitState_Vehicle_Idle(this), UnitState.Idle);
		stateMachine.RegisterState(new UnitState_Vehicle_IdleMove(this), UnitState.IdleMove);
		stateMachine.RegisterState(new UnitState_Vehicle_Dead(this), UnitState.Die);
		stateMachine.RegisterState(new UnitState_Vehicle_Deploy(this), UnitState.Vehicle_Deploy);
		stateMachine.RegisterState(new UnitState_CopCar_Pursue(this), UnitState.Pursue_Melee);
		stateMachine.RegisterState(new UnitState_Vehicle_RetreatWait(this), UnitState.Retreat);
		stateMachine.RegisterState(new UnitState_Vehicle_RetreatPursue(this), UnitState.RetreatPursue);
		stateMachine.RegisterState(new UnitState_Vehicle_PursuePosition(this), UnitState.Pursue_Position);
		SetState(UnitState.Idle);
	}

	//META{"objectTypeId":"copcar"}
	public override string objectTypeId
	{
		get { return "copcar"; }
	}

	//META{"spreadsheetName":"Vehicle_CopCar"}
	public override string spreadsheetName
	{
		get { return "Vehicle_CopCar"; }
	}

	/// <summary>
	/// The first step takes the closest enemy vehicle with hit points above zero; isTargetable is
	/// not tested there. Then come a warehouse or bank, the first mansion, range defence
	/// structures, and finally any living, targetable structure.
	/// </summary>
	public override DEObject FindTarget()
	{
		DEObject result = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Vehicle>(position2D, delegate(DEObject o)
		{
			var u = o as DEObject_Vehicle;
			if ((u.friendly != friendly) && (u.hitPoints > 0.0f))
				return true;
			return false;
		});
		if (result == null)
		{
			result = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Structure>(position2D, delegate(DEObject o)
			{
				if (o.hitPoints <= 0.0f || !o.isTargetable)
					return false;
				if (o is DEObject_Warehouse)
					return true;
				if (o is DEObject_Bank)
					return true;
				return false;
			});
		}		
		if (result == null)
		{
			result = world.RetrieveFirst<DEObject_Mansion>();
		}
		if (result == null)
		{
			result = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_RangeDefenseStructure>(position2D, delegate(DEObject o)
			{
				if (o.hitPoints <= 0.0f || !o.isTargetable)
					return false;
				return true;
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
