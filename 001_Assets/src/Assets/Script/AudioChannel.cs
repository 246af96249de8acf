using UnityEngine;
using System;

public class AudioChannel
{
	public int handler = -1;
	private static int handlerCounter = 0;
	public AudioSource _audioSource;
	public AudioSource audioSource { get { return _audioSource; } }
	public AudioClipInfo _clipInfo;
	public AudioClipInfo clipInfo { get { return _clipInfo; } }
	public float fadeOutTime = -1.0f;
	public float fadeOutTimeElapsed;
	public float fadeInTime = -1.0f;
	public float fadeInTimeElapsed = -1.0f;
	public float totalTimePlaying;
	public bool startSoundAtStartedSound;
	public float last3DMultiplier = 1.0f;

	private AudioChannelGroup group;
	// Publicly facing positional func - for triggering subsidiary sounds
	AudioManager.AudioPositionalFunc positionalFunc;
	
	// Optional high-pass filter (currently just used for 3D group, attached to attached to audio source
	private AudioHighPassFilter highPassFilter = null;
	
	private AudioChannel()
	{
	}

	public static AudioChannel Create(
		GameObject parentGameObject, 
		AudioChannelGroup group, 
		int index)
	{
		// Callers must handle a null channel.
		if(parentGameObject == null || group == null){
			Debug.LogError("gameObject or group are null");
			return null;
		}

        GameObject gameObject = new GameObject(group.id + " #" + index);
        AudioChannel channel = new AudioChannel();
        channel._audioSource = gameObject.AddComponent<AudioSource>();
        channel.group = group;
			
		// make them all children of the passed in game object, for better project organisation
        gameObject.transform.parent = parentGameObject.transform;

		return channel;
	}

	public bool isPlaying { get { return this.audioSource.isPlaying; } }
	public AudioClip clip { get { return this.audioSource.clip; } }

	public float time
	{
		get { return this.audioSource.time; }
		set { this.audioSource.time = value; }
	}

	public void Stop()
	{
		this.audioSource.Stop();
	}

	public void FadeOut(float time)
	{	
		// A running fade is only ever shortened, never lengthened. A time of 0.001 or less always
		// restarts the fade; below 0.0001 the volume is 0 and the next Update_FadeOut stops the
		// sound.
		if(fadeOutTime >= 0.0f && time > 0.001f){
			// If we're currently fading out and there's > fadeTime left then we don't want to reduce the fadeout time buy the new fadeTimme
			// (so fading out once in progress isn't affected by new sounds being added)
			if((fadeOutTime - fadeOutTimeElapsed) > time){					
				float oldVolume = FadeOutVolume();
				// Set the elapsed time to whatever time it would have if we'd been fading out with this 
				// new time so the current volume remains the same
				fadeOutTime = time;
				// Rescale the elapsed time so the volume doesn't jump. For example, a 4s fade with
				// 1s elapsed is at 0.75; switching to a 2s fade sets elapsed to 0.5s, which is
				// still 0.75.
				fadeOutTimeElapsed = (1.0f - oldVolume) * fadeOutTime;
			}
		}else{
			fadeOutTime = time;
			fadeOutTimeElapsed = 0.0f;
		}
	}
	
	/// <summary>
	/// Gets the fade out volume based on current time and fadeoutTime
	/// </summary>
	/// <returns>
	/// The out volume.
	/// </returns>
	public float FadeOutVolume(){
		// A negative fadeOutTime means no fade-out is in progress.
		if(fadeOutTime < 0.0f){
			return 1.0f;
		}else if(fadeOutTime < 0.0001f) {
			// Very small time values are only used when we want to force the sound to stop, eg this is all setFadeOut() does if the time is 0 or small)
			return 0.0f;
		}else{
			return Mathf.Clamp01(1.0f - fadeOutTimeElapsed / fadeOutTime);
		}
	}

	/// <summary>
	/// Updates the fade out - applying updates to the volume if this sound is set to fade out, stopping it if it's faded out completely
	/// </summary>
	/// <returns>
	/// The fade out volume.
	/// </returns>
	private float Update_FadeOut()
	{
		if(fadeOutTime < 0.0f){
			return 1.0f;
		}else{
			fadeOutTimeElapsed += Time.deltaTime;
		
			float volume = FadeOutVolume();
			
			if(volume < 0.0001f){	
				Stop();
			}
		
			return volume;
		}
	}

	public void FadeIn(float time)
	{
		if(fadeInTime >= 0.0f && time > 0.001f){
			// If we're currently fading in and there's > fadeTime left then we don't want to reduce the fadein time by the new fadeTime
			// (so fading in once in progress isn't affected by new sounds being added)
			if((fadeInTime - fadeInTimeElapsed) > time){					
				float oldVolume = FadeInVolume();
				// Set the elapsed time to whatever time it would have if we'd been fading in with this 
				// new time so the current volume remains the same
				fadeInTime = time;
				// Same rescaling as FadeOut. For example, a 4s fade-in with 1s elapsed is at 0.25;
				// switching to 2s sets elapsed to 0.5s, which is still 0.25.
				fadeInTimeElapsed = oldVolume * fadeInTime;
			}
		}else{
			fadeInTime = time;
			fadeInTimeElapsed = 0.0f;
		}
	}
	
	public float FadeInVolume()
	{
		// A fade-in time of 0.0001 or less, including the -1 sentinel, means full volume.
		if(fadeInTime > 0.0001f){
			return Mathf.Clamp01(fadeInTimeElapsed / fadeInTime);
		}else{
			return 1.0f;
		}
	}
	
	private void Update_FadeIn()
	{
		if(fadeInTime > 0.0f){
			fadeInTimeElapsed += Time.deltaTime;
			
			float volume = fadeInTimeElapsed / fadeInTime;
			
			if(volume >= 1.0f){
				// -1 marks the fade-in as finished, so FadeInVolume returns 1 and the next FadeIn
				// starts fresh.
				fadeInTime = -1.0f;
				fadeInTimeElapsed = 0.0f;
			}
	    }
	}

	/// <summary>
	/// Play the given AudioClipInfo.
	/// </summary>
	/// <returns>
	/// The unique Handler for the play instance, which can be checked using IsPlaying() from AudioManager
	/// </returns>
	/// <param name='info'>
	/// The AudioClipInfo
	/// </param>
	/// <param name='positionalFunc'>
	/// Positional func.
	/// </param>
	public int Play(AudioClipInfo info, AudioManager.AudioPositionalFunc positionalFunc)
	{
		if(info != null){
			string current_audio_clip = info.SelectClipFromVariations();
            AudioClip audioClip = Resources.Load(current_audio_clip) as AudioClip;
            if (audioClip != null){
				this.positionalFunc = positionalFunc;
				this._clipInfo = info;

				// Reset any fade-out left from the previous clip; otherwise ComputeVolume below
				// would start the new clip faded or silent.
				this.fadeOutTime = -1.0f;
				this.fadeOutTimeElapsed = 0.0f;
				
				this.fadeInTime = (float)info.fadeInTime;
				this.fadeInTimeElapsed = 0f;
				
				this.startSoundAtStartedSound = false;
				audioSource.clip = audioClip;
                audioSource.loop = info.loop;
				// Must come after _clipInfo is set, since ComputeVolume returns 0 while clipInfo
				// is null.
				audioSource.volume = ComputeVolume();
				if(info.resumeOnPlay){
					audioSource.time = (float)info._lastKnownTime;
				}else{
					audioSource.time = 0;
				}
				UpdateHighPassFilter();
				audioSource.Play();
				totalTimePlaying = 0;
				
				info.lastPlayed = DateTime.Now;
				
				handlerCounter ++;
				// After int overflow the counter wraps negative, so restart at 0. This keeps
				// handlers non-negative, and -1 is reserved for a failed Play.
				if(handlerCounter < 0){handlerCounter=0;}
				handler = handlerCounter;
				
				// A negative fadeOutGroup leaves the rest of the group alone.
				if(info.fadeOutGroup >= 0){
					group.FadeOut((float)info.fadeOutGroup, this);
				}
				
				return handler;
			}else{
				Debug.LogError("Unable to load sound clip " + info.resourcePath);
			}
		}else{
			Debug.LogError("info is null");
		}
		
		return -1;
	}
	
	
	/// <summary>
	/// Apply the AudioHighPassFilter GameComponent to this AudioSource's GameObject if the group is 3D, remove it otherwise
	/// </summary>
	private void UpdateHighPassFilter(){
		if(group.config.is3D){	
			// Find or create highpass filter component
			if(highPassFilter == null){
				highPassFilter = audioSource.gameObject.GetComponent<AudioHighPassFilter>();
			}
			
			if(highPassFilter == null){
				highPassFilter = audioSource.gameObject.AddComponent<AudioHighPassFilter>();
			}

			// Update it's cutoff frequency
			if(highPassFilter != null){
				float negated = 1.0f - Calc3DMultiplier();
				// Cubic falloff of the cutoff. A multiplier of 1 gives highPassMin and 0 gives
				// highPassMax; 0.5 gives min + 0.125*(max-min).
				highPassFilter.cutoffFrequency = (float)(group.config.highPassMin + negated*negated*negated*(group.config.highPassMax-group.config.highPassMin));
			}
		}else{
			// For any non-3D channels get rid of the highpass component
			if(highPassFilter != null){
				UnityEngine.Object.Destroy(highPassFilter);
				highPassFilter = null;
			}
		}
	}
	
	public float Calc3DMultiplier(){
		// positionalFunc is invoked without a null check, so it must have been set by Play before
		// this is called.
		last3DMultiplier = group.Calc3DMultiplier(positionalFunc());
		return last3DMultiplier;
	}

	public float ComputeVolume()
	{
		if(clipInfo != null){
			float multiplier = 1.0f;

			if(group.config.is3D){
				float m = (float)group.config.min3DMultiplier;
				// min3DMultiplier acts as a floor. For example, m=0.2 and a 3D value of 0.5 give
				// 0.2 + 0.8*0.5 = 0.6.
				multiplier = m + (1.0f - m) * Calc3DMultiplier();
			}

			return multiplier * FadeOutVolume() * FadeInVolume() * clipInfo.GetVolume() * group.volume;
		}else{
			return 0.0f;
		}
	}
	
	public void Update_StartSoundAt()
	{
		// Fires at most once per Play, because the flag is only cleared in Play.
		if(clipInfo.startSoundAt != null
				&& !startSoundAtStartedSound
				&& totalTimePlaying >= clipInfo.startSoundAt.time)
		{
			if(positionalFunc != null){
				AudioManager.Play(clipInfo.startSoundAt.audioClipId, positionalFunc);
			}else{
				AudioManager.Play(clipInfo.startSoundAt.audioClipId);
			}
			
			startSoundAtStartedSound = true;
		}
	}
	
	public void Update()
	{
		if(clipInfo != null){
			if(this.isPlaying){
				Update_FadeIn();
				Update_FadeOut();
				audioSource.volume = ComputeVolume();
				UpdateHighPassFilter();
				if(this.isPlaying){ // Not a separate if - Update_FadeOut() can stop it
					totalTimePlaying += Time.deltaTime;
					Update_StartSoundAt();
					// Stored so a later Play with resumeOnPlay continues from here.
					clipInfo._lastKnownTime = audioSource.time;
				}

			}
		}
	}
	
	public string GetStateString()
	{
		AudioHighPassFilter filter = audioSource.gameObject.GetComponent<AudioHighPassFilter>();
		return 
			(_clipInfo == null ? string.Empty : _clipInfo.id) 
			+ "  V=" + (int)(ComputeVolume() * 100) + " " 
			+ (isPlaying ? time.ToString() : "[stopped]")
			+ (filter == null ? string.Empty : " hpf=" + filter.cutoffFrequency);
	}
}
