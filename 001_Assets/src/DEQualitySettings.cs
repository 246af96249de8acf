/*
 * Switches graphics quality features on and off: screen resolution, rendering the world into a
 * smaller texture, the water and decal scene objects, the UI camera's clear mode and the UI
 * quality level. Each feature is a bool property whose getter reads the current state back from
 * the scene or screen. The screen size at first use is captured once and serves as the reference
 * for reduced sizes. AutoSetup applies one of three presets stored in PlayerPrefs, or falls back
 * to a processor-count rule. Scene objects are found by path and cached in static fields.
 */
using UnityEngine;
using Priralin;

public static class DEQualitySettings {
	
	private static UnityEngine.Resolution _originalResolution;

	/// <summary>
	/// Runs before first use of the class. Later SetResolution calls don't change the captured
	/// size, so reducedScreenResolution can tell when the screen has been shrunk.
	/// </summary>
	static DEQualitySettings()
	{
		_originalResolution = new Resolution();
		_originalResolution.width = Screen.width;
		_originalResolution.height = Screen.height;
	}

	private static UnityEngine.Resolution originalResolution { get { return _originalResolution; } }

	public static Vector2 targetReducedScreenResolution {
		get { 
			var res = originalResolution;
			// A 768x1280 screen maps to 800x480 (480*800/480 = 800). Any other size is halved with
			// integer division, e.g. 1080x1920 gives 540x960.
			if( res.width == 768 && res.height == 1280 ){
				return new Vector2( 480 * 800.0f/480.0f,
				                   480 );
			}else{
				return new Vector2(originalResolution.width/2, originalResolution.height/2);
			}
		}
	}
	
	public static bool reducedScreenResolution {
		// True when either dimension is smaller than the captured original.
		get { return Screen.width < originalResolution.width || Screen.height < originalResolution.height; }
		set {
			if( value ){
				// halfWorldResolution is turned off first, so the reduced screen and the half-size
				// world texture are never both active.
				halfWorldResolution = false;
				// SetResolution is only called when the current size differs from the target.
				if( Screen.width != targetReducedScreenResolution.x || Screen.height != targetReducedScreenResolution.y ){
					Vector2 to = targetReducedScreenResolution;
					Screen.SetResolution((int)to.x, (int)targetReducedScreenResolution.y, true);
				}
			}else{
				// Turning the reduction off restores the captured original size, fullscreen.
				Resolution  r = originalResolution;
				Screen.SetResolution(r.width, originalResolution.height, true);
			}
		}
	}
	
	static GameObject _waterRootObject = null;
	public static bool waveEffectEnabled {
		get {
			// The object is cached because GameObject.Find only returns active objects. Once the
			// water is deactivated, only the cached reference lets the setter turn it back on. The
			// getter reports false when the object is not found.
			if( _waterRootObject == null ){
				_waterRootObject = GameObject.Find("water_new");
			}
			
			if( _waterRootObject != null ){
				return _waterRootObject.activeSelf;
			}else{
				return false;
			}
		}
		set{
			if( _waterRootObject == null ){
				_waterRootObject = GameObject.Find("water_new");
			}
			
			if( _waterRootObject != null ){
				_waterRootObject.SetActive(value);
			}
		}
	}

	static GameObject _decalsObject = null;
	public static bool decalsEnabled {
		get {
			if( _decalsObject == null ){
				_decalsObject = GameObject.Find("3D Objects/decals");
			}
			
			if( _decalsObject != null ){
				return _decalsObject.activeSelf;
			}else{
				return false;
			}
		}
		set{
			if( _decalsObject == null ){
				_decalsObject = GameObject.Find("3D Objects/decals");
			}
			
			if( _decalsObject != null ){
				_decalsObject.SetActive(value);
				// When turning decals on, the renderer component is also enabled, since activating
				// the object does not change that flag.
				if( value ){ _decalsObject.renderer.enabled = value; }
			}
		}
	}

	static GameObject _gameCamera = null;
	public static bool halfWorldResolution {
		get {
			if( _gameCamera == null ){
				_gameCamera = GameObject.Find("/Game/GameCamera");
			}
			// Half world resolution counts as on whenever the game camera renders into a target
			// texture.
			return _gameCamera != null && _gameCamera.camera.targetTexture != null;
		}
		set {
			// The setter only acts on a change: the texture is created when going from off to on
			// and removed when going from on to off.
			if(!halfWorldResolution){
				if(value){
					SetHalfWorldResolution();
				}
			}
			
			if(halfWorldResolution && !value){
				ClearHalfWorldResolution();
			}
		}
	}

	public static bool clearUIDepth {
		get {
			var uiCameraGo = GetUICamera();
			return uiCameraGo != null && uiCameraGo.camera != null && uiCameraGo.camera.clearFlags == CameraClearFlags.Depth;
		}
		set {
			var uiCameraGo = GetUICamera();
			uiCameraGo.camera.clearFlags = value ? CameraClearFlags.Depth : CameraClearFlags.Nothing;
		}
	}

	public static bool uiLowQuality {
		get {
			return Priralin.UISystem.qualitySetting == UISystemQualitySettings.eUISystemQualitySettings_Low;
		}
		set {
			if( value ){
				Priralin.UISystem.qualitySetting = UISystemQualitySettings.eUISystemQualitySettings_Low;
			}else{
				Priralin.UISystem.qualitySetting = UISystemQualitySettings.eUISystemQualitySettings_Standard;
			}
		}
	}

	private static void SetHalfWorldResolution()
	{
		// Returns without change if the camera or Game.uiDrawCall is missing, so the getter keeps
		// reporting off.
		GameObject gameCamera = GameObject.Find("/Game/GameCamera");
		if(gameCamera == null || Game.uiDrawCall == null)
			return;

		Vector2 v = targetReducedScreenResolution;
		// The world is rendered at the reduced size into a bilinear texture with no depth buffer,
		// mips or antialiasing. A UISolidSimple material then shows that texture on a draw-call
		// control in the UI. The control's name, "worldDrawCall", is what ClearHalfWorldResolution
		// looks it up by.
		var newTexture = new RenderTexture((int)v.x, (int)targetReducedScreenResolution.y, 0);
		newTexture.filterMode = FilterMode.Bilinear;
		newTexture.generateMips = false;
		newTexture.anisoLevel = 0;
		newTexture.depth = 0;
		newTexture.antiAliasing = 1;

		gameCamera.camera.targetTexture = newTexture;

		var worldPlaneMaterial = new Material(Shader.Find("UISolidSimple"));
		worldPlaneMaterial.mainTexture = newTexture;
			
		var worldPlane = UISystem.CreateControl<Priralin.UIControl_DrawCall>("worldDrawCall");
		Game.uiDrawCall.Add(worldPlane, true);
	
		worldPlane.GetGameObject().renderer.material = worldPlaneMaterial;
	}
	
	
	
	private static void ClearHalfWorldResolution()
	{
		var worldPlane = Game.uiDrawCall.FindControl<Priralin.UIControl_DrawCall>("worldDrawCall");
		if(worldPlane != null){
			worldPlane.RemoveFromTree();
		}
		
		GameObject gameCamera = GameObject.Find("/Game/GameCamera");
		// Clearing the target texture makes the camera render to the screen again, so the getter
		// then reports off.
		gameCamera.camera.targetTexture = null;
	}


	private static UnityEngine.Camera GetUICamera()
	{
		var uiCameraGo = GameObject.Find("/UI");
		if(uiCameraGo != null){
			return uiCameraGo.camera;
		}else{
			return null;
		}
	}

	public static void PrintCurrent()
	{
		string settings = "DEQualitySettings:\n";
		settings += "DEQualitySettings.halfWorldResolution = "+halfWorldResolution+"\n";
		settings += "DEQualitySettings.reducedScreenResolution = "+reducedScreenResolution+"\n";
		settings += "DEQualitySettings.uiLowQuality = "+uiLowQuality;
		DEDebug.Log(settings);
	}

	public static void AutoSetup()
	{
		// We pick out the last known quality setting that was stored on the PlayerPrefs storage.
		// This is so that the player goes through a loading screen always the same way. 
		
		DEDebug.Log("SystemInfo.systemMemorySize="+SystemInfo.systemMemorySize);
		// Stored presets are 0, 1 and 2. Any other stored value, or no value at all, falls through
		// to the processor-count rule below.
		if(PlayerPrefs.HasKey("DEQualitySetting")){
			var setting = PlayerPrefs.GetInt("DEQualitySetting");
			if(setting == 0){ // low quality
				waveEffectEnabled = false;
				// Setting the reduced resolution already turns off half world resolution, so the
				// next halfWorldResolution = false changes nothing.
				reducedScreenResolution = true;
				uiLowQuality = true;	
				halfWorldResolution = false;
				decalsEnabled = false;
				return;
			}else if(setting == 1){ // medium quality
				waveEffectEnabled = false;
				reducedScreenResolution = false;
				uiLowQuality = true;	
				halfWorldResolution = true;
				decalsEnabled = false;
				return;
			}else if(setting == 2){ // high quality
				waveEffectEnabled = true;
				reducedScreenResolution = false;
				uiLowQuality = false;	
				halfWorldResolution = false;
				decalsEnabled = true;
				return;
			}
		}
		
		// enable decals by default
		decalsEnabled = true;

		// With fewer than 4 cores, decals are switched back off and waves and UI are lowered.
		// Otherwise the current settings are only logged.
		if(SystemInfo.processorCount < 4){
			waveEffectEnabled = false;
			uiLowQuality = true;
			decalsEnabled = false;
		}else{
			PrintCurrent();
		}
	}


}
