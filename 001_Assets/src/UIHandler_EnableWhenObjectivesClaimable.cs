using Priralin;
using UnityEngine;

public class UIHandler_EnableWhenObjectivesClaimable : UIButtonClickHandler {
	public UIHandler_EnableWhenObjectivesClaimable() {}

	private int		updateLoadBalancer = 0;
	private DEGameState gameState;

	public override bool Update() {
		base.Update();

		if (updateLoadBalancer++ % 183 == 0) {
            // Sorry for the abuse. I'm just trying to make sure this doesn't show during tutorial.
				if (Map.mapRoot != null && Map.mapRoot.FindHandler<UIHandler_TutorialController>() != null){
					owner.visible = false;
					return true;
				}
            if (gameState == null) {
                gameState = (Game.currentScreen as GameScreen_Town).world;
            }

			if (gameState != null && gameState.objectives.CountClaimable(gameState) > 0) {
                owner.visible = true;
            } else {
                owner.visible = false;
			}
		}

		return true;
	}
}
