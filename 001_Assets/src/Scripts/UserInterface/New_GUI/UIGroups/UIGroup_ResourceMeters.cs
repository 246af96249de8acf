using Priralin;
using UnityEngine;

// Currency meters of the town on screen (the loot it holds); the NoRunes variant leaves out the premium currency
public class UIGroup_ResourceMeters : UIGroup
{
	protected UIControl_Container container;

	private int updateCount;

	public static string FormatNumber(int value)
	{
		return value.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);
	}

	// Next displayed value of a meter counting from current towards target
	public static float AnimInterp(int current, int target)
	{
		if (current == target)
			return target;
		float step = (target - current) * 0.15f;
		if (Mathf.Abs(step) < 1f)
			step = Mathf.Sign(target - current);
		return current + step;
	}

	public override bool IsVisible()
	{
		return container != null;
	}

	public override void Show()
	{
		if (container != null)
			return;

		container = UISystem.CreateControl<UIControl_Container>("resourceMeters");
		UIControl_Container goldGauge = container.FindControl<UIControl_Container>("goldGauge", true);
		if (goldGauge != null && this is UIGroup_ResourceMeters_NoRunes)
			goldGauge.RemoveFromTree();
		Game.uiDrawCall.Add(container);
		updateCount = 0;
	}

	public override void Hide()
	{
		FadeOutAndDie(container);
		container = null;
	}

	public override void Shutdown()
	{
		if (container != null)
		{
			container.RemoveFromTree();
			container = null;
		}
	}

	public override void Update()
	{
		base.Update();

		GameScreen_Town screen = Game.currentScreen as GameScreen_Town;
		if (container == null || screen == null || screen.world == null || updateCount++ % 30 != 0)
			return;

		UpdateMeter(screen.world, DECurrencyType.Currency0, "meterA");
		UpdateMeter(screen.world, DECurrencyType.LifeForce, "meterB");
		UpdateMeter(screen.world, DECurrencyType.CurrencyP, "goldGauge");
	}

	private void UpdateMeter(DEGameState world, DECurrencyType currencyType, string meterId)
	{
		UIControl_Container meter = container.FindControl<UIControl_Container>(meterId, true);
		if (meter == null)
			return;

		int stored;
		int storage;
		if (currencyType == DECurrencyType.CurrencyP)
			world.CalcTotalCurrency(currencyType, out stored, out storage);
		else
			world.CalcTotalCurrencyAvailableForLoot(currencyType, out stored, out storage);

		UIHandler_HUDGaugeInterpolator gauge = meter.FindHandler<UIHandler_HUDGaugeInterpolator>();
		if (gauge == null)
		{
			gauge = meter.AddHandler<UIHandler_HUDGaugeInterpolator>();
			gauge.currentValue = stored - 1;
		}
		gauge.targetValue = stored;
		gauge.maxValue = storage;
		gauge.updateGauge = currencyType != DECurrencyType.CurrencyP;
	}
}
