/*
 * Defines a melee character with its own type id and spreadsheet name. The constructor registers
 * its full state set and starts it in Idle. Idle searches with the structure-favoring finder,
 * while the sheltered idle state uses the closest-enemy finder, so the target it picks depends on
 * which idle state is running. It has no ranged or retreat-attack state, but it does include
 * Knockback and both jailed states.
 */
using UnityEngine;

public class DEObject_Unit_DerHammer : DEObject_Unit_Character
{
	public DEObject_Unit_DerHammer()
	{
		stateMachine.RegisterState(new UnitState_Pursue_Melee(this), UnitState_Pursue_Melee.UnitStateId);
		stateMachine.RegisterState(new UnitState_Attack_Melee(this), UnitState_Attack_Melee.UnitStateId);
		stateMachine.RegisterState(new UnitState_IdleMove(this), UnitState_IdleMove.UnitStateId);
		stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_FavorStructure), UnitState_Idle.UnitStateId);
		stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_ClosestEnemyUnit), UnitState_IdleSheltered.UnitStateId);
		stateMachine.RegisterState(new UnitState_IdleWithDelay(this), UnitState_IdleWithDelay.UnitStateId);
		stateMachine.RegisterState(new UnitState_Die(this), UnitState_Die.UnitStateId);
		stateMachine.RegisterState(new UnitState_Defeated(this), UnitState_Defeated.UnitStateId);
		stateMachine.RegisterState(new UnitState_Victorious(this), UnitState_Victorious.UnitStateId);
		stateMachine.RegisterState(new UnitState_Retreat(this), UnitState_Retreat.UnitStateId);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), UnitState_RetreatPursue.UnitStateId);
		stateMachine.RegisterState(new UnitState_Jailed(this), UnitState_Jailed.UnitStateId);
		stateMachine.RegisterState(new UnitState_JailedMove(this), UnitState_JailedMove.UnitStateId);
		stateMachine.RegisterState(new UnitState_Knockback(this), UnitState_Knockback.UnitStateId);

		SetState(UnitState_Idle.UnitStateId);
	}

	public override string objectTypeId{ get { return "derHammer"; } }

	public override string spreadsheetName { get { return "Unit_DerHammer"; } }
}
