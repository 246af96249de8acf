/*
 * Builds a life-force extractor's visuals as children: an extraction effect fed by its current
 * storage, a fill gauge, and a cyan ring sized by its explosion radius. A collect bubble is added
 * only on the home town screen.
 */
using UnityEngine;

public class RenderObject_ExtractorLifeForce : RenderObject_Structure
{
	public RenderObject_ExtractorLifeForce(DEObject_Extractor obj) : base(obj)
	{
		this.AddChild(new RenderObject_ExtractCurrencyEffect(obj, DECurrencyType.LifeForce, new RenderObject_ExtractCurrencyEffect.RetrieveCurrentStorageDelegate((this.deObject as DEObject_Extractor).GetCurrentStorage)));
		if (Game.currentScreen as GameScreen_Town_Home != null)
		{
			this.AddChild(new RenderObject_ExtractorCollectBubble(obj, DECurrencyType.LifeForce));
		}
		// The key defaults to 0, so the stored-amount readout is off unless the preference is set
		// to exactly 1.
		if (PlayerPrefs.GetInt("ShowStoredCurrency", 0) == 1)
		{
			this.AddChild(new RenderObject_DebugCurrencyAmount(obj, DECurrencyType.LifeForce));
		}
		this.AddChild(new RenderObject_Storage_Fill(obj, () => obj.percentageFull));
		// The radius falls back to 1 when the spreadsheet has no destructionExplosionRadius entry.
		this.AddChild(new RenderObject_StructureRange(obj, () => obj.spreadsheet.GetFloat("destructionExplosionRadius", 1f), Color.cyan));
	}
}
