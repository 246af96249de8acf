/*
 * A silver (Currency0) extractor that handles "collect" itself. It adds a henchman production
 * bonus and picks a collect sound by the fraction collected.
 */
using UnityEngine;
using Priralin;

public class DEObject_Shop : DEObject_Extractor
{
	public DEObject_Shop() : base(DECurrencyType.Currency0)
	{}
	public override string objectTypeId
	{
		get { return "extractorSilver"; }
	}
	public override string spreadsheetName
	{
		get { return "Structure_Shop"; }
	}

	public override bool ProcessMessage(DEObjectData message)
	{
		string cmd = message.GetString("id");
		if (cmd == "collect")
		{
			ProcessCollectMessage(DECurrencyType.Currency0);
			return true;
		}
		return base.ProcessMessage(message);
	}

	protected override int CalcHourlyProductionBonus()
	{
		int henchmanBonus = 0;
		if (world.henchman != null && world.henchman.cashProductionBonusMultiplier > 1)
			henchmanBonus = ((int)(spreadsheet.productionPerHour * world.henchman.cashProductionBonusMultiplier)) - spreadsheet.productionPerHour;
		return henchmanBonus + base.CalcHourlyProductionBonus();
	}

	protected override void PlayCollectSound(float percentageCollected)
	{
		// Splits the collected fraction into thirds for three sound variants.
		if (percentageCollected > 0.66666666667f)
			AudioManager.Play("collect_cash_3");
		else if (percentageCollected > 0.33333333333f)
			AudioManager.Play("collect_cash_2");
		else
			AudioManager.Play("collect_cash_1");
	}
}
