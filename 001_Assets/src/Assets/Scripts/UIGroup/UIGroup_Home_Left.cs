using Priralin;

// Home screen's left column: objectives, raid (opens the raid map) and settings
public class UIGroup_Home_Left : UIGroup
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

  public override bool IsVisible()
  {
    return container != null;
  }

  public override bool ShouldBeVisible()
  {
    return UIGroupState.allowLeftPanel && ShouldLeftAndRightBottomButtonsBeVisible();
  }

  public override void Hide()
  {
    FadeOutAndDie(container);
    container = null;
  }

  public override void Show()
  {
    if (container != null)
      return;

    container = UISystem.CreateControl<UIControl_Container>("homeLeftPanel");
    container.FindControl<UIControl_Container>("objectivesButton", true).FindControl<UIControl_Button>(true)
      .AddHandler(new UIButtonClickHandler_Delegate(PopupWindow_Objectives.Display));
    container.FindControl<UIControl_Container>("raidButton", true).FindControl<UIControl_Button>(true)
      .AddHandler(new UIButtonClickHandler_Delegate(() => UIGroupState.missionsScreen = true));
    container.FindControl<UIControl_Container>("settingsButton", true).FindControl<UIControl_Button>(true)
      .AddHandler(new UIButtonClickHandler_Delegate(PopupWindows.DisplaySettingsPopUp));
    Game.uiDrawCall.Add(container);
  }
}
