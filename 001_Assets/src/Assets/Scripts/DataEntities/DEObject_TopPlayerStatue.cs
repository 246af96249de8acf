/*
 * Declares a monument bound to leaderboard position 1, with its own type id, spreadsheet name and
 * shop text looked up from UIText.
 */
using UnityEngine;
using Priralin;

public class DEObject_TopPlayerStatue : DEObject_Monument
{
    public DEObject_TopPlayerStatue()
    {
    }

    public override string objectTypeId { get { return "topPlayerStatue"; } }
	public override string spreadsheetName { get { return "Structure_TopPlayerStatue"; } }
    public override int requiredLeaderboardPosition { get { return 1; } }
    public override string GetShopWindowText()
    {
        return UIText.Get("top_player_statue_short");
    }    
}
