using System;
using System.Collections.Generic;
using UnityEngine;
using DESystemTextType = DEChatMessage.SystemTextType;
using Priralin;

public class DEChatClient
{
	private const int maxDisplayedMessages = 50;
	
	private List<DEChatMessage>	allMessages	= new List<DEChatMessage>();
	private bool				_isPublic;
	private bool				waiting				= false;
	private long				lastReceivedId		= -1;
	private DateTime			lastReceivedTime	= DateTime.MinValue;
	private static long			localMessageId		= -1;
	private bool				_hasReceivedMessages= false;
	private int					_lastKnownGroupId	= -1; 	// For resetting when we get a new ID from the server, which
															// is currently only hit when a player has a/been alliance/chat.
	
	public int messageCount {
		get { return allMessages.Count; }
	}
	
	public bool isPublic {
		get { return _isPublic; }
	}
	
	public bool isGroupChat { 
		get { return !isPublic; }
	}
	
	public string lastReadKey {
		get { return ( isPublic ? "public" : "group" )+"_chat_lastread_message"; }
	}
	
	public bool hasUnreadMessages {
		get {
			return ( lastMessage != null && lastMessage.id > PlayerPrefs.GetInt( lastReadKey, -1 ) );
		}
	}
	
	public bool hasReceivedMessages {
		get { return _hasReceivedMessages; }
	}
	
	public string MutedPlayerPrefsKey( int gameStateId ) {
		return _isPublic + "_mutedplayer_"+gameStateId;
	}
	
	public void ResetLastReadKey()
	{
		// Reset the last read key if the player has left the chat (-1)
		PlayerPrefs.SetInt(lastReadKey, -1 );
	}
	
	public int lastKnownGroupId {
		get {
			// The group ID needs to be per chat, so they can leave and join different groups per chat.
			// Recreate chat so we get the correct message backlog.
			if( Game.currentScreen is GameScreen_Town_Home )
			{
				int knownId = ( Game.currentScreen as GameScreen_Town_Home ).world.groupId;
				if( knownId != _lastKnownGroupId )
				{
					allMessages = new List<DEChatMessage>();
					lastReceivedId = -1;
					_lastKnownGroupId = knownId;
				}
			}
			return _lastKnownGroupId;
		}
	}

	// Note: can return null
	public DEChatMessage lastMessage
	{
		get
		{
			if( allMessages != null && allMessages.Count > 0 )
				return allMessages[ allMessages.Count-1 ];
			
			return null;
		}
	}
	
	public DEChatClient( bool isPublic )
	{
		_isPublic = isPublic;
	}
	
	public void Reset()
	{
		allMessages.Clear();
		waiting				= false;
		lastReceivedId		= -1;
		lastReceivedTime	= DateTime.MinValue;
		_hasReceivedMessages= false;
	}
	
	// Null if not available
	public DEChatMessage GetMessage( int index, bool markAsRead = false )
	{
		if( index < allMessages.Count )
		{	
			// Assuming messages are coming in in just the right order, just take the last offset
			// - which is also the last inserted item
			if( markAsRead == true )
			{				
				DEChatMessage msgToMarkAsRead = lastMessage;
				
				if( PlayerPrefs.GetInt( lastReadKey, -1 ) < msgToMarkAsRead.id )
				{
					PlayerPrefs.SetInt( lastReadKey, (int)msgToMarkAsRead.id );
				}
			}
			
			return allMessages[index];
		}
		
		return null;
	}
	
	private void ReceiveMessages( DEObjectData messages )
	{
		if( messages != null && messages.GetBool("kicked") )
		{
			UserMessages.Report( UIText.Get( "kicked_got", Game.lastKnownHomeTown.groupName ) );
			
			Game.lastKnownHomeTown.groupId = -1;
			Game.lastKnownHomeTown.groupName = null;
			Game.lastKnownHomeTown.groupStatus = PlayerSummary.GroupStatus._Min;
			
			UIGroupState.allianceWindow = false;
			UIGroupState.chatPanelOpen = false;
			UIGroupState.chatPanelOpen_Public = true;
			UIGroupState.chatPanelOpen_Group = false;
			
			// A tiny bit of a hack but allows the public chat
			// button to scroll back to the bottom.
			UIGroupState.chatPanel_UserKicked = true;
			
			UIGroupState.chatWindowForceClose = true;
			
			// Reset the last read key here: we'll pull in a whole heap of
			// public messages and the read counter will be off.
			ResetLastReadKey();
			
			return;
		}
		
		waiting = false;
		lastReceivedTime = DE.serverNow;
		bool hadPreexistingMessages = allMessages.Count > 0;
		
		if( messages == null )
		{
			DEDebug.LogWarning( "Received null messages" );
			return;
		}
			
		int key = 0;
		while( true )
		{
			DEObjectData data = messages.GetData( key.ToString( "G" ) );
			if( data == null )
				break;
				
			key++;
			
			DEChatMessage message = DEChatMessage.FromData( data );
			if( message != null )
			{
				// if user is muted, do not display in list
				if( IsMuted( message.gameStateId ) )
					continue;
				
				lastReceivedId = DE.Max( message.id, lastReceivedId );
				
				if( hadPreexistingMessages && message.playerName == PlayerPrefs.GetString("playerName") &&
					message.chatMessageType != DEChatMessage.ChatMessageType.TroopRequest &&
					message.chatMessageType != DEChatMessage.ChatMessageType.TroopRequestUpdate &&
					message.chatMessageType != DEChatMessage.ChatMessageType.Denounced &&
					message.chatMessageType != DEChatMessage.ChatMessageType.DenouncedKnownWho )
					continue;
		
				// If the message is a troop request, we could be receiving
				// an older-copy that contains no amounts typed. If thats the case, we need to
				// show them a new one and remove any currently listed so not to stack of double up
				
				DeleteTroopRequestsIfNecessary( message );
				
				if( message.chatMessageType == DEChatMessage.ChatMessageType.TroopRequestUpdate )
				{
					// We got an update on a troop request, so we update the matching troop
					// request message donation count.
					for( int i = 0; i < allMessages.Count; i++ )
					{
						if( allMessages[ i ].chatMessageType == DEChatMessage.ChatMessageType.TroopRequest &&
							allMessages[ i ].gameStateId == message.gameStateId )
						{
							// This is the correct message, update its donation data
							// Note this may not have been loaded in yet as we're async so don't worry...
							// We'll catch it next time
							DETroopRequestData myData = allMessages[ i ].troopRequestData;
							DETroopRequestData newData = message.troopRequestData;
							if( myData.troopRequestId == newData.troopRequestId &&
								newData.totalTroopsDonated > myData.totalTroopsDonated )
							{
								myData.totalTroopsDonated = newData.totalTroopsDonated;
								break;
							}
						}
					}
				}
				else if( message.chatMessageType == DEChatMessage.ChatMessageType.RequestToJoinUpdate )
				{
					// Update a request to join, if the playerstate has changed so our chat window
					// can const update their stats
					for( int i = 0; i < allMessages.Count; i++ )
					{
						if( allMessages[ i ].chatMessageType == DEChatMessage.ChatMessageType.RequestToJoin &&
							allMessages[ i ].messageData != null &&
							allMessages[ i ].messageData.GetInt( "joinRequestId" ) == message.messageData.GetInt( "joinRequestId" ) )
						{
							allMessages[ i ].messageData = message.messageData;	
							break;
						}
					}
				}
				else
				{
					allMessages.Add( message );
				}
			}
		}
		
		// Only keep the last maxDisplayedMessages
		while( allMessages != null && allMessages.Count > maxDisplayedMessages )
		{
			allMessages.RemoveAt( 0 );
		}
		
		allMessages.Sort( delegate( DEChatMessage a, DEChatMessage b ) {
			return a.timeStamp.CompareTo( b.timeStamp );
		});
		
		_hasReceivedMessages = true;
		
	}
	
	private void DeleteTroopRequestsIfNecessary( DEChatMessage m )
	{
		// If a player makes a new request, remove any old ones
		if( m.chatMessageType == DEChatMessage.ChatMessageType.TroopRequest )
		{
			DeleteTroopRequestsForUser( m.gameStateId, DateTime.MaxValue );
		}
		else if( m.chatMessageType == DEChatMessage.ChatMessageType.SystemText && m.messageData != null )
		{
			// If the player has gotten or sent a gift, all of their requests get cancelled...
			if( m.messageData.GetInt( "systemTextType" ) == (int)DESystemTextType.kGiftSent )
			{
				DeleteTroopRequestsForUser( m.messageData.GetInt("gameStateIdA"), m.timeStamp );
			}
			else if( m.messageData.GetInt( "systemTextType" ) == (int)DESystemTextType.kGiftReceived )
			{
				DeleteTroopRequestsForUser( m.messageData.GetInt("gameStateIdA"), m.timeStamp );
			}
		}
	}
	
	/**	Delete all requested troops for the given game state id, on all messages before the specified date */
	private void DeleteTroopRequestsForUser( int userGameStateId, DateTime olderThan )
	{
		for( int i = 0; i < allMessages.Count; i++ )
		{
			if( allMessages[ i ].chatMessageType == DEChatMessage.ChatMessageType.TroopRequest &&
				allMessages[ i ].gameStateId == userGameStateId &&
				allMessages[ i ].timeStamp < olderThan )
			{
				allMessages.RemoveAt( i );
				i--;
			}
		}
	}
	
	public void Update()
	{
		if( waiting == true )
			return;
		
		DateTime now = DE.serverNow;
		TimeSpan diff = now.Subtract( lastReceivedTime );
			
		if( diff.TotalSeconds > 1.0 )
		{
			if( isPublic || lastKnownGroupId >= 0 )
			{
				if( isPublic && UIGroupState.chatPanelOpen_Public )
				{
					RequestMessages();
				}
				else if( !isPublic )
				{
					if( UIGroupState.chatPanelOpen_Group )
					{
						RequestMessages();
					}
					else
					{
						// If the chat window is not open, only resync every n seconds, to await
						// acceptance notification.
						if( DE.serverNow.Subtract( lastReceivedTime ).TotalSeconds > 20.0 )
						{
							RequestMessages();
						}
					}
				}
			}		
		}
	}
	
	private void RequestMessages()
	{
		DEServerRequest sreq = new DEServerRequest();
		string theAction;
		if( !_isPublic )
		{
			theAction = "get_group_messages";
		}
		else
		{
			theAction = "get_public_messages";
		}
		sreq.SetString( "action", theAction );
		sreq.SetLong( "lastId", lastReceivedId );
		sreq.SetResponseCallback(new DEServerRequest.ServerResponseCallback(ReceiveMessages));
		Game.serverConnection.Enqueue( sreq );
		waiting = true;
	}
	
	public void SendTextMessage( string playerName, string message )
	{	
		if( message == null || message.Length == 0 )
			return;
			
		// Remove any swear words

		message = DEVulgarityFilter.Filter( message );
		
		DEGameState gameState = Game.lastKnownHomeTown;

		DEChatMessage m = DEChatMessage.Create(
			playerName,
			message,
			null,
			gameState.worldId,
			gameState.groupId,
			gameState.groupName,
			DE.serverNow,
			DEChatMessage.ChatMessageType.Text,
			gameState.groupStatus,
			gameState.shieldExpiresOn,
			gameState.ComputePower() );
		
		SendMessage( m );
	}
	
	public void SendMessage( DEChatMessage m )
	{
		DEServerRequest sreq = new DEServerRequest();
		if( _isPublic )
		{
			sreq.SetString( "action", "post_public_message" );
		}
		else
		{
			sreq.SetString( "action", "post_group_message" );
		}

		sreq.SetData( "message", m.ToData() );
		Game.serverConnection.Enqueue( sreq );
		
		// Add to the local collection of messages too
		m.id = localMessageId--;
		allMessages.Add( m );
	}
	
	public void MutePlayer( int playerId )
	{
		PlayerPrefs.SetString( MutedPlayerPrefsKey( playerId ), DateTime.Now.AddDays( 5 ).ToString() );
	}

	public bool IsMuted( int playerId )
	{
		string muteUserString = PlayerPrefs.GetString( MutedPlayerPrefsKey( playerId ), null );
        DateTime muteUserEnds;
		if( muteUserString != null && DateTime.TryParse( muteUserString, out muteUserEnds ) )
		{	
            if (DateTime.Now < muteUserEnds)
			{
				return true;
			}
            PlayerPrefs.DeleteKey( MutedPlayerPrefsKey( playerId ) );
		}
		return false;
	}
}
