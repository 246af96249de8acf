/*
 * Walks a unit out of its night club to the centre of the first tile directly outside it, reusing
 * the pursue movement with no target object. Reaching attack range of that point counts as arrival
 * and switches the unit to idle. If the unit's house is not a club, it logs an error and goes idle
 * at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitState_NightClubDeploy : UnitState_Pursue
{
	Vector3 targetPosition;

	public UnitState_NightClubDeploy(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		DEObject_Club clubHouse = owner.house as DEObject_Club;
		if (clubHouse == null)
		{
			DEDebug.LogError("UnitState_NightClubDeploy: Night club not found!");
			SetState(UnitStates.kIdle);
			return;
		}

		targetPosition = owner.position2D;
		// Steps one unit along y until the point leaves the club shape. For example, from (3,4)
		// with the shape reaching y 6.5, it tests (3,5) and (3,6) and stops at (3,7).
		for (;;)
		{
			targetPosition += new Vector3(0, 1, 0);
			if (clubHouse.shape.Contains(new FShape_Point(targetPosition)) == false)
			{
				break;
			}
		}
		targetPosition = Map.TileIndexToCentre(Map.PositionToTileIndex(targetPosition));

		wayPoints = new List<Waypoint>();
		wayPoints.Add(new Waypoint(targetPosition));

		Vector2 v = wayPoints[0].GetPosition() - owner.position2D;
		owner.animPlayer.SetAnim("move", v);

		owner.targetObject = null;
		initialTargetObjectPosition = targetPosition;
	}

	public override void Update()
	{
		Update_Pursue();
	}

	public override bool WithinAttackRangeCallBack()
	{
		SetState(UnitStates.kIdle);
		return true;
	}
}
