using System;
using System.Collections.Generic;
using UnityEngine;

// Apparently, this is the state that vehicles use while cruising on roads when they don't have a target, and are
// not fleeing from angry pedestrians.
public class UnitState_Vehicle_IdleMove : UnitState
{
    List<Waypoint> wayPoints;           // A list of road tiles to move along
    float movementPerCycle;             // How much to move in a single update cycle
    float waitForUnitTimer;             // Time before we give up waiting for another vehicle to give way

	// Keep track of how long since we last played the car horn sound - we don't want to use it too frequently.
	static DateTime lastPlayedHornSound = DateTime.MinValue;

    // Constructor
    public UnitState_Vehicle_IdleMove(DEObject_Unit owner) : base(owner)
    {
    }

    // OnStart
    public override void OnStart(int previousState)
    {
        // Initialise local class data
        movementPerCycle = owner.spreadsheet.movementPerCycle;
        Vector3 pos;
        // The target is any road tile picked at random, and it may be the tile the vehicle already
        // stands on.
        SelectNewIdleTargetPosition(owner, out pos);
        wayPoints = AStarSolver.FindWaypoints_Attack(owner.world.navigationGrid, owner.position2D, pos, false, false, false);
            // Find something interesting to move towards

        // If we got a valid pathfind
        if (wayPoints != null)
        {
            // Initialise animations
            Vector2 direction = wayPoints[0].GetPosition() - owner.position2D;
            owner.animPlayer.SetAnim("move", direction);
        }
        else                // We didn't get a valid pathfind
        {
            // With no path, wayPoints stays null, so Update would also drop to idle if it ran
            // before the state changes.
            SetState(UnitState_Type.STATE_IDLE);
        }
    }

    // Find a new position to drive to, or perhaps even the same one that we've already driven to.
    public static void SelectNewIdleTargetPosition(DEObject_Unit owner, out Vector3 pos)
    {
        int numRoads = owner.world.CountObjectsOfType<DEObject_Road>();

        // With no roads, pos falls back to the origin and the caller still pathfinds towards it.
        if (numRoads == 0)
        {
            DEDebug.LogError("No roads in this city?");
            pos = Vector3.zero;
            return;
        }

        // numRoads is positive here and the modulo runs before the cast, so the index is always in
        // 0..numRoads-1. For example, a random value of 7 with 3 roads picks road 1.
        pos = owner.world.GetNTHObjectOfType<DEObject_Road>((int)(owner.world.random.nextUint % numRoads)).position2D;
    }

    // OnEnd
    public override void OnEnd(int nextState)
    {
        // Clearing the timer means a later OnStart never begins with a leftover wait.
        wayPoints = null;
        waitForUnitTimer = 0;
    }

    // Basically this means we're in the middle of the road, waiting for another vehicle to drive past before we can continue.
    // Perhaps, after waiting for a while with nobody detecting us, we go and find a new place to drive to.
    // Also - the horn sound. If we start waiting, we blow the horn, but not more than once every 20 seconds.
    bool Update_WaitForOtherUnits()
    {
        int ourTile = Map.PositionToTileIndex(owner.position2D);
        // -1 stands for "no next tile" when only the current waypoint is left.
        int nextTile = wayPoints.Count <= 1 ? -1 : Map.PositionToTileIndex(wayPoints[1].position);

        // Look for another unit which is in the middle of the road. 
        for (int n = 0; n < owner.world.UnitCount(); ++n)
        {
            DEObject_Unit unit = owner.world.GetUnitByIndex(n);
            if (unit == null || unit == owner)
                continue;

            int unitTile = Map.PositionToTileIndex(unit.position2D);
            if (unitTile == ourTile || unitTile == nextTile)                // We are in the middle of the road. Give way if possible.
            {
                // Another vehicle on our own tile releases us at once, so two vehicles sharing a
                // tile keep driving rather than waiting on each other.
                if (unit is DEObject_Vehicle && unitTile == ourTile)        // The other unit is in the exact same tile we're in....!   
                {
                    waitForUnitTimer = 0.0f; // released
                    return false;
                }
                else
                {
                    // A timer at or below zero marks a fresh wait. Blow the horn, then start the
                    // timer at 1 so later frames skip this branch.
                    if (waitForUnitTimer <= 0.0f)
                    {
                        // lastPlayedHornSound is static, so the 20-second gap is shared by all
                        // vehicles, not kept per vehicle.
                        if ((DE.serverNow.Subtract(lastPlayedHornSound)).TotalSeconds > 20)
                        {
							AudioManager.Play("car_horn", owner);
							lastPlayedHornSound = DE.serverNow;
						}

                        waitForUnitTimer = 1;
                    }

                    waitForUnitTimer += DE.gameFrameLength;
                    // The timer starts at 1, so the vehicle gives up after about 9 seconds of game
                    // frames.
                    if (waitForUnitTimer > 10)
                    {
                        waitForUnitTimer = 0.0f;
                        // OnStart is called directly, not through SetState, to pick a new road and
                        // path while staying in this state.
                        OnStart(owner.stateMachine.currentStateId);   // Find a new route.
                    }
                    return true;
                }
            }
        }

        if (waitForUnitTimer > 0)                                           // There isn't another unit there, but this counts for a while anyway..
        {
            // Clamping to 2 ends a long wait at most 2 seconds after the blocker leaves. For
            // example, a timer at 8 becomes 2 and then counts down each frame.
            waitForUnitTimer = DE.Min(waitForUnitTimer, 2);     // Fudge to avoid waits in the middle of the road, after other vehicles have gone past. More than 2 sec is too long.
            waitForUnitTimer -= DE.gameFrameLength;
            if (waitForUnitTimer > 0.0f)
                return true;
        }

        waitForUnitTimer = 0;
        return false;
    }

    // Update - called at the AI framerate
    public override void Update()
    {
        // Re-apply the move animation whenever another animation has replaced it, facing the next
        // waypoint.
        if( wayPoints != null && wayPoints.Count > 0 && !owner.animPlayer.currentAnimName.Contains("move") )
        {
            Vector2 direction = wayPoints[0].GetPosition() - owner.position2D;           // Get a view vector towards the next waypoint.
            owner.animPlayer.SetAnim("move", direction);
        }
        // While waiting, nothing below runs this frame, including the wall and hit point checks.
        if (Update_WaitForOtherUnits())
            return;

        if (wayPoints != null)
        {
            int tile = Map.PositionToTileIndex(wayPoints[0].position);
            // A wall now on the next waypoint's tile makes the path stale, so the vehicle returns
            // to idle.
            if (Map.IsValidTileIndex(tile) && owner.world.navigationGrid[tile] is DEObject_Wall)
            {
                SetState(UnitState_Type.STATE_IDLE);  // New path required.
                return;
            }
        }

        if (owner.hitPoints <= 0)
            SetState(UnitState_Type.STATE_DEAD);

        if (wayPoints == null || wayPoints.Count == 0)
        {
            SetState(UnitState_Type.STATE_IDLE);
            return;
        }

        // Movement till end of wayPoints[0].
        Vector2 delta = wayPoints[0].GetPosition() - owner.position2D;
        if (delta.sqrMagnitude <= movementPerCycle*1.1f)
        {
            wayPoints.RemoveAt(0);
            if (wayPoints.Count == 0)
            {
                SetState(UnitState_Type.STATE_IDLE);
                return;
            }
        }

        // Make delta have magnitude "movementPerCycle"
        delta = DEMath.MakeLength(delta, movementPerCycle);

        // Move this way
        owner.SetPosition(owner.position2D + delta);

        // Set facing direction towards the next waypoint.
        owner.animPlayer.UpdateFacing(wayPoints[0].GetPosition() - owner.position2D);
    }

}
