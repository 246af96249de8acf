/*
 * Gives structures a roster of housed units, a capacity that grows during a timed party, and the
 * routines that move units into and out of that roster. HouseUnit and RestoreUnits tie each
 * HousedUnit record to a live DEObject_Unit and point that unit back at this structure.
 * SendAsReinforcement and LocateAndUnhouseUnit take records out and hand the unit to
 * DoSendReinforcementAI. Party state lives only in partyEndTime: StartParty sets it from world.now
 * plus the spreadsheet duration, Save writes it only while it is still in the future, and
 * isThereAPartyGoingOn and CalcBonusHousingSpace read it.
 */
using UnityEngine;
using Priralin;
using System;
using System.Collections.Generic;

public abstract class DEObject_UnitStorage : DEObject_Structure
{
	///////////
	// SAVEABLE DATA
	///////////
	private HousedUnits _housedUnits = new HousedUnits();

	public int usedHousingSpace{
		get { return housedUnits.totalHousingSpaceUsed; }
	}

	public HousedUnits housedUnits {
		get { return _housedUnits; }
	}


	//Party data
	private DateTime partyEndTime = DateTime.MinValue;

	public virtual bool canThrowParty {
		get { return false; }
	}

	public virtual string partyPrefabName {
		get { return string.Empty; }
	}

	/// <summary>
	/// Needs a world, the current time before partyEndTime, no upgrade in progress and positive hit
	/// points. Because partyEndTime is kept, a party hidden by an upgrade or by zero hit points
	/// counts again if those conditions clear before the end time.
	/// </summary>
	public bool isThereAPartyGoingOn {
		get { return (world != null) && world.now < partyEndTime && !upgrading && hitPoints > 0; }
	}

	/// <summary>
	/// Parsed anew from the partyCost spreadsheet string on every read, so it follows whatever
	/// spreadsheet row is current.
	/// </summary>
	public DECurrencyAmount costToThrowParty {
		get { return DECurrencyAmount.FromString(spreadsheet.GetString ("partyCost", string.Empty)); }
	}

	/// <summary>
	/// Zero whenever no party counts as active, including while upgrading; otherwise the gap from
	/// world.now to partyEndTime.
	/// </summary>
	public TimeSpan partyTimeLeft {
		get { return isThereAPartyGoingOn? partyEndTime.Subtract (world.now) : TimeSpan.Zero; }
	}

	//Constructor
	protected DEObject_UnitStorage ()
	{
	}

	public override DEObjectData Save ()
	{
		DEObjectData result = base.Save();

		if (result != null && housedUnits != null) {
			result.SetData ("housedUnits", housedUnits.Save ());
		}
		// An expired party is left out, so Restore falls back to DateTime.MinValue and the
		// structure loads with no party.
		if (partyEndTime > DE.serverNow) {
			result.SetDate ("partyEndTime", partyEndTime);
		}
		return result;
	}
		
	public override bool Restore(DEObjectData data)
	{
		// Base state must restore first; a failure returns before the roster or the party time is
		// touched.
		if (!base.Restore(data)) {
			return false;
		}
		// A fresh roster drops any records held before; partyEndTime is set before the roster
		// restore, whose result becomes this method's result.
		_housedUnits = new HousedUnits ();
		partyEndTime = data.GetDate ("partyEndTime", DateTime.MinValue);
		return housedUnits.Restore (data.GetData ("housedUnits"));
	}

	public override bool ProcessMessage (DEObjectData message)
	{
		// On removal, and only if the base accepts it, the same message is passed to each housed
		// unit object and the record's object link is cleared; the records themselves stay in the
		// roster.
		if (message.GetString ("id") == "remove") {
			if (base.ProcessMessage (message)) {
				for (int i = 0; i < housedUnits.Size(); i++) {
					if (housedUnits.GetAt (i).obj != null) {
						housedUnits.GetAt (i).obj.ProcessMessage (message);
						housedUnits.GetAt (i).obj = null;
					}
				}
				return true;
			} else {
				return false;
			}
		} else if (message.GetString ("id") == "start_party") {
			return ProcessMessage_StartParty(message);
		} else if (message.GetString ("id") == "group_throw_remote_party") {
			UserMessages.Report (UIText.Get ("party_being_thrown_for_you", message.GetString ("actorName")));
			StartParty ();
			return true;
		} else {
			return base.ProcessMessage (message);
		}
	}

	/// <summary>
	/// Checks run in a fixed order: server flag, no active party, not upgrading, positive cost,
	/// then the currency deduction, so nothing is charged when an earlier check fails.
	/// </summary>
	private bool ProcessMessage_StartParty(DEObjectData message)
	{
		if (!DE.settings.enableParty) {
			DEDebug.LogErrorWithStackTrace ("Cannot start party - feature is disabled on server!");
			return false;
		}

		if (isThereAPartyGoingOn) {
			DEDebug.LogErrorWithStackTrace ("Unable to start a party as there's one going on already!");
			return false;
		}

		if (upgrading) {
			DEDebug.LogErrorWithStackTrace ("Cannot start party while upgrading building!");
			return false;
		}

		DECurrencyAmount partyCost = costToThrowParty;
		if (partyCost.amount <= 0) {
			DEDebug.LogErrorWithStackTrace ("Invalid currency amount for party.");
			return false;
		}

		if (!world.DeductCurrency (partyCost, "party", "house_party")) {
			DEDebug.LogErrorWithStackTrace ("Not enough currency for party.");
			return false;
		}

		if (!StartParty ()) {
			return false;
		}

		// Once the party is on, every housed unit that has a state machine is put back into Idle;
		// null records and records without an object are skipped.
		for (int i = 0; housedUnits != null && i < housedUnits.Size (); i++) {
			DEObject_Unit unit = housedUnits.GetAt (i) == null ? null : housedUnits.GetAt (i).obj;
			if (unit != null && unit.stateMachine != null) {
				unit.SetState (StateId.Idle); //"Idle"
			}
		}

		return true;
	}


	public bool StartParty(){
		// Example: a partyDuration of 2 hours sets partyEndTime to world.now plus 2 hours; a zero,
		// negative or missing duration (default zero) is rejected and partyEndTime keeps its old
		// value.
		TimeSpan partyLength = spreadsheet.GetTimeSpan ("partyDuration", TimeSpan.Zero);
		if(partyLength.TotalSeconds <= 0){
			DEDebug.LogErrorWithStackTrace ("Invalid party length");
			return false;
		}

		partyEndTime = world.now.Add (partyLength);
		AudioManager.Play ("start_party");
		return true;
	}

	public HousedUnit GetHousedUnit(DEObject_Unit unit)
	{
		return housedUnits.GetHousedUnit(unit);
	}

	/// <summary>
	/// Only the party bonus: partyExtraHousingSpace from the spreadsheet while a party is active,
	/// otherwise 0, and 0 as well when the entry is missing.
	/// </summary>
	public virtual int CalcBonusHousingSpace(){
		return isThereAPartyGoingOn ? spreadsheet.GetInt ("partyExtraHousingSpace", 0) : 0;
	}

	/// <summary>
	/// Capacity is 0 off the network, a flat 1000 when the world allows unlimited units, and
	/// otherwise base housingSpace plus the party bonus. Example: housingSpace 20 with a bonus of 5
	/// gives 25; with 22 used, GetHousingSpaceLeft is 3, so HasHousingSpace(3) is true and
	/// HasHousingSpace(4) is false.
	/// </summary>
	public int CalcHousingSpace()
	{
		if (!IsConnectedToNetwork())
		{
			return 0;
		}

		if (!world.unlimitedUnits) {
			return spreadsheet.housingSpace + CalcBonusHousingSpace();
		} else {
			return 1000;
		}
	}

	/// <summary>
	/// If capacity falls below use, for instance when a party ends or the structure leaves the
	/// network, the result goes negative and HasHousingSpace then fails for every positive size.
	/// </summary>
	public int GetHousingSpaceLeft()
	{
		return CalcHousingSpace() - usedHousingSpace;
	}

	public bool HasHousingSpace(int space)
	{
		return GetHousingSpaceLeft () >= space;
	}

	/// <summary>
	/// force skips only the capacity check: the unit is still linked to this house, marked friendly
	/// and added to the world if the world does not have it yet. A null unit always gives false.
	/// </summary>
	public bool HouseUnit(DEObject_Unit unit, bool force=false)
	{
		if (unit != null) {
			if (force || (CalcHousingSpace () - usedHousingSpace) >= unit.spreadsheet.housingSpace) {
				HousedUnit houseUnit = new HousedUnit ();
				houseUnit.objectTypeId = unit.objectTypeId;
				houseUnit.level = unit.level;
				houseUnit.obj = unit;
				houseUnit.houseId = id;
				houseUnit.obj.house = this;
				houseUnit.obj.friendly = true;
				if (!world.HasObject (houseUnit.obj)) {
					world.AddObject (houseUnit.obj);
				}
				housedUnits.Add (houseUnit);
				return true;
			}
		}
		return false;
	}

	public override string ToString ()
	{
		string result = base.ToString ();
		result += "housedUnits follows:\n" + housedUnits.ToString();
		return result;
	}

	///////////////////////////////////////////////////////////
	// Function: RestoreUnits
	// Description: Handle the job of restoring Housed Units that this storage object refers to.
	///////////////////////////////////////////////////////////
	protected void RestoreUnits()
	{
		// Records whose unit type cannot be created are collected and removed after the loop, so
		// the removals do not shift the indices the loop is walking.
		List<HousedUnit> removeUnits = null;
		for (int i = 0; i < housedUnits.Size(); i++) {
			HousedUnit unit = housedUnits.GetAt(i);
			if (unit.obj == null) {
				// A rebuilt unit gets the record's level, joins the world at this structure's
				// position and is linked back here; only then does it pick an idle spot and
				// restore its hit points.
				unit.obj = DEObjectFactory.Create<DEObject_Unit>(unit.objectTypeId);
				if (unit.obj != null) {
					unit.obj.level = unit.level;
					world.AddObject(unit.obj);
					unit.obj.SetPosition(position3D);
					unit.obj.friendly = true;
					unit.obj.house = this;
					unit.obj.GoToNewIdlePosition();
					unit.obj.RestoreHitpoints();
				} else {
					if (removeUnits == null) {
						removeUnits = new List<HousedUnit>();
					}
					removeUnits.Add(unit);
				}
			}
		}
		if (removeUnits != null) {
			for (int i = 0; i < removeUnits.Count; i++) {
				housedUnits.Remove(removeUnits[i]);
			}
		}
	}

	public bool HasUnit(DEObjectDescriptor d, bool removeIt)
	{
		// A null descriptor or roster gives false; otherwise the roster decides the match and
		// whether the record is removed.
		if (d == null || housedUnits == null) {
			return false;
		}
		return housedUnits.HasUnit (d, removeIt);
	}

	public bool IsHoused(DEObject_Unit unit)
	{
		// Compares by object reference, so a null argument matches any record whose unit object is
		// empty.
		for(int i = 0; i < housedUnits.Size(); i++)
		{
			if(housedUnits.GetAt(i).obj == unit)
			{
				return true;
			}
		}
		return false;
	}

	public virtual Vector3 GetRelativeIdlePositionForHousedUnit(DEObject_Unit unit)
	{
		// The warning does not stop the call: the same fixed offset is returned for any unit, and
		// subclasses can override it to place units per structure.
		if (!IsHoused (unit)) {
			DEDebug.LogWarning("This unit is not housed here.");
		}
		return new Vector3(0.1f, -0.1f, -1f);
	}

	public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade)
	{
		///////////
		// Show housing spaces
		///////////
		base.PopulateInfoGrid(addContentLine, forUpgrade);
		// The upgrade preview raises level by one to read next-level values and lowers it straight
		// after, so level ends where it began. The bonus and total lines appear only when the
		// next-level bonus is positive, and CalcBonusHousingSpace gives a bonus only during a
		// party.
		if (forUpgrade) {
			int prevSpace = spreadsheet.housingSpace;
			++level;
			int nextSpace = spreadsheet.housingSpace;
			--level;
			if (nextSpace > 0) {
				addContentLine(UIText.Get("housing_space"), 
					UpgradeDeltaDelegate(prevSpace, nextSpace));
				prevSpace = CalcBonusHousingSpace ();
				++level;
				nextSpace = CalcBonusHousingSpace ();
				--level;
				if (nextSpace > 0) {
					addContentLine (UIText.Get ("housing_space_bonus"), 
						UpgradeDeltaDelegate (prevSpace, nextSpace));

					prevSpace = CalcHousingSpace ();
					++level;
					nextSpace = CalcHousingSpace ();
					--level;
					addContentLine (UIText.Get ("housing_space_total"), 
						UpgradeDeltaDelegate (prevSpace, nextSpace));
				}
			} 
		} else if (spreadsheet.housingSpace > 0) {
			addContentLine(UIText.Get("housing_space"), 
				delegate() {
				return spreadsheet.housingSpace.ToString();
			});

			// The bonus and total lines are added only if a bonus exists when the grid is built;
			// after that, their delegates recompute the values each time they are called.
			if (CalcBonusHousingSpace () > 0) {
				addContentLine (UIText.Get ("housing_space_bonus"), 
					delegate() {
						return "#FFFF00FF+" + CalcBonusHousingSpace ().ToString ();
					});

				addContentLine (UIText.Get ("housing_space_total"), 
					delegate() {
						return "#55FF55FF" + CalcHousingSpace ();
					});
			}
		}

		addContentLine(null, null, true);

		//How many units are housed/supported here.
		if (CalcHousingSpace() > 0 && !(this is DEObject_Hutch)) {
			addContentLine (UIText.Get ("housing_space_used"), 
				delegate() {
				return usedHousingSpace.ToString ();
			});
		}
		addContentLine(null, null, true);
	}

	public bool SendAsReinforcement(DEObjectDescriptor descriptor)
	{
		// Removes the first record whose level and type both match; the descriptor's houseId plays
		// no part. True is returned even when that record had no unit object, and in that case
		// nothing is sent away.
		for (int i = 0; descriptor != null && housedUnits != null && i < housedUnits.Size(); i++) {
			HousedUnit unit = housedUnits.GetAt(i);
			if (unit != null && unit.level == descriptor.level && unit.objectTypeId == descriptor.objectTypeId) {
				housedUnits.Remove(unit);
				if (unit.obj != null) {
					DoSendReinforcementAI(unit.obj);
					unit.obj.houseId = -1;
				}
				return true;
			}
		}
		return false;
	}

	private static void DoSendReinforcementAI(DEObject_Unit unit)
	{
		// A unit without the idle-move state is removed from the world at once. Otherwise its
		// position picker always returns one fixed point, with the Vector2 widened to a Vector3
		// with z 0, and reaching that point removes the unit from the world.
		if (unit == null) {
			return;
		}
		
		//Move away to the right and don't come back.
		UnitState_IdleMove idleMove = unit.stateMachine.GetState(UnitState_IdleMove.UnitStateId) as UnitState_IdleMove;
		if (idleMove == null) {
			DEDebug.LogError("Unit doesn't have the UnitState_IdleMove state! Killing it immediately.");
			unit.RemoveFromWorld();
		} else {
			idleMove.selectIdlePositionFunc = delegate(DEObject_Unit owner, out Vector3 pos)
			{
				pos = new Vector2(48.5f, 0.5f);
				return true;
			};
			idleMove.reachDestinationFunc = delegate()
			{
				unit.RemoveFromWorld();
			};
			unit.stateMachine.SetState(UnitState_IdleMove.UnitStateId);
		}
	}

	/// <summary>
	/// Returns the housing space the donated unit took up, or 0 when no matching unit was found.
	/// </summary>
	public static int DonateUnitLocal(DEGameState world, DEObjectData descriptorData)
	{
		DEObject_Unit unit = LocateAndUnhouseUnit(world, descriptorData);
		if (unit == null) {
			DEDebug.LogError ("DoUnitDispatch - failed locating unit");
			return 0;
		}

		DoSendReinforcementAI(unit);
		return unit.spreadsheet.housingSpace;
	}

	///////////////////////////////////////////////////
	// Function: LocateAndUnhouseUnit
	// Description: static function to encapsulate the logic that's involved in searching for a unit
	//              from a descriptor given.
	///////////////////////////////////////////////////
	protected static DEObject_Unit LocateAndUnhouseUnit(DEGameState world, DEObjectData unitDescriptorData)
	{
		HousedUnit unit = null;
		DEObjectDescriptor unitDescriptor = DEObjectDescriptor.FromData (unitDescriptorData);
		if (unitDescriptor == null) {
			DEDebug.LogError ("Unable to restore unit descriptor");
			return null;
		}
		DEDebug.Log("unitDescriptor.houseId=" + unitDescriptor.houseId + " unitDescriptor.level=" + unitDescriptor.level + " unitDescriptor.objectTypeId = " + unitDescriptor.objectTypeId);

		///////////
		// Find the available units.
		///////////
		List<HousedUnit> availableUnits = world.ListAvailableUnits(false);
		// Takes the first available entry that has a live unit object and matches on type and
		// level only; houseId is logged but not compared. The unit's house link is cleared only
		// after world.HasUnit succeeds with the flag set.
		for(int i = 0; i < availableUnits.Count; i++) {
			if (availableUnits[i].obj != null) {
				DEDebug.Log("availableUnits[i].objectTypeId = " + availableUnits[i].objectTypeId);
				DEDebug.Log("availableUnits[i].level = " + availableUnits[i].level);

				if (availableUnits[i].objectTypeId == unitDescriptor.objectTypeId &&
				    availableUnits[i].level == unitDescriptor.level) {
					unit = availableUnits[i];
					break;
				}
			}
		}
		if (unit == null || unit.obj == null) {
			DEDebug.LogError ("Unable to locate unit to dispatch!!");
			return null;
		}
		if (!world.HasUnit(unit, true)) {
			DEDebug.LogError ("Unable to re-house unit");
			return null;
		}
		unit.obj.house = null;

		return unit.obj;
	}

	public static bool IsTherePartyGoingOn(DEGameState world)
	{
		// Stops at the first storage structure with an active party; a null world gives false.
		for(int i = 0; world != null && i < world.ObjectCount(); i++) {
			DEObject_UnitStorage structure = world.GetObjectByIndex (i) as DEObject_UnitStorage;
			if (structure != null && structure.isThereAPartyGoingOn) {
				return true;
			}
		}
		return false;
	}
}
