/*
 * Starts the missile at height 100 and lowers it by 0.5 per update, not per second, detonating
 * once it drops below 1. From 100 that happens on the 199th update, at height 0.5.
 * RegisterKilledUnit is called at launch, before detonation.
 */
using UnityEngine;

internal class UnitState_Missile_Attack : UnitState
{
	public const int UnitStateId = StateId.EffectiveAttack;
	public UnitState_Missile_Attack(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		base.OnStart(previousState);
		owner.animPlayer.SetAnim("attack");

		AudioManager.Play("game_missile_launch", owner);
		Vector3 pos = owner.position3D;
		pos.z = 100;
		owner.SetPosition(pos);

		owner.RegisterKilledUnit();
	}

	public override void Update()
	{
		base.Update();
		Vector3 pos = owner.position3D;
		pos.z = pos.z - 0.5f;
		owner.SetPosition(pos);

		if (pos.z < 1f)
		{
			(owner as DEObject_Unit_Missile).Detonate();
		}
	}
}
