/*
 * Keeps a label's text in step with a callback: each update calls the delegate and, only when the
 * string changed, assigns it and realigns the nearest draw-call parent.
 */
using Priralin;

public class UIHandler_SetLabelFunc : UIControlHandler
{
    public delegate string GetTextDelegate();

    private UIControl_Label labelControl;

    private UIHandler_SetLabelFunc.GetTextDelegate del;

    public UIHandler_SetLabelFunc(UIHandler_SetLabelFunc.GetTextDelegate del)
    {
        this.del = del;
    }

    public override bool Update()
    {
        if (this.labelControl == null)
        {
            // The cast stays null when the owner is not a label, so it is retried and the error
            // logged again on every update.
            this.labelControl = (base.owner as UIControl_Label);
            if (this.labelControl == null)
            {
                DEDebug.LogError("owner is not a label");
            }
            if (this.del == null)
            {
                DEDebug.LogError("del is null");
            }
        }
        if (this.labelControl != null && this.del != null)
        {
            string text = this.del();
            // Realigning only on change avoids a layout pass each frame.
            if (this.labelControl.text != text)
            {
                this.labelControl.text = text;
                this.labelControl.FindParent<UIControl_DrawCall>(null).Realign();
            }
        }
        return base.Update();
    }
}
