using Priralin;

// Home screen's right column: build (opens the shop) and the city planner
public class UIGroup_Home_Right : UIGroup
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
    return UIGroupState.allowRightPanel && ShouldLeftAndRightBottomButtonsBeVisible();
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

    container = UISystem.CreateControl<UIControl_Container>("homeRightPanel");
    container.FindControl<UIControl_Container>("buildButton", true).FindControl<UIControl_Button>(true)
      .AddHandler(new UIButtonClickHandler_Delegate(PopupWindow_Shop.Display));
    container.FindControl<UIControl_Container>("cityPlannerButton", true).FindControl<UIControl_Button>(true)
      .AddHandler(new UIButtonClickHandler_Delegate(() => Game.ActivateScreen(GameScreenId.CityPlannerSelector)));
    Game.uiDrawCall.Add(container);
  }
}
