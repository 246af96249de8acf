/*
 * Replay speed control: a single button at the bottom right whose label starts at "1x". Each click
 * steps the replay screen's speed through 1, 2, 4 and 8 and back to 1, updating the label each
 * time. Hide fades the container out while Shutdown removes it at once. Both clear the field so
 * Show can rebuild it.
 */
using Priralin;
using UnityEngine;

public class UIGroup_ReplaySpeed : UIGroup
{
    private UIControl_Container container;

    public override void Shutdown()
    {
        if (container != null)
        {
            container.RemoveFromTree();
            container = null;
        }
    }

    public override bool IsVisible() { return container != null; }
    public override bool ShouldBeVisible() { return !UIGroupState.hasBattleEnded; }

    public override void Hide()
    {
        if (container != null)
        {
            FadeOutAndDie(container);
            container = null;
        }
    }

    public override void Show()
    {
        if (container != null) { return; }

        // Built from a fresh, empty UIControlInfo rather than a template, so its only content is
        // the button added below.
        container = new UIControl_Container();
        container.SetInfo(new UIControlInfo());

        container.Add(CreateButton());

        Game.uiDrawCall.Add(container);
    }

    private UIControl_Container CreateButton()
    {
        UIControl_Container button = UIGroup.CreateIconButton(string.Empty, "1x", string.Empty, string.Empty, null, UIColor.green);
        button.MakeInfoUnique();
        button.info.align = "bottom right";
        button.info.offset = "-3%ss, -3%ss";
        button.info.size = "15%ss,10%ss";
        button.FindControl<UIControl_Label>("upperText", true).MakeInfoUnique();
        button.FindControl<UIControl_Label>("upperText", true).info.align = "centre";
        button.FindControl<UIControl_Label>("upperText", true).info.offset = "0,0";
        button.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(() =>
        {
            // Clicks do nothing when the current screen is not a replay screen.
            GameScreen_Town_Battle_Replay replayScreen = Game.currentScreen as GameScreen_Town_Battle_Replay;
            if (replayScreen != null)
            {
                int newSpeed = 0;
                switch (replayScreen.replaySpeed)
                {
                    case 1: newSpeed = 2; break;
                    case 2: newSpeed = 4; break;
                    case 4: newSpeed = 8; break;
                    case 8: newSpeed = 1; break;
                }
                replayScreen.replaySpeed = newSpeed;

                button.FindControl<UIControl_Label>("upperText", true).text = newSpeed.ToString() + "x";
                // For example, a click at speed 2 sets 4 and the label then reads "4x".
                button.Realign();
            }
        }));

        return button;
    }
}
