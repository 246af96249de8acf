/*
 * Draws the floor under a defensive structure as two draw calls, one of which carries a hatch
 * sprite and a status light; it is built only while the structure has hit points. Update finds the
 * structure's defensive renderer lazily and reads its state to choose the hatch and light sprites.
 * It rebuilds the draw calls when hit points cross zero or the level changes, and it swaps both to
 * a black-and-white shader while the structure is off the network. The draw calls stay detached
 * from the map root and are attached only briefly so they can lay out.
 */
using UnityEngine;
using Priralin;

public class RenderObject_DefensiveStructureFloor : RenderObject
{
	private UIControl_DrawCall frontDC;
	private UIControl_DrawCall backDC;
	private UIControl_Sprite hatchControl;
	private UIControl_Sprite lightControl;
	/// <summary>
	/// Last frame's hit points and level. Both start at 0, so a live structure counts as just
	/// rebuilt on its first update.
	/// </summary>
	protected float previousHitpoints;
	protected int previousLevel;
	/// <summary>
	/// True once the black-and-white shader is applied. New draw calls reset it, so the shader is
	/// reapplied to them.
	/// </summary>
	private bool bwStatus;
	private RenderObject_DefensiveStructure defSprite;
	private bool needsRebuild = true;

	public RenderObject_DefensiveStructureFloor(DEObject_Structure o) : base(o)
	{
	}

	protected void CreateRender()
	{
		// A destroyed structure gets no floor; the fields stay null, and Update then skips the
		// per-frame sprite updates.
		if (this.deObject.hitPoints <= 0f)
		{
			return;
		}
		if (this.frontDC != null || this.backDC != null)
		{
			DEDebug.LogError("Draw calls already created?");
			return;
		}
		// frontDC is built from the "ds_floor_back" sprite and backDC from "ds_floor_front";
		// Reposition places frontDC 0.01 above and backDC 0.01 below the structure's z offset.
		this.frontDC = this.CreateDrawCall("ds_floor_back");
		this.backDC = this.CreateDrawCall("ds_floor_front");
		this.hatchControl = UISystem.CreateControl<UIControl_Sprite>("spriteTemplate");
		this.hatchControl.MakeInfoUnique().id = "hatch";
		this.frontDC.Add<UIControl_Sprite>(this.hatchControl,true,-1);
		this.lightControl = UISystem.CreateControl<UIControl_Sprite>("spriteTemplate");
		this.lightControl.MakeInfoUnique().id = "light";
		this.frontDC.Add<UIControl_Sprite>(this.lightControl,true,-1);
		this.UpdateHatch();
		this.UpdateLight();
		this.Reposition();
		// Each draw call is attached to the map root for a single Update and then removed again.
		Map.mapRoot.Add<UIControl_DrawCall>(this.frontDC,true,-1);
		Map.mapRoot.Add<UIControl_DrawCall>(this.backDC,true,-1);
		this.frontDC.Update();
		this.backDC.Update();
		Map.mapRoot.Remove(this.frontDC,false);
		Map.mapRoot.Remove(this.backDC,false);
	}

	private void UpdateHatch()
	{
		string hatchSpriteId = "hatch_a_open";
		// The closed hatch shows while the body is Closed or Open; any transition, or no body
		// found yet, shows the open hatch.
		if (this.defSprite != null && (this.defSprite.state == RenderObject_DefensiveStructure.State.Closed || this.defSprite.state == RenderObject_DefensiveStructure.State.Open))
		{
			hatchSpriteId = "hatch_a_closed";
		}
		// Sprite, offset and layout are redone only when the chosen id changes. The control is
		// re-added, and frontDC is briefly parented to the map root for Realign and Update.
		if (this.hatchControl.info.spriteId != hatchSpriteId)
		{
			UITextureAtlas atlas = this.frontDC.atlas;
			UISprite hatchSprite = atlas.FindSprite(hatchSpriteId);
			this.hatchControl.info.align = "top left";
			this.hatchControl.info.preserveSpriteDimensions = true;
			this.hatchControl.info.offset = -hatchSprite.GetXOffset() + "," + -hatchSprite.GetYOffset();
			this.hatchControl.info.spriteId = hatchSprite.id;
			this.hatchControl.RemoveFromTree();
			this.frontDC.Add<UIControl_Sprite>(this.hatchControl,true,-1);
			this.frontDC.parent = Map.mapRoot;
			this.frontDC.Realign();
			this.frontDC.Update();
			this.frontDC.parent = null;
		}
	}

	private void UpdateLight()
	{
		string lightSpriteId = "light_orange_on";
		// Blue when Closed, red when Open, orange during transitions or before the body is found.
		if (this.defSprite != null && this.defSprite.state == RenderObject_DefensiveStructure.State.Closed)
		{
			lightSpriteId = "light_blue_on";
		}
		if (this.defSprite != null && this.defSprite.state == RenderObject_DefensiveStructure.State.Open)
		{
			lightSpriteId = "light_red_on";
		}
		if (this.lightControl.info.spriteId != lightSpriteId)
		{
			UITextureAtlas atlas = this.frontDC.atlas;
			UISprite lightSprite = atlas.FindSprite(lightSpriteId);
			this.lightControl.info.align = "top left";
			this.lightControl.info.preserveSpriteDimensions = true;
			this.lightControl.info.offset = -lightSprite.GetXOffset() + "," + -lightSprite.GetYOffset();
			this.lightControl.info.spriteId = lightSprite.id;
			this.lightControl.RemoveFromTree();
			this.frontDC.Add<UIControl_Sprite>(this.lightControl,true,-1);
			this.frontDC.parent = Map.mapRoot;
			this.frontDC.Realign();
			this.frontDC.Update();
			this.frontDC.parent = null;
		}
	}

	private UIControl_DrawCall CreateDrawCall(string spriteId)
	{
		UIControl_DrawCall floorDrawCall = UISystem.CreateControl<UIControl_DrawCall>("mapDrawCall");
		floorDrawCall.MakeInfoUnique();
		floorDrawCall.info.size = "1,1";
		floorDrawCall.info.align = "top left";
		UITextureAtlas atlas = Map.mapTiles.atlas;
		UISprite floorSprite = atlas.FindSprite(spriteId);
		UIControl_Sprite spriteControl = UISystem.CreateControl<UIControl_Sprite>("spriteTemplate");
		spriteControl.MakeInfoUnique();
		spriteControl.info.spriteId = floorSprite.id;
		// Size comes from the sprite's original dimensions, and the offset negates its atlas
		// offsets.
		spriteControl.info.size = floorSprite.originalWidth + "," + floorSprite.originalHeight;
		spriteControl.info.align = "top left";
		spriteControl.info.offset = -floorSprite.GetXOffset() + ", " + -floorSprite.GetYOffset();
		floorDrawCall.Add<UIControl_Sprite>(spriteControl,true,-1);
		this.bwStatus = false;
		return floorDrawCall;
	}

	protected void DestroyRender()
	{
		if (this.frontDC != null)
		{
			this.frontDC.OnRemove();
			// frontDC and backDC are created and destroyed together, so only frontDC is checked.
			this.backDC.OnRemove();
			this.frontDC = null;
			this.backDC = null;
			this.bwStatus = false;
		}
	}

	public override void Shutdown()
	{
		base.Shutdown();
		this.DestroyRender();
	}

	public override void Reposition()
	{
		Vector2 p2D = Map.MapToUI(this.deObject.position2D);
		this.frontDC.MakeInfoUnique().offset = p2D.x + "," + p2D.y;
		this.frontDC.position = p2D;
		this.frontDC.info.zOffset = RenderObject.ComputeZOffset(this.deObject.position2D,RenderZOffsets.STRUCTURES_BACK,RenderZOffsets.STRUCTURES_FRONT) + 0.01f;
		this.backDC.MakeInfoUnique().offset = p2D.x + "," + p2D.y;
		this.backDC.position = p2D;
		this.backDC.info.zOffset = RenderObject.ComputeZOffset(this.deObject.position2D,RenderZOffsets.STRUCTURES_BACK,RenderZOffsets.STRUCTURES_FRONT) - 0.01f;
		base.Reposition();
	}

	public override void ApplyTintColor(Color tintColor)
	{
		if (this.frontDC != null && this.backDC != null)
		{
			this.frontDC.uniqueMaterial.color = tintColor;
			this.backDC.uniqueMaterial.color = tintColor;
		}
	}

	public override void Update()
	{
		// The body's renderer is looked up lazily from the structure's render object and kept once
		// found.
		if (this.defSprite == null && this.deObject.renderObject != null)
		{
			this.defSprite = (this.deObject.renderObject as RenderObject_DefensiveStructure);
		}
		bool justDestroyed = this.previousHitpoints > 0f && this.deObject.hitPoints <= 0f;
		bool justRebuilt = this.previousHitpoints <= 0f && this.deObject.hitPoints > 0f;
		bool levelChanged = this.previousLevel != this.deObject.level;
		// For example, hit points going from 50 to 0 set justDestroyed, so the floor is destroyed
		// and CreateRender then builds nothing.
		if (justDestroyed || justRebuilt || levelChanged)
		{
			this.needsRebuild = true;
		}
		if (this.needsRebuild)
		{
			this.DestroyRender();
			this.CreateRender();
			this.needsRebuild = false;
		}
		this.previousHitpoints = this.deObject.hitPoints;
		this.previousLevel = this.deObject.level;
		this.UpdateBWShader();
		if (this.frontDC != null)
		{
			this.UpdateHatch();
			this.UpdateLight();
		}
		if (this.frontDC != null)
		{
			this.frontDC.UpdateGameObjectPosition();
		}
		if (this.backDC != null)
		{
			this.backDC.UpdateGameObjectPosition();
		}
	}

	private void UpdateBWShader()
	{
		if (this.frontDC == null || this.backDC == null)
		{
			return;
		}
		// Shaders are swapped only when the connection status changes, not every frame.
		bool disconnected = !(this.deObject as DEObject_Structure).IsConnectedToNetwork();
		if (this.bwStatus == disconnected)
		{
			return;
		}
		if (disconnected)
		{
			this.frontDC.ForceShader("UITransparentBW");
			this.backDC.ForceShader("UITransparentBW");
		}
		else
		{
			this.frontDC.ForceShader("UITransparent");
			this.backDC.ForceShader("UITransparent");
		}
		this.bwStatus = disconnected;
	}
}
