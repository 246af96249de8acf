/*
 * Draws a static building as one draw call made from its level sprite plus any extra sprites
 * listed in its spreadsheet. It also attaches child render objects for floor, health, upgrade,
 * occupancy and party displays, chosen by battle mode and object type. Each Update compares hit
 * points and level with what is on screen: at zero hit points it drops the draw call and structure
 * anims, and it rebuilds them when hit points return or the level changes. It plays the
 * destruction effect once in battle and starts a shake whenever hit points fall. Subclasses can
 * change sprite choice, draw call creation and the post-creation hook.
 */
using System.Collections.Generic;
using Priralin;
using UnityEngine;

// Normal static bulding
public class RenderObject_Structure : RenderObject_Renderable {
	/// <summary>
	/// Level the current draw call was built for; Update rebuilds whenever deObject.level differs
	/// from it.
	/// </summary>
	protected int displayedLevel;

	/// <summary>
	/// Added to the computed z offset in UpdateDrawOrder; a subclass must set it before
	/// CreateDrawCall for it to take effect.
	/// </summary>
	protected float zOffsetTweak;

	/// <summary>
	/// True once the destruction effect has played, or from construction if hit points start at
	/// zero, so the effect plays at most once.
	/// </summary>
	bool isDestroyed;

	/// <summary>
	/// Only ever lowered: a shake starts only when hit points fall below the lowest value recorded
	/// so far.
	/// </summary>
	float previousHitpoints = -1;

	public bool allowStructureDestroyedEffect = true;

	public RenderObject_Structure(DEObject_Structure obj) : base(obj) {
        if (deObject.hitPoints == 0)
        {
            isDestroyed = true;
        }

        previousHitpoints = deObject.hitPoints;

		// Only structures whose spreadsheet does not ignore connectivity get this handler and,
		// outside battle, the road collect bubble.
		if (!deObject.spreadsheet.ignoreConnectivity)
		{
			AddHandler(new RenderObjectHandler_BWWhenDisabled());
		}

		if (obj != null && obj.world != null && !obj.spreadsheet.ignoreConnectivity && !obj.world.battleMode)
		{
			AddChild(new RenderObject_RoadCollectBubble(obj));
		}
		AddChild(new RenderObject_Floor(obj));

		if (obj.spreadsheet.useScaffolding)
		{
			AddChild (new RenderObject_Hoardings(obj));
		}
		AddChild (new RenderObject_ProgressBar_Health(obj));

		if (obj != null && obj.world != null && !obj.world.battleMode) {
			AddChild(new RenderObject_ProgressBar_Upgrade(obj));
			AddChild(new RenderObject_TimeDisplay_Upgrade(obj));
		}

		// Occupation meters
		if (deObject != null && deObject.world != null && !deObject.world.battleMode && obj is DEObject_UnitStorage && !(obj is DEObject_Hutch)) {
			AddChild (new RenderObject_BuildingOccupationMeter(obj));
		}

		// Party Timers
		if (obj is DEObject_UnitStorage && ((DEObject_UnitStorage)obj).canThrowParty) {
			if (obj.world == null || !obj.world.battleMode)
			{
				AddChild (new RenderObject_TimeDisplay_Party(obj));
			}
		}
	}

	/// <summary>
	/// returns spriteId for current level
	/// </summary>
	public virtual string GetSpriteIdForLevel () {
		return (deObject as DEObject_Structure).GetSpriteIdForCurrentLevel();
	}

	/// <summary>
	/// returns sprite for current level
	/// </summary>
	public virtual UISprite GetSprite () {
		// A missing atlas gives null, which CreateDrawCallControl treats as a missing sprite.
		var atlas = (deObject as DEObject_Structure).GetTextureAtlas ();
		if (atlas != null) {
			return atlas.FindSprite(GetSpriteIdForLevel());
		}
		return null;
	}

	/// <summary>
	/// Checks for missing arg and creates a new drawcall object
	/// </summary>
	protected void CreateDrawCall () {
		// drawCall is null when no sprite exists; UpdatePosition and UpdateDrawOrder skip a null
		// draw call.
		drawCall = CreateDrawCallControl();
		UpdatePosition();
		Map.mapRoot.Add (drawCall);
		UpdateDrawOrder();
		// Recording the level here is what stops Update from rebuilding again on the next frame.
		displayedLevel = deObject.level;

		if (drawCall != null && drawCall.GetGameObject() != null)
		{
			drawCall.GetGameObject().isStatic = true;
		}

		// The order matters: position and draw order are set while attached to the map root, the
		// subclass hook runs, and then one Update runs before the control is detached.
		PostCreateDrawCall();

		if (drawCall != null) {
			drawCall.Update();
			drawCall.parent.Remove(drawCall, false);
		}
	}

	protected virtual void PostCreateDrawCall () {}

	public virtual UIControl_DrawCall CreateDrawCallControl () {
		UISprite sprite = GetSprite ();
		if (sprite == null) {
			GetSprite();
			DEDebug.LogError("Couldn't find sprite for object: " + deObject.objectTypeId + " level: " + deObject.level);
			return null;
		}

		if (deObject == null) {
			Debug.LogError("deObject is null");
			return null;
		}

		UIControl_DrawCall drawCallObject = new UIControl_DrawCall();
		drawCallObject.SetInfo(new UIControlInfo ());
		drawCallObject.MakeInfoUnique();
		drawCallObject.info.atlasId = UISystem.MakeIdFromResourcePath(deObject.spreadsheet.atlasPath);
		// A forceMaterial spreadsheet entry wins; otherwise the spreadsheet's materialPath is
		// used.
		drawCallObject.info.materialPath = deObject.spreadsheet.GetString("forceMaterial", deObject.spreadsheet.materialPath);
		drawCallObject.info.id = deObject.objectTypeId;
		drawCallObject.info.size = "1,1";

		var spriteDrawCalls = drawCallObject.Add (CreateAlignedSprite (sprite));

		int additionalSpriteIndex = 0;

		// Reads additionalSprite_0, _1 and so on until a key is missing. A "-" value adds nothing
		// but does not end the scan, so keys _0 = "a", _1 = "-", _2 = "b" with no _3 add a and b.
		// Sprites that cannot be found are logged and skipped.
		while (true) {
			string spriteKey = "additionalSprite_" + additionalSpriteIndex;

			string spriteId = deObject.spreadsheet.GetString(spriteKey);
			if (spriteId == null) {
				break;
			}

			if (spriteId != "-") {
				sprite = (deObject as DEObject_Structure).GetTextureAtlas().FindSprite(spriteId);
				if (sprite == null)
				{
					DEDebug.LogError("Unable to find sprite: " + spriteId);
				}
				else
				{
					spriteDrawCalls.AddAlignedSprite(sprite);
				}
			}

			additionalSpriteIndex++;
		}

		return drawCallObject;
	}

	/// <summary>
	/// Creates a UIControl_Sprite from a UISprite, can be added to a drawcall
	/// </summary>
	public static UIControl_Sprite CreateAlignedSprite(UISprite sprite)
	{
		if (sprite == null)
		{
			return null;
		}

		UIControl_Sprite spriteControl = new UIControl_Sprite();
		spriteControl.SetInfo(new UIControlInfo());
		spriteControl.info.spriteId = sprite.id;
		spriteControl.info.size = (sprite.originalWidth) + "," + (sprite.originalHeight);

		// With relativeCentre the offsets are just negated, so offsets 10,4 give -10,-4. Otherwise
		// the sprite is centred by half its original size first: a 100x60 sprite with offsets 10,4
		// gives -50+10, -30+4 = -40,-26.
		Vector2 spriteOffset = Vector2.zero;
		if (sprite.relativeCentre)
		{
			spriteOffset.x += -sprite.GetXOffset();
			spriteOffset.y += -sprite.GetYOffset();
		}
		else
		{
			DEDebug.LogWarning("!sprite.relativeCentre");
			spriteOffset = new Vector2(-(sprite.originalWidth * .5f), -(sprite.originalHeight * .5f));
			spriteOffset.x += sprite.GetXOffset();
			spriteOffset.y += sprite.GetYOffset();
		}

		// Offsets and sizes are stored in the control info as "x,y" strings.
		spriteControl.info.offset = spriteOffset.x + "," + spriteOffset.y;
		return spriteControl;
	}

	/// <summary>
	/// checks for existing drawcall and destroys it
	/// </summary>
	protected void DestroyDrawCall () {
		if (drawCall != null) {
			drawCall.OnRemove();
		}
		drawCall = null;
	}

	/// <summary>
	/// Update draw order
	/// </summary>
	public virtual void UpdateDrawOrder () {
		if (drawCall != null) {
			// Depth comes from the map position, with the per-object tweak added on top.
			drawCall.info.zOffset = ComputeZOffset(deObject.position2D) + zOffsetTweak;
		}
	}

	/// <summary>
	/// Update position
	/// </summary>
	public void UpdatePosition () {
		UISprite sprite = GetSprite ();

		// With no sprite for the current level the position is left unchanged.
		if (drawCall != null && deObject != null && sprite != null) {
			Vector2 v = Map.MapToUI(deObject.position2D);
			drawCall.info.offset = v.x + "," + v.y;
			drawCall.position = new Vector2(v.x, v.y);
		}
	}

	/// <summary>
	/// Expects a DEObject_Structure. Its size n picks the audio game_structure_destroyed_nxn and,
	/// unless the spreadsheet names an effect, Effects/BuildingDestroyed_nxn; size 3 gives the 3x3
	/// names.
	/// </summary>
	public static void DoStructureDestroyedEffect(DEObject obj)
	{
		int size = (obj as DEObject_Structure).structureSize;
		AudioManager.Play ("game_structure_destroyed_" + size + "x" + size, obj);

		string dieEffectName = obj.spreadsheet.structureDestroyedEffect;
		if (dieEffectName == null)
		{
			dieEffectName = "Effects/BuildingDestroyed_" + size + "x" + size;
		}
		RenderObjectManager.CreatePrefabEffect (dieEffectName, obj.position2D, 1);
		if (obj.spreadsheet.shakeCameraEffect)
		{
			RenderObjectManager.CameraShakeEffect();
		}
	}

	public override void Update()
	{
		base.Update();

		if (deObject == null)
		{
			return;
		}

		// Only the building sprite and the structure anims go away; other children such as the
		// floor stay.
		if (deObject.hitPoints <= 0 && drawCall != null) {
			DestroyDrawCall ();
			DestroyAnims();
		}

		// Also the first-frame path: the constructor builds no draw call, so the first Update with
		// hit points above zero creates it.
		if (deObject.hitPoints > 0 && drawCall == null) {
			CreateDrawCall ();
			RecreateAnims();
		}

		if (deObject.hitPoints > 0 && displayedLevel != deObject.level) {

			var structure = deObject as DEObject_Structure;
			// The level-up sound and effect are skipped while the structure is still upgrading or
			// below level 1, but the rebuild happens either way.
			if (!structure.upgrading && deObject.level >= 1) {
				AudioManager.Play("ui_structure_upgrade_complete", deObject);
				RenderObjectManager.CreatePrefabEffect("Effects/LevelUp", deObject.position2D, 1.5f);
			}
			DestroyDrawCall ();
			CreateDrawCall ();
			RecreateAnims();
		}

		// Needs exactly zero hit points, battle mode, the spreadsheet flag explodeWhenDestroyed
		// and allowStructureDestroyedEffect.
		if (isDestroyed == false && deObject.hitPoints == 0 && deObject.world != null && deObject.world.battleMode && deObject.spreadsheet.explodeWhenDestroyed && allowStructureDestroyedEffect) {
			isDestroyed = true;
			DoStructureDestroyedEffect(deObject);
		}

		if (previousHitpoints > deObject.hitPoints)
		{
			previousHitpoints = deObject.hitPoints;
			if (GetDrawCall() != null)
			{
				// An existing shake handler is reused, so repeated hits restart it instead of
				// stacking new ones.
				UIHandler_ShakeBuildingEffect effect = GetDrawCall().FindHandler<UIHandler_ShakeBuildingEffect>();
				if (effect == null)
				{
					effect = new UIHandler_ShakeBuildingEffect();
					GetDrawCall().AddHandler(effect);
				}
				effect.Start();
			}
		}

		if (drawCall != null) {
			drawCall.UpdateGameObjectPosition();
		}
	}

	public override void Shutdown()
	{
		// The draw call is released before the base shutdown runs.
		DestroyDrawCall ();
		base.Shutdown();
	}

	public override void Reposition () {
		UpdatePosition();
		UpdateDrawOrder();
		base.Reposition();
	}

	public override void ApplyTintColor(Color tintColor)
	{
		if (drawCall != null) {
			drawCall.uniqueMaterial.color = tintColor;
		}
		base.ApplyTintColor(tintColor);
	}

	/// <summary>
	/// Destroys the drawcall which will be recreated on next update
	/// </summary>
	public override void Recreate()
	{
		// Anims come back at once, but the draw call is rebuilt only on the next Update, through
		// the branch for hit points above zero with no draw call.
		base.Recreate();
		DestroyDrawCall ();
		RecreateAnims();
	}

	/// <summary>
	/// Destroy all of this objects RenderObject_SpriteAnims
	/// </summary>
	protected void DestroyAnims()
	{
		this.ShutdownAndRemoveChildrenOfType<RenderObject_SpriteAnim_StructureAnim>();
	}

	/// <summary>
	/// Destroy spriteAnims and create them again,
	/// useful when a level is upgraded and different anims should be shown
	/// </summary>
	protected void RecreateAnims()
	{
		// The spriteAnim key gets z tweak -0.1, and spriteAnimN gets (1+N) * -0.1, so spriteAnim0
		// gets -0.1 and spriteAnim1 gets -0.2. A "-" entry is skipped, but the numbering keeps
		// going.
		DestroyAnims();

		if (deObject.spreadsheet.spriteAnim != null)
		{
			AddChild (new RenderObject_SpriteAnim_StructureAnim(
				deObject,
				deObject.spreadsheet.atlasPath,
				deObject.spreadsheet.spritePrefix,
				deObject.spreadsheet.spriteAnim,
				deObject.spreadsheet.materialPath,
				false, 0, -.1f));
		}

		for (int i = 0; deObject.spreadsheet.GetString("spriteAnim" + i) != null; i++)
		{
			string animName = deObject.spreadsheet.GetString("spriteAnim" + i);
			if (animName != "-")
			{
				AddChild (new RenderObject_SpriteAnim_StructureAnim(
					deObject,
					deObject.spreadsheet.atlasPath,
					deObject.spreadsheet.spritePrefix,
					animName,
					deObject.spreadsheet.materialPath,
					false, 0, (1+i) * -.1f));
			}
		}
	}

	public override UIControl_DrawCall GetDrawCall()
	{
		return drawCall;
	}

	public override UIControl_DrawCall CreateGhostedVersion(Vector2 direction)
	{
		// On the Town_Home screen the ghost is built from the level 1 sprite. The real level is
		// restored before returning, and the first sprite control gets its own info tinted to 25%
		// alpha.
		int level = deObject.level;
		if (Game.currentScreenId == GameScreenId.Town_Home)
		{
			deObject.level = 1;
		}

		UIControl_DrawCall returnDC = CreateDrawCallControl();
		if (returnDC != null)
		{
			returnDC.FindControl<UIControl_Sprite>(true).MakeInfoUnique().SetColor(new Color(1, 1, 1, .25f));
		}

		deObject.level = level;

		return returnDC;
	}
}
