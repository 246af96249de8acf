/*
 * Renders an object with one sprite animation whose atlas, sprite base name, animation name,
 * material, spot shadow and depth tweak are fixed at construction and served through the
 * overridden base properties. The constructor starts the player, and Update advances it with the
 * object after the base update. Recreate drops the draw calls and builds a new player from the
 * stored settings.
 */
using UnityEngine;
using Priralin;

public class RenderObject_SpriteAnim_SimpleAnim : RenderObject_SpriteAnim {

	SpriteAnimPlayer animPlayer;

	string _atlasPath;
	string _baseName;
	string _animName;
	string _materialPath;
	bool _showSpotShadow;
	float _spotShadowSizePixels;
	float _zOffsetTweak;

	protected override string atlasPath { get { return _atlasPath; } }
	protected override string materialPath { get { return _materialPath; } }
	protected override bool showSpotShadow { get { return _showSpotShadow; } }
	protected override float spotShadowSizePixels { get { return _spotShadowSizePixels; } }
	protected override float zOffsetTweak { get { return _zOffsetTweak; } }

	public RenderObject_SpriteAnim_SimpleAnim(DEObject obj, string atlasPath, string baseName, string animName, string materialPath, bool showSpotShadow, float shadowSizePixels, float zOffsetTweak = 0) : base(obj) {
		_atlasPath = atlasPath;
		_baseName = baseName;
		_animName = animName;
		_materialPath = materialPath;
		_showSpotShadow = showSpotShadow;
		_spotShadowSizePixels = shadowSizePixels;
		_zOffsetTweak = zOffsetTweak;
		animPlayer = null;
		StartAnim();
	}

	protected override UISprite currentFrame {
		get {
			return animPlayer.GetCurrentFrame();
		}
	}

	void StartAnim()
	{
		animPlayer = SpriteAnimPlayer.Create(_atlasPath, _baseName);
		animPlayer.SetAnim(_animName);
	}

	public override void Update()
	{
		base.Update();
		animPlayer.Update(deObject);
	}

	/// <summary>
	/// Destroys the drawcall which will be recreated on next update
	/// </summary>
	public override void Recreate()
	{
		base.Recreate();
		DestroyDrawCalls();
		// The old player is cleared and StartAnim makes a new one with SpriteAnimPlayer.Create, so
		// the animation begins again rather than resuming where it was.
		animPlayer = null;
		StartAnim();
	}
}
