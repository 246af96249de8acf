using System.Collections.Generic;
using UnityEngine;

public class UnitState_Pursue_Melee : UnitState_Pursue
{
    /// <summary>
    /// Set on the first Update that is still in pursue, because base.Update may already have left
    /// this state.
    /// </summary>
    private bool animSet;

    public UnitState_Pursue_Melee( DEObject_Unit owner ) : base( owner )
	{
	}

	public override void OnStart( int previousState )
	{
        DoMeleeAttackPathfinding( true );
        
        if( wayPoints == null ) {
            SetState( StateId.Idle_WithDelay );
            return;
        }

        initialTargetObjectPosition = owner.targetObject.position2D;
        animSet = false;
    }

    public override void Update()
    {
        base.Update();
        if( !animSet && owner.stateMachine.currentStateId == UnitStateEnum.pursue ) {
            Vector2 dir = wayPoints[0].GetPosition() - owner.position2D;
            owner.animPlayer.SetAnim( "move", dir );
            animSet = true;
        }
    }

    /// <summary>
    /// Assumes consecutive waypoints are grid-adjacent: a straight step counts 1 and a diagonal
    /// step counts SQRT2. Repeated points are skipped. Example: (0,0),(1,0),(2,1) gives 1 + 1.414 =
    /// 2.414. The path must not be empty.
    /// </summary>
    protected static float ComputePathLengthAdjacent( List<Waypoint> path )
    {
        float length = 0;
        Vector2 prev = path[0].GetPosition();
        for( int i = 1; i < path.Count; i++ ) {
            Vector2 current = path[i].GetPosition();

            if( current.x == prev.x && current.y == prev.y ) {
                continue;
            }

            if( current.x == prev.x || current.y == prev.y ) {
                length += 1;
            }
            else {
                length += DE.SQRT2;// Math.Sqrt(2);
            }

            prev = current;
        }
        return length;
    }

    /// <returns>If target is nearby, returns 0</returns>
    protected static float DistanceToPathLengthRatio( DEObject_Unit unit, List<Waypoint> wayPoints )
    {
        // A null path or a path of 7 or fewer waypoints never counts as a detour.
        if( wayPoints == null || wayPoints.Count <= 7 ) {
            return 0;
        }

        float pathLength = ComputePathLengthAdjacent( wayPoints );
        float distance = (unit.position2D - unit.targetObject.position2D).magnitude;

        // Within 1 unit, 0 is returned instead of dividing by a tiny distance.
        if( distance > 1) {
            return pathLength / distance;
        }
        else {
            return 0;
        }
    }

    protected void DoMeleeAttackPathfinding( 
        bool addFlockingPoint )
    {
        // Attempt to find the best path to the enemy which is able to attack.
        wayPoints = AStarSolver.FindWaypoints_Attack( owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, false, false, true );

        if( wayPoints != null ) {
            // A ratio above 2.1 means a detour. Example: a target 10 away with a path of length 25
            // gives a ratio of 2.5.
            if( UnitState_Pursue_Melee.DistanceToPathLengthRatio( owner, wayPoints ) > 2.1f ) {
                // This woud force us to go a whole lot out of our way just to attack a unit. 
                // Try again but ignore buildings.
                wayPoints = AStarSolver.FindWaypoints( owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, true, true, false, true );
                // The path that ignores buildings is also a detour, so drop it and fall back to a
                // structure below.
                if( UnitState_Pursue_Melee.DistanceToPathLengthRatio( owner, wayPoints ) > 2.1f ) {
                    wayPoints = null;
                }
            }
        }
        
        // This fallback also replaces the unit's current target.
        if( wayPoints == null ) {
            // Ok, the unit can't seem to find a path. Let's go to the closest structure.
            owner.targetObject = owner.FindTarget_FavorStructure();

            // Attempt to find the best path to the enemy structure which is able to attack.
            wayPoints = AStarSolver.FindWaypoints_Attack( owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, false, false, true );
            if( wayPoints == null ) {
                // Returns before PostProcessPath, leaving wayPoints null for the caller to check.
                SetState( StateId.Idle_WithDelay );// Location from current pos is not reachable.
                return;
            }
        }

        // Attacking a wall replaces both the path and the target.
        if( CheckSwitchToWallAttack( owner, wayPoints ) ) {
            List<Waypoint> newWaypoints;
            DEObject_Wall newWall;
            if( UnitState_Pursue.FindGroupAttackWall( owner, out newWaypoints, out newWall ) ) {
                wayPoints = newWaypoints;
                owner.targetObject = newWall;
            }
        }

        PostProcessPath( wayPoints, owner, true/*removeBuildingWaypoints*/, true/*removeUnnecessaryWaypoints*/, true/*addFlockingPoint*/  );
    }
}
