/*
 * Runs a bomber unit in two modes by swapping its whole state set: plant-bomb mode, whose idle
 * target search looks for a wall in the way, and soldier mode, a ranged attacker. Each Configure
 * method clears all states, registers its own set, sets Idle and records the mode in
 * plantBombMode. Update moves friendly units into soldier mode. For other units it counts time
 * spent in the distance attack states and falls back to plant-bomb mode after 3.5 seconds.
 * FindTarget_DemExp drops to soldier mode when it finds no target.
 */
using UnityEngine;
using System.Collections.Generic;

public class DEObject_Unit_DemExp : DEObject_Unit_RangeAttack_Shoot
{
	public delegate void UpdateDelegate(DEObject_Unit_DemExp unit);

	public List<Waypoint> coverPath = null;
	public float timer = 0;
	private bool plantBombMode = false;

	public DEObject_Unit_DemExp()
	{
		// Starts in plant-bomb mode; for a friendly unit, the first Update switches it to soldier
		// mode.
		_isRangedAttackUnit = true;
		ConfigureStates_PlantBombMode ();
		SetState (UnitState_Idle.UnitStateId);
	}

	public override string objectTypeId{ get { return "demexp"; } }

	public override string spreadsheetName { get { return "Unit_DemExp"; } }

	public void ConfigureStates_SoldierMode()
	{
		stateMachine.RemoveAllStates ();
		stateMachine.RegisterState(new UnitState_IdleSheltered(this, FindTarget_ClosestEnemyUnit), UnitState_IdleSheltered.UnitStateId);
		stateMachine.RegisterState(new UnitState_IdleMove(this), UnitState_IdleMove.UnitStateId);
		stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_FavorStructure), UnitState_Idle.UnitStateId);
		stateMachine.RegisterState(new UnitState_IdleWithDelay(this), UnitState_IdleWithDelay.UnitStateId);
		// Soldier mode registers its distance-pursuit state under the melee pursuit id, and
		// plant-bomb mode uses that same id for its own pursue state, so a request for
		// Pursue_Melee reaches whichever mode is loaded.
		stateMachine.RegisterState(new UnitState_Pursue_Distance_NoShootOverWalls(this), UnitState_Pursue_Melee.UnitStateId);
		stateMachine.RegisterState(new UnitState_DistanceAttackFormation(this, true), UnitState_AttackApproach.UnitStateId);
		stateMachine.RegisterState(new UnitState_Attack_Distance(this), UnitState_Attack_Distance.UnitStateId);
		stateMachine.RegisterState(new UnitState_Die(this), UnitState_Die.UnitStateId);
		stateMachine.RegisterState(new UnitState_Defeated(this), UnitState_Defeated.UnitStateId);
		stateMachine.RegisterState(new UnitState_Victorious(this), UnitState_Victorious.UnitStateId);
		stateMachine.RegisterState(new UnitState_Retreat(this), UnitState_Retreat.UnitStateId);
		stateMachine.RegisterState(new UnitState_RetreatAttack(this), UnitState_RetreatAttack.UnitStateId);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), UnitState_RetreatPursue.UnitStateId);
		stateMachine.RegisterState(new UnitState_Knockback(this), UnitState_Knockback.UnitStateId);
		stateMachine.RegisterState(new UnitState_Jailed(this), UnitState_Jailed.UnitStateId);
		stateMachine.RegisterState(new UnitState_JailedMove(this), UnitState_JailedMove.UnitStateId);

		SetState(UnitState_Idle.UnitStateId);
		plantBombMode = false;
	}

	public void ConfigureStates_PlantBombMode()
	{
		stateMachine.RemoveAllStates ();
		stateMachine.RegisterState(new UnitState_Pursue_Melee_DemExp(this), UnitState_Pursue_Melee.UnitStateId);
		stateMachine.RegisterState(new UnitState_DemExp_TakeCover(this), UnitState_DemExp_TakeCover.UnitStateId);
		stateMachine.RegisterState(new UnitState_IdleMove(this), UnitState_IdleMove.UnitStateId);
		stateMachine.RegisterState(new UnitState_Idle(this, FindTarget_DemExp), UnitState_Idle.UnitStateId);
		stateMachine.RegisterState(new UnitState_IdleWithDelay(this), UnitState_IdleWithDelay.UnitStateId);
		stateMachine.RegisterState(new UnitState_Die(this), UnitState_Die.UnitStateId);
		stateMachine.RegisterState(new UnitState_Defeated(this), UnitState_Defeated.UnitStateId);
		stateMachine.RegisterState(new UnitState_Victorious(this), UnitState_Victorious.UnitStateId);
		stateMachine.RegisterState(new UnitState_Retreat(this), UnitState_Retreat.UnitStateId);
		stateMachine.RegisterState(new UnitState_RetreatAttack(this), UnitState_RetreatAttack.UnitStateId);
		stateMachine.RegisterState(new UnitState_RetreatPursue(this), UnitState_RetreatPursue.UnitStateId);
		stateMachine.RegisterState(new UnitState_Knockback(this), UnitState_Knockback.UnitStateId);
		stateMachine.RegisterState(new UnitState_Jailed(this), UnitState_Jailed.UnitStateId);
		stateMachine.RegisterState(new UnitState_JailedMove(this), UnitState_JailedMove.UnitStateId);

		SetState(UnitState_Idle.UnitStateId);
		plantBombMode = true;
	}

	public override void Update ()
	{
		if (friendly && plantBombMode) {
			ConfigureStates_SoldierMode ();
		} else {
			// timer counts only time spent without a break in the two distance attack states; any
			// other state resets it. Example: with a frame length of 0.5, the eighth frame brings
			// it to 4.0 and switches modes, while the seventh, at exactly 3.5, does not pass the
			// strict test.
			timer += DE.gameFrameLength;
			if (stateMachine.currentStateId == UnitState_DistanceAttackFormation.UnitStateId || stateMachine.currentStateId == UnitState_Attack_Distance.UnitStateId) {
				if (timer > 3.5f) {
					ConfigureStates_PlantBombMode ();
					SetState (UnitState_Idle.UnitStateId);
					timer = 0;
				}
			} else {
				timer = 0;
			}
		}
		base.Update ();
	}

	//"Idle"
	protected DEObject FindTarget_DemExp()
	{
		DEObject wall = null;
		// Friendly units skip the search and get null. Otherwise the closest living, targetable,
		// non-wall structure is picked first, and then the first wall found on the path to it
		// takes its place as the target.
		if (!friendly) {
			wall = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Structure> (position2D, 
				delegate(DEObject o) {
					if ((o.hitPoints <= 0 || o is DEObject_Wall) || !o.isTargetable){
						return false;
					}
					return true;
				});
			if (wall != null) {
				List<Waypoint> path = AStarSolver.FindWaypoints (world.navigationGrid, position2D, wall.position2D, true, false, true, true);
				if (path != null) {
					for (int index = 0; index < path.Count; ++index) {
						DEObject currentIndexObject = path [index].ObjectAt (world);
						if (currentIndexObject != null) {
							if (currentIndexObject is DEObject_Wall) {
								wall = currentIndexObject;
								break;
							}
						}
					}
				}

			}

			// With no target the unit becomes a regular soldier; the state set is replaced from
			// inside this idle search, and null is still returned.
			if (wall == null) {
				ConfigureStates_SoldierMode ();
				SetState (UnitState_Idle.UnitStateId);
			}
		}
		return wall;
	}
}
