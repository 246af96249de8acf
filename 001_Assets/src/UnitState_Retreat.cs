/*
 * Sends a unit off the map by pathing it to the nearest map edge. It starts fading once only the
 * final waypoint is left and is removed on the 61st faded update. Every 10 to 19 updates it checks
 * for a same-side vehicle within 5 units to board, switching to kRetreatEmbark. On a random timer
 * in seconds it looks for an enemy in attack range and switches to kRetreatAttack. Because
 * UnitState_RetreatAttack returns here, OnStart plans a fresh path each time.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitState_Retreat : UnitState
{
	public const int UnitStateId = StateId.Retreat;
	public List<Waypoint> wayPoints;
	int fadingOutFrames;
	
	float attackTimer;





	int locateVehicleTimer;
	/// <summary>
	/// A subclass may set this flag; its negation is passed as the last argument to
	/// AStarSolver.FindWaypoints_Attack.
	/// </summary>
	protected bool vehiclePathfinding;

	public UnitState_Retreat(DEObject_Unit owner) : base(owner)
	{
	}

	public override void OnStart(int previousState)
	{
		owner.targetObject = null;
		fadingOutFrames = 0;
		ResetAttackTimer();
		ResetLocateVehicleTimer();

		Vector2 retreatToHere = Vector2.zero, actualTarget = Vector2.zero;
		Map.FindClosestEdge(owner.position2D,
				out retreatToHere,
				out actualTarget);

		// A zero retreatToHere is taken to mean no edge was found, so the unit resets instead of
		// retreating.
		if (retreatToHere == Vector2.zero)
		{
			DEDebug.LogError("target is Vector2.zero");
			SetState(UnitStates.kReset);
			return;
		}

		wayPoints = AStarSolver.FindWaypoints_Attack(owner.world.navigationGrid,
				owner.position2D,
				retreatToHere,
				true, true, !vehiclePathfinding);
		if (wayPoints == null)
		{
			wayPoints = new List<Waypoint>();
		}
		
		// actualTarget is appended after the path, so the list always holds at least this one
		// waypoint. The fade-out test on a count of one fires when only this waypoint remains.
		wayPoints.Add(new Waypoint(actualTarget));

		Vector2 v = wayPoints[0].GetPosition() - owner.position2D;
		owner.animPlayer.SetAnim("move", v);
	}

	void ResetAttackTimer()
	{
		attackTimer = owner.world.random.next * owner.spreadsheet.retreatShootMaxTime;
	}

	void ResetLocateVehicleTimer() {
		// Counted in updates, not seconds. For example, nextUint 37 gives 10 + 7 = 17.
		locateVehicleTimer = 10 + (int)(owner.world.random.nextUint % 10);
	}


	protected virtual void LocateVehicle()
	{
		// Picks the closest living vehicle on the owner's side within 5 units, comparing squared
		// distance against 25.
		owner.targetObject = owner.world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Vehicle>(owner.position2D, (o) =>
		{
			if (o.hitPoints <= 0)
			{
				return false;
			}

			var vehicle = o as DEObject_Vehicle;
			if (vehicle != null && vehicle.friendly == owner.friendly)
			{
				var d = (vehicle.position2D - owner.position2D).sqrMagnitude;

				if (d < 5f * 5f)
				{
					return true;
				}
			}

			return false;
		});
	}

	DEObject FindRetreatTarget()
	{
		float attackRange = owner.spreadsheet.attackRange;
		// Skips dead objects, same-side units, walls and projectiles, and accepts anything else
		// within attackRange, compared as squared distance.
		DEObject target = owner.world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>(owner.position2D, (o) => {
			if (o.hitPoints <= 0)
			{
				return false;
			}

			DEObject_Unit ou = o as DEObject_Unit;
			if (ou != null && ou.friendly == owner.friendly)
			{
				//the retreating units won't attack their own units
				return false;
			}

			if (o is DEObject_Wall)
			{
				//the retreating units won't attack any walls
				return false;
			}

			//NOTE: Don't attack projectiles

			if (o is DEObject_Projectile)
			{
				return false;
			}
	
			return (o.position2D - owner.position2D).sqrMagnitude < attackRange * attackRange;
		});

		return target;
	}

	public override void OnEnd(int nextState)
	{
		wayPoints = null;
	}

	public override void Update()
	{
		if (owner.hitPoints <= 0)
		{
			SetState(UnitStates.kReset);
			return;
		}

		if (wayPoints.Count <= 1)
		{
			owner.shouldFadeOut = true;
		}

		if (owner.shouldFadeOut)
		{
			if (++fadingOutFrames > 60)
			{
				owner.RemoveFromWorld();
				return;
			}
		}

		if (--locateVehicleTimer <= 0)
		{
			LocateVehicle();

			if (owner.targetObject != null)
			{
				SetState(UnitStates.kRetreatEmbark);

				//set the target objects state that the unit is embarking

				if (owner != null && owner.targetObject != null)
					(owner.targetObject as DEObject_Vehicle).stateMachine.SetState(UnitStates.kRetreat);

				// Returns right after the handover, so the unit does not move this update.
				return;
			}
			else
			{
				ResetLocateVehicleTimer();
			}
		}

		attackTimer -= Time.deltaTime;
		if (attackTimer <= 0)
		{
			// find target to attack
			var target = FindRetreatTarget();
			if (target != null)
			{
				owner.targetObject = target;
				// If the switch is refused, the timer is reset and the unit keeps walking this
				// update.
				if (SetState(UnitStates.kRetreatAttack))
				{
					return;
				}
			}
			ResetAttackTimer();
		}

		if (wayPoints.Count == 0)
		{
			return;
		}

		float m = owner.spreadsheet.movementPerCycle;
		Vector2 v = wayPoints[0].GetPosition() - owner.position2D;
		// Moves a full step m toward the current waypoint. Once within one step, it drops that
		// waypoint and steps m toward the next one instead, so the unit never stops on a waypoint.
		if (v.sqrMagnitude > m * m)
		{
			v = v.MakeLength(m);
			owner.SetPosition(owner.position2D + v);
		}
		else
		{
			wayPoints.RemoveAt(0);
			if (wayPoints.Count == 0)
			{
				return;
			}
			v = wayPoints[0].GetPosition() - owner.position2D;
			v = v.MakeLength(m);
			owner.SetPosition(owner.position2D + v);
		}

		// Facing follows the step just taken.
		owner.animPlayer.UpdateFacing(v);
	}

}
