/*
 * Countdown label over a unit producer, showing the time until its next item.
 */
using System;

public class RenderObject_TimeDisplay_TrainUnit : RenderObject_TimeDisplay
{
	public RenderObject_TimeDisplay_TrainUnit(DEObject obj) : base(obj)
	{
	}

	public override void Update()
	{
		DEObject_UnitProducer producer = this.deObject as DEObject_UnitProducer;
		TimeSpan timeLeftNextItem = producer.timeLeftNextItem;
		// Hidden in battle mode, while upgrading, at zero hit points, or once the next item's time
		// is no longer positive.
		bool shouldShow = producer != null && producer.hitPoints > 0f && !this.deObject.world.battleMode && timeLeftNextItem.TotalSeconds > 0.0 && !producer.upgrading;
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
			base.SetTimeLeft(timeLeftNextItem, null);
		}
	}
}
