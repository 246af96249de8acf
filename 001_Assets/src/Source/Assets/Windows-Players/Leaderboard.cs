/// <summary>
/// The top players list. Request asks the server (action "get_leaderboard"; the reply is a DataItemList of PlayerSummary,
/// "0" = first place) and keeps the last list received.
/// </summary>
public static class Leaderboard
{
	public delegate void ReceiveLeaderboardDelegate(DataItemList<PlayerSummary> leaderboard);

	static DataItemList<PlayerSummary> lastReceived;

	public static void Request(ReceiveLeaderboardDelegate callback)
	{
		DEServerRequest request = new DEServerRequest();
		request.SetString("action", "get_leaderboard");
		request.SetResponseCallback(delegate(DEObjectData responseData)
		{
			lastReceived = DataItemList<PlayerSummary>.FromData(responseData);
			callback(lastReceived);
		});
		Game.serverConnection.Enqueue(request);
	}

	public static bool HasReceivedLeaderboard()
	{
		return lastReceived != null;
	}

	// 1-based position of the player in the last list received, -1 when not in it
	public static int GetPositionInLeaderboard(int worldId)
	{
		for (int i = 0; lastReceived != null && i < lastReceived.count; i++)
		{
			if (lastReceived.GetAt(i).id == worldId)
			{
				return i + 1;
			}
		}
		return -1;
	}
}
