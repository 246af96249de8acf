/*
 * Renders a game object as one animated sprite draw call plus an optional spot shadow draw call.
 * Subclasses supply the atlas, material, current frame and shadow settings. Each Update creates
 * the draw calls if they are missing, swaps the mesh only when the frame changes, then sets the
 * map position and z-offset. Built meshes go into a static cache that every instance shares, so a
 * frame built once is reused by key instead of rebuilt. DestroyDrawCalls clears the draw calls and
 * the last-frame key, so the next Update builds everything again.
 */
using UnityEngine;
using System.Collections.Generic;
using Priralin;

public abstract class RenderObject_SpriteAnim : RenderObject_Renderable {

	/// <summary>
	/// -1 means no frame has been applied yet, so the first UpdateAnimFrame always sets a mesh.
	/// </summary>
	private int lastFrameHashCode = -1;

	private UIControl_DrawCall shadowDrawCall;

	public delegate float ZOffsetFunc(Vector3 pos);

	protected Vector2 additionalOffset = Vector2.zero;

	private ZOffsetFunc zOffsetFunc;

	public RenderObject_SpriteAnim(DEObject obj) : base(obj) {
		// Passing null installs DefaultZOffsetFunc, so zOffsetFunc is never null when
		// UpdateDrawOrder calls it.
		SetZOffsetFunc(null);
	}

	protected abstract string atlasPath { get; }
	protected abstract string materialPath { get; }
	protected virtual bool flipHorizontally { get { return false; } }
	protected abstract bool showSpotShadow { get; }
	protected abstract UISprite currentFrame { get; }
	protected virtual float zOffsetTweak { get { return 0; } }

	protected abstract float spotShadowSizePixels { get; }

	public void SetZOffsetFunc(ZOffsetFunc f)
	{
		if (f != null) {
			zOffsetFunc = f;
		} else {
			zOffsetFunc = DefaultZOffsetFunc;
		}
	}

	public override void Update()
	{
		base.Update();

		// This returns at once after the first successful call, and it has to come before
		// UpdateAnimFrame, which uses drawCall.
		CreateDrawCalls();

		UpdateAnimFrame();

		UpdatePosition();
		UpdateDrawOrder();

		if (drawCall != null) {
			drawCall.UpdateGameObjectPosition();
		}
	}

	/// <summary>
	/// The key is the sprite id hash, doubled when the sprite is flipped. The cache is shared by
	/// all instances and never pruned here.
	/// </summary>
	static Dictionary<int, Mesh> cachedMeshes = new Dictionary<int, Mesh>();

	protected void CreateDrawCalls()
	{
		if (drawCall != null) {
			return;
		}

		drawCall = UISystem.CreateControl<UIControl_DrawCall>("spriteAnimTemplate");

		if (drawCall == null || deObject == null) {
			Debug.LogError("Unable to create drawcall");
			return;
		}

		drawCall.MakeInfoUnique().id = deObject.objectTypeId;

		UISystem.GetAtlasFromPath(atlasPath);
		drawCall.MakeInfoUnique();
		drawCall.info.atlasId = UISystem.MakeIdFromResourcePath(atlasPath);
		drawCall.info.materialPath = materialPath;
		drawCall.info.size = "1,1";

		UIControl_Sprite sprite = drawCall.FindControl<UIControl_Sprite>(true);
		if (sprite == null) {
			Debug.Log("Unable to find sprite control");
			return;
		}

		UpdatePosition();

		// The draw call sits in the map tree only long enough for one Update, then comes out
		// again.
		Map.mapRoot.Add(drawCall);
		drawCall.Update();
		Map.mapRoot.Remove(drawCall, false);

		if (shadowDrawCall == null && showSpotShadow)
		{
			// The shadow is built only when the "spotShadows" preference is 1, and an unset
			// preference counts as 1.
			if (PlayerPrefs.GetInt("spotShadows", 1) == 1)
			{
				CreateShadowDrawcall();
			}
		}
	}

	protected void CreateShadowDrawcall()
	{
		if (shadowDrawCall != null) {
			return;
		}

		shadowDrawCall = UISystem.CreateControl<UIControl_DrawCall>("unit_spotShadow");

		if (shadowDrawCall == null || deObject == null) {
			Debug.LogError("Unable to create shadowDrawCall");
			return;
		}

		shadowDrawCall.MakeInfoUnique();
		// The shadow is square; a size of 24 gives "24,24".
		shadowDrawCall.info.size = (spotShadowSizePixels) + "," + (spotShadowSizePixels);
		// The shadow is also the only draw call added to the map root for good, which is why
		// DestroyDrawCalls takes it out with RemoveFromTree.
		shadowDrawCall.info.zOffset = RenderZOffsets.SPOT_SHADOWS;

		Map.mapRoot.Add(shadowDrawCall);
	}

	protected void DestroyDrawCalls()
	{
		if (shadowDrawCall != null) {
			shadowDrawCall.RemoveFromTree();
			shadowDrawCall = null;
		}

		if (drawCall != null) {
			drawCall.OnRemove();
			drawCall = null;
		}
		// Clearing the key makes the next UpdateAnimFrame put a mesh on the new draw call, even if
		// the frame is the same.
		lastFrameHashCode = -1;
	}

	protected void UpdateAnimFrame()
	{
		bool flipUVsHorizontally = flipHorizontally;
		UISprite sprite = currentFrame;
		if (sprite != null) {
			// An id hash of 7 gives key 7 unflipped and 14 flipped.
			int hashCode = sprite.id.GetHashCode () * (flipUVsHorizontally ? 2 : 1);
			if (hashCode != lastFrameHashCode) {
				if (cachedMeshes.ContainsKey(hashCode)) {
					// Assigning sharedMesh uses the cached mesh directly; it is not copied per
					// instance.
					drawCall.GetGameObject().GetComponent<MeshFilter>().sharedMesh = cachedMeshes[hashCode];
				} else {
					float spriteScale = 1f;

					// A fresh mesh gives the rebuild below somewhere to write, so it cannot
					// overwrite a mesh already in the cache.
					drawCall.GetGameObject().GetComponent<MeshFilter>().mesh = new Mesh();

					UIControl_Sprite drawCallSprite = drawCall.FindControl<UIControl_Sprite>(true);
					drawCallSprite.MakeInfoUnique();
					drawCallSprite.info.spriteId = sprite.id;
					drawCallSprite.info.size = (sprite.originalWidth * spriteScale) + "," + (sprite.originalHeight * spriteScale);
					drawCallSprite.info.flipUVsHorizontally = flipUVsHorizontally;

					float offsetX = -sprite.GetXOffset();

					if (flipUVsHorizontally) {
						// Mirrors the offset within the sprite width: width 40 and X offset 5 give
						// -5 unflipped and -35 flipped.
						offsetX = -sprite.originalWidth - offsetX;
					}

					drawCallSprite.info.offset = (offsetX * spriteScale) + "," + (-sprite.GetYOffset() * spriteScale);

					drawCallSprite.ClearAlignedSprites();

					// Extra sprites are looked up by name in the draw call's atlas; names it
					// cannot find are skipped.
					for (int i = 0; sprite.additionalSprites != null && i < sprite.additionalSprites.Length; i++) {
						UISprite additionalSprite = drawCall.atlas.FindSprite(sprite.additionalSprites[i]);
						if (additionalSprite != null) {
							drawCallSprite.AddAlignedSprite(additionalSprite);
						}
					}

					drawCall.Realign();
					drawCall.Update();
					// The mesh is cached only after Realign and Update have filled it.
					cachedMeshes.Add(hashCode, drawCall.GetGameObject().GetComponent<MeshFilter>().mesh);
				}

				lastFrameHashCode = hashCode;
			}
		}
	}

	float DefaultZOffsetFunc(Vector3 pos) {
		return ComputeZOffset(pos) + zOffsetTweak;
	}

	public void UpdateDrawOrder()
	{
		if (drawCall == null)
		{
			return;
		}
		drawCall.info.zOffset = zOffsetFunc(deObject.position3D);
	}

	public void UpdatePosition()
	{
		if (drawCall == null)
		{
			return;
		}
		// The sprite follows the 3D position; the shadow stays on the 2D ground position.
		Vector2 v = Map.MapToUI(deObject.position3D);
		drawCall.position = v + additionalOffset;

		if (shadowDrawCall != null) {
			shadowDrawCall.position = Map.MapToUI(deObject.position2D);
		}
	}

	public override void Shutdown()
	{
		DestroyDrawCalls();
		base.Shutdown();
	}

	public override void Reposition () {
		UpdatePosition();
		UpdateDrawOrder();
		base.Reposition();
	}

	public override void ApplyTintColor(Color tintColor)
	{
		// Tinting only touches a draw call that already has its own unique material.
		if (drawCall != null && drawCall.uniqueMaterial != null) {
			drawCall.uniqueMaterial.color = tintColor;
		}
		if (shadowDrawCall != null && shadowDrawCall.uniqueMaterial != null) {
			shadowDrawCall.uniqueMaterial.color = tintColor;
		}
		base.ApplyTintColor(tintColor);
	}

	public override UIControl_DrawCall GetDrawCall()
	{
		return drawCall;
	}

}
