/// <summary>
/// HousedUnit wraps a unit, especially for use when the unit gets housed (also handy for an order of unitTypes produced).
/// </summary>
public class HousedUnit : DEObjectDescriptor
{	
	public DEObject_Unit obj;
	public static HousedUnit FromUnit(DEObject_Unit obj)
	{
		if(obj == null) return null;		
		HousedUnit unit = new HousedUnit();
		unit.objectTypeId = obj.objectTypeId;
		unit.level = obj.level;
		// A negative houseId falls back to the house's id, or -1 without a house.
		unit.houseId = (obj.houseId < 0)?((obj.house == null)?-1 : obj.house.id) : obj.houseId;
		return unit;
	}
}

/// <summary>
/// HousedUnits is merely a list of HousedUnits for a given HousingStorage facility
/// </summary>
public class HousedUnits : DEObjectDescriptorList<HousedUnit>
{
	public HousedUnit GetHousedUnit(DEObject_Unit unit)
	{
		for(int i = 0; i < Size(); i++)
		{
			// Compares references, so only an entry holding this exact unit instance matches;
			// otherwise null is returned.
			if(GetAt(i).obj == unit)
			{
				return GetAt(i);
			}
		}
		return null;
	}
}
