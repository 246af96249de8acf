using Priralin;
using UnityEngine;

// Build / cancel buttons under a structure that is being placed, following it on screen
public class RenderObject_BuildControls : RenderObject
{
	private UIControl_DrawCall drawCall;

	public RenderObject_BuildControls(DEObject_Structure obj)
		: base(obj)
	{
	}

	private void CreateDrawCall()
	{
		drawCall = UISystem.CreateControl<UIControl_DrawCall>("buildControls");
		drawCall.FindControl<UIControl_Container>("build_confirm", true).FindControl<UIControl_Button>(true)
			.AddHandler(new UIButtonClickHandler_Delegate(() => Input_StructureMovement.CommitBuild(true)));
		drawCall.FindControl<UIControl_Container>("build_cancel", true).FindControl<UIControl_Button>(true)
			.AddHandler(new UIButtonClickHandler_Delegate(Input_StructureMovement.CancelBuild));
		Game.uiDrawCall.Add(drawCall);
	}

	private void DestroyDrawCall()
	{
		if (drawCall != null)
		{
			drawCall.RemoveFromTree();
			drawCall = null;
		}
	}

	public override void Update()
	{
		base.Update();
		if (UIGroupState.fullScreenUIOpen)
		{
			DestroyDrawCall();
			return;
		}

		if (drawCall == null)
		{
			CreateDrawCall();
		}

		Vector2 p = Map.MapToScreen(deObject.position2D);
		p.y += deObject.outerBounds.size.y * Map.tileHeightPixels / 2f * Map.zoom;
		p.x -= drawCall.width / 2f;
		if (drawCall.position != p)
		{
			drawCall.position = p;
		}
	}

	public override void Shutdown()
	{
		DestroyDrawCall();
		base.Shutdown();
	}
}
