using Priralin;

// Home screen's left column: objectives, raid (opens the raid map), settings and news (the battle log, with the unread badge)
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
    container.FindControl<UIControl_Container>("newsButton", true).FindControl<UIControl_Button>(true)
      .AddHandler(new UIButtonClickHandler_Delegate(PopupWindow_News.Display));
    Game.uiDrawCall.Add(container);
  }
}
