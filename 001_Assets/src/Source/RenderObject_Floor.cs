public class RenderObject_Floor : RenderObject
{
	protected Priralin.UIControl_Sprite spriteControl;

	protected float previousHitpoints;

	protected int previousLevel;

	protected Priralin.UISprite uiSprite;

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
		string text = deObject.spreadsheet.floorHealthy;
		if (deObject.hitPoints <= 0f)
		{
			text = deObject.spreadsheet.floorDestroyed;
		}
		if (text == null || text.Length <= 0 || text == "-")
		{
			return;
		}
		uiSprite = atlas.FindSprite(text);
		if (uiSprite == null)
		{
			UnityEngine.Debug.LogError("Couldn't locate sprite " + text + " in atlas " + atlas.texturePath);
			return;
		}
		spriteControl = Priralin.UISystem.CreateControl<Priralin.UIControl_Sprite>("spriteTemplate");
		if (spriteControl == null)
		{
			UnityEngine.Debug.LogError("Unable to create map tile control");
			return;
		}
		spriteControl.MakeInfoUnique().spriteId = text;
		spriteControl.info.size = uiSprite.originalWidth + "," + uiSprite.originalHeight;
		for (int i = 0; atlas.FindSprite(text + "_" + i) != null; i++)
		{
			spriteControl.AddAlignedSprite(atlas.FindSprite(text + "_" + i));
		}
		RepositionControls();
		spriteControl.info.sortOrder = RenderObject.ComputeZOffset(deObject.position2D, 1f, 0f);
		Map.mapTiles.Add(spriteControl);
		Map.mapTiles.ForceUpdateChildrenThisFrame();
	}

	private void RepositionControls()
	{
		if (!(spriteControl == null))
		{
			UnityEngine.Vector2 vector = Map.MapToUI(deObject.position2D);
			vector.x += 0f - uiSprite.GetXOffset();
			vector.y += 0f - uiSprite.GetYOffset();
			spriteControl.info.offset = vector.x + "," + vector.y;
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
		bool flag = previousHitpoints > 0f && deObject.hitPoints <= 0f;
		bool flag2 = previousHitpoints <= 0f && deObject.hitPoints > 0f;
		bool flag3 = previousLevel != deObject.level;
		if (flag || flag2 || flag3)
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
