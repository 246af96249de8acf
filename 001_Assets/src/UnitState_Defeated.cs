/*
 * Loops the idle animation from a random starting frame so defeated units do not play in step, and
 * does nothing on update.
 */
using UnityEngine;

public class UnitState_Defeated : UnitState
{
	public const int UnitStateId = StateId.Defeated;
	public UnitState_Defeated(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		owner.animPlayer.SetAnim("idle");
		// Example: with 8 frames and nextUint 21, playback starts at frame 5.
		owner.animPlayer.SetFrameNumber((int)(owner.world.random.nextUint % owner.animPlayer.GetCurrentAnimTotalFrames()));
	}

	public override void Update()
	{
	}
}
