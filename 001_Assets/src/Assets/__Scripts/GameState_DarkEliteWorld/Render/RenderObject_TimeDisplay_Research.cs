/// <summary>
/// Countdown label over a research facility, shown while it is researching, has hit points and the
/// world isn't in battle mode. Each Update refreshes it with the remaining research time.
/// </summary>
public class RenderObject_TimeDisplay_Research : RenderObject_TimeDisplay
{
	public RenderObject_TimeDisplay_Research(DEObject obj) : base(obj)
	{
	}

	public override void Update()
	{
		DEObject_ResearchFacility lab = this.deObject as DEObject_ResearchFacility;
		bool shouldShow = lab != null && lab.researching && lab.hitPoints > 0f && !lab.world.battleMode;
		if (shouldShow && this.drawCall == null)
		{
			this.CreateRender();
		}
		if (!shouldShow && this.drawCall != null)
		{
			this.DestroyRender();
		}
		if (this.drawCall != null)
		{
			base.SetTimeLeft(lab.researchTimeLeft, null);
		}
	}
}
