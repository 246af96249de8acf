using System;

public class RenderObject_TimeDisplay_TrainUnit : RenderObject_TimeDisplay
{
	public RenderObject_TimeDisplay_TrainUnit(DEObject obj) : base(obj)
	{
	}

	public override void Update()
	{
		DEObject_UnitProducer deobject_UnitProducer = this.deObject as DEObject_UnitProducer;
		TimeSpan timeLeftNextItem = deobject_UnitProducer.timeLeftNextItem;
		bool flag = deobject_UnitProducer != null && deobject_UnitProducer.hitPoints > 0f && !this.deObject.world.battleMode && timeLeftNextItem.TotalSeconds > 0.0 && !deobject_UnitProducer.upgrading;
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
			base.SetTimeLeft(timeLeftNextItem, null);
		}
	}
}
