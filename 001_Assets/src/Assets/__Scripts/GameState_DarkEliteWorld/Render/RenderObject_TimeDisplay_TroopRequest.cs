/*
 * Label over a club showing the time until its next troop request, with a localized caption on its
 * own line above it. It is shown while a request currently costs something and the world isn't in
 * battle mode.
 */
using Priralin;
using UnityEngine;

public class RenderObject_TimeDisplay_TroopRequest : RenderObject_TimeDisplay
{
	public RenderObject_TimeDisplay_TroopRequest(DEObject obj) : base(obj)
	{
	}

	public override void Update()
	{
		DEObject_Club club = this.deObject as DEObject_Club;
		bool shouldShow = club != null && !club.world.battleMode && club.totalCostToRequestNow > 0;
		if (shouldShow && this.drawCall == null)
		{
			this.CreateRender();
			this.Adjust();
		}
		if (!shouldShow && this.drawCall != null)
		{
			this.DestroyRender();
		}
		if (this.drawCall != null)
		{
			base.SetTimeLeft(club.timeToNextRequest, UIText.Get("request_troops_next") + "\n");
		}
	}

	public override void Reposition()
	{
		base.Reposition();
		// The base Reposition rebuilds the draw call, so the label's centering and shift must be
		// applied again.
		this.Adjust();
	}

	private void Adjust()
	{
		if (this.drawCall != null)
		{
			this.drawCall.FindControl<UIControl_Label>(true).MakeInfoUnique().textAlign = "center";
			this.drawCall.FindControl<UIControl_Label>(true).info.fitToParentWidth = true;
			this.drawCall.Realign();
			this.drawCall.position += new Vector2(0f, -20f);
		}
	}
}
