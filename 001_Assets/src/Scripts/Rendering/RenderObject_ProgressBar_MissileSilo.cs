/*
 * Shows a missile silo's rearm progress bar only while rearm progress is strictly between 0 and 1,
 * outside battle, not upgrading, rearming and alive; in every other case the bar is removed each
 * frame.
 */
using UnityEngine;

public class RenderObject_ProgressBar_MissileSilo : RenderObject_ProgressBar
{
	public RenderObject_ProgressBar_MissileSilo(DEObject_Structure obj) : base(obj)
	{
	}

	public override void Update()
	{
		base.Update();
		DEObject_MissileSilo silo = this.deObject as DEObject_MissileSilo;
		if (silo != null)
		{
			float rearmPercentageComplete = silo.GetRearmPercentageComplete();
			if (rearmPercentageComplete > 0f && rearmPercentageComplete < 1f && !silo.world.battleMode && !silo.upgrading && silo.isRearming && this.deObject.hitPoints > 0f)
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
