using Priralin;

// Shows its owner in black and white while an in-app purchase is busy
public class UIHandler_BlackAndWhiteOnIAP : UIControlHandler {
	private bool isBlackAndWhite;

	public override bool Update() {
		if (GameInAppPurchaseManager.IsBusy() != isBlackAndWhite) {
			isBlackAndWhite = !isBlackAndWhite;
			SetShaderRecursively(owner as UIControl_Container, isBlackAndWhite ? "UITransparentBW" : "UITransparent");
		}

		return true;
	}

	// Returns true if any DrawCall in the subtree changed shader
	public static bool SetShaderRecursively(UIControl_Container container, string shader) {
		bool changed = false;
		container.Accept(delegate(UIControl c, int depth) {
			UIControl_DrawCall drawCall = c as UIControl_DrawCall;
			if (drawCall != null && drawCall.info.forceShader != shader) {
				drawCall.ForceShader(shader);
				changed = true;
			}
			return VisitResult.Continue;
		});
		return changed;
	}
}
