public class RenderObject_TimeDisplay_Research : RenderObject_TimeDisplay
{
	public RenderObject_TimeDisplay_Research(DEObject obj) : base(obj)
	{
	}

	public override void Update()
	{
		DEObject_ResearchFacility deobject_ResearchFacility = this.deObject as DEObject_ResearchFacility;
		bool flag = deobject_ResearchFacility != null && deobject_ResearchFacility.researching && deobject_ResearchFacility.hitPoints > 0f && !deobject_ResearchFacility.world.battleMode;
		if (flag && this.drawCall == null)
		{
			this.CreateRender();
		}
		if (!flag && this.drawCall != null)
		{
			this.DestroyRender();
		}
		if (this.drawCall != null)
		{
			base.SetTimeLeft(deobject_ResearchFacility.researchTimeLeft, null);
		}
	}
}
