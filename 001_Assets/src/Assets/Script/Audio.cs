/*
 * Static audio front end. Init creates a host GameObject, loads the JSON config and builds one
 * AudioChannelGroup per group entry. Play looks up the clip by id, then the clip's group by
 * groupId, and hands both to that group's Play, which returns a handle or -1. Stop and
 * GetChannelByHandler search every group for that handle. Update is meant to run every frame: it
 * stores the camera position and zoom that 3D groups read, then updates each group's channels.
 */
using UnityEngine;
using System.Collections.Generic;

public static class AudioManager
{
	public static int audioClipCount
	{
		get { return audioClips == null ? 0 : audioClips.Length; }
	}

	/// <summary>
	/// Returns null for an index past the end, or before Init has loaded any clips.
	/// </summary>
	public static AudioClipInfo GetAudioClip(int index)
	{
		return (audioClips == null || audioClips.Length <= index) ? null : audioClips[index];
	}
	
	/// <summary>
	/// Written by Update and read by AudioChannelGroup.Calc3DMultiplier when scaling 3D sounds by
	/// distance and zoom.
	/// </summary>
	public static Vector2 currentCameraPosition = Vector2.zero;
	public static float currentCameraZoom = 0;
	
	private static GameObject gameObject = null;
	private static List<AudioChannelGroup> channelGroups = null;
	private static AudioClipInfo[] audioClips = null;
	/// <summary>
	/// When false, Play refuses sounds and Update and StopAll skip the groups. This flag is
	/// separate from the stored audioEnabled preference.
	/// </summary>
	public static bool enabled = true;
	
	public static void Update(Vector2 camPos, float zoomPercentage)
	{
		currentCameraPosition = camPos;
		currentCameraZoom = zoomPercentage;
		if(enabled && channelGroups != null){
			for(int i = 0; i < channelGroups.Count; i++){
				channelGroups[i].Update();
			}
		}
	}

	/// <summary>
	/// Must run before FindGroup, IsClipPlaying, StopAll and GetChannelByHandler, which index
	/// channelGroups without a null check. If the config fails to load, the host GameObject still
	/// exists but channelGroups stays null. Groups whose config is invalid are skipped.
	/// </summary>
	public static void Init(string configFileName)
	{
		gameObject = new GameObject("AudioManager");

		AudioConfig config = AudioConfig.Create("Audio/AudioConfig");
		if(config == null){
			return;
		}

		channelGroups = new List<AudioChannelGroup>();
		for(int i = 0; i < config.channelGroups.Length; i++){
			AudioChannelGroup group = AudioChannelGroup.Create(config.channelGroups[i], gameObject);
			if(group != null){
				channelGroups.Add(group);
			}
		}
		
		audioClips = config.audioClips;
		if(audioClips == null){
			Debug.LogError("No audio clips found in config file " + configFileName);
		}
	}

	/// <summary>
	/// Linear search in which the first clip with the id wins, so a duplicated id hides the later
	/// entries; AudioConfig logs such duplicates.
	/// </summary>
	public static AudioClipInfo FindInfo(string audioClipId)
	{
		for(int i = 0; audioClips != null && i < audioClips.Length; ++i){
			if(audioClips[i].id == audioClipId){
				return audioClips[i];
			}
		}

		return null;
	}

	public static  AudioChannelGroup FindGroup(string groupId)
	{
		for(int i = 0; i < channelGroups.Count; ++i){
			if(channelGroups[i].id == groupId){
				return channelGroups[i];
			}
		}

		return null;
	}

	public static AudioChannel IsClipPlaying(string audioClipId)
	{
		AudioChannel channel = null;
		for(int i = 0; i < channelGroups.Count; ++i){
			channel = channelGroups[i].IsClipPlaying(audioClipId);
			if(channel != null){
				break;
			}
		}

		return channel;
	}

	public static int Play(string audioClipId)
	{
		return Play(audioClipId, (AudioPositionalFunc)null);
	}

	/// <summary>
	/// The delegate reads o.position2D each time it is called, so the sound's 3D position follows
	/// the object. A null object gives a null function, which a 3D group rejects.
	/// </summary>
	public static int Play(string audioClipId, DEObject o)
	{
		return Play(audioClipId, o == null ? null : delegate() { return o.position2D; } );
	}

	public static int Play(string audioClipId, Vector2 p)
	{
		return Play(audioClipId, delegate() { return p; });
	}
	
	public delegate Vector2 AudioPositionalFunc();
	/// <summary>
	/// Returns the group's handle, or -1 when audio is switched off, the clip id or its group is
	/// unknown, or the group declines the sound.
	/// </summary>
	public static int Play(string audioClipId, AudioPositionalFunc positionalFunc)
	{
		if(!audioEnabled || !enabled){
			return -1;
		}

		AudioClipInfo info = FindInfo(audioClipId);
		if(info == null){
			Debug.LogError("AudioClipInfo not found: " + audioClipId);
			return -1;
		}

		AudioChannelGroup group = FindGroup(info.groupId);
		if(group == null){
			Debug.LogError("AudioGroup not found: " + info.groupId);
			return -1;
		}

		return group.Play(info, positionalFunc);
	}

	/// <summary>
	/// Groups match only channels that are still playing, so this returns false once the sound has
	/// ended.
	/// </summary>
	public static bool Stop(int handler)
	{
		for(int j = 0; channelGroups != null && j < channelGroups.Count; j++){
			if(channelGroups[j].Stop(handler)){
				return true;
			}
		}

		return false;
	}
	
	public static AudioChannel FindFirstChannelPlaying(string audioId)
	{
		for(int j = 0; channelGroups != null && j < channelGroups.Count; j++){
			AudioChannel c = channelGroups[j].FindFirstChannelPlaying(audioId);
			if(c != null){
				return c;
			}
		}
		
		return null;
	}

	public static void StopAll()
	{
		if(enabled){
			for(int j = 0; j < channelGroups.Count; j++){
				channelGroups[j].StopAll();
			}
		}
	}

	public static void StopAll(string audioClipId)
	{
		if(enabled){
			for(int j = 0; j < channelGroups.Count; j++){
				channelGroups[j].StopAll(audioClipId);
			}
		}
	}

	public static AudioChannel GetChannelByHandler(int handler)
	{
		for(int i = 0; i < channelGroups.Count; i++){
			AudioChannel channel = channelGroups[i].GetChannelByHandler(handler);
			if(channel != null){
				return channel;
			}
		}

		return null;
	}

	public static void OnGuiDebug()
	{
		if(PlayerPrefs.GetInt("__AudioDebug") == 1){
			string text = "Audio System Info\n\n";
			for(int j = 0; channelGroups != null && j < channelGroups.Count; j++){
				text += channelGroups[j].GetStateString() + "\n";
			}

			// The panel covers the right half of the screen. The text is drawn twice, first black
			// and then white one pixel up and left, so it has a shadow.
			Rect position = new Rect(Screen.width / 2, 0, Screen.width / 2, Screen.height);
			DrawQuad(position, new Color(0.0f, 0, 0, 0.5f));
			position.x += 3; position.y += 3;
			GUI.color = Color.black;
			GUI.Label(position, text);
			position.x -= 1; position.y -= 1;
			GUI.color = Color.white;
			GUI.Label(position, text);
		}
	}
	
	private static void DrawQuad(Rect position, Color color)
	{
		Texture2D tex = new Texture2D(1, 1);
		tex.SetPixel(0, 0, color);
		tex.Apply();
		// Replaces the shared box style's background, so later GUI.Box calls with this skin also
		// draw with this texture.
		GUI.skin.box.normal.background = tex;
		GUI.Box(position, GUIContent.none);
	}
	
	public static void DebugMenuAudioDebugging(out string text, bool pressed, ref string outText)
	{
		// The label is built before the toggle, so it shows the state from before this press.
		text = "Audio Debug "
				+ ((PlayerPrefs.GetInt("__AudioDebug") == 1) ? "ON" : "OFF");

		if (pressed)
			PlayerPrefs.SetInt("__AudioDebug",
					PlayerPrefs.GetInt("__AudioDebug", 0) == 1 ? 0 : 1);
	}

	public static void DebugMenuAudioEnabled(out string text, bool pressed, ref string outText)
	{
		string key = "__AudioEnabled";
		text = "Audio "
				+ ((PlayerPrefs.GetInt(key) == 1) ? "ON" : "OFF");

		if (pressed)
			PlayerPrefs.SetInt(key,
					PlayerPrefs.GetInt(key, 1) == 1 ? 0 : 1);
		
		// When a toggle has just turned audio off, every sound that is already playing is stopped.
		if(!audioEnabled){
			StopAll();
		}
	}
	
	/// <summary>
	/// Reads as on when the key has never been set.
	/// </summary>
	public static bool audioEnabled {
		get { return PlayerPrefs.GetInt("__AudioEnabled", 1) == 1; }
	}
}
