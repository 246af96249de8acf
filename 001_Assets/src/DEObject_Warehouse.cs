/*
 * Defines a 4x4 storage structure for LifeForce. Its currency storage goes in the storages slot
 * indexed by that currency type.
 */
using UnityEngine;

public class DEObject_Warehouse : DEObject_Storage
{
	public DEObject_Warehouse()
	{
		shape = new FShape_Rect(new Vector2(4f, 4f));
		storages[(int)DECurrencyType.LifeForce] = new DECurrencyStorage(DECurrencyType.LifeForce, this);
	}

	//META{"objectTypeId":"storageLifeForce"}
	public override string objectTypeId
	{
		get { return "storageLifeForce"; }
	}

	//META{"spreadsheetName":"Structure_Warehouse"}
	public override string spreadsheetName
	{
		get { return "Structure_Warehouse"; }
	}


}
