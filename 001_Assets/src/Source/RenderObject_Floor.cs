/// <summary>
/// Draws a structure's floor as a map-tile sprite and rebuilds it whenever the structure is
/// destroyed, rebuilt or changes level. Update compares hit points and level with last frame's
/// values and on any change runs DestroyRender then CreateRender. CreateRender chooses the healthy
/// or destroyed floor sprite from the spreadsheet and adds it under Map.mapTiles. Reposition and
/// Shutdown move or remove that same control.
/// </summary>
public class RenderObject_Floor : RenderObject
{
	protected Priralin.UIControl_Sprite spriteControl;

	protected float previousHitpoints;

	protected int previousLevel;

	protected Priralin.UISprite uiSprite;

	/// <summary>
	/// Starts true so the first Update builds the floor even when nothing has changed.
	/// </summary>
	private bool needsRebuild = true;

	public RenderObject_Floor(DEObject_Structure o)
		: base(o)
	{
	}

	protected void CreateRender()
	{
		if (spriteControl != null)
		{
			DEDebug.LogError("Sprite already created.");
			return;
		}
		Priralin.UITextureAtlas atlas = Map.mapTiles.atlas;
		string floorSpriteId = deObject.spreadsheet.floorHealthy;
		if (deObject.hitPoints <= 0f)
		{
			floorSpriteId = deObject.spreadsheet.floorDestroyed;
		}
		// An empty, null or "-" sprite id means this state has no floor, and nothing is created.
		if (floorSpriteId == null || floorSpriteId.Length <= 0 || floorSpriteId == "-")
		{
			return;
		}
		uiSprite = atlas.FindSprite(floorSpriteId);
		if (uiSprite == null)
		{
			UnityEngine.Debug.LogError("Couldn't locate sprite " + floorSpriteId + " in atlas " + atlas.texturePath);
			return;
		}
		spriteControl = Priralin.UISystem.CreateControl<Priralin.UIControl_Sprite>("spriteTemplate");
		if (spriteControl == null)
		{
			UnityEngine.Debug.LogError("Unable to create map tile control");
			return;
		}
		spriteControl.MakeInfoUnique().spriteId = floorSpriteId;
		spriteControl.info.size = uiSprite.originalWidth + "," + uiSprite.originalHeight;
		// Attaches numbered companion sprites id_0, id_1 and so on, stopping at the first index
		// missing from the atlas.
		for (int i = 0; atlas.FindSprite(floorSpriteId + "_" + i) != null; i++)
		{
			spriteControl.AddAlignedSprite(atlas.FindSprite(floorSpriteId + "_" + i));
		}
		RepositionControls();
		// Sort order is derived from the map position, so floors overlap according to where they
		// sit.
		spriteControl.info.sortOrder = RenderObject.ComputeZOffset(deObject.position2D, 1f, 0f);
		Map.mapTiles.Add(spriteControl);
		Map.mapTiles.ForceUpdateChildrenThisFrame();
	}

	private void RepositionControls()
	{
		if (!(spriteControl == null))
		{
			UnityEngine.Vector2 spriteUiPos = Map.MapToUI(deObject.position2D);
			// Subtracts the sprite's own offsets so the sprite's anchor, not its corner, lands on
			// the tile.
			spriteUiPos.x += 0f - uiSprite.GetXOffset();
			spriteUiPos.y += 0f - uiSprite.GetYOffset();
			spriteControl.info.offset = spriteUiPos.x + "," + spriteUiPos.y;
			spriteControl.Reposition();
			Map.mapTiles.ForceUpdateChildrenThisFrame();
		}
	}

	protected void DestroyRender()
	{
		if (spriteControl != null)
		{
			spriteControl.RemoveFromTree();
			spriteControl = null;
			Map.mapTiles.ForceUpdateChildrenThisFrame();
		}
	}

	public override void Shutdown()
	{
		base.Shutdown();
		DestroyRender();
	}

	public override void Reposition()
	{
		RepositionControls();
		base.Reposition();
	}

	public override void Update()
	{
		// Only transitions across zero count: a hit-point change that stays above zero does not
		// rebuild the floor.
		bool justDestroyed = previousHitpoints > 0f && deObject.hitPoints <= 0f;
		bool justRebuilt = previousHitpoints <= 0f && deObject.hitPoints > 0f;
		bool levelChanged = previousLevel != deObject.level;
		if (justDestroyed || justRebuilt || levelChanged)
		{
			needsRebuild = true;
		}
		if (needsRebuild)
		{
			DestroyRender();
			CreateRender();
			needsRebuild = false;
		}
		previousHitpoints = deObject.hitPoints;
		previousLevel = deObject.level;
	}
}
