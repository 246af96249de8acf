/*
 * Shows the owner only while the group chat client has unread messages, checked on every update.
 */
using Priralin;
using UnityEngine;

public class UIHandler_EnableWhenUnreadGroupMessages : UIButtonClickHandler {
	public UIHandler_EnableWhenUnreadGroupMessages() {}

	public override bool Update() {
		// The base button update still runs before visibility is set.
		base.Update();

		if (DEChatClientManager.groupClient.hasUnreadMessages) {
			owner.visible = true;
		} else {
			owner.visible = false;
		}

		return true;
	}
}
