using UnityEngine;

// Describes a state in which a unit hangs around at some position
public class UnitState_Vehicle_RetreatWait : UnitState
{
    public UnitState_Vehicle_RetreatWait(DEObject_Unit owner)
        : base(owner)
    {
    }

	public override void OnStart(int previousState)
	{
        // The brake sound plays only when "open" is not already running, so re-entering this state
        // doesn't replay it.
        if( owner.animPlayer.currentAnimName != "open" )
            AudioManager.Play("game_vehicle_brake", owner);
        owner.animPlayer.SetAnim("open");
	}

    // Update - called at the AI framerate
	public override void Update()
	{
        if (owner.hitPoints <= 0)   // Dead
        {
            SetState(UnitState_Type.STATE_DEAD);         // Go to dead state
            return;
        }
        // The owner must be a DEObject_Vehicle. Once there is no unit left to wait for, move on to
        // area retreat.
        if ((owner as DEObject_Vehicle).FindUnitToWaitFor() == null)
        {
            SetState(UnitState_Type.STATE_RETREAT_AREA); // Other unit has gone - probably stopped.
            return;
        }
    }
}
