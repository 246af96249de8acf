/// <summary>
/// An item of a DataItemList: written with ToData; read back by a public static FromData(DEObjectData) that DataItemList finds by reflection.
/// </summary>
public interface DataConvertible
{
	DEObjectData ToData();
}
