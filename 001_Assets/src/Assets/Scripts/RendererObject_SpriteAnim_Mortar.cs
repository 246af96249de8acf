using UnityEngine;
using Priralin;

/// <summary>
/// Animates a mortar from the "mortar" sprites in its atlas, using anim "l_" plus its level. Update
/// rebuilds the player and draw calls when the level changes, or when there is no draw call while
/// hit points are above zero, and removes both at zero. Frames tagged "wait" hold until the mortar
/// fires, then step one frame forward. Update_Effects plays the destruction effect once in battle
/// and a shake on each hit-point drop.
/// </summary>
public class RenderObject_SpriteAnim_Mortar : RenderObject_SpriteAnim {

	SpriteAnimPlayer animPlayer;

	bool isDestroyed;

	/// <summary>
	/// Updated every frame, unlike in RenderObject_Structure, so every drop starts a shake; it
	/// starts at zero, so the first frame never shakes.
	/// </summary>
	float previousHitpoints;

	/// <summary>
	/// Starts at -1 so the first Update always builds the player and draw calls.
	/// </summary>
	int lastKnownLevel = -1;

	public RenderObject_SpriteAnim_Mortar(DEObject obj) : base(obj) {
	}

	protected override bool showSpotShadow  { get { return false; } }
	protected override float spotShadowSizePixels { get { return 0; } }

	protected override string atlasPath { get { return deObject.spreadsheet.atlasPath; } }

	protected override string materialPath { get { return deObject.spreadsheet.materialPath; } }

	protected override UISprite currentFrame {
		get {
			return animPlayer == null ? null : animPlayer.GetCurrentFrame();
		}
	}

	void DestroyAnimPlayer()
	{
		if (animPlayer != null) {
			animPlayer = null;
		}
	}

	void CreateAnimPlayer()
	{
		if (animPlayer == null) {
			animPlayer = SpriteAnimPlayer.Create(atlasPath, "mortar");
			// Levels below 1 use l_1, so level 0 gives "l_1" and level 3 gives "l_3".
			string animName = "l_" + (deObject.level >= 1 ? deObject.level : 1);
			animPlayer.SetAnim(animName);
		}
	}

	public override void Update()
	{
		if (lastKnownLevel != deObject.level || (drawCall == null && deObject.hitPoints > 0)) {
			DestroyDrawCalls();
			DestroyAnimPlayer();
			CreateAnimPlayer();
			CreateDrawCalls();
			lastKnownLevel = deObject.level;
		}

		if (deObject.hitPoints <= 0 && drawCall != null) {
			DestroyDrawCalls();
			DestroyAnimPlayer();
		}

		if (animPlayer != null) {
			// A "wait" frame does not advance with time; the frame number is stepped by one only
			// on a frame where the mortar fired.
			if (currentFrame != null && currentFrame.tags == "wait") {
				if ((deObject as DEObject_Mortar).shotThisFrame) {
					animPlayer.SetFrameNumber(animPlayer.GetCurrentFrameNumber() + 1);
				}
			} else {
				animPlayer.Update(deObject);
			}
		}

		if (drawCall != null) {
			UpdateAnimFrame();
			UpdatePosition();
			UpdateDrawOrder();
		}

		Update_Effects();
	}

	void Update_Effects() {
		if (isDestroyed == false && deObject.hitPoints == 0 && deObject.world != null && deObject.world.battleMode) {
			isDestroyed = true;
			RenderObject_Structure.DoStructureDestroyedEffect(deObject);
		}

		if (previousHitpoints > deObject.hitPoints && GetDrawCall() != null)
		{
			UIHandler_ShakeBuildingEffect effect = GetDrawCall().FindHandler<UIHandler_ShakeBuildingEffect>();
			if (effect == null)
			{
				effect = new UIHandler_ShakeBuildingEffect();
				GetDrawCall().AddHandler(effect);
			}
			effect.Start();
		}
		previousHitpoints = deObject.hitPoints;
	}

	/// <summary>
	/// Destroys the drawcall which will be recreated on next update
	/// </summary>
	public override void Recreate()
	{
		// The next Update sees no draw call and rebuilds both the draw calls and a new anim
		// player.
		base.Recreate();
		DestroyDrawCalls();
	}
}
