/*
 * Animates a particle material through numbered sprite frames "animationName_N" from a texture
 * atlas, crossfading between two texture stages. Start fetches or registers the atlas and resets
 * both stages. After an optional delay, Update passes the curve's value over a repeating totalTime
 * cycle to SetAnimationPercentage. That method puts even frames on stage 0 and odd frames on stage
 * 1 via SetFrame, and weights them with SetAlpha. Stage 0 drives the material's main texture scale
 * and offset, while stage 1 reaches the shader as a UV offset from stage 0.
 */
using System;
using UnityEngine;
using Priralin;

public class ParticleSystemBlendedSpriteAnimator : MonoBehaviour
{
	public TextAsset atlas;
	public string animationName;
	public AnimationCurve curve;
	private UITextureAtlas textureAtlas;
	public bool loopAnimation;
	public bool flipHorizontally;
	public bool flipVertically;

	public bool randomizeFlipHorizontally;
	public bool randomizeFlipVertically;

	public float startTime;
	/// <summary>
	/// Counts down from startTime; the animation timer stays frozen until it reaches zero.
	/// </summary>
	private float startTimeCountdown;

	public float totalTime = 1;
	/// <summary>
	/// Kept as a float; the frame interval used by SetAnimationPercentage is 1/totalFrames of the
	/// normalized cycle.
	/// </summary>
	public float totalFrames = 8;

	public bool blendFrames = true;

	private UISprite stage0Sprite;
	private UISprite stage1Sprite;

	private float timer;

	// Use this for initialization
	void Start()
	{
		// Reuses an atlas already registered under the asset's name; otherwise registers it and
		// fetches it again.
		textureAtlas = UISystem.GetTextureAtlas(atlas.name, false);
		if(textureAtlas == null)
		{
			UISystem.RegisterAtlas(atlas, atlas.name);
			textureAtlas = UISystem.GetTextureAtlas(atlas.name, true);

			if(textureAtlas == null)
			{
				Debug.LogError("ParticleSystemUV - Unable to load texture atlas!");
				Destroy(this);
				return;
			}
		}

		// Both stages begin on frame 0, with stage 0 fully visible and stage 1 hidden. These calls
		// run before the random flip below, so the flip first shows when Update sets the frames
		// again.
		SetFrame(0, 0);
		SetFrame(1, 0);

		SetAlpha(0, 1);
		SetAlpha(1, 0);

		startTimeCountdown = startTime;

		if(randomizeFlipHorizontally && UnityEngine.Random.value > 0.5f)
		{
			flipHorizontally = !flipHorizontally;
		}

		if(randomizeFlipVertically && UnityEngine.Random.value > 0.5f)
		{
			flipVertically = !flipVertically;
		}
	}

	/// <summary>
	/// Looks up sprite "animationName_frameNumber" and returns false, changing nothing, when the
	/// atlas or sprite is missing.
	/// </summary>
	private bool SetFrame(int stageNumber, int frameNumber)
	{
		if(textureAtlas != null)
		{
			string fullTextureName = animationName + "_" + frameNumber;
			UISprite sprite = textureAtlas.FindSprite(fullTextureName);
			
			if(sprite != null)
			{
				Vector2 scale = sprite.GetMaxUVs() - sprite.GetMinUVs();
				Vector2 offset = sprite.GetMinUVs();

				// A negative scale, with the offset moved to the max UV, mirrors the sprite within
				// its own atlas rectangle.
				if(flipHorizontally)
				{
					scale.x = -scale.x;
					offset.x = sprite.GetMaxUVs().x;
				}
				if(flipVertically)
				{
					scale.y = -scale.y;
					offset.y = sprite.GetMaxUVs().y;
				}

				switch(stageNumber)
				{
				case 0: 
					particleSystem.renderer.material.mainTextureScale = scale;
					particleSystem.renderer.material.mainTextureOffset = offset;
					stage0Sprite = sprite;
					break;
				case 1:
					stage1Sprite = sprite;
					break;
				default:
					Debug.LogError("Invalid stage number!");
					return false;
				}

				// The shader gets stage 1's position as a min-UV difference from stage 0, so once
				// both stages are known it is refreshed whenever either one changes.
				if(stage0Sprite != null && stage1Sprite != null)
				{
					Vector2 diff = stage1Sprite.GetMinUVs() - stage0Sprite.GetMinUVs();
					particleSystem.renderer.material.SetVector("_Stage1UVs", diff);
				}


				return true;
			}
		}

		return false;
	}

	private void SetAlpha(int stageNumber, float alpha)
	{
		string prop;
		switch(stageNumber)
		{
		case 0: prop = "_Stage0Alpha"; break;
		case 1: prop = "_Stage1Alpha"; break;
		default:
			DEDebug.LogError("Invalid stage index: "+stageNumber);
			return;
		}
		
		particleSystem.renderer.material.SetFloat(prop, alpha);
	}

	private void SetSortingFudge(GameObject go, int fudge)
	{
		go.particleSystem.renderer.sortingOrder = fudge;
	}
	
	// Update is called once per frame
	void Update()
	{
		if(startTimeCountdown <= 0)
		{
			timer += Time.deltaTime;
			// The modulo makes the curve input repeat from 0 to 1 every totalTime seconds.
			SetAnimationPercentage(curve.Evaluate((timer%totalTime)/totalTime));
		}
		else
		{
			startTimeCountdown -= Time.deltaTime;
		}
	}
	
	private void SetAnimationPercentage(float t)
	{
		float interval = 1.0f/totalFrames;
		// With totalFrames 8 (interval 0.125) and t 0.3: frame = 2*(int)(0.3/0.25) = 2 and
		// nextFrame = 1+2*(int)(0.175/0.25) = 1. The weights are alpha 0.4 and nextAlpha 0.6,
		// which sum to 1.
		int frame = 2 * (int)(t/(interval*2));
		int nextFrame = 1 + 2 * (int)((t-interval)/(interval*2));

		SetFrame(0, frame);
		SetFrame(1, nextFrame);

		float alpha = TriangleWave(t, interval);
		float nextAlpha = TriangleWave(t-interval, interval);

		if(blendFrames)
		{
			SetAlpha(0, alpha);
			SetAlpha(1, nextAlpha);
		}
		else
		{
			// Without blending, the stage with the larger weight is shown fully and the other is
			// hidden.
			if(alpha > nextAlpha)
			{
				SetAlpha(0, 1);
				SetAlpha(1, 0);
			}
			else
			{
				SetAlpha(0, 0);
				SetAlpha(1, 1);
			}
		}
	}

	/// <summary>
	/// Rises linearly from 0 at multiples of 2*interval to 1 at odd multiples of interval, then
	/// falls back. For x 0.3 and interval 0.125 it gives 0.4.
	/// </summary>
	private float TriangleWave(float x, float interval)
	{
		return (interval - Mathf.Abs(x%(2*interval)-interval))/interval;
	}
}
