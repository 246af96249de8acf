/// <summary>
/// Collect bubble for an extractor, shown while the extractor has hit points, isn't upgrading and
/// reports more than 5 minutes since its last collection based on current storage. Tapping it sends
/// a collect message, and its icon depends on whether the currency is LifeForce.
/// </summary>
public class RenderObject_ExtractorCollectBubble : RenderObject_CollectBubble
{
	public RenderObject_ExtractorCollectBubble(DEObject_Extractor obj, DECurrencyType currencyType) : base(obj)
	{
		this.currencyType = currencyType;
	}

	protected override bool ShouldDisplay()
	{
		DEObject_Extractor extractor = this.deObject as DEObject_Extractor;
		return this.deObject.hitPoints > 0f && !extractor.upgrading && extractor.CalcMinutesSinceLastCollectedBasedOnCurrentStorage() > 5f;
	}

	protected override void DoCollect()
	{
		UIGroup_StructureOptionsPanel.SendCollectMessage(this.deObject as DEObject_Extractor);
	}

	protected override string GetSpriteId()
	{
		return (this.currencyType != DECurrencyType.LifeForce) ? "icon_cash_collect" : "icon_badblue_collect";
	}

	private const float bubbleShowsAt = 0.8f;

	private DECurrencyType currencyType;
}
