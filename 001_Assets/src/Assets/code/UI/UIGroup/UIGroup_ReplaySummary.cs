/*
 * Once the battle has ended, covers the screen with an overlay. It holds a home button and, when
 * the constructor asked for it, an again button that replays the battle. Hide and Shutdown both
 * remove the overlay at once.
 */
using Priralin;
using UnityEngine;

public class UIGroup_ReplaySummary : UIGroup
{
    private bool showAgainButton;

    private UIControl_Container container;

    public UIGroup_ReplaySummary(bool showAgainButton)
    {
        this.showAgainButton = showAgainButton;
    }

    public override bool ShouldBeVisible() { return UIGroupState.hasBattleEnded; }
    public override bool IsVisible() { return container != null; }

    public override void Hide()
    {
        if (container != null)
        {
            container.RemoveFromTree();
            container = null;
        }
    }

    public override void Shutdown()
    {
        Hide();
    }

    public override void Show()
    {
        if (container != null) { return; }

        container = UISystem.CreateControl<UIControl_Container>("screen_overlay");

        UIControl_Container button = UIGroup_HomeButton.CreateHomeButton();
        button.MakeInfoUnique();
        button.info.align = "centre";
        // The home button sits 8%ss above centre and the again button 8%ss below it, so at 15%ss
        // tall the two stack without overlapping.
        button.info.offset = "0,-8%ss";
        button.info.size = "20%ss,15%ss";
        container.Add(button);

        if (showAgainButton)
        {
            container.Add(CreateAgainButton());
        }

        Game.uiDrawCall.Add(container);
    }

    /// <summary>
    /// Static, so the button can be built without a group instance. Its click replays by taking the
    /// current replay screen through OnDeactivate and then OnActivate.
    /// </summary>
    public static UIControl_Container CreateAgainButton()
    {
        UIControl_Container button = UIGroup.CreateIconButton(string.Empty, string.Empty, "icon_again", string.Empty, null, UIColor.green);
        button.MakeInfoUnique();
        button.info.align = "center";
        button.info.offset = "0, 8%ss";
        button.info.size = "20%ss,15%ss";
        
        button.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(() =>
        {
            UIGroup.GetCurrentScreen<GameScreen_Town_Battle_Replay>().OnDeactivate();
            UIGroup.GetCurrentScreen<GameScreen_Town_Battle_Replay>().OnActivate();
        }));

        return button;
    }
}
