// Stand-in for the Unity engine (UnityEngine.dll): audio. Nothing is heard; a source plays its clip along the game clock
// (Time.time) for the clip's length, or until stopped when it loops.
namespace UnityEngine
{
	public class AudioClip : Object {
		public float length;
	}

	public class AudioSource : Behaviour {
		bool playing;
		float position, startTime;

		public AudioClip clip;
		public bool loop;
		public float volume = 1f;

		public float time {
			get { return playing ? position + Time.time - startTime : position; }
			set { position = value; startTime = Time.time; }
		}

		public bool isPlaying {
			get { return playing && clip != null && (loop || time < clip.length); }
		}

		public void Play() {
			playing = true;
			startTime = Time.time;
		}

		public void Stop() {
			playing = false;
			position = 0f;
		}
	}

	public class AudioHighPassFilter : Behaviour {
		public float cutoffFrequency = 5000f;
	}
}
