/*
 * Builds and refreshes one chat panel, either public chat or the player's group chat, chosen by
 * the constructor flag that also picks which chat client the panel reads from and sends through.
 * The constructor builds the controls and wires the send button. The owner then calls Update
 * repeatedly: it marks which panel is open and rebuilds the message grid only when the client's
 * last message differs from the one last drawn. Each message type gets its own control, built on a
 * shared base that shows sender and age; many controls attach handlers that open pop-ups and queue
 * server requests. Shutdown removes the panel, and Recreate rebuilds it and forgets the last drawn
 * message so the next Update redraws everything.
 */
using UnityEngine;

using Priralin;
using System;

public class UI_ChatPanel
{
	/// <summary>
	/// Root container of the chat UI. It is null after Shutdown, and UpdateMessageGrid and
	/// SendCurrentMessage do nothing while it is null.
	/// </summary>
	public UIControl_Container panel;
	/// <summary>
	/// Hash of the newest message at the last grid rebuild. UpdateMessageGrid skips the rebuild
	/// while it still matches; Recreate resets it to 0 to force a redraw.
	/// </summary>
	int lastMessageHashCode;
	/// <summary>
	/// Decides which chat client is used and which permission check gates sending: a chat ban for
	/// public, group membership for group.
	/// </summary>
	bool isPublic;

	public UI_ChatPanel(bool isPublic)
	{
		this.isPublic = isPublic;
		if (panel != null) { DEDebug.LogError("Already showing()?"); return; }
		CreatePanel();
	}

	/// <summary>
	/// Resolved from the manager's static clients on every access rather than cached, so the panel
	/// always talks to whichever client the manager holds at that moment.
	/// </summary>
	DEChatClient chatClient { get { return isPublic ? DEChatClientManager.publicClient : DEChatClientManager.groupClient; } }

	void CreatePanel()
	{
		panel = UISystem.CreateControl<UIControl_Container>("chat_panel_inner");
		UIControl_Container sendButtonContainer = panel.FindControl<UIControl_Container>("sendButton");
		// The send handler repeats the permission check on each click: public chat needs the home
		// town not to be chat-banned, group chat needs the user to belong to a group.
		sendButtonContainer.FindControl<UIControl_Button>().AddHandler(new UIControlHandler_Delegate(null, (UIControl c)=> {
			if ( (isPublic && !Game.lastKnownHomeTown.isBannedFromChat) || (!isPublic && Game.UserBelongsToAGroup()) )
				{ SendCurrentMessage(); }
		}));
		sendButtonContainer.FindControl<UIControl_Sprite>("button_background").MakeInfoUnique().color = "40,255,40,255";
		sendButtonContainer.FindControl<UIControl_DrawCall>().MakeInfoUnique().zOffset = -1;
		// Caps typed input at the same maximum length the chat message type uses.
		panel.FindHandler<UIHandler_TextInput>().maxLength = DEChatMessage.maxMessageLength;
		panel.FindControl<UIControl_Label>("input").MakeInfoUnique().align = "right";
		panel.FindControl<UIControl_Label>("input").MakeInfoUnique().offset = "-1%ss,0";
	}

	/// <summary>
	/// Removes the panel from the UI tree and clears the reference. A second call finds it null and
	/// does nothing.
	/// </summary>
	public void Shutdown()
	{
		if (panel != null)
		{
			panel.RemoveFromTree();
			panel = null;
		}
	}

	/// <summary>
	/// Shutdown must run first so the old panel leaves the tree before a new one is created.
	/// Zeroing the hash makes the next Update rebuild the grid into the fresh panel.
	/// </summary>
	public void Recreate()
	{
		Shutdown();
		lastMessageHashCode = 0;
		CreatePanel();
	}

	/// <summary>
	/// Sets one open flag and clears the other, so UIGroupState records which kind of chat panel
	/// was updated last.
	/// </summary>
	public void Update()
	{
		if (isPublic)
		{
			UIGroupState.chatPanelOpen_Public = true;
			UIGroupState.chatPanelOpen_Group = false;
		}
		else
		{
			UIGroupState.chatPanelOpen_Group = true;
			UIGroupState.chatPanelOpen_Public = false;
		}
		UpdateMessageGrid();
	}
	
	/// <summary>
	/// Updates the central status label, then rebuilds the grid only when a new newest message
	/// exists. Before clearing the grid it remembers one message's screen position, and afterwards
	/// it scrolls by that message's shift so a reader who has scrolled away stays on the same
	/// messages.
	/// </summary>
	void UpdateMessageGrid()
	{
		if (panel == null) { DEDebug.LogError("panel is null"); return; }
		UIControl_Grid grid = panel.FindControl<UIControl_Grid>();
		
		if (grid == null) { DEDebug.LogError("Unable to find grid"); return; }
		
		UIControl_Label centralTextLabel = panel.FindControl<UIControl_Label>("chatCentralText");
		
		if (centralTextLabel != null)
		{
			// A group panel with no group shows the no-group text and empties any old messages
			// from the grid.
			if (!isPublic && !Game.UserBelongsToAGroup())
			{
				centralTextLabel.text = UIText.Get("chat_nogroup");
				if (grid != null && grid.ChildCount() > 0)
					{ grid.RemoveAll(); grid.DrawCallChanged(); }
			}
			else if (chatClient.hasReceivedMessages)
			{
				if (chatClient.messageCount == 0)
					{ centralTextLabel.text = UIText.Get("chat_nomessages"); }
				else
					{ centralTextLabel.text = string.Empty; }
			}
			// A public chat ban overrides any text set above. The return skips the rebuild, so the
			// grid stays frozen while the ban lasts; the label shows the time left until the ban
			// ends.
			if (isPublic && Game.lastKnownHomeTown.isBannedFromChat)
			{
				centralTextLabel.text = UIText.Get("banned_from_chat", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(Game.lastKnownHomeTown.bannedFromChatUntil.Subtract(DE.serverNow), true));
				return;
			}
		}
		
		DEChatMessage lastMessage = chatClient.lastMessage;
		if (lastMessage == null) { return; }
		// Unchanged newest message means nothing new arrived since the last rebuild, so the costly
		// rebuild is skipped.
		if (lastMessage.GetHashCode() == lastMessageHashCode) { return; }
		
		UIControl_ScrollPane scrollPane = panel.FindControl<UIControl_ScrollPane>("chat_messages");
		UIControl_ScrollPane.UIScrollPaneState startingScrollPaneState = scrollPane.scrollPaneState;
		float lowestYPos = 0;
		string fosMetadata = null;
		// Finds the first grid child that carries metadata, which every added message control
		// does, and records its id and screen y as the anchor for keeping the scroll position.
		if (grid.ChildCount() > 0)
		{
			for(int i = 0; i<grid.ChildCount(); i++)
			{
				UIControl lookAt = grid.GetChildByIndex(i);
				if (lookAt != null)
				{
					if (lookAt.info.metadata != null)
					{
						Rect r = lookAt.ComputeScreenRect();
						lowestYPos = r.y;
						fosMetadata = lookAt.info.metadata;
						break;
					}
				}
			}
		}
		
		// The grid is always rebuilt from scratch rather than appended to.
		grid.RemoveAll();
		
		// Walks from the highest message index down to 0, so with three messages the grid receives
		// index 2, then 1, then 0.
		for(int i = chatClient.messageCount-1; i>=0; i--)
		{
			DEChatMessage m = chatClient.GetMessage(i);
			UIControl_Container msgControl = null;
			switch(m.chatMessageType)
			{
			case DEChatMessage.ChatMessageType.Text:
				msgControl = CreateTextMessageControl(m, chatClient.isPublic);
				break;
			case DEChatMessage.ChatMessageType.SystemText:
				msgControl = CreateSystemTextMessageControl(m, chatClient.isPublic);
				break;
			case DEChatMessage.ChatMessageType.ReplayShare:
				msgControl = CreateSharedReplayMessageControl(m, chatClient.isPublic);
				break;
			case DEChatMessage.ChatMessageType.TroopRequest:
				msgControl = CreateTroopRequestControl(m);
				break;
			case DEChatMessage.ChatMessageType.RequestToJoin:
				msgControl = CreateRequestToJoinControl(m);
				break;
			case DEChatMessage.ChatMessageType.Denounced:
				msgControl = CreateMessageControl_Snitched(m);
				break;
			case DEChatMessage.ChatMessageType.DenouncedKnownWho:
				msgControl = CreateMessageControl_SnitchedKnowWho(m);
				break;
			case DEChatMessage.ChatMessageType.RequestToJoinUpdate:
				// Join-request updates and any unknown type produce no control of their own.
				msgControl = null;
				break;
			default:
				msgControl = null;
				break;
			}
			// A null control means the type was skipped or its builder failed, so nothing is added
			// for that message.
			if (msgControl != null)
			{
				// The message id is stored as metadata so the anchor search before and after the
				// rebuild can match the same message.
				msgControl.MakeInfoUnique().metadata = m.id.ToString();
				grid.Add(msgControl);
			}
		}
		
		// Realign must run before measuring, or ComputeScreenRect would still report positions
		// from before the rebuild.
		panel.Realign();
		
		float appliedTranslation = 0;
		// Translation is the anchor's old y minus its new y; an anchor at y 300 that now sits at
		// 220 gives 80. With no anchor, fosMetadata is null, no rebuilt child (each carries an id)
		// matches, and the translation stays 0.
		for(int i = 0; i<grid.ChildCount(); i++)
		{
			UIControl lookAt = grid.GetChildByIndex(i);
			if (lookAt != null)
			{
				if (lookAt.info.metadata == fosMetadata)
				{
					Rect r = lookAt.ComputeScreenRect();
					float currentLowestYPos = r.y;
					appliedTranslation = lowestYPos - currentLowestYPos;
					break;
				}
			}
		}
		
		if (scrollPane != null)
		{
			if (startingScrollPaneState != null)
			{
				// Only when the earlier scroll offset exceeds 100 units (squared length over
				// 10000) is the old scroll state restored, shifted by the anchor translation and a
				// notify control added. Otherwise the freshly built scroll state is kept.
				if (startingScrollPaneState.allAppliedTranslation.sqrMagnitude > 10000)
				{
					scrollPane.scrollPaneState = startingScrollPaneState;
					
					Vector2 targetTranslation = new Vector2(0, appliedTranslation);
					scrollPane.ScrollChildren(targetTranslation);
					startingScrollPaneState.allAppliedTranslation = targetTranslation;
					
					panel.Add(UISystem.CreateControl("chat_message_notify"));
				}
			}
		}
		
		// Recorded only after a full rebuild, so an early return above leaves the old hash and the
		// next Update tries again.
		lastMessageHashCode = chatClient.lastMessage.GetHashCode();
	}
	
	/// <summary>
	/// Height grows with text length: lerp = clamp01(length / 120) and height = 10 + 10 * lerp,
	/// truncated to an int. 30 characters give 12.5, stored as 12; 60 give 15; 240 or more stay at
	/// 20.
	/// </summary>
	UIControl_Container CreateTextMessageControl(DEChatMessage message, bool includeGroupName, bool addPlayerOptionsPopUp = true, string controlName = "chat_message")
	{
		UIControl_Container msgControl = CreateBaseMessageControl(message, controlName, includeGroupName);
		msgControl.FindControl<UIControl_Label>("message").text = message.messageText;
		
		if (message.messageText != null)
		{
			const float MINimumHeight = 10;
			const float MAXimumHeight = 20;
			const float ADJus = 120;
			float lerp = DE.Clamp01( message.messageText.Length / ADJus );
			float adj = (MAXimumHeight - MINimumHeight) * lerp + MINimumHeight;
			msgControl.MakeInfoUnique().size = "100%, "+(int)adj+"%ss";
		}
		
		// The message button does one of three things. For other players' messages with options
		// enabled it opens a player menu. For the user's own messages when DE.isGC is set it opens
		// an empty pop-up menu. In every other case it is removed, including other players' troop
		// requests, which pass false.
		if (addPlayerOptionsPopUp && message.gameStateId != Game.lastKnownHomeTown.worldId)
		{
			msgControl.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(()=>{
				
				PopUpMenuBuilder builder = PopUpMenuBuilder.CreateBuilderWithPlayerOptions(message.playerName, message.gameStateId, message.groupId, message.power);
				// A null builder means no menu is shown for that click.
				if (builder != null)
				{
					// Public chat offers report if the sender is already muted, and mute
					// otherwise. Group chat offers snitch and watch-their-back options.
					if (isPublic)
					{
						if (DEChatClientManager.publicClient.IsMuted(message.gameStateId))
						{
							AddReportPlayerOption(builder, message.gameStateId, message.playerName);
						}
						else
						{
							AddMutePlayerMenuOption(builder, message.gameStateId, message.playerName);
						}
					}
					else
					{
						if (message.gameStateId != Game.lastKnownHomeTown.worldId){
							AddSnitchOnPlayerButton(builder, message.playerName, message.gameStateId, Game.lastKnownHomeTown.groupName);
						}
						AddWatchOrStopWatchingPlayersBackButton(builder, message.playerName, message.gameStateId);
					}
					builder.Display(20, RenderZOffsets.POP_UP_MENUS);
				}
			}));
		}
		else if (DE.isGC && message.gameStateId == Game.lastKnownHomeTown.worldId)
		{
			msgControl.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(()=>{
				PopUpMenuBuilder builder = new PopUpMenuBuilder();
				builder.Display(20, RenderZOffsets.POP_UP_MENUS);
			}));
		}
		else
		{
			msgControl.FindControl<UIControl_Button>().RemoveFromTree();
		}
		
		return msgControl;
	}
	
	/// <summary>
	/// Reuses the text control with a troop-request template and no player menu, then forces a
	/// fixed height over the length-based one. It returns null when the troop data is missing, and
	/// the grid loop then skips the message.
	/// </summary>
	UIControl_Container CreateTroopRequestControl(DEChatMessage message)
	{
		UIControl_Container msgControl = CreateTextMessageControl(message, false, false, "chat_message_troop_request");
		msgControl.MakeInfoUnique().size = "100%, 20%ss";
		UIControl_Container contentsContainer = msgControl.FindControl<UIControl_Container>("troop_transfer_container");
		contentsContainer.MakeInfoUnique();
		DETroopRequestData requestData = message.troopRequestData;
		if (requestData == null) { DEDebug.LogError("Unable to deserialize DETroopRequestData"); return null; }
		// The container id includes the request id, so each request's contents get a distinct id.
		contentsContainer.info.id = "trooprequest_id" + requestData.troopRequestId;
		
		UIControl_Button dispatchButton = contentsContainer.FindControl<UIControl_Container>("button_dispatch").FindControl<UIControl_Button>();
		if (dispatchButton != null)
		{
			// The user's own request gets no dispatch button; others can open the donate pop-up.
			if (message.gameStateId == Game.lastKnownHomeTown.worldId)
			{
				dispatchButton.RemoveFromTree();
			}
			else
			{
				dispatchButton.AddHandler(new UIButtonClickHandler_Delegate(()=>{
					PopupWindows.DisplayDonateTroopsPopUp(message.playerName, requestData);
				}));
				// This second handler removes the dispatch button and returns false once no
				// housing space is left; otherwise it returns true.
				dispatchButton.AddHandler(new UIControlHandler_Delegate((UIControl c)=>{
					if (requestData.housingSpaceLeft == 0)
					{
						dispatchButton.RemoveFromTree();
						return false;
					}
					return true;
				}));
			}
		}
	
		// Values are set once right away; the handlers attached next keep them in step with the
		// shared requestData object.
		UpdateTroopRequestControl(contentsContainer, requestData);
		AddUpdateScrollbarHandlers(contentsContainer, requestData);
		
		return msgControl;
	}
	
	/// <summary>
	/// Join-request card with accept and reject buttons. Both go through a confirmation, then a
	/// rank check: a status at or below Member only gets an explanation pop-up. A higher rank
	/// removes the buttons at once, before any server answer, and queues the request with the
	/// player and join request ids.
	/// </summary>
	UIControl_Container CreateRequestToJoinControl(DEChatMessage message)
	{
		UIControl_Container messageControl = CreateBaseMessageControl(message, "chat_message_join_request", false);
		messageControl.MakeInfoUnique().size = "100%, 25%ss";
		messageControl.FindControl<UIControl_Container>("userNameBox").RemoveFromTree();
		messageControl.FindControl<UIControl_Label>("requestText").text = UIText.Get("join_player_would_like", message.playerName );
		
		UIGroup.TintButton(messageControl.FindControl<UIControl_Container>("button_accept"), Color.cyan);
		UIGroup.TintButton(messageControl.FindControl<UIControl_Container>("button_reject"), Color.red);
		
		messageControl.FindControl<UIControl_Container>("button_accept").FindControl<UIControl_Button>().AddHandler(null, (UIControl owner)=>{
			PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"), UIText.Get("join_player_confirm_approval", message.playerName), new UIButtonClickHandler_Delegate.OnClickHandlerDelegate(()=>{
				if (Game.lastKnownHomeTown.groupStatus <= PlayerSummary.GroupStatus.Member) {
					PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("you_are_not_high_enough_hierarchy"), null);
				}
				else
				{
					RemoveButtonsFromJoinRequestMessage(messageControl);
					DEServerRequest request = new DEServerRequest();
					request.SetString("action", "group_accept_join_request");
					request.SetInt("gameStateIdToActOn", message.gameStateId);
					request.SetInt("joinRequestId", message.messageData.GetInt("joinRequestId"));
					// Only acceptance listens for a response, so a failed rejection shows nothing
					// to the user.
					request.SetResponseCallback(ApproveJoinGroupCallback);
					Game.serverConnection.Enqueue(request);
				}
			}) );
		});
		
		messageControl.FindControl<UIControl_Container>("button_reject").FindControl<UIControl_Button>().AddHandler(null, (UIControl owner)=>{
			PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"), UIText.Get("join_player_confirm_disaproval", message.playerName), new UIButtonClickHandler_Delegate.OnClickHandlerDelegate(()=>{
				if (Game.lastKnownHomeTown.groupStatus <= PlayerSummary.GroupStatus.Member) {
					PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("you_are_not_high_enough_hierarchy"), null);
				}
				else
				{
					RemoveButtonsFromJoinRequestMessage(messageControl);
					DEServerRequest request = new DEServerRequest();
					request.SetString("action", "group_reject_join_request");
					request.SetInt("gameStateIdToActOn", message.gameStateId);
					request.SetInt("joinRequestId", message.messageData.GetInt("joinRequestId"));
					Game.serverConnection.Enqueue(request);
				}
			}) );
		});
		
		// Applies any outcome already stored in the message data, so a card rebuilt after a
		// decision shows the result instead of buttons.
		UpdateJoinRequestMessageControlState(messageControl, message);
		
		return messageControl;
	}
	
	/// <summary>
	/// A null response is ignored. An errorMessage is shown as a message id only when present and
	/// non-empty.
	/// </summary>
	public static void ApproveJoinGroupCallback(DEObjectData data)
	{
		if (data == null) return;
		string errorMessage = data.GetString("errorMessage");
		if (errorMessage != null)
		if (errorMessage.Length > 0)
		{
			UserMessages.ReportId(errorMessage);
		}
	}
	
	/// <summary>
	/// Approval and rejection are checked independently; if both flags were set, the rejection text
	/// wins because it is written second.
	/// </summary>
	void UpdateJoinRequestMessageControlState(UIControl_Container messageControl, DEChatMessage message)
	{
		if (message.messageData != null)
		{
			if (message.messageData.GetBool("approved"))
			{
				RemoveButtonsFromJoinRequestMessage(messageControl);
				messageControl.FindControl<UIControl_Label>("requestStatusText").text = UIText.Get("join_player_approved_by", message.playerName, message.messageData.GetString("actorName") );
			}
			if (message.messageData.GetBool("rejected"))
			{
				RemoveButtonsFromJoinRequestMessage(messageControl);
				messageControl.FindControl<UIControl_Label>("requestStatusText").text = UIText.Get("join_player_rejected_by", message.playerName, message.messageData.GetString("actorName") );
			}
		}
	}
	
	/// <summary>
	/// Sets the approval wording on the request text and strips the buttons.
	/// </summary>
	void UpdateJoinRequestMessage(UIControl_Container messageControl, DEChatMessage message)
	{
		messageControl.FindControl<UIControl_Label>("requestText").text = UIText.Get("join_player_approved_by", message.playerName, "*Approving Player Name*" );
		RemoveButtonsFromJoinRequestMessage(messageControl);
	}
	
	/// <summary>
	/// Each button is looked up and removed only if it is still present, so repeated calls, such as
	/// after a click and then a state refresh, do nothing the second time.
	/// </summary>
	void RemoveButtonsFromJoinRequestMessage(UIControl_Container messageControl)
	{
		if (messageControl.FindControl<UIControl_Container>("button_accept") != null)
			{ messageControl.FindControl<UIControl_Container>("button_accept").RemoveFromTree(); }
		if (messageControl.FindControl<UIControl_Container>("button_reject") != null)
			{ messageControl.FindControl<UIControl_Container>("button_reject").RemoveFromTree(); }
	}
	
	/// <summary>
	/// The handlers recompute the progress bar and the "donated/requested" text from requestData
	/// each time they run, so any change to that object shows without rebuilding the card.
	/// </summary>
	public static void AddUpdateScrollbarHandlers(UIControl_Container contents, DETroopRequestData requestData)
	{
		contents.FindControl<UIControl_NineSlice>("progressBar_inner").AddHandler(new UIControlHandler_Delegate((UIControl owner)=>{
			RenderObject_ProgressBar.SetProgressBarProgress(requestData.percentageComplete, owner as UIControl_NineSlice);
			return true;
		}));
		contents.FindControl<UIControl_Label>("totalText").AddHandler(new UIControlHandler_Delegate( (UIControl owner)=>{
			(owner as UIControl_Label).text = requestData.totalTroopsDonated + "/" + requestData.totalTroopsRequested;
			return true;
		} ));
	}
	
	/// <summary>
	/// Mute needs confirmation and then acts on the public client only, matching the public-chat
	/// branch that offers it.
	/// </summary>
	void AddMutePlayerMenuOption(PopUpMenuBuilder builder, int playerIdToMute, string playerNameToMute)
	{
		{
			builder.AddButton(UIText.Get("mute"), delegate(UIControl owner){
				PopupWindows.DisplayConfirmPopUp( UIText.Get("mute"), UIText.Get("mute_confirm", playerNameToMute), new UIButtonClickHandler_Delegate.OnClickHandlerDelegate(()=>{
					DEChatClientManager.publicClient.MutePlayer(playerIdToMute);
				}));
			}, new Color(0.0f, 0.0f, 0.5f));
		}
	}
	
	/// <summary>
	/// Shown only when snitching is enabled in settings. A click checks, in order, the user's
	/// global cooldown, then a per-target timer, and only then asks for confirmation. The
	/// commission is settings value * 100 truncated, so 0.155 shows as 15.
	/// </summary>
	public static void AddSnitchOnPlayerButton(PopUpMenuBuilder builder, string playerNameToSnitchOn, int playerIdToSnitchOn, string mafiaName)
	{
		if (DE.settings.enableSnitching)
		{
			builder.AddButton(UIText.Get("snitch_on_player", playerNameToSnitchOn), delegate(UIControl owner){
				TimeSpan howLongUntilCanSnitch = Game.lastKnownHomeTown.snitchCooldownTimeLeft;
				if (howLongUntilCanSnitch.TotalMinutes > 0) {
					PopupWindows.DisplayConfirmPopUp( UIText.Get("snitch"), UIText.Get("snitch_wait_hours",  RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(Game.lastKnownHomeTown.snitchCooldownTimeLeft, true ) ) );					
				}
				else if (Game.lastKnownHomeTown.GetSnitchTimerForTarget(playerIdToSnitchOn).TotalHours > 0)
				{
					PopupWindows.DisplayConfirmPopUp( UIText.Get("snitch"), UIText.Get("snitch_already_snitched_on_player", playerNameToSnitchOn, RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(Game.lastKnownHomeTown.GetSnitchTimerForTarget(playerIdToSnitchOn), true ) ) );
				}
				else {
					PopupWindows.DisplayConfirmPopUp( UIText.Get("snitch"), UIText.Get("snitch_on_player_confirm", playerNameToSnitchOn, mafiaName, (((int)(DE.settings.snitchComissionPercent*100))).ToString()), new UIButtonClickHandler_Delegate.OnClickHandlerDelegate(()=>{
						DEServerRequest request = new DEServerRequest();
						request.SetString("action", "group_snitch_on_player");
						request.SetInt("playerIdToSnitchOn", playerIdToSnitchOn);
						request.SetResponseCallback((DEObjectData responseData)=>{
							// A response with neither flag set shows nothing.
							if (responseData.GetBool("got_away"))
							{
								PopupWindows.DisplayConfirmPopUp( UIText.Get("snitch"), UIText.Get("snitch_got_away", playerNameToSnitchOn) );
							}
							else if (responseData.GetBool("got_caught"))
							{
								PopupWindows.DisplayConfirmPopUp( UIText.Get("snitch"), UIText.Get("snitch_got_caught", playerNameToSnitchOn) );
							}
						});
						Game.serverConnection.Enqueue(request);
					}), 70, 70);
				}
			}, Color.yellow);
		}
	}
	
	/// <summary>
	/// Toggles protection of one player. If the player is the current protectedId, the button stops
	/// protecting. Otherwise it starts protecting, warning first if someone else is already
	/// protected. On success the local protectedId is updated, -1 when stopping, and
	/// additionalAction runs.
	/// </summary>
	public static void AddWatchOrStopWatchingPlayersBackButton(PopUpMenuBuilder builder, string playerName, int playerId, Action additionalAction = null)
	{
		if (playerId == Game.lastKnownHomeTown.protectedId)
		{
			builder.AddButton(UIText.Get("watch_back_stop_protecting"), delegate(UIControl owner){
				PopupWindows.DisplayConfirmPopUp( UIText.Get("confirm"), UIText.Get("watch_back_stop_protecting_confirm", playerName), new UIButtonClickHandler_Delegate.OnClickHandlerDelegate(()=>{
					DEServerRequest request = new DEServerRequest();
					request.SetString("action", "group_stop_watching_back");
					request.SetResponseCallback((DEObjectData responseData)=>{
						if (responseData.GetBool("success"))
						{
							UserMessages.Report( UIText.Get("watch_back_no_longer", playerName ) );
							Game.lastKnownHomeTown.protectedId = -1;
							if (additionalAction != null) additionalAction();
						}
					});
					Game.serverConnection.Enqueue(request);
				}), 70, 70 );
			}, Color.red);
		}
		else
		{
			builder.AddButton(UIText.Get("watch_their_back", playerName), delegate(UIControl owner){
				// The watch flow is a chain: a dismissable tip keyed "watch_back", then a
				// two-option confirmation naming how many gangsters will be sent, then the server
				// request.
				UIButtonClickHandler_Delegate.OnClickHandlerDelegate continuationAction = new UIButtonClickHandler_Delegate.OnClickHandlerDelegate(()=>{
					PopupWindows.DisplayDismissableTipPopUp("watch_back",  UIText.Get("tip"), UIText.Get("watch_back_tip"), new UIButtonClickHandler_Delegate.OnClickHandlerDelegate(()=>{
						PopupWindows.DisplayConfirmPopUpWithTwoOptions( UIText.Get("watch_ones_back"), UIText.Get("watch_back_confirm", Game.lastKnownHomeTown.numberOfGangstersToSendWhenProtecting.ToString(), playerName), new UIButtonClickHandler_Delegate.OnClickHandlerDelegate(()=>{
							DEServerRequest request = new DEServerRequest();
							request.SetString("action", "group_watch_players_back");
							request.SetInt("protectedId", playerId);
							request.SetResponseCallback((DEObjectData responseData)=>{
								if (responseData.GetBool("success"))
								{
									UserMessages.Report( UIText.Get("watch_back_success", playerName ) );
									Game.lastKnownHomeTown.protectedId = playerId;
									if (additionalAction != null) additionalAction();
								}
								else
								{
									// Falls back to the already-protected text when the server
									// sends no error id.
									string messageId = responseData.GetString("error_message_id", "watch_back_error_already_protected");
									UserMessages.Report( UIText.Get(messageId, playerName) );
								}
							});
							Game.serverConnection.Enqueue(request);
						}), 65, 65, "okay", "cancel" );
					}), 80, 65);
				});

				// A protectedId of 0 or more means someone is already protected, so the user
				// confirms the switch before the chain continues.
				if (Game.lastKnownHomeTown.protectedId >= 0)
				{
					PopupWindows.DisplayConfirmPopUp( UIText.Get("watch_ones_back"), UIText.Get("watch_back_already", playerName), continuationAction, 70, 70);
				}
				else
				{
					continuationAction();
				}
			}, Color.cyan);
		}
	}
	
	/// <summary>
	/// The report option appears only while PlayerPrefs lacks the player_reported_&lt;id&gt; key.
	/// The key is set when the report is queued, so each player can be reported once from this
	/// device.
	/// </summary>
	void AddReportPlayerOption(PopUpMenuBuilder builder, int playerIdToReport, string playerNameToReport)
	{
		{
			string reportedKey = "player_reported_"+playerIdToReport;
			if (!PlayerPrefs.HasKey(reportedKey))
			{
				builder.AddButton(UIText.Get("report"), delegate(UIControl owner){
					PopupWindows.DisplayConfirmPopUp( UIText.Get("report"), UIText.Get("report_confirm", playerNameToReport), new UIButtonClickHandler_Delegate.OnClickHandlerDelegate(()=>{
						DEServerRequest request = new DEServerRequest();
						request.SetString("action", "chat_report");
						request.SetInt("playerIdToReport", playerIdToReport);
						request.SetString("playerNameToReport", playerNameToReport);
						Game.serverConnection.Enqueue(request);
						PlayerPrefs.SetInt(reportedKey, 1);
					}));
				}, Color.red);
			}
		}
	}
	
	/// <summary>
	/// Sets the count text and progress bar once, and shows the first button found only while the
	/// request is below 100% complete (percentageComplete under 1).
	/// </summary>
	void UpdateTroopRequestControl(UIControl_Container container, DETroopRequestData requestData)
	{
		container.FindControl<UIControl_Label>("totalText").text = requestData.totalTroopsDonated + "/" + requestData.totalTroopsRequested;
		RenderObject_ProgressBar.SetProgressBarProgress(requestData.percentageComplete, container.FindControl<UIControl_NineSlice>("progressBar_inner"));
		
		UIControl_Button button = container.FindControl<UIControl_Button>();
		if (button != null)
		{
			if (requestData.percentageComplete >= 1)
			{
				button.enabled = false;
				button.visible = false;
			}
			else
			{
				button.enabled = true;
				button.visible = true;
			}
		}
	}
	
	/// <summary>
	/// System messages take their label text from GetSystemTextMessage and drop the user name box,
	/// since no sender is shown.
	/// </summary>
	UIControl_Container CreateSystemTextMessageControl(DEChatMessage message, bool includeGroupName)
	{
		UIControl_Container msgControl = CreateBaseMessageControl(message, "chat_system_message", includeGroupName);
		msgControl.FindControl<UIControl_Label>("message").text = message.GetSystemTextMessage();
		
		AdjustSystemMessageControl(msgControl, message);
		
		UIControl userNameBox = msgControl.FindControl<UIControl>("userNameBox");
		if (userNameBox != null)  { userNameBox.RemoveFromTree(); }
		
		return msgControl;
	}
	
	/// <summary>
	/// Same length-based height as text messages but up to 24: 60 characters give 17, 120 or more
	/// give 24. With null messageText the template's size and alignment are kept.
	/// </summary>
	void AdjustSystemMessageControl(UIControl_Container messageControl, DEChatMessage message)
	{
		if (message.messageText != null)
		{
			const float MINimumHeight = 10;
			const float MAXimumHeight = 24;
			const float ADJus = 120;
			float lerp = DE.Clamp01( message.messageText.Length / ADJus );
			float adj = (MAXimumHeight - MINimumHeight) * lerp + MINimumHeight;
			messageControl.MakeInfoUnique().size = "100%, "+(int)adj+"%ss";
			messageControl.FindControl<UIControl_Label>("message").MakeInfoUnique().align = "centre";
			messageControl.FindControl<UIControl_Label>("message").MakeInfoUnique().textAlign = "centre";
		}
	}
	
	/// <summary>
	/// Anonymous report notice naming only the target. The fixed 17.5%ss height set after
	/// AdjustSystemMessageControl replaces its length-based height but keeps its centring.
	/// </summary>
	UIControl_Container CreateMessageControl_Snitched(DEChatMessage message)
	{
		UIControl_Container msgControl = CreateBaseMessageControl(message, "chat_system_message", false);
		msgControl.FindControl<UIControl_Label>("message").text = UIText.Get("snitch_someone_did_on", message.messageData.GetString("targetName"));
		AdjustSystemMessageControl(msgControl, message);
		msgControl.MakeInfoUnique().size = "100%, 17.5%ss";
		UIControl userNameBox = msgControl.FindControl<UIControl>("userNameBox");
		if (userNameBox != null)  { userNameBox.RemoveFromTree(); }
		return msgControl;
	}
	
	/// <summary>
	/// The revenge window is whenSnitched plus snitchTimeInterval, minus server time now. While
	/// time remains, a tinted revenge button is shown whose label counts down.
	/// </summary>
	UIControl_Container CreateMessageControl_SnitchedKnowWho(DEChatMessage message)
	{
		if (message.messageData == null) { DEDebug.LogError("message.messageData is null"); return null; }

		UIControl_Container msgControl = CreateBaseMessageControl(message, "chat_message_snitch_revenge", false);
		msgControl.FindControl<UIControl_Label>("message").text = UIText.Get("snitch_a_snitched_on_b", message.playerName, message.messageData.GetString("targetName"));
		msgControl.FindControl<UIControl_Label>("userName").text = string.Empty;
		
		TimeSpan timeLeft = message.messageData.GetDate("whenSnitched").Add(DE.snitchTimeInterval).Subtract(DE.serverNow);
		if (timeLeft.TotalHours > 0)
		{
			UIGroup.TintButton(msgControl.FindControl<UIControl_Container>("revengeButton"), Color.red);
			// The label handler recomputes the time left on each run; once it turns negative it
			// removes the button's parent container and returns false.
			msgControl.FindControl<UIControl_Button>().FindControl<UIControl_Label>().AddHandler(new UIControlHandler_Delegate((UIControl owner)=>{
				timeLeft = message.messageData.GetDate("whenSnitched").Add(DE.snitchTimeInterval).Subtract(DE.serverNow);
				if (timeLeft.TotalHours < 0)
				{
					owner.FindParent<UIControl_Button>().parent.RemoveFromTree();
					return false;
				}
				((UIControl_Label)owner).MakeInfoUnique().textAlign = "center";
				((UIControl_Label)owner).MakeInfoUnique().fitToParentWidth = true;
				(owner as UIControl_Label).text = UIText.Get("snitch_teach_a_lesson") + "\n" + RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(timeLeft, true) ;
				return true;
			}));
			
			msgControl.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(()=>{
				TakeSnitchRevengeOnPlayer(message.gameStateId, message.playerName);
			}));
		}
		else
		{
			msgControl.FindControl<UIControl_Container>("revengeButton").RemoveFromTree();
			// Without the revenge button the card takes a fixed, smaller height.
			msgControl.MakeInfoUnique().size = "100%,20%";
		}
		
		return msgControl;
	}
	
	/// <summary>
	/// Refuses to target the user's own town locally without contacting the server. Otherwise the
	/// response is checked in order: unavailable, already taken, in progress by another player, and
	/// finally a revenge key that opens the lesson battle screen.
	/// </summary>
	public static void TakeSnitchRevengeOnPlayer(int gameStateId, string playerName)
	{
		if (gameStateId == Game.lastKnownHomeTown.worldId )
		{
			UserMessages.ReportId("snitch_not_to_yourself");
			return;
		}
		
		DEServerRequest request = new DEServerRequest();
		request.SetString("action", "group_snitch_revenge");
		request.SetInt("gameStateIdToTakeRevengeOn", gameStateId);
		request.SetResponseCallback((DEObjectData responseData)=>{
			if (responseData.GetBool("unavailable"))
			{
				UserMessages.ReportId("snitch_you_cant_at_this_point");
			}
			else if (responseData.GetBool("revenge_already_taken"))
			{
				PopupWindows.DisplayConfirmPopUp( UIText.Get("snitch"), UIText.Get("snitch_you_already_taught_a_lesson_to", playerName) );
			}
			else if (responseData.ContainsKey("revenge_in_progress_player_name"))
			{
				PopupWindows.DisplayConfirmPopUp( UIText.Get("snitch"), UIText.Get("snitch_lesson_being_taught", responseData.GetString("revenge_in_progress_player_name"), playerName) );
			}
			else if (responseData.ContainsKey("revenge_key"))
			{
				GameScreen_Town_Battle_Attack.GoTo_TeachLesson(Game.lastKnownHomeTown, responseData.GetString("revenge_key"));
			}
		});
		Game.serverConnection.Enqueue(request);
	}
	
	/// <summary>
	/// Returns null without battle data. The battle id is read once when the card is built, and a
	/// click opens that battle's replay.
	/// </summary>
	UIControl_Container CreateSharedReplayMessageControl(DEChatMessage message, bool includeGroupName)
	{
		if (message.messageData == null) { DEDebug.LogError("message.messageData is null"); return null; }
		UIControl_Container msgControl = CreateBaseMessageControl(message, "chat_message_replayshare", includeGroupName);
		int battleId = DEBattleSummary.FromData(message.messageData).id;
		msgControl.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(()=>{
			GameScreen_Town_Battle_Replay.GoTo(battleId);
		}));
		return msgControl;
	}
	
	/// <summary>
	/// Creates the named template and fills the sender line and age. With includeGroupName, a group
	/// tag is added only for a valid, non-empty group. Without it, the sender's group status text
	/// is added instead.
	/// </summary>
	UIControl_Container CreateBaseMessageControl(DEChatMessage message, string controlType, bool includeGroupName)
	{
		UIControl_Container msgControl = UISystem.CreateControl<UIControl_Container>(controlType);
		if (msgControl == null) { DEDebug.LogError("Unable to create chat_message control"); return null; }
		
		string playerInfo = "#AAAAFFFF" + message.playerName;
		if (includeGroupName && message.groupId >= 0 && message.groupName != null && message.groupName.Length > 0)
		{
			playerInfo += "  #AAAAAAFF["+message.groupName+"]";
		}
		if (!includeGroupName) { playerInfo += "  #AAAAAAFF"+PlayerSummary.TextForGroupStatus(message.senderGroupStatus); }
		UIControl_Label userName = msgControl.FindControl<UIControl_Label>("userName");
		if (userName != null) { userName.text = playerInfo; }
		

		string timeElapsed = null;
		// Age is server time now minus the timestamp: under 3 minutes reads "just now", so 2m59s
		// is "just now", while 10 minutes gives the friendly duration followed by " ago".
		TimeSpan timeSagoMessageWas = DE.serverNow.Subtract(message.timeStamp);
		if (timeSagoMessageWas.TotalMinutes < 3) {
			timeElapsed = "just now";
		}
		else {
			timeElapsed = RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(timeSagoMessageWas, true ) + " ago" ;
		}
		
		msgControl.FindControl<UIControl_Label>("when").text = "#AAAAAAFF" + timeElapsed;

		return msgControl;
	}
	
	/// <summary>
	/// Group chat also needs a positive groupId. Empty input is never sent, and the input is
	/// cleared only after a send, using the player name stored in PlayerPrefs.
	/// </summary>
	void SendCurrentMessage()
	{
		if (panel != null)
		{
			if (isPublic || Game.lastKnownHomeTown.groupId > 0)
			{
				UIControl_Label control = panel.FindControl<UIControl_Container>("textToSend").FindControl<UIControl_Label>();
				if (control != null)
				{
					if (control.text != null && control.text.Length > 0)
					{
						chatClient.SendTextMessage(PlayerPrefs.GetString("playerName"), control.text);
						control.text = string.Empty;
					}
				}
			}
		}
	}
}
