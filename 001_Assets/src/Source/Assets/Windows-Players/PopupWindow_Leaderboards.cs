/*
 * Builds a tabbed leaderboard popup with three tabs: top alliances, top players and an alliance
 * search. Each tab delegate returns its container at once, showing a loading message or an entry
 * form. It replaces that content when a server response or the leaderboard callback arrives.
 * Alliance results from both the top-groups request and the search go through
 * CreateTopAllianceControls, and player results go through CreateLeaderboardControls; each fills
 * the grid of a scrolling panel. The popup's open state is tied to UIGroupState.leaderboardWindow
 * through the getter and setter delegates.
 */
using Priralin;

public static class PopupWindow_Leaderboards
{
	/// <summary>
	/// Passed with setEnabledValue to PopupWindows.BindPopupToVariable, so the popup reads and
	/// writes UIGroupState.leaderboardWindow.
	/// </summary>
	static PopupWindows.GetBool getActiveValue = delegate
	{
		return UIGroupState.leaderboardWindow;

	};


	static PopupWindows.SetBool setEnabledValue = delegate(bool b)
	{
		UIGroupState.leaderboardWindow = b;
	};

	/// <summary>
	/// The fourth argument of each tab comes from showTopPlayers: true sets it only on the top
	/// players tab, while false sets it on both the alliances tab and the search tab.
	/// </summary>
	public static void Display(bool showTopPlayers)
	{
		UIControl_Container outer = PopupWindow_Tabbed.Display(UIText.Get("leaderboards"), new PopUpTabI[] {
			PopUpTab.Create(
				UIText.Get("top_alliances"),
				TopGroupsTabDelegate,
				"20%ss, 100%",
				!showTopPlayers,
				null),
			PopUpTab.Create(
				UIText.Get("top_players"),
				TopPlayersTabDelegate,
				"25%ss,100%",
				showTopPlayers,
				null),
			PopUpTab.Create(
				UIText.Get("search"),
				SearchTabDelegate,
				"15%ss,100%",
				!showTopPlayers,
				null),
		});

		PopupWindows.BindPopupToVariable(outer, getActiveValue, setEnabledValue);
	}



	/// <summary>
	/// Returns a container whose top half holds the search form; the form is built by
	/// CreateDataEntryControls and wired to the click handler below.
	/// </summary>
	static UIControl_Container SearchTabDelegate()
	{
		UIControl_Container outer = UISystem.CreateControl<UIControl_Container>("empty_container");

		UIControl_Container containerInput = UISystem.CreateControl<UIControl_Container>("empty_container");
		outer.Add(containerInput);
		containerInput.MakeInfoUnique().size = "100%,50%";
		containerInput.MakeInfoUnique().align = "top";

		UIButtonClickHandler_Delegate button = new UIButtonClickHandler_Delegate(delegate()
		{
			// The input label is looked up when the button is clicked, inside the controls that
			// CreateDataEntryControls added to containerInput.
			UIControl_Label input = containerInput.FindControl<UIControl_Label>("input", true);

			if (input != null)
			{
				// An empty entry reports a message and returns before anything is cleared, so the
				// form stays usable.
				if(input.text == null || input.text.Length == 0)
				{
					UserMessages.ReportId("type_an_alliance_name");
					return;
				}
			}
			containerInput.RemoveAll();
			containerInput.Add(PopupWindows.CreateMessageControl(UIText.Get("searching")));

			DEServerRequest requestGroupJoinRequests = new DEServerRequest();
			requestGroupJoinRequests.SetString("action", "group_search");
			requestGroupJoinRequests.SetString("searchTerm", input.text);
			requestGroupJoinRequests.SetResponseCallback(delegate(DEObjectData responseData)
			{
				// The whole outer container is replaced, so the search form is gone once results
				// arrive, and no tournament advert is shown for search results.
				outer.RemoveAll();
				outer.Add(CreateTopAllianceControls(responseData, false));
			});
			Game.serverConnection.Enqueue(requestGroupJoinRequests);
		});

		UIControl_Container helpMessage = PopupWindows.CreateDataEntryControls("search_alliance_name", "search", button);
		containerInput.Add(helpMessage);
		return outer;
	}

	static UIControl_Container TopPlayersTabDelegate()
	{
		UIControl_Container retv = UISystem.CreateControl<UIControl_Container>("empty_container");
		AddLoadingMessage(retv);

		// The callback fills retv after TopPlayersTabDelegate has already returned it, so until
		// then the tab shows the loading message.
		Leaderboard.Request(delegate(DataItemList<PlayerSummary> leadeboard)
		{
			retv.RemoveAll();
			retv.Add(CreateLeaderboardControls(leadeboard));
		});
		return retv;
	}

	public static void AddLoadingMessage(UIControl_Container c)
	{
		// Clearing first leaves the loading message as the only child of c.
		c.RemoveAll();
		UIControl control = PopupWindows.CreateMessageControl(UIText.Get("loading"));
		control.MakeInfoUnique().offset = "0, -14%ss";

		c.Add(control);

	}

	static UIControl_Container TopGroupsTabDelegate()
	{
		UIControl_Container retv = UISystem.CreateControl<UIControl_Container>("empty_container");
		AddLoadingMessage(retv);

		DEServerRequest requestGroupJoinRequests = new DEServerRequest();
		requestGroupJoinRequests.SetString("action", "group_topgroups");
		requestGroupJoinRequests.SetResponseCallback(delegate(DEObjectData responseData)
		{
			retv.RemoveAll();
			retv.Add(CreateTopAllianceControls(responseData, true));
		});
		Game.serverConnection.Enqueue(requestGroupJoinRequests);
		return retv;
	}

	/// <summary>
	/// When the data yields no list or an empty one, a single message control is returned instead
	/// of a scroll panel, which is why the return type is UIControl.
	/// </summary>
	public static UIControl CreateTopAllianceControls(DEObjectData data, bool includeTournamentAdvert)
	{
		DataItemList<GroupSummary> allianceList = DataItemList<GroupSummary>.FromData(data);

		if (allianceList == null || allianceList.count == 0)
		{
			UIControl messageControl = PopupWindows.CreateMessageControl(UIText.Get("no_search_results"));
			messageControl.MakeInfoUnique().offset = "0,-17.25%ss";
			return messageControl;
		}
		UIControl_Container scroll = UISystem.CreateControl<UIControl_Container>("central_scrolling_panel");
		// The panel's grid is emptied before rows are added, so it holds only the advert and the
		// alliance items.
		scroll.FindControl<UIControl_Grid>(true).RemoveAll();
		if (includeTournamentAdvert)
		{
			UIControl tournamentAdvert = UISystem.CreateControl("tournament_advert");
			scroll.FindControl<UIControl_Grid>(true).Add(tournamentAdvert);
		}
		for (int i = 0; i < allianceList.count; i++)
		{
			GroupSummary gs = allianceList.GetAt(i);
			UIControl_Container item = UISystem.CreateControl<UIControl_Container>("alliance_list_item");
			item.FindControl<UIControl_Label>("totalPoints", true).text = gs.totalPoints.ToString();
			// Names shorter than two characters count as unset; for example, "A" shows the
			// no_name_set text.
			item.FindControl<UIControl_Label>("allianceName", true).text = (gs.name != null && gs.name.Length >= 2) ? gs.name : UIText.Get("no_name_set");
			item.FindControl<UIControl_Label>("leaderName", true).text = UIText.Get("status_leader") + ": " + ((gs.leaderName != null && gs.leaderName.Length >= 2) ? gs.leaderName : UIText.Get("no_name_set"));


			UIControl_Container button = item.FindControl<UIControl_Container>("view_button", true);

			// gs is declared inside the loop, so each button opens its own alliance; clicking also
			// closes the leaderboard by clearing its flag.
			button.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate
			{
				UIGroupState.leaderboardWindow = false;
				PopupWindow_GroupView.Display(gs.id);
			}));
			button.FindControl<UIControl_Sprite>("button_background", true).MakeInfoUnique();
			button.FindControl<UIControl_Sprite>("button_background", true).info.SetColor(UIColor.green);

			scroll.FindControl<UIControl_Grid>(true).Add(item);
		}
		return scroll;

	}

	public static UIControl_Container CreateLeaderboardControls(DataItemList<PlayerSummary> list)
	{

		UIControl_Container scroll = UISystem.CreateControl<UIControl_Container>("central_scrolling_panel");
		scroll.FindControl<UIControl_Grid>(true).RemoveAll();

		// Position is the index plus one, and only the first three rows get a medal; for example,
		// i = 3 shows "4" and its medal sprite is removed.
		for (int i = 0; i < list.count; i++)
		{
			PlayerSummary player = list.GetAt(i);

			UIControl_Container item = UISystem.CreateControl<UIControl_Container>("leaderboard_item");

			item.FindControl<UIControl_Label>("position", true).text = (1 + i).ToString();


			string medalCode = null;
			if (i == 0)
			{
				medalCode = "icon_medal_1st";
			}
			else if (i == 1)
			{
				medalCode = "icon_medal_2nd";
			}
			else if (i == 2)
			{
				medalCode = "icon_medal_3rd";
			}


			if (medalCode != null)
			{
				item.FindControl<UIControl_Sprite>("medal", true).MakeInfoUnique().spriteId = medalCode;
			}
			else
			{
				item.FindControl<UIControl_Sprite>("medal", true).RemoveFromTree();
			}

			item.FindControl<UIControl_Sprite>("backwatched", true).RemoveFromTree();

			item.FindControl<UIControl_Label>("totalPoints", true).text = player.totalPoints.ToString();
			// Unlike the alliance rows, the fallback here is a fixed English string, not UIText.
			item.FindControl<UIControl_Label>("playerName", true).text = (player.playerName != null && player.playerName.Length >= 2) ? player.playerName : "(no name set)";
			// The group name is left blank while the alliance window is open, or when the name is
			// shorter than two characters.
			item.FindControl<UIControl_Label>("groupName", true).text = (!UIGroupState.allianceWindow && player.groupName != null && player.groupName.Length >= 2) ? player.groupName : string.Empty;

			// player is declared inside the loop, so each row's menu is built from its own
			// player's name, id, group and power.
			item.FindControl<UIControl_Button>("pop_up_button", true).AddHandler(new UIButtonClickHandler_Delegate(delegate
			{
				PopUpMenuBuilder.DisplayPlayerOptionsPopUp(player.playerName, player.id, player.groupId, player.power);
			}));

			scroll.FindControl<UIControl_Grid>(true).Add(item);
		}
		return scroll;
	}
}
