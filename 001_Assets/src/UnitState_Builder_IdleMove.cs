/*
 * Builder walk state that picks a point on the edge of the target structure and moves straight to
 * it one step per cycle, then switches to Build. SelectNewIdleTargetPosition is public and static
 * and returns false, leaving the position unchanged, when the unit has no target.
 */
using UnityEngine;
public class UnitState_Builder_IdleMove : UnitState
{
    public const int UnitStateId = StateId.IdleMove;
    private Vector2 targetPosition;

	public UnitState_Builder_IdleMove(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		if (SelectNewIdleTargetPosition(owner, out targetPosition))
		{
			Vector2 inDirection = targetPosition - owner.position2D;
			owner.animPlayer.SetAnim("move", inDirection);
		}
		else
		{
			DEDebug.LogError("Unable to find target position for builder.");
		}
	}

	public static bool SelectNewIdleTargetPosition(DEObject_Unit owner, out Vector2 pos)
	{
		if (owner.targetObject != null)
		{
			FShape_Rect targetBounds = FShape_Rect.CreateBoundingRect(owner.targetObject.shape);
			// Shrinking the bounding rect to 90% keeps the chosen point just inside the building's
			// outline.
			targetBounds.size *= 0.9f;
			// The edge parameter is 0.5 plus a quarter of the world's random value, so the builder
			// stays within one band of the perimeter.
			pos = targetBounds.ClockwiseEdgePosition(owner.world.random.next * 0.25f + 0.5f);
			return true;
		}
		pos = owner.position2D;
		return false;
	}

	public override void Update()
	{
		if (owner.hitPoints <= 0f)
		{
			SetState(StateId.Dead);
			return;
		}
		float maxStep = owner.spreadsheet.movementPerCycle;
		Vector2 toTarget = targetPosition - owner.position2D;
		// Arrival is tested against the squared distance, with 1.1 times the per-cycle movement as
		// the limit.
		if (toTarget.sqrMagnitude <= maxStep * 1.1f)
		{
			SetState(StateId.Build);
			return;
		}
		toTarget = DEMath.MakeLength(toTarget, owner.spreadsheet.movementPerCycle);
		owner.SetPosition(owner.position2D + toTarget);
		owner.animPlayer.UpdateFacing(targetPosition - owner.position2D);
	}
}
