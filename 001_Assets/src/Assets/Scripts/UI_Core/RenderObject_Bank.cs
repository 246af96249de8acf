public class RenderObject_Bank : RenderObject_Structure
{
    public RenderObject_Bank(DEObject_Bank obj)
        : base(obj)
    {
        AddChild(new RenderObject_ExtractCurrencyEffect(obj, DECurrencyType.Currency0, obj.GetUnitsStored));

		if (UnityEngine.PlayerPrefs.GetInt("ShowStoredCurrency", 0) == 1) {
        	AddChild(new RenderObject_DebugCurrencyAmount(obj, DECurrencyType.Currency0));
		}

		AddChild (new RenderObject_StructureRange(obj, obj.ComputeMaxAttackRange));
    }
}
