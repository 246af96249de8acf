using UnityEngine;
using Priralin;

/// <summary>
/// Draws a unit using the frames, atlas and flip of the unit's own animation player, with an
/// optional health bar. Update notices the move from alive to dead only once: it plays the die
/// sound and creates a shadow draw call. Units that are dead or marked shouldFadeOut fade out over
/// a fixed number of frames.
/// </summary>
public class RenderObject_SpriteAnim_Unit : RenderObject_SpriteAnim {

	int fadeOutFrames;

	DEObject_Unit unit;

	/// <summary>
	/// Starts true, so a unit that is created already dead plays no die sound.
	/// </summary>
	bool isDead = true;

	public RenderObject_SpriteAnim_Unit(DEObject_Unit obj) : base(obj) {
		unit = obj;

		if (obj.spreadsheet.displayHealthBar)
		{
			AddChild (new RenderObject_ProgressBar_Health(obj));
		}
		fadeOutFrames = 0;
	}

	public override void Update()
	{
		base.Update();

		if (deObject.hitPoints > 0) {
			isDead = false;
		} else {
			if (isDead == false) {
				if (deObject.hitPoints <= 0) {
					isDead = true;
					string sound = deObject.spreadsheet.dieAudioId;
					// A die audio id of "-" or an empty one means no sound.
					if (sound != "-" && sound.Length > 0) {
						AudioManager.Play (deObject.spreadsheet.dieAudioId, deObject);
					}
					CreateShadowDrawcall();
				}
			}
		}

		if (isDead || unit.shouldFadeOut) {
			Update_FadeOut();
		}
	}

	protected override string atlasPath { get { return objectAsUnit.animPlayer.data.atlasPath; } }

	protected override string materialPath { get { return deObject.spreadsheet.materialPath; } }

	protected override bool showSpotShadow  { get { return deObject.spreadsheet.useSpotShadow; } }
	protected override float spotShadowSizePixels { get { return deObject.spreadsheet.spotShadowSizePixels; } }

	protected override UISprite currentFrame {
		get {
			return objectAsUnit.animPlayer.GetCurrentFrame();
		}
	}

	protected override bool flipHorizontally
	{
		get
		{
			return objectAsUnit.animPlayer.flipHorizontally;
		}
	}

	DEObject_Unit objectAsUnit {
		get {
			return deObject as DEObject_Unit;
		}
	}

	void Update_FadeOut()
	{
		// For the first half of framesToLeave the unit stays opaque, and then alpha falls linearly
		// to zero. With 100 frames, frame 75 gives 1 - 25/50 = 0.5 and frame 100 gives 0. Vehicles
		// use 25 frames.
		int framesToLeave = 100;
		if (deObject is DEObject_Vehicle)
		{
			framesToLeave = framesToLeave / 4;
		}

		// shouldFadeOut skips the opaque half and jumps straight to the start of the fade.
		if (unit.shouldFadeOut && fadeOutFrames < framesToLeave / 2)
		{
			fadeOutFrames = framesToLeave / 2;
		}

		fadeOutFrames++;

		if (fadeOutFrames > framesToLeave / 2)
		{
			float alpha = 1.0f - (fadeOutFrames - (framesToLeave / 2.0f)) / (framesToLeave / 2.0f);
			// fadeOutFrames keeps growing after the fade ends, and the clamp holds alpha at zero.
			alpha = Mathf.Clamp01(alpha);

			Color tintColor = new Color(1, 1, 1, alpha);
			ApplyTintColor(tintColor);
		}
	}
}
