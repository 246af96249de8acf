/*
 * Applies one atlas sprite's UV rectangle to this particle system's material once, then removes
 * itself. Start fetches or registers the atlas named by the atlas asset and may toggle each flip
 * with a 50% chance. It then finds the sprite named after the assigned texture and writes its
 * scale and offset, either to the shader's _CustomUVs vector or to the main texture scale and
 * offset. A missing texture or sprite only logs an error.
 */
using System;
using UnityEngine;
using Priralin;

public class ParticleSystemUV : MonoBehaviour
{
	public TextAsset atlas;
	public Texture2D texture;

	public bool flipHorizontally;
	public bool flipVertically;

	public bool randomizeFlipHorizontally;
	public bool randomizeFlipVertically;

	// Use this for initialization
	void Start()
	{
		// If the second lookup after registering still fails, the component logs and removes
		// itself.
		UITextureAtlas textureAtlas = UISystem.GetTextureAtlas(atlas.name, false);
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


		if(randomizeFlipHorizontally && UnityEngine.Random.value > 0.5f)
		{
			flipHorizontally = !flipHorizontally;
		}

		if(randomizeFlipVertically && UnityEngine.Random.value > 0.5f)
		{
			flipVertically = !flipVertically;
		}

		if(textureAtlas != null)
		{
			if(texture != null)
			{
				UISprite sprite = textureAtlas.FindSprite(texture.name);

				if(sprite != null)
				{
					Vector2 scale = sprite.GetMaxUVs() - sprite.GetMinUVs();
					Vector2 offset = sprite.GetMinUVs();

					// Flipping negates the scale and starts from the max UV, mirroring within the
					// sprite's rectangle.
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

					// When the shader declares _CustomUVs, scale is packed into x and y and offset
					// into z and w.
					if(particleSystem.renderer.material.HasProperty("_CustomUVs"))
					{
						particleSystem.renderer.material.SetVector("_CustomUVs", new Vector4(scale.x, scale.y, offset.x, offset.y));
					}
					else
					{
						particleSystem.renderer.material.mainTextureScale = scale;
						particleSystem.renderer.material.mainTextureOffset = offset;
					}
				}
				else
				{
					Debug.LogError("Unable to find sprite "+texture.name+" in atlas "+atlas.name+"! GameObject="+gameObject.name);
				}
			}
			else
			{
				DEDebug.LogError("texture is not assigned in ParticleSystemUV script! GameObject="+gameObject.name);
			}
		}
		// Reached on every path past the atlas check, so the UVs are applied only once and later
		// changes to the fields have no effect.
		Destroy(this);
	}
}
