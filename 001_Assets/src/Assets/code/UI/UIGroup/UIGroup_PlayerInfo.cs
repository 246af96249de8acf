/*
 * Player header panels built from UI templates. The base class owns one container and handles
 * visibility: Hide fades the container out and Shutdown removes it immediately. Three subclasses
 * fill it: the home and visit variants write the town's player name and total points into
 * different templates. The battle variant shows either a single-player level title or an
 * attacker-versus-defender line, plus the skull range on attack screens. Each Show returns early
 * while a container exists.
 */
using Priralin;
using UnityEngine;

public class UIGroup_PlayerInfo : UIGroup
{
    protected UIControl_Container container;

    public override void Shutdown()
    {
        if (container != null) 
        {
            container.RemoveFromTree();
            container = null;
        }
    }

    public override bool IsVisible() { return container != null; }

    public override bool ShouldBeVisible()
    {
        return !UIGroupState.fullScreenWindowOpen && !UIGroupState.chatPanelOpen && UIGroupState.allowPlayerInfo;
    }

    public override void Hide() 
    {
        // Clearing the field right away makes IsVisible false at once and lets a later Show build
        // a fresh container, even though the old one is still handed to FadeOutAndDie.
        if (container != null)
        {
            FadeOutAndDie(container);
            container = null;
        }
    }
}

public class UIGroup_PlayerInfo_Home : UIGroup_PlayerInfo
{
    public override void Show()
    {
        if (container != null) { return; }

        container = UISystem.CreateControl<UIControl_Container>("upperHud");

        Game.uiDrawCall.Add(container);

        // The current screen must be a town screen. The name and points are written only when the
        // template contains a playerName label.
        DEGameState world = (Game.currentScreen as GameScreen_Town).world;

        UIControl_Label playerName = container.FindControl<UIControl_Label>("playerName", true);
        if (playerName != null)
        {
            container.FindControl<UIControl_Label>("playerName", true).text = world.playerName;
            container.FindControl<UIControl_Label>("totalPoints", true).text = world.totalPoints.ToString();
        }
    }
}

public class UIGroup_PlayerInfo_Visit : UIGroup_PlayerInfo
{
    public override void Show()
    {
        if (container != null) { return; }

        container = UISystem.CreateControl<UIControl_Container>("playerInfo");

        Game.uiDrawCall.Add(container);

        DEGameState world = (Game.currentScreen as GameScreen_Town).world;

        UIControl_Label playerName = container.FindControl<UIControl_Label>("playerName", true);
        if (playerName != null)
        {
            container.FindControl<UIControl_Label>("playerName", true).text = world.playerName;
            container.FindControl<UIControl_Label>("totalPoints", true).text = world.totalPoints.ToString();
        }
    }
}

public class UIGroup_PlayerInfo_Battle : UIGroup_PlayerInfo
{
    /// <summary>
    /// Zero or above selects the localised title for that single-player level; the default of -1
    /// selects the attacker-versus-defender line.
    /// </summary>
    public int singlePlayerLevelTitle = -1;

    public UIGroup_PlayerInfo_Battle() {}

    public override bool ShouldBeVisible()
    {
        GameScreen_Town_Battle battleScreen = Game.currentScreen as GameScreen_Town_Battle;

        // Visible only on battle screens and only until the battle ends; on any other screen it
        // logs an error and stays hidden.
        if (battleScreen != null)
        {
            return !UIGroupState.hasBattleEnded;
        }
        else
        {
            DEDebug.LogError("using UIGroup_PlayerVSInfo outside a battle screen.");
            return false;
        }
    }

    public override void Show()
    {
        if (container != null) { return; }

        container = UISystem.CreateControl<UIControl_Container>("vsInfo");

        Game.uiDrawCall.Add(container);

        string names = string.Empty;

        GameScreen_Town_Battle battleScreen = Game.currentScreen as GameScreen_Town_Battle;

        if (battleScreen != null && battleScreen.attackerWorld != null && battleScreen.world != null)
        {
            if (singlePlayerLevelTitle >= 0)
            {
                // For example, a value of 3 looks up "level_3_title", and the skull range block is
                // dropped from the panel.
                names = UIText.Get("level_" + singlePlayerLevelTitle + "_title");
                container.FindControl<UIControl_Container>("minMaxSkulls", true).RemoveFromTree();
            }
            else
            {
                names = UIText.Get("playera_vs_playerb", battleScreen.attackerWorld.playerName, battleScreen.world.playerName);
                GameScreen_Town_Battle_Attack attackScreen = battleScreen as GameScreen_Town_Battle_Attack;
                if (attackScreen != null)
                {
                    container.FindControl<UIControl_Label>("minSkulls", true).text = attackScreen.minSkulls.ToString();
                    container.FindControl<UIControl_Label>("maxSkulls", true).text = attackScreen.maxSkulls.ToString();
                }
                else
                {
                    // Only attack screens supply minSkulls and maxSkulls here, so on any other
                    // battle screen the skull block is removed.
                    container.FindControl<UIControl_Container>("minMaxSkulls", true).RemoveFromTree();
                }
            }
        }
        else
        {
            DEDebug.LogError("Attempt to use UIGroup_PlayerVSInfo outside a GameScreen_Town_Battle screen?");
        }

        // When the screen check failed, names is still empty, so the label is set to an empty
        // string.
        container.FindControl<UIControl_Label>("playerNames", true).text = names;
    }
}
