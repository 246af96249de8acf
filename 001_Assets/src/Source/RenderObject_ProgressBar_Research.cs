public class RenderObject_ProgressBar_Research : RenderObject_ProgressBar
{
	public RenderObject_ProgressBar_Research(DEObject_Structure obj)
		: base(obj)
	{
	}

	public override void Update()
	{
		base.Update();
		DEObject_ResearchFacility dEObject_ResearchFacility = deObject as DEObject_ResearchFacility;
		if (dEObject_ResearchFacility != null)
		{
			if (dEObject_ResearchFacility.researching && dEObject_ResearchFacility.hitPoints > 0f && !dEObject_ResearchFacility.world.battleMode)
			{
				if (bar == null)
				{
					CreateBar();
				}
			}
			else if (!dEObject_ResearchFacility.researching || dEObject_ResearchFacility.hitPoints <= 0f)
			{
				if (bar != null)
				{
					DestroyBar();
				}
			}
			if (bar != null)
			{
				SetProgress(dEObject_ResearchFacility.researchPercentageComplete, hideWhenFull: false);
			}
		}
	}
}
