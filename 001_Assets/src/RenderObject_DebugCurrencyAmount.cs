/*
 * Shows a debug text label with the quantity held by the object. The label is created on demand
 * when no draw call exists. The amount comes from an extractor's current storage or a storage's
 * units of the chosen currency. LifeForce and Coins labels get their own colour and offset,
 * applied again on every Update.
 */
using UnityEngine;
using Priralin;

public class RenderObject_DebugCurrencyAmount : RenderObject_Text {
	
	private DECurrencyType currencyType;

	public RenderObject_DebugCurrencyAmount(DEObject obj, DECurrencyType currencyType) : 
		base(obj)
	{
		this.currencyType = currencyType;
	}
	
	public override void Update()
	{
		base.Update();

		if (drawCall == null)
		{
			CreateRender();
		}
		if (drawCall != null)
		{
			int amount = 0;
			DEObject_Extractor extractor = deObject as DEObject_Extractor;
			if (extractor != null)
			{
				amount = extractor.GetCurrentStorage();
			}
			DEObject_Storage storage = deObject as DEObject_Storage;
			// If the object is both an extractor and a storage, the storage value replaces the
			// extractor value.
			if (storage != null)
			{
				amount = storage.GetUnitsStored(currencyType);
			}


			// Customising debug labels for special currencies
			if (currencyType == DECurrencyType.LifeForce)
			{
				// The label info is made unique before it is edited.
				drawCall.FindControl<UIControl_Label>(true).MakeInfoUnique();;
				drawCall.FindControl<UIControl_Label>(true).info.SetColor(Color.magenta);
				drawCall.FindControl<UIControl_Label>(true).info.offset = "0,-30";
			}
			else if (currencyType == DECurrencyType.Coins)
			{
				drawCall.FindControl<UIControl_Label>(true).MakeInfoUnique();;
				drawCall.FindControl<UIControl_Label>(true).info.SetColor(Color.yellow);
				drawCall.FindControl<UIControl_Label>(true).info.offset = "0,0";
			}


			SetText(amount.ToString());
		}
		// Runs even when no draw call could be created.
		UpdatePositionAndZOffset();
	}
}
