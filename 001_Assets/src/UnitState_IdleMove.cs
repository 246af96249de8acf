/*
 * Walking state that takes a destination from selectIdlePositionFunc, paths to it with A* and
 * steps along the waypoints each cycle. On arrival it calls reachDestinationFunc. Both delegates
 * are public and by default target the house's idle slot and then return to Idle. A failed path
 * leads to Idle_WithDelay so the attempt is retried later, and the absence of a destination leads
 * straight to Idle.
 */
using System.Collections.Generic;
using UnityEngine;
public class UnitState_IdleMove : UnitState
{
    public const int UnitStateId = StateId.IdleMove;
    private List<Waypoint> wayPoints;

    private float movementPerCycle;

    public UnitState_IdleMove.SelectIdlePositionFunc selectIdlePositionFunc;

    public UnitState_IdleMove.ReachDestinationFunc reachDestinationFunc;

    public UnitState_IdleMove(DEObject_Unit owner) : base(owner)
    {
        selectIdlePositionFunc = new UnitState_IdleMove.SelectIdlePositionFunc(SelectNewIdleTargetPosition);
        reachDestinationFunc = new UnitState_IdleMove.ReachDestinationFunc(DefaultReachDestinationFunc);
    }

    public override void OnStart(int previousState)
    {
        // The speed is cached on entry, so spreadsheet changes take effect only on the next entry.
        movementPerCycle = owner.spreadsheet.movementPerCycle;
        Vector3 idlePosition;
        if (selectIdlePositionFunc(owner, out idlePosition))
        {
            wayPoints = AStarSolver.FindWaypoints_Attack(owner.world.navigationGrid, owner.position2D, idlePosition, false, true, true);
            if (wayPoints == null)
            {
                SetState(StateId.Idle_WithDelay);
                return;
            }
            // A non-null path is assumed to hold at least one waypoint.
            Vector2 inDirection = wayPoints[0].GetPosition() - owner.position2D;
            owner.animPlayer.SetAnim("move", inDirection);
        }
        else
        {
            SetState(StateId.Idle);
        }
    }

    public override void OnEnd(int nextState)
    {
        wayPoints = null;
    }

    public static bool SelectNewIdleTargetPosition(DEObject_Unit owner, out Vector3 pos)
    {
        if (owner.house != null)
        {
            // The destination is the house position plus the house's relative slot for this unit.
            pos = owner.house.position3D + owner.house.GetRelativeIdlePositionForHousedUnit(owner);
            return true;
        }
        pos = owner.position3D;
        return false;
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0f)
        {
            SetState(StateId.Dead);
            return;
        }
        // An empty path, for instance after a callback that did not change state, keeps calling
        // reachDestinationFunc each update.
        if (wayPoints == null || wayPoints.Count == 0)
        {
            reachDestinationFunc();
            return;
        }
        Vector2 step = wayPoints[0].GetPosition() - owner.position2D;
        // A waypoint counts as reached when the squared distance is within 1.1 times the per-cycle
        // movement.
        if (step.sqrMagnitude <= movementPerCycle * 1.1f)
        {
            wayPoints.RemoveAt(0);
            if (wayPoints.Count == 0)
            {
                reachDestinationFunc();
                return;
            }
        }
        step = DEMath.MakeLength(step, movementPerCycle);
        owner.SetPosition(owner.position2D + step);
        owner.animPlayer.UpdateFacing(wayPoints[0].GetPosition() - owner.position2D);
    }

    private void DefaultReachDestinationFunc()
    {
        SetState(StateId.Idle);
    }

    public delegate void ReachDestinationFunc();
    public delegate bool SelectIdlePositionFunc(DEObject_Unit owner, out Vector3 pos);
}
