using System;

/// <summary>
/// Polls the server for events pushed to the player (action "request_messages" with fromTime = the toTime of the last reply).
/// The reply holds the events as game state messages under "0", "1", ..., which are applied to the home town, and optionally
/// "battleLog" (a DEBattleSummaryList) for the battle log.
/// </summary>
public static class DEMessageClient
{
	const double pollIntervalSeconds = 5.0;

	static DateTime fromTime;
	static DateTime lastRequestTime;
	static bool waiting;

	public static void Reset()
	{
		fromTime = DateTime.MinValue;
		lastRequestTime = DateTime.MinValue;
		waiting = false;
	}

	public static void Update()
	{
		if (waiting || Game.offlineMode || DE.serverNow.Subtract(lastRequestTime).TotalSeconds < pollIntervalSeconds)
		{
			return;
		}

		DEServerRequest request = new DEServerRequest();
		request.SetString("action", "request_messages");
		request.SetDate("fromTime", fromTime);
		request.SetResponseCallback(ReceiveMessages);
		Game.serverConnection.Enqueue(request);

		waiting = true;
		lastRequestTime = DE.serverNow;
	}

	static void ReceiveMessages(DEObjectData response)
	{
		waiting = false;
		if (response.ContainsKey("toTime"))
		{
			fromTime = response.GetDate("toTime");
		}

		DEGameState home = Game.lastKnownHomeTown;
		for (int i = 0; home != null && response.ContainsKey(i.ToString()); i++)
		{
			home.ProcessMessage(response.GetData(i.ToString()));
		}

		if (response.ContainsKey("battleLog"))
		{
			BattleLog.ReceiveBattleLog(response.GetData("battleLog"));
		}
	}
}
