/*
 * Defines a 4 by 4 storage structure that fills its Currency0 storage slot, with type id
 * storageSilver and spreadsheet row Structure_Bank.
 */
using UnityEngine;

public class DEObject_Bank : DEObject_Storage
{
	public DEObject_Bank()
	{
		storages[(int)DECurrencyType.Currency0] = new DECurrencyStorage(DECurrencyType.Currency0, this);
		// Matches the 4 by 4 gridArea below, so change both together.
		shape = new FShape_Rect(new Vector2(4,4));
	}

	public override string objectTypeId {
		get {
			return "storageSilver";
		}
	}

	public override string spreadsheetName {
		get {
			return "Structure_Bank";
		}
	}

	public override Vector2 gridArea {
		get {
			return new Vector2(4,4);
		}
	}
}
