/*
 * Models one chat message: either user text, or a structured entry such as a system notice or
 * troop request whose details live in messageData. ToData and FromData convert it to DEObjectData,
 * and FromString parses the text form. Create builds a user message after checking its inputs, and
 * CreateSystemMessage builds a notice that GetSystemTextMessage later turns into localized text.
 * All message text passes through one property that never yields null and caps the length at
 * maxMessageLength.
 */
using System;
using System.Text;

public class DEChatMessage
{
	/// <summary>
	/// Stored as an int in messageData, so each member's position is its value. Inserting a member
	/// earlier in the list would change what saved messages mean.
	/// </summary>
	public enum SystemTextType {
		PlayerJoined,
		PlayerLeft,
		PlayerKicked,
		PlayerPromoted,
		PlayerDemoted,
		PlayerWatchedBack,
		kGiftSent,
		kGiftReceived
	}
	
	/// <summary>
	/// ToData writes these explicit values, so they must stay fixed for stored messages to read
	/// back as the same type.
	/// </summary>
	public enum ChatMessageType {
		Text = 0,
		ReplayShare = 1,
		TroopRequest = 2,
		TroopRequestUpdate = 3,
		SystemText = 4,
		RequestToJoin = 5,
		RequestToJoinUpdate = 6,
		Denounced = 7,
		DenouncedKnownWho = 8,
		Invalid = 9,
	};

	public const int maxMessageLength = 120;
	
	public long id;
	public string playerName;
	public int gameStateId;
	public int groupId;
	public string groupName;
	public int power;
	public DateTime timeStamp;


	string _messageText;		
    public ChatMessageType chatMessageType;
	public DEObjectData messageData;
	
	public DETroopRequestData troopRequestData;
	public PlayerSummary.GroupStatus senderGroupStatus;

        
	/// <summary>
	/// Private, so instances come only from Create, CreateSystemMessage or FromData.
	/// </summary>
	private DEChatMessage(){}
		
	public string GetSummary() {
		// Reads the raw field, so text that was never set appears empty in the summary.
		return string.Format(
			"{0} ({1}) {2}: {3}",
			this.playerName,
			this.gameStateId,
			this.timeStamp.ToString(),
			this._messageText
		);
	}
		
	public string messageText {
		get { return (_messageText != null) ? (_messageText) : (string.Empty); }
		// Null becomes empty, and anything over maxMessageLength is cut to its first 120
		// characters, so a 150-character text keeps 120. FromData and Create both go through here.
		set {
			if (value == null) {
				this._messageText = string.Empty;
				return;
			}

			if (value.Length > maxMessageLength) {
				this._messageText = value.Substring(0, maxMessageLength);
				return;
			}

			this._messageText = value;
		}
	}
		
	public DEObjectData ToData() {
        DEObjectData data = new DEObjectData();
        data.SetLong("id", id);
        data.SetInt("gameStateId", gameStateId);
        data.SetString("playerName", playerName);
        data.SetString("message", messageText);
        data.SetString("groupName", groupName);
        data.SetInt("groupId", groupId);
        data.SetInt("power", power);
        data.SetDate("timeStamp", timeStamp);
        data.SetInt("chatMessageType", (int)chatMessageType);
        data.SetData("messageData", messageData);
        data.SetData("troopRequestData", (troopRequestData == null) ? (null) : (troopRequestData.ToData()));
        // NotInGroup is left out, and FromData restores it as the default when the key is absent,
        // so the round trip keeps the value.
        if (senderGroupStatus != PlayerSummary.GroupStatus.NotInGroup) {
            data.SetInt("senderGroupStatus", (int)senderGroupStatus);
        }
        return data;
    }
			
	public static DEChatMessage FromString(string s) {
		DEObjectData data = DEObjectData.FromString(s);
		if (data != null) {
			return FromData(data);
		}
		return null;
	}
	
	public static DEChatMessage FromData (DEObjectData data) {
		if (data == null) {
            return null;
        }
		
		DEChatMessage chat = new DEChatMessage();
		chat.id = data.GetLong("id");
		chat.playerName = data.GetString("playerName");
		chat.messageText = data.GetString("message");
		chat.gameStateId = data.GetInt("gameStateId");
		chat.power = data.GetInt("power");
		chat.groupId = data.GetInt("groupId");
		chat.groupName = data.GetString("groupName");
		chat.timeStamp = data.GetDate("timeStamp");
		// Messages with no stored type default to Text.
		chat.chatMessageType = (ChatMessageType)data.GetInt("chatMessageType",(int)ChatMessageType.Text);
		chat.messageData = data.GetData("messageData");
		// Troop request data is parsed only when its key is present; otherwise it stays null.
		chat.troopRequestData = (!data.ContainsKey("troopRequestData"))?(null):(DETroopRequestData.FromData(data.GetData("troopRequestData")));
        chat.senderGroupStatus = (PlayerSummary.GroupStatus)data.GetInt("senderGroupStatus", (int)PlayerSummary.GroupStatus.NotInGroup);
		
		return chat;
	}

    public override int GetHashCode() {
		// Built from id, sender, text and gameStateId only, so messages that differ only in time,
		// group or type hash alike.
		string hashableString = id.ToString() + ((playerName == null) ? (string.Empty) : (playerName)) + ((messageText == null) ? (string.Empty) : (messageText)) + gameStateId.ToString();
        return hashableString.GetHashCode();
    }

	public static DEChatMessage Create(string playerName, string messageText, DEObjectData messageData, int gameStateId, int groupId, string groupName, DateTime timeStamp, ChatMessageType chatMessageType, PlayerSummary.GroupStatus senderGroupStatus, DateTime shieldExpiresOn, int power) {
		// A null or empty sender or text yields null. The id starts at -1, and troop request data
		// is not set here.
		if (playerName == null || playerName.Length <= 0 || messageText == null || messageText.Length <= 0) {
            DEDebug.Log("Invalid user or message for ChatMessage.");
			return null;
		}
        DEChatMessage chatMessage = new DEChatMessage();
		chatMessage.id = -1;
		chatMessage.playerName = playerName;
		chatMessage.messageText = messageText;
		chatMessage.gameStateId = gameStateId;
		chatMessage.power = power;
		chatMessage.groupName = groupName;
		chatMessage.groupId = groupId;
		chatMessage.timeStamp = timeStamp;
		chatMessage.chatMessageType = chatMessageType;
		chatMessage.messageData = messageData;
        chatMessage.senderGroupStatus = senderGroupStatus;
        return chatMessage;
    }

	public static DEChatMessage CreateSystemMessage(SystemTextType systemTextType, String playerA, String playerB, int gameStateIdA, int gameStateIdB) {
		DEObjectData messageData = new DEObjectData();
		messageData.SetInt("systemTextType",(int)systemTextType);
		messageData.SetString("playerA",playerA);
		messageData.SetInt("gameStateIdA",gameStateIdA);
		messageData.SetString("playerB",playerB);
		messageData.SetInt("gameStateIdB",gameStateIdB);
        // No text is set, so messageText reads as empty. The id stays 0 and the time comes from
        // DE.serverNow.
        DEChatMessage chatMessage = new DEChatMessage();
		chatMessage.chatMessageType = ChatMessageType.SystemText;
		chatMessage.playerName = "System";
		chatMessage.messageData = messageData;
		chatMessage.timeStamp = DE.serverNow;
		return chatMessage;
	}
	
	public string GetSystemTextMessage() {
		if (this.chatMessageType != ChatMessageType.SystemText) {
			DEDebug.LogError("Message is not of systemtext type");
			return null;
		}
		if (messageData == null) {
			DEDebug.LogError("messageData is null!");
			return null;
		}
		// Kicked, promoted and demoted pass playerB before playerA to the text, while watched-back
		// passes playerA first. Types without a case, including kGiftSent and kGiftReceived,
		// return the placeholder at the end.
		SystemTextType systemTextType = (SystemTextType)messageData.GetInt("systemTextType");
		switch (systemTextType) {
		case SystemTextType.PlayerJoined: 
			return Priralin.UIText.Get("chat_system_player_joined",messageData.GetString("playerA"));
		case SystemTextType.PlayerLeft: 
			return Priralin.UIText.Get("chat_system_player_left",messageData.GetString("playerA"));
		case SystemTextType.PlayerKicked: 
			return Priralin.UIText.Get("chat_system_player_kicked",messageData.GetString("playerB"),messageData.GetString("playerA"));
		case SystemTextType.PlayerPromoted: 
			return Priralin.UIText.Get("chat_system_player_promoted",messageData.GetString("playerB"),messageData.GetString("playerA"));
		case SystemTextType.PlayerDemoted: 
			return Priralin.UIText.Get("chat_system_player_demoted",messageData.GetString("playerB"),messageData.GetString("playerA"));
		case SystemTextType.PlayerWatchedBack:
            return Priralin.UIText.Get("chat_system_player_watching_back", messageData.GetString("playerA"), messageData.GetString("playerB"));
		}
		return "*invalid_system_message*";
	}
}
