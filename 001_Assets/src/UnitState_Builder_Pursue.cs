using System.Collections.Generic;
using UnityEngine;
public class UnitState_Builder_Pursue : UnitState
{
    public const int UnitStateId = StateId.Pursue;
    private List<Waypoint> wayPoints;

	public UnitState_Builder_Pursue(DEObject_Unit owner) : base(owner)
	{
	}

	private DEObject_Structure FindTarget()
	{
		DEObject_Structure tmp = owner.world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Structure>(owner.position2D, delegate(DEObject o)
		{
			DEObject_Structure dEObject_Structure = o as DEObject_Structure;
			if (dEObject_Structure == null || !dEObject_Structure.upgrading)
			{
				return false;
			}
			DEObject_Unit_NPC_Builder[] objects = owner.world.GetObjects<DEObject_Unit_NPC_Builder>(null, 4);
			for (int i = 0; objects != null && i < objects.Length && objects[i] != null; i++)
			{
				if (objects[i].targetObject == dEObject_Structure)
				{
					return false;
				}
			}
			return true;
		});
		if (tmp == null)
		{
			tmp = owner.house;
		}
		return tmp;
	}

	public override void OnStart(int previousState)
	{
		if (owner.targetObject == null)
		{
			owner.targetObject = FindTarget();
		}
		if (owner.world.battleMode && owner.world.HasAttackingUnits())
		{
			owner.targetObject = owner.house;
		}
		else if (owner.targetObject != null && owner.world.updateCount <= 1)
		{
			owner.SetPosition(owner.targetObject.position2D);
			SetState(11);
			return;
		}
		wayPoints = AStarSolver.FindWaypoints_Attack(owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, true, true, true);
		Vector2 inDirection = wayPoints[0].GetPosition() - owner.position2D;
		owner.animPlayer.SetAnim("move", inDirection);
	}

    public override void OnEnd(int nextState)
    {
		wayPoints = null;
    }

	public override void Update()
	{
		if (owner.hitPoints <= 0f)
		{
			SetState(9);
			return;
		}
		DEObject_Structure dEObject_Structure = owner.targetObject as DEObject_Structure;
		if ((dEObject_Structure == null || !dEObject_Structure.upgrading || dEObject_Structure.hitPoints <= 0f) && dEObject_Structure != owner.house && !owner.world.battleMode)
		{
			owner.targetObject = null;
			SetState(5);
			return;
		}
		if (dEObject_Structure == owner.house && !owner.world.battleMode)
		{
			DEObject_Structure dEObject_Structure2 = FindTarget();
			if (dEObject_Structure2 != dEObject_Structure)
			{
				owner.targetObject = null;
				SetState(5);
				return;
			}
		}
		float num = owner.spreadsheet.movementPerCycle;
		Vector2 vector = wayPoints[0].GetPosition() - owner.position2D;
		if (vector.sqrMagnitude > num * num)
		{
			vector = DEMath.MakeLength(vector, num);
			owner.SetPosition(owner.position2D + vector);
		}
		else
		{
			wayPoints.RemoveAt(0);
			if (wayPoints.Count == 0)
			{
				if (owner.targetObject == owner.house)
				{
					DEObject_Hutch dEObject_Hutch = owner.house as DEObject_Hutch;
					owner.RemoveFromWorld();
					dEObject_Hutch.builder = null;
					owner.hitPoints = 0f;
					return;
				}
				SetState(8);
				return;
			}
			int num2 = Map.PositionToTileIndex(owner.position2D);
			if (num2 >= 0 && num2 < owner.world.navigationGrid.Length && owner.world.navigationGrid[num2] == owner.targetObject && owner.world.navigationGrid[num2] != owner.house)
			{
				SetState(8);
				return;
			}
			vector = wayPoints[0].GetPosition() - owner.position2D;
			if (vector.sqrMagnitude > 0.0001f)
			{
				vector = DEMath.MakeLength(vector, num);
				owner.SetPosition(owner.position2D + vector);
			}
		}
		owner.animPlayer.UpdateFacing(vector);
	}
}
