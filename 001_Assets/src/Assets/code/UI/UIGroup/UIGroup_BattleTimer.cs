/*
 * Shows a single timer label at the top left. A handler refreshes the label's text and colour from
 * two virtual methods, so subclasses only override those to drive it. Show builds the label, Hide
 * and Shutdown remove it, and visibility simply tracks whether the label exists.
 */
using Priralin;

public class UIGroup_BattleTimer : UIGroup
{
    private UIControl_Label labelControl;

    public override bool IsVisible()
    {
        return labelControl != null;
    }

    public override void Hide()
    {
        if (labelControl != null)
        {
            labelControl.RemoveFromTree();
            labelControl = null;
        }
    }

    public override void Shutdown()
    {
        Hide();
    }

    public virtual string GetTimerText()
    {
        return string.Empty;
    }

    public virtual string GetTimerColor()
    {
        return "255,255,255,255";
    }

    public override void Show()
    {
        // Calling Show again replaces the label rather than adding a second one.
        if (labelControl != null)
            Hide();

        labelControl = UISystem.CreateControl<UIControl_Label>("mediumText");
        Game.uiDrawCall.Add(labelControl);
        labelControl.MakeInfoUnique();
        labelControl.info.align = "top left";
        labelControl.info.offset = "1.0%ss, 8.5%ss";
        labelControl.AddHandler(new UIControlHandler_Delegate((UIControl owner) =>
        {
            labelControl.text = GetTimerText();
            labelControl.info.color = GetTimerColor();

            return true;
        }));
    }
}
