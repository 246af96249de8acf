using UnityEngine;

public class UnitState_Vehicle_RetreatPursue : UnitState_Retreat
{

    public UnitState_Vehicle_RetreatPursue(DEObject_Unit owner)
        : base(owner)
    {
    }

    protected override void LocateVehicle()
    {
        // Do nothing - this is the whole point of this state class.
    }

	public override void OnStart(int previousState)
	{
        vehiclePathfinding = true;      // Key difference with its parent UnitState_Retreat
		base.OnStart(previousState);
		AudioManager.Play("game_vehicle_start", owner);
	}
};
