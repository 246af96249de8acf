/*
 * Pursuit for a medic heading to a unit to heal. OnStart drops to Idle_WithDelay when the target
 * is already in range at full health or when no path results; otherwise it records the target's
 * position and starts moving. DoMedicPathfinding first tries standing still, then a route that
 * stops within range, and then retargets to the closest same-team unit and paths to it. The path
 * is post-processed without a flocking point.
 */
using UnityEngine;

public class UnitState_Pursue_Medic : UnitState_Pursue
{
    public UnitState_Pursue_Medic( DEObject_Unit owner ) : base( owner )
	{
	}

    public override void OnStart( int previousState )
    {
        {
            Vector2 closest = owner.targetObject.shape.ClosestPoint( owner.position2D );
            Vector2 vecDistance = closest - owner.position2D;
            float range = owner.spreadsheet.attackRange;
            // Range here is measured to the nearest point of the target's shape, using the plain
            // spreadsheet attackRange.
            if( vecDistance.sqrMagnitude <= range * range ) {
                if( owner.targetObject.IsHealthFull() ) {
                    SetState( StateId.Idle_WithDelay );
                    return;
                }
            }
        }

        DoMedicPathfinding( true, false );

        if( wayPoints == null ) {
            SetState( StateId.Idle_WithDelay );
            return;
        }

        initialTargetObjectPosition = owner.targetObject.position2D;


        if( wayPoints != null ) {
            Vector2 dir = wayPoints[0].GetPosition() - owner.position2D;
            owner.animPlayer.SetAnim( "move", dir );
        }
    }

    protected void DoMedicPathfinding( bool removeUnnecessaryWaypoints, bool addFlockingPoint )
    {
        wayPoints = UnitState_Pursue.FindImmediatePath( owner );

        if( wayPoints == null ) {
            //See if it is possible to shoot over the wall.
            wayPoints = FindShootOverWallRoute( owner );
        }

        if( wayPoints == null ) {
            owner.targetObject = (owner as DEObject_Unit_Medic).FindTargetFunc_ClosestSameTeamUnit();

            if( owner.targetObject != null ) {
                wayPoints = AStarSolver.FindWaypoints( owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, false, true, true, true );
            }
        }

        if( wayPoints != null ) {
            PostProcessPath( wayPoints, owner, true/*removeBuildingWaypoints*/, true/*removeUnnecessaryWaypoints*/, false/*addFlockingPoint*/   );
        }
    }
}
