/*
 * Melee attack state that applies the spreadsheet's damagePerAttack to the target through TakeHit
 * on each new frame tagged "do". It leaves for Idle when the target moves out of range, waits for
 * frame 0 before going idle once the target is dead, and goes to Dead when the unit's own hit
 * points run out.
 */
using UnityEngine;
using Priralin;
public class UnitState_Attack_Melee : UnitState_Attack
{
    private UISprite lastFrame;

    public UnitState_Attack_Melee(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(int previousState)
    {
        base.OnStart(previousState);
        lastFrame = null;
        owner.animPlayer.SetAnim("attack", owner.targetObject.position2D - owner.position2D);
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
            if (owner.animPlayer.GetCurrentFrameNumber() == 0)
            {
                SetState(StateId.Idle);
            }
            return;
        }
        float attackRange = owner.ComputeAttackRange() + 0.1f;
        // This vector to the target's closest point is used both for the range test and for
        // facing.
        Vector3 toTarget = owner.targetObject.shape.ClosestPoint(owner.position2D) - owner.position2D;
        if (toTarget.sqrMagnitude > attackRange * attackRange)
        {
            SetState(StateId.Idle);
            return;
        }
        UISprite currentFrame = owner.animPlayer.GetCurrentFrame();
        // The hit is applied only when the frame changes, so a tagged frame shown for several
        // updates deals damage once.
        if (lastFrame != currentFrame)
        {
            string tags = owner.animPlayer.GetCurrentFrame().tags;
            if (tags != null && tags.Contains("do"))
            {
                int damageDelta = owner.spreadsheet.damagePerAttack;
                // The hit direction uses the target's centre rather than the closest point used
                // for the range test.
                owner.targetObject.TakeHit(damageDelta, owner.targetObject.position2D - owner.position2D, owner, true);
            }
        }
        lastFrame = currentFrame;
        owner.animPlayer.UpdateFacing(toTarget);
        UpdateBreakFromWallAttack();
    }
}
