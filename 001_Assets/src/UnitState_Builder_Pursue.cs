/*
 * Builder travel state: it finds an upgrading structure that no other builder has claimed, or
 * falls back to the builder's home, then follows an A* path one step per cycle. Reaching a job
 * leads to IdleMove and then Build, while reaching home removes the builder from the world. Each
 * Update checks whether the job is still valid and, while heading home outside battle mode,
 * whether a new job has appeared. Clearing the target and calling SetState(Pursue) re-enters this
 * same state, running OnEnd and then OnStart again, which searches afresh.
 */
using System.Collections.Generic;
using UnityEngine;
public class UnitState_Builder_Pursue : UnitState
{
    public const int UnitStateId = StateId.Pursue;
    private List<Waypoint> wayPoints;

	public UnitState_Builder_Pursue(DEObject_Unit owner) : base(owner)
	{
	}

	private DEObject_Structure FindTarget()
	{
		DEObject_Structure target = owner.world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Structure>(owner.position2D, delegate(DEObject o)
		{
			DEObject_Structure candidate = o as DEObject_Structure;
			if (candidate == null || !candidate.upgrading)
			{
				return false;
			}
			// A candidate is rejected if any builder returned by this query already targets it;
			// the scan stops at the first null entry.
			DEObject_Unit_NPC_Builder[] objects = owner.world.GetObjects<DEObject_Unit_NPC_Builder>(null, 4);
			for (int i = 0; objects != null && i < objects.Length && objects[i] != null; i++)
			{
				if (objects[i].targetObject == candidate)
				{
					return false;
				}
			}
			return true;
		});
		if (target == null)
		{
			// With no free job the builder goes back to its house.
			target = owner.house;
		}
		return target;
	}

	public override void OnStart(int previousState)
	{
		if (owner.targetObject == null)
		{
			owner.targetObject = FindTarget();
		}
		// In battle mode with attackers present, the builder is always sent home, whatever job it
		// had.
		if (owner.world.battleMode && owner.world.HasAttackingUnits())
		{
			owner.targetObject = owner.house;
		}
		else if (owner.targetObject != null && owner.world.updateCount <= 1)
		{
			// During the world's first update a builder with a job is placed directly on it and
			// starts building, skipping the walk.
			owner.SetPosition(owner.targetObject.position2D);
			SetState(StateId.Build);
			return;
		}
		// The path must contain at least one waypoint, since its first entry is read at once.
		wayPoints = AStarSolver.FindWaypoints_Attack(owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, true, true, true);
		Vector2 inDirection = wayPoints[0].GetPosition() - owner.position2D;
		owner.animPlayer.SetAnim("move", inDirection);
	}

    public override void OnEnd(int nextState)
    {
		wayPoints = null;
    }

	public override void Update()
	{
		if (owner.hitPoints <= 0f)
		{
			SetState(StateId.Dead);
			return;
		}
		DEObject_Structure target = owner.targetObject as DEObject_Structure;
		// An invalid job restarts the search, but only outside battle mode and when the target is
		// not the house.
		if ((target == null || !target.upgrading || target.hitPoints <= 0f) && target != owner.house && !owner.world.battleMode)
		{
			owner.targetObject = null;
			SetState(StateId.Pursue);
			return;
		}
		if (target == owner.house && !owner.world.battleMode)
		{
			// FindTarget returns the house when no job exists, so any other result means new work
			// has appeared.
			DEObject_Structure newTarget = FindTarget();
			if (newTarget != target)
			{
				owner.targetObject = null;
				SetState(StateId.Pursue);
				return;
			}
		}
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
				if (owner.targetObject == owner.house)
				{
					// Arrival home requires the house to be a DEObject_Hutch; the builder leaves
					// the world, the hutch forgets it and its hit points drop to zero.
					DEObject_Hutch hutch = owner.house as DEObject_Hutch;
					owner.RemoveFromWorld();
					hutch.builder = null;
					owner.hitPoints = 0f;
					return;
				}
				SetState(StateId.IdleMove);
				return;
			}
			int tileIndex = Map.PositionToTileIndex(owner.position2D);
			// Stepping onto a grid tile occupied by the target structure counts as arrival even if
			// waypoints remain.
			if (tileIndex >= 0 && tileIndex < owner.world.navigationGrid.Length && owner.world.navigationGrid[tileIndex] == owner.targetObject && owner.world.navigationGrid[tileIndex] != owner.house)
			{
				SetState(StateId.IdleMove);
				return;
			}
			step = wayPoints[0].GetPosition() - owner.position2D;
			if (step.sqrMagnitude > 0.0001f)
			{
				step = DEMath.MakeLength(step, maxStep);
				owner.SetPosition(owner.position2D + step);
			}
		}
		owner.animPlayer.UpdateFacing(step);
	}
}
