using UnityEngine;

// Describes a state in which a vehicle is driving towards a position.
public class UnitState_Vehicle_PursuePosition : UnitState_Vehicle_Pursue
{
    /// <summary>
    /// This must be set before the state starts, because OnStart reads it. It defaults to the
    /// origin.
    /// </summary>
    public Vector2 targetPosition = Vector2.zero;

    public UnitState_Vehicle_PursuePosition(DEObject_Unit owner)
        : base(owner) 
    {
    }

    // OnStart
    public override void OnStart(int previousState)
    {
        // This path is aimed at targetPosition, and unlike the base OnStart it is not trimmed at
        // walls.
        wayPoints = AStarSolver.FindWaypoints_Attack(owner.world.navigationGrid, owner.position2D, targetPosition, false, false, false);
        // Find road path
        if (wayPoints == null)
        {
            SetState(UnitState_Type.STATE_ATTACK_MOVE);
            return;
        }

        // Initialise animations
        Vector2 direction = wayPoints[0].GetPosition() - owner.position2D;           // Get a view vector towards the next waypoint.
        owner.animPlayer.onlyPerpendicularFacings = true;
        owner.animPlayer.SetAnim("move", direction);

        // Record target position so that we know if we moved or not.
        initialTargetObjectPosition = targetPosition;
		AudioManager.Play("game_vehicle_start", owner);
	}

    // Update - called at the AI framerate
    public override void Update()
    {
        Update_Pursue();

        (owner as DEObject_Vehicle).Update_RunOverPedestrians(true);        // Kill people without mercy
    }

    // Call-back class for callers of AttackTargetSelector.SelectTarget_AttackMove
    public override bool WithinAttackRangeCallBack()
    {
        SetState(UnitState_Type.STATE_ATTACK_MOVE);
        return true;
    }
}
