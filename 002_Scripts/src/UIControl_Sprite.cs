using UnityEngine;
using System.Collections.Generic;

namespace Priralin {
// Draws info.spriteId from its DrawCall's atlas, plus "aligned" sprites placed around the same pivot
public class UIControl_Sprite : UIControl_Container {

	public bool alphaGradient = false;

	private List<UISprite> alignedSprites = new List<UISprite>();


	public UISprite GetSprite() {
		// This gives null without a DrawCall, without an atlas, or without a sprite of that id.
		UIControl_DrawCall drawCall = FindDrawCall();
		UITextureAtlas spriteAtlas = (drawCall != null) ? drawCall.atlas : null;
		return (spriteAtlas != null) ? spriteAtlas.FindSprite(info.spriteId) : null;
	}


	public void AddAlignedSprite(UISprite sprite) {
		// Duplicates are kept and drawn twice.
		alignedSprites.Add(sprite);
		DrawCallChanged();
	}


	public void ClearAlignedSprites() {
		alignedSprites.Clear();
		DrawCallChanged();
	}


	// Own rect joined with the aligned sprites' rects, relative to the parent
	public Rect combinedDimensions {
		get {
			// A 64x64 sprite at 0,0 with a 128x32 aligned sprite gives -32,0,128,64.
			Rect r = dimensions;
			float x0 = r.xMin, y0 = r.yMin, x1 = r.xMax, y1 = r.yMax;
			UISprite sprite = GetSprite();
			for (int i = 0; i < alignedSprites.Count; i++) {
				Rect a = AlignedRect(r, sprite, alignedSprites[i]);
				x0 = Mathf.Min(x0, a.xMin);
				y0 = Mathf.Min(y0, a.yMin);
				x1 = Mathf.Max(x1, a.xMax);
				y1 = Mathf.Max(y1, a.yMax);
			}
			return new Rect(x0, y0, x1 - x0, y1 - y0);
		}
	}


	private static Rect AlignedRect(Rect spriteRect, UISprite sprite, UISprite aligned) {
		// The pivots coincide. A 16x16 sprite aligned to a 64x64 one at 0,0 sits at 24,24,
		// centred. Without a sprite, the pivot is the rect's corner.
		float pivotX = spriteRect.x + ((sprite != null) ? sprite.GetXOffset() : 0.0f);
		float pivotY = spriteRect.y + ((sprite != null) ? sprite.GetYOffset() : 0.0f);
		return new Rect(pivotX - aligned.GetXOffset(), pivotY - aligned.GetYOffset(), aligned.originalWidth, aligned.originalHeight);
	}


	public override void Redimension() {
		base.Redimension();

		// The position is kept and the size becomes the sprite's pixel size. Without a sprite, the
		// size stays.
		UISprite sprite = info.preserveSpriteDimensions ? GetSprite() : null;
		if (sprite != null)
			dimensions = new Rect(dimensions.x, dimensions.y, sprite.originalWidth, sprite.originalHeight);
	}


	// Fits the sprite's aspect ratio inside the current dimensions
	public override void DoPreserveAspect() {
		UISprite sprite = GetSprite();
		// A zero height is skipped, because the aspect divides by it.
		if (sprite == null || sprite.originalHeight == 0)
			return;

		float aspect = (float)sprite.originalWidth / sprite.originalHeight;
		// For a 200x100 sprite (aspect 2), 300x100 becomes 200x100 and 100x100 becomes 100x50.
		if (width > height * aspect)
			width = height * aspect;
		else
			height = width / aspect;
	}


	protected internal override void AddQuads(UIControl_DrawCall drawCall) {
		Rect r = ComputeRenderRect();
		UISprite sprite = GetSprite();

		// The control's own quad goes first, then the aligned sprites in the order they were
		// added.
		AddSpriteQuad(drawCall, r, sprite);
		for (int i = 0; i < alignedSprites.Count; i++)
			AddSpriteQuad(drawCall, AlignedRect(r, sprite, alignedSprites[i]), alignedSprites[i]);
	}


	protected void AddSpriteQuad(UIControl_DrawCall drawCall, Rect r, UISprite sprite) {
		// A missing sprite still draws its quad, with every UV at zero.
		Vector2 uvMin = (sprite != null) ? sprite.GetMinUVs() : Vector2.zero;
		Vector2 uvMax = (sprite != null) ? sprite.GetMaxUVs() : Vector2.zero;

		// Swapping the UV bounds mirrors the texture within the same quad.
		if (info.flipUVsHorizontally) {
			float t = uvMin.x;
			uvMin.x = uvMax.x;
			uvMax.x = t;
		}
		if (info.flipUVsVertically) {
			float t = uvMin.y;
			uvMin.y = uvMax.y;
			uvMax.y = t;
		}

		drawCall.AddQuad(r, -info.sortOrder, uvMin, uvMax, info.GetColor(Color.white), alphaGradient);
	}
}
}
