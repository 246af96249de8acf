using System.Collections.Generic;

// Finishes the selected structure's upgrade at once for crystals ("finishUpgrade")
public class UIButtonClickHandler_FinishNow : UIButtonClickHandler
{
	public override void OnClick_Impl()
	{
		List<DEObject_Structure> selected = Input_StructureMovement.GetSelectedStructures();
		if (selected.Count == 0)
			return;

		DEObject_Structure structure = selected[0];
		DECurrencyAmount cost = DECurrencyAmount.Create(DECurrencyType.CurrencyP, structure.ComputeRunesForFinishingUpgradeNow());
		PopupWindows.DoActionWithCurrencyOffer(structure.world, cost, delegate
		{
			SendFinishUpgradeMessage(structure.id);
		}, "finishUpgrade");
	}

	public static bool SendFinishUpgradeMessage(int objectId)
	{
		DEObjectData data = new DEObjectData();
		data.SetString("id", "finishUpgrade");
		data.SetInt("objectId", objectId);
		if (!GameScreen_Town_Home.sendMessageFunc(data, false))
			return false;

		AudioManager.Play("ui_spend_gold");
		return true;
	}
}
