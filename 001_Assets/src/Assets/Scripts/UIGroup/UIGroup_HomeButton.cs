/*
 * Shows a home button whose visibility comes from an optional predicate given at construction. A
 * click or Escape sends the player to the home town screen. The static helpers are used by other
 * groups too. CreateHomeButtonTemplate builds the laid-out button with no click behavior.
 * CreateHomeButton adds the default handler from DefaultHomeButtonHandler. The battle-end button
 * takes the template and attaches its own handler instead.
 */
using Priralin;
using UnityEngine;

/*
 * A little overly simple, since HomeButton's always need:
 *  visibility, 
 *  a custom click,
 *  ... but it's close enough.
 */

public class UIGroup_HomeButton : UIGroup
{
  public delegate bool ShouldBeVisibleFunc();

  private UIControl_Container container;

  private ShouldBeVisibleFunc shouldBeVisible;

  /// <summary>
  /// A null predicate makes ShouldBeVisible always true.
  /// </summary>
  public UIGroup_HomeButton(ShouldBeVisibleFunc shouldBeVisible = null)
  {
    this.shouldBeVisible = shouldBeVisible;
  }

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
    return shouldBeVisible == null || shouldBeVisible();
  }

  public override void Hide()
  {
    if (container == null)
      return;

    FadeOutAndDie(container);
    container = null;
  }

  public override void Show()
  {
    if (container != null)
      return;

    container = new UIControl_Container();
    container.SetInfo(new UIControlInfo());
    container.Add(CreateHomeButton());
    Game.uiDrawCall.Add(container);
  }

  public static UIControl_Container CreateHomeButton()
  {
    var button = CreateHomeButtonTemplate();

    button.FindControl<UIControl_Button>(true).AddHandler(DefaultHomeButtonHandler());

    return button;
  }

  public static UIControlHandler DefaultHomeButtonHandler()
  {
    return new UIControlHandler_Delegate(delegate(UIControl c) // override update, in case of escapeKey presses
    {
      // The update delegate checks Escape on every call and navigates home. Unlike the battle-end
      // button, it does not check visibility or interactability first.
      if (Input.GetKeyUp(KeyCode.Escape))
        GameScreen_Town_Home.GoTo();

      return true;
    }, delegate(UIControl owner)
    {
      GameScreen_Town_Home.GoTo();
    }); //click callback
  }

  public static UIControl_Container CreateHomeButtonTemplate()
  {
    // Build button
    UIControl_Container button = CreateIconButton(null, null, "icon_home", null, null, Color.gray, false);

    // The info is made unique before the layout fields are changed, so the edits apply to this
    // button's own info.
    button.MakeInfoUnique();
    button.info.align = "top center";
    button.info.offset = "0, 4%ss";
    button.info.size = "12%ss,12%ss";
    // over the map: a tap on it is not the map's (Input_MapNavigation, the battle's deploy)
    button.AddHandler<UIHandler_AnyInteraction>();

    // Each line looks the icon up again and makes its info unique before setting one layout field.
    button.FindControl<UIControl_Sprite>("icon", true).MakeInfoUnique().maxHeight = "90%";
    button.FindControl<UIControl_Sprite>("icon", true).MakeInfoUnique().width = "85%";
    button.FindControl<UIControl_Sprite>("icon", true).MakeInfoUnique().offset = "-2.5%,0";

    return button;
  }
}
