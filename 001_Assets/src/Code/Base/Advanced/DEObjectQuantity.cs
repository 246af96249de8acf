/*
 * Groups descriptors into stacks by type id and level, so a caller can take available units or
 * buildings one at a time. The two static builders fill a dictionary keyed like "soldier_level_3".
 * Each value is a DEObjectQuantity whose current count falls as items are taken, while max keeps
 * the largest count it ever held.
 */
using System;
using System.Collections.Generic;

public class DEObjectQuantity
{
	/// <summary>
	/// High-water mark of the count: adding three and taking two leaves current at 1 and max at 3.
	/// </summary>
	private int _max = 0;
	private List<DEObjectDescriptor> descriptors = new List<DEObjectDescriptor>();
	
	public DEObjectQuantity()
	{
	}
	
	public int current {
		get {
			return descriptors.Count;
		}
	}
	
	public int max
	{
		get {
			return _max;
		}
	}
	
	public void Add(DEObjectDescriptor descriptor)
	{
		if(descriptor != null) {
			descriptors.Add(descriptor);
			_max = DE.Max(max, descriptors.Count);
		} else {
			DEDebug.LogError("descriptor is null!");
		}
	}
	
	/// <summary>
	/// Takes from the end, so the last descriptor added comes out first; returns null when empty.
	/// </summary>
	public DEObjectDescriptor GetAndRemoveNext()
	{
		if(descriptors.Count > 0) {
			DEObjectDescriptor response = descriptors[descriptors.Count - 1];
			descriptors.RemoveAt(descriptors.Count - 1);
			return response;
		} else {
			return null;
		}
	}
	
	public DEObjectDescriptor Peek()
	{
		if(descriptors.Count > 0) {
			return descriptors[descriptors.Count - 1];
		} else {
			return null;
		}
	}
	
	public static Dictionary<string, DEObjectQuantity> MakeAvailableUnitsList(DEGameState world, bool includeForcesDeployer)
	{
		List<HousedUnit> availableUnits = world.ListAvailableUnits(includeForcesDeployer);
		
		Dictionary<string, DEObjectQuantity> response = new Dictionary<string, DEObjectQuantity>();
		
		foreach(HousedUnit d in availableUnits) {
			string key = d.objectTypeId + "_level_" + d.level;
			if(!response.ContainsKey(key)) {
				response[key] = new DEObjectQuantity();
			}
			response[key].Add(d);
		}
		
		return response;
	}
	
	/// <summary>
	/// Lists the structures in source, other than removables and roads, whose id is absent from
	/// targetWorld or held there by a different type. It then adds one placeholder connection for
	/// each road the mansion still allows.
	/// </summary>
	public static Dictionary<string, DEObjectQuantity> MakeAvailableBuildingsList(DEGameState source, DEGameState targetWorld)
	{
		List<DEObjectDescriptor> availableObjects = new List<DEObjectDescriptor>();
		
		for(int i = 0; i < source.ObjectCount(); i++) {
			DEObject_Structure o = source.GetObjectByIndex(i) as DEObject_Structure;
			if(o != null && !(o is DEObject_Removable) && !(o is DEObject_Road)) {
				DEObject existingO = targetWorld.RetrieveObject(o.id);
				if(existingO == null || existingO.objectTypeId != o.objectTypeId) {
					availableObjects.Add(DEObjectDescriptor.FromObject(o));
				}
			}
		}
		
		Dictionary<string, DEObjectQuantity> response = new Dictionary<string, DEObjectQuantity>();
		
		foreach(DEObjectDescriptor d in availableObjects) {
			string key = d.objectTypeId + "_level_" + d.level;
			if(!response.ContainsKey(key)) {
				response[key] = new DEObjectQuantity();
			}
			response[key].Add(d);
		}
		
		DEObject_Mansion mansion = source.RetrieveFirst<DEObject_Mansion>();
		if(mansion != null) {
			// For example, a mansion allowing 20 connections with 12 built in targetWorld adds 8
			// level 1 connection descriptors with object id -1. A zero or negative difference adds
			// none.
			int numConnectionsUnbuilt = mansion.MaxNumberOfObjects("connection") - targetWorld.CountObjectsWithId("connection");
			string connectionKey = "connection_level_1";
			for(int i = 0; i < numConnectionsUnbuilt; i++) {
				if(!response.ContainsKey(connectionKey)) {
					response[connectionKey] = new DEObjectQuantity();
				}
				DEObjectDescriptor roadDescriptor = new DEObjectDescriptor();
				roadDescriptor.objectTypeId = "connection";
				roadDescriptor.level = 1;
				response[connectionKey].Add(roadDescriptor);
			}			
		} else {
			DEDebug.LogErrorWithStackTrace("Couldn't find mansion in source game state");
		}
		
		return response;
	}	
}
