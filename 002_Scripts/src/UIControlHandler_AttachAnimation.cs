/*
 * Waits until its owner is a draw call, then attaches the stored animation resource on that Update
 * and returns false so the owner removes it; until then it retries on every Update.
 */
using UnityEngine;
using Priralin;

public class UIControlHandler_AttachAnimation : UIControlHandler {
    
    private string animResourcePath;
    
    
    public UIControlHandler_AttachAnimation(string animResourcePath) {
        this.animResourcePath = animResourcePath;
    }
        
        
    public override bool Update() {
        
        UIControl_DrawCall drawCall = owner as UIControl_DrawCall;
        if (drawCall != null) {
            drawCall.AttachAnimation(animResourcePath);
            return false;   // Ends handler
        }
        
        return true;    // Keeps handler
    }

}
