/*
 * Death state that plays a die animation facing the hit, registers the kill, slides the body back
 * with a decaying step and bounces its height for 30 frames. It removes the unit from the world
 * after 100 updates.
 */
using UnityEngine;
using Priralin;
public class UnitState_Die : UnitState
{
    public const int UnitStateId = StateId.Dead;
    public const int totalDeadFrames = 100;

    private const int movebackFrames = 30;

    public int deadUpdateCount;

    private float startingZ;

    public UnitState_Die(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		Vector2 hitDirection = owner.lastHitDirection;
		// With no recorded hit direction it faces the target, or falls back to a diagonal when
		// there is no target.
		if (hitDirection.sqrMagnitude < 1E-07f)
		{
			if (owner.targetObject != null)
			{
				hitDirection = owner.targetObject.position2D - owner.position2D;
			}
			else
			{
				hitDirection = Vector2.one;
			}
		}
		// Tries the directional die animation first, then the plain one.
		if (!owner.animPlayer.SetAnim("die", hitDirection) && !owner.animPlayer.SetAnim("die"))
		{
			DEDebug.LogError("Failed setting die anim");
		}
		deadUpdateCount = 0;
		owner.RegisterKilledUnit();
		startingZ = owner.position3D.z;
	}

	public override void Update()
	{
		Vector2 fallDirection = owner.lastHitDirection;
		if (fallDirection.sqrMagnitude < 1E-07f)
		{
			if (owner.targetObject != null)
			{
				// Here the fallback points away from the target, so the body falls back from its
				// attacker.
				fallDirection = owner.position2D - owner.targetObject.position2D;
			}
			else
			{
				fallDirection = Vector2.one;
			}
		}
		int framesLeft = movebackFrames - deadUpdateCount;
		if (framesLeft < 0)
		{
			framesLeft = 0;
		}
		// The slide shrinks linearly: update 0 moves 0.0028 times 30, or 0.084, update 29 moves
		// 0.0028, and from update 30 onward it does not move.
		fallDirection = fallDirection.normalized * 0.0028f * framesLeft;
		owner.SetPosition(owner.position2D + fallDirection);
		float x = (float)deadUpdateCount / movebackFrames;
		// The height bounce is driven by the fraction of the 30 moveback frames that have elapsed,
		// added to the height recorded at the start.
		float z = DE.BounceFunction(x, 0.5f, 1f, 0.75f, 0.5f, 0f) + startingZ;
		owner.SetPosition(new Vector3(owner.position2D.x, owner.position2D.y, z));
		deadUpdateCount++;
		if (deadUpdateCount >= totalDeadFrames)
		{
			owner.RemoveFromWorld();
		}
	}
}
