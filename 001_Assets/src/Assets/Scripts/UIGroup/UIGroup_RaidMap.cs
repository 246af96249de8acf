using Priralin;

// Full-screen raid map (UIGroupState.missionsScreen): raid a random town, or pick a single-player mission on the map
public class UIGroup_RaidMap : UIGroup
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
    return UIGroupState.missionsScreen;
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

    container = UISystem.CreateControl<UIControl_Container>("single_player");
    container.FindControl<UIControl_Container>("sps_raid_button", true).FindControl<UIControl_Button>(true)
      .AddHandler(new UIButtonClickHandler_Delegate(delegate
      {
        if (GameScreen_Town_Battle_Attack.AttackValidationWithMessages(Game.lastKnownHomeTown))
          GameScreen_Town_Battle_Attack.GoTo();
      }));
    container.FindControl<UIControl_Container>("sps_close_button", true).FindControl<UIControl_Button>(true)
      .AddHandler(new UIButtonClickHandler_Delegate(() => UIGroupState.missionsScreen = false));
    Game.uiDrawCall.Add(container);
  }
}
