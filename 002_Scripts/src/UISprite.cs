using UnityEngine;

namespace Priralin {
public class UISprite {
	public string id;
	public int originalWidth;
	public int originalHeight;

	public string tags;
	public string audioClipId;
	public int durationFrames;
	public string[] additionalSprites;
	public UISpriteGeometry geometryData;

	// The pivot (GetXOffset/GetYOffset) is measured from the sprite's top-left corner
	public bool relativeCentre = true;

	private Vector2 minUVs;
	private Vector2 maxUVs;

	public UISprite(string id, int x, int y, int width, int height, int textureWidth, int textureHeight) {
		this.id = id;
		originalWidth = width;
		originalHeight = height;

		// Pixel rects are top-down, UVs bottom-up
		minUVs = new Vector2((float)x / textureWidth, 1.0f - (float)(y + height) / textureHeight);
		maxUVs = new Vector2((float)(x + width) / textureWidth, 1.0f - (float)y / textureHeight);
	}

	public Vector2 GetMinUVs() {
		return minUVs;
	}

	public Vector2 GetMaxUVs() {
		return maxUVs;
	}

	/// <summary>
	/// The pivot is the centre, at half the pixel width and height.
	/// </summary>
	public float GetXOffset() {
		return originalWidth * 0.5f;
	}

	public float GetYOffset() {
		return originalHeight * 0.5f;
	}
}
}
