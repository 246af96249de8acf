/*
 * Walks a retreating unit to its target vehicle and calls the vehicle's Enter once the last
 * waypoint is reached. owner.targetObject must be set before OnStart. The unit drops back to
 * kRetreat if the target is more than 5 units away, is dead, or has moved away from the end of the
 * path.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitState_RetreatPursue : UnitState
{
	public const int UnitStateId = StateId.Retreat_Pursue;
	public const float pursueDistance = 5;
	public List<Waypoint> wayPoints;

	public UnitState_RetreatPursue(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		// The path to the vehicle gets a final waypoint on the vehicle's current position, so the
		// last waypoint marks where the vehicle was when pursuit began.
		wayPoints = AStarSolver.FindWaypoints_Attack(
				owner.world.navigationGrid,
				owner.position2D,
				owner.targetObject.position2D,
				false, false);
		if (wayPoints == null)
		{
			wayPoints = new List<Waypoint>();
		}
		wayPoints.Add(new Waypoint(owner.targetObject.position2D));
	}

	public override void Update()
	{
		base.Update();

		if (owner.hitPoints <= 0)
		{
			SetState(UnitStates.kReset);
			return;
		}

		Vector2 v;
		// Squared distance is compared against 25, so the limit is 5 units.
		if ((owner.targetObject.position2D - owner.position2D).sqrMagnitude > pursueDistance * pursueDistance
				|| owner.targetObject.hitPoints <= 0
				|| wayPoints.Count == 0)
		{
			SetState(UnitStates.kRetreat);
			return;
		}

		//in case that the goal has been changed
		if ((wayPoints[wayPoints.Count - 1].position - owner.targetObject.position2D).sqrMagnitude > 0.5f)
		{
			// Reached when the vehicle's squared distance from the last waypoint exceeds 0.5,
			// about 0.71 units.
			SetState(UnitStates.kRetreat);
			return;
		}

		float m = owner.spreadsheet.movementPerCycle;
		v = wayPoints[0].GetPosition() - owner.position2D;
		if (v.sqrMagnitude > m * m)
		{
			v = v.MakeLength(m);
			owner.SetPosition(owner.position2D + v);
		}
		else
		{
			// The final waypoint is the vehicle's position, so using it up means the unit has
			// arrived.
			wayPoints.RemoveAt(0);
			if (wayPoints.Count == 0)
			{
				(owner.targetObject as DEObject_Vehicle).Enter(owner);

				return;
			}
			v = wayPoints[0].GetPosition() - owner.position2D;
			v = v.MakeLength(m);
			owner.SetPosition(owner.position2D + v);
		}

		owner.animPlayer.UpdateFacing(v);
	}
}
