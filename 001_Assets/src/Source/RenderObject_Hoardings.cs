/// <summary>
/// Draws a ring of hoarding sprites around a structure's outer bounds while it is upgrading and
/// alive, and removes them otherwise. CreateHoardings walks the perimeter grid points and picks an
/// edge or corner sprite for each. CreateHoarding makes one draw call from the buildings2 atlas and
/// adds it to Map.mapRoot. The list of draw calls is the shared state: null means no hoardings
/// exist, and Update, tinting, Reposition and Shutdown all test it.
/// </summary>
public class RenderObject_Hoardings : RenderObject
{
	private System.Collections.Generic.List<Priralin.UIControl_DrawCall> hoardingDrawCalls;

	public RenderObject_Hoardings(DEObject obj)
		: base(obj)
	{
	}

	protected void CreateHoardings()
	{
		if (hoardingDrawCalls != null)
		{
			DEDebug.LogError("Already created");
			return;
		}
		hoardingDrawCalls = new System.Collections.Generic.List<Priralin.UIControl_DrawCall>();
		DEObject_Structure structure = deObject as DEObject_Structure;
		// Both loops include the far bound, so a 3x2 structure yields a 4x3 grid of points; the
		// interior check below skips 2 of them and leaves 10 perimeter pieces.
		for (int i = 0; i <= structure.outerBounds.size.x; i++)
		{
			for (int j = 0; j <= structure.outerBounds.size.y; j++)
			{
				if (i != 0 && i != structure.outerBounds.size.x && j != 0 && j != structure.outerBounds.size.y)
				{
					continue;
				}
				UnityEngine.Vector2 position = structure.outerBounds.topLeft + new UnityEngine.Vector2(i, j);
				// Default sprite, reached only when no rule below changes it.
				string hoardingSpriteId = "hoarding_corner_CW";
				// Points on the i = 0 or i = size.x sides, excluding corners, use the north-south
				// piece.
				if (i == 0 || i == structure.outerBounds.size.x)
				{
					if (j != 0 && j != structure.outerBounds.size.y)
					{
						hoardingSpriteId = "hoarding_NS";
					}
				}
				// Points on the j = 0 or j = size.y sides, excluding corners, use the west-east
				// piece.
				if (j == 0 || j == structure.outerBounds.size.y)
				{
					if (i != 0 && i != structure.outerBounds.size.x)
					{
						hoardingSpriteId = "hoarding_WE";
					}
				}
				// The four corners override the edge choice; only the (0,0) corner is also moved
				// half a tile along both axes.
				if (i == 0 && j == 0)
				{
					hoardingSpriteId = "hoarding_corner_CE";
					position += new UnityEngine.Vector2(0.5f, 0.5f);
				}
				if (i == structure.outerBounds.size.x && j == structure.outerBounds.size.y)
				{
					hoardingSpriteId = "hoarding_corner_CW";
				}
				if (i == 0 && j == structure.outerBounds.size.y)
				{
					hoardingSpriteId = "hoarding_corner_CN";
				}
				if (i == structure.outerBounds.size.x && j == 0)
				{
					hoardingSpriteId = "hoarding_corner_CS";
				}
				Priralin.UIControl_DrawCall hoardingDrawCall = CreateHoarding(hoardingSpriteId, position);
				// A piece whose atlas or sprite is missing is skipped, leaving a gap in the ring
				// rather than aborting.
				if (hoardingDrawCall != null)
				{
					hoardingDrawCall.MakeInfoUnique().id = hoardingSpriteId;
					hoardingDrawCalls.Add(hoardingDrawCall);
				}
			}
		}
	}

	private Priralin.UIControl_DrawCall CreateHoarding(string spriteName, UnityEngine.Vector2 mapPosition)
	{
		Priralin.UITextureAtlas textureAtlas = Priralin.UISystem.GetTextureAtlas("buildings2Atlas", true);
		if (textureAtlas == null)
		{
			DEDebug.LogError("Unable to find atlas.");
			return null;
		}
		Priralin.UISprite sprite = textureAtlas.FindSprite(spriteName);
		if (sprite == null)
		{
			DEDebug.LogError("Couldn't locate sprite " + spriteName + " in atlas " + textureAtlas.textureResourcePath);
			return null;
		}
		Priralin.UIControl_DrawCall hoardingDrawCall = Priralin.UISystem.CreateControl<Priralin.UIControl_DrawCall>("sprite_drawcall");
		hoardingDrawCall.info.atlasId = "buildings2Atlas";
		hoardingDrawCall.info.materialPath = "Atlases/buildings2Material";
		hoardingDrawCall.FindControl<Priralin.UIControl_Sprite>(recursive: true).MakeInfoUnique().spriteId = sprite.id;
		hoardingDrawCall.FindControl<Priralin.UIControl_Sprite>(recursive: true).info.size = sprite.originalWidth + "," + sprite.originalHeight;
		UnityEngine.Vector2 spriteOffset = new UnityEngine.Vector2(sprite.GetXOffset(), sprite.GetYOffset());
		// Subtracts the sprite's pivot offsets so the sprite's anchor lands on the map point.
		UnityEngine.Vector2 uiPos = Map.MapToUI(mapPosition) - spriteOffset;
		hoardingDrawCall.FindControl<Priralin.UIControl_Sprite>(recursive: true).info.offset = uiPos.x + "," + uiPos.y;
		// Places the piece within the structure depth range and 0.25 nearer the back, behind the
		// structure drawn at the same point.
		hoardingDrawCall.MakeInfoUnique().zOffset = RenderObject.ComputeZOffset(mapPosition, RenderZOffsets.STRUCTURES_BACK, RenderZOffsets.STRUCTURES_FRONT) - 0.25f;
		Map.mapRoot.Add(hoardingDrawCall);
		return hoardingDrawCall;
	}

	private void DestroyHoardings()
	{
		if (hoardingDrawCalls != null)
		{
			for (int i = 0; i < hoardingDrawCalls.Count; i++)
			{
				hoardingDrawCalls[i].RemoveFromTree();
			}
			hoardingDrawCalls = null;
		}
	}

	public override void Update()
	{
		base.Update();
		DEObject_Structure structure = deObject as DEObject_Structure;
		if (structure == null)
		{
			return;
		}
		// Hoardings are built once when upgrading begins and stay up until upgrading ends or hit
		// points fall to zero.
		if (structure.upgrading && structure.hitPoints > 0f)
		{
			if (hoardingDrawCalls == null)
			{
				CreateHoardings();
			}
		}
		else if (!structure.upgrading || structure.hitPoints <= 0f)
		{
			if (hoardingDrawCalls != null)
			{
				DestroyHoardings();
			}
		}
	}

	public override void Shutdown()
	{
		base.Shutdown();
		DestroyHoardings();
	}

	public override void ApplyTintColor(UnityEngine.Color tintColor)
	{
		base.ApplyTintColor(tintColor);
		// Hoardings receive the same tint as the structure; the loop is skipped when none exist.
		for (int i = 0; hoardingDrawCalls != null && i < hoardingDrawCalls.Count; i++)
		{
			ApplyTintColorTo(hoardingDrawCalls[i].FindControl<Priralin.UIControl_Sprite>(recursive: true), tintColor);
		}
	}

	private void ApplyTintColorTo(Priralin.UIControl_Sprite s, UnityEngine.Color tintColor)
	{
		// The stored colour defaults to white. Nothing is rewritten when it already equals the
		// tint, which avoids a draw-call rebuild every frame.
		if (s != null && !(s.info.GetColor(UnityEngine.Color.white) == tintColor))
		{
			s.MakeInfoUnique().SetColor(tintColor);
			s.DrawCallChanged();
		}
	}

	public override void Reposition()
	{
		// Only removes the pieces; the next Update rebuilds them at the new bounds if the
		// structure is still upgrading.
		DestroyHoardings();
		base.Reposition();
	}
}
