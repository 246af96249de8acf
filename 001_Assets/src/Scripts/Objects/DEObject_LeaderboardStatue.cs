/*
 * A monument that requires leaderboard position 50. When the base provides no shop text, its shop
 * window text falls back to a leaderboard-only notice or to a short description.
 */
using Priralin;

public class DEObject_LeaderboardStatue : DEObject_Monument
{
    public DEObject_LeaderboardStatue()
    {
    }

    public override string objectTypeId
    {
        get
        {
            return "leaderboardStatue";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Structure_LeaderboardStatue";
        }
    }

    public override int requiredLeaderboardPosition
    {
        get
        {
            return 50;
        }
    }

    public override string GetShopWindowText()
    {
        string text = base.GetShopWindowText();
        // A null base text becomes the leaderboard-only notice once the maximum quantity is
        // reached, and is empty otherwise. Any empty text, including an empty one from the base,
        // is then replaced by the short description.
        if (text == null)
        {
            if (HasMaxQuantityBeenReached())
            {
                text = UIText.Get("available_to_leaderboard_players_only");
            }
            else
            {
                text = string.Empty;
            }
        }
        if (text == string.Empty)
        {
            text = UIText.Get("leaderboard_statue_short");
        }
        return text;
    }
}
