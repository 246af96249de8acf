using UnityEngine;

// Destroys its GameObject after the given number of frames (e.g. a muzzle flash)
public class SelfDestructFrames : MonoBehaviour
{
	public int frames;

	void Update()
	{
		if (--frames <= 0)
		{
			Destroy(gameObject);
		}
	}
}
