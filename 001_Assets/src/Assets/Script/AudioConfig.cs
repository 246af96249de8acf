/*
 * Data classes for the JSON audio config, mapped by LitJson from member names. Create loads the
 * text from Resources, maps it and logs duplicate clip ids. It returns null if the file is missing
 * or cannot be parsed.
 */
using UnityEngine;

public class ChannelGroupConfig
{
	public string id;
	public int channelCount;

	public bool is3D;
	public double min3DMultiplier;
	public double threeDRadius;
	public double threeDCutoff;
	
	public double highPassMin;
	public double highPassMax;

	public string comment;
	
	public ChannelGroupConfig() {}
}

public class AudioConfig
{
	public ChannelGroupConfig[] channelGroups;
	public AudioClipInfo[] audioClips;
	
	public AudioConfig() {}

	public static AudioConfig Create(string resourcePath)
	{
		TextAsset file = Resources.Load(resourcePath) as TextAsset;
		if(file == null){
			Debug.LogError("Failed loading audio config file: " + resourcePath);
			return null;
		}
		AudioConfig result = null;
		if(file.text != null){
			try{
				result = LitJson.JsonMapper.ToObject<AudioConfig>(file.text);
			}catch{
				Debug.LogWarning("Error parsing Json file.");
			}
		}

		if(result != null){
			result.WarnOnDuplicates();
		}

		return result;
	}

	private void WarnOnDuplicates()
	{
		if(audioClips == null){
			return;
		}
		for (int i = 0; i < audioClips.Length; i++){
            var audioClip = audioClips[i];
			// Compares each pair once, so an id that appears three times logs three errors, one
			// for each pair.
			for (int j = i + 1; j < audioClips.Length; j++){
				if (audioClip.id == audioClips[j].id)
					DEDebug.LogError("Duplicated audio clip id: " + audioClips[j].id);
			}
		}
	}
}
