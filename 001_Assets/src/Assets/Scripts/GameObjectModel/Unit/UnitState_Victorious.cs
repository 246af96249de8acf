using UnityEngine;

// A unit that displays 'victorious' stuff.
public class UnitState_Victorious : UnitState
{
    public const int UnitStateId = StateId.Victorious;
    public UnitState_Victorious(DEObject_Unit owner)
        : base(owner) 
    {
    }

	public override void OnStart(int previousState)
	{
		owner.animPlayer.SetAnim("dance");
        owner.animPlayer.SetFrameNumber((int)(owner.world.random.nextUint % owner.animPlayer.GetCurrentAnimTotalFrames()));
    }

    // Update - called at the AI framerate
	public override void Update()
	{
	}
}
