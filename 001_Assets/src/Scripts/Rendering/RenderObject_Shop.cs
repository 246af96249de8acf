/*
 * Gives a shop the same extraction effect, home-screen collect bubble and optional stored-amount
 * readout as an extractor, all for Currency0, but with no fill gauge or range ring.
 */
using UnityEngine;

public class RenderObject_Shop : RenderObject_Structure
{
	public RenderObject_Shop(DEObject_Extractor obj) : base(obj)
	{
		this.AddChild(new RenderObject_ExtractCurrencyEffect(obj, DECurrencyType.Currency0, new RenderObject_ExtractCurrencyEffect.RetrieveCurrentStorageDelegate((this.deObject as DEObject_Extractor).GetCurrentStorage)));
		if (Game.currentScreen as GameScreen_Town_Home != null)
		{
			this.AddChild(new RenderObject_ExtractorCollectBubble(obj, DECurrencyType.Currency0));
		}
		if (PlayerPrefs.GetInt("ShowStoredCurrency", 0) == 1)
		{
			this.AddChild(new RenderObject_DebugCurrencyAmount(obj, DECurrencyType.Currency0));
		}
	}
}
