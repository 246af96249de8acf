/// <summary>
/// Shows the unit producer's progress on its next item, recreating or removing the bar each frame.
/// </summary>
public class RenderObject_ProgressBar_UnitProducer : RenderObject_ProgressBar
{
	public RenderObject_ProgressBar_UnitProducer(DEObject_UnitProducer obj)
		: base(obj)
	{
	}

	public override void Update()
	{
		base.Update();
		DEObject_UnitProducer producer = deObject as DEObject_UnitProducer;
		if (producer != null)
		{
			float progress = producer.percentageCompleteNextItem;
			// Any failed condition, including zero progress, hides the bar; CreateBar does nothing
			// when the bar already exists.
			if (progress > 0f && !producer.world.battleMode && !producer.upgrading && deObject.hitPoints > 0f)
			{
				CreateBar();
			}
			else
			{
				DestroyBar();
			}
			if (bar != null)
			{
				SetProgress(progress, hideWhenFull: false);
			}
		}
	}
}
