/*
 * Opens the vehicle and lets out one carried unit on the 1st, 21st, 41st update and so on. A brake
 * sound plays first if the vehicle arrived from pursuit. A vehicle with no hit points goes to
 * kReset.
 */
using UnityEngine;

class UnitState_Vehicle_Deploy : UnitState
{
	int counter;
	
	public UnitState_Vehicle_Deploy(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);

		if (previousState == UnitStates.kPursue) {
			AudioManager.Play("game_vehicle_brake", owner);
		}

		owner.animPlayer.SetAnim("open");
		counter = 0;
	}

	public override void Update()
	{
		base.Update();
		if (owner.hitPoints <= 0)
		{
			SetState(UnitStates.kReset);
			return;
		}

		// counter is 0 on the first update, so the first unit leaves at once.
		if (counter++ % 20 == 0)
		{
			(owner as DEObject_Vehicle).DeployUnit();
		}
	}
}
