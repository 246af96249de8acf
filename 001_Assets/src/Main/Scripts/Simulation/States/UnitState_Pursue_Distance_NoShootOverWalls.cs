/*
 * Melee-style pursuit for a ranged unit: in range, it attacks only with a clear shot to the target
 * and otherwise keeps following its path.
 */
using UnityEngine;

public class UnitState_Pursue_Distance_NoShootOverWalls : UnitState_Pursue_Melee
{
    public UnitState_Pursue_Distance_NoShootOverWalls( DEObject_Unit owner ) : base( owner )
	{
	}

    public override bool WithinAttackRangeCallBack()
    {
        if( owner.HasClearShotToTarget() ) {
            SetState( StateId.Attack );
            return true;
        }
        return false;
    }
}
