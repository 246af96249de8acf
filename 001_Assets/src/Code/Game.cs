using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using Priralin;

// Class which does responsibilities expected from singleton within the Client game code
public class Game : MonoBehaviour {
	private static UI uiRoot;
	private static UIControl_DrawCall _uiDrawCall;
	private static DEGameState _lastKnownHomeTown;

	public bool testNewsWindow;
	public bool uiUpdateEnabled = true;
	public bool gameUpdateEnabled = true;
	public bool lateUpdateEnabled = true;

	private static DEServerConnection _serverConnection;
	private static ConfigFileContents _configFileContents;

	private static bool _releaseBuild = true;

	private static GameScreenId _currentScreenId = GameScreenId.INVALID;
	private static GameScreen _currentScreen = null;
	private static Dictionary<GameScreenId, GameScreen> gameScreens = new Dictionary<GameScreenId, GameScreen>();

	public static bool authenticatedWithSocialPlatform = false;

	private static bool isAmazonStoreVersion_initted = false;
	private static bool _isAmazonStoreVersion = false;

	// static accesor functions

	public static bool releaseBuild {
		get { return _releaseBuild; }
	}

	public static UIControl_DrawCall uiDrawCall {
		get { return _uiDrawCall; }
	}

	public static GameScreen currentScreen {
		get { return _currentScreen; }
	}

	public static GameScreenId currentScreenId {
		get { return _currentScreenId; }
	}

	public static string gameName {
		get { return UIText.Get("game_name"); }
	}

	public static DEGameState lastKnownHomeTown {
		get { return _lastKnownHomeTown; }
	}

	public static bool isAmazonStoreVersion {
		get {
			if (isAmazonStoreVersion_initted)
				return _isAmazonStoreVersion;

			// presence of resource file in Resources/Config dir means generate Amazon store version
			_isAmazonStoreVersion = (Resources.Load("Config/AmazonStoreVersion") != null);
			isAmazonStoreVersion_initted = true;
			return isAmazonStoreVersion;
		}
	}

	public static bool offlineMode	{ // used to bypass all login & server update systems & show the game locally
		set {
			PlayerPrefs.SetInt( "gameOfflineMode", (value) ? 1 : 0);
		}
		get {
			return PlayerPrefs.GetInt("gameOfflineMode", 0) == 1;
		}
	}

	public static DEServerConnection serverConnection {
		get { return _serverConnection; }
	}
	
	public static ConfigFileContents configFileContents {
		get {
			if (_configFileContents != null) {
				return _configFileContents;
			}

		   _configFileContents = ConfigFileParser.ParseTextResource("Config/Config", null);
			return _configFileContents;
		}
	}

	[DllImport ("__Internal", EntryPoint="__GetIFA")]
	static extern string __GetIFA();

	void GameCircleServiceNotReadyHandler() {
		Debug.Log("Service is not ready");
	}

	void GameCircleServiceReadyHandler(string s) {
		Debug.Log("Service is ready: " + s);
	}
	
	void Start () {
		DEDebug.Log("isAmazonStoreVersion=" + isAmazonStoreVersion);

		if (isAmazonStoreVersion) {
			DEDebug.Log("Adding GameCircleManager GameObject");
			Instantiate(Resources.Load("Other/AmazonGameCircleManager"));
			
			AGSClient.ServiceReadyEvent += GameCircleServiceNotReadyHandler;  // not ready method is correct!
			AGSClient.ServiceNotReadyEvent += GameCircleServiceReadyHandler;  // ready method is correct!
			
			AGSClient.Init(true, true, false);
		}

		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

		// Callback to be triggered when server/client session encounters an error out of our direct control.
		// Would normally be a network or server error.
		ClientSession.DoErrorDelegate doError = delegate (string title, string message){
			PopupWindows.CloseAllPopUpWindows();
			PopupWindows.DisplayConfirmPopUpWithTwoOptions(title, message, GameScreen_Boot.GoTo, 60, 60, "retry", "exit",
				delegate {
					DEDebug.Log("Quitting App");
					#if !UNITY_WEBPLAYER
						Application.Quit();
					#endif
				}
				, false, false);
		};
		ClientSession clientSession = new ClientSession(doError);

		if (PlayerPrefs.GetInt("DE.RecordStressTest") == 1) {
			_serverConnection = new DEServerConnectionRecorder(clientSession);
		} else {
			_serverConnection = new DEServerConnection(clientSession);
		}

		Screen.sleepTimeout = SleepTimeout.NeverSleep;


		// setup system params
		Application.targetFrameRate = 60;
		useGUILayout = false;

		// read config file contents

		BuildVersionChecker.Init(configFileContents);
		FBManager.Init();

		// Inits Spreadsheet system to enable meta data to be loaded into the client
		Middleware.InitSpreadsheetSystem();
		Spreadsheet.loadStringFromResource = DERemoteSpreadsheets.LoadStringFromResource;
		// passes function to enable animation compositor build pass
		SpriteAnimPlayer.playAudioClipFunc = new SpriteAnimPlayer.PlayAudioClipCallback(AudioManager.Play);
		DEFrameworkBindings.Init();

		// initialise our own bindings which interface UI system callbacks with our own data structures
		InitUISystem();
		DEClientBindings.Init();

		// creates unity GameObjects and game control systems ready for destination screens
		InitAndAddScreen( GameScreenId.Boot, new GameScreen_Boot());
		InitAndAddScreen(GameScreenId.Load, new GameScreen_Load());
		InitAndAddScreen(GameScreenId.Town_Home, new GameScreen_Town_Home());
		InitAndAddScreen(GameScreenId.Town_Visit, new GameScreen_Town_Visit());
		InitAndAddScreen(GameScreenId.Town_Battle, new GameScreen_Town_Battle_Attack());
		InitAndAddScreen(GameScreenId.Town_BattleReplay, new GameScreen_Town_Battle_Replay());
		InitAndAddScreen(GameScreenId.Town_BattleSinglePlayer, new GameScreen_Town_Battle_Attack_SinglePlayer());
		InitAndAddScreen(GameScreenId.Town_Intro, new GameScreen_Town_Battle_Attack_Intro());
		InitAndAddScreen(GameScreenId.CityPlannerSelector, new GameScreen_CityPlannerSelector());
		InitAndAddScreen(GameScreenId.Town_CityPlanner, new GameScreen_Town_CityPlanner());
		
		AudioManager.Init("Audio/AudioConfig");

		// transfer to boot screen - which reads all the meta data in from the server (spreadsheets) and
		// restores any save game data from device
		if (offlineMode)
		{
			ServerTime.InitServerDateTime( DateTime.Now);
			DE.InitSettings(DEGameSettings.FromData(new DEObjectData()));
			Analytics.Init(configFileContents);
			UIText.LoadAdditionalText(SpreadsheetCache.GetByName("Text_Objectives"));
			GameInAppPurchaseManager.Init();
			DEMessageClient.Reset();
			DEChatClientManager.Reset();
			DEBootProcess.RegisterAtlases();
			GameScreen_Town_Home.GoTo();
		}
		else if (testNewsWindow)
		{
			PopupWindow_News.enableNewsTabNextTime = true;
			PopupWindow_News.Display();
		}
		else
		{
			GameScreen_Boot.GoTo();
		}

		DEQualitySettings.AutoSetup();
	}

	public static void InitAndAddScreen( GameScreenId id, GameScreen s)
	{
		if (s != null) {
			s.Init();
			gameScreens.Add( id, s);
		}
	}
	
	void InitUISystem()
	{
		// setup language settings
		DELanguageSetting.InitDefaultLanguage();

		// initialise text & layout meta data from config file
		UIText.Init(SpreadsheetCache.GetByName("Text_GameText"), DELanguageSetting.CurrentLanguageId);

		// setup priralin render/ui layer zsorting extra mappings
		// this function is used during UI control creations in the ClientControlForUI.cs binding script
		UIControlInfo.zOffsetFunc = new UIControlInfo.ZOffsetFunc(RenderZOffsets.ZOffsetFunc);

		// read UI configuration files (/UIConfig/*.js)
		ReadUIConfigFiles();

		// setup UI node heirarchy
		// these parent controls dont actually require any display/rendering capabilities
		uiRoot = new UI(); {
			
			_uiDrawCall = UISystem.CreateControl<UIControl_DrawCall>("ui0DrawCall");  uiRoot.Add(_uiDrawCall);
		}

		// ensures any UI elements get set to the expected render layer
		_uiDrawCall.GetGameObject().layer = 5;

		// sets callback in cases where the currently running process wants to keep track of the dynamically loaded resource
		// sprite atlases which get dynamically swapped into the sprites within the UI controls
		UISystem.atlasChangedCallback = new UISystem.AtlasChangedCallback(AtlasChanged);
	}

	public static int uiCurrentInteractionPriority { 
		get {
		  return uiRoot.currentInteractionPriority;
		}
	}

	void ReadUIConfigFiles()
	{
		// NOTE: order in which we add config files is important.
		// Each configuration file can specify below it any of the controls it needs their alt states from, but cannot state
		// beyond that point. This is because the registration process is all single pass.
		// Example: container group MainUI starts with controls declared in UIDefs, then appends MainUI names to these controls
		// hence the requirement for UIDefs.xml to go in first
		// MapUI requires the refernce to MainUI (which also includes UIDefs by its authoring) and so must be loaded third

		UISystem.RegisterConfig("UI/UIDefs");
		UISystem.RegisterConfig("UI/MainUI");
		UISystem.RegisterConfig("UI/MapUI");
		UISystem.RegisterConfig("UI/GCUIDefs");  // GCUIDefs has to go in after UIDefs, due to alt state of control name sharing.
		UISystem.RegisterConfig("UI/HUDUI");
	}

	public static void SetLastKnownHomeTown( DEGameState t) {
		_lastKnownHomeTown = t;
	}
			
	// Takes a away the current screen, and attempts to take the user to the selected screen
	public static bool ActivateScreen(GameScreenId id)
	{
		// ensures the target screen exists
		GameScreen targetScreen = null;

		if (gameScreens.ContainsKey(id))
			targetScreen = gameScreens[id];

		if (targetScreen == null) {
			Debug.LogError("Invalid screen: " + id);
			return false;
		}

		// ensures the previous screen is shutdown
		if (_currentScreen != null) {
			_currentScreen.OnDeactivate();
		}

		// markes the screen as being made ready to take over
		_currentScreen = targetScreen;
		_currentScreenId = id;

		_currentScreen.OnActivate();
		return true;
	}

	void OnApplicationFocus(bool gained)
	{
		if (currentScreen != null) {
			currentScreen.OnApplicationFocus(gained);
		}
	}

	void OnApplicationPause(bool pause)
	{
		if (currentScreen != null) {
			currentScreen.OnApplicationPause(pause);
		}
		if (pause && serverConnection != null && serverConnection.SessionEstablished()) {
			serverConnection.ForceFlushConnection();
		}
		GameInAppPurchaseManager.OnApplicationPause(pause);
	}

	// Main Unity update loop
	void Update () {
		Profiler.StartSection("Update");

		// updates UI systems first: the screen's map input reads what the UI took this frame (UIHandler_AnyInteraction.check)
		if (uiUpdateEnabled) {
			Profiler.StartSection("uiRoot.Update()");

			UIHandler_AnyInteraction.ResetState();
			uiRoot.Update();

			Profiler.EndSection();
		}

		if (gameUpdateEnabled) {
			// updates the currently active game screen
			if (currentScreen != null) {
				Profiler.StartSection("currentScreen.Update()");

				currentScreen.Update();

				Profiler.EndSection();
			}
		}
		if (lateUpdateEnabled) {
			// LateUpdate() on game screen
			if (currentScreen != null) {
				Profiler.StartSection("currentScreen.LateUpdate()");

				currentScreen.LateUpdate ();

				Profiler.EndSection();
			}
		}

		// updates simple services
		ServerTime.Update();
		serverConnection.Update();



		Profiler.EndSection(); // for Update() function


		// update in-app purchase handler
		GameInAppPurchaseManager.Update();
		// update audio
		AudioManager.Update(Map.GetCameraWorldPos(), Map.zoomPercentage);
		// keeps track of how much of the map is still visible in case the city has been moved to the edge of the screen
		Map.KeepMapWithinView();
		// gets information from the server about what the 'latest' game version is
		BuildVersionChecker.Update();

		FPSCounter.Update();
	}
		


	void OnApplicationQuit()
	{
		if (currentScreen != null) {
			currentScreen.OnDeactivate();
		}
		if (serverConnection != null) {
			serverConnection.ForceFlushConnection();
			serverConnection.Finalise();
		}
		GameInAppPurchaseManager.Shutdown();

		// clear this callback to help clear any lingering references this class may have
		SpriteAnimPlayer.playAudioClipFunc = null;

		Analytics.Shutdown();
	}

	void OnGUI()
	{
		Profiler.StartSection("OnGUI");

		if (currentScreen != null) {
			currentScreen.OnGUI();
		}

		AudioManager.OnGuiDebug();

		// renders layer debugging
		if (PersistentData.GetInt("UI.InteractionPriority", 0) == 1)
			GUI.Label(new Rect(0,0,100,100), "Int Prrty=" + uiRoot.currentInteractionPriority);

		if (PlayerPrefs.GetInt("DebugRender.DataTransfer") == 1)
			GUI.Label(new Rect(Screen.width-100f, Screen.height-200f, 100, 100), "recv=" +
				serverConnection.GetClientSession().bytesReceived + "\nsent=" +
				serverConnection.GetClientSession().bytesSent);

		if (PlayerPrefs.GetInt("DebugRender.CameraInfo") == 1 && Map.mapRoot != null) {
			float zoom = Map.zoom;
			GUI.Label(new Rect(Screen.width-200, Screen.height-200, 200, 100), "focus=" + Map.GetCameraWorldPos() + "\nzoom=" +
				zoom + "\nzoomToTiles=" + Map.zoomToTiles);
			GUI.Button(new Rect(Screen.width/2-1, Screen.height/2-1,2,2), string.Empty);
		}

		if (PersistentData.GetInt("Priralin.FPSCounter", 0) == 1)
			FPSCounter.DrawFPS();

		Profiler.EndSection();
	}
	
	/// <summary>
	/// Returns a screen that is of type requested
	/// </summary>
	/// <returns>The screen.</returns>
	public static T GetScreen<T>() where T : GameScreen {
		foreach (var pair in gameScreens) {
			T screen = pair.Value as T;
			if (screen != null) {
				return screen;
			}
		}
		return null;
	}


	void AtlasChanged(string atlasPath) {
		TextureAtlasCache.Reset();
		SpriteAnimData.ResetCache();

		if (currentScreen != null) {
			currentScreen.AtlasChanged(atlasPath);
		}

		UISystem.RegisterAtlas("Atlases/UI0Atlas", "UI0Atlas");
		UISystem.RegisterAtlas("Atlases/UI1Atlas", "UI1Atlas");
	}

	public static bool UserBelongsToAGroup() {
		return lastKnownHomeTown.groupId >= 0;
	}

	public static string GetDeviceIdentifier()
	{
		string result;

		// Android uses the device unique identifier, other platforms the advertising identifier
		if (Application.platform == RuntimePlatform.Android) {
			result = SystemInfo.deviceUniqueIdentifier;
		} else {
			result = GetIDFA();
		}

		if (SystemInfo.deviceModel != null && SystemInfo.deviceModel.Length > 0)
			result = result + "_" + DEJenkinsHash.ComputeHash(SystemInfo.deviceModel).ToString("x");

		return result;
	}

	// NOTE:  Advertising Tracking ID only returned if user hasnt opted for advert privacy.

	public static string GetIDFA()
	{
		// on iOS grabs the native iOS advertising identifier from the device
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return __GetIFA();
		}
		// Android, except the Amazon store version
		if (!isAmazonStoreVersion && Application.platform == RuntimePlatform.Android)
		{
			string googleAdvertID = "";
			bool limitAdvertising = false;

			// obtaining android advertising identifier
			AndroidJavaClass jo = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject context = jo.GetStatic<AndroidJavaObject>("currentActivity");
			if (context != null) {
				AndroidJavaClass jc = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
				if (jc != null) {
					AndroidJavaObject id =  jc.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", context);
					if (id != null) {
						googleAdvertID =  id.Call<string>("getId").ToString();
						limitAdvertising = id.Call<bool>("isLimitAdTrackingEnabled");
					}
				}
			}
			DEDebug.LogError("Advertising ID=" + googleAdvertID + " limitAdvertising=" + limitAdvertising + " SystemInfo.deviceUniqueIdentifier=" + SystemInfo.deviceUniqueIdentifier);
			if (googleAdvertID != null && googleAdvertID.Length > 5)
				return googleAdvertID;
		}

		// default to unity base identifier function
		return SystemInfo.deviceUniqueIdentifier;
	}
}
