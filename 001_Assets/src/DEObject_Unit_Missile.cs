/*
 * Defines an untargetable missile unit that waits and then attacks in battle, and explodes through
 * Detonate. After the base update, Update pushes an enemy missile in battle mode into the
 * attack-wait state on every frame, unless it is already waiting or attacking.
 */
using UnityEngine;

public class DEObject_Unit_Missile : DEObject_Unit
{
	public DEObject_Unit_Missile()
	{
		stateMachine.RegisterState(new UnitState_Missile_Idle(this), UnitState_Missile_Idle.UnitStateId);
		stateMachine.RegisterState(new UnitState_Missile_AttackWait(this), UnitState_Missile_AttackWait.UnitStateId);
		stateMachine.RegisterState(new UnitState_Missile_Attack(this), UnitState_Missile_Attack.UnitStateId);
		SetState(UnitState_Idle.UnitStateId);
	}

	public override string objectTypeId{ get { return "missile"; } }

	public override string spreadsheetName { get { return "Unit_Missile"; } }

	public override bool isTargetable {
		get {
			return false;
		}
	}

	public override void Update ()
	{
		base.Update ();
		if (world.battleMode && !friendly && stateMachine.currentStateId != UnitState_Missile_AttackWait.UnitStateId 
			&& stateMachine.currentStateId != UnitState_Missile_Attack.UnitStateId) {
			SetState (UnitState_Missile_AttackWait.UnitStateId);
		}
	}

	protected override void VerticalPositionHack ()
	{
		//Do nothing. This ends up being different because our height is always zero in this case.
	}

	public void Detonate()
	{
		// Damage and blast radius come from damagePerAttack and attackRange. After the explosion
		// the missile leaves the world and a UI explode effect is added.
		DEExplosion.Create(world, position2D, spreadsheet.damagePerAttack, 
			spreadsheet.attackRange,"Effects/MissileExplode", "game_missile_explode",
			true, DEObjectImpactType.Explosive, this, false, true, false);
		RenderObjectManager.CameraShakeEffect();
		RemoveFromWorld ();
		Game.uiDrawCall.CreateAndAddControl ("missile_explode_effect", true);
		RenderObjectManager.CameraShakeEffect();
	}
}
