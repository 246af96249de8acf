/*
 * Drives one city button on the single-player map. On its first update it reads a level index from
 * its great-grandparent's metadata. It then enables or greys out the button by unlock state and
 * picks the "built" or "destroyed" sprite from the best raid result. Clicking selects this city
 * among all city handlers under "sps_map" and replaces any open "sps_level_info" panel with one
 * for this level.
 */
using UnityEngine;
using Priralin;

public class UIHandler_SinglePlayerCity : UIControlHandler
{
	/// <summary>
	/// -1 means not resolved yet. -2 means the great-grandparent is not an "sps_city" control,
	/// which stops the lookup from running again.
	/// </summary>
	private int levelIndex = -1;

	public UIHandler_SinglePlayerCity() {}

	/// <summary>
	/// This is static and shared by every instance. It holds the level of the most recently opened
	/// info panel.
	/// </summary>
	public static int lastSelectedLevelIndex = -1;

	private void SetSelected(bool b)
	{
		UIHandler_ItemSelectedColorAnim handler = owner.FindParent<UIControl_DrawCall>().FindHandler<UIHandler_ItemSelectedColorAnim>();
		// A control with a negative levelIndex is never changed. The checks against the existing
		// handler stop repeated clicks from stacking animations.
		if (!b && handler != null && levelIndex >= 0)
		{
			handler.RemoveSelf();
		}
		else if (b && handler == null && levelIndex >= 0)
		{
			owner.FindParent<UIControl_DrawCall>().AddHandler(new UIHandler_ItemSelectedColorAnim());
		}
	}

	public override void OnClick ()
	{
		UIControl_Container city = owner.FindParent<UIControl_Container>("sps_map");
		if (city != null)
		{
			// Every city handler is deselected except this one, so only one city shows the
			// selection animation.
			var buttons = city.FindHandlers<UIHandler_SinglePlayerCity>(true);
			for (int i = 0; i < buttons.Count; i++)
			{
				buttons[i].SetSelected(buttons[i] == this);
			}
		}
		DisplayLevelInfoPopUp();
	}

	public override bool Update ()
	{
		if (levelIndex == -1)
		{
			var parent = (owner.parent.parent.parent.id.Contains("sps_city")) ? owner.parent.parent.parent : null;
			if (parent != null)
			{
				// When parsing fails, TryParse sets levelIndex to 0, so the control is then
				// treated as level 0.
				if (!int.TryParse(parent.info.metadata, out levelIndex))
				{
					DEDebug.LogError("Unable to parse level index from metadata");
				}
			}
			else
			{
				levelIndex = -2;
			}

			// Level 0 skips the unlock check and keeps whatever enabled state the button already
			// has.
			if (levelIndex > 0)
			{
				if (PlayerPrefs.GetInt("Debug.UnlockAllMissions") == 1 || DESinglePlayerLevelInfo.IsLevelUnlocked(Game.lastKnownHomeTown, levelIndex))
				{
					(owner as UIControl_Button).enabled = true;
				}
				else
				{
					(owner as UIControl_Button).enabled = false;
					owner.FindParent<UIControl_DrawCall>().ForceShader("UITransparentBW");
				}
			}

			if (levelIndex  >= 0)
			{
				// A best destruction of 0.5 or more removes "built" and leaves "destroyed"
				// showing. Missing stats or an index out of range fall to the else branch and keep
				// "built".
				if (Game.lastKnownHomeTown.gameStats != null && Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo != null && levelIndex < Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo.Length && Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[levelIndex].bestDestruction >= .5f)
				{
					owner.parent.FindControl<UIControl_Sprite>("built", true).RemoveFromTree();
				}
				else
				{
					owner.parent.FindControl<UIControl_Sprite>("destroyed", true).RemoveFromTree();
				}
			}
		}

		return true;
	}

	private void DisplayLevelInfoPopUp()
	{
		UIControl oldPanel = Game.uiDrawCall.FindControl<UIControl>("sps_level_info", true);
		if (oldPanel != null)
		{
			//small animation as it disappear
			oldPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
		}

		// A new panel is only created for an index inside singlePlayerLevelInfo. Otherwise the old
		// panel just fades out.
		if (levelIndex >= 0 && levelIndex < Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo.Length)
		{
			lastSelectedLevelIndex = levelIndex;

			DESinglePlayerLevelInfo levelInfo = Game.lastKnownHomeTown.gameStats.singlePlayerLevelInfo[levelIndex];
			UIControl_Container levelInfoWindow = UISystem.CreateControl<UIControl_Container>("sps_level_info");
			levelInfoWindow.FindControl<UIControl_Label>("level_title", true).text = UIText.Get("level_" + levelIndex + "_title");
			levelInfoWindow.FindControl<UIControl_Label>("currency0Left", true).text = levelInfo.currency0Left.ToString();
			levelInfoWindow.FindControl<UIControl_Label>("currency1Left", true).text = levelInfo.currency1Left.ToString();
			// The fraction is truncated, not rounded, so 0.456 gives "45%".
			levelInfoWindow.FindControl<UIControl_Label>("best_raid", true).text = ((int)(levelInfo.bestDestruction * 100f)).ToString() + "%";

			Game.uiDrawCall.FindControl<UIControl_Container>("single_player", true).Add(levelInfoWindow, true, 0);
			levelInfoWindow.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate() {
				GameScreen_Town_Battle_Attack_SinglePlayer.SinglePlayerAttack(levelIndex);
			}));
		}
	}
}
