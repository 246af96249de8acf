/*
 * Provides the shared state and helpers for the game's UI groups. UIGroupState is a set of static
 * flags that windows and panels set, and that visibility checks read to decide what may be on
 * screen. UIGroup is the base class for each group: its Update compares ShouldBeVisible with
 * IsVisible every frame and calls Show or Hide only when the two disagree. Its static helpers
 * build button containers from UISystem templates and fill in named child controls. They can also
 * tint buttons, swap shaders on every draw call beneath a container, or fade a container out.
 */
using Priralin;
using UnityEngine;


public static class UIGroupState
{
  public static bool allianceWindow;
  public static bool allianceWindowShowTopAlliances;
  public static int allianceWindowShowSpecificAlliance;
  public static bool battleLog;
  public static bool chatPanelOpen;
  public static bool chatPanelOpen_Public;
  public static bool chatPanelOpen_Group;
  public static bool chatPanel_UserKicked;
  public static bool chatWindowForceClose;
  public static bool fullScreenWindowOpen;

  public static bool fullScreenUIOpen
  {
    // True when any one of the full-screen window, a pop-up window or the missions screen is
    // flagged.
    get { return fullScreenWindowOpen || popUpWindowOpen || missionsScreen; }
  }

  public static bool leaderboardWindow;
  public static bool selectBossWindow;
  public static bool popUpWindowOpen;
  public static bool researchWindow;
  public static bool shopWindow;
  public static bool shopWindowGoToRunes;
  public static bool shopWindowGoToProtection;
  public static bool trainWindow;
  public static bool populateBuildingPanelOpen;
  public static int structureOptionsPanelButtonCount;

  public static bool hasBattleEnded;
  public static bool willRestart;

  /// <summary>
  /// Are we in the missions screen? If so, hide almost all UI.
  /// </summary>
  public static bool missionsScreen;

  /// <summary>
  /// The left panel displaying a notification about objectives.
  /// </summary>
  public static bool quickNotificationPopUpActive;

  /// <summary>
  /// Should we be displaying the objective in the left panel??
  /// </summary>
  public static bool allowObjectivesNotification;

  public static bool allowLeftPanel;
  public static bool allowRightPanel;
  public static bool allowPlayerInfo;
  public static bool allowUserMapNavigation;
  public static bool allowUserObjectSelection;
  public static bool allowOptionsBar;

  public static bool layoutEditorSelectorCopyMode;

  /// <summary>
  /// Restores the defaults. Most flags become false, but allianceWindowShowSpecificAlliance becomes
  /// -1, chatWindowForceClose becomes true, and allowObjectivesNotification and all six allow flags
  /// become true.
  /// </summary>
  public static void Reset()
  {
    allianceWindow = false;
    allianceWindowShowTopAlliances = false;
    allianceWindowShowSpecificAlliance = -1;
    battleLog = false;
    chatPanelOpen = false;
    chatPanelOpen_Public = false;
    chatPanelOpen_Group = false;
    chatPanel_UserKicked = false;
    chatWindowForceClose = true;
    fullScreenWindowOpen = false;
    leaderboardWindow = false;
    popUpWindowOpen = false;
    researchWindow = false;
    shopWindow = false;
    shopWindowGoToRunes = false;
    shopWindowGoToProtection = false;
    trainWindow = false;

    structureOptionsPanelButtonCount = 0;

    hasBattleEnded = false;
    willRestart = false;

    missionsScreen = false;

    selectBossWindow = false;

    quickNotificationPopUpActive = false;
    allowObjectivesNotification = true;

    layoutEditorSelectorCopyMode = false;

    allowLeftPanel = true;
    allowRightPanel = true;
    allowPlayerInfo = true;
    allowUserMapNavigation = true;
    allowUserObjectSelection = true;
    allowOptionsBar = true;
  }
}

public abstract class UIGroup
{
  public enum ButtonType
  {
    Small,
    Medium,
    Large,
    None,
  }

  ;

  public abstract void Shutdown();

  /// <summary>
  /// Casts Game.currentScreen to T. If the current screen is not a T, it logs an error and returns
  /// null, so callers must check for null.
  /// </summary>
  public static T GetCurrentScreen<T>() where T : GameScreen
  {
    var typed = Game.currentScreen as T;
    if (typed == null)
    {
      DEDebug.LogError("Unable to retrieve screen '" + typeof(T).Name + "'");
      return null;
    }
    return typed;
  }

  public virtual bool ShouldBeVisible()
  {
    return true;
  }

  public virtual bool IsVisible()
  {
    return true;
  }

  public virtual void Show()
  {
  }

  public virtual void Hide()
  {
  }

  public virtual void Update()
  {
    // The defaults return true for both checks, so a subclass that overrides neither one never
    // triggers Show or Hide.
    bool shouldBeVisible = ShouldBeVisible();
    bool isVisible = IsVisible();

    // Acts only on a mismatch, so Show runs once when the group should appear and Hide runs once
    // when it should disappear, not on every frame.
    if (shouldBeVisible && !isVisible)
      Show();
    else if (!shouldBeVisible && isVisible)
      Hide();
  }

  public static void FadeOutAndDie(UIControl_Container container)
  {
    if (container == null)
      return;


    // Click handlers are removed before the fade handler is added, so the container no longer
    // holds any UIButtonClickHandler while it fades.
    container.RemoveHandlersOfType<UIButtonClickHandler>();
    container.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
  }

  public static UIControl_Container CreateTextCurrencyButton(string text, DECurrencyAmount currencyAmount,
    UIControlHandler handlerToAdd, Color tintColor)
  {
    var container = UISystem.CreateControl<UIControl_Container>("textCurrencyButton");
    // The template lookup is null-checked here, and a null container is returned unchanged to the
    // caller.
    if (container != null)
    {
      SetupTextCurrencyButton(container, text, currencyAmount, tintColor);
      TintButton(container, tintColor);

      if (handlerToAdd != null)
        container.FindControl<UIControl_Button>(true).AddHandler(handlerToAdd);
    }

    return container;
  }

  public static UIControl_Container CreateIconButton(string lowerText, string upperText, string icon,
    string currencyIcon, UIControlHandler handlerToAdd)
  {
    // Uses a white button tint, no clipping material, the default atlas, a white icon tint and no
    // icon offset.
    return CreateIconButton(lowerText, upperText, icon, currencyIcon, handlerToAdd, Color.white);
  }

  public static UIControl_Container CreateIconButton(string lowerText, string upperText, string icon,
    string currencyIcon, UIControlHandler handlerToAdd, Color tintColor, bool useClippingMaterial = false,
    string customAtlasId = null)
  {
    return CreateIconButton(lowerText, upperText, icon, currencyIcon, handlerToAdd, tintColor, useClippingMaterial,
      customAtlasId, Color.white, null);
  }

  public static UIControl_Container CreateIconButton(string lowerText, string upperText, string icon,
    string currencyIcon, UIControlHandler handlerToAdd, Color tintColor, bool useClippingMaterial, string customAtlasId,
    Color iconTintColor, string iconOffset = null)
  {
    var container = UISystem.CreateControl<UIControl_Container>("iconButton");


    container.FindControl<UIControl_Label>("lowerText", true).MakeInfoUnique();
    container.FindControl<UIControl_Label>("lowerText", true).text = lowerText;
    container.FindControl<UIControl_Label>("upperText", true).MakeInfoUnique();
    container.FindControl<UIControl_Label>("upperText", true).text = upperText;

    // A null or empty currencyIcon removes only the currency sprite. A null or empty icon removes
    // the whole iconDrawCall container, including the icon sprite inside it.
    if (currencyIcon == null || currencyIcon.Length == 0)
    {
      container.FindControl<UIControl_Sprite>("currencyIcon", true).RemoveFromTree();
    }
    else
    {
      container.FindControl<UIControl_Sprite>("currencyIcon", true).MakeInfoUnique();
      container.FindControl<UIControl_Sprite>("currencyIcon", true).info.spriteId = currencyIcon;
    }

    if (icon == null || icon.Length == 0)
    {
      container.FindControl<UIControl_Container>("iconDrawCall", true).RemoveFromTree();
    }
    else
    {
      container.FindControl<UIControl_Sprite>("icon", true).MakeInfoUnique();
      container.FindControl<UIControl_Sprite>("icon", true).info.spriteId = icon;
      container.FindControl<UIControl_Sprite>("icon", true).info.SetColor(iconTintColor);

      // A null iconOffset leaves the template's offset unchanged.
      if (iconOffset != null)
      {
        container.FindControl<UIControl_Sprite>("icon", true).info.offset = iconOffset;
      }
    }

    if (handlerToAdd != null)
      container.FindControl<UIControl_Button>(true).AddHandler(handlerToAdd);

    container.FindControl<UIControl_Sprite>("button_background", true).MakeInfoUnique();
    container.FindControl<UIControl_Sprite>("button_background", true).info.SetColor(tintColor);

    // Switches every draw call under the button to the alpha-clip shader with clipping enabled.
    if (useClippingMaterial)
    {
      OverrideShaders(container, "UITransparent (AlphaClip)", true, null);
    }

    container.FindControl<UIControl_DrawCall>(true).AddHandler(new UIHandler_AlphaFadeIn());

    // When the icon was empty, iconDrawCall has already been removed from the tree, so this lookup
    // can return null, which is why the check below is needed.
    if (customAtlasId != null)
    {
      var drawCall = container.FindControl<UIControl_DrawCall>("iconDrawCall", true);

      if (drawCall != null)
      {
        drawCall.MakeInfoUnique().atlasId = customAtlasId;
        drawCall.info.customTexture = UISystem.GetTextureAtlas(customAtlasId, true).textureResourcePath;
      }
    }

    return container;
  }

  /// <summary>
  /// A visitor that forces one shader and one clipping setting onto each UIControl_DrawCall it
  /// reaches while walking a control tree.
  /// </summary>
  private class ShaderOverrider : UIControlVisitor
  {
    private string idToSkip;
    private string shaderName;
    private bool enableClipping;

    public ShaderOverrider(string shaderName, bool enableClipping, string idToSkip)
    {
      this.shaderName = shaderName;
      this.enableClipping = enableClipping;
      this.idToSkip = idToSkip;
    }

    public VisitResult Visit(UIControl c, int depth)
    {
      var drawcall = c as UIControl_DrawCall;
      if (drawcall != null)
      {
        // HACK -- Skip drawCalls with a specific ID
        if (idToSkip != null && drawcall.id == idToSkip)
          return VisitResult.SKIP_SUBTREE;

        drawcall.MakeInfoUnique();
        drawcall.info.forceShader = shaderName;
        drawcall.info.enableClipping = enableClipping;

        // The info fields are used for draw calls built later, while an already-built draw call
        // also has its live material's shader swapped so the change shows at once.
        if (drawcall.hasGameObject)
          drawcall.uniqueMaterial.shader = Shader.Find(shaderName);
      }
      return VisitResult.VISIT_SUBTREE;
    }
  }

  /// <summary>
  /// Both arguments are validated: a null container or a null or empty shader name is logged and
  /// ignored, and nothing is changed.
  /// </summary>
  public static void OverrideShaders(UIControl_Container container, string shaderName, bool enableClipping,
    string drawCallIdToSkip = null)
  {
    if (container == null)
    {
      DEDebug.LogError("UIGroup.OverrideShaders - container is null");
      return;
    }

    if (shaderName == null || shaderName.Length == 0)
    {
      DEDebug.LogError("UIGroup.OverrideShaders - shaderName is invalid");
      return;
    }

    var overrider = new ShaderOverrider(shaderName, enableClipping, drawCallIdToSkip);
    container.Accept(overrider);
  }

  public static UIControl_Container CreateTextButton(string label, Color color, string sizeString)
  {
    var button = UISystem.CreateControl<UIControl_Container>("textButton");

    button.MakeInfoUnique();
    button.SetTextInChildLabels(label);
    // A null sizeString keeps the template's size.
    if (sizeString != null)
      button.info.size = sizeString;

    TintButton(button, color);

    return button;
  }

  public static void TintButton(UIControl_Container button, Color color)
  {
    button.FindControl<UIControl_Sprite>("button_background", true).MakeInfoUnique();
    button.FindControl<UIControl_Sprite>("button_background", true).info.SetColor(color);
  }

  /// <summary>
  /// By default, the draw call with id "info_button" and its subtree keep their normal shader while
  /// the rest of the button turns black and white. The UIControl_Button is also disabled.
  /// </summary>
  public static void DisableButton(UIControl_Container button, bool skipInfoButton = true)
  {
    string drawCallIdToSkip = null;
    if (skipInfoButton)
      drawCallIdToSkip = "info_button";

    OverrideShaders(button, "UITransparentBW", true, drawCallIdToSkip);

    button.FindControl<UIControl_Button>(true).enabled = false;
  }

  /// <summary>
  /// Restores the plain transparent shader on every draw call, with none skipped, including any
  /// info button, and re-enables clicking.
  /// </summary>
  public static void EnableButton(UIControl_Container button)
  {
    OverrideShaders(button, "UITransparent", true, null);

    button.FindControl<UIControl_Button>(true).enabled = true;
  }

  protected bool ShouldLeftAndRightBottomButtonsBeVisible()
  {
    // Hidden while any listed window is open. Also hidden when structure options show at least 3
    // buttons in portrait (height greater than width), or at least 5 buttons in any orientation.
    bool visibleToday = !(UIGroupState.leaderboardWindow ||
                          UIGroupState.fullScreenUIOpen ||
                          UIGroupState.allianceWindow ||
                          UIGroupState.shopWindow ||
                          UIGroupState.trainWindow ||
                          UIGroupState.researchWindow ||
                          UIGroupState.selectBossWindow ||
                          (Screen.height > Screen.width && UIGroupState.structureOptionsPanelButtonCount >= 3) ||
                          UIGroupState.structureOptionsPanelButtonCount >= 5 ||
                          UIGroupState.populateBuildingPanelOpen);

    if (visibleToday)
    {
      // Make sure they've been invisible for atleast 2+ frames before turning back on, to avoid odd edge cases
      int framesSinceVisible = Time.frameCount - ShouldLeftAndRightBottomButtonsBeVisible_lastVisibleFrame;
      return framesSinceVisible > 1;
    }

    // Despite its name, the field stores the most recent frame on which the buttons were judged
    // hidden.
    ShouldLeftAndRightBottomButtonsBeVisible_lastVisibleFrame = Time.frameCount;
    return false;
  }

  /// <summary>
  /// Per-instance and starting at 0, so the check above passes as soon as frameCount exceeds 1.
  /// </summary>
  private int ShouldLeftAndRightBottomButtonsBeVisible_lastVisibleFrame;

  /// <summary>
  /// The text and the amount are written both through the MakeInfoUnique result and directly on the
  /// label. The icon is set only through MakeInfoUnique.
  /// </summary>
  public static void SetupTextCurrencyButton(UIControl_Container button, string text, DECurrencyAmount currencyAmount,
    Color color)
  {
    // Setup text
    button.FindControl<UIControl_Label>("mainText", true).MakeInfoUnique().text = text;
    button.FindControl<UIControl_Label>("mainText", true).text = text;

    // Setup currency amount
    button.FindControl<UIControl_Label>("currencyText", true).MakeInfoUnique().text = currencyAmount.amount.ToString();
    button.FindControl<UIControl_Label>("currencyText", true).text = currencyAmount.amount.ToString();

    // Setup currency icon
    button.FindControl<UIControl_Sprite>("currencyIcon", true).MakeInfoUnique().spriteId = currencyAmount.iconName;
  }
}
