/*
 * Plays the idle animation on start and leaves all other behaviour to the base state.
 */
using UnityEngine;

internal class UnitState_Missile_Idle : UnitState
{
	public const int UnitStateId = StateId.Idle;
	public UnitState_Missile_Idle(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		owner.animPlayer.SetAnim("idle");
	}

	public override void Update()
	{
		base.Update();
	}
}
