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
		Vector2 vector = owner.lastHitDirection;
		if (vector.sqrMagnitude < 1E-07f)
		{
			if (owner.targetObject != null)
			{
				vector = owner.targetObject.position2D - owner.position2D;
			}
			else
			{
				vector = Vector2.one;
			}
		}
		if (!owner.animPlayer.SetAnim("die", vector) && !owner.animPlayer.SetAnim("die"))
		{
			DEDebug.LogError("Failed setting die anim");
		}
		deadUpdateCount = 0;
		owner.RegisterKilledUnit();
		startingZ = owner.position3D.z;
	}

	public override void Update()
	{
		Vector2 vector = owner.lastHitDirection;
		if (vector.sqrMagnitude < 1E-07f)
		{
			if (owner.targetObject != null)
			{
				vector = owner.position2D - owner.targetObject.position2D;
			}
			else
			{
				vector = Vector2.one;
			}
		}
		int num = 30 - deadUpdateCount;
		if (num < 0)
		{
			num = 0;
		}
		vector = vector.normalized * 0.0028f * num;
		owner.SetPosition(owner.position2D + vector);
		float x = (float)deadUpdateCount / 30f;
		float z = DE.BounceFunction(x, 0.5f, 1f, 0.75f, 0.5f, 0f) + startingZ;
		owner.SetPosition(new Vector3(owner.position2D.x, owner.position2D.y, z));
		deadUpdateCount++;
		if (deadUpdateCount >= 100)
		{
			owner.RemoveFromWorld();
		}
	}
}
