/// <summary>
/// Countdown label over a structure being upgraded, shown only on the home town screen, outside
/// battle mode and while the structure has hit points. It is updated each frame with the time left
/// to upgrade.
/// </summary>
public class RenderObject_TimeDisplay_Upgrade : RenderObject_TimeDisplay
{
	public RenderObject_TimeDisplay_Upgrade(DEObject obj) : base(obj)
	{
	}

	public override void Update()
	{
		DEObject_Structure structure = this.deObject as DEObject_Structure;
		bool shouldShow = structure != null && structure.upgrading && structure.hitPoints > 0f && !this.deObject.world.battleMode && Game.currentScreen is GameScreen_Town_Home;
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
			base.SetTimeLeft(structure.timeLeftToUpgrade, null);
		}
	}
}
