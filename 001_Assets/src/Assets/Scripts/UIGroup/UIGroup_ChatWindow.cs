/*
 * Hosts the chat window. The window has a public and a group chat panel, and only one of them sits
 * in the "active_chat_pane" at a time. The window may show only while none of the shop, train,
 * research, boss-select or missions windows is open. After such a window closes, showing waits an
 * extra frame. Update runs every frame: it mirrors whether the open/close handler is enabled into
 * UIGroupState flags. It also reacts to a kick by switching to public chat and resetting the group
 * chat.
 */
using Priralin;
using UnityEngine;


public class UIGroup_ChatWindow : UIGroup
{
  private UIControl_Container chatWindow;
  private UI_ChatPanel publicChat;
  private UI_ChatPanel groupChat;
  private UI_ChatPanel activeChatPanel;
  private UIHandler_ChatOpenClose openChatPanelHandler;
  /// <summary>
  /// Frame number of the last call in which a blocking window kept the chat hidden. It starts at 0,
  /// so on startup the window may show from frame 2.
  /// </summary>
  private int lastInvisibleFrame = 0;

  public override void Shutdown()
  {
    if (chatWindow != null)
    {
      chatWindow.RemoveFromTree();
      chatWindow = null;
    }

    groupChat = null;
    publicChat = null;
  }

  public override bool IsVisible()
  {
    return chatWindow != null;
  }

  public static bool shouldChatWindowBeOpen
  {
    get
    {
      return (!UIGroupState.shopWindow &&
              !UIGroupState.trainWindow &&
              !UIGroupState.researchWindow &&
              !UIGroupState.selectBossWindow &&
              !UIGroupState.missionsScreen);
    }
  }

  public override bool ShouldBeVisible()
  {
    if (shouldChatWindowBeOpen)
    {
      // Make sure they've been invisible for atleast 2+ frames before turning back on, to avoid odd edge cases
      int framesSinceVisible = Time.frameCount - lastInvisibleFrame;
      // For example, blocked at frame 100 sets lastInvisibleFrame to 100. At frame 101 the
      // difference is 1, giving false; at frame 102 it is 2, giving true.
      return framesSinceVisible > 1;
    }

    lastInvisibleFrame = Time.frameCount;
    return false;
  }

  public override void Hide()
  {
    if (chatWindow != null)
    {
      chatWindow.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
      chatWindow = null;
      // The panel references are dropped along with the window; Show always builds two new panels.
      activeChatPanel = null;
      publicChat = null;
      groupChat = null;
    }
  }

  public override void Show()
  {
    if (chatWindow != null)
    {
      DEDebug.LogError("Already showing()?");
      return;
    }

    publicChat = new UI_ChatPanel(true);
    groupChat = new UI_ChatPanel(false);

    chatWindow = UISystem.CreateControl<UIControl_Container>("chat_window");
    chatWindow.FindControl<UIControl_Container>("publicButton", true).FindControl<UIControl_Button>(true)
      .AddHandler(new UIButtonClickHandler_Delegate(HandlePublicButtonPressed));
    chatWindow.FindControl<UIControl_Container>("groupButton", true).FindControl<UIControl_Button>(true)
      .AddHandler(new UIButtonClickHandler_Delegate(HandleGroupButtonPressed));
    // The new publicChat is a fresh object, so it never equals activeChatPanel here, and the pane
    // is always filled on Show.
    HandlePublicButtonPressed();

    var openCloseButton = chatWindow.FindControl<UIControl_Container>("openCloseButton", true);
    openChatPanelHandler = new UIHandler_ChatOpenClose();
    openCloseButton.FindControl<UIControl_Button>(true).AddHandler(openChatPanelHandler);

    Game.uiDrawCall.Add(chatWindow);
  }

  private void HandlePublicButtonPressed()
  {
    // Pressing the button of the panel already shown does nothing, so the pane is not rebuilt.
    if (activeChatPanel != publicChat)
    {
      activeChatPanel = publicChat;
      PostPanelSelectButtonPressed();
    }
  }

  private void HandleGroupButtonPressed()
  {
    if (activeChatPanel != groupChat)
    {
      activeChatPanel = groupChat;
      PostPanelSelectButtonPressed();
    }
  }

  private void PostPanelSelectButtonPressed()
  {
    var chatPane = chatWindow.FindControl<UIControl_Container>("active_chat_pane", true);
    // The pane is emptied before adding, so it holds only the active panel.
    chatPane.RemoveAll();
    chatPane.Add(activeChatPanel.panel);
  }

  public override void Update()
  {
    base.Update();

    // Only while the handler is enabled is the active panel updated and chatPanelOpen set. When it
    // is closed, or before any Show, all three open flags are cleared every frame.
    if (openChatPanelHandler != null && openChatPanelHandler.enabled)
    {
      if (activeChatPanel != null)
        activeChatPanel.Update();
      UIGroupState.chatPanelOpen = true;
    }
    else
    {
      UIGroupState.chatPanelOpen = false;
      UIGroupState.chatPanelOpen_Group = false;
      UIGroupState.chatPanelOpen_Public = false;
    }

    // The kick flag is consumed here: public chat is selected, the group panel is recreated and
    // the group client reset. The flag is then cleared so this runs once per kick.
    if (UIGroupState.chatPanel_UserKicked)
    {
      // Force the public panel to be open after this
      HandlePublicButtonPressed();

      // Destroy the group chat panel
      if (groupChat != null)
      {
        groupChat.Recreate();
      }

      // Fully reset the Group-chat client state
      DEChatClientManager.groupClient.Reset();

      UIGroupState.chatPanel_UserKicked = false;
      return;
    }
  }
}
