/*
 * Shows a popup of the home town player's stats as rows of label and value. Display wraps the
 * panel built by CreateStatsFor in a popup window, adds it to the UI draw call and returns the
 * added container. CreateStatsFor adds rows in a fixed order through AddStat. Each row is a
 * template line with a localized label on the left and the value on the right, followed by a
 * separator unless the caller passes false.
 */
using Priralin;

public static class PopupWindow_PlayerStats {
    public static UIControl_Container Display() {
        return Game.uiDrawCall.Add(PopupWindows.CreatePopUpWindowWithContents(Priralin.UIText.Get("stats"), 90, 90, CreateStatsFor(Game.lastKnownHomeTown), null, false, 30, RenderZOffsets.POP_UPS, 0, true, true, null), true, -1);
    }

    private static UIControl_Container CreateStatsFor(DEGameState gameState) {
        UIControl_Container statsPanel = UISystem.CreateControl<UIControl_Container>("playerStats");
        PopupWindow_PlayerStats.AddStat(statsPanel, "name", gameState.playerName, true);

        // The alliance row appears only when the group name is neither null nor empty.
        if (gameState.groupName != null && gameState.groupName.Length > 0) {
            PopupWindow_PlayerStats.AddStat(statsPanel, "alliance", gameState.groupName, true);
        }

        // Numbers pass through FormatNumber before display; only the name and alliance rows are
        // shown as raw strings.
        PopupWindow_PlayerStats.AddStat(statsPanel, "power", UIGroup_ResourceMeters.FormatNumber(gameState.ComputePower()), true);
        PopupWindow_PlayerStats.AddStat(statsPanel, "skulls", UIGroup_ResourceMeters.FormatNumber(gameState.totalPoints), true);

        // When gameStats is null, all of its counters are skipped, leaving only name, the optional
        // alliance, power and skulls. In that case the skulls row still ends with a separator.
        if (gameState.gameStats != null) {
            PopupWindow_PlayerStats.AddStat(statsPanel, "raids_won", UIGroup_ResourceMeters.FormatNumber(gameState.gameStats.attacksWon), true);
            PopupWindow_PlayerStats.AddStat(statsPanel, "raids_defended", UIGroup_ResourceMeters.FormatNumber(gameState.gameStats.defensesWon), true);
            PopupWindow_PlayerStats.AddStat(statsPanel, "revenges_won", UIGroup_ResourceMeters.FormatNumber(gameState.gameStats.revengesWon), true);
            PopupWindow_PlayerStats.AddStat(statsPanel, "goons_donated", UIGroup_ResourceMeters.FormatNumber(gameState.gameStats.donatedTroops), true);
            PopupWindow_PlayerStats.AddStat(statsPanel, "goons_received", UIGroup_ResourceMeters.FormatNumber(gameState.gameStats.receivedTroops), true);
            PopupWindow_PlayerStats.AddStat(statsPanel, "times_snitched", UIGroup_ResourceMeters.FormatNumber(gameState.gameStats.snitchCount), true);
            PopupWindow_PlayerStats.AddStat(statsPanel, "times_snitched_on", UIGroup_ResourceMeters.FormatNumber(gameState.gameStats.snitchedOnCount), true);
            PopupWindow_PlayerStats.AddStat(statsPanel, "total_cash_spent", UIGroup_ResourceMeters.FormatNumber(gameState.gameStats.totalCurrencyASpend), true);
            PopupWindow_PlayerStats.AddStat(statsPanel, "total_blue_spent", UIGroup_ResourceMeters.FormatNumber(gameState.gameStats.totalCurrencyBSpend), true);
            // This is the last row, so it passes false and the list gets no trailing separator.
            PopupWindow_PlayerStats.AddStat(statsPanel, "total_gold_collected", UIGroup_ResourceMeters.FormatNumber(gameState.gameStats.totalSpecialCurrencyCollectedFromMap), false);
        }

        return statsPanel;
    }

    /// <summary>
    /// textId is a UIText key for the left label, while value is shown unchanged on the right. Both
    /// the row and its separator go into the first grid found in the container.
    /// </summary>
    private static void AddStat(UIControl_Container statsContainer, string textId, string value, bool addSeparator = true) {
        UIControl_Container infoLine = UISystem.CreateControl<UIControl_Container>("playerStats_InfoLine");
        infoLine.FindControl<UIControl_Label>("left", true).text = UIText.Get(textId);
        infoLine.FindControl<UIControl_Label>("right", true).text = value;
        statsContainer.FindControl<UIControl_Grid>(true).Add(infoLine, true, -1);

        if (addSeparator) {
            statsContainer.FindControl<UIControl_Grid>(true).Add(UISystem.CreateControl("playerStats_Separator"), true, -1);
        }
    }
}
