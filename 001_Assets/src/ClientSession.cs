using UnityEngine;

/// <summary>
/// Deals with all communication with the server. This class manages obtaining a session and secure,
/// encrypted communications.
/// </summary>
public class ClientSession
{
	public delegate void DoErrorDelegate( string title, string message );
	
	DoErrorDelegate doErrorDelegate;
	
	/////////////////////////
	// Private Variables ////
	/////////////////////////
	DEObjectData		responseData;
	int					updateCount				= 0;
	bool				hasLocalRSA				= false;
	System.Security.Cryptography.RSAParameters		localRSA;
	DEObjectData		remoteRSA				= null;
	RC4					localRC4				= null;
	RC4					remoteRC4				= null;
	string				sessionId				= null;
	bool				secureConnectionEstablished	= false;
	bool				started					= false;
	string				serverAddress			= null;
	MWWW				currentRequest			= null;
	
	// Used for timing out requests
	DEObjectData		currentRequestData		= null;
	System.DateTime		currentRequestTime		= System.DateTime.MinValue;
	
	// Bytes received thus far
	int					_bytesReceived			= 0;
	
	// Bytes sent thus far
	int					_bytesSent				= 0;
	
	// Constructor
	public ClientSession( DoErrorDelegate doErrorDelegate )
	{
		this.doErrorDelegate = doErrorDelegate;
	}
	
	// Total bytes downloaded so far (not reset per request)
	public int bytesReceived { get { return _bytesReceived; } }
	
	// Total bytes uploaded so far (not reset per request)
	public int bytesSent { get { return _bytesSent; } }
		
	public void Reset()
	{
		responseData			= null;
		updateCount				= 0;
		remoteRSA				= null;
		localRC4				= null;
		remoteRC4				= null;
		sessionId				= null;
		secureConnectionEstablished		= false;
		serverAddress			= null;
		hasLocalRSA				= false;
		started					= false;
		currentRequest			= null;
		currentRequestData		= null;
		currentRequestTime		= System.DateTime.MinValue;
	}
	
	// Called by DEServerConnection as it wants to start this (and control when it is started)
	public void Start()
	{
		started = true;
	}
	
	public bool Request( DEObjectData requestData )
	{
		if( !SessionEstablished() )
		{
			DEDebug.LogError( "Session not established. Cannot request!" );
			return false;
		}
		
		if( currentRequest != null )
		{
			DEDebug.LogError( "Cannot make a request while there is one in progress!" );
			return false;
		}
		
		// Construct an object that contains session ID and encrypted request data
		DEObjectData requestMessage = new DEObjectData();
		DEObjectData encryptedRequestData = localRC4.EncodeWithChecksum( requestData );
		requestMessage.SetString( DE.sessionIdIdentifier, sessionId );
		requestMessage.SetData( "E", encryptedRequestData );
		
		this.currentRequestData = requestMessage;
		IssueCurrentRequestData();
		
		// A request has been successfully enqueued...
		return true;
	}
	
	private void IssueCurrentRequestData()
	{
		currentRequest = CreateWWW( currentRequestData );
		currentRequestTime = System.DateTime.Now;
	}
	
	public bool ResponseReceived()
	{
		return( responseData != null );
	}
	
	//
	// This should be used to read the response received from the host. This method will return the
	// received response data and clear it from this object.
	//
	public DEObjectData ConsumeResponseData()
	{
		return ConsumeResponseData( true );
	}
	
	//
	// This should be used to read the response received from the host. This method will return the
	// received response data and clear it from this object.
	//
	public DEObjectData ConsumeResponseData( bool decode )
	{
		DEObjectData responseData = this.responseData;
		
		// We don't have any response data, so no previous requests have been answered
		if( responseData == null )
			return null;
			
		if( decode )
		{
			// Decrypt our data and get the checksum as well
			string digest;
			responseData = remoteRC4.DecodeWithChecksum( responseData, out digest );
		}
			
		// At this point, if this data really is for us, we should remove it from this object
		// as after it is returned, no more responses will be provided.
		this.responseData = null;
		
		if( responseData == null )
		{
			DEDebug.LogError( "null data returned" );
			DoError( Priralin.UIText.Get("info"), Priralin.UIText.Get("sorry_an_error_happened") );
			Analytics.LogEvent( "error", "nullDataReturned", "nullDataReturned", 1 );
		}
			
		return responseData;
	}
	
	//
	// Returns if this session is fully prepared to send and receive encrypted, secure communications.
	//
	public bool IsReady()
	{
		return( currentRequest == null && responseData == null && SessionEstablished() );
	}
		
	//
	// Must be called often by the object managing this object to ensure the session is established,
	// and any previously issued requests are handled correctly.
	//
	public void Update()
	{
		if( !started )
			return;
				
		if( !ServerAddressObtained() )
		{
			Update_ObtainServerAddress();
		}
		else if( !SessionEstablished() )
		{
			Update_AcquireSession();
		}
		else
		{
			Update_SessionEstablished();
		}
	}
	
	//
	// Used by DEServerConnection to determine when to take a screenshot of the loading progress
	//
	public bool ServerAddressObtained()
	{
		return serverAddress != null;
	}
		
	//////////////////////////
	// Public Properties /////
	//////////////////////////
	public bool SessionEstablished()
	{
		// Do not change how this works!
		return secureConnectionEstablished;
	}
		
	void ObtainLocalRSAKeypair( out DEObjectData publicRSA, out System.Security.Cryptography.RSAParameters localRSA )
	{
		// This RSA calculation can be slow on some devices, perform it less often.
		int counter = PlayerPrefs.GetInt( "__RSAGenerationCounter", 0 );
		PlayerPrefs.SetInt( "__RSAGenerationCounter", ( ++counter ) % 20 );
		
		if( counter == 1 || !PlayerPrefs.HasKey( "__localRSA" ) )
		{
			RSA.GenerateKeyPair( 1024, out publicRSA, out localRSA );
			DEObjectData localRSASerlialized = RSA.CreatePrivateKeyData( localRSA );
			PlayerPrefs.SetString( "__localRSA", localRSASerlialized.ToString() );
		}
		else
		{
			DEObjectData localRSASerlialized = DEObjectData.FromString( PlayerPrefs.GetString( "__localRSA" ) );
			localRSA = RSA.Restore( localRSASerlialized );
			publicRSA = RSA.CreatePublicKeyData( localRSA );
		}
	}
	
	private string GetDeviceGuid()
	{
		if( !PlayerPrefs.HasKey( "gcDeviceGuid" ) )
			PlayerPrefs.SetString( "gcDeviceGuid", System.Guid.NewGuid().ToString() );
		
		return PlayerPrefs.GetString( "gcDeviceGuid" );
	}
		
	void Update_ObtainServerAddress()
	{
		updateCount++;
		
		if( updateCount >= 10 && currentRequest == null )
		{
			string gameURL = GetGameURL();
			gameURL += "&lb_cmd=get&deviceGuid=" + GetDeviceGuid() + "&platform=" + Application.platform.ToString() + "&mapVersion=24";
			currentRequest = new MWWW( gameURL );
		}
			
		if( currentRequest != null && currentRequest.isDone )
		{
			if( currentRequest.error != null )
			{
				DoError( Priralin.UIText.Get("error"), Priralin.UIText.Get("unable_to_reach_server") );
			}
			else
			{
				serverAddress = currentRequest.text;
				DEDebug.Log( "Obtained server address: " + serverAddress );
			}
		}
	}
	
	void Update_AcquireSession()
	{
		updateCount++;
		
		if( updateCount >= 10 && !hasLocalRSA )
		{
			DEObjectData publicRSA = null;
			ObtainLocalRSAKeypair( out publicRSA, out localRSA );
			if( publicRSA == null )
			{
				DEDebug.LogError( "Unable to generate RSA keys" );
				return;
			}
			hasLocalRSA = true;
			
			DEObjectData requestData = new DEObjectData();
			requestData.SetData( DE.newSessionIdentifier, publicRSA );
			currentRequest = CreateWWW( requestData );
		}
		
		// After we have sent our most recent RSA, we should be given back an encrypted packet that contains
		// the RC4 secret we should begin using to communicate with this server.
		if( hasLocalRSA && localRC4 == null )
		{
			DEObjectData data = ConsumeResponseData( false );
			if( data != null )
			{
				DEObjectData decryptedData = RSA.DecryptFromTransferrableData( data, localRSA );
				string rc4Secret = decryptedData.GetString( "rc4Secret" );
				remoteRC4 = new RC4( rc4Secret );
				sessionId = decryptedData.GetString( "sessionId" );
				remoteRSA = decryptedData.GetData( "publicRSA" );
				
				// If one of these values is bad, we can't/shouldn't continue to use this server
				if( rc4Secret == null || rc4Secret.Length < 10 ||
						sessionId == null || sessionId.Length < 10 ||
						remoteRSA == null || remoteRSA.ToBytes().Length < 10 )
				{
					DoError( Priralin.UIText.Get("error"), Priralin.UIText.Get("unable_to_establish_secure_connection") );
				}
				else
				{
					string localRC4Secret = RC4.CreateSecret( 204 ); // Because why not.
					localRC4 = new RC4( localRC4Secret );
				
					DEObjectData plainTextData = new DEObjectData();
					plainTextData.SetString( "rc4Secret", localRC4Secret );
					DEObjectData encryptedTransferrableData = RSA.EncryptToTransferrableData( plainTextData, remoteRSA );
					
					DEObjectData requestMessage = new DEObjectData();
					requestMessage.SetString( DE.sessionIdIdentifier, sessionId );
					requestMessage.SetData( "____CR-4", encryptedTransferrableData );
					currentRequest = CreateWWW( requestMessage );
				}
			}
		}
		
		if( localRC4 != null )
		{
			DEObjectData data = ConsumeResponseData( false );
			if( data != null )
			{
				// Ensure we obtained the correct response here...
				string responseType = data.GetString( "status" );
				if( responseType == "ok" )
				{
					DEDebug.Log( "Secure connection established." );
					secureConnectionEstablished = true;
					return;
				}
			}
		}
		
		Update_SessionEstablished();
	}
		
	void Update_SessionEstablished()
	{
		if( currentRequest != null )
		{
			if( currentRequest.isDone )
			{
				if( currentRequest.error == null )
				{
					_bytesReceived += currentRequest.bytesDownloaded;
					if( currentRequest.bytes != null && currentRequest.bytes.Length > 0 )
					{
					    responseData = DEObjectData.FromBytes( currentRequest.bytes );
					}
					currentRequest = null;
				
					if( responseData == null )
					{
						DEDebug.LogError( "Unable to parse received data" );
						doErrorDelegate( "Error", "Unable to parse received data" );
						return;
					}

				}
				else
				{
					DEDebug.LogError( "ClientSession - error: " + currentRequest.error );
					if( currentRequest.error.IndexOf( "Could not resolve host" ) >= 0 )
					{
						DoError( Priralin.UIText.Get("error"), Priralin.UIText.Get("unable_to_reach_server") );
						Analytics.LogEvent( "error", "unableToReachServer", "unableToReachServer", 1 );
					}
					else
					{
						DoError( Priralin.UIText.Get("info"), Priralin.UIText.Get("sorry_an_error_happened") );
						Analytics.LogEvent( "error", "connectionError", "connectionError", 1 );
					}
					
					currentRequest = null;
					return;
				}
			}
			else
			{
				// The request we are waiting on is taking too long, re-issue it to try again....
				if( currentRequestData != null )
				{
					const int maxSecondsForRequest = 60;
					var currentRequestElapsedSeconds = System.DateTime.Now.Subtract( currentRequestTime ).TotalSeconds;
					if( currentRequestElapsedSeconds > maxSecondsForRequest )
					{
						DEDebug.LogError( "Timeout happened. Trying sending last request again." );
						IssueCurrentRequestData();
					}
				}
			}
		}
	}
	
	void DoError( string title, string message )
	{
		Reset(); // Calls in here are so spread out, make sure this is called fully each time
		doErrorDelegate( title, message );
		
		if( Game.serverConnection != null )
		{
			Game.serverConnection.enabled = false;
		}
	}
	
	string GetGameURL()
	{
		// We need to construct our URL from various components
		string url = null;
		if( serverAddress == null )
		{
			string serverPrefix = PlayerPrefs.GetString( "server_prefix", Game.configFileContents.GetString("default_server_prefix") );
			url = Game.configFileContents.GetString( serverPrefix + "_server_url" ); 
			if( url == null )
			{
				DEDebug.LogError( "Invalid server_url in config file?" );
				return null;
			}
		}
		else
		{
			// Otherwise, we have alreadt obtained the server's address from lbcheck
			url = ( "http://" + serverAddress );
		}
		
		///////////////////////
		
		url += "/game.aspx?r=";
		url += Random.value; // I suppose this is to get around the browser cache?
		
		///////////////////////
		
		return url;
	}
	
	MWWW CreateWWW( DEObjectData request )
	{
		string url = GetGameURL();
		
		byte[] requestBytes = request.ToBytes();
		var www = new MWWW( url, requestBytes );
		_bytesSent += requestBytes.Length;
		return www;
	}
	
	string URLEncode( string url )
	{
		return url.Replace( "+", "%2B" ); // This is the major case, yeah?
	}
}
