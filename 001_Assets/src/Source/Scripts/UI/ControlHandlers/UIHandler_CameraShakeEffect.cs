using UnityEngine;
using Priralin;

// Shakes the map (its owner, Map.mapRoot) for a moment; ResetTimer starts or restarts the shake
public class UIHandler_CameraShakeEffect : UIControlHandler {

	const float duration = 0.5f;

	float timer;
	Vector2 originalPosition;
	Vector2 currentNoisePos = new Vector2(0, Random.value * 15);

	public void ResetTimer()
	{
		if (timer <= 0f)
		{
			originalPosition = owner.position;
		}
		timer = duration;
	}

	public override bool Update()
	{
		if (timer > 0f)
		{
			timer -= Time.deltaTime;
			if (timer <= 0f)
			{
				owner.position = originalPosition;
			}
			else
			{
				currentNoisePos.x += Time.deltaTime * 22.5f;
				Vector2 p = new Vector2(Mathf.PerlinNoise(currentNoisePos.x, currentNoisePos.y), Mathf.PerlinNoise(currentNoisePos.y, currentNoisePos.x));
				owner.position = originalPosition + new Vector2(p.x * 16f - 8f, p.y * 8f - 4f);
			}
		}

		return true;
	}
}
