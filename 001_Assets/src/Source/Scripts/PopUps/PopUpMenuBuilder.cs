/*
 * Collects labels and buttons into a list, then Build turns them into one "popUpMenu" container:
 * the controls go into its grid in the order they were added, followed by a spacer, and the
 * container gets a position, interaction priority and z offset. Display places the result near the
 * mouse and adds it to Game.uiDrawCall. Each button gets two click handlers, the caller's function
 * first and then one that removes the menu. The static factories use these methods to build a menu
 * of actions on another player: scout, attack when allowed, and view alliance.
 */
using System.Collections.Generic;

using Priralin;
using UnityEngine;

public class PopUpMenuBuilder
{
	/// <summary>
	/// Filled by the Add methods in call order and never cleared, so Build lays the controls out in
	/// that same order.
	/// </summary>
	List<UIControl> controlsToAdd = new List<UIControl>();

	private void AddControl(UIControl control)
	{
		if(control!=null)
		{
			controlsToAdd.Add(control);
		}
		else
		{
			DEDebug.LogError("control is null");
		}
	}

	public void AddLabel(string label)
	{
		AddLabel(label, true);
	}

	public void AddLabel(string label, bool centerText)
	{
		AddLabel(label, centerText, Color.white);
	}

	public void AddLabel(string label, bool centerText, Color color)
	{
		UIControl_Label l = UISystem.CreateControl<UIControl_Label>("mediumText");
		l.MakeInfoUnique();
		l.info.text = label;
		// When centerText is false, align and textAlign keep whatever values the "mediumText"
		// template gives them.
		if(centerText)
		{
			l.info.align = "center";
			l.info.textAlign = "center";
		}
		l.info.SetColor(color);
		l.text = label;

		controlsToAdd.Add(l);
	}

	public void AddButton(string label, UIControlHandler_Delegate.ClickDelegateFunc onClickFunc, Color color)
	{
		UIControl_Container button = UISystem.CreateControl<UIControl_Container>("textButton");

		button.SetTextInChildLabels(label);

		button.FindControl<UIControl_Button>().AddHandler(new UIControlHandler_Delegate(null, onClickFunc, null));

		// Added after the caller's handler. It walks up two UIControl_DrawCall ancestors from the
		// clicked control and removes the second one, which takes the whole menu down.
		button.FindControl<UIControl_Button>().AddHandler(new UIControlHandler_Delegate(null, delegate(UIControl c)
		                                                                           {
			c.FindParent<UIControl_DrawCall>().FindParent<UIControl_DrawCall>().RemoveFromTree();
		},
		                                                                           null));
		
		// Only the "button_background" sprite takes the colour; the label keeps the template's
		// colour.
		button.FindControl<UIControl_Sprite>("button_background").MakeInfoUnique().SetColor(color);

		controlsToAdd.Add(button);
	}

	public void AddCurrencyButton(string label, string icon, int currencyAmount, UIControlHandler_Delegate.ClickDelegateFunc onClickFunc)
	{
		UIControl_Container button = UISystem.CreateControl<UIControl_Container>("textCurrencyButton");

		button.FindControl<UIControl_Label>("mainText").text = label;
		button.FindControl<UIControl_Label>("currencyText").text = currencyAmount.ToString();
		button.FindControl<UIControl_Sprite>("currencyIcon").MakeInfoUnique().spriteId = icon;
		button.FindControl<UIControl_Button>().AddHandler(new UIControlHandler_Delegate(null, onClickFunc, null));

		button.FindControl<UIControl_Button>().AddHandler(new UIControlHandler_Delegate(null, delegate(UIControl c)
		                                                                           {
			c.FindParent<UIControl_DrawCall>().FindParent<UIControl_DrawCall>().RemoveFromTree();
		},
		                                                                           null));

		controlsToAdd.Add(button);
	}

	/// <summary>
	/// Returns null when nothing was added, or when the template or its grid cannot be found, so
	/// callers must check the result. For example, position (300, 200) is stored as the offset
	/// string "300,200".
	/// </summary>
	public UIControl_Container Build(Vector2 position, int interactionPriority = 20, float zOffset = RenderZOffsets.POP_UP_MENUS)
	{
		if(controlsToAdd == null || controlsToAdd.Count == 0)
		{
			return null;
		}

		UIControl_Container container = UISystem.CreateControl<UIControl_Container>("popUpMenu");
		if(container==null)
		{
			DEDebug.LogError("Unable to create pop up menu");
			return null;
		}

		UIControl_Grid grid = container.FindControl<UIControl_Grid>();
		if(grid==null)
		{
			DEDebug.LogError("Unable to find grid");
			return null;
		}

		for (int i = 0; i < controlsToAdd.Count; i++) 
		{
			grid.Add(controlsToAdd[i]);
		}

		// spacer
		grid.Add(UISystem.CreateControl("popUpMenuSpacer"));

		container.MakeInfoUnique().offset = position.x+","+position.y;
		container.info.interactionPriority = interactionPriority;
		container.info.zOffset = zOffset;

		return container;
	}


	public static PopUpMenuBuilder CreateBuilderWithScoutOption(int targetId)
	{
		// The components are (191, 0, 255, 255) divided by 255, which gives about (0.75, 0, 1, 1).
		var purple = new Color(191f / 255f, 0f / 255f, 255f / 255f, 255f / 255f);
		PopUpMenuBuilder builder = new PopUpMenuBuilder();
		builder.AddButton(UIText.Get("scout"), delegate (UIControl c1)
		            {
			GameScreen_Town_Visit.GoTo(targetId);
		}, purple);
		return builder;
	}

	public static PopUpMenuBuilder CreateBuilderWithPlayerOptions(string targetName, int targetId, int targetGroupId, int targetsPower)
	{
		// No menu is made for the player's own town. DisplayPlayerOptionsPopUp relies on this null
		// to show nothing.
		if (Game.lastKnownHomeTown.worldId == targetId)
		{
			return null;
		}
		
		PopUpMenuBuilder builder = CreateBuilderWithScoutOption(targetId);

		builder.AddAttackPlayerMenuOption(targetId,targetName,targetGroupId, targetsPower);

		// A negative group id means the target has no alliance. The button is also left out while
		// UIGroupState.allianceWindow is already set.
		if(targetGroupId >= 0)
		{
			if(UIGroupState.allianceWindow == false)
			{
				builder.AddButton(UIText.Get("view_alliance"), delegate (UIControl c1)
				            {
					UIGroupState.Reset();

					// When DE.isGC is set, the group view is shown at once; otherwise only the
					// flags are set for the alliance window to pick up.
					if(DE.isGC)
					{
						PopupWindow_GroupView.Display(targetGroupId);
					}
					else
					{
						UIGroupState.allianceWindow = true;
						UIGroupState.allianceWindowShowSpecificAlliance = targetGroupId;
					}
				}, Color.yellow);
			}
		}

		return builder;

	}
	public static void DisplayPlayerOptionsPopUp(string targetName, int targetId, int targetGroupId, int targetsPower)
	{
		PopUpMenuBuilder builder = CreateBuilderWithPlayerOptions(targetName, targetId, targetGroupId, targetsPower);

		if(builder != null)
		{
			builder.Display();
		}
	}

	public void AddAttackPlayerMenuOption(int targetPlayerId, string targetPlayersName, int targetPlayerGroupId, int targetPlayersPower)
	{
		if (targetPlayerId == Game.lastKnownHomeTown.worldId)
		{
			return;
		}

		// A group id of -1 means no group, so two players without a group are not treated as
		// allies and can still attack each other.
		if(Game.lastKnownHomeTown.groupId != -1 && Game.lastKnownHomeTown.groupId == targetPlayerGroupId)
		{
			return;
		}

		if(DE.settings.enableIndividualRaids)
		{
			int lossPoints, victoryPoints;
			var cost = Game.lastKnownHomeTown.ComputeCostToAttackPlayerWithPower(targetPlayersPower);
			DEGameState.CalcAvailableSkullsForAttack(Game.lastKnownHomeTown.ComputePower(), targetPlayersPower, -1, -1, 100, 100, out lossPoints, out victoryPoints);
			// The "#RRGGBBAA" tokens recolour the text that follows them: green for victory
			// points, white in between, and red for loss points.
			var label = UIText.Get("attack") + " " + UIText.Get("victory_initial") + ":#00FF00FF" + victoryPoints + " #FFFFFFFF" + UIText.Get("loss_initial") + ":#FF0000FF" + lossPoints;
			AddCurrencyButton(label, "icon_gold", cost, delegate (UIControl c)
			                  {
				// The button shows lossPoints as they are, but this message shows -lossPoints.
				var message = "#FFFFFFFF" + UIText.Get("attack") + " #FFFF00FF" + targetPlayersName + "#FFFFFFFF?\n"
					+ UIText.Get("cost") + ": #AAAAFFFF" + cost + "#FFFFFFFF " + UIText.Get("crystals") + "\n"
					+ UIText.Get("max_honor_gain") + ": #00FF00FF" + victoryPoints + "\n#FFFFFFFF"
					+ UIText.Get("max_honor_loss") + ": #FF0000FF" + (-lossPoints);
				// The menu has already closed through the button's second handler; the attack
				// starts only after the player confirms here.
				PopupWindows.DisplayConfirmPopUp(UIText.Get("attack"), message, delegate
				                                 {
					GameScreen_Town_Battle_Attack.GoTo_DirectAttack(Game.lastKnownHomeTown, targetPlayerId, targetPlayersPower, targetPlayersName);
				}, 60, DE.isGC ? 65 : 60, "okay_exclamation", null, true, true, null);
			});
		}
	}

	/// <summary>
	/// Unity gives the mouse position from the bottom left, so y is flipped to count from the top.
	/// For example, a mouse at (400, 100) on a 768-pixel-high screen gives (375, 643).
	/// </summary>
	public void Display(int interactionPriority = 20, float zOffset = RenderZOffsets.POP_UP_MENUS)
	{
		// The offset to keep the popup as close to the mouse as possible without displaying off-screen
		var offset = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) - Vector2.one*25;

		var popUpGroup = Build(offset, interactionPriority, zOffset);
		if (popUpGroup != null)
		{
			Game.uiDrawCall.Add(popUpGroup);
		}
	}
}
