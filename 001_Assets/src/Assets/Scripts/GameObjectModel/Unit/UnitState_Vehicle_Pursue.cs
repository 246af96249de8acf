using UnityEngine;

// Describes a state in which a vehicle is chasing another unit or a building.
public class UnitState_Vehicle_Pursue : UnitState_Pursue
{
    public UnitState_Vehicle_Pursue(DEObject_Unit owner) : base(owner)
    {
    }

    // OnStart
    public override void OnStart(int previousState)
    {
        // The path goes to the target object's position at the time of the call. A null path hands
        // over to attack-move.
        wayPoints = AStarSolver.FindWaypoints_Attack(owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, false, false, false);
        // Find road path
        if (wayPoints == null)
        {
            SetState(UnitState_Type.STATE_ATTACK_MOVE);
            return;
        }

        // Remove un-needed waypoints (like local attack is)
        int n;
        // The path is cut at the first waypoint whose tile holds a wall with hit points left. That
        // waypoint and all after it are dropped.
        for (n = 0; n < wayPoints.Count; ++n)
        {
            DEObject_Wall wall = owner.world.navigationGrid[Map.PositionToTileIndex(wayPoints[n].position)] as DEObject_Wall;
            if (wall != null && wall.hitPoints > 0)
            {
                wayPoints.RemoveRange(n, wayPoints.Count - n);
                break;
            }
        }

        if (wayPoints.Count == 0)
        {
            // An empty path means the first waypoint was blocked. Outside battle mode the callback
            // is never called and the vehicle goes idle; in battle mode the callback has already
            // switched to attack-move.
            if (!owner.world.battleMode || !WithinAttackRangeCallBack())
                SetState(UnitState_Type.STATE_IDLE);       // Someone else must have killed it
            return;                                             // Don't pursue anything - already close enough to attack.
        }

        // Initialise animations
        Vector2 direction = wayPoints[0].GetPosition() - owner.position2D;           // Get a view vector towards the next waypoint.
        owner.animPlayer.onlyPerpendicularFacings = true;
        owner.animPlayer.SetAnim("move", direction);

        // Record target position so that we know if it moved or not.
        initialTargetObjectPosition = owner.targetObject.position2D;
		AudioManager.Play("game_vehicle_start", owner);
	}

    // Update - called at the AI framerate
    public override void Update()
    {
        Update_Pursue();

        DEObject_Vehicle veh = owner as DEObject_Vehicle;
        if (veh != null)
            veh.Update_RunOverPedestrians(false);
    }

    // Get movement speed
    protected override float CalcMovementSpeed()
    {
        // The owner must be a DEObject_Vehicle or this line throws. Off-road speed is halved, e.g.
        // 4 per cycle becomes 2.
        float terrainMultiplier = (owner as DEObject_Vehicle).IsOnRoad() ? 1.0f : 0.5f;   // Using DEObject_Vehicle because animationGroup is always "vehicle" for these units
        return owner.spreadsheet.movementPerCycle * speedMultiplier * terrainMultiplier;
    }

    // Call-back class for callers of AttackTargetSelector.SelectTarget_AttackMove
    public override bool WithinAttackRangeCallBack()
    {
        // Reaching attack range always hands over to attack-move and reports true.
        SetState(UnitState_Type.STATE_ATTACK_MOVE);
        return true;
    }
}
