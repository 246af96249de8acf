/*
 * Base for vehicles that carry other units as HousedUnit records. Cargo is loaded once from
 * spreadsheet rows on the first Update. Enter turns a live unit into a record and takes it out of
 * the world, and DeployUnit turns the newest record back into a unit beside the vehicle.
 * Subclasses choose targets by overriding FindTarget and may override carriedUnits to supply the
 * list from elsewhere.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class DEObject_Vehicle : DEObject_Unit
{
	public enum VehicleStates { GO_TO_STRUCTURE = StateId.Pursue_Position, STRUCTURE_BUILDING = StateId.Pursue, STRUCTURE_UPGRADING = StateId.Retreat_Pursue }
	private bool initialised;
	protected List<HousedUnit> _carriedUnits;

	public DEObject_Vehicle()
	{
		_takeHitParticleEffectType = "Effects/TakeHit_Vehicle";
		_takeHitSoundEffectType = "vehicle_take_hit";
	}

	/// <summary>
	/// The list is created on first use, so this getter never returns null, though overrides may.
	/// </summary>
	public virtual List<HousedUnit> carriedUnits
	{
		get
		{
			if (_carriedUnits == null)
				_carriedUnits = new List<HousedUnit>();
			return _carriedUnits;
		}
	}

	public void InitEmptyContainer()
	{
		_carriedUnits = new List<HousedUnit>();
	}

	/// <summary>
	/// Returns the closest same-side, non-vehicle unit other than this one whose squared distance
	/// is under 10.2, which is within about 3.19 units. It returns null when there is none.
	/// </summary>
	public DEObject_Unit FindUnitToWaitFor()
	{
		DEObject_Unit unit = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(position2D, delegate(DEObject o)
		{
			if (o == this)
				return false;
			var u = o as DEObject_Unit;
			if (u == null)
				return false;
			if (u is DEObject_Vehicle)
				return false;
			if (u.friendly != friendly)
				return false;
			return (u.position2D - position2D).sqrMagnitude < 10.2f;
		});
		return unit;
	}

	/// <summary>
	/// When HousedUnit.FromUnit returns null, the unit stays in the world and nothing is stored.
	/// </summary>
	public void Enter(DEObject_Unit unit)
	{
		if (unit != null)
		{
			HousedUnit housedUnit = HousedUnit.FromUnit(unit);
			if (housedUnit != null)
			{
				carriedUnits.Add(housedUnit);
				unit.RemoveFromWorld();
			}
		}
		else
		{
			DEDebug.LogError("Vehicle.Enter - unit is null");
		}
	}

	/// <summary>
	/// Returns null when nothing is carried. Units leave last in, first out and take the vehicle's
	/// side. With the offset on, the unit lands at the centre of the vehicle's tile, shifted on x
	/// and y by world.random.next minus 0.45.
	/// </summary>
	public DEObject_Unit DeployUnit(bool useRandomOffset = true)
	{
		Vector3 position = position3D;
		if (useRandomOffset)
		{
			Vector3 offset = new Vector3(-0.45f + world.random.next, -0.45f + world.random.next, 0.0f);
			position = (Vector3)Map.TileIndexToCentre(Map.PositionToTileIndex(position2D)) + offset;
		}
		// The null test matters for overrides such as the van's, whose getter can return null.
		if (carriedUnits != null && carriedUnits.Count > 0)
		{
			HousedUnit housedUnit = carriedUnits[carriedUnits.Count - 1];
			carriedUnits.RemoveAt(carriedUnits.Count - 1);
			var obj = housedUnit.InstantiateAsUnit();
			obj.friendly = friendly;
			world.AddObject(obj);
			obj.SetPosition(position);
			return obj;
		}
		return null;
	}

	public virtual DEObject FindTarget()
	{
		return world.RetrieveFirst<DEObject_Mansion>();
	}

	public bool IsOnRoad()
	{
		int index = Map.PositionToTileIndex(position2D);
		return world != null && (index >= 0 && index < world.navigationGrid.Length) && world.navigationGrid[index] is DEObject_Road;
	}

	/// <summary>
	/// Reads rows carried_units_0, carried_units_1 and so on until the first missing index. Each
	/// row holds typeId,level,count; for example "soldier,3,2" creates two soldiers at level 3 and
	/// enters both. Short or non-numeric rows are logged and skipped, and an unknown type is logged
	/// and ends that row.
	/// </summary>
	private void Init()
	{
		for (int index = 0; spreadsheet.HasRow(this, "carried_units_" + index); ++index)
		{
			string[] entryFields = spreadsheet.GetString("carried_units_" + index, string.Empty).Split(',');
			int unitCount;
			int unitLevel;
			if (entryFields.Length < 3 || !int.TryParse(entryFields[1], out unitLevel) || !int.TryParse(entryFields[2], out unitCount))
			{
				DEDebug.LogError("Error on carried_units_" + index + " entry of " + objectTypeId);
			}
			else
			{
				string typeId = entryFields[0];
				for (int i = 0; i < unitCount; ++i)
				{
					DEObject_Unit obj = DEObjectFactory.Create(typeId) as DEObject_Unit;
					if (obj == null)
					{
						DEDebug.LogError("cannot create unit type '" + typeId + "' (parent vehicle is " + objectTypeId + ")");
						break;
					}
					obj.level = unitLevel;
					Enter(obj);
				}
			}
		}
	}

	public override void Update()
	{
		if (!initialised)
		{
			Init();
			initialised = true;
		}
		base.Update();
	}

	/// <summary>
	/// Kills every living non-vehicle unit within squared distance 1.0 by dealing its full
	/// remaining hit points, with the hit directed along its offset from the vehicle. Same-side
	/// units count only when friendlyUnitsToo is true.
	/// </summary>
	public void Update_RunOverPedestrians(bool friendlyUnitsToo)
	{
		for (int index = 0; index < world.UnitCount(); ++index)
		{
			DEObject_Unit unitByIndex = world.GetUnitByIndex(index);
			if (unitByIndex != null && !(unitByIndex is DEObject_Vehicle) && unitByIndex.hitPoints > 0.0f)
			{
				if (friendlyUnitsToo || unitByIndex.friendly != friendly)
				{
					Vector2 offset = unitByIndex.position2D - position2D;
					if (offset.sqrMagnitude < 1.0)
					{
						unitByIndex.TakeHit(unitByIndex.hitPoints, offset, this, false);
						AudioManager.Play("pedestrian_ranoverbyvehicle", unitByIndex);
						RenderObjectManager.CreatePrefabEffect("Effects/PedestrianRanOverByVehicle", unitByIndex.position3D + new Vector3(0.0f, 0.0f, 1f), 0.5f);
					}
				}
			}
		}
	}
}
