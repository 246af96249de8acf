/*
 * Puts a single end-battle button on screen while the battle has not ended. The button reuses the
 * home-button template, and one click routine decides what it does. When there is no started,
 * unfinished battle, the button goes home. Otherwise it asks for confirmation, then either ends
 * the battle or starts a retreat. The button is also reachable by Escape. The field container is
 * the only handle to the shown UI: it is non-null exactly while shown, and Show, Hide and Shutdown
 * each check it before acting.
 */
using Priralin;
using UnityEngine;


public class UIGroup_BattleEndButton : UIGroup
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
    return !UIGroupState.hasBattleEnded;
  }

  public override void Hide()
  {
    if (container == null)
      return;

    FadeOutAndDie(container);
    // Cleared right after handing the container to FadeOutAndDie, so IsVisible reports false at
    // once and a later Show builds a new container instead of reviving the fading one.
    container = null;
  }

  public override void Show()
  {
    if (container != null)
      return;

    container = new UIControl_Container();
    container.SetInfo(new UIControlInfo());
    container.Add(CreateEndButton());
    Game.uiDrawCall.Add(container);
  }

  UIControl_Container CreateEndButton()
  {
    UIControl_Container button = UIGroup_HomeButton.CreateHomeButtonTemplate();

    // Kept as a named delegate so the click callback and the Escape check in the update handler
    // below run the same logic.
    var clickDelegate = new UIControlHandler_Delegate.ClickDelegateFunc(delegate(UIControl owner)
    {
      var battleScreen = GetCurrentScreen<GameScreen_Town_Battle_Attack>();
      // With no attack screen, a battle not yet started, or a battle already ended, the button
      // acts as a plain home button.
      if (battleScreen != null && battleScreen.HasBattleStarted() && !UIGroupState.hasBattleEnded)
      {
        // Once a retreat is under way, or when DE.isGC is false, the offered action is ending the
        // battle outright; otherwise the first confirmation starts a retreat instead.
        if (battleScreen.world.retreatStarted || !DE.isGC)
        {
          PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"), UIText.Get("confirm_end_battle_now"), delegate
          {
            battleScreen.EndBattle();
          });
        }
        else
        {
          PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"), UIText.Get("confirm_retreat"), delegate
          {
            battleScreen.Retreat();

            // After retreating, the background sprite is turned red and the button is realigned.
            // On the next click, retreatStarted leads to the end-battle branch.
            button.FindControl<UIControl_Sprite>("button_background", true).MakeInfoUnique().SetColor(Color.red);
            button.Realign();
          });
        }
      }
      else
      {
        GameScreen_Town_Home.GoTo();
      }
    });


    button.FindControl<UIControl_Button>(true).AddHandler(new UIControlHandler_Delegate(delegate(UIControl owner)
    {
      // Escape counts as a click only while the button is visible and can be interacted with.
      if (Input.GetKeyUp(KeyCode.Escape) && button.visible && button.CanInteract())
      {
        clickDelegate(owner);
      }

      return true;
    }, clickDelegate));

    // The info is made unique before the id is set, so the id is written to this button's own
    // info.
    button.MakeInfoUnique().id = "battle_end_button";

    return button;
  }
}
