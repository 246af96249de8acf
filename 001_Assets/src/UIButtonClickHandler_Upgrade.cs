using System.Collections.Generic;

// Sends "upgrade" for the selected structure (a removable reads it as "remove"), after offering to free a builder
// and to buy missing currency. deselectStructure: drop the selection afterwards (a removed obstacle is gone),
// otherwise the options panel is rebuilt for the upgrading structure.
public class UIButtonClickHandler_Upgrade : UIButtonClickHandler
{
	private bool deselectStructure;

	public UIButtonClickHandler_Upgrade(bool deselectStructure)
	{
		this.deselectStructure = deselectStructure;
	}

	public override void OnClick_Impl()
	{
		List<DEObject_Structure> selected = Input_StructureMovement.GetSelectedStructures();
		if (selected.Count == 0)
			return;

		DEObject_Structure structure = selected[0];
		bool isRemovable = structure is DEObject_Removable;
		if (!isRemovable)
			structure.level++;
		DECurrencyAmount cost = DEObject.GetCost(structure);
		if (!isRemovable)
			structure.level--;

		UIHandler_HUD.OfferToFreeBuilderAndPerformAction(delegate
		{
			PopupWindows.DoActionWithCurrencyOffer(structure.world, cost, delegate
			{
				DEObjectData data = new DEObjectData();
				data.SetString("id", "upgrade");
				data.SetInt("objectId", structure.id);
				if (!GameScreen_Town_Home.sendMessageFunc(data, false))
					return;

				AudioManager.Play(structure.spreadsheet.upgradeAudioId, structure);
				if (deselectStructure)
				{
					Input_StructureMovement.SelectStructure(null);
				}
				else
				{
					UIGroup_StructureOptionsPanel panel = (Game.currentScreen as GameScreen_Town).GetUIGroupManager().GetFirst<UIGroup_StructureOptionsPanel>();
					if (panel != null)
						panel.RepopulateMenu();
				}
			}, isRemovable ? "remove" : "upgrade");
		}, true);
	}
}
