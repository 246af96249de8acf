/*
 * Base for text labels floating over a map object. CreateRender builds a draw call under the map
 * root and positions it, DestroyRender removes it, and Reposition rebuilds it from scratch.
 * Subclasses decide when to create or destroy the label and call SetText in between.
 */
using Priralin;
using UnityEngine;

public class RenderObject_Text : RenderObject
{
	protected RenderObject_Text(DEObject obj) : base(obj)
	{
	}

	protected void CreateRender()
	{
		if (this.drawCall == null)
		{
			this.drawCall = UISystem.CreateControl<UIControl_DrawCall>("textDrawcall");
			if (this.drawCall != null)
			{
				this.UpdatePositionAndZOffset();
				Map.mapRoot.Add<UIControl_DrawCall>(this.drawCall, true, -1);
			}
		}
	}

	protected void DestroyRender()
	{
		if (this.drawCall != null)
		{
			this.drawCall.RemoveFromTree();
			this.drawCall = null;
		}
	}

	protected void UpdatePositionAndZOffset()
	{
		if (this.drawCall != null)
		{
			Vector2 labelUiPos = Map.MapToUI(this.deObject.position2D);
			labelUiPos.y -= this.deObject.outerBounds.size.y * Map.tileHeightPixels / 2f + 50f;
			this.drawCall.MakeInfoUnique();
			this.drawCall.info.size = "20%sl, 1.2%sl";
			// x moves left by half of 20% of the larger screen side; on a 1920×1080 screen that is
			// 192 pixels.
			this.drawCall.info.offset = labelUiPos.x - (float)((Screen.height <= Screen.width) ? Screen.width : Screen.height) * 0.2f / 2f + "," + labelUiPos.y;
			this.drawCall.info.zOffset = -995f;
			this.drawCall.DrawCallChanged();
			this.drawCall.Realign();
		}
	}

	public void SetText(string text)
	{
		// Requires drawCall to be set; subclasses call this only after CreateRender has produced
		// one.
		UIControl_Label label = this.drawCall.FindControl<UIControl_Label>(true);
		if (label != null && label.text != text)
		{
			label.text = text;
		}
	}

	public override void Shutdown()
	{
		base.Shutdown();
		this.DestroyRender();
	}

	public override void Reposition()
	{
		base.Reposition();
		this.DestroyRender();
		this.CreateRender();
	}

	protected UIControl_DrawCall drawCall;
}
