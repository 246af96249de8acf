/*
 * Renders one sprite for a map object as a child draw call inside its parent renderable's draw
 * call. The constructor resolves the atlas, sprite id and optional custom offset from a
 * descriptor. Update keeps trying to create the draw call until the parent has one. UpdatePosition
 * and UpdateDrawOrder place the draw call and set its depth, and Shutdown or Recreate drop it so
 * it can be rebuilt.
 */
using Priralin;

public class RenderObject_Sprite : RenderObject_Renderable
{
	public RenderObject_Sprite(DEObject deObject, string spriteDescriptor) : base(deObject)
	{
		this.autoZOffset = true;
		this.zOffset = 0f;
		if (spriteDescriptor == null || spriteDescriptor.Length <= 0)
		{
			DEDebug.LogError("spriteDescriptor is invalid");
		}
		string spritePath = spriteDescriptor;
		// A descriptor has the form "atlas/sprite@offset": text after "@" goes to DEMath.TryParse,
		// and text before "/" names the atlas. Both parts are optional, so "props/tree" gives
		// atlas "props" and sprite "tree".
		int separatorIndex = spriteDescriptor.IndexOf("@");
		if (separatorIndex >= 0)
		{
			this.hasCustomOffset = true;
			spritePath = spriteDescriptor.Substring(0, separatorIndex).Trim();
			UnityEngine.Vector2 parsedOffset = UnityEngine.Vector2.zero;
			if (DEMath.TryParse(spriteDescriptor.Substring(separatorIndex + 1), out parsedOffset))
			{
				this.customOffset = parsedOffset;
			}
			else
			{
				// On failure hasCustomOffset stays true, so GetOffset returns zero instead of the
				// sprite's own offset.
				DEDebug.Log("Failed parsing custom offset for spriteDescriptor: " + spriteDescriptor);
			}
		}
		separatorIndex = spritePath.IndexOf("/");
		if (separatorIndex >= 0)
		{
			this.atlasId = spritePath.Substring(0, separatorIndex).Trim();
			// Only the atlas part is trimmed; the sprite id keeps any whitespace that follows the
			// slash.
			this.spriteId = spritePath.Substring(separatorIndex + 1);
		}
		else
		{
			this.spriteId = spritePath;
		}
	}

	public RenderObject_Sprite(DEObject deObject, string spriteId, float zOffset) : base(deObject)
	{
		// This constructor uses a fixed depth instead of one derived from the sprite offset, and
		// it does not parse the id.
		this.autoZOffset = false;
		this.zOffset = zOffset;
		this.spriteId = spriteId;
		if (spriteId == null || spriteId.Length <= 0)
		{
			DEDebug.LogError("spriteId is invalid");
		}
	}

	protected UITextureAtlas GetTextureAtlas()
	{
		UITextureAtlas atlas = null;
		if (this.atlasId != null)
		{
			// An atlas named in the descriptor takes precedence over the object's spreadsheet
			// atlas path.
			atlas = UISystem.GetTextureAtlas(this.atlasId, true);
		}
		else
		{
			atlas = UISystem.GetAtlasFromPath(this.deObject.spreadsheet.atlasPath);
		}
		if (atlas == null)
		{
			UnityEngine.Debug.LogError("Unable to find atlas " + this.deObject.spreadsheet.atlasPath);
		}
		return atlas;
	}

	public virtual UISprite GetSprite()
	{
		UITextureAtlas textureAtlas = this.GetTextureAtlas();
		if (textureAtlas != null)
		{
			UISprite sprite = textureAtlas.FindSprite(this.spriteId);
			if (sprite == null)
			{
				DEDebug.LogError("Couldn't locate sprite " + this.spriteId);
			}
			return sprite;
		}
		return null;
	}

	private string GetMaterialPathFromAtlas()
	{
		UITextureAtlas textureAtlas = this.GetTextureAtlas();
		string materialPath = textureAtlas.texturePath;
		// Requires the texture path to start with "Assets/Resources/" and end with "Texture.png";
		// for example, "Assets/Resources/UI/MapTexture.png" becomes "UI/MapMaterial".
		materialPath = materialPath.Substring("Assets/Resources/".Length, textureAtlas.texturePath.Length - "Texture.png".Length - "Assets/Resources/".Length) + "Material";
		return materialPath;
	}

	protected void CreateDrawCall()
	{
		// Does nothing until the parent renderable has a draw call. Update calls this every frame
		// while drawCall is null, so creation is retried.
		if (this.parent != null && this.parent is RenderObject_Renderable && this.parent.GetDrawCall() != null)
		{
			this.drawCall = this.CreateDrawCallControl();
			if (this.drawCall == null)
			{
				return;
			}
			this.UpdatePosition();
			this.parent.GetDrawCall().Add<UIControl_DrawCall>(this.drawCall, true, -1);
			// Depth is set after the draw call is added to the parent. The draw call is then
			// updated once and marked static before Remove is called on the parent with false.
			this.UpdateDrawOrder();
			this.drawCall.Update();
			this.drawCall.GetGameObject().isStatic = true;
			this.drawCall.parent.Remove(this.drawCall, false);
		}
	}

	public UIControl_DrawCall CreateDrawCallControl()
	{
		UISprite sprite = this.GetSprite();
		if (sprite == null)
		{
			DEDebug.LogError("Couldn't find sprite for object: " + this.deObject.objectTypeId);
			return null;
		}
		UIControl_DrawCall spriteDrawCall = UISystem.CreateControl<UIControl_DrawCall>("sprite_drawcall");
		if (spriteDrawCall == null || this.deObject == null)
		{
			UnityEngine.Debug.LogError("Unable to create drawcall");
			return null;
		}
		spriteDrawCall.MakeInfoUnique();
		// When the descriptor names no atlas, the id is derived from the spreadsheet atlas path.
		spriteDrawCall.info.atlasId = ((this.atlasId == null) ? UISystem.MakeIdFromResourcePath(this.deObject.spreadsheet.atlasPath) : this.atlasId);
		spriteDrawCall.info.materialPath = this.GetMaterialPathFromAtlas();
		spriteDrawCall.info.size = sprite.originalWidth + "," + sprite.originalHeight;
		spriteDrawCall.info.id = this.deObject.objectTypeId;
		UIControl_Sprite spriteControl = spriteDrawCall.FindControl<UIControl_Sprite>(true);
		if (spriteControl == null)
		{
			UnityEngine.Debug.Log("Unable to find sprite control");
			return null;
		}
		spriteControl.MakeInfoUnique();
		spriteControl.info.spriteId = sprite.id;
		spriteControl.info.offset = "-50%,-100%";
		return spriteDrawCall;
	}

	protected void DestroyDrawCall()
	{
		if (this.drawCall != null)
		{
			this.drawCall.OnRemove();
		}
		this.drawCall = null;
	}

	public UnityEngine.Vector2 GetOffset()
	{
		if (this.hasCustomOffset)
		{
			return this.customOffset;
		}
		UISprite sprite = this.GetSprite();
		return new UnityEngine.Vector2(sprite.GetXOffset(), sprite.GetYOffset());
	}

	public void UpdateDrawOrder()
	{
		if (this.drawCall != null)
		{
			if (this.autoZOffset)
			{
				// With automatic depth, the result is the z at the sprite's offset point minus the
				// z at the object's position, both computed over the structure range. The depth is
				// therefore relative to the object and is zero when the offset maps back onto the
				// object's own position.
				UnityEngine.Vector2 offsetUiPos = this.GetOffset() + Map.MapToUI(this.deObject.position2D);
				UnityEngine.Vector2 offsetMapPos = Map.UIToMap(offsetUiPos);
				float relativeZOffset = RenderObject.ComputeZOffset(offsetMapPos, RenderZOffsets.STRUCTURES_BACK, RenderZOffsets.STRUCTURES_FRONT) - RenderObject.ComputeZOffset(this.deObject.position2D, RenderZOffsets.STRUCTURES_BACK, RenderZOffsets.STRUCTURES_FRONT);
				this.drawCall.info.zOffset = relativeZOffset;
			}
			else
			{
				this.drawCall.info.zOffset = this.zOffset;
			}
		}
	}

	public void UpdatePosition()
	{
		if (this.drawCall != null && this.deObject != null)
		{
			UnityEngine.Vector2 offset = this.GetOffset();
			this.drawCall.info.offset = offset.x + "," + offset.y;
			this.drawCall.position = new UnityEngine.Vector2(offset.x, offset.y);
		}
	}

	public override void Update()
	{
		base.Update();
		if (this.drawCall == null)
		{
			this.CreateDrawCall();
		}
		if (this.drawCall != null)
		{
			this.drawCall.UpdateGameObjectPosition();
		}
	}

	public override void Shutdown()
	{
		// The draw call is dropped before the base shutdown runs.
		this.DestroyDrawCall();
		base.Shutdown();
	}

	public override void Reposition()
	{
		// Position and depth are refreshed before the base reposition runs.
		this.UpdatePosition();
		this.UpdateDrawOrder();
		base.Reposition();
	}

	public override void ApplyTintColor(UnityEngine.Color tintColor)
	{
		if (this.drawCall != null)
		{
			// The tint is applied to the draw call's own material.
			this.drawCall.uniqueMaterial.color = tintColor;
		}
		base.ApplyTintColor(tintColor);
	}

	public override void Recreate()
	{
		base.Recreate();
		// The draw call is dropped after the base recreate runs, and the next Update builds it
		// again.
		this.DestroyDrawCall();
	}

	public override UIControl_DrawCall GetDrawCall()
	{
		return this.drawCall;
	}

	private string spriteId;

	private string atlasId;

	private bool hasCustomOffset;

	private UnityEngine.Vector2 customOffset = UnityEngine.Vector2.zero;

	private bool autoZOffset = true;

	private float zOffset;
}
