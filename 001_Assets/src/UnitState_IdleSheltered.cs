/*
 * Sheltered idle state that pins the unit to its slot on the house and stays only while the house
 * is alive and the unit has not moved. Every 60 updates it searches for a target and switches to
 * Attack if one is within range. Ranged units alternate on a timer between an idle or dance pose
 * and a frozen aiming pose pointed in a random direction.
 */
using UnityEngine;
public class UnitState_IdleSheltered : UnitState
{
    public const int UnitStateId = StateId.IdleSheltered;
    private FindTargetFunc findTarget;

	private int findTargetLoadBalancer;

	private float timer;

	private Vector3 slotPosition = Vector3.zero;

	private bool aiming;

	public UnitState_IdleSheltered(DEObject_Unit owner, FindTargetFunc findTarget) : base(owner)
	{
		this.findTarget = findTarget;
		if (findTarget == null)
		{
			DEDebug.LogError("findTarget is null");
		}
	}

	public override void OnStart(int previousState)
	{
		// owner.house must be non-null on entry.
		slotPosition = owner.house.GetRelativeIdlePositionForHousedUnit(owner);
		owner.SetPosition(owner.house.position3D + slotPosition);
		SetIdleAnim();
	}

	private bool IsStillSheltered()
	{
		// Any movement of the unit or the house beyond 0.01 from the slot (squared 0.0001) ends
		// the shelter.
		return owner.house.hitPoints > 0f && (owner.house.position3D + slotPosition - owner.position3D).sqrMagnitude < 0.0001f;
	}

    public override void Update()
    {
		if (!IsStillSheltered())
		{
			// Converting the 2D position to a Vector3 sets z to 0, taking the unit down from the
			// slot height.
			owner.SetPosition((Vector3)owner.position2D);
			SetState(StateId.Idle);
			return;
		}
		if (owner.hitPoints <= 0f)
		{
			SetState(StateId.Dead);
			return;
		}
		findTargetLoadBalancer++;
		if (findTargetLoadBalancer == 60)
		{
			findTargetLoadBalancer = 0;
			DEObject target = findTarget();
			if (target != null)
			{
				float attackRange = owner.ComputeAttackRange();
				// Range here is measured to the target's centre, not its shape.
				if ((target.position2D - owner.position2D).sqrMagnitude <= attackRange * attackRange)
				{
					owner.targetObject = target;
					SetState(StateId.Attack);
					return;
				}
			}
		}
		if (aiming)
		{
			// Holding frame 0 keeps the aim pose still instead of playing the attack.
			owner.animPlayer.SetFrameNumber(0);
		}
		timer -= DE.gameFrameLength;
		// Only ranged units change pose when the timer expires; for others the timer keeps falling
		// with no effect.
		if (timer <= 0f && owner is DEObject_Unit_RangeAttack)
		{
			// 60% of the switches choose idle and the rest choose aiming.
			if (owner.world.random.next < 0.6f)
			{
				SetIdleAnim();
			}
			else
			{
				SetAimingAnim();
			}
		}
	}

	private void SetIdleAnim()
	{
		string inName = "idle";
		if (owner.house != null && owner.house.isThereAPartyGoingOn)
		{
			inName = "dance";
		}
		owner.animPlayer.SetAnim(inName);
		timer = 2f + 2f * owner.world.random.next;
		aiming = false;
	}

	private void SetAimingAnim()
	{
		Vector2 aimDirection;
		// Random directions are redrawn until one is long enough to define a facing, avoiding a
		// near-zero vector.
		for (aimDirection = Vector2.zero; aimDirection.sqrMagnitude < 0.01f; aimDirection = new Vector2(-1f + 2f * owner.world.random.next, -1f + 2f * owner.world.random.next))
		{
		}
		owner.animPlayer.SetAnim("attack", aimDirection);
		timer = 1f + 1f * owner.world.random.next;
		aiming = true;
	}

	public delegate DEObject FindTargetFunc();
}
