public class RenderObject_ProgressBar_Upgrade : RenderObject_ProgressBar
{
	public RenderObject_ProgressBar_Upgrade(DEObject_Structure obj)
		: base(obj)
	{
	}

	public override void Update()
	{
		base.Update();
		DEObject_Structure dEObject_Structure = deObject as DEObject_Structure;
		if (dEObject_Structure != null)
		{
			if (dEObject_Structure.upgrading && dEObject_Structure.hitPoints > 0f && !dEObject_Structure.world.battleMode && Game.currentScreen is GameScreen_Town_Home)
			{
				if (bar == null)
				{
					CreateBar();
				}
			}
			else if (!dEObject_Structure.upgrading || dEObject_Structure.hitPoints <= 0f)
			{
				if (bar != null)
				{
					DestroyBar();
				}
			}
			if (bar != null)
			{
				SetProgress(dEObject_Structure.upgradePercentage, hideWhenFull: true);
			}
		}
	}
}
