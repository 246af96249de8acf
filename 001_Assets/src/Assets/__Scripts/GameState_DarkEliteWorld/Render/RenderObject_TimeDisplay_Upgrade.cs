public class RenderObject_TimeDisplay_Upgrade : RenderObject_TimeDisplay
{
	public RenderObject_TimeDisplay_Upgrade(DEObject obj) : base(obj)
	{
	}

	public override void Update()
	{
		DEObject_Structure deobject_Structure = this.deObject as DEObject_Structure;
		bool flag = deobject_Structure != null && deobject_Structure.upgrading && deobject_Structure.hitPoints > 0f && !this.deObject.world.battleMode && Game.currentScreen is GameScreen_Town_Home;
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
			base.SetTimeLeft(deobject_Structure.timeLeftToUpgrade, null);
		}
	}
}
