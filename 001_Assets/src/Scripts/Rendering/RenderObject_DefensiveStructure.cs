/*
 * Animates a defensive structure rising out of and sinking into the ground through a state machine
 * that Update steps each frame. Outside battle, a closed structure opens slowly after being
 * selected for over a second, and an open one closes again after ten unselected seconds. A battle
 * start, battle mode or a debug preference opens it quickly, and selecting the same structure
 * twice within 30 world updates quick-deploys every closed one. A single progress value given to
 * SetOpenCloseState sets the body's depth, its lightness and the position and shade of a lid draw
 * call built in PostCreateDrawCall. Any state but Closed snaps shut while shouldForceClosed holds.
 */
using Priralin;
using System;
using UnityEngine;

public class RenderObject_DefensiveStructure : RenderObject_Structure
{
	/// <summary>
	/// Closed and Open are resting states; Drill (5 s opening), QuickDeploy (0.25 s opening) and
	/// Closing (5 s) are timed transitions that end in Open or Closed.
	/// </summary>
	public enum State
	{
		Closed,
		Open,
		Closing,
		Drill,
		QuickDeploy
	}

	private Color appliedTint = Color.white;

	public RenderObject_DefensiveStructure.State state;

	private UIControl_DrawCall lidDrawCall;

	private float timer;

	/// <summary>
	/// Last progress value applied. -1 means nothing has been applied yet, so the next
	/// SetOpenCloseState call cannot be skipped as unchanged.
	/// </summary>
	private float currentAnimationDepth = -1f;

	/// <summary>
	/// Handle of the last deploy sound. Each new sound stops the previous one first, and -1 means
	/// none.
	/// </summary>
	private int audioHandle = -1;

	private int lastSelectedUpdateCount = -1;

	/// <summary>
	/// True when the structure must stay shut: a missile silo with no housed units, a structure
	/// being moved, a live structure off the network, or a force-disabled shooting structure.
	/// </summary>
	private bool shouldForceClosed
	{
		get
		{
			DEObject_MissileSilo silo = this.deObject as DEObject_MissileSilo;
			if (silo != null && silo.housedUnits.Size() <= 0)
			{
				return true;
			}
			DEObject_ShootingDefensiveStructure shooter = this.deObject as DEObject_ShootingDefensiveStructure;
			return (Input_StructureMovement.GetMovingStructures().Contains(this.deObject as DEObject_Structure) || (this.deObject.hitPoints > 0f && !(this.deObject as DEObject_Structure).IsConnectedToNetwork())) || (shooter != null && shooter.forceDisabled);
		}
	}

	public RenderObject_DefensiveStructure(DEObject_Structure deObject) : base(deObject)
	{
		// Drops the inherited black-and-white handler; disconnection is shown here by forcing the
		// structure closed, and the floor child swaps its own shader.
		this.RemoveFirstHandlerOfType<RenderObjectHandler_BWWhenDisabled>();
		this.AddChild(new RenderObject_DefensiveStructureFloor(deObject));
	}

	public override void Update()
	{
		base.Update();
		if (this.drawCall == null)
		{
			return;
		}
		RenderObject_DefensiveStructure.State state = this.state;
		if (state != RenderObject_DefensiveStructure.State.Closed)
		{
			if (state != RenderObject_DefensiveStructure.State.Open)
			{
				if (state != RenderObject_DefensiveStructure.State.Closing)
				{
					if (state == RenderObject_DefensiveStructure.State.Drill)
					{
						// Every state except Closed checks shouldForceClosed first and, if it is
						// set, jumps to fully closed with a forced redraw.
						if (this.shouldForceClosed)
						{
							this.SetOpenCloseState(0f, true);
							this.state = RenderObject_DefensiveStructure.State.Closed;
							this.timer = 0f;
						}
						else
						{
							this.timer += DE.gameFrameLength;
							// The progress input is timer/5, so 2.5 s gives 0.5; after 5 s the
							// state becomes Open.
							this.SetOpenCloseState(DE.SInterpolate(0f, 1f, this.timer / 5f), false);
							if (this.timer > 5f)
							{
								this.state = RenderObject_DefensiveStructure.State.Open;
								this.timer = 0f;
							}
						}
					}
					else if (state == RenderObject_DefensiveStructure.State.QuickDeploy)
					{
						if (this.shouldForceClosed)
						{
							this.SetOpenCloseState(0f, true);
							this.state = RenderObject_DefensiveStructure.State.Closed;
							this.timer = 0f;
						}
						else
						{
							this.timer += DE.gameFrameLength;
							this.SetOpenCloseState(DE.SInterpolate(0f, 1f, this.timer / 0.25f), false);
							if (this.timer > 0.25f)
							{
								this.state = RenderObject_DefensiveStructure.State.Open;
								this.timer = 0f;
							}
						}
					}
				}
				else
				{
					if (this.shouldForceClosed)
					{
						this.SetOpenCloseState(0f, true);
						this.state = RenderObject_DefensiveStructure.State.Closed;
						this.timer = 0f;
					}
					else
					{
						this.timer += DE.gameFrameLength;
						// Closing runs the same curve backwards with input 1 - timer/5, so 1 s in
						// gives 0.8.
						this.SetOpenCloseState(DE.SInterpolate(0f, 1f, 1f - this.timer / 5f), false);
						if (this.timer > 5f)
						{
							this.state = RenderObject_DefensiveStructure.State.Closed;
							this.timer = 0f;
						}
					}
				}
			}
			else if (this.shouldForceClosed)
			{
				this.SetOpenCloseState(0f, true);
				this.state = RenderObject_DefensiveStructure.State.Closed;
				this.timer = 0f;
			}
			else
			{
				this.SetOpenCloseState(1f, false);
				// The auto-close count runs only outside battle mode, with the debug preference
				// off and the structure unselected; selecting it pauses the count without
				// resetting it.
				if (!this.deObject.world.battleMode && PlayerPrefs.GetInt("Debug.DeployDefStructures") != 1 && !Input_StructureMovement.GetSelectedStructures().Contains(this.deObject as DEObject_Structure))
				{
					this.timer += DE.gameFrameLength;
					if (this.timer > 10f)
					{
						AudioManager.Stop(this.audioHandle);
						this.audioHandle = AudioManager.Play("game_defstructure_deployed", this.deObject);
						this.state = RenderObject_DefensiveStructure.State.Closing;
						this.timer = 0f;
					}
				}
			}
		}
		else
		{
			// A sound handle left from an earlier state is stopped once on entering Closed, and
			// the closed pose is then drawn with force.
			if (this.audioHandle >= 0)
			{
				AudioManager.Stop(this.audioHandle);
				this.audioHandle = -1;
				this.SetOpenCloseState(0f, true);
			}
			this.SetOpenCloseState(0f, false);
			if (!this.shouldForceClosed)
			{
				if (!this.deObject.world.battleMode && Input_StructureMovement.GetSelectedStructures().Contains(this.deObject as DEObject_Structure))
				{
					this.timer += DE.gameFrameLength;
					if (this.timer > 1f)
					{
						this.timer = 0f;
						this.state = RenderObject_DefensiveStructure.State.Drill;
						AudioManager.Stop(this.audioHandle);
						this.audioHandle = AudioManager.Play("game_defstructure_deployed", this.deObject);
						return;
					}
				}
				GameScreen_Town_Battle battleScreen = Game.currentScreen as GameScreen_Town_Battle;
				// Quick deploy starts when the battle screen reports that the battle has started,
				// when the debug preference is 1, or when the world is in battle mode with no
				// battle screen.
				if ((battleScreen != null && battleScreen.HasBattleStarted()) || PlayerPrefs.GetInt("Debug.DeployDefStructures") == 1 || (battleScreen == null && this.deObject.world.battleMode))
				{
					this.StartQuickDeploy();
				}
			}
		}
	}

	private void StartQuickDeploy()
	{
		this.timer = 0f;
		this.state = RenderObject_DefensiveStructure.State.QuickDeploy;
		AudioManager.Stop(this.audioHandle);
		this.audioHandle = AudioManager.Play("game_defstructure_quickdeploy", this.deObject);
	}

	public void UpdateBottomClip()
	{
		if (this.drawCall != null)
		{
			// Bottom edge of the footprint: the centre plus half the grid height in map space,
			// converted to UI and then passed through the local-to-world matrix as a direction, so
			// translation is ignored.
			Vector3 bottomEdge = new Vector3(this.deObject.position2D.x, this.deObject.position2D.y);
			bottomEdge.y += ((DEObject_Structure)this.deObject).gridArea.y / 2f;
			bottomEdge = Map.MapToUI(bottomEdge);
			bottomEdge = this.drawCall.GetGameObject().transform.localToWorldMatrix.MultiplyVector(bottomEdge);
			this.drawCall.uniqueMaterial.SetFloat("_ClipBottom", bottomEdge.y);
			if (this.lidDrawCall != null)
			{
				this.lidDrawCall.uniqueMaterial.SetFloat("_ClipBottom", bottomEdge.y);
			}
		}
	}

	public override void Reposition()
	{
		base.Reposition();
		this.timer = 0f;
		this.SetOpenCloseState(0f, true);
		this.UpdateBottomClip();
	}

	public override void Shutdown()
	{
		if (this.lidDrawCall != null)
		{
			this.lidDrawCall.RemoveFromTree();
			this.lidDrawCall = null;
		}
		base.Shutdown();
	}

	protected override void PostCreateDrawCall()
	{
		if (this.lidDrawCall != null)
		{
			this.lidDrawCall.RemoveFromTree();
			this.lidDrawCall = null;
		}
		this.drawCall.GetGameObject();
		this.drawCall.ForceShader("UITransparent (BottomClip)");
		UIControl_Sprite bodySpriteControl = this.drawCall.FindControl<UIControl_Sprite>(true);
		bodySpriteControl.alphaGradient = true;
		string lidSpriteId = this.deObject.spreadsheet.spritePrefix + "_lid";
		// A spreadsheet "lidSpriteId" entry overrides the default prefix plus "_lid". If the atlas
		// lacks that sprite, the lid control gets no sprite id.
		lidSpriteId = this.deObject.spreadsheet.GetString("lidSpriteId", lidSpriteId, false);
		UITextureAtlas atlas = this.drawCall.atlas;
		UISprite lidSprite = atlas.FindSprite(lidSpriteId);
		this.lidDrawCall = UISystem.CreateControl<UIControl_DrawCall>("spriteAnimTemplate");
		this.lidDrawCall.MakeInfoUnique().size = "1,1";
		this.lidDrawCall.info.align = "top left";
		this.lidDrawCall.info.zOffset = -0.0025f;
		UIControl_Sprite lidSpriteControl = this.lidDrawCall.FindControl<UIControl_Sprite>(true);
		lidSpriteControl.MakeInfoUnique();
		lidSpriteControl.info.id = "inner_sprite";
		lidSpriteControl.info.preserveSpriteDimensions = true;
		lidSpriteControl.info.align = "top left";
		lidSpriteControl.alphaGradient = true;
		if (lidSprite != null)
		{
			lidSpriteControl.info.offset = -lidSprite.GetXOffset() + "," + -lidSprite.GetYOffset();
			lidSpriteControl.info.spriteId = lidSprite.id;
		}
		this.drawCall.Add<UIControl_DrawCall>(this.lidDrawCall,true,-1);
		this.drawCall.Update();
		this.lidDrawCall.GetGameObject();
		this.lidDrawCall.ForceShader("UITransparent (BottomClip)");
		// Forces the next SetOpenCloseState call to reapply depth, lightness and lid to the new
		// draw calls.
		this.currentAnimationDepth = -1f;
		this.UpdateBottomClip();
	}

	public override void ApplyTintColor(Color tintColor)
	{
		base.ApplyTintColor(tintColor);
		if (this.lidDrawCall != null)
		{
			this.lidDrawCall.uniqueMaterial.color = tintColor;
		}
		this.SetOpenCloseState(this.currentAnimationDepth, false);
	}

	private float GetOpenCloseState()
	{
		return this.currentAnimationDepth;
	}

	private void SetOpenCloseState(float t, bool force = false)
	{
		// Maps t in [0,1] to three effects. Depth is (t-0.4)*5/3, so the body stays lowest until
		// t=0.4 and is fully raised at t=1. Lightness remaps t/0.8 (capped at 1) from the 0.6..1
		// range, so it rises from t=0.48 to full at t=0.8, with t=0.64 giving 0.5. The lid's
		// visible fraction is (0.3-t)/0.3: whole at 0 and gone from 0.3 on.
		t = Mathf.Clamp01(t);
		if (this.currentAnimationDepth == t && !force)
		{
			return;
		}
		this.SetDepth((t - 0.39999998f) * 1.6666666f);
		float amount = (t <= 0.8f) ? (t / 0.8f) : 1f;
		this.SetLightness((amount >= 0.6f) ? ((amount - 0.6f) / 0.39999998f) : 0f);
		this.SetLidPosition((t <= 0.3f) ? ((0.3f - t) / 0.3f) : 0f);
		this.currentAnimationDepth = t;
	}

	private void SetDepth(float depth)
	{
		// Inverts the input so that 1 means fully raised: input 1 gives z 0, and input 0 or below
		// gives z -2.8 before conversion to UI.
		depth = 1f - depth;
		depth = Mathf.Clamp01(depth);
		Vector3 uiPos = new Vector3(this.deObject.position2D.x, this.deObject.position2D.y);
		uiPos.z = -depth * 2.8f;
		uiPos = Map.MapToUI(uiPos);
		if (this.drawCall != null)
		{
			this.drawCall.position = new Vector2(uiPos.x, uiPos.y);
			this.drawCall.UpdateGameObjectPosition();
		}
	}

	private void SetLidPosition(float amountVisible)
	{
		if (this.lidDrawCall != null)
		{
			// The hidden amount sets z down to -1.2 and a grey level. For example, half visible
			// gives z -0.6 and colour (0.5,0.5,0.5), and fully hidden is opaque black.
			float hiddenAmount = 1f - amountVisible;
			this.lidDrawCall.visible = true;
			Vector3 lidMapPos = new Vector3(this.deObject.position2D.x, this.deObject.position2D.y);
			lidMapPos.z = -hiddenAmount * 1.2f;
			Vector2 lidOffset = Map.MapToUI(lidMapPos);
			lidOffset -= this.drawCall.position;
			this.lidDrawCall.position = lidOffset;
			this.lidDrawCall.uniqueMaterial.color = new Color(1f - hiddenAmount, 1f - hiddenAmount, 1f - hiddenAmount, 1f);
			this.lidDrawCall.UpdateGameObjectPosition();
		}
	}

	public void SetLightness(float amount)
	{
		Color white = Color.white;
		Color black = new Color(0.2f, 0.1f, 0.2f, 1f);
		amount = Mathf.Clamp01(amount);
		Color tint = black + (white - black) * amount;
		if (this.drawCall != null)
		{
			this.drawCall.uniqueMaterial.color = tint * this.appliedTint;
		}
	}

	public override void SetSelected(bool b)
	{
		base.SetSelected(b);
		if (b)
		{
			// Two selections less than 30 world updates apart quick-deploy every closed defence
			// that is still alive.
			if (this.lastSelectedUpdateCount != -1 && this.deObject.world.updateCount - this.lastSelectedUpdateCount < 30)
			{
				this.GlobalQuickDeploy();
			}
			this.lastSelectedUpdateCount = this.deObject.world.updateCount;
		}
	}

	private void GlobalQuickDeploy()
	{
		DEGameState world = (Game.currentScreen as GameScreen_Town).world;
		for (int i = 0; i < world.ObjectCount(); i++)
		{
			DEObject_Structure structure = world.GetObjectByIndex(i) as DEObject_Structure;
			if (structure != null && structure.renderObject != null && structure.hitPoints > 0f)
			{
				RenderObject_DefensiveStructure defenceRenderer = structure.renderObject as RenderObject_DefensiveStructure;
				if (defenceRenderer != null && defenceRenderer.state == RenderObject_DefensiveStructure.State.Closed)
				{
					defenceRenderer.StartQuickDeploy();
				}
			}
		}
	}
}
