/*
 * Ranged attack state that keeps the unit facing its target and, each time the animation reaches a
 * new frame tagged "do", has the owner fire through DEObject_Unit_RangeAttack. It returns to Idle
 * when the target dies or leaves range, and goes to Dead when the unit's own hit points reach
 * zero.
 */
using UnityEngine;
using Priralin;
public class UnitState_Attack_Distance : UnitState_Attack
{
    public const int UnitStateId = StateId.EffectiveAttack;
    private UISprite lastFrame;

    public UnitState_Attack_Distance(DEObject_Unit owner) : base(owner)
    {
    }

    protected void DoFire()
    {
        DEObject_Unit_RangeAttack rangedUnit = owner as DEObject_Unit_RangeAttack;
        if (rangedUnit != null)
        {
            rangedUnit.DoFire();
        }
        else
        {
            DEDebug.LogError("Unable to cast owner to DEObject_Unit_RangeAttack");
        }
    }

    public override void OnStart(int previousState)
    {
        base.OnStart(previousState);
        lastFrame = null;
        // owner.targetObject must be non-null on entry because its position is read straight away.
        Vector3 toTarget = owner.targetObject.position2D - owner.position2D;
        owner.animPlayer.SetAnim("attack", toTarget);
        owner.animPlayer.UpdateFacing(toTarget);
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0f)
        {
            SetState(StateId.Dead);
            return;
        }
        if (owner.targetObject == null || owner.targetObject.hitPoints <= 0f)
        {
            // With attackBreakLoopWait set, the unit waits for frame 0 so the current attack loop
            // plays out before it goes idle.
            if (!owner.spreadsheet.attackBreakLoopWait || owner.animPlayer.GetCurrentFrameNumber() == 0)
            {
                SetState(StateId.Idle);
            }
            return;
        }
        float attackRange = owner.ComputeAttackRange() + 0.1f;
        // Range is measured to the closest point of the target's shape, with a 0.1 margin, so
        // large targets can be hit from their edge.
        if ((owner.targetObject.shape.ClosestPoint(owner.position2D) - owner.position2D).sqrMagnitude > attackRange * attackRange)
        {
            SetState(StateId.Idle);
            return;
        }
        UISprite currentFrame = owner.animPlayer.GetCurrentFrame();
        // Comparing against lastFrame fires once per tagged frame even when that frame stays on
        // screen over several updates.
        if (lastFrame != currentFrame && currentFrame.tags != null && currentFrame.tags.Contains("do"))
        {
            DoFire();
        }
        lastFrame = currentFrame;
        owner.animPlayer.UpdateFacing(owner.targetObject.position2D - owner.position2D);
        UpdateBreakFromWallAttack();
    }
}
