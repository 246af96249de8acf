/*
 * Wraps a visit delegate as a UIControlVisitor so anonymous methods can walk the control tree. A
 * null delegate is logged when the visitor is built, and each visit then logs again and returns
 * Abort.
 */
using UnityEngine;

namespace Priralin {
public class UIControlVisitorDel : UIControlVisitor {
    public delegate VisitResult VisitDelegate(UIControl c, int depth);
    
    VisitDelegate del;

    public UIControlVisitorDel(VisitDelegate del) {
        this.del = del;
        if (del == null) {
            Debug.LogError("invalid delegate");
        }
    }
    
    public VisitResult Visit(UIControl c, int depth) {
        
        if (del != null)
            return del(c, depth);
        
        Debug.LogError("Invalid delegate. Aborting");
        return VisitResult.Abort;
    }
}

}
