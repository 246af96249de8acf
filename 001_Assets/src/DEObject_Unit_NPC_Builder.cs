/*
 * Defines a friendly builder unit run by builder-specific idle, pursue, move and build states,
 * starting in Builder_Idle. It registers no attack or knockback state. The empty crosshair
 * override means no crosshair effect is updated for it.
 */
using UnityEngine;

public class DEObject_Unit_NPC_Builder : DEObject_Unit_NPC
{
	public DEObject_Unit_NPC_Builder(){
		friendly = true;
		stateMachine.RegisterState(new UnitState_Builder_Idle(this), UnitState_Builder_Idle.UnitStateId);
		stateMachine.RegisterState(new UnitState_Builder_Pursue(this), UnitState_Builder_Pursue.UnitStateId);
		stateMachine.RegisterState(new UnitState_Builder_IdleMove(this), UnitState_Builder_IdleMove.UnitStateId);
		stateMachine.RegisterState(new UnitState_Builder_Build(this), UnitState_Builder_Build.UnitStateId);
		stateMachine.RegisterState(new UnitState_Die(this), UnitState_Die.UnitStateId);
		stateMachine.RegisterState(new UnitState_Defeated(this), UnitState_Defeated.UnitStateId);
		stateMachine.RegisterState(new UnitState_Victorious(this), UnitState_Victorious.UnitStateId);
		stateMachine.RegisterState(new UnitState_Retreat(this), UnitState_Retreat.UnitStateId);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), UnitState_RetreatPursue.UnitStateId);
		stateMachine.RegisterState(new UnitState_Jailed(this), UnitState_Jailed.UnitStateId);
		stateMachine.RegisterState(new UnitState_JailedMove(this), UnitState_JailedMove.UnitStateId);
		SetState(UnitState_Builder_Idle.UnitStateId);
	}

	public override string objectTypeId{ get { return "builder"; } }

	public override string spreadsheetName { get { return "Unit_Builder"; } }

	protected override void Update_CrossHairEffect ()
	{
		//Do nothing.
	}
}
