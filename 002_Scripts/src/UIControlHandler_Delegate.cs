/*
 * Adapts caller-supplied delegates to the handler interface: Update, click and drag-out each
 * forward to an optional delegate, passing the owner control. Without an update delegate, Update
 * falls back to the base and keeps the handler; when the update delegate returns false, the owner
 * removes the handler.
 */
using Priralin;

public class UIControlHandler_Delegate : UIControlHandler {
    
    public delegate bool UpdateDelegateFunc(UIControl owner);
    public delegate void ClickDelegateFunc(UIControl owner);
    public delegate void DragOutDelegateFunc(UIControl owner);
    
    private UpdateDelegateFunc updateFunc;
    private ClickDelegateFunc clickFunc;
	private DragOutDelegateFunc dragOutFunc;
    
    
    public UIControlHandler_Delegate(UpdateDelegateFunc updateFunc, ClickDelegateFunc clickFunc = null, DragOutDelegateFunc dragOutFunc = null) {
        this.updateFunc = updateFunc;
        this.clickFunc = clickFunc;
		this.dragOutFunc = dragOutFunc;
    }
    
    
    public override bool Update() { 
        if (updateFunc != null) {
            return updateFunc(owner);
        }
        else {
            return base.Update();
        }
    }
    
    
    /// <summary>
    /// The base OnClick runs after the delegate, whether or not one was given.
    /// </summary>
    public override void OnClick() { 
        if (clickFunc != null) {
            clickFunc(owner);
        }
        base.OnClick();
    }


	public override void OnDragOut() {
		if (dragOutFunc != null) {
			dragOutFunc(owner);
		}
		base.OnDragOut();
	}
}
