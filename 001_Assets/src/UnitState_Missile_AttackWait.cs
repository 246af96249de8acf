/*
 * Holds the missile idle after its position is chosen, then switches to kAttack once more than two
 * seconds of deltaTime have passed.
 */
using UnityEngine;

internal class UnitState_Missile_AttackWait : UnitState
{
	public const int UnitStateId = StateId.Attack;
	float timer;
	public UnitState_Missile_AttackWait(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		owner.animPlayer.SetAnim("idle");
		AudioManager.Play("game_missile_position_selected", owner);

		timer = 0;
	}

	public override void Update()
	{
		base.Update();

		timer += Time.deltaTime;

		if (timer > 2f)
		{
			SetState(UnitStates.kAttack);
			return;
		}

	}
}
