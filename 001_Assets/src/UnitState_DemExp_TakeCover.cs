/*
 * Movement state for DEObject_Unit_DemExp that follows the owner's precomputed coverPath, using
 * the waypoint list from UnitState_Pursue_Melee. OnStart joins the path at the nearest point, and
 * Update walks one step per cycle until the path runs out, then returns to Idle. It also returns
 * to Idle when the target dies and goes to Dead when the unit does.
 */
using UnityEngine;
public class UnitState_DemExp_TakeCover : UnitState_Pursue_Melee
{
	public const int UnitStateId = StateId.TakeCover;
	public UnitState_DemExp_TakeCover(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		wayPoints = (owner as DEObject_Unit_DemExp).coverPath;
		if (wayPoints != null)
		{
			float closestDistSq = float.MaxValue;
			int closestWaypointIndex = -1;
			for (int i = 0; i < wayPoints.Count; i++)
			{
				float sqrMagnitude = (wayPoints[i].position - owner.position2D).sqrMagnitude;
				if (sqrMagnitude < closestDistSq)
				{
					closestDistSq = sqrMagnitude;
					closestWaypointIndex = i;
				}
			}
			// Drops every waypoint before the nearest one, then also the nearest if more remain,
			// so the unit heads onward instead of back. Example: distances 5, 1 and 3 give index
			// 1; the first point is removed, then the second, leaving only the third.
			if (closestWaypointIndex > 0)
			{
				wayPoints.RemoveRange(0, closestWaypointIndex);
			}
			if (wayPoints.Count > 1)
			{
				wayPoints.RemoveAt(0);
			}
		}
	}

	public override void Update()
	{
		if (owner.hitPoints <= 0f)
		{
			SetState(StateId.Dead);
		}
		else if (owner.targetObject == null || owner.targetObject.hitPoints <= 0f)
		{
			SetState(StateId.Idle);
		}
		else if (wayPoints == null || wayPoints.Count == 0)
		{
			SetState(StateId.Idle);
		}
		else
		{
			float maxStep = owner.spreadsheet.movementPerCycle;
			Vector2 step = wayPoints[0].GetPosition() - owner.position2D;
			if (step.sqrMagnitude > maxStep * maxStep)
			{
				step = DEMath.MakeLength(step, maxStep);
				owner.SetPosition(owner.position2D + step);
			}
			else
			{
				wayPoints.RemoveAt(0);
				if (wayPoints.Count == 0)
				{
					SetState(StateId.Idle);
					return;
				}
				step = wayPoints[0].GetPosition() - owner.position2D;
				step = DEMath.MakeLength(step, maxStep);
				owner.SetPosition(owner.position2D + step);
			}
			owner.animPlayer.UpdateFacing(step);
		}
	}
}
