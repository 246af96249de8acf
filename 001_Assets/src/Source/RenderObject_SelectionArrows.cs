/// <summary>
/// Draws four arrows around the selected object, or around all selected or moving structures, and
/// for structures that allow multiple builds shows ghosted copies where another could go. Update
/// creates the arrow draw call unless a full-screen UI is open. UpdatePosition then places the
/// arrows, but only after the object has moved. Ghost decoys live under Map.mapRoot with ids
/// "decoy" plus the arrow id, so each refresh and Shutdown can find and remove them.
/// </summary>
public class RenderObject_SelectionArrows : RenderObject
{
	protected Priralin.UIControl_DrawCall drawCall;

	/// <summary>
	/// (-1,-1) stands for "never positioned", so the first UpdatePosition after creation always
	/// runs.
	/// </summary>
	private UnityEngine.Vector2 lastPosition = UnityEngine.Vector2.one * -1f;

	public RenderObject_SelectionArrows(DEObject obj)
		: base(obj)
	{
	}

	protected void CreateDrawCall()
	{
		if (drawCall != null)
		{
			return;
		}
		drawCall = Priralin.UISystem.CreateControl<Priralin.UIControl_DrawCall>("selectionArrows");
		if (!(drawCall != null) || !(Map.mapRoot != null))
		{
			return;
		}
		Map.mapRoot.Add(drawCall);
		// Each arrow sprite is sized to one map tile.
		drawCall.FindControl<Priralin.UIControl_Sprite>("ne", recursive: true).MakeInfoUnique().size = Map.tileWidthPixels + "," + Map.tileHeightPixels;
		drawCall.FindControl<Priralin.UIControl_Sprite>("nw", recursive: true).MakeInfoUnique().size = Map.tileWidthPixels + "," + Map.tileHeightPixels;
		drawCall.FindControl<Priralin.UIControl_Sprite>("se", recursive: true).MakeInfoUnique().size = Map.tileWidthPixels + "," + Map.tileHeightPixels;
		drawCall.FindControl<Priralin.UIControl_Sprite>("sw", recursive: true).MakeInfoUnique().size = Map.tileWidthPixels + "," + Map.tileHeightPixels;
		UpdatePosition();
	}

	private void DestroyDrawCall()
	{
		if (drawCall != null)
		{
			drawCall.RemoveFromTree();
			drawCall = null;
			lastPosition = UnityEngine.Vector2.one * -1f;
		}
	}

	private void SetPos(string arrowId, UnityEngine.Vector2 worldPos)
	{
		UnityEngine.Vector2 arrowUiPos = Map.MapToUI(worldPos);
		// Shifts the arrow left by half a tile.
		arrowUiPos.x -= (float)(Map.tileWidthPixels / 2);
		drawCall.FindControl<Priralin.UIControl_Sprite>(arrowId, recursive: true).info.offset = arrowUiPos.x + "," + arrowUiPos.y;
	}

	public void UpdatePosition()
	{
		// Work is skipped while the object stays still, so arrow colours and decoys also refresh
		// only after movement.
		if (!(drawCall != null) || !(lastPosition != deObject.position2D))
		{
			return;
		}
		drawCall.info.zOffset = RenderZOffsets.UI_MOVEMENT_ARROWS;
		// Starts from the object's own bounds and grows to cover every selected or moving
		// rectangle.
		FShape_Rect selectionBounds = FShape_Rect.CreateBoundingRect(deObject.shape);
		System.Collections.Generic.List<DEObject_Structure> selectedOrMovingStructures = Input_StructureMovement.GetSelectedOrMovingStructures();
		for (int i = 0; i < selectedOrMovingStructures.Count; i++)
		{
			FShape_Rect structureRect = selectedOrMovingStructures[i].shape as FShape_Rect;
			if (structureRect != null)
			{
				selectionBounds.GrowToFit(structureRect);
			}
			else
			{
				DEDebug.LogWarning("Shape is not a rect.");
			}
		}
		// Half extents plus half a tile; a 2x2 bounding rect gives 1.5 on each axis.
		float halfWidth = selectionBounds.size.x / 2f + 0.5f;
		float halfHeight = selectionBounds.size.y / 2f + 0.5f;
		UnityEngine.Vector2 centre = selectionBounds.centre;
		centre += new UnityEngine.Vector2(0.5f, -0.5f);
		// The ne and sw arrows sit on the x axis and the nw and se arrows on the y axis.
		SetPos("ne", centre + new UnityEngine.Vector2(halfWidth, 0f));
		SetPos("nw", centre + new UnityEngine.Vector2(0f, 0f - halfHeight));
		SetPos("se", centre + new UnityEngine.Vector2(0f, halfHeight));
		SetPos("sw", centre + new UnityEngine.Vector2(0f - halfWidth, 0f));
		UpdateArrowColoursIfNecessary();
		drawCall.Realign();
		lastPosition = deObject.position2D;
	}

	private void UpdateArrowColoursIfNecessary()
	{
		// Only structures that allow multiple builds get colour changes and decoys.
		if (!(deObject is DEObject_Structure) || !(deObject as DEObject_Structure).allowBuildMultiple)
		{
			return;
		}
		// Each arrow is paired with the one-tile road direction it points to; nw and ne share the
		// ne sprites, and se and sw share the se sprites.
		UpdateArrowColoursIfNecessary(DEObject_Road.vUp, "nw", "selection_buildmore_arrow_ne", "selection_arrow_ne");
		UpdateArrowColoursIfNecessary(DEObject_Road.vRight, "ne", "selection_buildmore_arrow_ne", "selection_arrow_ne");
		UpdateArrowColoursIfNecessary(DEObject_Road.vDown, "se", "selection_buildmore_arrow_se", "selection_arrow_se");
		UpdateArrowColoursIfNecessary(DEObject_Road.vLeft, "sw", "selection_buildmore_arrow_se", "selection_arrow_se");
	}

	private void RemoveDecoy(string decoyId)
	{
		Priralin.UIControl_DrawCall decoyDrawCall = Map.mapRoot.FindControl<Priralin.UIControl_DrawCall>(decoyId, recursive: true);
		if (decoyDrawCall != null)
		{
			decoyDrawCall.RemoveFromTree();
		}
	}

	private void UpdateArrowColoursIfNecessary(UnityEngine.Vector2 offset, string controlId, string movableSpriteId, string notMovableSpriteId)
	{
		string decoyId = "decoy" + controlId;
		// The previous decoy for this arrow is removed first so at most one exists per direction.
		RemoveDecoy(decoyId);
		// Requires a valid current spot, a buildable and empty neighbouring tile, exactly one
		// selected structure, and the editor screen allowing another of it.
		if (deObject is DEObject_Structure && (deObject as DEObject_Structure).CanExistAtCurrentPosition() && Map.IsWithinBuildableBounds(deObject.position2D + offset) && deObject.world.GetObjectsAtPosition<DEObject_Structure>(deObject.position2D + offset, 1f) == null && Input_StructureMovement.GetSelectedOrMovingStructures().Count == 1 && (Game.currentScreen as GameScreen_Town_Editor).CanBuildMoreOf(Input_StructureMovement.GetSelectedOrMovingStructures()[0]))
		{
			drawCall.FindControl<Priralin.UIControl_Sprite>(controlId, recursive: true).info.spriteId = movableSpriteId;
			if (deObject.renderObject != null)
			{
				// The ghost is a copy offset by one tile, named for its arrow, for example
				// "decoyne".
				Priralin.UIControl_DrawCall decoyDrawCall = deObject.renderObject.CreateGhostedVersion(offset);
				decoyDrawCall.info.id = decoyId;
				UnityEngine.Vector2 decoyUiPos = Map.MapToUI(deObject.position2D + offset);
				decoyDrawCall.info.offset = decoyUiPos.x + "," + decoyUiPos.y;
				decoyDrawCall.SetPositionFromInfo(decoyDrawCall.info);
				decoyDrawCall.info.zOffset = -1021f;
				Map.mapRoot.Add(decoyDrawCall);
				decoyDrawCall.GetGameObject();
				// Uses a transparent shader so the decoy reads as a ghost.
				decoyDrawCall.ForceShader("UITransparent+2");
			}
		}
		else
		{
			drawCall.FindControl<Priralin.UIControl_Sprite>(controlId, recursive: true).info.spriteId = notMovableSpriteId;
		}
		drawCall.DrawCallChanged();
	}

	public override void Shutdown()
	{
		// Removes all four possible decoys, since UpdatePosition may have left any of them.
		RemoveDecoy("decoyse");
		RemoveDecoy("decoyne");
		RemoveDecoy("decoysw");
		RemoveDecoy("decoynw");
		DestroyDrawCall();
		base.Shutdown();
	}

	public override void Update()
	{
		base.Update();
		// Arrows are hidden while a full-screen UI is open and are recreated afterwards.
		if (!UIGroupState.fullScreenUIOpen)
		{
			CreateDrawCall();
			UpdatePosition();
		}
		else
		{
			DestroyDrawCall();
		}
	}

	public override void Reposition()
	{
		UpdatePosition();
		base.Reposition();
	}
}
