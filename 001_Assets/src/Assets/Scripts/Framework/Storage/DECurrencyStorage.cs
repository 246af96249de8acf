/// <summary>
/// Holds one building's stored amount of one currency, clamping deposits and withdrawals between
/// zero and a capacity, and saves that amount as unitsStored. In battle mode the capacity is
/// startingAmount instead of the spreadsheet limit. startingAmount is a snapshot taken on Restore
/// and again after the defender's loot is scaled, so later hits drain the building relative to that
/// snapshot. Amounts taken in battle are added to the world's battle summary, per currency.
/// </summary>
public class DECurrencyStorage
{
	private DEObject owner;
	private int _unitsStored;
	public int startingAmount;
	private DECurrencyType currencyType = DECurrencyType.INVALID;
	
	public DECurrencyStorage(DECurrencyType currencyType, DEObject owner)
	{
		this.currencyType = currencyType;
		this.owner = owner;
		
		if (currencyType >= DECurrencyType.MAX)
			DEDebug.LogError("Invalid currency type");
	
		if (owner == null)
			DEDebug.LogError("Invalid owner");
	}
	
 	public int maxStorage
	{
		get
		{
			if (owner.world.battleMode)
				return startingAmount;
			else
				return owner.spreadsheet.maxStorage;
		}
	} 
 
	public int GetUnitsStored()
	{
		return _unitsStored;
	}

	public int Deposit(int units)
	{
		// A negative units value acts as a withdrawal clamped at zero, and the return is the
		// signed amount actually moved: with 30 stored, Deposit(-50) stores 0 and returns -30.
		if (_unitsStored + units < 0)
		{
			int ret = -_unitsStored;
			_unitsStored = 0;
			return ret;
		}
		else if (_unitsStored + units > maxStorage)
		{
			// With 90 stored and a capacity of 100, Deposit(25) stores 100 and returns 10.
			int ret = maxStorage - _unitsStored;
			_unitsStored = maxStorage;

			return ret;
		}
		else
		{
			_unitsStored += units;

			return units;
		}
	}

	public int Withdraw(int units)
	{
		// Asking for more than is stored empties the store and returns what was there. A negative
		// units value takes the else branch and raises the store without a capacity check.
		if (units > GetUnitsStored())
		{
			int ret = _unitsStored;
			_unitsStored = 0;

			return ret;
		}
		else
		{
			_unitsStored -= units;

			return units;
		}
	}

 	public float percentageFull
	{
		get
		{
			// A capacity of zero or less reports 0 instead of dividing.
			if (maxStorage > 0)
				return (float)GetUnitsStored() / maxStorage;
			else
				return 0f;
		} 
	} 



 	/**
  	 * Serialization/deserialization
 	 */
 	public DEObjectData Save()
	{
		DEObjectData ret = new DEObjectData();
		ret.SetInt("unitsStored", GetUnitsStored());
		return ret;
	}

	public bool Restore(DEObjectData data)
	{
		if (data != null)
		{
			_unitsStored = data.GetInt("unitsStored");
			// Restoring also resets the battle snapshot to the loaded amount.
			ObtainStartingAmount();
			
			return true;
		}
		else
		{
			DEDebug.LogWarning("Unable to restore storage");
			return false;
		}
	}
	
	//This function should be called on the defender when he is attacked.  This scales the stored amount by the loot percentage
	//and sets that as the starting amount to take from the defender
	//DO NOT CALL THIS MORE THAN ONCE
	public void AdjustLootableAmountForAttacker(DEGameState attacker)
	{
		DEObject_Mansion attackerMansion = attacker.RetrieveFirst<DEObject_Mansion>();
		
		if (attackerMansion != null)
		{
			float lootPercentage = attackerMansion.spreadsheet.GetFloat("lootPercentage");
			
			DEObject_Mansion myMansion = owner.world.RetrieveFirst<DEObject_Mansion>();
   			
			if(myMansion == null)
				DEDebug.LogError("AdjustLootableAmountForAttacker - myMansion is null!");
			else
			{
    			//default 100% for attacking players at same level or weaker
				float multiplier = 1f;
				
				// Example: an attacker at level 7 against a defender at level 5 gives a difference
				// of 2 and a multiplier of 0.5. With lootPercentage 0.2 and 1000 stored, 1000 *
				// 0.2 * 0.5 leaves 100 lootable units.
				int levelDifference = attackerMansion.level - myMansion.level;
                
				if (levelDifference == 1)
					multiplier = 0.9f;
				else if (levelDifference == 2)
					multiplier = 0.5f;
				else if (levelDifference == 3)
					multiplier = 0.25f;
				else if (levelDifference >= 4)
					multiplier = 0.05f;
     			
				DEDebug.Log("lootPercentage=" + lootPercentage + " multiplier=" + multiplier);
				
				// The int cast truncates toward zero. The snapshot then taken makes maxStorage and
				// later hit deductions measure against the lootable amount.
				_unitsStored = (int)(_unitsStored * lootPercentage * multiplier);
				ObtainStartingAmount();
			}
		}
		else
		{
			DEDebug.LogError("CalcLootableAmount - Unable to find attacker's mansion or world! Using defaultLootPercentageOnAttacks");
			
			_unitsStored = (int)(_unitsStored * Map.defaultLootPercentageOnAttacks);
			ObtainStartingAmount();
		}
	}
	
	//This should only be the value we are checking...do not update this value as units are grabbed from the building
	public void ObtainStartingAmount()
	{
		startingAmount = _unitsStored;
	}
	
	public void DeductCurrencyFromHit(float newPercentageFull)
	{
  		// With startingAmount 100, 60 stored and newPercentageFull 0.4, the target is 40, so 20 is
  		// withdrawn and recorded.
  		int unitsDesired = (int)(startingAmount * newPercentageFull);
		int withdrawAmount = GetUnitsStored() - unitsDesired;

		Withdraw(withdrawAmount);
		RecordCurrencyTaken(withdrawAmount);
	}

	public void RecordCurrencyTaken(int amount)
	{
		// LifeForce counts toward currencyBTaken and Gold toward currencyATaken.
		if (currencyType == DECurrencyType.LifeForce)
			owner.world.battleSummary.currencyBTaken += amount;
		else if (currencyType == DECurrencyType.Gold)
			owner.world.battleSummary.currencyATaken += amount;
		else
			DEDebug.LogError("Unhandled currency type.");
	}

	public DECurrencyType GetCurrencyType()
	{
		return currencyType;
	}
	
	public void DepleteToPercentage(float percentage)
	{
		// percentage is the share kept, so 0.25 on 200 units withdraws 150 and leaves 50.
		Withdraw((int)(GetUnitsStored() * (1 - percentage)));
	}
}
