/*
 * Matches the owner's metadata, a level number, against each henchman's unlock level. On a match
 * it sets the henchManIcon sprite to that henchman's icon, and if the level is still locked for
 * the last known home town it switches every draw call in the icon to the UITransparentBW shader.
 * With no match, the icon is removed. Every path returns false after this single pass.
 */
using Priralin;
using UnityEngine;

public class UIHandler_HenchmanMapIcon : UIControlHandler {
	
	public override bool Update() {
		UIControl_DrawCall c = (owner as UIControl_Container).FindControl<UIControl_DrawCall>("henchManIcon");

		for (int i = 0; i < DEHenchmen.count; i++) {
			DEHenchman henchman = DEHenchmen.Get(i);
			// The comparison is by string, so metadata "5" matches unlock level 5 but "05" does
			// not.
			if (henchman.unlockOnLevel.ToString() == owner.info.metadata && owner.info.metadata != null && owner.info.metadata.Length > 0) {
				UIControl_Sprite spr = c.FindControl<UIControl_Sprite>();
				spr.MakeInfoUnique().spriteId = henchman.iconSpriteId;

				int level = -1;
				if (!int.TryParse(owner.info.metadata, out level)) {
					DEDebug.LogError("Unable to parse level index from metadata");
				}
				if (!DESinglePlayerLevelInfo.IsLevelUnlocked(Game.lastKnownHomeTown, level)) {
					// Accept walks the icon's subtree and continues through every descendant.
					c.Accept(
						delegate(UIControl curControl, int depth) {
							if (curControl is UIControl_DrawCall) {
								curControl 
									.As<UIControl_DrawCall>()
									.uniqueMaterial.shader = Shader.Find("UITransparentBW");
							}
							return VisitResult.Continue;
						}
					);
				}
				
				return false;
			}
		}

		c.RemoveFromTree();
		return false;
	}
}
