/// <summary>
/// Waits for a target. In battle mode the vehicle searches whenever it has none, and any target
/// sends it to kPursue. Outside battle mode, a timer of two seconds plus four times random.next is
/// armed on the first update, and when it runs out the vehicle goes to kStopPursue.
/// </summary>
class UnitState_Vehicle_Idle : UnitState
{
	public float timer;

	public UnitState_Vehicle_Idle(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		owner.animPlayer.SetAnim("idle");
		// -1 marks the timer as unarmed, so the first update outside battle mode arms it.
		timer = -1;
	}

	public override void Update()
	{
		base.Update();
		if (owner.hitPoints <= 0)
		{
			SetState(UnitStates.kReset);
			return;
		}

		if (owner.world.battleMode && owner.targetObject == null) {
			owner.targetObject = (owner as DEObject_Vehicle).FindTarget();
		}

		if (!owner.world.battleMode) {
			if (timer > 0) {
				timer -= UnityEngine.Time.deltaTime;
				if (timer <= 0)
				{
					SetState(UnitStates.kStopPursue);
					return;
				}
			}
			else {
				timer = owner.world.random.next * 4f + 2f;
			}
		}


		if (owner.targetObject != null)
		{
			SetState(UnitStates.kPursue);
			return;
		}
	}
}
