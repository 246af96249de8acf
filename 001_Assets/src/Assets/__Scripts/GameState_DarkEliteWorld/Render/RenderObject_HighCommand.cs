/*
 * Builds a storage structure's render object with extraction effects for two currency types, plus
 * debug readouts of stored amounts when a player preference enables them.
 */
using UnityEngine;

public class RenderObject_HighCommand : RenderObject_Structure
{
	public RenderObject_HighCommand(DEObject_Storage obj) : base(obj)
	{
		// Each effect reads stored units through a delegate bound to this storage object's
		// GetUnitsStored.
		base.AddChild(new RenderObject_ExtractCurrencyEffect(obj, DECurrencyType.LifeForce, new RenderObject_ExtractCurrencyEffect.RetrieveCurrentStorageDelegate((this.deObject as DEObject_Storage).GetUnitsStored)));
		base.AddChild(new RenderObject_ExtractCurrencyEffect(obj, DECurrencyType.Currency0, new RenderObject_ExtractCurrencyEffect.RetrieveCurrentStorageDelegate((this.deObject as DEObject_Storage).GetUnitsStored)));
		// A missing key defaults to 0, so debug readouts appear only when the preference is
		// exactly 1.
		if (PlayerPrefs.GetInt("ShowStoredCurrency", 0) == 1)
		{
			base.AddChild(new RenderObject_DebugCurrencyAmount(obj, DECurrencyType.LifeForce));
			base.AddChild(new RenderObject_DebugCurrencyAmount(obj, DECurrencyType.Currency0));
		}
	}
}
