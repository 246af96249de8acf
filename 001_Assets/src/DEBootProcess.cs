using System;
using UnityEngine;
using Priralin;
using ChartboostSDK;

public class DEBootProcess
{
	private bool loadedTextSpreadsheets 	= false;
	private bool initialisedInAppPurchases	= false;
	public bool isPlayersFirstSession		= false;
	private bool serverStatusPassed			= false;
	
	DEServerConnection serverConnection;
	public DEBootProcess( DEServerConnection serverConnection )
	{
		this.serverConnection = serverConnection;
	}	
	
	public void Start()
	{
		ChartboostSDK.CBExternal.init();	
		
		DERemoteSpreadsheets.Reset();
		
		RegisterAtlases();
		
		serverStatusPassed = false;
		
		serverConnection.Reset();
		
		CheckPlayerIdAndKey();		
		RequestServerStatus();
		RequestTimeFromServer();
		
		serverConnection.Start();
		
		loadedTextSpreadsheets = false;
		
		// Initialise the social platform at this point too. This will make sure that by the time
		// we are done, we will be authenticated
		DESocialPlatform.Init();
	}
	
	static bool atlasesRegistered = false;
	public static void RegisterAtlases()
	{
		
		if( !atlasesRegistered )
		{
			DEDebug.Log( "Registering atlases" );
		
			for( int i = 0; Game.configFileContents.ContainsKey( "register_atlas_" + i ) == true; ++i )
			{
				UISystem.RegisterAtlas( Game.configFileContents.GetString( "register_atlas_" + i ) );
			}
			atlasesRegistered = true;
		}
	}
	
	// Ensure we have a playerID and ServerKey including request some from the server if not	
	void CheckPlayerIdAndKey()
	{
		int homeTownID = GetGameStateId();
		string playerKey = GetPlayerKey();
		
		// If we have no homeTownID and no playerKey, proceed to download them from the server	
		if( homeTownID == -1 )
		{
			if( playerKey == null || playerKey.Length == 0 )
			{
				RequestNewPlayerIdAndKey();
			}
		}
	}
	
	void RequestNewPlayerIdAndKey()
	{
		// New player, we need to send a new_game
		DEServerRequest req = new DEServerRequest();
		req.SetString( "action", "new_game" );
		req.SetString( "deviceId", GetDeviceIdentifier() );
		req.SetString( "deviceModel", SystemInfo.deviceModel );
		req.SetString( "IDFA", Game.GetIDFA() );
		req.SetString( "platform", Application.platform.ToString() ); // Save us trying to parse user agent string
		
		req.SetResponseCallback( delegate( DEObjectData data ) {
			if( data != null && data.ContainsKey( "playerKey" ) && data.ContainsKey( "worldId" ) )
			{
				SetGameStateId( data.GetInt( "worldId" ) );
				SetPlayerKey( data.GetString( "playerKey" ) );
				
				//Log whether or not the Players first session
				isPlayersFirstSession = data.GetBool("isPlayersFirstSession",false);
			}
			else
			{
				DEDebug.LogError( "Invalid response from server!" );
			}
			
		}); // end req.SetResponseCallback
				
		serverConnection.Enqueue( req );
	}
	
	public void RequestTimeFromServer()
	{
		DEServerRequest getServerTime = new DEServerRequest();
		getServerTime.SetString( "action", "timecheck" );
		getServerTime.SetString( "deviceId", GetDeviceIdentifier() );
		getServerTime.SetString( "deviceModel", SystemInfo.deviceModel );
		getServerTime.SetString( "IDFA", Game.GetIDFA() );
		getServerTime.SetString( "platform", Application.platform.ToString() ); // Save us trying to parse user agent string
		
		getServerTime.SetResponseCallback( delegate( DEObjectData response ) {
			
			if( response.ContainsKey( "serverDateTime" ) )
			{
				ServerTime.InitServerDateTime( response.GetDate( "serverDateTime" ) );
			}
			else
			{
				DEDebug.LogError( "Response doesn't contain servers time." );
			}
			
			if( response.ContainsKey( "currentTournamentEndDate" ) )
			{
				UIHandler_TournamentCountdown.endingTime = response.GetDate( "currentTournamentEndDate" );
			}
			
			// Get and initialise our game settings
			bool bUnableToInitialiseGameSettings = true;
			if( response.ContainsKey( "gameSettings_new" ) )
			{
				DEObjectData gameSettingsData = response.GetData( "gameSettings_new" );
				if( gameSettingsData != null )
				{
					DEGameSettings gameSettings = DEGameSettings.FromData( gameSettingsData );
					if( gameSettings != null ) // Can this actually happen?
					{
						DE.InitSettings( gameSettings );
						bUnableToInitialiseGameSettings = false;
					}
				}
			}
			
			if( bUnableToInitialiseGameSettings )
			{
				DEDebug.LogError( "Unable to initialise game settings!" );
			}
			
		}); // end getServerTime.SetResponseCallback
		
		serverConnection.Enqueue( getServerTime );
	}
	
	protected bool showDialogs = true;
	void RequestServerStatus()
	{
		DEServerRequest req = new DEServerRequest();
		req.SetString( "action", "server_status" );
		req.SetResponseCallback( delegate( DEObjectData response ) {
			
			if( response.GetBool( "maintenance" ) )
			{ 
				if( showDialogs )
				{
					PopupWindows.DisplayConfirmPopUp(
						UIText.Get( "server_maintenance_t" ),
						UIText.Get( "server_maintenance_d" ),
						delegate{ GameScreen_Boot.GoTo(); },
						60,
						60,
						"okay_exclamation",
						delegate{ GameScreen_Boot.GoTo(); }
						);
				}
				else
				{
					DEDebug.LogWarning( "Server maintenance" );
				}
			}
			else
			{
				string response_version = response.GetString( "version" );
				
		#if UNITY_ANDROID
				if( Game.isAmazonStoreVersion )
				{
					response_version = response.GetString( "version_amazon" );
				}
		#endif
		
				if( CurrentBundleVersion.version != response_version )
				{
					// Then this is a new version, we need to direct the player to the appropriate store
					if( showDialogs )
					{
						System.Action openStore = delegate {
							string storeAddress = "url_android";
							if( Game.isAmazonStoreVersion )
							{
								storeAddress = "url_amazon";
							}
							
							string url = response.GetString( storeAddress );
							Application.OpenURL( url );
							GameScreen_Boot.GoTo();
						};
						
						PopupWindows.DisplayConfirmPopUp(
							UIText.Get( "new_version_t" ),
							UIText.Get( "new_version_d", Game.gameName ),
							delegate{ openStore(); },
							60,
							60,
							"okay_exclamation",
							delegate{ openStore(); }
							);
					}
					else
					{
						DEDebug.LogWarning( "An update is available!" );
					}
				}
				else
				{
					serverStatusPassed = true;
					DERemoteSpreadsheets.Init( response );
				}
			}
		}); // end req.SetResponseCallback();
				
		serverConnection.Enqueue( req );
	}
	
	public bool isBootComplete
	{
		get
		{
			// If an error happened with the online DB...
			if( DERemoteSpreadsheets.initialisationError )
			{
				if( ( Game.uiDrawCall.FindControl<Priralin.UIControl_Container>( "popUpWindow", true ) == null ) ) // if not already online DB error dsiplaying....
				{
					PopupWindows.DisplayConfirmPopUp(
						UIText.Get( "error" ),
						UIText.Get( "error_updating_game_data" ),
						delegate{ GameScreen_Boot.GoTo(); },
						60,
						60,
						"okay_exclamation",
						delegate{ GameScreen_Boot.GoTo(); }
						);
				}
				return false;
			}
		
			int homeTownID = GetGameStateId();
			string playerKey = GetPlayerKey();
		
			bool ret = ( !DERemoteSpreadsheets.initialisationError &&
							homeTownID != -1 &&
							playerKey != null &&
							DESocialPlatform.IsAuthenticationComplete() &&
							InitialiseAnalytics() &&
							ServerTime.hasTime &&
							serverStatusPassed &&
							DERemoteSpreadsheets.UpdateInitialise() &&
							LoadTextSpreadsheets() &&
							InitialiseInAppPurchases() // Note!! This needs to be down at the end because it yields
					);
		
			if( ret )
				return true;
		
			return false;
		}
	}
	
	static bool analyticsInitialised;
	
	public bool InitialiseAnalytics()
	{
		if( !analyticsInitialised )
		{
			Analytics.Init( Game.configFileContents );
			analyticsInitialised = true;
		}
		
		return true;
	}
	
	public float PercentageComplete( out string percentageString )
	{
		float sum = 0;
		int homeTownID = GetGameStateId();
		string playerKey = GetPlayerKey();
		percentageString = string.Empty;
		
		// Load our server-hosted spreadsheets
		if( DERemoteSpreadsheets.UpdateInitialise() )
		{
			sum++; percentageString += "A";
		}
		
		if( homeTownID != -1 )
		{
			sum++; percentageString += "B";
		}
		
		if( playerKey != null )
		{
			sum++; percentageString += "C";
		}
		
		if( DESocialPlatform.IsAuthenticationComplete() )
		{
			sum++; percentageString += "D";
		}
		
		if( analyticsInitialised )
		{
			sum++; percentageString += "E";
		}
		
		if( ServerTime.hasTime )
		{
			sum++; percentageString += "F";
		}
		
		if( serverStatusPassed )
		{
			sum++; percentageString += "G";
		}
	
		if( loadedTextSpreadsheets )
		{
			sum++; percentageString += "H";
		}
		
		if( initialisedInAppPurchases )
		{
			sum++; percentageString += "I";
		}
		
		// This will add a 1 to the end of the string if the db errors, indicator to swap to offline text
		if( DERemoteSpreadsheets.initialisationError )
		{
			percentageString += "1";
		}

		return sum / 9.0f;
	}
	
	// Methods for overrides
	protected virtual string GetDeviceIdentifier() { return Game.GetDeviceIdentifier(); }
	protected virtual void SetGameStateId( int gameStateId ) { PlayerPrefs.SetInt( "HomeTownID", gameStateId ); }
	protected virtual void SetPlayerKey( string playerKey ) { PlayerPrefs.SetString("playerKey", playerKey ); }
	protected virtual string GetPlayerKey() { return PlayerPrefs.GetString( "playerKey", null ); }
	protected virtual int GetGameStateId() { return PlayerPrefs.GetInt( "HomeTownID", -1 ); }
	
	//
	// Loads the various text spreadsheets necessary to run the game
	//
	bool LoadTextSpreadsheets()
	{
		DENewsItemList.Reset();
		
		if( !loadedTextSpreadsheets )
		{
			SpreadsheetCache.Reset();

			///////////////////////////////////////////////////
			
			UIText.Init( SpreadsheetCache.GetByName("Text_GameText"), DELanguageSetting.CurrentLanguageId );
			UIText.LoadAdditionalText( SpreadsheetCache.GetByName("Text_Objectives") );
			DEVulgarityFilter.Load();

			loadedTextSpreadsheets = true;
		}
		
		return true;
	}
	
	bool InitialiseInAppPurchases()
	{
		if( !initialisedInAppPurchases )
		{
			GameInAppPurchaseManager.Init();
			initialisedInAppPurchases = true;
		}
		return true;
	}
}
