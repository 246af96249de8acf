using System;
using UnityEngine;

public class AudioClipInfo
{
	public string id;
	
	public string comment;

	public string groupId;
    public int volume = 100;

	public string resourcePath;
	
	public double fadeOutGroup = -1;
	
	public double fadeInTime = -1;
	
	public bool forcePlay;

	public bool loop;
	public bool replaceOldestInstance;
	public double replaceOldestInstanceMinAge = 0;
	public int maxInstances;
	public string[] killSoundIds;
	public string[] checkSoundIds;
	public string[] variations;
	public StartSoundAtInfo startSoundAt;
	public string description;
	public double allowReplayDelay;
	   
	public class StartSoundAtInfo
	{
		public string audioClipId;
		public double time = -1;
	}

    /// If true this sound will not trigger if it is already playing
	public bool onlyIfNotPlaying;
	
	/// Starts playing this sound from the same point it was last time it was stopped
	public bool resumeOnPlay;
	
	public double _lastKnownTime;
	
	public DateTime lastPlayed = DateTime.MinValue;

	public AudioClipInfo() {}

	public float GetVolume()
	{
		return Mathf.Clamp01((float)volume / 100f);
	}

	public string SelectClipFromVariations(){
		string selected = resourcePath;
		
		if(variations != null){
			int n = 1 + variations.Length;
			int diceRoll = UnityEngine.Random.Range(0, n);
			if(diceRoll > 0){
				selected = variations[diceRoll-1];
			}
		}
		
		return selected;
	}


}
