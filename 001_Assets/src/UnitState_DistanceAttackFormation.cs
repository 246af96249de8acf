/*
 * Ranged attack entry state that spreads attackers out: when another same-side attacker already
 * stands at this unit's spot, it searches slots on an arc around the target's closest point, walks
 * to the first usable slot in a straight line, and then switches to EffectiveAttack. Other units
 * running this state publish their chosen slot through targetPosition, so later searchers avoid
 * slots that are claimed but not yet reached. Housed units, units already within 0.5 of the target
 * and units with no crowding attack in place.
 */
using UnityEngine;
public class UnitState_DistanceAttackFormation : UnitState
{
    public const int UnitStateId = StateId.Attack;
    private const float minDistanceForFormation = 0.5f;

    private const float formationLineSize = 8f;

    private const int formationLinePositions = 9;

    private Vector2 targetPosition;

    private bool requireCleanShot;
    /// <summary>
    /// With requireCleanShot set, a slot is only accepted if the owner reports a clear shot to the
    /// target from it.
    /// </summary>
    public UnitState_DistanceAttackFormation(DEObject_Unit owner, bool requireCleanShot) : base(owner)
    {
        this.requireCleanShot = requireCleanShot;
    }

    public override void OnStart(int previousState)
    {
        base.OnStart(previousState);
        if (owner.house != null)
        {
            SetState(StateId.EffectiveAttack);
            return;
        }
        Vector2 closestPoint = owner.targetObject.shape.ClosestPoint(owner.position2D);
        Vector2 fromTarget = owner.position2D - closestPoint;
        if (fromTarget.sqrMagnitude < 0.25f || !IsThereAnotherAttackingUnitAtPos(owner.position2D))
        {
            SetState(StateId.EffectiveAttack);
            return;
        }
        float magnitude = fromTarget.magnitude;
        // The spread angle shrinks as the unit gets farther away: at distance 2 it is 8/4 = 2, so
        // each slot step is 2/9 of that.
        float spreadAngle = formationLineSize / (2f * magnitude);
        targetPosition = owner.position2D;
        for (int i = 0; i < 18; i++)
        {
            if (i < formationLinePositions)
            {
                // The first nine tries alternate sides moving outward, giving slot offsets 1, -1,
                // 2, -2, 3, -3, 4, -4, 5.
                int slotOffset = (i + 2) / 2 * ((i % 2 <= 0) ? 1 : (-1));
                float offsetAngle = spreadAngle / formationLinePositions * slotOffset;
                targetPosition = closestPoint + DE.Rotate(fromTarget, offsetAngle);
                if (!IsThereAnotherAttackingUnitAtPos(targetPosition) && CanMoveInStraightLineTo(targetPosition) && (!requireCleanShot || owner.HasPositionGotClearShotToTarget(targetPosition)))
                {
                    break;
                }
                continue;
            }
            // The next nine tries use random slots from -4 to 5, with no crowding check.
            int randomSlot = -4 + (int)(owner.world.random.nextUint % 10);
            float randomOffsetAngle = spreadAngle / formationLinePositions * randomSlot;
            targetPosition = closestPoint + DE.Rotate(fromTarget, randomOffsetAngle);
            if (CanMoveInStraightLineTo(targetPosition))
            {
                if (!requireCleanShot || owner.HasPositionGotClearShotToTarget(targetPosition))
                {
                    break;
                }
            }
            else
            {
                // A blocked straight line resets the choice to the unit's own position, so if the
                // last try is blocked the unit attacks from where it stands.
                targetPosition = owner.position2D;
            }
        }
        // Either no slot was found or the choice fell back to the unit's own position.
        if (targetPosition == owner.position2D)
        {
            SetState(StateId.EffectiveAttack);
        }
        else
        {
            owner.animPlayer.SetAnim("move", targetPosition - owner.position2D);
        }
    }

    /// <summary>
    /// Counts only other units on the same side in the Attack or EffectiveAttack ids; a unit still
    /// in this formation state is judged by its chosen slot, not its current position.
    /// </summary>
    private bool IsThereAnotherAttackingUnitAtPos(Vector2 pos)
    {
        DEGameState world = owner.world;
        for (int i = 0; i < world.UnitCount(); i++)
        {
            DEObject_Unit unitByIndex = world.GetUnitByIndex(i);
            if (unitByIndex != null && unitByIndex != owner && unitByIndex.friendly == owner.friendly)
            {
                int currentStateId = unitByIndex.stateMachine.currentStateId;
                if (currentStateId == StateId.Attack || currentStateId == StateId.EffectiveAttack)
                {
                    Vector2 otherPos;
                    UnitState_DistanceAttackFormation otherFormationState = unitByIndex.stateMachine.GetState(currentStateId) as UnitState_DistanceAttackFormation;
                    if (otherFormationState != null)
                    {
                        otherPos = otherFormationState.targetPosition;
                    }
                    else
                    {
                        otherPos = unitByIndex.position2D;
                    }
                    // Two spots count as the same when they lie within 0.5 of each other (squared
                    // 0.25).
                    if ((otherPos - pos).sqrMagnitude < 0.25f)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Probes the line in 0.05 steps and checks walkability once for each newly entered tile,
    /// including the first.
    /// </summary>
    private bool CanMoveInStraightLineTo(Vector2 target)
    {
        float stepLength = 0.05f;
        Vector2 probePos = owner.position2D;
        Vector2 normalized = (target - probePos).normalized;
        Vector2 step = normalized * stepLength;
        int lastTileIndex = -1;
        do
        {
            probePos += step;
            int tileIndex = Map.PositionToTileIndex(probePos);
            if (tileIndex != lastTileIndex)
            {
                if (!owner.world.IsWalkable(tileIndex))
                {
                    return false;
                }
                lastTileIndex = tileIndex;
            }
        }
        while ((probePos - target).sqrMagnitude > stepLength);
        return true;
    }

    public override void Update()
    {
        base.Update();
        if (owner.hitPoints <= 0f)
        {
            SetState(StateId.Dead);
            return;
        }
        float maxStep = owner.spreadsheet.movementPerCycle;
        Vector2 toTarget = targetPosition - owner.position2D;
        // The arrival limit is 1.1 times the per-cycle movement, compared with the squared
        // distance.
        if (toTarget.sqrMagnitude <= maxStep * 1.1f)
        {
            SetState(StateId.EffectiveAttack);
            return;
        }
        toTarget = DEMath.MakeLength(toTarget, owner.spreadsheet.movementPerCycle);
        owner.SetPosition(owner.position2D + toTarget);
        owner.animPlayer.UpdateFacing(targetPosition - owner.position2D);
    }
}
