using Priralin;
using UnityEngine;

public class UIHandler_EnableWhenUnreadNewsItems : UIControlHandler {
	public UIHandler_EnableWhenUnreadNewsItems() {}

	private int		lastUpdate = -1000;
	private int		showWindowUpdateCount = 0;

	public override bool Update() {
		base.Update();

		// Don't do this every frame. It's slow.
		if (Time.frameCount - lastUpdate > 120) {
            // Sorry for the abuse. I'm just trying to make sure this doesn't show during tutorial.
            if (Map.mapRoot != null && Map.mapRoot.FindHandler<UIHandler_TutorialController>() != null){
                owner.visible = false;
            } else {
                owner.visible = PopupWindow_News.HasUnreadMessages();

                showWindowUpdateCount++;
                if (showWindowUpdateCount > 1 && owner.visible 
                	&& Game.uiDrawCall.FindControl<UIControl_Container>("popUpWindow", true) == null 
                    && Map.mapRoot != null && Map.mapRoot.FindHandler<UIHandler_TutorialController>() == null) {
                    PopupWindow_News.enableNewsTabNextTime = true;
                    PopupWindow_News.Display();
                }
            }

			lastUpdate = Time.frameCount;
		}

		return true;
	}
}
