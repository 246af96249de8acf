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
		DEObject_Structure dEObject_Structure = deObject as DEObject_Structure;
		for (int i = 0; i <= dEObject_Structure.outerBounds.size.x; i++)
		{
			for (int j = 0; j <= dEObject_Structure.outerBounds.size.y; j++)
			{
				if (i != 0 && i != dEObject_Structure.outerBounds.size.x && j != 0 && j != dEObject_Structure.outerBounds.size.y)
				{
					continue;
				}
				UnityEngine.Vector2 position = dEObject_Structure.outerBounds.topLeft + new UnityEngine.Vector2(i, j);
				string text = "hoarding_corner_CW";
				if (i == 0 || i == dEObject_Structure.outerBounds.size.x)
				{
					if (j != 0 && j != dEObject_Structure.outerBounds.size.y)
					{
						text = "hoarding_NS";
					}
				}
				if (j == 0 || j == dEObject_Structure.outerBounds.size.y)
				{
					if (i != 0 && i != dEObject_Structure.outerBounds.size.x)
					{
						text = "hoarding_WE";
					}
				}
				if (i == 0 && j == 0)
				{
					text = "hoarding_corner_CE";
					position += new UnityEngine.Vector2(0.5f, 0.5f);
				}
				if (i == dEObject_Structure.outerBounds.size.x && j == dEObject_Structure.outerBounds.size.y)
				{
					text = "hoarding_corner_CW";
				}
				if (i == 0 && j == dEObject_Structure.outerBounds.size.y)
				{
					text = "hoarding_corner_CN";
				}
				if (i == dEObject_Structure.outerBounds.size.x && j == 0)
				{
					text = "hoarding_corner_CS";
				}
				Priralin.UIControl_DrawCall uIControl_DrawCall = CreateHoarding(text, position);
				if (uIControl_DrawCall != null)
				{
					uIControl_DrawCall.MakeInfoUnique().id = text;
					hoardingDrawCalls.Add(uIControl_DrawCall);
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
		Priralin.UISprite uISprite = textureAtlas.FindSprite(spriteName);
		if (uISprite == null)
		{
			DEDebug.LogError("Couldn't locate sprite " + spriteName + " in atlas " + textureAtlas.textureResourcePath);
			return null;
		}
		Priralin.UIControl_DrawCall uIControl_DrawCall = Priralin.UISystem.CreateControl<Priralin.UIControl_DrawCall>("sprite_drawcall");
		uIControl_DrawCall.info.atlasId = "buildings2Atlas";
		uIControl_DrawCall.info.materialPath = "Atlases/buildings2Material";
		uIControl_DrawCall.FindControl<Priralin.UIControl_Sprite>(recursive: true).MakeInfoUnique().spriteId = uISprite.id;
		uIControl_DrawCall.FindControl<Priralin.UIControl_Sprite>(recursive: true).info.size = uISprite.originalWidth + "," + uISprite.originalHeight;
		UnityEngine.Vector2 vector = new UnityEngine.Vector2(uISprite.GetXOffset(), uISprite.GetYOffset());
		UnityEngine.Vector2 vector2 = Map.MapToUI(mapPosition) - vector;
		uIControl_DrawCall.FindControl<Priralin.UIControl_Sprite>(recursive: true).info.offset = vector2.x + "," + vector2.y;
		uIControl_DrawCall.MakeInfoUnique().zOffset = RenderObject.ComputeZOffset(mapPosition, RenderZOffsets.STRUCTURES_BACK, RenderZOffsets.STRUCTURES_FRONT) - 0.25f;
		Map.mapRoot.Add(uIControl_DrawCall);
		return uIControl_DrawCall;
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
		DEObject_Structure dEObject_Structure = deObject as DEObject_Structure;
		if (dEObject_Structure == null)
		{
			return;
		}
		if (dEObject_Structure.upgrading && dEObject_Structure.hitPoints > 0f)
		{
			if (hoardingDrawCalls == null)
			{
				CreateHoardings();
			}
		}
		else if (!dEObject_Structure.upgrading || dEObject_Structure.hitPoints <= 0f)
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
		for (int i = 0; hoardingDrawCalls != null && i < hoardingDrawCalls.Count; i++)
		{
			ApplyTintColorTo(hoardingDrawCalls[i].FindControl<Priralin.UIControl_Sprite>(recursive: true), tintColor);
		}
	}

	private void ApplyTintColorTo(Priralin.UIControl_Sprite s, UnityEngine.Color tintColor)
	{
		if (s != null && !(s.info.GetColor(UnityEngine.Color.white) == tintColor))
		{
			s.MakeInfoUnique().SetColor(tintColor);
			s.DrawCallChanged();
		}
	}

	public override void Reposition()
	{
		DestroyHoardings();
		base.Reposition();
	}
}
