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
			FShape_Rect fShape_Rect = FShape_Rect.CreateBoundingRect(owner.targetObject.shape);
			fShape_Rect.size *= 0.9f;
			pos = fShape_Rect.ClockwiseEdgePosition(owner.world.random.next * 0.25f + 0.5f);
			return true;
		}
		pos = owner.position2D;
		return false;
	}

	public override void Update()
	{
		if (owner.hitPoints <= 0f)
		{
			SetState(9);
			return;
		}
		float num = owner.spreadsheet.movementPerCycle;
		Vector2 vector = targetPosition - owner.position2D;
		if (vector.sqrMagnitude <= num * 1.1f)
		{
			SetState(11);
			return;
		}
		vector = DEMath.MakeLength(vector, owner.spreadsheet.movementPerCycle);
		owner.SetPosition(owner.position2D + vector);
		owner.animPlayer.UpdateFacing(targetPosition - owner.position2D);
	}
}
