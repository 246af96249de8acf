/*
 * Destroys a vehicle: plays the effect, sound and death animation, releases every carried unit,
 * and removes the vehicle on the 100th update. Released units go to kRetreat if the vehicle was in
 * one of the three retreat states, and to kIdle otherwise.
 */
using UnityEngine;

public class UnitState_Vehicle_Dead : UnitState {
	public int deadUpdateCount;
	
	public UnitState_Vehicle_Dead(DEObject_Unit owner) : base(owner) {

	}

	public override void OnStart(int previousState)
	{
		RenderObjectManager.CreatePrefabEffect("Effects/VehicleDestroyed", owner.position3D, 0.4f);
		AudioManager.Play("game_vehicle_destroyed", owner);

		owner.animPlayer.SetAnim("die");
		owner.hitPoints = 0;

		//release units inside
		int nextStateIfUnitGetsDeployed = UnitStates.kIdle;
		switch (previousState) {
			case UnitStates.kRetreatAttack:
			case UnitStates.kRetreatEmbark:
			case UnitStates.kRetreat:
				nextStateIfUnitGetsDeployed = UnitStates.kRetreat;
				break;
			default:
				//nothing
				break;
		};

		DEObject_Vehicle v = owner as DEObject_Vehicle;
		if (v != null) {
			// The loop ends only when DeployUnit has emptied carriedUnits; each unit gets its new
			// state right after it leaves.
			while (v.carriedUnits.Count > 0) {
				var unit = v.DeployUnit();
				unit.SetState(nextStateIfUnitGetsDeployed);
			}
		}

		owner.RegisterKilledUnit();
		
	}

	public override void Update() {
		deadUpdateCount++;
		if (deadUpdateCount >= 100) {
			owner.RemoveFromWorld();
		}
	}

}
