using UnityEngine;
public class UnitState_DistanceAttackFormation : UnitState
{
    public const int UnitStateId = StateId.Attack;
    private const float minDistanceForFormation = 0.5f;

    private const float formationLineSize = 8f;

    private const int formationLinePositions = 9;

    private Vector2 targetPosition;

    private bool requireCleanShot;
    public UnitState_DistanceAttackFormation(DEObject_Unit owner, bool requireCleanShot) : base(owner)
    {
        this.requireCleanShot = requireCleanShot;
    }

    public override void OnStart(int previousState)
    {
        base.OnStart(previousState);
        if (owner.house != null)
        {
            SetState(4);
            return;
        }
        Vector2 vector = owner.targetObject.shape.ClosestPoint(owner.position2D);
        Vector2 vector2 = owner.position2D - vector;
        if (vector2.sqrMagnitude < 0.25f || !IsThereAnotherAttackingUnitAtPos(owner.position2D))
        {
            SetState(4);
            return;
        }
        float magnitude = vector2.magnitude;
        float num = 8f / (2f * magnitude);
        targetPosition = owner.position2D;
        for (int i = 0; i < 18; i++)
        {
            if (i < 9)
            {
                int num2 = (i + 2) / 2 * ((i % 2 <= 0) ? 1 : (-1));
                float offsetAngle = num / 9f * num2;
                targetPosition = vector + DE.Rotate(vector2, offsetAngle);
                if (!IsThereAnotherAttackingUnitAtPos(targetPosition) && CanMoveInStraightLineTo(targetPosition) && (!requireCleanShot || owner.HasPositionGotClearShotToTarget(targetPosition)))
                {
                    break;
                }
                continue;
            }
            int num3 = -4 + (int)(owner.world.random.nextUint % 10);
            float offsetAngle2 = num / 9f * num3;
            targetPosition = vector + DE.Rotate(vector2, offsetAngle2);
            if (CanMoveInStraightLineTo(targetPosition))
            {
                if (!requireCleanShot || owner.HasPositionGotClearShotToTarget(targetPosition))
                {
                    break;
                }
            }
            else
            {
                targetPosition = owner.position2D;
            }
        }
        if (targetPosition == owner.position2D)
        {
            SetState(4);
        }
        else
        {
            owner.animPlayer.SetAnim("move", targetPosition - owner.position2D);
        }
    }

    private bool IsThereAnotherAttackingUnitAtPos(Vector2 pos)
    {
        DEGameState world = owner.world;
        for (int i = 0; i < world.UnitCount(); i++)
        {
            DEObject_Unit unitByIndex = world.GetUnitByIndex(i);
            if (unitByIndex != null && unitByIndex != owner && unitByIndex.friendly == owner.friendly)
            {
                int currentStateId = unitByIndex.stateMachine.currentStateId;
                if (currentStateId == 3 || currentStateId == 4)
                {
                    Vector2 vector;
                    UnitState_DistanceAttackFormation unitState_DistanceAttackFormation = unitByIndex.stateMachine.GetState(currentStateId) as UnitState_DistanceAttackFormation;
                    if (unitState_DistanceAttackFormation != null)
                    {
                        vector = unitState_DistanceAttackFormation.targetPosition;
                    }
                    else
                    {
                        vector = unitByIndex.position2D;
                    }
                    if ((vector - pos).sqrMagnitude < 0.25f)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    private bool CanMoveInStraightLineTo(Vector2 target)
    {
        float num = 0.05f;
        Vector2 vector = owner.position2D;
        Vector2 normalized = (target - vector).normalized;
        Vector2 vector2 = normalized * num;
        int num2 = -1;
        Vector2 vector4;
        do
        {
            vector += vector2;
            int num3 = Map.PositionToTileIndex(vector);
            if (num3 != num2)
            {
                if (!owner.world.IsWalkable(num3))
                {
                    return false;
                }
                num2 = num3;
            }
            Vector2 vector3 = vector - target;
            vector4 = vector3;
        }
        while (vector4.sqrMagnitude > num);
        return true;
    }

    public override void Update()
    {
        base.Update();
        if (owner.hitPoints <= 0f)
        {
            SetState(9);
            return;
        }
        float num = owner.spreadsheet.movementPerCycle;
        Vector2 vector = targetPosition - owner.position2D;
        if (vector.sqrMagnitude <= num * 1.1f)
        {
            SetState(4);
            return;
        }
        vector = DEMath.MakeLength(vector, owner.spreadsheet.movementPerCycle);
        owner.SetPosition(owner.position2D + vector);
        owner.animPlayer.UpdateFacing(targetPosition - owner.position2D);
    }
}
