/*
 * Fills a grid with unit training buttons for the producer selected in PopupWindow_Train. A
 * scrapyard gets the scrapyard unit order and any other producer gets the law office order. The
 * cards are rebuilt whenever the selected producer's type changes.
 */
using UnityEngine;
using Priralin;

public class UIHandler_TrainingCardList : UIControlHandler
{
	private DEObject_UnitProducer current;
	
	public UIHandler_TrainingCardList() {}
	
	public override bool Update ()
	{
		// Only a change of type triggers a rebuild. Selecting another producer of the same type,
		// or clearing the selection, keeps the current cards.
		if ((current == null && PopupWindow_Train.currentlySelectedProducer != null) || 
			(current != null && PopupWindow_Train.currentlySelectedProducer != null && current.GetType() != PopupWindow_Train.currentlySelectedProducer.GetType()))
		{
			CreateAndAddCards();
			current = PopupWindow_Train.currentlySelectedProducer;
		}
		return true;
	}
	
	public static string[] orderLawOffice = {"derHammer", "soldier", "thief", "sniper", "grenadier", "demexp", "medic", "wrecker"};
	public static string[] orderScrapyard = {"copcar", "bbvan", "carbomb"};
	
	private void CreateAndAddCards()
	{
		UIControl_Grid grid = owner as UIControl_Grid;
		grid.RemoveAll();
		
		// The law office order is the default for every producer that is not a DEObject_Scrapyard.
		string[] order = orderLawOffice;
		if (PopupWindow_Train.currentlySelectedProducer is DEObject_Scrapyard)
		{
			order = orderScrapyard;
		}
		for (int i = 0; i < order.Length; i++)
		{
			grid.Add<UIControl_Container>(PopupWindow_Train.CreateTrainUnitButton(order[i]), true);
		}
		PopUpWindow_HorizontalScroll<DEObject_Structure>.AddFadeInCardsEffect(grid.parent);
		
		// fitChildren is turned off only when the first selected structure is a
		// DEObject_LawOffice.
		grid.MakeInfoUnique().fitChildren = !(Input_StructureMovement.GetSelectedStructures()[0] is DEObject_LawOffice);
		grid.Realign();
	}
}
