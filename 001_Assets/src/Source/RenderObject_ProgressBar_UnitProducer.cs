public class RenderObject_ProgressBar_UnitProducer : RenderObject_ProgressBar
{
	public RenderObject_ProgressBar_UnitProducer(DEObject_UnitProducer obj)
		: base(obj)
	{
	}

	public override void Update()
	{
		base.Update();
		DEObject_UnitProducer dEObject_UnitProducer = deObject as DEObject_UnitProducer;
		if (dEObject_UnitProducer != null)
		{
			float num = dEObject_UnitProducer.percentageCompleteNextItem;
			if (num > 0f && !dEObject_UnitProducer.world.battleMode && !dEObject_UnitProducer.upgrading && deObject.hitPoints > 0f)
			{
				CreateBar();
			}
			else
			{
				DestroyBar();
			}
			if (bar != null)
			{
				SetProgress(num, hideWhenFull: false);
			}
		}
	}
}
