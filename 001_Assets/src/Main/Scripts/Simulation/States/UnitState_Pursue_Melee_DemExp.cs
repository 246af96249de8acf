/*
 * Pursuit for a demolition unit that walks to a structure and plants a bomb. OnStart plans a melee
 * path, may append the target's centre, stores a reversed copy of the path on the unit as its
 * cover path and then thins the path. Update replaces the base movement: once the unit is close
 * enough it places a C4 bomb on the target, switches to destroyinside and reconfigures the unit
 * for soldier mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitState_Pursue_Melee_DemExp : UnitState_Pursue_Melee
{
    public UnitState_Pursue_Melee_DemExp( DEObject_Unit owner ) : base( owner )
	{
	}

    public override void OnStart( int previousState )
    {
        DoMeleeAttackPathfinding( false );

        if( wayPoints == null || wayPoints.Count == 0 ) {
            SetState( StateId.Idle_WithDelay );
            return;
        }
        
        //Finish with one offset waypoint to be adjacent to the structure
        Vector2 p = wayPoints[wayPoints.Count-1].GetPosition();
        // When the last waypoint sits next to the target's nearest edge, the target's centre is
        // appended, so the walk ends at the point Update measures against.
        if( AStarSolver.ArePositionsAdjacent( p, owner.targetObject.shape.ClosestPoint( p ) ) ) {
            wayPoints.Add( new Waypoint( owner.targetObject.position2D ) );
        }

        initialTargetObjectPosition = owner.targetObject.position2D;
        
        Vector2 dir = wayPoints[0].GetPosition() - owner.position2D;
        owner.animPlayer.SetAnim( "move", dir );

        //Update cover path cached on unit
        List<Waypoint> cover = new List<Waypoint>();
        // The cover path is copied before RemoveUnnecessaryWaypoints thins the list, so it keeps
        // every waypoint, in order from the target back to the start.
        for( int i = 0; wayPoints != null && i < wayPoints.Count; i++ ) {
            cover.Add( wayPoints[wayPoints.Count - 1 - i] );
        }
        (owner as DEObject_Unit_DemExp).coverPath = cover;

        AStarSolver.RemoveUnnecessaryWaypoints( owner.world.navigationGrid, wayPoints, owner.targetObject );
    }

    public override void Update()
    {
        if( owner.hitPoints <= 0 ) {
            SetState( StateId.Dead );
            return;
        }

        if( owner.targetObject == null || owner.targetObject.hitPoints <= 0 ) {
            SetState( StateId.Idle );
            return;
        }

        // Interrupt distance is 0.5, or half the width of a rectangular structure, minus 0.25 when
        // that half exceeds 1: width 3 gives 1.25, width 2 gives 1. It is both the drift that ends
        // pursuit and the planting distance from the target's centre.
        float interuptDistance = 0.5f;
        if( owner.targetObject is DEObject_Structure ) {
            FShape_Rect shape = (owner.targetObject as DEObject_Structure).shape as FShape_Rect;
            interuptDistance = shape.size.x*0.5f;
            if( interuptDistance > 1 ) {
                interuptDistance -= 0.25f;
            }
        }

        if( (owner.targetObject.position2D - initialTargetObjectPosition).sqrMagnitude >= interuptDistance * interuptDistance ) {
            SetState( StateId.Idle );//Target has moved
            return;
        }

        float requiredDistance = interuptDistance;

        //Already within range? Start attacking!
        if( (owner.targetObject.position2D - owner.position2D).sqrMagnitude <= requiredDistance * requiredDistance ) {
            AudioManager.Play( "game_demexp_plantbomb", (DEObject)owner );
            DEObject_C4Bomb b = new DEObject_C4Bomb();
            b.SetPosition( owner.targetObject.position2D + new Vector2( -0.1f, 0.1f ) );
            b.damageCaused = owner.spreadsheet.bombDamage;
            b.owner = owner as DEObject_Unit_DemExp;
            b.isFromAttackingFaction = !owner.friendly;
            owner.world.AddObject( b );

            //End this state and set self detsruction state
            SetState(UnitStateEnum.destroyinside );

            DEObject_Unit_DemExp demexp = owner as DEObject_Unit_DemExp;
            if( demexp != null ) {
                demexp.ConfigureStates_SoldierMode();
            }
            return;
        }

        //Continue pursuit
        float movement = owner.spreadsheet.movementPerCycle;

        // Steps the same way as the base pursuit but without flocking; an emptied path means the
        // unit never got within planting distance, and that is logged.
        Vector2 waypoint = wayPoints[0].GetPosition() - owner.position2D;

        if( waypoint.sqrMagnitude > movement * movement ) {
            waypoint = DEMath.MakeLength( waypoint, movement );
            owner.SetPosition( owner.position2D + waypoint );
        }
        else {
            wayPoints.RemoveAt( 0 );
            if( wayPoints.Count == 0 ) {
                DEDebug.LogError( "Reached objective, but nothing to attack!" );
                SetState( StateId.Idle );
                return;
            }

            waypoint = wayPoints[0].GetPosition() - owner.position2D;
            waypoint = DEMath.MakeLength( waypoint, movement );
            owner.SetPosition( owner.position2D + waypoint );
        }

        owner.animPlayer.UpdateFacing( waypoint );
    }
}
