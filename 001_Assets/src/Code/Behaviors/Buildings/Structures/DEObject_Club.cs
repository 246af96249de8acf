/*
 * Runs the building that holds donated troops. It tracks a 30 minute cooldown on troop requests,
 * handles synchronized request, dispatch and receive messages, and during battle sends housed
 * units out when an enemy comes within attack range. ProcessMessage routes messages by their id. A
 * dispatch is checked against the world's available units before any unit is donated, and received
 * units are rebuilt from descriptors and housed here. Update runs the deployment check on every
 * 45th call. A deployed unit loses its Stand state, which keeps it from being chosen again, and
 * gets a new idle behaviour.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Priralin;

using UnityEngine;

public class DEObject_Club : DEObject_Bunker
{
	/// <summary>
	/// Gold charged per unit of free housing space when requesting before the cooldown ends; see
	/// totalCostToRequestNow.
	/// </summary>
	public const int specialCurrencyCostToRequestNowPerHousingSpace = 2;
	public const int minutesBetweenTroopRequests = 30;
	/// <summary>
	/// Deducted by DeductCurrencyForGroupCreation.
	/// </summary>
	public const int requiredCurrency = 40000;
	
	/// <summary>
	/// Housed units placed lower than this on z count as being on the ground floor.
	/// </summary>
	private const float groundFloorHeight = 0.2f;
	
	public List<HousedUnit> forcesToDeploy;
	public bool hasUsedAttack = false;
	
	/// <summary>
	/// MinValue means no request has been made yet, which leaves the cooldown already expired.
	/// </summary>
	private DateTime lastTroopRequestTime = DateTime.MinValue;
	/// <summary>
	/// Counts Update calls. Starting at 1 puts the first deployment check on the 45th call.
	/// </summary>
	private int deployUnitsLoadBalancer = 1;
	
	public DEObject_Club()  {
		shape = new FShape_Rect(new Vector2(4,4));
	}
	
	public override string objectTypeId {
		get {
			return "embassy";
		}
	}

	public override string spreadsheetName {
		get {
			return "Structure_Club";
		}
	}
	
	/// <summary>
	/// Goes negative once more than 30 minutes have passed; minutesUntilFreeRequest is the clamped
	/// form.
	/// </summary>
	public TimeSpan timeToNextRequest {
		get {
			TimeSpan minBetweenReference = new TimeSpan(0, minutesBetweenTroopRequests, 0);
			return minBetweenReference.Subtract(world.now.Subtract(lastTroopRequestTime));
		}
	}
	
	/// <summary>
	/// For example, a request 10 minutes ago gives 30 - 10 = 20. Anything past 30 minutes,
	/// including no request yet, clamps to 0.
	/// </summary>
	public int minutesUntilFreeRequest {
		get {
			int minutesGone = (int) world.now.Subtract(lastTroopRequestTime).TotalMinutes;
			return DE.Clamp(minutesBetweenTroopRequests - minutesGone, 0, minutesBetweenTroopRequests);
		}
	}
	
	/// <summary>
	/// Free once the cooldown ends. Otherwise it costs 2 per free housing space with a floor of 10:
	/// 3 spaces cost 10 and 20 spaces cost 40.
	/// </summary>
	public int totalCostToRequestNow {
		get {
			if(minutesUntilFreeRequest == 0) {
				return 0;
			} else {
				int cost = GetHousingSpaceLeft() * specialCurrencyCostToRequestNowPerHousingSpace;
				if(cost < 10) {
					cost = 10;
				}
				return cost;
			}
		}
	}
	
	public override bool canThrowParty {
		get {
			return true;
		}
	}
	
	public override string partyPrefabName {
		get {
			return "Party_Club";
		}
	}

	public override Vector2 gridArea {
		get {
			return new Vector2(5,5);
		}
	}
	
	/// <summary>
	/// When the deduction fails, reports the required amount to the user and returns false.
	/// </summary>
	public bool DeductCurrencyForGroupCreation()
	{
		if(!world.DeductCurrency(DECurrencyType.Currency0, requiredCurrency)) {
			UserMessages.Report(Priralin.UIText.Get("cost_create_alliance", requiredCurrency.ToString()));
			return false;
		}
		return true;
	}

	public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade)
	{
		base.PopulateInfoGrid(addContentLine, forUpgrade);
		
		if(forUpgrade) {
			int before = (int) spreadsheet.attackRange;
			// The level is raised only to read the next level's range from spreadsheet. It must be
			// restored right after, before anything else reads it.
			level++; //fake me out since we're not actually upgrading at this point
			int after = (int) spreadsheet.attackRange;
			level--;
			addContentLine(Priralin.UIText.Get("attack_range"), UpgradeDeltaDelegate(before, after), false);
		} else {
			addContentLine(Priralin.UIText.Get("attack_range"), delegate{ return spreadsheet.attackRange.ToString(); }, false);	
		}
	}
	
////Save / Load ////
	public override DEObjectData Save()
	{
		DEObjectData response = base.Save();
		response.SetDate("lastTroopRequestTime", lastTroopRequestTime);
		return response;
	}
	
	/// <summary>
	/// Stops before reading its own fields when the base restore fails. forcesToDeploy is rebuilt
	/// from the restored housed units and is empty when there are none.
	/// </summary>
	public override bool Restore(DEObjectData data)
	{
		if(!base.Restore(data)) {
			return false;
		}

		lastTroopRequestTime = data.GetDate("lastTroopRequestTime", DateTime.MinValue);		
		
		forcesToDeploy = new List<HousedUnit>();
		for(int i = 0; housedUnits != null && i < housedUnits.Size(); i++) {
			forcesToDeploy.Add(housedUnits.GetAt(i));		
		}
		
		return true;
	}
	
///////////////// SYNC MESSAGES /////////////////
	public override bool ProcessMessage(DEObjectData message)
	{
		if(message.GetString("id") == "request_troops") {
			
			// The group check comes first, so nothing is spent outside a group; a failed payment
			// stops the request.
			if(world.groupId > 0 && world.SpendGold(totalCostToRequestNow, "requestTroops", "requestTroops")) {			
				return DoTroopRequest(message.GetString("requestText"));
			} else {
				DEDebug.LogError("Unable to complete troop request!");
				return false;
			}
			
		} else if(message.GetString("id") == "dispatch_units") {
			
			return ProcessDispatchUnitsMessage(message);
			
		} else if(message.GetString("id") == "receive_troops") {
			
			return ProcessReceiveTroopsMessage(message);
			
		} else {
			return base.ProcessMessage(message);
		}
	}
	
	/// <summary>
	/// Recording the time restarts the cooldown read by minutesUntilFreeRequest and
	/// totalCostToRequestNow.
	/// </summary>
	private bool DoTroopRequest(string requestText)
	{
		lastTroopRequestTime = world.now;
		return true;
	}
	
	/// <summary>
	/// Merges runs of adjacent dispatch_units messages from startingIndex on. The second message's
	/// item "0" is appended to the first at its next free index, the second is removed, and every
	/// later message shifts down one key. i advances only when no merge happens, so a run of three
	/// merges into one. For example, with keys 0 to 4 and both 1 and 2 being dispatch messages, 2's
	/// item joins 1, messages 3 and 4 move to keys 2 and 3, and key 4 is removed.
	/// </summary>
	public static void GroupDispatchUnitsMessages(DEObjectData messages, int startingIndex)
	{
		for(int i = startingIndex; messages.ContainsKey("" + i) && messages.ContainsKey("" + (i + 1)); /* deliberately left blank */) {
			DEObjectData first = messages.GetData("" + i);
			DEObjectData second = messages.GetData("" + (i+1));
			
			if(first.GetString("id") == "dispatch_units" && second.GetString("id") == "dispatch_units") {
				int afterIndex = 1;
				for(; first.ContainsKey("" + afterIndex); afterIndex++) {
					/* deliberately left blank */
				}
				
				first.SetData("" + afterIndex, second.GetData("0"));
				messages.SetData("" + i, first);
				messages.RemoveKey("" + (i+1));
				
				int j = i+2;
				for(; messages.ContainsKey("" + j); j++) {
					messages.SetData("" + (j-1), messages.GetData("" + j));
				}
				messages.RemoveKey("" + (j - 1));
				
			} else {
				i++;
			}
		}
	}

	/// <summary>
	/// Each message item must match a distinct available unit of the same type and level, so two
	/// level 3 soldier items need two such units. An unreadable item also fails the check.
	/// </summary>
	private bool WorldContainsUnitsToDispatch(DEObjectData dispatchUnitsMessage)
	{
		List<HousedUnit> availableUnits = world.ListAvailableUnits(false);
		
		for(int i = 0; dispatchUnitsMessage.ContainsKey(""+i); i++) {
			DEObjectData unitData = dispatchUnitsMessage.GetData("" + i);
			DEObjectDescriptor unit = DEObjectDescriptor.FromData(unitData);
			if(unit == null) {
				DEDebug.LogError("Unable to restore unit descriptor");
				return false;
			}
			
			bool foundDescriptor = false;
			
			for(int j = 0; j < availableUnits.Count; j++) {
				if(availableUnits[j].objectTypeId == unit.objectTypeId && availableUnits[j].level == unit.level) {
					availableUnits.RemoveAt(j); // we found the descriptor, but remove it from the list since there might be "two of the same" to send here
					foundDescriptor = true;
					break;
				}
			}
			
			if(!foundDescriptor) {
				DEDebug.LogError("Unable to find unit to be sent! " + unit.ToString());
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// The check runs before any donation, so a request naming missing units changes nothing. A
	/// later donation that returns no housing space stops the loop, but the space already donated
	/// is still added to the stats.
	/// </summary>
	private bool ProcessDispatchUnitsMessage(DEObjectData dispatchUnitsMessage)
	{
		if(!WorldContainsUnitsToDispatch(dispatchUnitsMessage)) {
			DEDebug.LogError("ProcessDispatchUnitsMessage - Unable to verify that world contains units to be sent. Request to send troops failed.");
			return false;
		}
		
		int numDispatched = 0;
		bool success = true;
		
		for(int i = 0; dispatchUnitsMessage.ContainsKey(""+i); i++) {
			DEObjectData unitData = dispatchUnitsMessage.GetData("" + i);
			int housingSpaceDispatched = DEObject_UnitStorage.DonateUnitLocal(world, unitData);
			if(housingSpaceDispatched <= 0) {
				success = false;
				break;
			} else {
				numDispatched += housingSpaceDispatched;
			}
		}
		world.gameStats.donatedTroops += numDispatched;
		
		return success;
	}
	
	/// <summary>
	/// Always returns true. Unreadable items are skipped. Items that cannot become a unit or be
	/// housed here are removed from the message itself, and i is stepped back before the next item
	/// is read.
	/// </summary>
	private bool ProcessReceiveTroopsMessage(DEObjectData receiveUnitsMessage)
	{
		int numReceived = 0;
		
		for(int i = 0; receiveUnitsMessage.ContainsKey(""+i); i++) {
			DEObjectData unitData = receiveUnitsMessage.GetData("" + i);
			DEObjectDescriptor desc = DEObjectDescriptor.FromData(unitData);
			if(desc == null) {
				DEDebug.LogError("ProcessReceiveTroopsMessage - error deserializing descriptor");
				continue;
			}
			DEObject_Unit unit = desc.InstantiateAsUnit();
			
			if(unit == null || !HouseUnit(unit, false)) {
				DEDebug.LogError("Error housing unit: " + unit);
				receiveUnitsMessage.RemoveIndexedDataItem(i); // remove it
				i--; // make sure we don't skip anything
				continue;
			}
			
			// x is twice one random draw and y is 49 minus twice another, so arrivals are
			// scattered from the same corner point.
			Vector2 pos = new Vector2(world.random.next * 2, 49 - world.random.next * 2);
			unit.SetPosition(pos);
			
			// Make them wander around a bit around town hall
			unit.stateMachine.SetState(UnitStateMachine.IdleMove);
			
			UserMessages.Report(Priralin.UIText.Get("request_troops_receive", receiveUnitsMessage.GetString("sender"), unit.spreadsheet.niceName));
			
			// The stat counts housing space, not heads.
			numReceived += unit.spreadsheet.housingSpace;
		}
		
		world.gameStats.receivedTroops += numReceived;
		return true;
	}

	public override void Update()
	{
		base.Update();
		// Checks only in battle mode. Because the check scans every unit, it runs on one Update
		// call in 45.
		if(world.battleMode && (deployUnitsLoadBalancer % 45) == 0) {
			Update_DeployUnits();
		}
		deployUnitsLoadBalancer++;
	}
	
	private void Update_DeployUnits()
	{
		// Compares squared distances, so no square root is taken per unit.
		float attactRangeSq = spreadsheet.attackRange * spreadsheet.attackRange;
		
		for(int i = 0; i < world.UnitCount(); i++) {
			DEObject_Unit u = world.GetUnitByIndex(i);
			// Only hostile, targetable units trigger a deployment, and one is enough.
			if(u != null && !u.friendly && u.isTargetable) {
				float unitDistSq = (u.position2D - position2D).sqrMagnitude;
				if(unitDistSq <= attactRangeSq) {
					// We found someone nearby, start dispatching reinforcements
					DoDeployUnits();
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Range attackers deploy only if they are at their default idle spot or placed below the
	/// ground floor height; every other unit qualifies.
	/// </summary>
	private bool UnitDeploymentCriteria(DEObject_Unit unit)
	{
		if(unit is DEObject_Unit_RangeAttack) {
			bool isDefaultPosition;
			Vector3 relativeIdlePosition = GetRelativeIdlePositionForHousedUnit(unit, out isDefaultPosition);
			return(isDefaultPosition || relativeIdlePosition.z < groundFloorHeight);
		} else {
			return true;
		}
	}
	
	private void DoDeployUnits()
	{
		// Send out reinforcements!
		for(int i = 0; i < housedUnits.Size(); i++) {
			DEObject_Unit u = housedUnits.GetAt(i).obj;
			// Dead units, units that no longer have a Stand state because they were already
			// deployed, and range attackers that fail the criteria are passed over.
			if(u != null && u.hitPoints > 0 && u.stateMachine.GetState(UnitStateMachine.Stand) != null && UnitDeploymentCriteria(u)) {
				DoDeployUnit(u);
				break; // Only send one out at a time
			}
		}
	}
	
	private void DoDeployUnit(DEObject_Unit unit)
	{
		Priralin.UISprite sprite = GetTextureAtlas().FindSprite(GetSpriteIdForCurrentLevel());
		
		if(sprite != null && sprite.geometryData != null) {
			
			// Falls back to the building's own position when the sprite has no deployPoint.
			Vector3 deployPointPos = position3D; // Just default to center of building...
			
			if(sprite.geometryData.GetPointById("deployPoint") != null) {
				// The coordinate from the sprite is the relative position within the object therefore we calculate the absulute position
				deployPointPos = sprite.geometryData.GetPointById("deployPoint").Get() + deployPointPos;
			}
			
			// The deploy point is flattened onto the ground plane.
			deployPointPos.z = 0;
			if(unit.position3D.z < groundFloorHeight && !IsInDefaultIdlePosition(unit)) {
				unit.SetPosition((Vector3)unit.position2D); // This unit for sure intersects the 2d plane of the building - move it to ground plane that's all
			} else {
				unit.SetPosition(deployPointPos);
			}
				
			// Removing Stand keeps DoDeployUnits from choosing this unit again. The deploy state
			// is registered before it is entered.
			unit.stateMachine.RemoveState(UnitStateMachine.Stand);
			unit.stateMachine.RegisterState(new UnitState_NightClubDeploy(unit), UnitStateMachine.SpecialIdle);
			unit.SetState(UnitStateMachine.SpecialIdle);
			
			UnitState_IdleMove idlestate = unit.stateMachine.GetState(UnitStateMachine.IdleMove) as UnitState_IdleMove;
			if(idlestate != null) {
				// Later idle moves of the deployed unit use DeployedIdlePositionFunc.
				idlestate.selectIdlePositionFunc = DeployedIdlePositionFunc;
			}
		} else {
			DEDebug.LogError("Unable to locate sprite data to deploy unit");
		}		
	}
	
	/// <summary>
	/// Picks a random offset of twice a random draw on each axis and keeps it only when A* finds a
	/// path there; otherwise the unit stays at its current ground spot. It always returns true, so
	/// a position is always supplied.
	/// </summary>
	private bool DeployedIdlePositionFunc(DEObject_Unit o, out Vector3 pos)
	{
		Vector3 randPos = (Vector3)(o.position2D + new Vector2((world.random.next*2), (world.random.next*2)));
		
		bool ignoreUnitCollisions = false;
		bool avoidUnitCollisions = false;
		bool doNotCollideExit = true;
		List<Waypoint> pathToRandPos = AStarSolver.FindWaypoints(world.navigationGrid, o.position2D, randPos, ignoreUnitCollisions, avoidUnitCollisions, false, doNotCollideExit);
		
		if(pathToRandPos != null && pathToRandPos.Count > 0) {
			pos = randPos;
		} else {
			pos = (Vector3)o.position2D;
		}
		
		return true;
	}
}
