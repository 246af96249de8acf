/*
 * Base pursuit state that walks a unit along wayPoints toward its targetObject and calls
 * WithinAttackRangeCallBack once the nearest point of the target's shape is within attack range.
 * Subclass OnStart methods fill wayPoints and initialTargetObjectPosition using the static helpers
 * here: a direct route or a shoot-over-wall route, retargeting onto blocking structures or onto
 * walls other hostile units are hitting, and PostProcessPath. Each Update consumes waypoints from
 * the front. Pursuing friendly units that crowd each other get a short speed boost through
 * flockingMovementLeft.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitState_Pursue : UnitState
{
    public const int UnitStateId = StateId.Pursue;
    /// <summary>
    /// Update_Pursue reads wayPoints[0], so the list must be non-empty while the state runs. OnEnd
    /// clears it, and other units' Update_Flocking reads it to decide whether this unit can be
    /// nudged.
    /// </summary>
    public List<Waypoint> wayPoints;
    private const float flockingMinDistanceBetweenUnits = 0.3f;
    private const float flockingMinDistanceBetweenUnitsSq = flockingMinDistanceBetweenUnits*flockingMinDistanceBetweenUnits;
    /// <summary>
    /// Target position when the path was planned; once the target drifts the attack range or more
    /// from here, the path counts as stale and the state drops to Idle.
    /// </summary>
    protected Vector2 initialTargetObjectPosition;
    public float speedMultiplier = 1;

    private int flockingNextUpdate;
    /// <summary>
    /// Boost distance left after a crowded neighbour nudged this unit; while positive, each step
    /// grows by a third and the budget shrinks by the same amount.
    /// </summary>
    private float flockingMovementLeft;

    public UnitState_Pursue( DEObject_Unit owner ) : base( owner )
	{
	}

    public override void OnEnd( int nextState )
    {
        wayPoints = null;
    }

    private static readonly Vector2 half = Vector2.one * 0.5f;
    
    /// <summary>
    /// Returning true means the state has changed and this update ends; returning false lets the
    /// unit keep walking even while in range.
    /// </summary>
    public virtual bool WithinAttackRangeCallBack()
    {
        //By default, just go to attack state
        SetState( StateId.Attack );
        return true;
    }

    public override void Update()
	{
        if( owner.targetObject == null || owner.targetObject.hitPoints <= 0 ) {
            SetState( StateId.Idle );//Lost track of our target
            return;
        }

        Update_Pursue();
	}

    protected void Update_Pursue()
    {
        if( owner.hitPoints <= 0 ) {
            SetState( StateId.Dead );
            return;
        }
        
        float range = owner.ComputeAttackRange();
        if( owner.targetObject != null ) {
            if( (owner.targetObject.position2D - initialTargetObjectPosition).sqrMagnitude >= range*range ) {
                SetState( StateId.Idle );//Target has moved
                return;
            }
        }

        if( owner.targetObject != null ) {
            //Already within range?
            Vector2 closest = owner.targetObject.shape.ClosestPoint( owner.position2D );
            Vector2 vecDistance = closest - owner.position2D;
            if( vecDistance.sqrMagnitude <= range * range ) {
                if( WithinAttackRangeCallBack() ) {
                    return;
                }
            }
        }

        float movement = CalcMovementSpeed();

        // Example: movement 0.06 with a budget of 0.3 gives steps of 0.08, and the budget falls by
        // 0.02 per update, so the boost lasts 15 updates.
        if( flockingMovementLeft > 0 ) {
            flockingMovementLeft = DE.Clamp( flockingMovementLeft - movement/3, 0, flockingMovementLeft );
            movement += movement/3;
        }

        Vector2 waypoint = wayPoints[0].GetPosition() - owner.position2D;
        // If the waypoint is farther than one step, move one step toward it; otherwise drop it and
        // take a full step toward the next one. An emptied list ends pursuit in Idle.
        if( waypoint.sqrMagnitude > movement * movement ) {
            waypoint = DEMath.MakeLength( waypoint, movement );
            owner.SetPosition( owner.position2D + waypoint );
        }
        else {
            wayPoints.RemoveAt( 0 );
            if( wayPoints.Count == 0 ) {
                SetState( StateId.Idle );
                return;
            }

            waypoint = wayPoints[0].GetPosition() - owner.position2D;
            waypoint = DEMath.MakeLength( waypoint, movement );
            owner.SetPosition( owner.position2D + waypoint );
        }

        owner.animPlayer.UpdateFacing( waypoint );
        Update_Flocking();
	}

    protected virtual float CalcMovementSpeed()
    {
        return owner.spreadsheet.movementPerCycle * speedMultiplier;
    }

    protected void Update_Flocking()
    {
        if( flockingMovementLeft > 0 ) {
            return;
        }

        if( owner.world.updateCount < flockingNextUpdate ) {
            return;
        }

        // Rescans every 30 to 89 updates (30 + nextUint % 60), so neighbouring units tend not to
        // scan on the same update.
        flockingNextUpdate = owner.world.updateCount + 30 + (int)(owner.world.random.nextUint % 60);

        flockingMovementLeft = 0;
        DEGameState w = owner.world;
        for( int i = 0; i < w.UnitCount(); i++ ) {
            DEObject_Unit u = w.GetUnitByIndex( i );
            if( u != null && u != owner ) {
                // Only units on the same side that are in Pursue, have a live path and sit within
                // 0.3 get nudged. Their budget is set only if none is running, so repeated scans
                // don't extend it.
                if( u.friendly == owner.friendly ) {
                    if( u.stateMachine.currentStateId == StateId.Pursue ) {
                        //Nudge other units out of the way
                        if( (u.position2D - owner.position2D).sqrMagnitude < flockingMinDistanceBetweenUnitsSq ) {
                            UnitState_Pursue unitState = u.stateMachine.GetState( StateId.Pursue ) as UnitState_Pursue;
                            if( unitState != null && unitState.wayPoints != null && unitState.wayPoints.Count > 0 ) {
                                //Move a little bit
                                if( unitState.flockingMovementLeft <= 0 ) {
                                    unitState.flockingMovementLeft = flockingMinDistanceBetweenUnits;
                                }
                                
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks the nearest wall that A* can reach, among walls other hostile units are attacking
    /// within 3.1 of this unit's target. Returns false with null outputs if no such wall exists, if
    /// the target already is one of them, or if none is reachable.
    /// </summary>
    protected static bool FindGroupAttackWall( DEObject_Unit unit, out List<Waypoint> newWaypoints, out DEObject_Wall newWall )
    {
        List<DEObject_Wall> walls = FindWallsUnderAttack( unit, unit.targetObject, 3.1f );

        if( walls == null ) {
            newWaypoints = null;
            newWall = null;
            return false;
        }

        for( int i = 0; i < walls.Count; i++ ) {
            if( walls[i] == unit.targetObject ) {
                newWaypoints = null;
                newWall = null;
                return false;
            }
        }

        walls.Sort( ( DEObject_Wall a, DEObject_Wall b ) => {
            float aDistance;
            float bDistance;

            aDistance = (a.position2D - unit.position2D).sqrMagnitude;
            bDistance = (b.position2D - unit.position2D).sqrMagnitude;

            if( aDistance > bDistance ) {
                return 1;
            }
            else if( aDistance < bDistance ) {
                return -1;
            }
            else {
                return 0;
            }
        } );

        for( int j = 0; j < walls.Count; j++ ) {
            DEObject_Wall w = walls[j];

            List<Waypoint> pathToWall = AStarSolver.FindWaypoints( unit.world.navigationGrid, unit.position2D, w.position2D, false, false, true, true );

            if( pathToWall != null ) {
                newWall = w;
                newWaypoints = pathToWall;
                return true;
            }
        }

        newWall = null;
        newWaypoints = null;
        return false;
    }

    /// <summary>
    /// Collects distinct living walls targeted by non-friendly units other than owner, with centres
    /// within minimumDistance of obj. Returns null instead of an empty list when nothing matches,
    /// and callers test for that.
    /// </summary>
    protected static List<DEObject_Wall> FindWallsUnderAttack( DEObject_Unit owner, DEObject obj, float minimumDistance )
    {
        List<DEObject_Wall> walls = null;
        for( int i = 0; i < obj.world.UnitCount(); i++ ) {
            DEObject_Unit u = obj.world.GetUnitByIndex( i );
            if( u != null && u != owner ) {
                if( !u.friendly ) {
                    DEObject_Wall w = u.targetObject as DEObject_Wall;
                    if( w != null && w.hitPoints > 0 ) {
                        if( (obj.position2D - w.position2D).sqrMagnitude <= minimumDistance * minimumDistance ) {
                            if( walls == null ) {
                                walls = new List<DEObject_Wall>();
                            }
                            if( !walls.Contains( w ) ) {
                                walls.Add( w );
                            }
                        }
                    }
                }
            }
        }
        return walls;
    }

    /// <summary>
    /// Finds the first waypoint occupied by a living, non-navigable structure other than the
    /// current target. For a non-friendly owner it retargets to that structure, trims the list in
    /// place and returns true; a friendly owner never switches.
    /// </summary>
    protected static bool CheckSwitchToWallAttack( DEObject_Unit owner, List<Waypoint> wayPoints )
    {
        for( int i = 0; i < wayPoints.Count; i++ ) {
            Waypoint wp = wayPoints[i];
            DEObject possibleTarget = wp.ObjectAt( owner.world );
            if( possibleTarget != null ) {
                if( possibleTarget != owner.targetObject ) {
                    if( possibleTarget.hitPoints > 0 ) {
                        if( possibleTarget is DEObject_Structure ) {
                            if( (possibleTarget as DEObject_Structure).isNavigable == false ) {
                                if( owner.friendly == false ) {
                                    owner.targetObject = possibleTarget;
                                    // Keeps the waypoints up to and including the blocking one; 10
                                    // waypoints blocked at index 3 leave indices 0 to 3.
                                    wayPoints.RemoveRange( i + 1, wayPoints.Count - (i + 1) );//Trim path
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Runs only when the path is non-empty and ends within 1 unit of the target's centre. The
    /// steps run in order: waypoints lying on the target are stripped, the flocking point is
    /// appended, A* thins the path, and the random offset comes last, so it shifts the final set of
    /// cell-centre waypoints.
    /// </summary>
    protected void PostProcessPath( List<Waypoint> wayPoints, DEObject_Unit owner, bool removeBuildingWaypoints, bool removeUnnecessaryWaypoints, bool addFlockingPoint )
    {
        if( wayPoints.Count > 0 ) {
            if( (wayPoints[wayPoints.Count - 1].GetPosition() - owner.targetObject.position2D).sqrMagnitude <= 1 * 1 ) {
                if( removeBuildingWaypoints ) {
                    // Removes from the end only the trailing run of waypoints that lie on the
                    // target, stopping at the first one that does not.
                    for( int i = wayPoints.Count - 1; i >= 0; i-- ) {
                        if( wayPoints[i].ObjectAt( owner.world ) == owner.targetObject ) {
                            wayPoints.RemoveAt( i );
                        }
                        else {
                            break;
                        }
                    }
                }

                if( addFlockingPoint ) {
                    AddFlockingPoint( wayPoints, owner );
                }

                if( removeUnnecessaryWaypoints ) {
                    AStarSolver.RemoveUnnecessaryWaypoints( owner.world.navigationGrid, wayPoints, owner.targetObject );
                }

                UnitState_Pursue.AddRandomOffset( wayPoints, owner.world.random );
            }
        }
    }

    /// <summary>
    /// Draws a single offset per path, each axis -0.4 + 0.8 × random.next, and applies it to every
    /// cell-centre waypoint, so the route shifts as a whole.
    /// </summary>
    protected static void AddRandomOffset( List<Waypoint> wayPoints, DERandom random )
    {
        //Add random offset
        Vector2 randomOffset = new Vector2( -0.4f + 0.8f * random.next, -0.4f + 0.8f * random.next );
        for( int i = 0; i < wayPoints.Count; i++ ) {
            Vector2 p = wayPoints[i].GetPosition();
            // Fractional parts of (0.5, 0.5) mark a cell centre: (3.5, 7.5) is shifted, (3.2, 7.5)
            // is not.
            Vector2 v = new Vector2( p.x % 1, p.y % 1 );
            if( (UnitState_Pursue.half - v).sqrMagnitude < 0.001f ) {
                wayPoints[i].SetPosition( p + randomOffset );
            }
        }
    }

    /// <summary>
    /// Asks the target's shape up to 6 times for a flocking point near the previous path end and
    /// appends the first walkable one, or the target's centre if none is walkable. The world
    /// counter is bumped on every try, so each request differs from the last.
    /// </summary>
    protected void AddFlockingPoint( List<Waypoint> wayPoints, DEObject_Unit owner )
    {
        Vector2 prevPoint;
        if( wayPoints.Count > 0 ) {
            prevPoint = wayPoints[wayPoints.Count - 1].GetPosition();
        }
        else {
            prevPoint = owner.position2D;
        }


        int radius = 6;
        int attempts = radius;
        Vector2 newSeek;
        bool isWalkable;
        do {
            newSeek = owner.targetObject.shape.FlockingPoint( prevPoint, radius, owner.world.flockingPointCounter++ );
            attempts--;

            isWalkable = owner.world.IsWalkable( newSeek );
        }
        while( attempts > 0 && !isWalkable );

        if( isWalkable ) {
            wayPoints.Add( new Waypoint( newSeek ) );
        }
        else {
            //No luck, switch back to original target position
            wayPoints.Add( new Waypoint( owner.targetObject.position2D ) );
        }
    }

    /// <summary>
    /// When the target's centre is closer than spreadsheet.attackRange, returns a one-waypoint path
    /// at the unit's own spot so it stays put; otherwise it returns null. Range 3 at distance 2
    /// gives that one-point path.
    /// </summary>
    protected static List<Waypoint> FindImmediatePath( DEObject_Unit owner )
    {
        float requiredDistance = owner.spreadsheet.attackRange;
        requiredDistance *= requiredDistance;

        List<Waypoint> wayPoints;
        if( (owner.targetObject.position2D - owner.position2D).sqrMagnitude < requiredDistance ) {
            wayPoints = new List<Waypoint>();
            wayPoints.Add( new Waypoint(owner.position2D ));
            return wayPoints;
        }
        return null;
    }

    /// <summary>
    /// Plans an A* route and cuts it at the first waypoint within attackRange of the target's
    /// shape, so a ranged unit can fire from there. Returns null if A* fails, if a living
    /// non-navigable structure lies on the path before that point, or if no waypoint gets close
    /// enough.
    /// </summary>
    protected static List<Waypoint> FindShootOverWallRoute( DEObject_Unit owner )
    {
        List<Waypoint> wayPoints;

        wayPoints = AStarSolver.FindWaypoints( owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, true/*checkIfReachable*/, false, true, true );
        if( wayPoints == null ) {
            return null;
        }

        float requiredDistance = owner.spreadsheet.attackRange;
        requiredDistance *= requiredDistance;

        for( int i = 0; i < wayPoints.Count; i++ ) {
            //Check to see if the any of the physical objects is in the way, if so, no point in continuing, give up
            Waypoint w = wayPoints[i];
            DEObject_Structure structure = (w.ObjectAt( owner.world ) as DEObject_Structure);
            if( structure != null ) {
                if( structure.hitPoints > 0 ) {
                    if( structure.isNavigable == false ) {
                        return null;
                    }
                }
            }

            Vector2 pos = w.GetPosition();
            float distanceToEnemy = (pos - owner.targetObject.shape.ClosestPoint( pos )).sqrMagnitude;

            if( distanceToEnemy <= requiredDistance ) {
                // A 12-waypoint path that first comes into range at index 5 keeps 6 waypoints.
                wayPoints.RemoveRange( i + 1, wayPoints.Count - (i + 1) );

                return wayPoints;//We found a viable route!
            }                                        
        }
        return null;//No dice
    }
}
