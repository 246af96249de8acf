/*
 * Ranged pursuit. OnStart plans a path with DoRangedAttackPathfinding, records the target's
 * position and starts the move animation, or drops to Idle_WithDelay when no path results. Walking
 * and the range check come from the base Update.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitState_Pursue_Distance : UnitState_Pursue
{
    public bool allowFallbackToStructure = true;

    public UnitState_Pursue_Distance( DEObject_Unit owner ) : base( owner )
	{
	}

	public override void OnStart( int previousState )
	{
        DoRangedAttackPathfinding( true, true );

        if( wayPoints == null ) {
            DEDebug.LogError( "UnitState_Pursue_Distance - Unable to resolve path" );
            SetState( StateId.Idle_WithDelay );
            return;
        }

        initialTargetObjectPosition = owner.targetObject.position2D;

        if( wayPoints != null ) {
            Vector2 dir = wayPoints[0].GetPosition() - owner.position2D;
            // A move animation that is already running is left untouched.
            if( owner.animPlayer.currentAnimName != "move" ) {
                owner.animPlayer.SetAnim( "move", dir );
            }
        }
	}

    /// <summary>
    /// Tries routes in this order: stay put if already in range, then a path that stops within
    /// range without crossing a blocking structure, then, if allowFallbackToStructure is set, a
    /// route to the structure FindTarget_FavorStructure picks. With no route the target is cleared
    /// and the state goes to Idle_WithDelay. A route that crosses a blocking structure can then be
    /// redirected to a wall that other attackers are hitting, before post-processing.
    /// </summary>
    protected void DoRangedAttackPathfinding( bool removeUnnecessaryWaypoints, bool addFlockingPoint )
    {
        wayPoints = UnitState_Pursue.FindImmediatePath( owner );

        if( wayPoints == null ) {
            // See if it is possible to shoot over the wall.
            wayPoints = FindShootOverWallRoute( owner );
        }

        if( wayPoints == null ) {
            // Does this unit allow attacking structures?
            if( allowFallbackToStructure == true ) {
                // Get the closest structure.
                owner.targetObject = owner.FindTarget_FavorStructure();

                // Find a route to the structure.
                wayPoints = AStarSolver.FindWaypoints_Attack( owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, false, false, true );
            }
        }

        if( wayPoints == null ) {
            owner.targetObject = null;
            SetState( StateId.Idle_WithDelay );
            return;
        }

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
