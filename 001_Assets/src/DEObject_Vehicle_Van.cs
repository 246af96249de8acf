/*
 * Defines the forces-deployer van, whose cargo comes from the attacking side's club instead of
 * starting empty. Its FindTarget aims only at warehouses, banks and the mansion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DEObject_Vehicle_Van : DEObject_Vehicle
{
	public DEObject_Vehicle_Van()
	{
		stateMachine.RegisterState(new UnitState_Vehicle_Idle(this), UnitState.Idle);
		stateMachine.RegisterState(new UnitState_Vehicle_IdleMove(this), UnitState.IdleMove);
		stateMachine.RegisterState(new UnitState_Vehicle_Dead(this), UnitState.Die);
		stateMachine.RegisterState(new UnitState_Vehicle_Deploy(this), UnitState.Vehicle_Deploy);
		stateMachine.RegisterState(new UnitState_Vehicle_Pursue(this), UnitState.Pursue_Melee);
		stateMachine.RegisterState(new UnitState_Vehicle_RetreatWait(this), UnitState.Retreat);
		stateMachine.RegisterState(new UnitState_Vehicle_RetreatPursue(this), UnitState.RetreatPursue);
		stateMachine.RegisterState(new UnitState_Vehicle_PursuePosition(this), UnitState.Pursue_Position);
		SetState(UnitState.Idle);
	}

	//META{"objectTypeId":"forcesdeployer"}
	public override string objectTypeId
	{
		get { return "forcesdeployer"; }
	}

	//META{"spreadsheetName":"Vehicle_Van"}
	public override string spreadsheetName
	{
		get { return "Vehicle_Van"; }
	}

	/// <summary>
	/// Resolved on first access and then cached in _carriedUnits. With an attacker present, the
	/// list is forcesToDeploy from the attacker's first DEObject_Club. If that club is missing, an
	/// error is logged and null is returned without caching, so the next access tries again. With
	/// no attacker, an empty list is cached.
	/// </summary>
	public override List<HousedUnit> carriedUnits
	{
		get
		{
			if (_carriedUnits != null)
				return _carriedUnits;
			if (world.attacker != null)
			{
				DEObject_Club club = world.attacker.RetrieveFirst<DEObject_Club>();
				if (club != null)
				{
					_carriedUnits = club.forcesToDeploy;
					if (_carriedUnits.Count <= 0)
						DEDebug.LogWarning("No units to deploy!");
					// The repeated property read now takes the cached branch at the top.
					return carriedUnits;
				}
				else
				{
					DEDebug.LogError("Deployed UnitState_IdleForcesDeployer but embassy does not exist");
				}
			}
			else
			{
				_carriedUnits = new List<HousedUnit>();
				return carriedUnits;
			}
			return null;
		}
	}

	/// <summary>
	/// Returns the closest living, targetable warehouse or bank, else the first mansion, or null
	/// when neither exists.
	/// </summary>
	public override DEObject FindTarget()
	{
		DEObject result = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Structure>(position2D, delegate(DEObject o)
		{
			if (o.hitPoints <= 0.0f || !o.isTargetable)
				return false;
			if (o is DEObject_Warehouse)
				return true;
			if (o is DEObject_Bank)
				return true;
			return false;
		});
		if (result == null)
		{
			result = world.RetrieveFirst<DEObject_Mansion>();
		}
		return result;
	}
}
