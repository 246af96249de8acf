/*
 * Drives the city planner layout cards. Each update relabels every consecutively numbered card_N
 * sibling as loading, empty or blank, depending on whether GameScreen_CityPlannerSelector has its
 * layout and thumbnail and whether the layout is empty. UpdateCardColors gives the selected card
 * gold top and bottom sprites and plain ones to the rest, then realigns the parent.
 */
using Priralin;
using UnityEngine;

public class UIHandler_CityPlannerLayoutSelector : UIControlHandler {
	/// <summary>
	/// Shared by every instance; -1 matches no card index, so no card gets the gold sprites.
	/// </summary>
	public static int			currentlySelectedIndex = -1;

	public override void OnAdd() {
		int index = 0;
		// Owner ids are expected as card_ followed by a number, so card_3 gives 3; a non-numeric
		// id is logged.
		if (!int.TryParse(owner.id.Replace("card_", string.Empty), out index)) {
			DEDebug.LogError("Unable to determine index");
			return;
		}
	}

	public override bool Update() {
		// Cards are scanned from card_0 upward, and the loop stops at the first missing number, so
		// any card after a gap is skipped.
		for (int i = 0; owner.parent.FindControl<UIControl_Container>("card_" + i) != null; i++) {
			UIControl_Container  card = owner.parent.FindControl<UIControl_Container>("card_" + i).FindControl<UIControl_Label>("text_center");
			DEObjectData layout = GameScreen_CityPlannerSelector.GetLayout(i);
			if (layout == null || GameScreen_CityPlannerSelector.GetThumbNail(i) == null) {
				card.SetTextInChildLabels(UIText.Get("loading"));
			} else if (GameScreen_CityPlannerSelector.IsLayoutEmpty(i)) {
				card.SetTextInChildLabels(UIText.Get("empty"));
			} else {
				card.SetTextInChildLabels(string.Empty);
			}
		}

		return true;
	}

	public static void UpdateCardColors(UIControl owner) {
		UIControl_Container parent = owner.parent;

		for (int i = 0; parent.FindControl<UIControl_Container>("card_" + i) != null; i++) {
			UIControl_Container  card = parent.FindControl<UIControl_Container>("card_" + i);
			string spriteId = (i != currentlySelectedIndex) ? "card_top" : "card_top_gold";

			card.FindControl<UIControl_Sprite>("card_top", true).MakeInfoUnique().spriteId = spriteId;
			card.FindControl<UIControl_Sprite>("card_bottom", true).MakeInfoUnique().spriteId = spriteId;
		}

		parent.Realign();
	}
}
