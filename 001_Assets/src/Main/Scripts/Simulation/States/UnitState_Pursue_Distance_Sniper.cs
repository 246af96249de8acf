/*
 * Ranged pursuit that, every 60 updates, asks FindTarget_Sniper for a target and, when that target
 * differs from the current one, switches to it and sets the pursue state.
 */
using UnityEngine;

public class UnitState_Pursue_Distance_Sniper : UnitState_Pursue_Distance
{
    private float cyclesToTryTarget;
    public UnitState_Pursue_Distance_Sniper( DEObject_Unit owner ) : base( owner )
	{
	}

	public override void OnStart( int previousState )
	{
        base.OnStart( previousState );
        cyclesToTryTarget = 60;
    }

    public override void Update()
    {
        base.Update();

        if( --cyclesToTryTarget <= 0 ) {
            cyclesToTryTarget = 60;
            DEObject newTarget = (owner as DEObject_Unit_Sniper).FindTarget_Sniper();
            if( newTarget != owner.targetObject ) {
                owner.targetObject = newTarget;
                SetState( UnitStateEnum.pursue );
            }
        }        
    }
}
