/*
 * Converts game objects to and from a flat description (type id, level, house and object id) that
 * can be stored as DEObjectData and turned back into live objects through DEObjectFactory.
 * DEObjectDescriptorList keeps an ordered collection of these descriptors. It saves them as a
 * count plus indexed entries and restores them the same way. It also sums their housing space from
 * spreadsheet data. The sum is cached behind a dirty flag that every mutating method sets, so any
 * new method that changes the list must set it too.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class DEObjectDescriptor
{
	public string objectTypeId;
	public int level;
	public int houseId;
	/// <summary>
	/// -1 marks a descriptor with no object id. ToData then omits the key, and LoadFromData
	/// restores -1 as the default, so this state survives a round trip.
	/// </summary>
	public int objectId = -1;
	
	public DEObjectDescriptor()
	{
	}
	
	public static DEObjectDescriptor FromObject(DEObject obj)
	{
		if(obj == null) {
			return null;
		}
		
		DEObjectDescriptor desc = new DEObjectDescriptor();
		desc.objectId = obj.id;
		desc.objectTypeId = obj.objectTypeId;
		desc.level = obj.level;
		// Only units carry a house; every other object gets -1.
		desc.houseId = (obj is DEObject_Unit) ? (obj as DEObject_Unit).houseId : -1;
		return desc;
	}
	
	public virtual DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		
		data.SetString("objectTypeId", objectTypeId);
		data.SetInt("level", level);
		data.SetInt("houseId", houseId);
		if(objectId >= 0) {
			data.SetInt("objectId", objectId);
		}
		
		// A level of zero or less is still written; LoadFromData later raises it to 1.
		if(level <= 0) {
			DEDebug.LogWarning("Saving level = " + level);
		}
		
		return data;
	}
	
	/// <summary>
	/// Returns null and logs an error when the data is null or has no type id, so callers must
	/// check the result.
	/// </summary>
	public static DEObjectDescriptor FromData(DEObjectData data)
	{
		DEObjectDescriptor objDescriptor = new DEObjectDescriptor();
		if(objDescriptor.LoadFromData(data)) {
			return objDescriptor;
		} else {
			DEDebug.LogError("Failed restoring unit descriptor: " + data);
		}
		return null;
	}
	
	/// <summary>
	/// Fields are read before they are validated, so a false result for a missing type id can still
	/// leave this object partly overwritten. Null data returns false and touches nothing.
	/// </summary>
	public virtual bool LoadFromData(DEObjectData data)
	{
		if(data != null) {
			objectTypeId = data.GetString("objectTypeId");
			objectId = data.GetInt("objectId", -1);
			level = data.GetInt("level");
			houseId = data.GetInt("houseId", -1);
			
			if(objectTypeId == null || objectTypeId.Length == 0) {
				DEDebug.LogError("Invalid objectTypeId");
				return false; // invalid data
			}
			if(level <= 0) {
				DEDebug.LogWarning("Invalid level: " + level + " setting level to 1");
				level = 1;				
			}
			return true; // valid data!
		} else {
			return false; // no data
		}
	}
	
	public override string ToString()
	{
		string response = "  --\n";
		response += "  objectTypeId=" + objectTypeId + "\n";
		response += "  level=" + level + "\n";
		response += "  houseId=" + houseId + "\n";
		response += "  objectId=" + objectId + "\n";
		return response;
	}
	
	/// <summary>
	/// Copies level and house onto a fresh unit and refills hit points for that level. Returns null
	/// when the type id is unknown or is not a unit type. The stored object id is not applied here.
	/// </summary>
	public DEObject_Unit InstantiateAsUnit()
	{
		DEObject_Unit unit = DEObjectFactory.Create(objectTypeId) as DEObject_Unit;
		if(unit == null) {
			DEDebug.LogError("Instantiate - Unable to instantiate objectTypeId=" + objectTypeId + " as Unit");
			return null;
		}
		unit.level = level;
		unit.houseId = houseId;
		unit.RestoreHitpoints();
		return unit;		
	}
	
	/// <summary>
	/// Unlike InstantiateAsUnit, this accepts any object type and copies the stored object id and
	/// level, but not the house.
	/// </summary>
	public DEObject Instantiate() {
		DEObject unit = DEObjectFactory.Create(objectTypeId);
		if(unit == null) {
			DEDebug.LogError("Instantiate - Unable to instantiate objectTypeId=" + objectTypeId + " as Unit");
			return null;
		}
		unit.id = objectId;
		unit.level = level;
		unit.RestoreHitpoints();
		return unit;		
	}
}

public class DEObjectDescriptorList<T> where T : DEObjectDescriptor, new()
{
	private List<T> list = new List<T>();
	/// <summary>
	/// Starts true so the first read of totalHousingSpaceUsed computes the sum.
	/// </summary>
	private bool housingSpaceChanged = true;
	private int cachedHousingSpace;
	/// <summary>
	/// Housing space per type and level, keyed by the hash code of the type id joined with the
	/// level. Being static, it is shared by every list with the same T for the whole run.
	/// </summary>
	private static Dictionary<int, int> _totalHousingSpaceUsedCache = new Dictionary<int, int>();
	
	/// <summary>
	/// Replaces the current contents. Entries that fail to load are skipped, so the restored
	/// indices close up and Size can be less than the stored count.
	/// </summary>
	public virtual bool Restore(DEObjectData data)
	{
		if(data == null) {
			DEDebug.LogWarning("UnitDescriptorList<T>.Restore() - data is null");
			return false;
		}
		
		list = new List<T>();
		int listSize = data.GetInt("unitDescriptorListSize");

		for(int i = 0; i < listSize; i++) {
			T obj = new T();
			string key = "unitDescriptorListItem" + i;
			
			if(obj.LoadFromData(data.GetData(key))) {
				list.Add(obj);
			} else {
				DEDebug.LogWarning("Failed to restore housed unit: " + data.GetData(key));
			}
		}
		
		housingSpaceChanged = true;
		return true;
	}
	
	/// <summary>
	/// Writes the count under unitDescriptorListSize and each item under unitDescriptorListItem
	/// plus its index, the layout Restore reads back.
	/// </summary>
	public virtual DEObjectData Save()
	{
		DEObjectData response = new DEObjectData();
		
		response.SetInt("unitDescriptorListSize", list.Count);
		for(int i = 0; i < list.Count; i++) {
			response.SetData("unitDescriptorListItem" + i, list[i].ToData());
		}
		
		return response;
	}
	
	public int Size()
	{
		return list.Count;
	}
	
	public void Add(T item)
	{
		list.Add(item);
		housingSpaceChanged = true;
	}
	
	/// <summary>
	/// Inserts right after the first item with the same type id, which keeps items of one type
	/// together. For example, [A, A, B] plus A gives [A, new A, A, B]. With no match, the item is
	/// appended.
	/// </summary>
	public void AddGrouped(T item)
	{
		for(int i = 0; i < list.Count; i++) {
			if(list[i] != null && list[i].objectTypeId == item.objectTypeId) {
				list.Insert(i + 1, item);
				housingSpaceChanged = true;
				return;
			}
		}
		
		list.Add(item);
		housingSpaceChanged = true;
	}
	
	public T GetAt(int index)
	{
		return list[index];
	}
	
	public void RemoveAt(int index)
	{
		list.RemoveAt(index);
		housingSpaceChanged = true;
	}
	
	public override string ToString()
	{
		string response = string.Empty;
		
		foreach(DEObjectDescriptor desc in list) {
			response += desc.ToString();
		}
		
		return response;
	}
	
	public IEnumerator<T> GetEnumerator()
	{
		return list.GetEnumerator();
	}
	
	/// <summary>
	/// Matches on type id and level only, ignoring object and house ids. With removeIt set, only
	/// the first match is removed.
	/// </summary>
	public bool HasUnit(DEObjectDescriptor d, bool removeIt)
	{
		for(int i = 0; i < list.Count; i++) {
			T cur = list[i];
			if(cur.level == d.level && cur.objectTypeId == d.objectTypeId) {
				if(removeIt) {
					RemoveAt(i);
				}
				return true;
			}
			
		}
		return false;
	}
	
	public int totalHousingSpaceUsed {
		get {
			if(housingSpaceChanged) {
				cachedHousingSpace = ComputeUsedHousingSpace();
				housingSpaceChanged = false;
			}
			return cachedHousingSpace;
		}
	}
	
	public bool Remove(T o)
	{
		if(o!=null) {
			housingSpaceChanged = true;
			return list.Remove(o);
		}
		return false;
	}
	
	public void RemoveAll()
	{
		housingSpaceChanged = true;
		list.Clear();
	}
	
	/// <summary>
	/// For example, two level 2 soldiers and one level 1 soldier need two spreadsheet lookups,
	/// because the second level 2 soldier is read from the cache. An empty list gives 0.
	/// </summary>
	private int ComputeUsedHousingSpace()
	{
		int accum = 0;
		foreach(T d in list) {
			int hash = (d.objectTypeId + d.level).GetHashCode();
			if(_totalHousingSpaceUsedCache.ContainsKey(hash)) {
				accum += _totalHousingSpaceUsedCache[hash];
			} else {
				SpreadsheetHelper_Int sh = new SpreadsheetHelper_Int(d.objectTypeId, d.level);
				accum += sh.housingSpace;
				_totalHousingSpaceUsedCache[hash] = sh.housingSpace;
			}
		}
		return accum;
	}
}
