/*
 * General idle state that searches for targets through the supplied delegates and moves to Pursue
 * when one is found. Friendly units wander off through IdleMove when a random timer runs out, and
 * units with a live non-House shelter and a registered IdleSheltered state head back to it.
 * Searches are spaced 60 updates apart by findTargetLoadBalancer. The idle or dance animation is
 * chosen on the first update rather than in OnStart, so a state that hands over at once never sets
 * it.
 */
using UnityEngine;
public class UnitState_Idle : UnitState
{
    public const int UnitStateId = StateId.Idle;
    public const string danceAnimName = "dance";

    private int idleTimer;

    private FindTargetFunc findTarget;

    private FindTargetFunc findSecondaryTarget;

    private int activeCount;

    protected int findTargetLoadBalancer;

    private bool idleAnimSet;

    public UnitState_Idle(DEObject_Unit owner, FindTargetFunc findTarget) : base(owner)
    {
        Setup(owner, findTarget, null);
    }

    public UnitState_Idle(DEObject_Unit owner, FindTargetFunc findTarget, FindTargetFunc findSecondaryTarget) : base(owner)
    {
        Setup(owner, findTarget, findSecondaryTarget);
    }

    private void Setup(DEObject_Unit owner, FindTargetFunc findTarget, FindTargetFunc findSecondaryTarget)
    {
        this.findTarget = findTarget;
        this.findSecondaryTarget = findSecondaryTarget;
        if (findTarget == null)
        {
            DEDebug.LogError("findTarget is null");
        }
    }

    public override void OnStart(int previousState)
    {
        if (owner != null && owner.world != null)
        {
            // The wander timer is 300 plus 350 times the world's random value, counted in updates.
            idleTimer = (int)(300f + 350f * owner.world.random.next);
        }
        else
        {
            idleTimer = 400;
        }
        // activeCount lives on this state object, so only the first entry over the object's
        // lifetime starts with a zero timer and makes a friendly unit wander at once.
        if (activeCount++ == 0)
        {
            idleTimer = 0;
        }
        // The large value makes the first Update pass the 60 threshold, so a search runs
        // immediately.
        findTargetLoadBalancer = 1000000;
        // Coming back from Pursue triggers an immediate search; if it succeeds the state has
        // already changed and the animation flag is left alone.
        if (previousState == StateId.Pursue && DoFindTargetAndPursue())
        {
            return;
        }
        idleAnimSet = false;
    }

    private void SetIdleAnim()
    {
        DEObject_UnitStorage house = owner.house;
        // Dance is picked, when the animation exists, on a coin flip or always while the house is
        // holding a party.
        if (owner != null && owner.world != null && owner.animPlayer.HasAnim("dance") && (owner.world.random.next < 0.5f || (house != null && house.isThereAPartyGoingOn)))
        {
            owner.animPlayer.SetAnim("dance");
        }
        else
        {
            owner.animPlayer.SetAnim("idle");
        }
    }

    private bool DoFindTargetAndPursue()
    {
        if (owner.world != null)
        {
            findTargetLoadBalancer = 0;
            owner.targetObject = findTarget();
            if (owner.targetObject != null)
            {
                SetState(StateId.Pursue);
                return true;
            }
            if (findSecondaryTarget != null)
            {
                // The secondary search runs only when the primary one finds nothing.
                owner.targetObject = findSecondaryTarget();
                if (owner.targetObject != null)
                {
                    SetState(StateId.Pursue);
                    return true;
                }
            }
        }
        return false;
    }

    public override void Update()
    {
        // SetState returns false when no IdleSheltered state is registered, so such units carry on
        // with normal idling.
        if (owner.IsSheltered() && SetState(StateId.IdleSheltered))
        {
            return;
        }
        if (owner.hitPoints <= 0f)
        {
            SetState(StateId.Dead);
            return;
        }
        findTargetLoadBalancer++;
        if (findTargetLoadBalancer >= 60)
        {
            findTargetLoadBalancer = 0;
            if (DoFindTargetAndPursue())
            {
                return;
            }
        }
        if (!idleAnimSet)
        {
            SetIdleAnim();
            idleAnimSet = true;
        }
        if (owner.friendly)
        {
            if (--idleTimer <= 0)
            {
                SetState(StateId.IdleMove);
            }
        }
        // Runs even if the timer above already switched state, so a unit with a live non-House
        // shelter is sent to IdleMove, which walks it back to its slot.
        if (owner.house != null && !(owner.house is DEObject_House) && owner.house.hitPoints > 0f && owner.stateMachine.GetState(StateId.IdleSheltered) != null)
        {
            SetState(StateId.IdleMove);
        }
    }

    public delegate DEObject FindTargetFunc();
}
