/*
 * Loads a recorded list of server requests from a resource, boots a session through a stress-test
 * connection and boot process, then replays the requests one at a time from Update. Each request
 * waits for the previous response and for its recorded interval. Before sending, some requests are
 * patched with values learned from earlier responses: the message time window, battle id, group
 * and player name. A client counts as done when the list runs out or no recorded request has been
 * sent for over 60 seconds; the error callback freezes it.
 */
using UnityEngine;
using System;

public class DEStressTestClient
{
	public const string dataFilePath = "Config/StressTestData";

	private string deviceIdentifier;
	private DEServerConnection serverConnection;
    private DEBootProcess bootProcess = null;

    private bool errorState = false;

    private int gameStateId = -1;
    private string playerKey = null;
    
    private DERequestEventList eventList = null;
    /// <summary>
    /// Stays MinValue until the session is first established; after that, each event's interval is
    /// measured from this time.
    /// </summary>
    private DateTime lastEventTime = DateTime.MinValue;
    /// <summary>
    /// Starts at MaxValue, so IsDead stays false until the first replayed request is sent.
    /// </summary>
    private DateTime lastCommandSentTime = DateTime.MaxValue;

    private bool waitingResponse = false;

    /// <summary>
    /// The toTime from the latest response, sent as fromTime in replayed request_messages requests.
    /// </summary>
    private DateTime lastToTime = DateTime.MinValue;
    private int battleId = -1;
    /// <summary>
    /// -1 means no group is known; get_group_messages events are then skipped.
    /// </summary>
    private int groupId = -1;
    private string groupName = null;
    /// <summary>
    /// Tells ResponseReceived that the next response carries a game state to read the group from.
    /// </summary>
    private bool requestWasRetrieveForEditing = false;

    private string status = null;

    private bool isDone = false;

    private DateTime startTime;

    public DEStressTestClient(string deviceIdentifier)
    {
        this.deviceIdentifier = deviceIdentifier;
        Reset();
    }

    public bool IsDone()
    {
        return isDone || IsDead();
    }

    private void Reset()
    {
        this.bootProcess = null;

        this.errorState = false;

        this.gameStateId = -1;
        this.playerKey = null;

        this.eventList = null;
        this.lastEventTime = DateTime.MinValue;

        this.waitingResponse = false;

        this.lastToTime = DateTime.MinValue;
        this.battleId = -1;
        this.groupId = -1;
        this.groupName = null;
        this.requestWasRetrieveForEditing = false;

        this.status = null;

        this.isDone = false;

		// If loading fails, eventList stays null and Update marks the client done once booted.
		RestoreEventList();

		// The error callback logs and sets errorState, which stops all later Update work.
		serverConnection = new DEStressTestServerConnection(new ClientSession(
			delegate(string title, string message)
			{
				DEDebug.LogError("Stress test client error: " + title + ": " + message);
				errorState = true;
				return;
			}), this);

		bootProcess = new DEStressTestBootProcess(serverConnection, this);
		bootProcess.Start();

		startTime = DateTime.Now;
    }

	public string GetDeviceIdentifier()
	{
		return deviceIdentifier;
	}

	private void RestoreEventList()
	{
        TextAsset eventText = Resources.Load(dataFilePath) as TextAsset;
        if (eventText == null)
        {
            DEDebug.LogError("Unable to load " + dataFilePath);
            return;
        }

        string dataString = eventText.text;
        eventList = DERequestEventList.FromData(DEObjectData.FromString(dataString));
	}

    /// <summary>
    /// Sends one edit_action with a single command under key "0" that renames the player to the
    /// device identifier. It then marks the client as waiting, so no recorded event goes out until
    /// the response arrives.
    /// </summary>
    public void SendSetPlayerNameCommand()
    {
        DEServerRequest req = new DEServerRequest();
        req.SetString("action", "edit_action");
		req.SetString("worldId", gameStateId.ToString());
        
        DEObjectData editData = new DEObjectData();
        editData.SetString("id", "setPlayerName");
        editData.SetString("playerName", GetDeviceIdentifier());

        DEObjectData objData = new DEObjectData();
        objData.SetData("0", editData);
        req.SetData("data", objData);

        req.SetResponseCallback(ResponseReceived);
        serverConnection.Enqueue(req);
        waitingResponse = true;
        lastEventTime = DateTime.Now;

        status = "setPlayerName";
    }
    
    /// <summary>
    /// Shared by all clients; it supplies the 0 to 999 number appended to replayed chat text.
    /// </summary>
    static System.Random random = new System.Random();
	/// <summary>
	/// Pumps the connection, then, once the session is up and boot is complete, sends at most one
	/// recorded event per call. While a response is pending, lastEventTime keeps moving, so the
	/// interval counts from the response. Example: with an interval of 2 s and a response at t = 10
	/// s, the next request leaves at about t = 12 s.
	/// </summary>
	public void Update()
	{
        if (errorState)
            return;
		serverConnection.Update();
		if (serverConnection.SessionEstablished() && lastEventTime == DateTime.MinValue)
		{
			lastEventTime = DateTime.Now;
		}

        if (serverConnection.SessionEstablished() &&
            bootProcess.isBootComplete)
        {
            if (eventList == null || eventList.PeekNext() == null)
            {
                isDone = true;
                return;
            }

            DERequestEvent nextEvent = eventList.PeekNext();
            if (nextEvent != null)
            {
                if (waitingResponse)
                    lastEventTime = DateTime.Now;
                else if (DateTime.Now.Subtract(lastEventTime) > nextEvent.interval)
                {
                    DEServerRequest r = DEServerRequest.FromData(nextEvent.requestData);
                    r.SetResponseCallback(ResponseReceived);

                    status = r.GetString("action");

                    // Special handling for request_messages
                    if (r.GetString("action") == "request_messages")
                        r.SetDate("fromTime", lastToTime);

                    // Special handling for battle_commands
                    if (r.GetString("action") == "battle_commands")
                        r.SetString("battleId", battleId.ToString());

                    // Special handling for retrieve_for_editing
                    if (r.GetString("action") == "retrieve_for_editing")
                        requestWasRetrieveForEditing = true;

                    // Special handling for post_public_message
                    if (r.GetString("action") == "post_public_message")
                    {
                        // Non-text recorded messages are logged and skipped without being sent.
                        DEChatMessage recordedMessage = DEChatMessage.FromData(r.GetData("message"));
                        if (recordedMessage.chatMessageType != DEChatMessage.ChatMessageType.Text)
                        {
                            DEDebug.LogError("Unable to handle message of type: " + recordedMessage.chatMessageType);
                            eventList.Next();
                            lastEventTime = DateTime.Now;
                            return;
                        }

                        // Hack: append a random number to the recorded message text
                        string messageText = recordedMessage.messageText + " " + (int)(random.NextDouble() * 1000);

                        // Replace sendingPlayer with author and log time
						recordedMessage = DEChatMessage.Create(
							GetDeviceIdentifier(),
                        messageText, null, gameStateId,
                        groupId, groupName,
                        Priralin.ServerTime.now, DEChatMessage.ChatMessageType.Text, PlayerSummary.GroupStatus._Min, DateTime.MinValue, 1000);

                        r.SetData("message", recordedMessage.ToData());
                    }

                    // Special handling for edit actions
                    // Hack: set all player names
                    if (r.GetString("action") == "edit_action")
                    {
                        // The setPlayerName command under key "0" gets this client's device
                        // identifier instead of the recorded name.
                        DEObjectData obj = r.GetData("data");
                        DEObjectData cmd = obj.GetData("0");
                        string commandId = cmd.GetString("id");
                        if (commandId == "setPlayerName")
                        {
                            cmd.SetString("playerName", GetDeviceIdentifier());
                            obj.SetData("0", cmd);
                            r.SetData("data", obj);
                        }
                    }

                    // Skip group message requests when the player has no group
                    if (r.GetString("action") == "get_group_messages" && groupId == -1)
                    {
                        // Advances without sending and clears waitingResponse, so the next event
                        // is timed from now.
                        eventList.Next();
                        lastEventTime = DateTime.Now;
                        waitingResponse = false;
                        return;
                    }

                    // Replace battle ids in battle summaries
                    if (r.ContainsKey("battleSummary"))
                    {
                        // A recorded battle summary is rewritten to carry the battleId from the
                        // latest response that had one.
                        DEBattleSummary recordedSummary = DEBattleSummary.FromData(r.GetData("battleSummary"));
                        if (recordedSummary != null)
                        {
                            recordedSummary.id = battleId;
                            r.SetData("battleSummary", recordedSummary.ToData());
                        }
                    }

                    serverConnection.Enqueue(r);

                    // The list advances only after the request is queued, and waitingResponse
                    // holds further sends until ResponseReceived clears it.
                    eventList.Next();

                    lastEventTime = DateTime.Now;
                    waitingResponse = true;

                    lastCommandSentTime = DateTime.Now;
                }
            }
        }
	}	

    /// <summary>
    /// Captures toTime and battleId from any response that has them. After retrieve_for_editing, it
    /// reads the group from the returned game state and immediately sends setPlayerName, which
    /// leaves waitingResponse set. The recorded list resumes only when the rename's response
    /// arrives and takes the else branch.
    /// </summary>
    public void ResponseReceived(DEObjectData response)
    {
        if (response.ContainsKey("toTime"))
            lastToTime = response.GetDate("toTime");
        if (response.ContainsKey("battleId"))
        {
            battleId = response.GetInt("battleId");
            DEDebug.Log("battleId=" + battleId);
        }

        // Special handling for retrieve_for_editing
        if (requestWasRetrieveForEditing)
        {
            DEGameState gameState = DEGameState.FromData(response);
            if (gameState != null)
            {
                groupId = gameState.groupId;
                groupName = gameState.groupName;
            }
            requestWasRetrieveForEditing = false;

            SendSetPlayerNameCommand();
        }
        else
        {
            lastEventTime = DateTime.Now;
            waitingResponse = false;
        }
    }

    public void SetGameStateId(int gameStateId)
    {
        this.gameStateId = gameStateId;
    }
    
    public void SetPlayerKey(string playerKey)
    {
        this.playerKey = playerKey;
    }

    public string GetPlayerKey()
    {
        return playerKey;
    }

    public int GetGameStateId()
    {
        return gameStateId;
    }

    public bool HasError()
    {
        return errorState;
    }

    public bool IsDead()
    {
        // Before the first send, lastCommandSentTime is MaxValue, so the difference is negative
        // and the client is never dead.
        return DateTime.Now.Subtract(lastCommandSentTime).TotalSeconds > 60;
    }

    public int SecondsSinceStarted()
    {
        TimeSpan timeSinceStarted = DateTime.Now.Subtract(startTime);
        return (int)timeSinceStarted.TotalSeconds;
    }

    /// <summary>
    /// Builds "&lt;seconds&gt;s &lt;device&gt; " followed by the first matching state: dead, error,
    /// done, the current action once booted, or "(booting)".
    /// </summary>
    public string GetStatusString(bool addTime)
    {
        string ret = string.Format("{0}s {1} ", SecondsSinceStarted().ToString(), GetDeviceIdentifier());

        if (IsDead())
            ret += "* DEAD *";
        else if (errorState)
            ret += "* ERROR *";
        else if (IsDone())
            ret += "* DONE *";
        else if (bootProcess.isBootComplete)
        {
            ret += status;
            if (!waitingResponse)
            {
                DERequestEvent e = eventList.PeekNext();
                if (e != null)
                {
                    TimeSpan timeSinceLastEvent = DateTime.Now.Subtract(lastEventTime);
                    // Interval minus elapsed time, negative once overdue. Example: with a 5 s
                    // interval and 3.2 s elapsed, the string gets "(w)1.80".
                    timeSinceLastEvent = e.interval.Subtract(timeSinceLastEvent);
                    if (addTime)
                        ret += " (w)" + timeSinceLastEvent.TotalSeconds.ToString("0.00");
                }
            }
        }
        else
            ret += "(booting)";

        return ret;
    }
}
