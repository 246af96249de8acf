/// <summary>
/// Shows research progress over a research facility while it is researching and alive outside
/// battle mode.
/// </summary>
public class RenderObject_ProgressBar_Research : RenderObject_ProgressBar
{
	public RenderObject_ProgressBar_Research(DEObject_Structure obj)
		: base(obj)
	{
	}

	public override void Update()
	{
		base.Update();
		DEObject_ResearchFacility lab = deObject as DEObject_ResearchFacility;
		if (lab != null)
		{
			// Outside battle mode a bar is only created; an existing bar is removed only when
			// research stops or the facility dies.
			if (lab.researching && lab.hitPoints > 0f && !lab.world.battleMode)
			{
				if (bar == null)
				{
					CreateBar();
				}
			}
			else if (!lab.researching || lab.hitPoints <= 0f)
			{
				if (bar != null)
				{
					DestroyBar();
				}
			}
			if (bar != null)
			{
				SetProgress(lab.researchPercentageComplete, hideWhenFull: false);
			}
		}
	}
}
