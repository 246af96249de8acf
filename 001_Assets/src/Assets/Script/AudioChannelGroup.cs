/*
 * A fixed pool of AudioChannel objects that share one ChannelGroupConfig. Play checks the clip's
 * rules in order: only-if-not-playing, 3D position, replay delay, kill list, check list, a free
 * channel, clip loading and the instance cap. It then starts a channel and returns its handle, or
 * returns -1. The group's volume is stored in PlayerPrefs under a key built from the group id. The
 * squared 3D radius and cutoff are cached for Calc3DMultiplier, which also reads the camera state
 * that AudioManager.Update stores.
 */
using UnityEngine;
using System;

public class AudioChannelGroup
{
	private AudioChannel[] channels;
	/// <summary>
	/// Start point of the wrap-around search for a free channel.
	/// </summary>
	private int lastChannelIndex = 0;
	
	public ChannelGroupConfig config;
	
	public const string playerPrefsKeyPrefix = "audio_audiogroup_enabled";
	private string _playerPrefKey = null;
	private string playerPrefKey
	{
		get{
			if(_playerPrefKey == null){
				_playerPrefKey = playerPrefsKeyPrefix + config.id;
			}
			return _playerPrefKey;
		}
	}
	
	private float _volume = -1.0f;
	/// <summary>
	/// Loaded from PlayerPrefs on first read, defaulting to 1; the value -1 marks it as not yet
	/// loaded. The setter clamps to 0..1 and saves immediately, so setting 1.5 stores 1.
	/// </summary>
	public float volume
	{
		get{
			if(_volume < 0.0f){
				_volume = PlayerPrefs.GetFloat(playerPrefKey, 1.0f);
			}
			return _volume;
		}
		set{
			_volume = Mathf.Clamp01(value);
			PlayerPrefs.SetFloat(playerPrefKey, _volume);
		}
	}
	
	
	private float _threeDRadiusSq = -1.0f;
	/// <summary>
	/// Cached on first use, with -1 meaning not yet computed. Squaring lets Calc3DMultiplier
	/// compare squared distances without taking a square root.
	/// </summary>
	public float threeDRadiusSq
	{
		get{
			if(_threeDRadiusSq < 0.0f){
				// Calc this only once and just return the calculated value after that
				_threeDRadiusSq = (float)(config.threeDRadius * config.threeDRadius);
			}
			return _threeDRadiusSq;
		}
	}
	
	private float _threeDCutoffSq = -1.0f;
	public float threeDCutoffSq
	{
		get{
			if(_threeDCutoffSq < 0.0f){
				// Calc this only once and just return the calculated value after that
				_threeDCutoffSq = (float)(config.threeDCutoff * config.threeDCutoff);
			}
			return _threeDCutoffSq;
		}
	}

	/// <summary>
	/// Each channel is created with a reference to this group and its own index, and all channels
	/// share the one host GameObject.
	/// </summary>
	private AudioChannelGroup(ChannelGroupConfig config, GameObject gameObject)
	{
		this.config = config;

		channels = new AudioChannel[config.channelCount];

		for(int i = 0; i < config.channelCount; i++){
			channels[i] = AudioChannel.Create(
				gameObject, 
				this,
				i);
		}
	}

	public static AudioChannelGroup Create(ChannelGroupConfig config, GameObject gameObject)
	{
		// Rejects a null config, a null or empty id and a channel count of zero.
		if(config == null || config.id == null || config.id.Length == 0 || config.channelCount == 0){
			Debug.LogError("SoundGroup - Invalid parameters");
			return null;
		}

		return new AudioChannelGroup(config, gameObject);
	}

	public string id
	{
		get { return config.id; }
	}

	/// Gets the next available channel from this group, or null if no channels are available
	private AudioChannel GetAvailableChannel()
	{
		// Scans every channel once, starting at lastChannelIndex and wrapping around. For example,
		// with 4 channels and lastChannelIndex 2, the order is 2, 3, 0, 1. The index found is
		// stored, so the next search starts at that same channel.
		for(int i = 0; i < channels.Length; i++){
			int currentIndex = (i + lastChannelIndex) % channels.Length;

			AudioChannel channel = channels[currentIndex]; 
			
            if (!channel.isPlaying){
				lastChannelIndex = currentIndex;

				return channel;
			}
		}

		return null;
	}

	private int CountBusyChannels()
	{
		int result = 0;
		for(int i = 0; i < channels.Length; i++){
			if(channels[i].isPlaying){
				result++;
			}
		}

		return result;
	}
	
	public bool HasFadingOutChannels()
	{
		for(int i = 0; i < channels.Length; i++){
			float fadeVolume = channels[i].FadeOutVolume();
			// Counts only channels that are part-way through a fade, with a volume strictly
			// between 0.01 and 0.99.
			if(0.01f < fadeVolume && fadeVolume < 0.99f){
				return true;
			}
		}
		
		return false;
	}

	/// Counts number of playing instances of the given AudioClipInfo
	private int CountPlayingInstances(AudioClipInfo clipInfo)
	{
		int result = 0;
		for(int i = 0; i < channels.Length; i++){
            if (channels[i].isPlaying && channels[i].clipInfo == clipInfo){
				result++;
			}
		}

		return result;
	}

	/// Stops the oldest instance of the given AudioClipInfo which has been playing for at least minAge seconds
	/// If using a 3D group - also won't stop a sound instance which is louder than newSoundMultiplier
	/// Returns true if an instance was stopped
	private bool StopOldestInstanceWithMinimumAgeAndLower3DMultiplier(AudioClipInfo clipInfo, float minAge, AudioManager.AudioPositionalFunc positionalFunc)
	{
		float newSoundMultiplier = 1.0f;
		if(config.is3D && positionalFunc != null){
			newSoundMultiplier = Calc3DMultiplier(positionalFunc());
		}

		// Stops the first channel, in index order, that is playing this clip and has played for at
		// least minAge seconds. In a 3D group that channel's last multiplier must also be no
		// greater than the new sound's, so a louder instance is kept.
		for(int i = 0; i < channels.Length; i++){
			if(channels[i].clipInfo == clipInfo
                && channels[i].isPlaying
				&& channels[i].time >= minAge){
				
				if(!config.is3D || newSoundMultiplier >= channels[i].last3DMultiplier)
				{
					channels[i].Stop();
					return true;
				}
			}
		}

		return false;
	}

    public AudioChannel IsClipPlaying(string id)
	{
		for(int i = 0; i < channels.Length; i++){
            if (channels[i].clipInfo != null && channels[i].clipInfo.id == id && channels[i].isPlaying){
				return channels[i];
			}
		}

		return null;
	}

	public int Play(AudioClipInfo info, AudioManager.AudioPositionalFunc positionalFunc)
	{
        AudioChannel playing = null;
        // IsClipPlaying looks only at this group's channels and returns the first playing match.
        if (info.onlyIfNotPlaying){            
            playing = IsClipPlaying(info.id);
            // fadeOutTime is <= 0 if the the sound doesn't have an easeOut effect, in that
            // case we should allow it to play
            if(playing != null && playing.fadeOutTime <= 0.0f)
                return -1;
        }

		if(config.is3D && positionalFunc == null){
			DEDebug.LogErrorWithStackTrace("channel group " + id + " is a 3D group, however no positional info was supplied.");
			return -1;
		}

		if(info == null){
			Debug.LogError("info is null");
			return -1;
		}

		// lastPlayed starts at DateTime.MinValue, so it does not block a first play. With
		// allowReplayDelay 2, a request 1.5 seconds after lastPlayed returns -1.
		if(info.allowReplayDelay > 0){
			if(DateTime.Now.Subtract(info.lastPlayed).TotalSeconds < info.allowReplayDelay){
				return -1;
			}
		}

		// IsClipPlaying returns one channel at a time, so the loop asks again until no channel in
		// this group plays that id. It relies on Stop clearing isPlaying. Sounds in other groups
		// are not touched.
		if(info.killSoundIds != null){
			for(int i = 0; i < info.killSoundIds.Length; i++){
				AudioChannel c = IsClipPlaying(info.killSoundIds[i]);
				while(c != null){
					c.Stop();
					c = IsClipPlaying(info.killSoundIds[i]);
				}
			}
		}

		// Any listed sound that is playing in this group blocks the new sound.
		if(info.checkSoundIds != null){
			for(int i = 0; i < info.checkSoundIds.Length; i++){
				if(IsClipPlaying(info.checkSoundIds[i]) != null){
					return -1;
				}
			}
		}
		
		// When every channel is busy, forcePlay takes channel 0 whatever it is playing.
		AudioChannel channel = GetAvailableChannel();
		if(channel == null){
			if(info.forcePlay){
				// No channels available but this sound must be played
				// In this case we simply stop and reuse the first channel
				channel = channels[0];
				channel.Stop();
			}else{
				return -1;
			}
		}

		// Resources.Load returns null for a missing path, and the as cast gives null for an asset
		// that is not an AudioClip; either way the play ends with -1.
		AudioClip audioClip = Resources.Load(info.resourcePath) as AudioClip;
		
        if (audioClip == null){
			Debug.LogError("Unable to load audio clip " 
					+ info.id 
					+ " from path '" + info.resourcePath + "'");
			return -1;
		}

		// A maxInstances of 0 or less means there is no cap. At the cap, replaceOldestInstance
		// tries to stop one instance and then plays whether or not one was stopped; without it,
		// the sound is refused.
		if(info.maxInstances > 0){
			int count = CountPlayingInstances(info);
			if(count >= info.maxInstances){
				if(info.replaceOldestInstance){
					this.StopOldestInstanceWithMinimumAgeAndLower3DMultiplier(info, (float)info.replaceOldestInstanceMinAge, positionalFunc);
				}else{
					return -1; // No more instances allowed and can't replace existing sound instance
				}
			}
		}

		return channel.Play(info, positionalFunc);
	}

	/// <summary>
	/// For example, threeDRadius 10 and threeDCutoff 20 give squares of 100 and 400. A sound at
	/// squared distance 250 gets 1 - (250 - 100) / (400 - 100) = 0.5. Below the radius the value is
	/// 1, and at or beyond the cutoff it is 0. The result is the smaller of this value and the
	/// current camera zoom.
	/// </summary>
	public float Calc3DMultiplier(Vector2 position)
	{
		float zoomMultiplier = AudioManager.currentCameraZoom;
        float distanceMultiplier = 1.0f;
		
        float dSq = (position - AudioManager.currentCameraPosition).sqrMagnitude;

        if (threeDRadiusSq < dSq && dSq < threeDCutoffSq)
        {
            distanceMultiplier = 1.0f - ((dSq - threeDRadiusSq) / (threeDCutoffSq - threeDRadiusSq));
        }
        else if (dSq < threeDRadiusSq)
        {
            distanceMultiplier = 1.0f;
        }
        else
        {
            distanceMultiplier = 0.0f;
        }

        return DE.Min(zoomMultiplier, distanceMultiplier);
	}

	public AudioChannel GetChannelByHandler(int handler)
	{
		for(int i = 0; i < channels.Length; i++){
			// Only playing channels match, so the handle of a sound that has finished is not
			// found.
			if(channels[i].isPlaying && channels[i].handler == handler){
				return channels[i];
			}
		}

		return null;
	}

	public bool Stop(int handler)
	{
		AudioChannel c = GetChannelByHandler(handler);
		if(c != null){
			c.Stop();
			return true;
		}else{
			return false;
		}
	}
	
	public AudioChannel FindFirstChannelPlaying(string audioId)
	{
		for(int i = 0; i < channels.Length; i++){
			if(channels[i].isPlaying && channels[i].clipInfo.id == audioId){
				return channels[i];
			}
		}
		
		return null;
	}

	public void StopAll()
	{
		for(int i = 0; i < channels.Length; i++){
			channels[i].Stop();
		}
	}

	public void StopAll(string audioClipId)
	{
		for(int i = 0; i < channels.Length; i++){
			if(channels[i].isPlaying && channels[i].clipInfo.id == audioClipId){
				channels[i].Stop();
			}
		}
	}

	public void Update()
	{
		for(int i = 0; i < channels.Length; i++){
			channels[i].Update();
		}
	}

	public string GetStateString()
	{
		// The GetAvailableChannel call also sets lastChannelIndex when a free channel exists, so
		// building this string can change where the next Play starts its search.
		string info 
			= "Group=" + id 
				+ " (" + CountBusyChannels() + "/" + channels.Length + ")" 
				+ (GetAvailableChannel() == null ? " (full)" : string.Empty)
				+ (!config.is3D ? string.Empty : " (3D)") 
				+ "\n";
  		
		for(int i = 0; i < channels.Length; i++){
			info += "   " + i + " " + channels[i].GetStateString() + "\n";
		}

		return info;
	}
	
	/// <summary>
	/// The channel passed as apartFrom is skipped, so it keeps playing without a fade while every
	/// other playing channel fades over t.
	/// </summary>
	public void FadeOut(float t, AudioChannel apartFrom = null)
	{
		for(int i = 0; i < channels.Length; i++){
			if(channels[i] != apartFrom && channels[i].isPlaying){
				channels[i].FadeOut(t);
			}
		}
	}
}
