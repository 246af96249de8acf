/*
 * Game buildings that hold currencies use this base class: it keeps at most one storage per
 * currency type, and each query or transfer forwards to that currency's slot, returning zero when
 * the slot is empty. Nothing in this class fills the slots. Save writes each filled slot under a
 * key built from its index. Restore reads two older named keys before the indexed ones. Hits,
 * depletion, starting amounts and loot adjustment are passed on to every filled slot.
 */
using UnityEngine;
using Priralin;

public abstract class DEObject_Storage : DEObject_ResourceHolder
{
	public DEObject_Storage()
	{
		shape = new FShape_Rect(Vector2.one);
	}

	/// <summary>
	/// One slot per currency, indexed by casting the currency type to int; a null slot means this
	/// building holds none of that currency.
	/// </summary>
	protected DECurrencyStorage[] storages = new DECurrencyStorage[(int)DECurrencyType._Count];

	public override Vector2 gridArea
	{
		get { return new Vector2(4,4);	}
	}

	public int GetMaxStorage(DECurrencyType currencyType)
	{
		if (storages[(int)currencyType]!=null)
			return storages[(int)currencyType].maxStorage;
		return 0;
	}

	public int GetUnitsStored(DECurrencyType currencyType)
	{
		if (storages[(int)currencyType]!=null)
			return storages[(int)currencyType].GetUnitsStored();
		return 0;
	}

	/// <summary>
	/// The count returned is whatever the slot's Deposit returns, or 0 when no slot exists for this
	/// currency.
	/// </summary>
	public int Deposit(DECurrencyType currencyType, int units)
	{
		if (storages[(int)currencyType]!=null)
			return storages[(int)currencyType].Deposit(units);
		return 0;
	}

	public int Withdraw(DECurrencyType currencyType, int units)
	{
		if (storages[(int)currencyType]!=null)
			return storages[(int)currencyType].Withdraw(units);
		return 0;
	}

	public float GetPercentageFull(DECurrencyType currencyType)
	{
		if (storages[(int)currencyType] != null)
			return storages[(int)currencyType].percentageFull;
		return 0.0f;
	}

	public override void DepleteToPercentage(float percentage)
	{
		// Unlike the other loops, this one also tolerates a null array.
		for (int i=0; storages!=null && i<storages.Length; ++i)
		{
			if (storages[i] != null)
				storages[i].DepleteToPercentage(percentage);
		}
	}

	public override DEObjectData Save()
	{
		DEObjectData data = base.Save();
		// Keys use the enum's numeric value, for example "storageData_0" for index 0, so
		// reordering the currency enum would change which slot saved data loads into.
		for (int i=0; i<(int)DECurrencyType._Count; ++i)
		{
			if (storages[i] != null)
				data.SetData("storageData_"+i, storages[i].Save());
		}
		return data;
	}

	public override bool Restore(DEObjectData data)
	{
		if (base.Restore(data))
		{
			DEObjectData backwardsCompatibilityTest = null;

			// The older keys go straight into the Currency0 and LifeForce slots without a null
			// check on those slots.
			backwardsCompatibilityTest = data.GetData("storageData_MetalOre");
			if (backwardsCompatibilityTest != null)
			{
				DEDebug.LogWarning("Restored legacy metal ore storage. Ignore following message");
				storages[(int)DECurrencyType.Currency0].Restore(backwardsCompatibilityTest);
			}

			backwardsCompatibilityTest = data.GetData("storageData_LifeForce");
			if (backwardsCompatibilityTest != null)
			{
				DEDebug.LogWarning("Restored legacy life force storage. Ignore following message");
				storages[(int)DECurrencyType.LifeForce].Restore(backwardsCompatibilityTest);
			}

			// Indexed keys are applied after the older keys, and each filled slot receives
			// whatever GetData returns for its key, even when that key is absent.
			for (int i=0; i<(int)DECurrencyType._Count; ++i)
			{
				if (storages[i] != null)
					storages[i].Restore(data.GetData("storageData_"+i));
			}
			return true;
		}
		return false;
	}

	public override void TakeHit(float points, Vector2 hitDirection, DEObject attacker, bool createTakeHitEffect)
	{
		base.TakeHit(points, hitDirection, attacker, createTakeHitEffect);

		// Read after base.TakeHit so the health share already includes this hit's damage.
		float healthPercentage = CalcPercentageHealthy();
		for (int i=0; i<(int)DECurrencyType._Count; ++i)
		{
			if (storages[i] != null)
				storages[i].DeductCurrencyFromHit(healthPercentage);
		}
	}

	public void ObtainStartingAmounts()
	{
		for (int i=0; i<(int)DECurrencyType._Count; ++i)
		{
			if (storages[i] != null)
				storages[i].ObtainStartingAmount();
		}
	}
	
	public void AdjustLootableAmountForAttacker(DEGameState gs)
	{
		if (gs == null)
		{
			DEDebug.LogError("AdjustLootableAmountForAttacker - gs == null!");
			return;
		}
		if (storages == null)
		{
			DEDebug.LogError("AdjustLootableAmountForAttacker - storages array is null!");
			return;
		}
		for (int i=0; i<(int)DECurrencyType._Count; ++i)
		{
			// The bounds check keeps an array shorter than the currency count from throwing.
			if (i < storages.Length && storages[i] != null)
			{
				storages[i].AdjustLootableAmountForAttacker(gs);
			}
		}
	}
		
	public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade)
	{
		base.PopulateInfoGrid(addContentLine, forUpgrade);
		
		if (GetMaxStorage(DECurrencyType.LifeForce) > 0)
		{
			if (forUpgrade)
			{
				// The level is raised briefly to read the next level's capacity and then restored;
				// if current is 1000 and next is 1500, the line shows "1000#FFFF00FF + 500".
				int current = spreadsheet.maxStorage;
				
				++level;
				int next = spreadsheet.maxStorage;
				--level;
				
				addContentLine(UIText.Get("life_force"), () => current + "#FFFF00FF + " + (next-current), false);
			}
			else
			{
				// This lambda reads stored and maximum amounts again on every call, while the
				// upgrade lambda keeps the numbers it captured.
				addContentLine(UIText.Get("life_force"), () => GetUnitsStored(DECurrencyType.LifeForce)+" / "+GetMaxStorage(DECurrencyType.LifeForce), false);
			}
		}

		if (GetMaxStorage(DECurrencyType.Currency0) > 0)
		{
			if (forUpgrade)
			{
				int current = spreadsheet.maxStorage;
				
				++level;
				int next = spreadsheet.maxStorage;
				--level;
				
				addContentLine(UIText.Get("silver"), () => current + "#FFFF00FF + " + (next-current), false);
			}
			else
			{
				addContentLine(UIText.Get("silver"), () => GetUnitsStored(DECurrencyType.Currency0)+" / "+GetMaxStorage(DECurrencyType.Currency0), false);
			}
		}
	}
}
