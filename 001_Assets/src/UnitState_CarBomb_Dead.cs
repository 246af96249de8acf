/*
 * When the car bomb dies it explodes with its spreadsheet damage, shakes the camera and registers
 * the kill. It does not call the base OnStart, so the vehicle destruction effect and the release
 * of carried units are skipped. The inherited Update still removes the car bomb later.
 */
using UnityEngine;

public class UnitState_CarBomb_Dead : UnitState_Vehicle_Dead {
	
	public UnitState_CarBomb_Dead(DEObject_Unit owner) : base(owner) {
		
	}

	public override void OnStart(int previousState) {
		DEExplosion.Create(owner.world, owner.position2D, owner.spreadsheet.damagePerAttack, 3.5f, "Effects/CarBombExplode", "carbomb_explode", false, FRAction.Damage, owner, false);
		RenderObjectManager.CameraShakeEffect();
		AudioManager.Play("game_vehicle_destroyed", owner);
		owner.animPlayer.SetAnim("die");
		owner.hitPoints = 0;
		owner.RegisterKilledUnit();		
	}
}
