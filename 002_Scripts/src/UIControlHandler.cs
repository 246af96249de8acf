/*
 * Base handler for a UIControl: by default Update returns true, which keeps it attached, and the
 * click, add, remove and drag-out events do nothing.
 */
namespace Priralin {
public class UIControlHandler {

    public UIControl owner = null;
    
    
    public UIControlHandler() {
        
    }
    
    
    public virtual bool Update() {
        return true;
    }
    
    
    public virtual void OnClick() {
    }
    
      
    public virtual void OnRemove() {
        
    }
    
    
    public virtual void OnAdd() {
    
    }


	public virtual void OnDragOut() {

	}
}
}
