using UnityEngine;

public class RenderObject_ProgressBar_MissileSilo : RenderObject_ProgressBar
{
	public RenderObject_ProgressBar_MissileSilo(DEObject_Structure obj) : base(obj)
	{
	}

	public override void Update()
	{
		base.Update();
		DEObject_MissileSilo dEObject_MissileSilo = this.deObject as DEObject_MissileSilo;
		if (dEObject_MissileSilo != null)
		{
			float rearmPercentageComplete = dEObject_MissileSilo.GetRearmPercentageComplete();
			if (rearmPercentageComplete > 0f && rearmPercentageComplete < 1f && !dEObject_MissileSilo.world.battleMode && !dEObject_MissileSilo.upgrading && dEObject_MissileSilo.isRearming && this.deObject.hitPoints > 0f)
			{
				this.CreateBar();
			}
			else
			{
				this.DestroyBar();
			}
			if (this.bar != null)
			{
				this.SetProgress(rearmPercentageComplete, false);
			}
		}
	}
}
