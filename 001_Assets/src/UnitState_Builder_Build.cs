/*
 * Builder state that plays a build animation at its target structure while that structure is
 * upgrading. After more than 101 updates it hands over to IdleMove, which picks a new spot around
 * the building and then returns here. It goes back to Pursue when the job ends or when attackers
 * appear in battle mode.
 */
using UnityEngine;
public class UnitState_Builder_Build : UnitState
{
    public const int UnitStateId = StateId.Build;
    private int updateCount;

    /// <summary>
    /// This private flag is set once and never cleared in this class, so the build sound plays only
    /// on the first entry of this state object.
    /// </summary>
    private bool playedBuildSound;

    public UnitState_Builder_Build(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(int previousState)
    {
        // Falls back to the attack animation when the unit has no build animation.
        if (!owner.animPlayer.SetAnim("build", owner.targetObject.position2D - owner.position2D))
        {
            owner.animPlayer.SetAnim("attack", owner.targetObject.position2D - owner.position2D);
        }
        updateCount = 0;
        if (!playedBuildSound)
        {
            AudioManager.Play("game_builder_build", owner.position2D);
            playedBuildSound = true;
        }
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0f)
        {
            SetState(StateId.Dead);
            return;
        }
        DEObject_Structure building = owner.targetObject as DEObject_Structure;
        if (building == null || !building.upgrading || building.hitPoints <= 0f)
        {
            // Clearing the target makes Pursue search for a new job or head home.
            owner.targetObject = null;
            SetState(StateId.Pursue);
            return;
        }
        if (owner.world.battleMode && owner.world.HasAttackingUnits())
        {
            SetState(StateId.Pursue);
            return;
        }
        updateCount++;
        if (updateCount > 101)
        {
            SetState(StateId.IdleMove);
        }
        Vector2 toTarget = owner.targetObject.position2D - owner.position2D;
        owner.animPlayer.UpdateFacing(toTarget);
    }
}
